using System;
using System.Windows.Forms;
using Bookmarks;
using CloudClient.Forms;
using CloudClient.Model;
using Localization2;

namespace FileTransfer
{
    /// <summary>
    /// The cloud pane's entries for the main window's jobs on the folder being shown (search in it, bookmark it,
    /// its properties, the account's space) and on the account's recycle bin (show it, restore the selected
    /// entries, empty it).
    /// </summary>
    internal partial class CloudExplorerControl
    {
        private void AddSearchMenus()
        {
            ContextMenuStrip menu = listView.ContextMenuStrip;
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(Localizer.GetInstance().Translate("SEARCH"), null, delegate { ((AppForms.MainForm)TopLevelControl).SearchInFolder(currentFolder); });
            menu.Items.Add(Localizer.GetInstance().Translate("ADDTOBOOKMARKS"), null, delegate { BookmarkStore.GetInstance().ChangeAttr(new Bookmark(account.Provider, account.Name, GetCurrentPath(), null)); });
            menu.Items.Add(Localizer.GetInstance().Translate("PROPERTIES"), null, new EventHandler(OnPropertiesClick));
            ToolStripItem trash = menu.Items.Add(Localizer.GetInstance().Translate("TRASH"), null, new EventHandler(OnTrashClick));
            ToolStripItem restore = menu.Items.Add(Localizer.GetInstance().Translate("RESTORE"), null, new EventHandler(OnRestoreClick));
            ToolStripItem empty = menu.Items.Add(Localizer.GetInstance().Translate("EMPTYTRASH"), null, delegate { ShowResult(((RecycleBin)currentFolder).Empty()); });
            menu.Opening += delegate
            {
                trash.Visible = currentFolder != null && manager.Provider.Roots.Exists(root => root is RecycleBin);
                restore.Visible = empty.Visible = currentFolder is RecycleBin;
            };
            ToolStripMenuItem space = new ToolStripMenuItem(Localizer.GetInstance().Translate("SPACEINFO"));
            DiskSizeControl disk = new DiskSizeControl();
            space.DropDownItems.Add(new ToolStripControlHost(disk));
            space.DropDownOpening += delegate { disk.SetAccount(manager); };
            menu.Items.Add(space);
        }

        /// <summary>
        /// The selected file's or folder's properties, or those of the folder being shown when none is selected.
        /// </summary>
        private void OnPropertiesClick(object sender, EventArgs e)
        {
            if (listView.SelectedItems.Count > 0 && listView.SelectedItems[0].Tag is ICloudFile)
            {
                new FormFileProperties((ICloudFile)listView.SelectedItems[0].Tag).Show();
                return;
            }
            ICloudFolder folder = listView.SelectedItems.Count > 0 ? listView.SelectedItems[0].Tag as ICloudFolder : currentFolder;
            if (folder != null)
            {
                new FormFolderProperties(folder).Show();
            }
        }

        /// <summary>
        /// Shows the account's recycle bin, one of the provider's roots.
        /// </summary>
        private void OnTrashClick(object sender, EventArgs e)
        {
            ICloudFolder bin = manager.Provider.Roots.Find(root => root is RecycleBin);
            bin.Refresh();
            ShowFolder(bin);
        }

        private void OnRestoreClick(object sender, EventArgs e)
        {
            foreach (ICloudItem item in GetSelectedItems())
            {
                if (!ShowResult(((RecycleBinItem)item).Restore()))
                {
                    return;
                }
            }
        }
    }
}
