/*
 * Shows one cloud folder's subfolders and files in a virtual-mode list view and turns menu
 * commands, keys and drag-and-drop into calls on the account, the clipboard manager and the folder
 * loader's task queue. SetCurrentFolder either rebuilds the rows at once from the folder's known
 * children or asks the FolderLoader to load them; OnFolderLoaded calls SetCurrentFolder again when
 * the loaded folder is still the current one. RebuildItems fills listItems with sorted (cloud
 * item, null) pairs. OnRetrieveVirtualItem turns each pair into a ListViewItem the first time its
 * row is needed, and icon-loader callbacks later patch its image. The account and folder loader
 * must be set before folders load or menu actions run. Column widths and order are saved in
 * AppSettings under a prefix and restored from it.
 */
using System;
using System.Resources;
using System.Collections.Generic;
using System.IO;
using CloudClient.Core;
using CloudClient.Dialogs;
using CloudClient.Loading;
using CloudClient.Runtime;

namespace CloudClient.Controls
{
    /// <summary>
    /// Runs in virtual mode, so rows exist only as entries of listItems until the control asks for
    /// them. Each row's Tag holds its cloud item, and every menu, key and drag handler reads the
    /// item back from there.
    /// </summary>
    internal class ExplorerListView : System.Windows.Forms.ListView
    {
        /// <summary>
        /// Asks the list view for the handle of the edit box it opens for an in-place rename;
        /// OnBeforeLabelEdit uses that handle to preselect part of the name.
        /// </summary>
        private const int LVM_GETEDITCONTROL = 0x1018;
        /// <summary>
        /// Sets the selected character range in an edit control; OnBeforeLabelEdit sends it to the
        /// rename box.
        /// </summary>
        private const int EM_SETSEL = 0x00B1;

        private System.Windows.Forms.ColumnHeader columnName;
        private System.Windows.Forms.ColumnHeader columnSize;
        private System.Windows.Forms.ColumnHeader columnDate;
        private System.Windows.Forms.ColumnHeader columnType;
        private CloudClient.Model.ICloudFolder currentFolder;
        /// <summary>
        /// Backing store for the virtual rows; row index equals list index. Value stays null until
        /// OnRetrieveVirtualItem first builds the row, and OnIconLoaded finds entries by comparing
        /// Key references.
        /// </summary>
        private List<KeyValuePair<CloudClient.Model.ICloudItem, System.Windows.Forms.ListViewItem>> listItems;
        /// <summary>
        /// Row currently tinted as a drop target, or null; change it only through SetDropHighlight
        /// so the old row's color is restored.
        /// </summary>
        private System.Windows.Forms.ListViewItem dropHighlightItem;
        /// <summary>
        /// Index of the column the rows are sorted by; OnColumnClick copies it into itemComparer,
        /// and InitLayout uses it to draw the header arrow.
        /// </summary>
        private int sortColumn;
        private bool sortAscending;
        private CloudItemComparer itemComparer;
        /// <summary>
        /// Replaced whenever the folder or the view mode changes; its ImageList becomes
        /// SmallImageList or LargeImageList depending on View.
        /// </summary>
        private FileIconLoader iconLoader;
        private ExplorerViewMode viewMode;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ContextMenuStrip contextMenuListItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDelete;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemCut;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemCopy;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemPaste;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemRename;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemNewFolder;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemOpenWebBrowser;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorOptional;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemPlay;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemShareLink;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemOpen;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorProperties;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemProperties;
        /// <summary>
        /// Supplies provider feature checks and performs create, rename and delete; most menu
        /// handlers dereference it without a null check.
        /// </summary>
        private CloudAccount account;
        /// <summary>
        /// Loads folder contents on demand and provides the task queue that paste and drop
        /// operations are queued on.
        /// </summary>
        private FolderLoader folderLoader;
        /// <summary>
        /// True while LoadColumnWidths is assigning widths, so that OnColumnWidthChanged does not
        /// save the half-restored layout back to settings.
        /// </summary>
        private bool loadingColumnWidths;
        #region Properties

        internal CloudAccount GetAccount()
        {
            return account;
        }

        internal void SetAccount(CloudAccount value)
        {
            account = value;
        }

        internal FolderLoader GetFolderLoader()
        {
            return folderLoader;
        }

        internal void SetFolderLoader(FolderLoader value)
        {
            folderLoader = value;
        }

        /// <summary>
        /// Raised by SetItemCount with the new VirtualListSize.
        /// </summary>
        internal event ItemCountChangedHandler ItemCountChanged;

        /// <summary>
        /// Raised by OpenSelectedItem with the chosen folder, null and true when the user opens a
        /// folder from the context menu.
        /// </summary>
        internal event FolderOpenRequestedHandler FolderOpenRequested;

        public CloudClient.Model.ICloudFolder GetCurrentFolder()
        {
            return currentFolder;
        }

        /// <summary>
        /// Switching to a different folder creates a fresh icon loader sized for the current view
        /// mode. Calling again with the same folder keeps the loader and only refreshes rows. A
        /// null folder leaves zero rows.
        /// </summary>
        public void SetCurrentFolder(CloudClient.Model.ICloudFolder folder)
        {
            if (currentFolder != folder)
            {
                iconLoader = new FileIconLoader(Utils.GetIconSize(viewMode));
                Utils.ApplyImageList(iconLoader.ImageList, this);
                iconLoader.IconLoaded += new IconLoadedHandler(OnIconLoaded);
                // Details, List and SmallIcon views draw from SmallImageList; LargeIcon draws from
                // LargeImageList, so the new loader's images must go to the list the active view
                // uses.
                if (View == System.Windows.Forms.View.Details ||
                    View == System.Windows.Forms.View.List ||
                    View == System.Windows.Forms.View.SmallIcon)
                {
                    SmallImageList = iconLoader.ImageList;
                }
                else
                    LargeImageList = iconLoader.ImageList;
            }

            // Stored before the branches below because RebuildItems reads currentFolder, not the
            // parameter.
            currentFolder = folder;
            if (folder == null)
            {
                SetItemCount(0);
            }
            else
            {
                // Both child lists non-null means the folder's contents are already known; if
                // either is null, the contents have not been fetched yet.
                if (currentFolder.SubDirectories != null &&
                    currentFolder.Files != null)
                {
                    RebuildItems();
                }
                else
                {
                    // Starts loading with a null state and shows an empty list meanwhile. When
                    // OnFolderLoaded is later given this folder while it is still current, it
                    // calls back into this method, which takes the rebuild branch.
                    GetFolderLoader().LoadFolder(folder, null);
                    SetItemCount(0);
                }
            }
        }

        internal ExplorerViewMode GetViewMode()
        {
            return viewMode;
        }

