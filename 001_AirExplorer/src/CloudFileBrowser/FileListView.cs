/*
 * Shows the contents of one local folder in a virtual-mode Windows Forms list view, and lets the
 * user open, copy, cut, paste, delete, rename, decrypt and drag its items through a context menu,
 * shortcut keys and drag and drop. The folder's subfolders and files are flattened into itemsList
 * and sorted by the clicked column, and each row is built only when the control first asks for it.
 * Icons come from an IconCache whose IconReady event updates rows that were already built. File
 * transfers go through ShellFileOperation or CloudAccount.MoveTo, the clipboard carries a file
 * drop list plus a move marker, and column widths and order are kept in the app settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CloudClient.Forms;
using CloudClient.Model;
using ProgressCallbacks;

namespace CloudFileBrowser
{
    /// <summary>
    /// List view in virtual mode. Rows are not stored in Items up front; OnRetrieveVirtualItem
    /// hands them out from itemsList, so a refresh means rebuilding that list and resetting
    /// VirtualListSize.
    /// </summary>
    internal class FileListView : ListView
    {
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;

        /// <summary>
        /// Folder being shown. BuildItems and RefreshVirtualList read its folders and files, so
        /// they need it set; SetCurrentFolder(null) empties the view without calling BuildItems.
        /// </summary>
        private LocalFolder _folder;
        /// <summary>
        /// One entry per visible row, in display order: folders first, then files, then sorted. The
        /// ListViewItem stays null until the row is first retrieved, and OnImageNeeded only updates
        /// rows already built.
        /// </summary>
        private List<KeyValuePair<FileSystemItem, ListViewItem>> itemsList;
        /// <summary>
        /// Column last used for sorting, starting at the name column. OnColumnClick compares
        /// against it to decide whether to flip the direction.
        /// </summary>
        private int _lastColumnClicked = 0;
        /// <summary>
        /// Sort direction; it carries over when a different column is clicked and flips only on a
        /// repeat click of the same column.
        /// </summary>
        private bool _sortAscending = true;
        /// <summary>
        /// Comparer given to itemsList.Sort; OnColumnClick copies the column and direction into it
        /// before each rebuild.
        /// </summary>
        private ItemComparer sortFiles;

        /// <summary>
        /// Raised with the new row count whenever OnVirtualListSizeChanged sets VirtualListSize.
        /// </summary>
        internal event ProgressChangedHandler ListSizeChanged;

        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem abrirToolStripMenuItem;
        private System.ComponentModel.IContainer components;
        private ToolStripMenuItem cortarToolStripMenuItem;
        private ToolStripMenuItem copiarToolStripMenuItem;
        private ToolStripMenuItem pegarToolStripMenuItem;
        private ToolStripMenuItem eliminarToolStripMenuItem;
        private ToolStripMenuItem renombrarToolStripMenuItem;
        private ToolStripMenuItem crearCarpetaToolStripMenuItem;
        private ToolStripMenuItem propiedadesToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripSeparator toolStripMenuItem7;
        private ToolStripSeparator toolStripMenuItem10;
        /// <summary>
        /// Icon cache for the current view mode. It is disposed and replaced whenever the mode or
        /// the folder changes, and it must be reattached to SmallImageList or LargeImageList each
        /// time.
        /// </summary>
        private IconCache smallImageList;
        /// <summary>
        /// Current view mode; SetViewMode returns early when asked for the same mode.
        /// </summary>
        private ViewMode showImportance;
        private ToolStripMenuItem decryptToolStripMenuItem;

        public FileListView()
        {
            // Must run first because it creates contextMenuStrip1 and hooks its Opening handler,
            // both of which the menu setup below uses.
            InitializeComponent();
            DoubleBuffered = true;
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.columnHeader4 = new ColumnHeader();

            // Column order here has to match the four sub-item strings built in GetNewItem: name,
            // size, date and type.
            this.Columns.AddRange(new ColumnHeader[] { this.columnHeader1, this.columnHeader2, this.columnHeader3, this.columnHeader4 });

            this.columnHeader1.Text = Localizer.GetInstance().GetLabel("NAME");
            this.columnHeader1.Width = 150;

            this.columnHeader2.Text = Localizer.GetInstance().GetLabel("SIZE");
            this.columnHeader2.Width = 110;

            this.columnHeader3.Text = Localizer.GetInstance().GetLabel("DATE");
            this.columnHeader3.Width = 116;

            this.columnHeader4.Text = Localizer.GetInstance().GetLabel("TYPE");
            this.columnHeader4.Width = 116;

            IconHelper.StyleContextMenu(contextMenuStrip1);

            // Menu entries are added in display order; the separators are kept in fields so
            // contextMenuStrip1_Opening can hide them along with the items they group.
            abrirToolStripMenuItem = new ToolStripMenuItem(Localizer.GetInstance().GetLabel("OPEN"), null, new EventHandler(OnOpenFolderFile));
            contextMenuStrip1.Items.Add(abrirToolStripMenuItem);
            toolStripSeparator1 = new ToolStripSeparator();
            contextMenuStrip1.Items.Add(toolStripSeparator1);

            cortarToolStripMenuItem = new ToolStripMenuItem(Localizer.GetInstance().GetLabel("CUT"), IconHelper.LoadMenuIcon("cortar16x16.png", 16, this, null), new EventHandler(CortarToolStripMenuItem1_Click));
            contextMenuStrip1.Items.Add(cortarToolStripMenuItem);

            copiarToolStripMenuItem = new ToolStripMenuItem(Localizer.GetInstance().GetLabel("COPY"), IconHelper.LoadMenuIcon("copiar16x16.png", 16, this, null), new EventHandler(CopiarToolStripMenuItem1_Click));
            contextMenuStrip1.Items.Add(copiarToolStripMenuItem);

            pegarToolStripMenuItem = new ToolStripMenuItem(Localizer.GetInstance().GetLabel("PASTE"), IconHelper.LoadMenuIcon("paste16x16.png", 16, this, null), new EventHandler(pegarToolStripMenuItem_Click));
            contextMenuStrip1.Items.Add(pegarToolStripMenuItem);

            toolStripSeparator4 = new ToolStripSeparator();
            contextMenuStrip1.Items.Add(toolStripSeparator4);

            eliminarToolStripMenuItem = new ToolStripMenuItem(Localizer.GetInstance().GetLabel("DELETE"), IconHelper.LoadMenuIcon("borrar16x16.png", 16, this, null), new EventHandler(eliminarToolStripMenuItem_Handler));
            contextMenuStrip1.Items.Add(eliminarToolStripMenuItem);

            renombrarToolStripMenuItem = new ToolStripMenuItem(Localizer.GetInstance().GetLabel("RENAME"), IconHelper.LoadMenuIcon("rename16x16.png", 16, this, null), new EventHandler(renombrarToolStripMenuItem_Handler));
            contextMenuStrip1.Items.Add(renombrarToolStripMenuItem);

            decryptToolStripMenuItem = new ToolStripMenuItem(Localizer.GetInstance().GetLabel("DECRYPT"), IconHelper.LoadMenuIcon("encriptado16x16.png", 16, this, null), new EventHandler(decryptToolStripMenuItem_Handler));
            contextMenuStrip1.Items.Add(decryptToolStripMenuItem);

            toolStripMenuItem7 = new ToolStripSeparator();
            contextMenuStrip1.Items.Add(toolStripMenuItem7);

            crearCarpetaToolStripMenuItem = new ToolStripMenuItem(Localizer.GetInstance().GetLabel("NEWFOLDER"), IconHelper.LoadMenuIcon("crearcarpeta16x16.png", 16, this, null), new EventHandler(crearCarpetaToolStripMenuItem_Handler));
            contextMenuStrip1.Items.Add(crearCarpetaToolStripMenuItem);

            toolStripMenuItem10 = new ToolStripSeparator();
            contextMenuStrip1.Items.Add(toolStripMenuItem10);

            propiedadesToolStripMenuItem = new ToolStripMenuItem(Localizer.GetInstance().GetLabel("PROPERTIES"), IconHelper.LoadMenuIcon("propierties16x16.png", 16, this, null), new EventHandler(propiedadesToolStripMenuItem_Handler));
            contextMenuStrip1.Items.Add(propiedadesToolStripMenuItem);

            this.ContextMenuStrip = contextMenuStrip1;
            View = View.Details;
            SetViewMode(ViewMode.None);

            // Virtual mode means rows come from OnRetrieveVirtualItem, and lookups such as
            // Items[i] go through the same path.
            VirtualMode = true;
            LabelEdit = true;
            HideSelection = false;
            FullRowSelect = true;
            AllowDrop = true;
            ShowItemToolTips = true;
            AllowColumnReorder = true;

            sortFiles = new ItemComparer();
            itemsList = new List<KeyValuePair<FileSystemItem, ListViewItem>>();

            this.Font = SystemFonts.IconTitleFont;

            IconHelper.ApplyExplorerTheme(this);

            // Runs after the columns exist so stored widths and display positions can be applied
            // to them.
            RestoreColumnLayout("FilesList");
            NativeMethods.SendMessage(Handle, 0x127, 0x10001, 0);         // Send a WM_CHANGEUISTATE (hide focus rectangles)
        }

        /// <summary>
        /// Reapplies localized labels to the column headers and menu entries after a language
        /// change.
        /// </summary>
        public void RefreshMenuTexts()
        {
            columnHeader1.Text = Localizer.GetInstance().GetLabel("NAME");
            columnHeader2.Text = Localizer.GetInstance().GetLabel("SIZE");
            columnHeader3.Text = Localizer.GetInstance().GetLabel("DATE");
            columnHeader4.Text = Localizer.GetInstance().GetLabel("TYPE");

            abrirToolStripMenuItem.Text = Localizer.GetInstance().GetLabel("OPEN");
            cortarToolStripMenuItem.Text = Localizer.GetInstance().GetLabel("CUT");
            copiarToolStripMenuItem.Text = Localizer.GetInstance().GetLabel("COPY");
            pegarToolStripMenuItem.Text = Localizer.GetInstance().GetLabel("PASTE");
            eliminarToolStripMenuItem.Text = Localizer.GetInstance().GetLabel("DELETE");
            renombrarToolStripMenuItem.Text = Localizer.GetInstance().GetLabel("RENAME");
            crearCarpetaToolStripMenuItem.Text = Localizer.GetInstance().GetLabel("NEWFOLDER");
            propiedadesToolStripMenuItem.Text = Localizer.GetInstance().GetLabel("PROPERTIES");
        }

        #region Properties

        internal ViewMode GetViewMode()
        {
            return showImportance;
        }

        /// <summary>
        /// Maps the view mode onto a WinForms View, then rebuilds the icon cache at the matching
        /// icon size and rebuilds the rows. The three larger icon modes all use View.LargeIcon and
        /// differ only in the size passed to IconCache.
        /// </summary>
        internal void SetViewMode(ViewMode value)
        {
            if (showImportance == value)
                return;

            switch (value)
            {
                case ViewMode.Details: View = View.Details;
                    break;
                case ViewMode.List: View = View.List;
                    break;
                case ViewMode.SmallIcons: View = View.SmallIcon;
                    break;
                case ViewMode.MediumIcons: View = View.LargeIcon;
                    break;
                case ViewMode.LargeIcons: View = View.LargeIcon;
                    break;
                case ViewMode.ExtraLargeIcons: View = View.LargeIcon;
                    break;
            }

            PathHelper.GetIconSize(showImportance);
            PathHelper.GetIconSize(value);

            // Replacing the cache drops every icon index handed out so far, which is why
            // BuildItems runs afterwards so that rows are rebuilt with new indexes.
            if (smallImageList != null)
                smallImageList.Dispose();

            smallImageList = new IconCache(PathHelper.GetIconSize(value));

            IconHelper.AttachImageList(smallImageList.ImageList, this);

            // Icons that load later arrive through this event, possibly off the UI thread;
            // OnImageNeeded handles the marshalling.
            smallImageList.IconReady += new ItemIconReadyHandler(OnImageNeeded);

            // Detail, list and small-icon views draw from SmallImageList, and large-icon views
            // draw from LargeImageList, so the cache goes to whichever one the new View uses.
            if (View == System.Windows.Forms.View.Details || View == System.Windows.Forms.View.List || View == System.Windows.Forms.View.SmallIcon)
                SmallImageList = smallImageList.ImageList;
            else
                LargeImageList = smallImageList.ImageList;

            // Stored only after the switch so the early-return check above compares against the
            // mode that was actually applied.
            showImportance = value;

            BuildItems();
        }

        /// <summary>
        /// Applies a late icon to the row showing the given item. Calls from other threads are
        /// re-posted with BeginInvoke so the row is changed on the UI thread.
        /// </summary>
        private void OnImageNeeded(FileSystemItem item, int tag)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke((MethodInvoker)delegate { OnImageNeeded(item, tag); });
                return;
            }

            // Matches by reference, so only the exact item object that was queued is found; a row
            // whose ListViewItem is still null is skipped, and GetNewItem will ask the cache again
            // when that row is built.
            foreach (KeyValuePair<FileSystemItem, ListViewItem> item2 in itemsList)
                if ((object)item2.Key == (object)item)
                {
                    if (item2.Value != null)
                    {
                        item2.Value.ImageIndex = tag;

                        // Redraws starting at the row before the item, clamped to 0 for the first
                        // row. For example, index 5 redraws rows 4 to 5 and index 0 redraws row 0.
                        int oldIndex = item2.Value.Index - 1; //To avoid flickering

                        if (oldIndex < 0)
                            oldIndex = 0;

                        RedrawItems(oldIndex, item2.Value.Index, true);
                    }
                    break;
                }
        }

        #endregion

        #region MenuItems

        /// <summary>
        /// Opens the first selected item with its shell association; if starting the process
        /// throws, the exception is discarded and nothing is shown.
        /// </summary>
        private void OnOpenFolderFile(object sender, EventArgs e)
        {
            if (this.SelectedIndices.Count == 0)
                return;

            var item = (FileSystemItem)Items[SelectedIndices[0]].Tag;

            try
            {
                System.Diagnostics.Process.Start(item.FullPath);
            }
            catch { }
        }

        /// <summary>
        /// Asks for confirmation, naming the item when one is selected or giving the count
        /// otherwise. A single item is deleted through its own Delete method; several are deleted
        /// in one shell operation, and the folder is refreshed only if that operation reports
        /// success.
        /// </summary>
        private void eliminarToolStripMenuItem_Handler(object sender, EventArgs e)
        {
            if (this.SelectedIndices.Count == 0)
                return;

            string toDelete;
            if (this.SelectedIndices.Count == 1)
                toDelete = Localizer.GetInstance().GetFormattedLabel("DELETESURE", new object[] { this.Items[SelectedIndices[0]].Text });
            else
                toDelete = Localizer.GetInstance().GetFormattedLabel("DELETESUREITEMS", new object[] { this.SelectedIndices.Count.ToString() });

            if (MessageBox.Show(toDelete
                    , Localizer.GetInstance().GetLabel("DELETE"), MessageBoxButtons.YesNo
                    , MessageBoxIcon.Exclamation) == DialogResult.No)
                return;

            if (SelectedIndices.Count == 1)
                ((FileSystemItem)Items[SelectedIndices[0]].Tag).Delete();
            else
            {
                var items = new List<string>();
                foreach (int i in this.SelectedIndices)
                {
                    var item = (FileSystemItem)Items[i].Tag;
                    items.Add(item.FullPath);
                }

                ShellFileOperation op = new ShellFileOperation();
                op.SourceFiles = items.ToArray();
                // The delete operation is given one empty destination string alongside the source
                // paths.
                op.DestinationFiles = new string[] { "" };
                op.Operation = ShellFileOperation.FileOperationKind.FO_Delete;
                op.OwnerWindow = IntPtr.Zero;
                if (op.DoOperation())
                    GetCurrentFolder().ForceRefresh();
            }
            // Clearing the selection avoids leaving indices that point at rows that may no longer
            // exist after the delete.
            this.SelectedIndices.Clear();
        }

        /// <summary>
        /// Puts the full paths of every selected item on the clipboard as a file drop list, with no
        /// move marker, so a paste copies them. Nothing changes when the selection is empty.
        /// </summary>
        private void CopiarToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            StringCollection files = new StringCollection();

            foreach (int i in this.SelectedIndices)
            {
                var item = (FileSystemItem)Items[i].Tag;
                files.Add(item.FullPath);
            }

            if (files.Count > 0)
            {
                var dataObject = new DataObject();
                dataObject.SetFileDropList(files);
                Clipboard.Clear();
                // The true flag keeps the data on the clipboard after this application exits.
                Clipboard.SetDataObject(dataObject, true);
            }
        }

        /// <summary>
        /// Pastes into the current folder. Cloud entries placed under the "cloudfiles" format take
        /// priority over a plain file drop list, and both paths honor the move marker written by a
        /// cut.
        /// </summary>
        private void pegarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var dataObject = Clipboard.GetDataObject() as DataObject;
            if (dataObject == null)
                return;

            // A cut stores the four bytes 2,0,0,0 here. Exactly that value means move; any other
            // value, or no marker at all, means copy.
            var dropEffect = dataObject.GetData("Preferred DropEffect") as MemoryStream;
            var move = false;

            if (dropEffect != null)
            {
                var dropEffectBytes = new byte[4];
                dropEffect.Read(dropEffectBytes, 0, 4);
                move = dropEffectBytes[0] == 2 && dropEffectBytes[1] == 0 && dropEffectBytes[2] == 0 && dropEffectBytes[3] == 0;
            }

            // Each cloud entry is resolved to its account by index, type and mail, then to an item
            // by path; entries whose account or item is missing are skipped, and nothing is sent
            // when none resolve.
            if (Clipboard.ContainsData("cloudfiles"))
            {
                var cloudItems = (CloudDragData)Clipboard.GetData("cloudfiles");

                List<CloudClient.Model.ICloudItem> items = new List<CloudClient.Model.ICloudItem>();
                foreach (CloudClipboardEntry key in cloudItems.Items)
                {
                    //Source account where file is in now:
                    var sourceCloud = AppHost.GetInstance().GetAccount(key.AccountIndex, key.AccountType, key.AccountMail);
                    if (sourceCloud != null)
                    {
                        CloudClient.Model.ICloudItem item = sourceCloud.GetItem(key.Path);
                        if (item != null)
                            items.Add(item);
                    }
                }

                if (items.Count > 0)
                    CloudAccount.MoveTo(items, _folder.FullPath, move, TransferMode.Normal);
            }

            else if (Clipboard.ContainsFileDropList())
            {
                // All dropped paths go to the current folder in one shell operation, owned by this
                // window so its dialogs appear over the list.
                var items = dataObject.GetFileDropList();

                var paths = new string[items.Count];
                items.CopyTo(paths, 0);

                ShellFileOperation op = new ShellFileOperation();
                op.SourceFiles = paths;
                op.DestinationFiles = new string[] { _folder.FullPath };
                if (!move)
                    op.Operation = ShellFileOperation.FileOperationKind.FO_Copy;
                else
                    op.Operation = ShellFileOperation.FileOperationKind.FO_Move;
                op.OwnerWindow = this.Handle;
                op.DoOperation();
            }
        }

        /// <summary>
        /// Like copy, but read-only items are left out and each included row is grayed to show it
        /// is pending a move. The gray stays until the rows are rebuilt, since BuildItems creates
        /// fresh ListViewItems.
        /// </summary>
        private void CortarToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            StringCollection files = new StringCollection();

            foreach (int i in this.SelectedIndices)
            {
                var item = Items[i];
                var cItem = (FileSystemItem)item.Tag;

                if (!cItem.IsReadOnly())
                {
                    item.ForeColor = Color.Gray;
                    files.Add(cItem.FullPath);
                }
            }

            if (files.Count > 0)
            {
                // Marker that pegarToolStripMenuItem_Click reads back to choose a move; 2 is the
                // same value as DragDropEffects.Move.
                var dropEffect = new byte[] { 2, 0, 0, 0 };

                MemoryStream dropEffectMemoryStream = new MemoryStream();
                dropEffectMemoryStream.Write(dropEffect, 0, dropEffect.Length);

                var dataObject = new DataObject();
                dataObject.SetFileDropList(files);
                dataObject.SetData("Preferred DropEffect", dropEffectMemoryStream);
                Clipboard.Clear();
                Clipboard.SetDataObject(dataObject, true);
            }
        }

        /// <summary>
        /// Decrypts the first selected item, which must be a CloudFileEntry, while a progress form
        /// reflects the percentage passed to the callback. The form is closed and disposed once
        /// Decrypt returns.
        /// </summary>
        private void decryptToolStripMenuItem_Handler(object sender, EventArgs e)
        {
            if (SelectedIndices.Count == 0)
                return;

            CloudFileEntry cItem = (this.Items[this.SelectedIndices[0]].Tag as CloudFileEntry);

            string labelText = Localizer.GetInstance().GetLabel("DECRYPT") + " - " + cItem.Name;
            using (FormProgress fp = new FormProgress(labelText))
            {
                fp.Text = labelText;
                fp.Show();

                string temporalFile = "";
                CloudDecryptor.Decrypt(cItem.FullPath, ref temporalFile, delegate(int progress)
                {
                    fp.SetProgressValue(progress);
                });
                fp.Close();
            }
        }

        /// <summary>
        /// Starts in-place editing of the first selected row, which goes through OnBeforeLabelEdit
        /// and then OnAfterLabelEdit.
        /// </summary>
        private void renombrarToolStripMenuItem_Handler(object sender, EventArgs e)
        {
            if (SelectedIndices.Count == 0)
                return;

            Items[SelectedIndices[0]].BeginEdit();
        }

        /// <summary>
        /// With nothing selected, the properties shown are for the current folder; with one item,
        /// for that item; with several, a separate properties call is made for each item.
        /// </summary>
        private void propiedadesToolStripMenuItem_Handler(object sender, EventArgs e)
        {
            if (SelectedIndices.Count == 0)
            {
                NativeMethods.ShowProperties(_folder.FullPath);
                return;
            }
            else if (SelectedIndices.Count == 1)
            {
                NativeMethods.ShowProperties(((FileSystemItem)Items[SelectedIndices[0]].Tag).FullPath);
                return;
            }

            foreach (int i in this.SelectedIndices)
            {
                var item = (FileSystemItem)Items[i].Tag;
                NativeMethods.ShowProperties(item.FullPath);
            }
        }

        /// <summary>
        /// Prompts for a name and creates a subfolder of the current folder only when the dialog
        /// returns OK and the name is not empty.
        /// </summary>
        private void crearCarpetaToolStripMenuItem_Handler(object sender, EventArgs e)
        {
            string carpeta = "";
            var resultado = InputDialogs.ShowInput(Localizer.GetInstance().GetFormattedLabel("CREATESUBFOLDERFOR", new object[] { _folder.Name }),
                Localizer.GetInstance().GetLabel("NEWFOLDERNAME"), ref carpeta);

            if (resultado == System.Windows.Forms.DialogResult.OK && carpeta.Length > 0)
                _folder.CreateFolder(carpeta);
        }

        /// <summary>
        /// Public entry point that runs the same handler as the menu entry.
        /// </summary>
        public void CreateFolder()
        {
            crearCarpetaToolStripMenuItem.PerformClick();
        }


        #endregion

        #region Folder management

        internal LocalFolder GetCurrentFolder()
        {
            return _folder;
        }

        /// <summary>
        /// Switching to a different folder replaces the icon cache and clears the selection, since
        /// old indices and icon indexes refer to the previous folder. The folder is then stored and
        /// the rows rebuilt even when it is the same object, so calling it again acts as a refresh.
        /// </summary>
        internal void SetCurrentFolder(LocalFolder value)
        {
            if ((object)_folder != (object)value)
            {
                if (smallImageList != null)
                    smallImageList.Dispose();

                smallImageList = new IconCache(PathHelper.GetIconSize(showImportance));

                IconHelper.AttachImageList(smallImageList.ImageList, this);

                smallImageList.IconReady += new ItemIconReadyHandler(OnImageNeeded);

                if (View == System.Windows.Forms.View.Details || View == System.Windows.Forms.View.List || View == System.Windows.Forms.View.SmallIcon)
                    SmallImageList = smallImageList.ImageList;
                else
                    LargeImageList = smallImageList.ImageList;

                SelectedIndices.Clear();
            }

            _folder = value;

            // With no folder, the row count drops to zero, so the control stops asking for rows
            // and itemsList is never read.
            if (value == null)
                OnVirtualListSizeChanged(0);
            else
                BuildItems();
        }

        /// <summary>
        /// Single place that changes the row count, so ListSizeChanged always sees the same number
        /// the control uses.
        /// </summary>
        private void OnVirtualListSizeChanged(int value)
        {
            VirtualListSize = value;

            if (ListSizeChanged != null)
                ListSizeChanged(value);
        }

        /// <summary>
        /// Recomputes the row count, then refills itemsList with unbuilt entries and sorts them. If
        /// the comparer throws, the exception is swallowed and the list stays in folders-then-files
        /// order. Every cached ListViewItem is discarded, so rows and their colors are rebuilt on
        /// demand.
        /// </summary>
        private void BuildItems()
        {
            OnVirtualListSizeChanged(_folder.GetFolders().Count + _folder.GetFiles().Count);

            itemsList.Clear();
            foreach (FileSystemItem item in GetCurrentFolder().GetFolders())
                itemsList.Add(new KeyValuePair<FileSystemItem, ListViewItem>(item, null));

            foreach (FileSystemItem file in GetCurrentFolder().GetFiles())
                itemsList.Add(new KeyValuePair<FileSystemItem, ListViewItem>(file, null));

            try
            {
                itemsList.Sort(sortFiles);
            }
            catch
            { }

            // Repaint is requested only when there are rows to draw.
            if (VirtualListSize > 0)
                this.Invalidate();
        }

        #endregion

        #region ListView method override

        /// <summary>
        /// Applies the explorer visual style and the current sort arrow once the control is laid
        /// out; if either call throws, the exception is ignored.
        /// </summary>
        protected override void InitLayout()
        {
            base.InitLayout();

            try
            {
                NativeMethods.SetWindowTheme(Handle, "explorer", null);
                ExplorerHelper.SetSortArrow(this, _lastColumnClicked, _sortAscending ? SortOrder.Ascending : SortOrder.Descending);
            }
            catch { }
        }

        /// <summary>
        /// Builds the display row for one item. Size is shown only for CloudFileEntry items, an
        /// unset time (DateTime.MinValue) shows blank, and folders get their type name from the
        /// ".FOLDER" key rather than from their name. The item itself is kept in Tag, which every
        /// handler casts back from.
        /// </summary>
        private ListViewItem GetNewItem(FileSystemItem item)
        {
            ListViewItem listviewItem = new ListViewItem(new string[]
            {
                item.Name,
                (item is CloudFileEntry ? PathHelper.FormatSize(item.Size) : "" ),
                item.UpdatedTime != DateTime.MinValue ? item.UpdatedTime.ToString() : "",
                (item is LocalFolder ? FileIconResolver.GetInstance().GetTypeName(".FOLDER") : FileIconResolver.GetInstance().GetTypeName(item.Name))
            });

            listviewItem.Tag = item;
            if (item is LocalFolder)
                listviewItem.ImageIndex = smallImageList.GetFolderImageIndex(item as LocalFolder);
            else
                listviewItem.ImageIndex = smallImageList.GetImageIndex(item);
            return listviewItem;

        }

        /// <summary>
        /// Lazily builds each row and caches it in itemsList. A request past the end of itemsList
        /// first triggers a full BuildItems, which resyncs the list with the folder before indexing
        /// into it.
        /// </summary>
        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
        {
            if (itemsList.Count <= e.ItemIndex) //ITs a way to forze reload the items list
            {
                BuildItems();
            }

            ListViewItem listviewItem = itemsList[e.ItemIndex].Value;

            if (listviewItem == null)
            {
                FileSystemItem item = itemsList[e.ItemIndex].Key;
                listviewItem = GetNewItem(item);
                itemsList[e.ItemIndex] = new KeyValuePair<FileSystemItem, ListViewItem>(item, listviewItem);
            }

            e.Item = listviewItem;
        }

        /// <summary>
        /// A repeat click on the same column flips the direction, and a new column keeps the
        /// current one. For example, starting on column 0 ascending, clicking column 0 gives
        /// descending, and then clicking column 2 sorts column 2 descending.
        /// </summary>
        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            if (_lastColumnClicked == e.Column)
                _sortAscending = !_sortAscending;

            _lastColumnClicked = e.Column;

            sortFiles.SortColumn = _lastColumnClicked;
            sortFiles.IsAscending = _sortAscending;
            itemsList.Clear();
            BuildItems();
            ExplorerHelper.SetSortArrow(this, _lastColumnClicked, _sortAscending ? SortOrder.Ascending : SortOrder.Descending);

            base.OnColumnClick(e);
        }

        /// <summary>
        /// Keyboard shortcuts call the same handlers as the menu: Ctrl+E resizes the columns,
        /// Ctrl+C or Ctrl+Insert copies, Ctrl+X cuts, Delete deletes, F2 renames and Alt+Enter
        /// shows properties.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyData == (Keys.Control | Keys.E))
                ExplorerHelper.AutoResizeColumns(this);

            if (e.KeyData == (Keys.Control | Keys.C) || e.KeyData == (Keys.Insert | Keys.Control))
                CopiarToolStripMenuItem1_Click(this, null);

            if (e.KeyData == (Keys.Control | Keys.X))
                CortarToolStripMenuItem1_Click(this, null);

            // Shift+Insert, used here alongside Ctrl+V, is also handled as paste.
            if (e.KeyData == (Keys.Control | Keys.V) || e.KeyData == (Keys.Insert | Keys.Shift))
                pegarToolStripMenuItem_Click(this, null);

            if (e.KeyData == Keys.Delete)
                eliminarToolStripMenuItem_Handler(this, null);

            if (e.KeyData == Keys.F2)
                renombrarToolStripMenuItem_Handler(this, null);

            if (e.KeyData == (Keys.Enter | Keys.Alt))
                propiedadesToolStripMenuItem_Handler(this, null);

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Rebuilds the rows from the folder's current contents. Calls from other threads are run
        /// synchronously on the UI thread with Invoke, so the caller waits until the list is
        /// rebuilt.
        /// </summary>
        internal void RefreshVirtualList()
        {
            if (this.InvokeRequired)
            {
                Invoke((MethodInvoker)delegate { RefreshVirtualList(); });
                return;
            }

            OnVirtualListSizeChanged(_folder.GetFolders().Count + _folder.GetFiles().Count);
            BuildItems();
        }

        #endregion

        protected override void OnEnter(EventArgs e)
        {
            NativeMethods.SendMessage(this.Handle, 0x127, 0x10001, 0);        // Send a WM_CHANGEUISTATE (hide focus rectangles)
            base.OnEnter(e);
        }

        #region Label edit
        /* Make the file selected before edit, just the name
                * and not the extension */

        protected override void OnBeforeLabelEdit(LabelEditEventArgs e)
        {
            // Read-only folders cannot be renamed. For everything else, only the part before the
            // last extension is preselected; for example "report.pdf" selects the first 6
            // characters, and "archive.tar.gz" selects "archive.tar", 11 characters.
            ListViewItem listviewItem = itemsList[e.Item].Value;
            FileSystemItem item = (FileSystemItem)listviewItem.Tag;

            if (item is LocalFolder && item.IsReadOnly())
            {
                e.CancelEdit = true;
            }
            else
            {
                // The handle returned here is the label edit box that the next message selects
                // text in.
                IntPtr hwnd = NativeMethods.SendMessage(Handle, 0x1018, 0, IntPtr.Zero);

                int index = System.IO.Path.GetFileNameWithoutExtension(listviewItem.Text).Length;

                // Select just the name in the textbox
                NativeMethods.SendMessage(hwnd, 0xB1, 0, (IntPtr)index);
            }

            base.OnBeforeLabelEdit(e);
        }

        /// <summary>
        /// Cancels the edit, so the old text stays, when editing was aborted (null label), when the
        /// name is unchanged, or when Rename returns false.
        /// </summary>
        protected override void OnAfterLabelEdit(LabelEditEventArgs e)
        {
            if (e.Label != null)
            {
                ListViewItem listviewItem = itemsList[e.Item].Value;

                if (e.Label != listviewItem.Text)
                {
                    if (!((FileSystemItem)listviewItem.Tag).Rename(e.Label))
                    {
                        e.CancelEdit = true;
                    }
                }
                else
                    e.CancelEdit = true;
            }
            else
                e.CancelEdit = true;

            base.OnAfterLabelEdit(e);
        }

        #endregion

        /// <summary>
        /// The base handler runs first, then focus rectangles are hidden again because the
        /// selection change can bring them back.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            NativeMethods.SendMessage(this.Handle, 0x127, 0x10001, 0);        // Send a WM_CHANGEUISTATE (hide focus rectangles)
        }

        /// <summary>
        /// Row currently highlighted as a drop target; only one row is highlighted at a time.
        /// </summary>
        private ListViewItem CurrentMouseEnteredItem;

        /// <summary>
        /// Moves the drop-target highlight: the previous row goes back to the window color and the
        /// new one turns light gray. Passing null only clears it, and passing the same row again
        /// does nothing.
        /// </summary>
        private void MouseEntered(ListViewItem item)
        {
            if (item == CurrentMouseEnteredItem)
                return;

            if (CurrentMouseEnteredItem != null)
            {
                CurrentMouseEnteredItem.BackColor = Color.FromKnownColor(KnownColor.Window);
            }

            CurrentMouseEnteredItem = item;

            if (CurrentMouseEnteredItem != null)
            {
                CurrentMouseEnteredItem.BackColor = Color.FromKnownColor(KnownColor.LightGray);
            }
        }


        #region Drag And DROP

        /// <summary>
        /// Starts a drag of the selected items as a file drop list allowing copy or move. Read-only
        /// items are left out, and no drag starts if none remain.
        /// </summary>
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            if (this.SelectedIndices.Count == 0)
                return;

            List<string> items = new List<string>();

            foreach (int i in this.SelectedIndices)
            {
                var item = Items[i];
                if (!(item.Tag as FileSystemItem).IsReadOnly())
                    items.Add((item.Tag as FileSystemItem).FullPath);
            }

            if (items.Count > 0)
                this.DoDragDrop(new DataObject(DataFormats.FileDrop, items.ToArray()), DragDropEffects.Copy | DragDropEffects.Move);

            base.OnItemDrag(e);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            // Starts as Move; OnDragOver then picks the effect for each position.
            e.Effect = DragDropEffects.Move;
            base.OnDragEnter(e);
        }

        protected override void OnDragLeave(EventArgs e)
        {
            MouseEntered(null);
        }

        /// <summary>
        /// Picks the drop effect for the point under the cursor. The target is the folder row under
        /// the cursor, or the current folder when the cursor is over empty space or a file. A
        /// target with an empty path refuses the drop.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            var clientPoint = new Point();
            clientPoint.X = e.X;
            clientPoint.Y = e.Y;
            // Drag coordinates are in screen space and must be converted before hit-testing rows.
            clientPoint = PointToClient(clientPoint);
            ListViewItem item = GetItemAt(clientPoint.X, clientPoint.Y);

            FileSystemItem folder2;
            if (item == null)
            {
                folder2 = GetCurrentFolder();
                MouseEntered(null);
            }
            else
            {
                if (item.Tag is LocalFolder)
                    folder2 = (FileSystemItem)item.Tag;
                else
                    folder2 = GetCurrentFolder();
            }

            if (folder2.FullPath.Length == 0)
            {
                e.Effect = DragDropEffects.None;
                MouseEntered(null);
                return;
            }

            // Cloud item lists are always offered as Copy.
            if (e.Data.GetDataPresent(typeof(List<CloudClient.Model.ICloudItem>)))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Files on the same drive root as the target default to Move, and holding Ctrl
                // (key state bit 8) switches that to Copy. Any file from another root makes the
                // whole drop Copy. For example, C:\a\x.txt dropped on C:\b moves, while D:\x.txt
                // copies.
                string rootPath = Path.GetPathRoot(folder2.FullPath);
                string[] paths = (string[])e.Data.GetData(DataFormats.FileDrop);

                bool isTheSameDevice = true;
                foreach (string path in paths)
                    if (Path.GetPathRoot(path) != rootPath)
                    {
                        isTheSameDevice = false;
                        break;
                    }

                if (isTheSameDevice)
                {
                    if ((e.KeyState & 8) == 8)
                        e.Effect = DragDropEffects.Copy;
                    else
                        e.Effect = DragDropEffects.Move;
                }
                else
                    e.Effect = DragDropEffects.Copy;

            }
            else
            {
                e.Effect = DragDropEffects.None;
                MouseEntered(null);
            }

            // Only an accepted drop over a folder row is highlighted; every other case clears the
            // highlight.
            if (e.Effect != DragDropEffects.None && item != null && (item.Tag is LocalFolder))
                MouseEntered(item);
            else
                MouseEntered(null);

            base.OnDragOver(e);
        }

        /// <summary>
        /// Resolves the target folder the same way as OnDragOver, then moves cloud items through
        /// CloudAccount.MoveTo or hands local paths to one shell operation. The move flag and the
        /// copy-or-move choice follow the effect already set; any effect other than Copy runs a
        /// shell move.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            MouseEntered(null);

            var clientPoint = new Point();
            clientPoint.X = e.X;
            clientPoint.Y = e.Y;
            clientPoint = PointToClient(clientPoint);
            ListViewItem item = GetItemAt(clientPoint.X, clientPoint.Y);

            FileSystemItem folder2;
            if (item == null)
            {
                folder2 = GetCurrentFolder();
                MouseEntered(null);
            }
            else
            {
                if (item.Tag is LocalFolder)
                    folder2 = (FileSystemItem)item.Tag;
                else
                    folder2 = GetCurrentFolder();
            }

            if (e.Data.GetDataPresent(typeof(List<CloudClient.Model.ICloudItem>)))
                CloudAccount.MoveTo(e.Data.GetData(typeof(List<CloudClient.Model.ICloudItem>)) as List<CloudClient.Model.ICloudItem>, folder2.FullPath, e.Effect == DragDropEffects.Move, TransferMode.Normal);
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] paths = (string[])e.Data.GetData(DataFormats.FileDrop);

                ShellFileOperation op = new ShellFileOperation();
                op.SourceFiles = paths;
                op.DestinationFiles = new string[] { folder2.FullPath };
                if (e.Effect == DragDropEffects.Copy)
                    op.Operation = ShellFileOperation.FileOperationKind.FO_Copy;
                else
                    op.Operation = ShellFileOperation.FileOperationKind.FO_Move;
                op.OwnerWindow = this.Handle;
                op.DoOperation();
            }

            base.OnDragDrop(e);
        }
        #endregion

        #region Context menu ...

        /// <summary>
        /// Item actions are hidden when nothing is selected; paste, new folder and properties stay
        /// visible. Decrypt is shown only when the first selected item is a cloud file whose name
        /// ends in ".cloudencoded" or ".cloudencoded2", since the second suffix does not end with
        /// the first.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (SelectedIndices.Count == 0)
            {
                abrirToolStripMenuItem.Visible = false;
                toolStripSeparator1.Visible = false;
                copiarToolStripMenuItem.Visible = false;
                cortarToolStripMenuItem.Visible = false;
                eliminarToolStripMenuItem.Visible = false;
                toolStripMenuItem7.Visible = false;
                renombrarToolStripMenuItem.Visible = false;
                decryptToolStripMenuItem.Visible = false;
            }
            else
            {
                abrirToolStripMenuItem.Visible = true;
                toolStripSeparator1.Visible = true;
                copiarToolStripMenuItem.Visible = true;
                cortarToolStripMenuItem.Visible = true;
                eliminarToolStripMenuItem.Visible = true;
                toolStripMenuItem7.Visible = true;
                renombrarToolStripMenuItem.Visible = true;

                ListViewItem item = Items[SelectedIndices[0]];

                if (item.Tag is CloudFileEntry && ((item.Tag as CloudFileEntry).Name.EndsWith(".cloudencoded") || (item.Tag as CloudFileEntry).Name.EndsWith(".cloudencoded2")))
                    decryptToolStripMenuItem.Visible = true;
                else
                    decryptToolStripMenuItem.Visible = false;
            }

            // Paste is enabled only if the clipboard holds a file drop list or "cloudfiles" data,
            // the two formats pegarToolStripMenuItem_Click can handle.
            if (!Clipboard.ContainsFileDropList() && !Clipboard.ContainsData("cloudfiles"))
                pegarToolStripMenuItem.Enabled = false;
            else
                pegarToolStripMenuItem.Enabled = true;
        }

        #endregion

        #region Search for item

        /// <summary>
        /// Type-ahead search: finds a row whose name starts with the typed text, ignoring case, at
        /// or after StartIndex. A match before StartIndex is kept as a fallback used only when
        /// nothing is found from StartIndex on. For example, with "alpha", "beta", "gamma", text
        /// "b" and StartIndex 2, no later row matches, so index 1 is returned.
        /// </summary>
        protected override void OnSearchForVirtualItem(SearchForVirtualItemEventArgs e)
        {
            int contentIndex = -1;

            int index = 0;
            foreach (var item in itemsList)
            {
                if (index >= e.StartIndex)
                {
                    if (item.Key.Name.ToLower().StartsWith(e.Text.ToLower()))
                    {
                        e.Index = index;
                        break;
                    }
                }
                else
                {
                    if (contentIndex <= 0 && item.Key.Name.ToLower().StartsWith(e.Text.ToLower()))
                        contentIndex = index;
                }

                ++index;
            }

            if (contentIndex >= 0 && e.Index < 0)
                e.Index = contentIndex;

            base.OnSearchForVirtualItem(e);
        }

        #endregion

        /// <summary>
        /// Column order and widths are saved on every change, so each width drag writes the
        /// settings again.
        /// </summary>
        protected override void OnColumnReordered(ColumnReorderedEventArgs e)
        {
            base.OnColumnReordered(e);
            SaveColumnLayout("FilesList");
        }

        protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            SaveColumnLayout("FilesList");
        }

        #region Widths settings
        /// <summary>
        /// Stores each column's width and display position under keys built from the prefix and the
        /// column index, then saves the settings.
        /// </summary>
        public void SaveColumnLayout(string prefix)
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                AppConfig.GetInstance().Settings.SetConfig(prefix + "ColumnWidth-" + i.ToString(), Columns[i].Width);
                AppConfig.GetInstance().Settings.SetConfig(prefix + "ColumnPosition-" + i.ToString(), Columns[i].DisplayIndex);
            }
            AppConfig.GetInstance().Settings.Save();
        }

        /// <summary>
        /// Only stored widths from 1 to 1999 are applied; a missing (-1) or out-of-range value
        /// leaves that column's width unchanged.
        /// </summary>
        protected void LoadColumnWidths(string prefix)
        {
            for (int i = 0; i < Columns.Count; i++)
            {
                int j = AppConfig.GetInstance().Settings.GetConfig(prefix + "ColumnWidth-" + i.ToString(), -1);

                if (j != -1 && j < 2000 && j > 0)
                    Columns[i].Width = j;
            }
        }

        /// <summary>
        /// Applies stored widths, then display positions. If any column has no stored position, the
        /// method returns before any position is applied. Clashing positions are bumped upward and
        /// then applied in ascending order, clamped to the last index. For example, stored
        /// positions 0, 2, 2 and 1 for columns 0 to 3 give the order column 0, column 3, column 1,
        /// column 2.
        /// </summary>
        public void RestoreColumnLayout(string prefix)
        {
            LoadColumnWidths(prefix);
            int i;
            var colPos = new System.Collections.SortedList();
            for (int j = 0; j < Columns.Count; j++)
            {
                // Get the stored position for Column j; stop if none was stored
                i = AppConfig.GetInstance().Settings.GetConfig(prefix + "ColumnPosition-" + j.ToString(), -1);
                if (i < 0)
                    return;
                while (colPos.Contains(i))
                    i++;
                colPos.Add(i, j);
            }

            foreach (int iKey in colPos.Keys)
            {
                i = iKey;
                if (i >= Columns.Count)
                    i = Columns.Count - 1;
                Columns[(int)colPos[iKey]].DisplayIndex = i;
            }
        }
        #endregion

        #region Component code

        /// <summary>
        /// Creates the context menu inside the components container, which Dispose releases, and
        /// wires its Opening handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            this.ResumeLayout(false);

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
