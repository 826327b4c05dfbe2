/*
 * Shows cloud search results as a details-mode list view in which each row's Tag holds the
 * ICloudItem it displays, with columns for name, size, date, type, cloud and folder. The folder
 * column starts as a blue, underlined link marked "folderPending". Clicking it, or opening an
 * item's location, looks up the parent folder's path, stores the folder in resolvedFolders and
 * fills in every other pending row with the same parent. Menu items and shortcuts send cut and
 * copy to ClipboardManager, and rename and delete to the item's AccountManager. Rows turn gray
 * until a completion callback, marshalled onto the UI thread, removes them or restores their color
 * and text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using CloudClient.Model;
using System.Drawing;
using Controls;

namespace CloudClient.Controls
{
    class SearchListView : ExplorerListView
    {
        /// <summary>
        /// Set as ListViewItemSorter in the constructor. OnColumnClick pushes SortColumn and
        /// Ascending into it before calling Sort.
        /// </summary>
        private ListViewColumnSorter columnSorter;
        /// <summary>
        /// Starts at 0 and sortAscending starts false. Clicking the same column flips the
        /// direction, while clicking a different column keeps the current one. For example, a first
        /// click on column 0 gives ascending, and a later click on column 2 stays ascending.
        /// </summary>
        private int sortColumn;
        private bool sortAscending;
        /// <summary>
        /// Built by InitImageList and attached as the small or large image list. GetListViewItem
        /// asks it for each file's icon index.
        /// </summary>
        private FileIconList iconList;
        private IconSize iconSize;
        private System.Windows.Forms.ColumnHeader columnName;
        private System.Windows.Forms.ColumnHeader columnSize;
        private System.Windows.Forms.ColumnHeader columnDate;
        private System.Windows.Forms.ColumnHeader columnFolder;
        private System.Windows.Forms.ColumnHeader columnCloud;
        private System.Windows.Forms.ColumnHeader columnType;
        /// <summary>
        /// Folder Id mapped to an already looked-up folder. GetListViewItem checks Parent_Id here
        /// so rows under a known folder show their path at once instead of the pending link.
        /// </summary>
        private Dictionary<string, ICloudFolder> resolvedFolders;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ContextMenuStrip contextMenuListItem;
        private ToolStripMenuItem toolStripMenuItemCut;
        private ToolStripMenuItem toolStripMenuItemCopy;
        private ToolStripMenuItem toolStripMenuItemPaste;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem toolStripMenuItemRename;
        private ToolStripMenuItem toolStripMenuItemDelete;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem toolStripMenuItemOpenWebBrowser;
        private ToolStripMenuItem toolStripMenuItemOpenLocation;
        private ToolStripSeparator toolStripSeparator3;

        /// <summary>
        /// InitializeComponent must run first because it creates contextMenuListItem and the menu
        /// items that the lines below assign and subscribe to.
        /// </summary>
        public SearchListView(System.ComponentModel.IContainer container)
        {
            container.Add(this);
            this.InitializeComponent();

            this.DoubleBuffered = true;                   

            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.columnSize = new System.Windows.Forms.ColumnHeader();
            this.columnDate = new System.Windows.Forms.ColumnHeader();
            this.columnFolder = new System.Windows.Forms.ColumnHeader();
            this.columnCloud = new System.Windows.Forms.ColumnHeader();
            this.columnType = new System.Windows.Forms.ColumnHeader();            

            // The added order is Name, Size, Date, Type, Cloud, Folder, so Cloud is index 4 (used
            // by OnDrawSubItem) and Folder is index 5 (used as SubItems[5]). The subitem array in
            // GetListViewItem must follow this same order.
            this.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnName, this.columnSize, this.columnDate, this.columnType, this.columnCloud, this.columnFolder });
            this.columnName.Text = "Name";
            this.columnName.Width = 150;
            this.columnSize.Text = "Size";
            this.columnSize.Width = 110;
            this.columnDate.Text = "Date";
            this.columnDate.Width = 116;
            this.columnFolder.Text = "Folder";
            this.columnFolder.Width = 116;
            this.columnCloud.Text = "Cloud";
            this.columnCloud.Width = 116;
            this.columnType.Text = "Type";
            this.columnType.Width = 116;                  

            this.HideSelection = false;
            this.FullRowSelect = true;
            this.LabelEdit = true;
            this.iconSize = IconSize.Small;
            // With owner drawing on, OnDrawColumnHeader, OnDrawItem and OnDrawSubItem decide how
            // each part is painted.
            this.OwnerDraw = true;
            this.View = System.Windows.Forms.View.Details;
            

            this.columnSorter = new ListViewColumnSorter();
            this.ListViewItemSorter = this.columnSorter;

            this.ContextMenuStrip = this.contextMenuListItem;

            // Paste gets no handler here, and InitializeComponent creates it hidden.
            this.toolStripMenuItemCopy.Click += new System.EventHandler(this.toolStripMenuItemCopy_Click);
            this.toolStripMenuItemCut.Click += new System.EventHandler(this.toolStripMenuItemCut_Click);
            this.toolStripMenuItemRename.Click += new System.EventHandler(this.toolStripMenuItemRename_Click);
            this.toolStripMenuItemDelete.Click += new System.EventHandler(this.toolStripMenuItemDelete_Click);
            this.toolStripMenuItemOpenWebBrowser.Click += new System.EventHandler(this.toolStripMenuItemOpenWebBrowser_Click);
            this.toolStripMenuItemOpenLocation.Click += new System.EventHandler(this.toolStripMenuItemOpenLocation_Click);
         
            this.resolvedFolders = new Dictionary<string, ICloudFolder>();          

            // Runs only after all six columns exist, so the stored order can address each of them.
            this.RestoreColumnOrder("SearchList");

            // Called after View is set to Details, so the icons go to SmallImageList.
            this.InitImageList();
        }


        /// <summary>
        /// Replaces the fixed English captions from the constructor and InitializeComponent with
        /// translated ones. It is not called during construction, so captions stay English until a
        /// caller invokes it.
        /// </summary>
        public void UpdateLanguage()
        {
            this.columnName.Text = Localization2.Localizer.GetInstance().Translate("NAME");
            this.columnSize.Text = Localization2.Localizer.GetInstance().Translate("SIZE");
            this.columnDate.Text = Localization2.Localizer.GetInstance().Translate("DATE");
            this.columnFolder.Text = Localization2.Localizer.GetInstance().Translate("FOLDER");
            this.columnCloud.Text = Localization2.Localizer.GetInstance().Translate("CLOUD");
            this.columnType.Text = Localization2.Localizer.GetInstance().Translate("TYPE");
            this.toolStripMenuItemDelete.Text = Localization2.Localizer.GetInstance().Translate("DELETE");
            this.toolStripMenuItemCopy.Text = Localization2.Localizer.GetInstance().Translate("COPY");
            this.toolStripMenuItemPaste.Text = Localization2.Localizer.GetInstance().Translate("PASTE");
            this.toolStripMenuItemCut.Text = Localization2.Localizer.GetInstance().Translate("CUT");
            this.toolStripMenuItemRename.Text = Localization2.Localizer.GetInstance().Translate("RENAME");
            this.toolStripMenuItemOpenWebBrowser.Text = Localization2.Localizer.GetInstance().Translate("OPENINBROWSER");
            this.toolStripMenuItemOpenLocation.Text = Localization2.Localizer.GetInstance().Translate("OPENLOCATION");
        }

        /// <summary>
        /// Acts on the first selected row only. FullPath is read inside the try because the lookup
        /// can throw, and the failure is shown with the item's name as the caption. For a file, the
        /// target becomes its parent folder, so the explorer opens the containing folder.
        /// </summary>
        private void toolStripMenuItemOpenLocation_Click(object o_, EventArgs __)
        {
            if (SelectedIndices.Count == 0)
            {
                return;
            }

            ListViewItem item = this.Items[this.SelectedIndices[0]];
            ICloudItem info = item.Tag as ICloudItem;
            String fullPath = "";
            try
            {
                fullPath = info.FullPath;
            }
            catch (Exception)
            {
                MessageBox.Show("Error getting full path", info.Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (info is ICloudFile)
            {
                info = info.Parent;
                fullPath = info.FullPath;
            }

            // Caches the folder and resolves any pending rows whose parent is this folder. For a
            // selected folder, this resolves its children that appear among the search results.
            if (!this.resolvedFolders.ContainsKey(info.Id))
            {
                this.resolvedFolders.Add(info.Id, (ICloudFolder)info);
                this.UpdatePendingFolders(info.Id, info.FullPath);
            }

            AirExplorer.Core.AccountManager iface = AirExplorer.Core.Kernel.Instance.GetManager(info);

            // Requires this control to be hosted in MainForm, since the top-level control is cast
            // to it directly.
            AppForms.MainForm app = (AppForms.MainForm)this.TopLevelControl;
            app.OpenAccountFolder(iface.Account, fullPath);
            app.ShowExplorer();
        }

        private void toolStripMenuItemOpenWebBrowser_Click(object o_, EventArgs __)
        {
            this.Cursor = Cursors.WaitCursor;

            if (this.SelectedIndices.Count == 0)
            {
                return;
            }
            ListViewItem item = this.Items[this.SelectedIndices[0]];
            ICloudItem info = item.Tag as ICloudItem;

            info.OpenInWebBrowser();

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// With one selected row, the prompt names its text. Otherwise it shows the count, so three
        /// rows pass "3" to DELETESUREITEMS. Answering No leaves everything unchanged.
        /// </summary>
        private void toolStripMenuItemDelete_Click(object o_, EventArgs __)
        {
            String msg = "";

            if (this.SelectedIndices.Count == 1)
            {
                msg = Localization2.Localizer.GetInstance().TranslateFormat("DELETESURE", new object[] { this.Items[this.SelectedIndices[0]].Text });
            }
            else
            {
                msg = Localization2.Localizer.GetInstance().TranslateFormat("DELETESUREITEMS", new object[] { this.SelectedIndices.Count.ToString() });
            }

            if (MessageBox.Show(msg, Localization2.Localizer.GetInstance().Translate("DELETE"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
            {
                return;
            }

            // Each selected row is grayed to mark the delete as pending. OnDeleteCompleted later
            // removes the row or restores its color.
            List<ICloudItem> info = new List<ICloudItem>();

            for (int i = 0; i < this.SelectedIndices.Count; i++)
            {
                ListViewItem item = this.Items[this.SelectedIndices[i]];
                ICloudItem temp = (ICloudItem)item.Tag;
                info.Add(temp);
                item.ForeColor = Color.Gray;
            }

            // The manager is chosen from the first selected item, and the whole array goes to that
            // one manager.
            AirExplorer.Core.AccountManager provider = AirExplorer.Core.Kernel.Instance.GetManager(info[0]);
            // Removing before adding keeps exactly one subscription, even after repeated deletes,
            // so each completion reaches the handler once.
            provider.DeleteCompleted -= new ItemOperationHandler(this.OnDeleteCompleted);
            provider.DeleteCompleted += new ItemOperationHandler(this.OnDeleteCompleted);
            provider.DeleteItems(info.ToArray());

            this.SelectedIndices.Clear();
        }

        /// <summary>
        /// May be raised off the UI thread. Invoke re-enters this method synchronously on the UI
        /// thread. Rows are matched by reference equality on Tag. Only the first match is handled,
        /// and the break right after Items.Remove keeps the foreach from continuing over a changed
        /// collection.
        /// </summary>
        private void OnDeleteCompleted(ICloudItem item, bool success, object tag)
        {
            if (this.InvokeRequired)
            {
                MethodInvoker m = delegate
                {
                    this.OnDeleteCompleted(item, success, tag);
                };
                this.Invoke(m);
            }
            else
            {
                AirExplorer.Core.Kernel.Instance.GetManager(item);

                foreach (ListViewItem i in this.Items)
                {
                    ICloudItem ii = (ICloudItem)i.Tag;
                    if (ii == item)
                    {
                        if (success)
                        {
                            this.Items.Remove(i);
                        }
                        else
                        {
                            i.ForeColor = this.ForeColor;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts in-place editing of the first selected row. This relies on LabelEdit being set in
        /// the constructor, and the new text arrives in OnAfterLabelEdit.
        /// </summary>
        private void toolStripMenuItemRename_Click(object o_, EventArgs __)
        {           
            if(this.SelectedItems.Count > 0)
            this.SelectedItems[0].BeginEdit();
        }

        /// <summary>
        /// A null Label means the edit was cancelled or produced no text, so no rename is sent.
        /// Otherwise the handler subscribes, the rename starts, and the row stays gray until
        /// OnRenameCompleted answers.
        /// </summary>
        protected override void OnAfterLabelEdit(LabelEditEventArgs e)
        {
            if (e.Label == null)
            {
                return;
            }

            ListViewItem item = this.Items[e.Item];
            ICloudItem info = (ICloudItem)item.Tag;

            AirExplorer.Core.AccountManager provider = AirExplorer.Core.Kernel.Instance.GetManager(info);
            provider.RenameCompleted += new ItemOperationHandler(this.OnRenameCompleted);
            provider.RenameItem(info, e.Label);

            this.Items[e.Item].ForeColor = Color.Gray;

            base.OnAfterLabelEdit(e);
        }

        /// <summary>
        /// Marshals onto the UI thread, then drops the subscription added in OnAfterLabelEdit. All
        /// rows are scanned without a break, so every row showing this item is restored. On
        /// failure, the text reverts to item.Name, replacing the label the user typed.
        /// </summary>
        private void OnRenameCompleted(ICloudItem item, bool success, object tag)
        {
            if (this.InvokeRequired)
            {
                MethodInvoker m = delegate
                {
                    this.OnRenameCompleted(item, success, tag);
                };
                this.Invoke(m);
            }
            else
            {
                AirExplorer.Core.AccountManager provider = AirExplorer.Core.Kernel.Instance.GetManager(item);
                provider.RenameCompleted -= new ItemOperationHandler(this.OnRenameCompleted);

                foreach (ListViewItem i in this.Items)
                {                    
                    ICloudItem ii = (ICloudItem)i.Tag;
                    if (ii == item)
                    {
                        i.ForeColor = this.ForeColor;
                        if (!success)
                        {
                            i.Text = item.Name;
                        }
                    }
                }               
            }
        }

        /// <summary>
        /// Keeps the order of SelectedIndices. Because of the "as" cast, a Tag that is not an
        /// ICloudItem becomes a null entry.
        /// </summary>
        private List<ICloudItem> GetSelectedCloudItems()
        {
            List<ICloudItem> info = new List<ICloudItem>();
            for (int i = 0; i < this.SelectedIndices.Count; i++)
            {
                ListViewItem item = this.Items[this.SelectedIndices[i]];
                ICloudItem temp = item.Tag as ICloudItem;
                info.Add(temp);
            }
            return info;
        }

        /// <summary>
        /// Any exception from the clipboard manager is reported in a message box. The cursor is
        /// reset on both paths because the catch does not rethrow.
        /// </summary>
        private void toolStripMenuItemCut_Click(object o_, EventArgs __)
        {
            this.Cursor = Cursors.WaitCursor;

            try
            {
                List<ICloudItem> info = this.GetSelectedCloudItems();
                ClipboardManager.GetInstance().Cut(info);
            }
            catch
            {
                MessageBox.Show("Files could not be cut");
            }

            this.Cursor = Cursors.Default;
        }

        private void toolStripMenuItemCopy_Click(object o_, EventArgs __)
        {
            this.Cursor = Cursors.WaitCursor;

            try
            {
                List<ICloudItem> info = this.GetSelectedCloudItems();
                ClipboardManager.GetInstance().Copy(info);
            }
            catch
            {
                MessageBox.Show("Files could not be coiped");
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Builds only the context-menu components. The columns, sorter, menu click handlers,
        /// folder cache and image list come from the container constructor.
        /// </summary>
        public SearchListView()
        {
            this.InitializeComponent();
        }

      

        /// <summary>
        /// Applies the native "explorer" theme and draws the initial sort arrow. Exceptions are
        /// swallowed, so a failure leaves the default look without stopping layout.
        /// </summary>
        protected override void InitLayout()
        {
            base.InitLayout();
            try
            {
                AirExplorer.NativeMethods.SetWindowTheme(this.Handle, "explorer", null);
                ListViewHelper.SetSortIcon(this, this.sortColumn, this.sortAscending ? SortOrder.Ascending : SortOrder.Descending);
            }
            catch (Exception)
            { }
        }

        

        /// <summary>
        /// The pixel size comes from iconSize, which the constructor sets to Small. Details, List
        /// and SmallIcon views use SmallImageList, and every other view uses LargeImageList.
        /// </summary>
        private void InitImageList()
        {
            this.iconList = new FileIconList(Utilities.GetIconPixelSize(this.iconSize));

            if (this.View != View.Details && this.View != View.List && this.View != View.SmallIcon)
            {
                this.LargeImageList = this.iconList.ImageList;
                return;
            }
            this.SmallImageList = this.iconList.ImageList;
        }

      
        /// <summary>
        /// The folder cell starts with the translated VIEWFOLDER text. If the parent is cached, it
        /// becomes the parent path plus "/" plus the name, so "/Docs" and "a.txt" give
        /// "/Docs/a.txt". Otherwise the cell is styled as a link, and its Name "folderPending" is
        /// the marker that OnMouseMove, OnMouseDown and UpdatePendingFolders test. Folders take
        /// their type from the ".FOLDER" lookup and use image 0, while files are looked up by name.
        /// </summary>
        private ListViewItem GetListViewItem(ICloudItem info)
        {
            ListViewItem item = new ListViewItem(new String[] { 
                    info.Name,                  
                    AppInfo.FormatSize(info.Size),
                    info.UpdatedTime.ToString(),    
                    info is ICloudFolder ? IconProvider.GetInstance().GetAssociatedType(".FOLDER") : IconProvider.GetInstance().GetAssociatedType(info.Name),
                    info.CloudProvider.Name,
                    Localization2.Localizer.GetInstance().Translate("VIEWFOLDER")
                });

            if (this.resolvedFolders.ContainsKey(info.Parent_Id))
            {
                item.SubItems[5].Text = this.resolvedFolders[info.Parent_Id].FullPath + "/" + info.Name;
            }
            else
            {
                item.SubItems[5].Font = new Font(item.Font, FontStyle.Underline);
                item.SubItems[5].ForeColor = Color.Blue;
                item.SubItems[5].Name = "folderPending";
            }

            item.Tag = info;

            if (info is ICloudFolder)
            {
                item.ImageIndex = 0;
            }
            else
            {
                item.ImageIndex = this.iconList.GetIconIndex(info as ICloudFile);
            }
                   
            return item;
        }

        /// <summary>
        /// Null or empty input is ignored. Rows are appended to the existing ones, and
        /// BeginUpdate/EndUpdate hold repainting until the whole batch is in.
        /// </summary>
        public void AddItems(List<ICloudItem> items)
        {
            if (items == null || items.Count == 0)
            {
                return;
            }

            this.BeginUpdate();
            foreach (ICloudItem info in items)
            {
                ListViewItem item = this.GetListViewItem(info);    
                this.Items.Add(item);
            }
            this.EndUpdate();
        }
               

        /// <summary>
        /// Only the Cloud column (index 4) is drawn by hand: the provider's 16x16 icon at the left,
        /// then black, vertically centered text starting after the icon plus 2 pixels. For a cell
        /// at X=300 that is 116 wide with a 16-pixel icon, the text starts at 318 and is 98 wide.
        /// Other columns use default drawing.
        /// </summary>
        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            switch (e.ColumnIndex)
            {
                case 4:
                    ICloudItem info = (ICloudItem)e.Item.Tag;
                    ICloudProvider provider = info.CloudProvider;
                    Image icon16x16 = provider.Icon16x16;
                    e.Graphics.DrawImage(icon16x16, new Rectangle(e.SubItem.Bounds.Location.X, e.SubItem.Bounds.Location.Y, 16, 16));
                    int textOffset = e.SubItem.Bounds.Location.X + icon16x16.Width + 2;
                    int textWidth = e.Bounds.Width - icon16x16.Width - 2;
                    TextRenderer.DrawText(e.Graphics, e.SubItem.Text, e.SubItem.Font, new Rectangle(textOffset, e.SubItem.Bounds.Location.Y, textWidth, e.SubItem.Bounds.Height), Color.Black, TextFormatFlags.VerticalCenter);
                    e.DrawDefault = false;
                    break;
                default:
                    e.DrawDefault = true;
                    break;
            }
            base.OnDrawSubItem(e);
        }

        /// <summary>
        /// Shows a hand cursor only over a folder cell that still carries the pending marker.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            ListViewHitTestInfo info = this.HitTest(e.Location);
            if (info.SubItem != null && info.SubItem.Name == "folderPending")
            {
                this.Cursor = Cursors.Hand;
            }
            else
            {
                this.Cursor = Cursors.Default;
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Fills in every still-pending row whose parent Id matches with fullPath plus "/" plus the
        /// row's name. It then restores the normal font and color and clears the marker, so the
        /// cell stops acting as a link. Rows that are already resolved are skipped.
        /// </summary>
        private void UpdatePendingFolders(String id, String fullPath)
        {
            foreach (ListViewItem i in this.Items)
            {
                ICloudItem j = (ICloudItem)i.Tag;

                if (i.SubItems[5].Name == "folderPending" && j.Parent_Id == id)
                {
                    i.SubItems[5].Text = fullPath + "/" + j.Name;
                    i.SubItems[5].Name = "";
                    i.SubItems[5].Font = this.Font;
                    i.SubItems[5].ForeColor = this.ForeColor;
                }
            }
        }


        /// <summary>
        /// Clicking a pending cell writes the item's own FullPath into it, then resolves its
        /// siblings and caches the parent. Errors are swallowed. If item.FullPath throws, nothing
        /// changes. If Parent.FullPath throws, the clicked cell is resolved but its siblings and
        /// the cache are not.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            ListViewHitTestInfo info = this.HitTest(e.Location);

            if (info.SubItem != null && info.SubItem.Name == "folderPending")
            {
                this.Cursor = Cursors.WaitCursor;
                try
                {
                    ICloudItem item = (ICloudItem)info.Item.Tag;
                    info.SubItem.Text = item.FullPath;
                    info.SubItem.Name = "";
                    info.SubItem.Font = this.Font;
                    info.SubItem.ForeColor = this.ForeColor;

                    this.UpdatePendingFolders(item.Parent_Id, item.Parent.FullPath);

                    if (!this.resolvedFolders.ContainsKey(item.Parent_Id))
                    {
                        this.resolvedFolders.Add(item.Parent_Id, item.Parent);
                    }
                }
                catch (Exception)
                { }
                this.Cursor = Cursors.Default;
            }

            base.OnMouseDown(e);
        }

       

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        /// <summary>
        /// The item pass paints nothing itself, because in details view each cell is painted
        /// through OnDrawSubItem.
        /// </summary>
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            e.DrawDefault = false;
            base.OnDrawItem(e);
        }

        /// <summary>
        /// The arrow and the sorter both use the updated column and direction before Sort runs, so
        /// they stay in step.
        /// </summary>
        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            if (this.sortColumn == e.Column)
            {
                this.sortAscending = !this.sortAscending;
            }

            this.sortColumn = e.Column;
            this.columnSorter.SortColumn = this.sortColumn;
            this.columnSorter.Ascending = this.sortAscending;

            ListViewHelper.SetSortIcon(this, this.sortColumn, this.sortAscending ? SortOrder.Ascending : SortOrder.Descending);           
            this.Sort();
            base.OnColumnClick(e);
        }

        /// <summary>
        /// Drags every selected row, not only e.Item. When the clipboard manager returns no data
        /// object, no drag starts.
        /// </summary>
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            List<ICloudItem> info = new List<ICloudItem>();
            for (int i = 0; i < this.SelectedIndices.Count; i++)
            {
                ListViewItem item = this.Items[this.SelectedIndices[i]];
                info.Add(item.Tag as ICloudItem);
            }

            object data = ClipboardManager.GetInstance().CreateDataObject(info);
            if (data != null)
            {
                this.DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move);
            }

            base.OnItemDrag(e);
        }

        /// <summary>
        /// With no selection, the items are hidden and the menu is cancelled so it does not show.
        /// Paste and separators 2 and 3 are not toggled here.
        /// </summary>
        private void contextMenuListItem_Opening(object o_, System.ComponentModel.CancelEventArgs e)
        {
            if (this.SelectedIndices.Count == 0)
            {
                this.toolStripMenuItemOpenLocation.Visible = false;
                this.toolStripMenuItemCopy.Visible = false;
                this.toolStripMenuItemCut.Visible = false;
                this.toolStripMenuItemDelete.Visible = false;
                this.toolStripSeparator1.Visible = false;
                this.toolStripMenuItemRename.Visible = false;
                this.toolStripMenuItemOpenWebBrowser.Visible = false;
                e.Cancel = true;
            }
            else
            {
                this.toolStripMenuItemOpenLocation.Visible = true;
                this.toolStripMenuItemCopy.Visible = true;
                this.toolStripMenuItemCut.Visible = true;
                this.toolStripMenuItemDelete.Visible = true;
                this.toolStripSeparator1.Visible = true;
                this.toolStripMenuItemRename.Visible = true;
                this.toolStripMenuItemOpenWebBrowser.Visible = true;
            }
        }

        /// <summary>
        /// KeyData must match exactly, so Ctrl+Shift+C does not trigger copy. The handlers are
        /// called directly with null EventArgs, which they do not read.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyData == (Keys.Control | Keys.E))
            {
                ListViewHelper.SelectAll(this);
            }
            if (e.KeyData == (Keys.Control | Keys.C))
            {
                this.toolStripMenuItemCopy_Click(this, null);
            }
            if (e.KeyData == (Keys.Control | Keys.X))
            {
                this.toolStripMenuItemCut_Click(this, null);
            }
            if (e.KeyData == Keys.Delete)
            {
                this.toolStripMenuItemDelete_Click(this, null);
            }
            base.OnKeyDown(e);
        }

     

        /// <summary>
        /// The components container owns contextMenuListItem, created with it as owner, so
        /// disposing the container also disposes the menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
                
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
            
        }        

        /// <summary>
        /// Creates the context menu and its items in display order, with Paste hidden. The Opening
        /// handler is wired here, while the Click handlers are wired in the container constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuListItem = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemOpenLocation = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemCut = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemRename = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemOpenWebBrowser = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuListItem.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuListItem
            // 
            this.contextMenuListItem.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemOpenLocation,
            this.toolStripSeparator3,
            this.toolStripMenuItemCut,
            this.toolStripMenuItemCopy,
            this.toolStripMenuItemPaste,
            this.toolStripSeparator1,
            this.toolStripMenuItemRename,
            this.toolStripMenuItemDelete,
            this.toolStripSeparator2,
            this.toolStripMenuItemOpenWebBrowser});
            this.contextMenuListItem.Name = "contextMenuListItem";
            this.contextMenuListItem.Size = new System.Drawing.Size(202, 176);
            this.contextMenuListItem.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuListItem_Opening);
            // 
            // toolStripMenuItemOpenLocation
            // 
            this.toolStripMenuItemOpenLocation.Image = global::CloudClient.Properties.Resources.FolderOpen;
            this.toolStripMenuItemOpenLocation.Name = "toolStripMenuItemOpenLocation";
            this.toolStripMenuItemOpenLocation.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItemOpenLocation.Text = "Open file location";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(198, 6);
            // 
            // toolStripMenuItemCut
            // 
            this.toolStripMenuItemCut.Image = global::CloudClient.Properties.Resources.Cut;
            this.toolStripMenuItemCut.Name = "toolStripMenuItemCut";
            this.toolStripMenuItemCut.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItemCut.Text = "Cut";
            // 
            // toolStripMenuItemCopy
            // 
            this.toolStripMenuItemCopy.Image = global::CloudClient.Properties.Resources.Copy;
            this.toolStripMenuItemCopy.Name = "toolStripMenuItemCopy";
            this.toolStripMenuItemCopy.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItemCopy.Text = "Copy";
            // 
            // toolStripMenuItemPaste
            // 
            this.toolStripMenuItemPaste.Image = global::CloudClient.Properties.Resources.Paste;
            this.toolStripMenuItemPaste.Name = "toolStripMenuItemPaste";
            this.toolStripMenuItemPaste.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItemPaste.Text = "Paste";
            this.toolStripMenuItemPaste.Visible = false;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(198, 6);
            // 
            // toolStripMenuItemRename
            // 
            this.toolStripMenuItemRename.Image = global::CloudClient.Properties.Resources.Rename;
            this.toolStripMenuItemRename.Name = "toolStripMenuItemRename";
            this.toolStripMenuItemRename.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItemRename.Text = "Rename";
            // 
            // toolStripMenuItemDelete
            // 
            this.toolStripMenuItemDelete.Image = global::CloudClient.Properties.Resources.Delete;
            this.toolStripMenuItemDelete.Name = "toolStripMenuItemDelete";
            this.toolStripMenuItemDelete.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItemDelete.Text = "Delete";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(198, 6);
            // 
            // toolStripMenuItemOpenWebBrowser
            // 
            this.toolStripMenuItemOpenWebBrowser.Image = global::CloudClient.Properties.Resources.WebBrowser;
            this.toolStripMenuItemOpenWebBrowser.Name = "toolStripMenuItemOpenWebBrowser";
            this.toolStripMenuItemOpenWebBrowser.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItemOpenWebBrowser.Text = "Open with Web Browser";
            this.contextMenuListItem.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