        /// <summary>
        /// TilesView and ThumbnailsView both map to LargeIcon and differ only in the icon size
        /// Utils.GetIconSize returns for them. A mode the switch does not match, such as None,
        /// leaves View unchanged.
        /// </summary>
        internal void SetViewMode(ExplorerViewMode mode)
        {
            if (viewMode == mode)
                return;

            switch (mode)
            {
                case ExplorerViewMode.DetailsView:
                    View = System.Windows.Forms.View.Details;
                    break;
                case ExplorerViewMode.ListView:
                    View = System.Windows.Forms.View.List;
                    break;
                case ExplorerViewMode.SmallIconsView:
                    View = System.Windows.Forms.View.SmallIcon;
                    break;
                case ExplorerViewMode.LargeIconsView:
                    View = System.Windows.Forms.View.LargeIcon;
                    break;
                case ExplorerViewMode.TilesView:
                    View = System.Windows.Forms.View.LargeIcon;
                    break;
                case ExplorerViewMode.ThumbnailsView:
                    View = System.Windows.Forms.View.LargeIcon;
                    break;
            }

            Utils.GetIconSize(viewMode);
            Utils.GetIconSize(mode);
            // Sized from the new mode rather than from viewMode, which still holds the old mode
            // until it is assigned below.
            iconLoader = new FileIconLoader(Utils.GetIconSize(mode));
            Utils.ApplyImageList(iconLoader.ImageList, this);
            iconLoader.IconLoaded += new IconLoadedHandler(OnIconLoaded);
            if (View == System.Windows.Forms.View.Details ||
                View == System.Windows.Forms.View.List ||
                View == System.Windows.Forms.View.SmallIcon)
            {
                SmallImageList = iconLoader.ImageList;
            }
            else
                LargeImageList = iconLoader.ImageList;

            viewMode = mode;
            // Discards every cached ListViewItem, so rows are rebuilt with image indices from the
            // new loader's ImageList.
            RebuildItems();
        }
        #endregion

        /// <summary>
        /// VirtualListSize is the row count the control will ask OnRetrieveVirtualItem for. The
        /// event lets the owner display the same count.
        /// </summary>
        private void SetItemCount(int count)
        {
            VirtualListSize = count;
            if (ItemCountChanged != null)
                ItemCountChanged(count);
        }

        /// <summary>
        /// Sets the row count first, then refills listItems with folders followed by files, each
        /// paired with a null row, and sorts the whole list with itemComparer. For example, 2
        /// subfolders and 3 files give VirtualListSize 5 and five entries whose final order the
        /// comparer decides. When the folder or either child list is null, only listItems is
        /// emptied and VirtualListSize is left as it was.
        /// </summary>
        private void RebuildItems()
        {
            if (currentFolder != null &&
                currentFolder.SubDirectories != null &&
                currentFolder.Files != null)
            {
                SetItemCount(currentFolder.SubDirectories.Count + currentFolder.Files.Count);
                listItems.Clear();
                // Copies the children into local lists and adds from those copies.
                List<CloudClient.Model.ICloudFolder> directories = new List<CloudClient.Model.ICloudFolder>(GetCurrentFolder().SubDirectories);
                foreach (CloudClient.Model.ICloudItem item in directories)
                {
                    listItems.Add(new KeyValuePair<CloudClient.Model.ICloudItem, System.Windows.Forms.ListViewItem>(item, null));
                }
                List<CloudClient.Model.ICloudFile> files = new List<CloudClient.Model.ICloudFile>(GetCurrentFolder().Files);
                foreach (CloudClient.Model.ICloudItem item in files)
                {
                    listItems.Add(new KeyValuePair<CloudClient.Model.ICloudItem, System.Windows.Forms.ListViewItem>(item, null));
                }

                // A comparer exception is swallowed, so rows still display, but their order is
                // then not guaranteed to follow the sort settings.
                try
                {
                    listItems.Sort(itemComparer);
                }
                catch
                { }
                // Forces a repaint so the control requests the rows again and shows the new,
                // uncached entries.
                if (VirtualListSize > 0)
                {
                    this.Invalidate();
                }
            }
            else
            {
                listItems.Clear();
            }
        }
        
        /// <summary>
        /// Runs Bootstrap.EnsureInitialized before anything else, then InitializeComponent, which
        /// must create the menu fields before the Click handlers below are attached. The four
        /// columns are built here in code. Their English captions are replaced by ApplyLanguage.
        /// </summary>
        public ExplorerListView()
        {
            Bootstrap.EnsureInitialized();

            InitializeComponent();
            this.DoubleBuffered = true;

            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.columnSize = new System.Windows.Forms.ColumnHeader();
            this.columnDate = new System.Windows.Forms.ColumnHeader();
            this.columnType = new System.Windows.Forms.ColumnHeader();
            this.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnName,
            this.columnSize,
            this.columnDate,
            this.columnType});
            this.columnName.Text = "Name";
            this.columnName.Width = 150;
            this.columnSize.Text = "Size";
            this.columnSize.Width = 110;
            this.columnDate.Text = "Date";
            this.columnDate.Width = 116;
            this.columnType.Text = "Type";
            this.columnType.Width = 116;
            SetViewMode(ExplorerViewMode.None);

            this.Font = System.Drawing.SystemFonts.IconTitleFont;
            // With VirtualMode on, Items[i] is served through OnRetrieveVirtualItem, which is how
            // the handlers below can read Tag from Items[SelectedIndices[i]].
            this.VirtualMode = true;
            this.LabelEdit = true;
            this.HideSelection = false;
            this.FullRowSelect = true;
            this.AllowDrop = true;
            this.ShowItemToolTips = true;
            this.AllowColumnReorder = true;
            // Every item stays in this menu; OnContextMenuOpening shows or hides items for each
            // opening based on the selection.
            this.ContextMenuStrip = contextMenuListItem;

            this.toolStripMenuItemDelete.Click += new System.EventHandler(OnDeleteClick);
            this.toolStripMenuItemCopy.Click += new System.EventHandler(OnCopyClick);
            this.toolStripMenuItemPaste.Click += new System.EventHandler(OnPasteClick);
            this.toolStripMenuItemCut.Click += new System.EventHandler(OnCutClick);
            this.toolStripMenuItemNewFolder.Click += new System.EventHandler(NewFolderClick);
            this.toolStripMenuItemOpenWebBrowser.Click += new System.EventHandler(OnOpenWebBrowserClick);
            this.toolStripMenuItemRename.Click += new System.EventHandler(OnRenameClick);
            this.toolStripMenuItemPlay.Click += new System.EventHandler(OnPlayClick);
            this.toolStripMenuItemShareLink.Click += new System.EventHandler(OnShareLinkClick);
            this.toolStripMenuItemOpen.Click += new System.EventHandler(OnOpenClick);
            this.toolStripMenuItemProperties.Click += new System.EventHandler(OnPropertiesClick);

            // Created here, before SetViewMode or a folder change can call RebuildItems with real
            // content.
            Utils.ApplyMenuStyle(contextMenuListItem);
            itemComparer = new CloudItemComparer();
            listItems = new List<KeyValuePair<CloudClient.Model.ICloudItem, System.Windows.Forms.ListViewItem>>();
            sortColumn = 0;
            sortAscending = true;

            ApplyLanguage();
            // Reading Handle creates the native window now, which also runs OnHandleCreated. The
            // same message and arguments are sent again in OnEnter and OnSelectedIndexChanged.
            NativeMethods.SendMessage(this.Handle, 0x127, 0x10001, IntPtr.Zero);


            // Uses the same "FilesList" prefix that the reorder and width-change handlers save
            // under.
            LoadColumnLayout("FilesList");
        }

        #region Menu
        /// <summary>
        /// Looks up every caption by key in the current language. Calling it again relabels the
        /// columns and menu. The share-link caption gets "..." appended because that command opens
        /// a dialog.
        /// </summary>
        public void ApplyLanguage()
        {
            columnName.Text = Language.GetInstance().GetString("NAME");
            columnSize.Text = Language.GetInstance().GetString("SIZE");
            columnDate.Text = Language.GetInstance().GetString("DATE");
            columnType.Text = Language.GetInstance().GetString("TYPE");

            toolStripMenuItemDelete.Text = Language.GetInstance().GetString("DELETE");
            toolStripMenuItemCopy.Text = Language.GetInstance().GetString("COPY");
            toolStripMenuItemPaste.Text = Language.GetInstance().GetString("PASTE");
            toolStripMenuItemRename.Text = Language.GetInstance().GetString("RENAME");
            toolStripMenuItemCut.Text = Language.GetInstance().GetString("CUT");
            toolStripMenuItemNewFolder.Text = Language.GetInstance().GetString("NEWFOLDER");
            toolStripMenuItemOpenWebBrowser.Text = Language.GetInstance().GetString("OPENINBROWSER");


            toolStripMenuItemPlay.Text = Language.GetInstance().GetString("PLAY");
            toolStripMenuItemShareLink.Text = Language.GetInstance().GetString("SHARELINK") + "...";

            toolStripMenuItemOpen.Text = Language.GetInstance().GetString("OPEN");
            toolStripMenuItemProperties.Text = Language.GetInstance().GetString("PROPERTIES");
        }

        /// <summary>
        /// Uses only the first selected row. Files and folders open different non-modal property
        /// forms; a Tag of any other type does nothing.
        /// </summary>
        private void OnPropertiesClick(object sender, EventArgs args)
        {
            if (SelectedIndices.Count == 0)
                return;
            System.Windows.Forms.ListViewItem item = this.Items[this.SelectedIndices[0]];
            CloudClient.Model.ICloudItem ici = item.Tag as CloudClient.Model.ICloudItem;
            if (ici is CloudClient.Model.ICloudFile)
            {
                CloudClient.Forms.FormFileProperties ffp = new CloudClient.Forms.FormFileProperties(ici as CloudClient.Model.ICloudFile);
                ffp.Show();
                return;
            }
            if (ici is CloudClient.Model.ICloudFolder)
            {
                CloudClient.Forms.FormFolderProperties ffp = new CloudClient.Forms.FormFolderProperties(ici as CloudClient.Model.ICloudFolder);
                ffp.Show();
            }
        }

        /// <summary>
        /// Gets a download URL for the first selected file and launches a player on it; an empty
        /// URL returns silently. If a built-in player executable is found, it is used; otherwise
        /// the shell command associated with the file's extension is used as a template, with %1
        /// and %L replaced by the URL. Any exception, including a missing association or a failed
        /// process start, shows the warning below.
        /// </summary>
        private void OnPlayClick(object sender, EventArgs args)
        {
            try
            {
                if (SelectedIndices.Count == 0)
                    return;
                System.Windows.Forms.ListViewItem item = this.Items[this.SelectedIndices[0]];
                CloudClient.Model.ICloudFile ici = item.Tag as CloudClient.Model.ICloudFile;
                string fileurl = ici.GetDownloadUrl();
                if (fileurl.Length == 0)
                    return;
                string filename, arguments;
                string exeCmd = Utils.GetBuiltInPlayerExecutable();
                if (!String.IsNullOrEmpty(exeCmd))
                {
                    filename = exeCmd;
                    arguments = "--started-from-file \"" + fileurl + "\"";
                }
                else
                {
                    string exe = Utils.GetAssociatedCommand(Utils.GetExtension(ici.Name));
                    exe = exe.Replace("%1", fileurl);
                    exe = exe.Replace("%L", fileurl);
                    // Splits the command into program and arguments. With a quoted program, the
                    // text between the first two quotes is the program and the rest the arguments.
                    // For example, "C:\p\x.exe" "%1" with URL u gives program C:\p\x.exe and
                    // arguments  "u".
                    if (exe.StartsWith("\""))
                    {
                        filename = exe.Substring(1, exe.IndexOf('\"', 1) - 1);
                        arguments = exe.Substring(exe.IndexOf('\"', 1) + 1);
                    }
                    else
                    {
                        // Unquoted commands split at the first space found from index 1 onward. A
                        // command with no space makes IndexOf return -1, Substring throws, and the
                        // catch below reports it.
                        filename = exe.Substring(0, exe.IndexOf(' ', 1));
                        arguments = exe.Substring(exe.IndexOf(' ', 1) + 1);
                    }

                }
                // Removes the flag text from whichever branch built the arguments, so in the
                // built-in player case the process receives only the quoted URL.
                arguments = arguments.Replace("--started-from-file ", "");
                System.Diagnostics.Process.Start(filename, arguments);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Could not open default player, we recommend to install VideoLAN player",
                    "Calmevia Explorer", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Delegates to the item itself. OnContextMenuOpening shows this command only when the
        /// provider supports opening in a browser.
        /// </summary>
        private void OnOpenWebBrowserClick(object sender, EventArgs args)
        {
            if (SelectedIndices.Count == 0)
                return;

            System.Windows.Forms.ListViewItem item = this.Items[this.SelectedIndices[0]];
            CloudClient.Model.ICloudItem ici = item.Tag as CloudClient.Model.ICloudItem;

            ici.OpenInWebBrowser();
        }

        private void OnShareLinkClick(object sender, EventArgs args)
        {
            if (SelectedIndices.Count == 0)
                return;

            System.Windows.Forms.ListViewItem item = this.Items[this.SelectedIndices[0]];
            CloudClient.Model.ICloudItem ici = item.Tag as CloudClient.Model.ICloudItem;

            // Modal dialog for the first selected item, disposed as soon as it closes.
            using (ShareLinkForm linkForm = new ShareLinkForm())
            {
                linkForm.SetItem(ici);
                linkForm.ShowDialog();
            }
        }


        /// <summary>
        /// Finds the entry for the item by reference and returns after the first match. If its row
        /// has not been built yet, nothing changes here, and CreateListViewItem asks the loader for
        /// the index when the row is built. Otherwise it sets the image and redraws from the row
        /// above through the row itself, clamped at 0. For example, row 5 redraws rows 4 to 5, and
        /// row 0 redraws only row 0.
        /// </summary>
        private void OnIconLoaded(CloudClient.Model.ICloudItem cloudItem, bool loaded, object imageIndex)
        {
            foreach (KeyValuePair<CloudClient.Model.ICloudItem, System.Windows.Forms.ListViewItem> entry in listItems)
            {
                if (entry.Key == cloudItem)
                {
                    if (entry.Value != null)
                    {
                        entry.Value.ImageIndex = ((int)imageIndex);
                        int firstIndex = entry.Value.Index - 1;
                        if (firstIndex < 0)
                            firstIndex = 0;
                        int lastIndex = entry.Value.Index;
                        RedrawItems(firstIndex, lastIndex, true);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Starts in-place editing of the first selected row; OnBeforeLabelEdit and
        /// OnAfterLabelEdit handle the edit from there.
        /// </summary>
        private void OnRenameClick(object sender, EventArgs args)
        {
            if (SelectedIndices.Count > 0)
            {
                System.Windows.Forms.ListViewItem item = this.Items[this.SelectedIndices[0]];
                item.BeginEdit();
            }
        }

        /// <summary>
        /// Creates the folder inside the first selected row when that row is a folder, otherwise
        /// inside the current folder. A cancelled dialog or an empty name does nothing; a false
        /// result from CreateFolder shows an error naming the parent folder.
        /// </summary>
        public void NewFolderClick(object sender, EventArgs args)
        {
            string newFolderName = "";
            CloudClient.Model.ICloudFolder dir = currentFolder;
            if (SelectedIndices.Count > 0)
            {
                System.Windows.Forms.ListViewItem item = this.Items[this.SelectedIndices[0]];
                CloudClient.Model.ICloudItem ici = item.Tag as CloudClient.Model.ICloudItem;
                if (ici is CloudClient.Model.ICloudFolder)
                {
                    dir = ici as CloudClient.Model.ICloudFolder;
                }
            }
            if (dir == null)
                return;

            if (InputBox.Show(Language.GetInstance().Format("CREATESUBFOLDERFOR", dir.Name),
                    Language.GetInstance().GetString("NEWFOLDERNAME"), ref newFolderName) == System.Windows.Forms.DialogResult.OK && newFolderName.Length > 0)
            {
                if (!GetAccount().CreateFolder(dir, newFolderName))
                {
                    System.Windows.Forms.MessageBox.Show("Error creating folder " + dir.Name, "New folder",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Pastes into the first selected row when it is a folder, otherwise into the current
        /// folder. A selected row without a Tag aborts the paste. The work is handed to the folder
        /// loader's task queue rather than done here.
        /// </summary>
        private void OnPasteClick(object sender, EventArgs args)
        {
            CloudClient.Model.ICloudFolder dstFolder = currentFolder;

            if (SelectedIndices.Count > 0)
            {
                System.Windows.Forms.ListViewItem item = this.Items[this.SelectedIndices[0]];
                if (item != null && item.Tag != null)
                {
                    CloudClient.Model.ICloudItem ici = item.Tag as CloudClient.Model.ICloudItem;
                    if (ici is CloudClient.Model.ICloudFolder)
                    {
                        dstFolder = ici as CloudClient.Model.ICloudFolder;
                    }
                }
                else
                    return;
            }

            CloudAccount.PasteFromClipboard(dstFolder, GetFolderLoader().GetTaskQueue());
        }

        /// <summary>
        /// Returns the selected items in SelectedIndices order. The cast uses as, so a Tag that is
        /// not a cloud item adds a null entry.
        /// </summary>
        private List<CloudClient.Model.ICloudItem> GetSelectedItems()
        {
            List<CloudClient.Model.ICloudItem> items = new List<CloudClient.Model.ICloudItem>();

            for (int i = 0; i < SelectedIndices.Count; i++)
            {
                System.Windows.Forms.ListViewItem item = this.Items[this.SelectedIndices[i]];
                CloudClient.Model.ICloudItem ici = item.Tag as CloudClient.Model.ICloudItem;
                items.Add(ici);
            }

            return items;
        }

        /// <summary>
        /// Shows the wait cursor while the selection is handed to the clipboard manager. A failure
        /// shows a localized message, and the cursor is reset on both paths.
        /// </summary>
        private void OnCopyClick(object sender, EventArgs args)
        {
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                List<CloudClient.Model.ICloudItem> items = GetSelectedItems();
                ClipboardManager.GetInstance().Copy(items);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show(Language.GetInstance().GetString("FILESNOTCOPIED"));
            }
            this.Cursor = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Same pattern as OnCopyClick but calls Cut, marking the items to be moved when pasted.
        /// </summary>
        private void OnCutClick(object sender, EventArgs args)
        {
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                List<CloudClient.Model.ICloudItem> items = GetSelectedItems();
                ClipboardManager.GetInstance().Cut(items);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Files could not be cut");
            }
            this.Cursor = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Asks for confirmation first: one row uses DELETESURE with the row's text, several use
        /// DELETESUREITEMS with the count, so 3 rows pass "3". Rows with a cloud item are greyed to
        /// mark the pending delete, all are sent to the account in one call, and the selection is
        /// cleared.
        /// </summary>
        private void OnDeleteClick(object sender, EventArgs args)
        {
            if (SelectedIndices.Count == 0)
                return;

            string messageCaptation;
            if (SelectedIndices.Count == 1)
            {
                messageCaptation = Language.GetInstance().Format("DELETESURE",
                                                Items[SelectedIndices[0]].Text);
            }
            else
                messageCaptation = Language.GetInstance().Format("DELETESUREITEMS", SelectedIndices.Count.ToString());

            if (System.Windows.Forms.MessageBox.Show(messageCaptation,
                Language.GetInstance().GetString("DELETE"),
                System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.No)
                return;

            List<CloudClient.Model.ICloudItem> items = new List<CloudClient.Model.ICloudItem>();
            for (int i = 0; i < SelectedIndices.Count; i++)
            {
                System.Windows.Forms.ListViewItem item = this.Items[this.SelectedIndices[i]];
                // A direct cast: null Tags are skipped below.
                CloudClient.Model.ICloudItem ici = (CloudClient.Model.ICloudItem)item.Tag;
                if (ici != null)
                {
                    items.Add(ici);

                    item.ForeColor = System.Drawing.Color.Gray;
                }
            }

            GetAccount().DeleteItems(items.ToArray());
            SelectedIndices.Clear();
        }

        private void OnOpenClick(object sender, EventArgs args)
        {
            OpenSelectedItem(true);
        }

        /// <summary>
        /// Reads currentFolder and both child lists directly, so they must be loaded and non-null.
        /// RebuildItems then sets the same count again and re-sorts.
        /// </summary>
        public void RefreshItems()
        {
            SetItemCount(currentFolder.SubDirectories.Count + currentFolder.Files.Count);
            RebuildItems();
        }
        #endregion

        #region Columns

        /// <summary>
        /// Applies the explorer theme and draws the sort arrow for the current column and direction
        /// once the layout is initialized; any failure is ignored.
        /// </summary>
        protected override void InitLayout()
        {
            base.InitLayout();

            try
            {
                System.Windows.Forms.SortOrder sorting = (sortAscending ? System.Windows.Forms.SortOrder.Ascending : System.Windows.Forms.SortOrder.Descending);
                NativeMethods.SetWindowTheme(this.Handle, "explorer", null);
                ListViewHelper.SetSortIcon(this, sortColumn, sorting);
            }
            catch { }
        }

        /// <summary>
        /// Reapplies the theme every time the native handle is created, including when it is
        /// recreated.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            NativeMethods.SetWindowTheme(this.Handle, "explorer", null);
        }
        #endregion

        /// <summary>
        /// Ignores loads for folders that are no longer shown by comparing references; state is not
        /// used.
        /// </summary>
        public void OnFolderLoaded(CloudClient.Model.ICloudFolder folder, object state)
        {
            if (currentFolder == folder)
            {
                SetCurrentFolder(folder);
            }
        }

        #region Draw

        /// <summary>
        /// Builds the four subitems in column order: Name, Size, Date, Type. A null item yields
        /// four blank subitems, so the row still matches the column count.
        /// </summary>
        private System.Windows.Forms.ListViewItem CreateListViewItem(CloudClient.Model.ICloudItem cloudItem)
        {
            if (cloudItem == null)
            {
                return new System.Windows.Forms.ListViewItem(new string[]{"", "", "", ""});
            }

            string fileSize = "";
            // Files always show a size; folders show one only when the provider supports folder
            // sizes, otherwise the cell is blank.
            if ((cloudItem is CloudClient.Model.ICloudFile) ||
                GetAccount().Provider.SupportsFeature(CloudClient.Model.CloudFeatures.ShowSizeInFolders))
            {
                fileSize = Utils.FormatSize(cloudItem.Size);
            }

            // Converted to local time and formatted with the current culture's default date and
            // time pattern.
            DateTime dateLocal = cloudItem.UpdatedTime.ToLocalTime();
            string updatedTime = "";
            updatedTime = dateLocal.ToString();

            // The type text uses the ".FOLDER" key for folders and the full name for files, so
            // FileTypes decides the description.
            System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem(new string[]
            {
                cloudItem.Name,
                fileSize,
                updatedTime,
                cloudItem is CloudClient.Model.ICloudFolder ?
                    FileTypes.GetInstance().GetTypeDescription(".FOLDER") :
                    FileTypes.GetInstance().GetTypeDescription(cloudItem.Name)
            });
            item.Tag = cloudItem;
            // Folders use image 0 of the loader's list; files get whatever index the icon loader
            // reports now, which OnIconLoaded may replace later.
            if (cloudItem is CloudClient.Model.ICloudFolder)
                item.ImageIndex = 0;
            else
                item.ImageIndex = iconLoader.GetImageIndex(cloudItem as CloudClient.Model.ICloudFile);

            return item;
        }

        /// <summary>
        /// Serves row e.ItemIndex from listItems. If the list is shorter than the requested index,
        /// it is rebuilt first. The row is built on first request and written back as a new pair,
        /// since KeyValuePair is a struct and cannot be changed in place.
        /// </summary>
        protected override void OnRetrieveVirtualItem(System.Windows.Forms.RetrieveVirtualItemEventArgs e)
        {
            if (listItems.Count <= e.ItemIndex)
            {
                RebuildItems();
            }
            System.Windows.Forms.ListViewItem item;
            CloudClient.Model.ICloudItem ici;
            item = listItems[e.ItemIndex].Value;
            if (item == null)
            {
                ici = listItems[e.ItemIndex].Key;
                item = CreateListViewItem(ici);
                listItems[e.ItemIndex] = new KeyValuePair<CloudClient.Model.ICloudItem, System.Windows.Forms.ListViewItem>(ici, item);
            }
            e.Item = item;
        }

        /// <summary>
        /// Root folders, with no Parent, cannot be renamed. For anything else, the edit box's
        /// selection is limited to the name without its extension, for example 6 characters of
        /// "report.pdf". Failures while selecting are ignored.
        /// </summary>
        protected override void OnBeforeLabelEdit(System.Windows.Forms.LabelEditEventArgs e)
        {
            System.Windows.Forms.ListViewItem item = listItems[e.Item].Value;
            CloudClient.Model.ICloudItem file = (CloudClient.Model.ICloudItem)item.Tag;
            if (file is CloudClient.Model.ICloudFolder && file.Parent == null)
            {
                e.CancelEdit = true;
            }
            else
            {
                IntPtr editBox;
                editBox = IntPtr.Zero;
                editBox = NativeMethods.SendMessage(this.Handle, LVM_GETEDITCONTROL, 0, IntPtr.Zero);
                try
                {
                    int sel = Path.GetFileNameWithoutExtension(item.Text).Length;
                    NativeMethods.SendMessage(editBox, EM_SETSEL, 0, (IntPtr)sel);
                }
                catch
                {

                }
            }
            base.OnBeforeLabelEdit(e);
        }

        /// <summary>
        /// A null label means the edit was cancelled or left unchanged, so nothing happens.
        /// Otherwise the rename goes to the account and the row is greyed to mark the pending
        /// change.
        /// </summary>
        protected override void OnAfterLabelEdit(System.Windows.Forms.LabelEditEventArgs e)
        {
            if (e.Label == null)
                return;
            System.Windows.Forms.ListViewItem item = this.Items[e.Item];
            CloudClient.Model.ICloudItem file = (CloudClient.Model.ICloudItem)item.Tag;

            GetAccount().RenameItem(file, e.Label);

            this.Items[e.Item].ForeColor = System.Drawing.Color.Gray;
            base.OnAfterLabelEdit(e);
        }

        #endregion

        #region DragDrop

        /// <summary>
        /// Collects the selected items and starts a drag offering copy or move. If the clipboard
        /// manager returns null drag data, no drag starts.
        /// </summary>
        protected override void OnItemDrag(System.Windows.Forms.ItemDragEventArgs e)
        {
            if (this.SelectedIndices.Count <= 0)
                return;

            List<CloudClient.Model.ICloudItem> items = new List<CloudClient.Model.ICloudItem>();
            for (int i = 0; i < SelectedIndices.Count; i++)
            {
                System.Windows.Forms.ListViewItem realItem = this.Items[this.SelectedIndices[i]];
                items.Add(realItem.Tag as CloudClient.Model.ICloudItem);
            }

            object dragData = ClipboardManager.GetInstance().CreateDragData(items);
            if (dragData != null)
            {
                DoDragDrop(dragData, System.Windows.Forms.DragDropEffects.Copy | System.Windows.Forms.DragDropEffects.Move);
            }
            base.OnItemDrag(e);
        }

        /// <summary>
        /// Offers Move on entry; OnDragOver replaces this with the effect CloudAccount computes for
        /// the actual target.
        /// </summary>
        protected override void OnDragEnter(System.Windows.Forms.DragEventArgs e)
        {
            e.Effect = System.Windows.Forms.DragDropEffects.Move;

            base.OnDragEnter(e);
        }

        /// <summary>
        /// Converts the cursor from screen to client coordinates and resolves the target: a folder
        /// row under the cursor, otherwise the current folder, including over a file row or empty
        /// space. Only folder rows that accept the drop are highlighted.
        /// </summary>
        protected override void OnDragOver(System.Windows.Forms.DragEventArgs e)
        {
            System.Drawing.Point cp;

            cp = new System.Drawing.Point();
            cp.X = e.X;
            cp.Y = e.Y;

            cp = this.PointToClient(cp);

            System.Windows.Forms.ListViewItem dragOverItem = this.GetItemAt(cp.X, cp.Y);

            CloudClient.Model.ICloudFolder dstFolder;
            if (dragOverItem == null)
            {
                dstFolder = GetCurrentFolder();
            }
            else
            {
                if (dragOverItem.Tag is CloudClient.Model.ICloudFolder)
                    dstFolder = (CloudClient.Model.ICloudFolder)dragOverItem.Tag;
                else
                    dstFolder = GetCurrentFolder();
            }

            e.Effect = CloudAccount.GetDropEffect(e, dstFolder);

            if (e.Effect != System.Windows.Forms.DragDropEffects.None &&
                dragOverItem != null && dragOverItem.Tag is CloudClient.Model.ICloudFolder)
            {
                SetDropHighlight(dragOverItem);
            }
            else
            {
                SetDropHighlight(null);
            }

            base.OnDragOver(e);
        }

        /// <summary>
        /// Clears the highlight, then resolves the target again from the drop point the same way
        /// OnDragOver does, and hands the data to CloudAccount.DropData together with the loader's
        /// task queue.
        /// </summary>
        protected override void OnDragDrop(System.Windows.Forms.DragEventArgs e)
        {
            SetDropHighlight(null);

            System.Drawing.Point cp;
            cp = new System.Drawing.Point();
            cp.X = e.X;
            cp.Y = e.Y;
            cp = this.PointToClient(cp);
            System.Windows.Forms.ListViewItem dragOverItem = this.GetItemAt(cp.X, cp.Y);
            CloudClient.Model.ICloudFolder dstFolder;
            if (dragOverItem == null)
            {
                dstFolder = GetCurrentFolder();
                SetDropHighlight(null);
            }
            else
            {
                if (dragOverItem.Tag is CloudClient.Model.ICloudFolder)
                    dstFolder = (CloudClient.Model.ICloudFolder)dragOverItem.Tag;
                else
                    dstFolder = GetCurrentFolder();

            }
            CloudAccount.DropData(dstFolder, e, GetFolderLoader().GetTaskQueue());

            base.OnDragDrop(e);
        }

        /// <summary>
        /// Removes the drop highlight when the drag leaves the control.
        /// </summary>
        protected override void OnDragLeave(EventArgs e)
        {
            SetDropHighlight(null);
        }

        /// <summary>
        /// Restores the previous row to the window color before tinting the new one. Passing the
        /// row already highlighted does nothing, and null clears the highlight.
        /// </summary>
        private void SetDropHighlight(System.Windows.Forms.ListViewItem item)
        {
            if (item == dropHighlightItem)
                return;

            if (dropHighlightItem != null)
                dropHighlightItem.BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Window);
            dropHighlightItem = item;
            if (dropHighlightItem != null)
                dropHighlightItem.BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.LightGray);
        }

        #endregion

        #region Keyboard

        /// <summary>
        /// Sends the same message as the constructor whenever the control receives focus.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            NativeMethods.SendMessage(this.Handle, 0x127, 0x00010001, IntPtr.Zero);

            base.OnEnter(e);
        }

        /// <summary>
        /// Repeats the same message after every selection change.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);

            NativeMethods.SendMessage(this.Handle, 0x127, 0x00010001, IntPtr.Zero);

        }

        /// <summary>
        /// Clicking the sorted column flips the direction; clicking another column keeps the
        /// current direction for the new column. The comparer is updated, the rows are rebuilt and
        /// re-sorted, and the header arrow is moved.
        /// </summary>
        protected override void OnColumnClick(System.Windows.Forms.ColumnClickEventArgs e)
        {
            if (sortColumn == e.Column)
            {
                sortAscending = !sortAscending;
            }
            sortColumn = e.Column;

            itemComparer.SortColumn = sortColumn;
            itemComparer.Ascending = sortAscending;

            listItems.Clear();
            RebuildItems();

            System.Windows.Forms.SortOrder sorting = (sortAscending ? System.Windows.Forms.SortOrder.Ascending : System.Windows.Forms.SortOrder.Descending);
            ListViewHelper.SetSortIcon(this, sortColumn, sorting);

            base.OnColumnClick(e);
        }

        /// <summary>
        /// Ctrl+E selects all, Ctrl+C, Ctrl+X and Ctrl+V copy, cut and paste, and Delete deletes.
        /// The base handler still runs afterwards for every key.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyData == (System.Windows.Forms.Keys.E | System.Windows.Forms.Keys.Control))
                ListViewHelper.SelectAll(this);
            if (e.KeyData == (System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control))
                this.OnCopyClick(this, e);
            if (e.KeyData == (System.Windows.Forms.Keys.X | System.Windows.Forms.Keys.Control))
                this.OnCutClick(this, e);
            if (e.KeyData == (System.Windows.Forms.Keys.V | System.Windows.Forms.Keys.Control))
                this.OnPasteClick(this, e);
            if (e.KeyData == (System.Windows.Forms.Keys.Delete))
                this.OnDeleteClick(this, e);

            base.OnKeyDown(e);
        }

        /// <summary>
        /// With no selection, it hides every item-specific command, leaving Paste and New Folder.
        /// With a selection, Open, Cut, Copy, Delete, Rename and Properties show, the browser
        /// command follows the provider feature, and Play and Share Link can appear only for a
        /// single selection. Paste is enabled when the clipboard holds a file drop list or
        /// "cloudfiles" data.
        /// </summary>
        private void OnContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs args)
        {
            if (SelectedIndices.Count == 0)
            {
                toolStripMenuItemCopy.Visible = false;
                toolStripMenuItemCut.Visible = false;
                toolStripMenuItemDelete.Visible = false;
                toolStripSeparator1.Visible = false;
                toolStripMenuItemRename.Visible = false;
                toolStripMenuItemOpenWebBrowser.Visible = false;
                toolStripMenuItemShareLink.Visible = false;
                toolStripSeparator2.Visible = false;
                toolStripMenuItemOpen.Visible = false;
                toolStripSeparator3.Visible = false;
                toolStripMenuItemPlay.Visible = false;
                toolStripSeparatorProperties.Visible = false;
                toolStripMenuItemProperties.Visible = false;
            }
            else
            {
                toolStripMenuItemCopy.Visible = true;
                toolStripMenuItemCut.Visible = true;
                toolStripMenuItemDelete.Visible = true;
                toolStripSeparator1.Visible = true;
                toolStripMenuItemRename.Visible = true;
                toolStripSeparatorProperties.Visible = true;
                toolStripMenuItemProperties.Visible = true;

                bool enableOpenWebBrowser = GetAccount().Provider.SupportsFeature(CloudClient.Model.CloudFeatures.OpenFileInBrowser);
                toolStripMenuItemOpenWebBrowser.Visible = enableOpenWebBrowser;

                bool playVideoEnabled = false, shareLinkEnabled = false;
                toolStripMenuItemOpen.Visible = true;

                toolStripSeparator3.Visible = true;
                if (SelectedIndices.Count == 1)
                {
                    string ext = Utils.GetExtension(Items[SelectedIndices[0]].Text);
                    // Matches the lowercased extension as a substring of the concatenated list, so
                    // ".mp4" is found and Play is enabled.
                    bool isVideoFile = (!String.IsNullOrEmpty(ext) && ".avi.mkv.mp4.flv.mpeg.mpg.mov.3gp".Contains(ext.ToLower()));
                    toolStripMenuItemPlay.Enabled = isVideoFile;

                    // Play is shown only when the file is a video and the provider supports
                    // playback.
                    playVideoEnabled = isVideoFile && GetAccount().Provider.SupportsFeature(CloudClient.Model.CloudFeatures.PlayVideo);
                    toolStripMenuItemPlay.Visible = playVideoEnabled;

                    shareLinkEnabled = GetAccount().Provider.SupportsFeature(CloudClient.Model.CloudFeatures.CreateSharedLink);
                    toolStripMenuItemShareLink.Visible = shareLinkEnabled;
                }
                else
                {
                    toolStripMenuItemPlay.Enabled = playVideoEnabled;
                    toolStripMenuItemPlay.Visible = false;
                    toolStripMenuItemShareLink.Visible = false;
                }
                // The optional separator shows only when the browser or play command is visible
                // above it.
                toolStripSeparatorOptional.Visible = (enableOpenWebBrowser || playVideoEnabled);
            }

            if (!System.Windows.Forms.Clipboard.ContainsFileDropList() && !System.Windows.Forms.Clipboard.ContainsData("cloudfiles"))
                toolStripMenuItemPaste.Enabled = false;
            else
                toolStripMenuItemPaste.Enabled = true;
        }

        /// <summary>
        /// Passes false, so a double-click opens files in the viewer but does nothing for folders.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);

            OpenSelectedItem(false);
        }

        /// <summary>
        /// Acts only on the first selected item. Files open in a new viewer form, which is shown
        /// before the file is loaded into it. Folders raise FolderOpenRequested, but only when
        /// openFolders is true.
        /// </summary>
        private void OpenSelectedItem(bool openFolders)
        {
            List<CloudClient.Model.ICloudItem> items = GetSelectedItems();
            if (items.Count > 0)
            {
                if (items[0] is CloudClient.Model.ICloudFile)
                {
                    FileViewerForm vp = new FileViewerForm();
                    vp.Show();
                    vp.OpenFile(items[0] as CloudClient.Model.ICloudFile);
                }
                else if (openFolders && items[0] is CloudClient.Model.ICloudFolder)
                {
                    if (FolderOpenRequested != null)
                        FolderOpenRequested(items[0] as CloudClient.Model.ICloudFolder, null, true);
                }
            }
        }

        /// <summary>
        /// Case-insensitive prefix search for type-to-find. It takes the first match at or after
        /// StartIndex and otherwise wraps to the first match before it. For example, with names
        /// apple, avocado, banana, StartIndex 2 and text "a", nothing matches from index 2, so
        /// Index becomes 0.
        /// </summary>
        protected override void OnSearchForVirtualItem(System.Windows.Forms.SearchForVirtualItemEventArgs e)
        {
            int firstItemIdx = -1;
            int itemIdx = 0;
            foreach (KeyValuePair<CloudClient.Model.ICloudItem, System.Windows.Forms.ListViewItem> item in listItems)
            {
                if (itemIdx < e.StartIndex)
                {
                    if (firstItemIdx < 0 &&
                        item.Key.Name.ToLower().StartsWith(e.Text.ToLower()))
                    {
                        firstItemIdx = itemIdx;
                    }
                }
                else
                {
                    if (item.Key.Name.ToLower().StartsWith(e.Text.ToLower()))
                    {
                        e.Index = itemIdx;
                        break;
                    }
                }

                itemIdx++;
            }
            if (firstItemIdx >= 0 &&
                e.Index < 0)
                e.Index = firstItemIdx;
            base.OnSearchForVirtualItem(e);
        }
        #endregion

        #region Layout

        /// <summary>
        /// Saves widths and order every time a column is dragged to a new position.
        /// </summary>
        protected override void OnColumnReordered(System.Windows.Forms.ColumnReorderedEventArgs e)
        {
            base.OnColumnReordered(e);
            SaveColumnLayout("FilesList");
        }

        /// <summary>
        /// Skips saving while LoadColumnWidths is applying stored widths.
        /// </summary>
        protected override void OnColumnWidthChanged(System.Windows.Forms.ColumnWidthChangedEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            if (!loadingColumnWidths)
                SaveColumnLayout("FilesList");
        }

        /// <summary>
        /// Stores each column's width and display position under keys made of the prefix,
        /// "ColumnWidth-" or "ColumnPosition-", and the column's creation index, then writes the
        /// settings out on each call.
        /// </summary>
        public void SaveColumnLayout(string prefix)
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                AppSettings.GetInstance().Values.Set(prefix + "ColumnWidth-" + i.ToString(), Columns[i].Width);
                AppSettings.GetInstance().Values.Set(prefix + "ColumnPosition-" + i.ToString(), Columns[i].DisplayIndex);
            }
            AppSettings.GetInstance().Values.Save();
        }

        /// <summary>
        /// Applies stored widths from 1 to 1999 only; a missing key, which reads as -1, or any
        /// other value keeps the current width. The flag is reset in finally, so an exception
        /// cannot leave saving switched off.
        /// </summary>
        protected void LoadColumnWidths(string prefix)
        {
            loadingColumnWidths = true;
            try
            {
                for (int i = 0; i < Columns.Count; i++)
                {
                    int newWidth = AppSettings.GetInstance().Values.GetInt(prefix + "ColumnWidth-" + i.ToString(), -1);
                    if (newWidth != -1 && newWidth < 2000 && newWidth > 0)
                    {
                        Columns[i].Width = newWidth;
                    }
                }
            }
            finally
            {
                loadingColumnWidths = false;
            }
        }

        /// <summary>
        /// Applies widths first, then order. If any column has no stored position, it returns and
        /// keeps the default order. Duplicate positions are bumped upward: stored positions 1, 1,
        /// 0, 2 for columns 0 to 3 become 1, 2, 0, 3. These are applied in ascending order, and any
        /// position past the last column is clamped to Count - 1.
        /// </summary>
        public void LoadColumnLayout(string prefix)
        {
            LoadColumnWidths(prefix);

            System.Collections.SortedList list = new System.Collections.SortedList();
            for (int i = 0; i < Columns.Count; i++)
            {
                int displayIndex = AppSettings.GetInstance().Values.GetInt(prefix + "ColumnPosition-" + i.ToString(), -1);
                if (displayIndex < 0)
                    return;
                while (list.Contains(displayIndex))
                    displayIndex++;
                list.Add(displayIndex, i);
            }
            foreach (int displayIndex in list.Keys)
            {
                int newIndex = displayIndex;
                if (newIndex >= Columns.Count)
                    newIndex = Columns.Count - 1;
                Columns[(int)list[displayIndex]].DisplayIndex = newIndex;
            }
        }
        #endregion

        /// <summary>
        /// components owns the context menu created in InitializeComponent, so disposing it
        /// releases the menu as well.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the context menu and its items and adds them in on-screen order. It also hooks
        /// Opening to OnContextMenuOpening. Play starts hidden and disabled until
        /// OnContextMenuOpening enables it. The English captions set here are replaced by
        /// ApplyLanguage.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuListItem = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemCut = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemRename = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemShareLink = new System.Windows.Forms.ToolStripMenuItem();

            this.toolStripMenuItemOpenWebBrowser = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPlay = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparatorOptional = new System.Windows.Forms.ToolStripSeparator();

            this.toolStripMenuItemNewFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparatorProperties = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuListItem.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuListItem
            // 
            this.contextMenuListItem.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemOpen,
            this.toolStripSeparator3,
            this.toolStripMenuItemCut,
            this.toolStripMenuItemCopy,
            this.toolStripMenuItemPaste,
            this.toolStripSeparator1,
            this.toolStripMenuItemRename,
            this.toolStripMenuItemDelete,
            this.toolStripSeparator2,
            this.toolStripMenuItemShareLink,
            this.toolStripMenuItemOpenWebBrowser,
            this.toolStripMenuItemPlay,
            this.toolStripSeparatorOptional,
            this.toolStripMenuItemNewFolder,
            this.toolStripSeparatorProperties,
            this.toolStripMenuItemProperties});
            this.contextMenuListItem.Name = "contextMenuListItem";
            this.contextMenuListItem.Size = new System.Drawing.Size(202, 276);
            this.contextMenuListItem.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);
            // 
            // toolStripMenuItemOpen
            //
            this.toolStripMenuItemOpen.Name = "toolStripMenuItemOpen";
            this.toolStripMenuItemOpen.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItemOpen.Text = "Open";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(198, 6);
            // 
            // toolStripMenuItemCut
            // 
            this.toolStripMenuItemCut.Image = global::CloudClient.Properties.Resources.CopyHS;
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
            // toolStripMenuItemShareLink
            // 
            this.toolStripMenuItemShareLink.Image = global::CloudClient.Properties.Resources.ForwardMail;
            this.toolStripMenuItemShareLink.Name = "toolStripMenuItemShareLink";
            this.toolStripMenuItemShareLink.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItemShareLink.Text = "Share Link ...";
            // 
            // toolStripMenuItemOpenWebBrowser
            // 
            this.toolStripMenuItemOpenWebBrowser.Image = global::CloudClient.Properties.Resources.Browser;
            this.toolStripMenuItemOpenWebBrowser.Name = "toolStripMenuItemOpenWebBrowser";
            this.toolStripMenuItemOpenWebBrowser.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItemOpenWebBrowser.Text = "Open with Web Browser";
            // 
            // toolStripMenuItemPlay
            // 
            this.toolStripMenuItemPlay.Enabled = false;
            this.toolStripMenuItemPlay.Image = global::CloudClient.Properties.Resources.Play;
            this.toolStripMenuItemPlay.Name = "toolStripMenuItemPlay";
            this.toolStripMenuItemPlay.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItemPlay.Text = "Play";
            this.toolStripMenuItemPlay.Visible = false;
            // 
            // toolStripSeparatorOptional
            // 
            this.toolStripSeparatorOptional.Name = "toolStripSeparatorOptional";
            this.toolStripSeparatorOptional.Size = new System.Drawing.Size(198, 6);
            // 
            // toolStripMenuItemNewFolder
            // 
            this.toolStripMenuItemNewFolder.Image = global::CloudClient.Properties.Resources.FolderNew;
            this.toolStripMenuItemNewFolder.Name = "toolStripMenuItemNewFolder";
            this.toolStripMenuItemNewFolder.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItemNewFolder.Text = "New Folder...";
            // 
            // toolStripSeparatorProperties
            // 
            this.toolStripSeparatorProperties.Name = "toolStripSeparatorProperties";
            this.toolStripSeparatorProperties.Size = new System.Drawing.Size(198, 6);
            // 
            // toolStripMenuItemProperties
            // 
            this.toolStripMenuItemProperties.Image = global::CloudClient.Properties.Resources.Properties;
            this.toolStripMenuItemProperties.Name = "toolStripMenuItemProperties";
            this.toolStripMenuItemProperties.Size = new System.Drawing.Size(201, 22);
            this.toolStripMenuItemProperties.Text = "Properties";
            this.contextMenuListItem.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
