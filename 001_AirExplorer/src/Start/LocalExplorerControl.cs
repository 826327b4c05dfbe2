using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CloudClient.Model;

namespace CloudClient.Model
{
    /// <summary>
    /// A folder of the local disk as the panes hand it on; an empty path is the computer (the
    /// list of drives).
    /// </summary>
    internal class LocalFolderItem : IFileSystemItem
    {
        private readonly string path;

        public LocalFolderItem(string path)
        {
            this.path = path;
            Name = path.Length == 0 ? "" : (System.IO.Path.GetFileName(path.TrimEnd(System.IO.Path.DirectorySeparatorChar)) is string name && name.Length > 0 ? name : path);
        }

        public override string FullPath
        {
            get { return path; }
        }

        /// <summary>
        /// True for the user's own special folders (desktop, documents …), which are not synced
        /// as a whole.
        /// </summary>
        public bool IsSystemFolder()
        {
            foreach (Environment.SpecialFolder folder in new[] { Environment.SpecialFolder.Desktop, Environment.SpecialFolder.MyDocuments, Environment.SpecialFolder.UserProfile })
            {
                if (string.Equals(Environment.GetFolderPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar), path.TrimEnd(System.IO.Path.DirectorySeparatorChar), StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

namespace FileTransfer
{
    /// <summary>
    /// The local disk in an explorer tab: the drives, then the folders and files of the folder
    /// being shown. Opening a folder (double click or Enter) goes into it, ".." goes up, a file opens with its program. Its menu
    /// and keys make, rename, delete, cut, copy and paste items, select all, and set the view mode;
    /// a column header sorts by that column (as CloudFileBrowser/FileListView, whose virtual list
    /// and shell calls stand on classes no file holds).
    /// </summary>
    internal class LocalExplorerControl : UserControl
    {
        private readonly ListView listView;

        private string currentPath;

        private int lastColumnClicked;

        private bool sortAscending = true;

        public event PathChangedHandler PathChanged;

        public event CountChangedHandler CountChanged;

        public event FolderRequestedHandler FolderRequested;

        public event Action<object> CloseRequested;

        public LocalExplorerControl()
        {
            listView = new ListView();
            listView.Dock = DockStyle.Fill;
            listView.View = View.Details;
            listView.FullRowSelect = true;
            listView.Columns.Add(Localization2.Localizer.GetInstance().Translate("NAME"), 260);
            listView.Columns.Add(Localization2.Localizer.GetInstance().Translate("SIZE"), 90);
            listView.Columns.Add(Localization2.Localizer.GetInstance().Translate("MODIFIED"), 140);
            listView.LabelEdit = true;
            listView.ItemActivate += new EventHandler(OnItemActivate);
            listView.SelectedIndexChanged += delegate { CountChanged?.Invoke(listView.SelectedItems.Count); };
            listView.AfterLabelEdit += new LabelEditEventHandler(OnAfterLabelEdit);
            listView.ColumnClick += delegate(object sender, ColumnClickEventArgs e) { SortBy(e.Column); };
            listView.KeyDown += new KeyEventHandler(OnKeyDown);
            // Drag and drop between the panes: the selected paths leave as a file drop.
            listView.AllowDrop = true;
            listView.ItemDrag += delegate { DoDragDrop(new DataObject(DataFormats.FileDrop, GetSelectedPaths()), DragDropEffects.Copy | DragDropEffects.Move); };
            listView.DragEnter += delegate(object sender, DragEventArgs e) { e.Effect = DragDropEffects.Copy; };
            listView.DragDrop += new DragEventHandler(OnDragDrop);
            listView.ContextMenuStrip = new ContextMenuStrip();
            listView.ContextMenuStrip.Items.Add(Localization2.Localizer.GetInstance().Translate("CUT"), null, delegate { CopySelected(true); });
            listView.ContextMenuStrip.Items.Add(Localization2.Localizer.GetInstance().Translate("COPY"), null, delegate { CopySelected(false); });
            listView.ContextMenuStrip.Items.Add(Localization2.Localizer.GetInstance().Translate("PASTE"), null, delegate { Paste(); });
            listView.ContextMenuStrip.Items.Add(Localization2.Localizer.GetInstance().Translate("DELETE"), null, new EventHandler(OnDeleteClick));
            listView.ContextMenuStrip.Items.Add(Localization2.Localizer.GetInstance().Translate("RENAME"), null, delegate { if (listView.SelectedItems.Count > 0 && listView.SelectedItems[0].Tag != null) listView.SelectedItems[0].BeginEdit(); });
            listView.ContextMenuStrip.Items.Add(Localization2.Localizer.GetInstance().Translate("NEWFOLDER"), null, new EventHandler(OnNewFolderClick));
            listView.ContextMenuStrip.Items.Add(Localization2.Localizer.GetInstance().Translate("SELECTALL"), null, delegate { SelectAll(); });
            ToolStripMenuItem views = new ToolStripMenuItem(Localization2.Localizer.GetInstance().Translate("VIEW"));
            views.DropDownItems.Add(Localization2.Localizer.GetInstance().Translate("DETAILS"), null, delegate { SetViewMode(View.Details); });
            views.DropDownItems.Add(Localization2.Localizer.GetInstance().Translate("LIST"), null, delegate { SetViewMode(View.List); });
            views.DropDownItems.Add(Localization2.Localizer.GetInstance().Translate("SMALLICONS"), null, delegate { SetViewMode(View.SmallIcon); });
            views.DropDownItems.Add(Localization2.Localizer.GetInstance().Translate("LARGEICONS"), null, delegate { SetViewMode(View.LargeIcon); });
            listView.ContextMenuStrip.Items.Add(views);
            listView.ContextMenuStrip.Items.Add(Localization2.Localizer.GetInstance().Translate("REFRESH"), null, delegate { ShowFolder(currentPath); });
            Controls.Add(listView);
            ShowFolder("");
        }

        public string GetCurrentPath()
        {
            return currentPath;
        }

        public IFileSystemItem GetSelectedFolder()
        {
            return new LocalFolderItem(currentPath);
        }

        public string[] GetSelectedPaths()
        {
            List<string> paths = new List<string>();
            foreach (ListViewItem item in listView.SelectedItems)
            {
                if (item.Tag is string)
                {
                    paths.Add((string)item.Tag);
                }
            }
            return paths.ToArray();
        }

        public bool HasSelectedItems()
        {
            return GetSelectedPaths().Length > 0;
        }

        /// <summary>
        /// Downloads go into the folder being shown; the computer view takes none.
        /// </summary>
        public TransferTarget GetTransferTarget()
        {
            return currentPath.Length == 0 ? null : new TransferTarget { Path = currentPath };
        }

        public void NavigateTo(string path)
        {
            if (Directory.Exists(path))
            {
                ShowFolder(path);
            }
        }

        /// <summary>
        /// Follows the other pane: the relative path is taken below the folder being shown, ".." goes up.
        /// </summary>
        public void TryNavigateRelative(string path)
        {
            if (currentPath.Length > 0 && !string.IsNullOrEmpty(path))
            {
                NavigateTo(path == ".." ? Path.GetDirectoryName(currentPath) ?? "" : Path.Combine(currentPath, path.TrimStart('/', '\\')));
            }
        }

        public void Release()
        {
            listView.Items.Clear();
        }

        public void CreateFolder(string name)
        {
            Directory.CreateDirectory(Path.Combine(currentPath, name));
            ShowFolder(currentPath);
        }

        /// <summary>
        /// A failed rename (name taken, bad characters) keeps the old name and tells the user why.
        /// </summary>
        public void RenameItem(string path, string name)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Move(path, Path.Combine(Path.GetDirectoryName(path), name));
                }
                else
                {
                    File.Move(path, Path.Combine(Path.GetDirectoryName(path), name));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Localization2.Localizer.GetInstance().Translate("RENAME"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            ShowFolder(currentPath);
        }

        public void DeleteItems(string[] paths)
        {
            foreach (string path in paths)
            {
                if (Directory.Exists(path))
                {
                    new FolderSync.LocalFolder(path).Delete();
                }
                else
                {
                    new FolderSync.LocalFile(path).Delete();
                }
            }
            ShowFolder(currentPath);
        }

        /// <summary>
        /// Puts the selected paths on the clipboard, in place of the cloud items cut or copied before; a cut marks them with the drop effect 2 (move)
        /// that Paste reads back.
        /// </summary>
        public void CopySelected(bool cut)
        {
            StringCollection files = new StringCollection();
            files.AddRange(GetSelectedPaths());
            if (files.Count > 0)
            {
                DataObject dataObject = new DataObject();
                dataObject.SetFileDropList(files);
                if (cut)
                {
                    dataObject.SetData("Preferred DropEffect", new MemoryStream(new byte[] { 2, 0, 0, 0 }));
                }
                CloudClient.Controls.ClipboardManager.GetInstance().Copy(new List<ICloudItem>());
                Clipboard.SetDataObject(dataObject, true);
            }
        }

        /// <summary>
        /// Copies (or, after a cut, moves) the clipboard's files and folders into the folder being shown.
        /// </summary>
        public void Paste()
        {
            DataObject dataObject = Clipboard.GetDataObject() as DataObject;
            // Cloud items cut or copied (in a cloud pane or the search results) are downloaded here; a cut is pasted once.
            CloudClient.Controls.ClipboardManager clipboard = CloudClient.Controls.ClipboardManager.GetInstance();
            if ((dataObject == null || !dataObject.ContainsFileDropList()) && clipboard.Items != null)
            {
                DownloadItems(clipboard.Items, clipboard.IsCut);
                if (clipboard.IsCut)
                {
                    clipboard.Items.Clear();
                }
                return;
            }
            if (dataObject == null || !dataObject.ContainsFileDropList() || currentPath.Length == 0)
            {
                return;
            }
            StringCollection items = dataObject.GetFileDropList();
            string[] paths = new string[items.Count];
            items.CopyTo(paths, 0);
            PasteItems(paths, IsCut(dataObject));
        }

        /// <summary>True when the clipboard's files were cut (the drop effect 2, move).</summary>
        internal static bool IsCut(DataObject dataObject)
        {
            MemoryStream dropEffect = dataObject.GetData("Preferred DropEffect") as MemoryStream;
            byte[] dropEffectBytes = new byte[4];
            if (dropEffect != null)
            {
                dropEffect.Read(dropEffectBytes, 0, 4);
            }
            return dropEffectBytes[0] == 2 && dropEffectBytes[1] == 0 && dropEffectBytes[2] == 0 && dropEffectBytes[3] == 0;
        }

        /// <summary>
        /// A pasted item whose name is taken in the folder (as a copy onto its own folder) gets
        /// "Copy of " before its name, and a number when that is taken too (QueuedTransfers.FreeName).
        /// </summary>
        public void PasteItems(string[] paths, bool move)
        {
            foreach (string path in paths)
            {
                string target = Path.Combine(currentPath, Path.GetFileName(path));
                if (File.Exists(target) || Directory.Exists(target))
                {
                    target = Path.Combine(currentPath, AirExplorer.Core.QueuedTransfers.FreeName("Copy of " + Path.GetFileName(path), name => File.Exists(Path.Combine(currentPath, name)) || Directory.Exists(Path.Combine(currentPath, name))));
                }
                if (Directory.Exists(path))
                {
                    if (move)
                    {
                        Directory.Move(path, target);
                    }
                    else
                    {
                        CopyFolder(path, target);
                    }
                }
                else if (move)
                {
                    File.Move(path, target);
                }
                else
                {
                    File.Copy(path, target);
                }
            }
            ShowFolder(currentPath);
        }

        /// <summary>
        /// Items of a cloud pane are downloaded into the folder being shown; files of another folder are copied here.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            List<ICloudItem> items = e.Data.GetData(typeof(List<ICloudItem>)) as List<ICloudItem>;
            if (items != null)
            {
                DownloadItems(items);
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                PasteItems((string[])e.Data.GetData(DataFormats.FileDrop), false);
            }
        }

        /// <summary>
        /// Cloud items are downloaded into the folder being shown (through the file-exists prompt, as
        /// the arrow buttons do); after a cut (move) each leaves its account once its downloads have completed.
        /// </summary>
        public void DownloadItems(List<ICloudItem> items, bool move = false)
        {
            if (currentPath.Length > 0)
            {
                FileConflicts.FileConflictResolver resolver = new FileConflicts.FileConflictResolver(currentPath, items);
                foreach (ICloudItem item in items)
                {
                    List<AirExplorer.Core.CloudTask> queued = AirExplorer.Core.Kernel.Instance.Tasks.GetList().ToList();
                    AirExplorer.Core.QueuedTransfers.Download(AirExplorer.Core.Kernel.Instance.GetManager(item), item, currentPath, resolver);
                    if (move)
                    {
                        CloudExplorerControl.DeleteWhenCopied(item, queued);
                    }
                }
            }
        }

        public void SelectAll()
        {
            foreach (ListViewItem item in listView.Items)
            {
                item.Selected = item.Tag != null;
            }
        }

        public void SetViewMode(View view)
        {
            listView.View = view;
        }

        /// <summary>
        /// A second click on the same column turns the order round, a new column keeps it; ".."
        /// stays first and folders stay before files.
        /// </summary>
        public void SortBy(int column)
        {
            if (lastColumnClicked == column)
                sortAscending = !sortAscending;
            lastColumnClicked = column;
            listView.ListViewItemSorter = new ItemComparer(column, sortAscending);
            listView.Sort();
        }

        private static void CopyFolder(string source, string target)
        {
            // The entries are read before the target is made: a folder pasted into itself holds it then.
            string[] files = Directory.GetFiles(source), folders = Directory.GetDirectories(source);
            Directory.CreateDirectory(target);
            foreach (string file in files)
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            foreach (string folder in folders)
            {
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }

        private void OnNewFolderClick(object sender, EventArgs e)
        {
            string name = Localization2.Localizer.GetInstance().Translate("NEWFOLDER");
            if (currentPath.Length > 0 && AirExplorer.Utils.InputBox.Show(Localization2.Localizer.GetInstance().Translate("NEWFOLDER"), Localization2.Localizer.GetInstance().Translate("NAME"), ref name) == DialogResult.OK && name.Length > 0)
            {
                CreateFolder(name);
            }
        }

        private void OnDeleteClick(object sender, EventArgs e)
        {
            string[] paths = GetSelectedPaths();
            if (currentPath.Length > 0 && paths.Length > 0 && MessageBox.Show(Localization2.Localizer.GetInstance().Translate("DELETECONFIRM"), Localization2.Localizer.GetInstance().Translate("DELETE"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                DeleteItems(paths);
            }
        }

        private void OnAfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            string path = listView.Items[e.Item].Tag as string;
            e.CancelEdit = true;
            if (path != null && currentPath.Length > 0 && !string.IsNullOrEmpty(e.Label) && e.Label != listView.Items[e.Item].Text)
            {
                RenameItem(path, e.Label);
            }
        }

        /// <summary>
        /// The shortcuts of the menu entries.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == (Keys.Control | Keys.C))
                CopySelected(false);
            if (e.KeyData == (Keys.Control | Keys.X))
                CopySelected(true);
            if (e.KeyData == (Keys.Control | Keys.V))
                Paste();
            if (e.KeyData == Keys.Delete)
                OnDeleteClick(this, null);
            if (e.KeyData == Keys.F2 && listView.SelectedItems.Count > 0 && listView.SelectedItems[0].Tag != null)
                listView.SelectedItems[0].BeginEdit();
            if (e.KeyData == (Keys.Control | Keys.A))
                SelectAll();
            if (e.KeyData == (Keys.Control | Keys.Shift | Keys.N))
                OnNewFolderClick(this, null);
            if (e.KeyData == Keys.F5)
                ShowFolder(currentPath);
        }

        /// <summary>
        /// Orders the rows by name, size or date; ".." first, folders before files.
        /// </summary>
        private class ItemComparer : IComparer
        {
            private readonly int column;

            private readonly bool ascending;

            public ItemComparer(int column, bool ascending)
            {
                this.column = column;
                this.ascending = ascending;
            }

            public int Compare(object x, object y)
            {
                string left = (string)((ListViewItem)x).Tag;
                string right = (string)((ListViewItem)y).Tag;
                if (left == null || right == null)
                {
                    return left == null ? (right == null ? 0 : -1) : 1;
                }
                if (Directory.Exists(left) != Directory.Exists(right))
                {
                    return Directory.Exists(left) ? -1 : 1;
                }
                int result = column == 1 && File.Exists(left) && File.Exists(right) ? new FileInfo(left).Length.CompareTo(new FileInfo(right).Length)
                    : column == 2 ? File.GetLastWriteTime(left).CompareTo(File.GetLastWriteTime(right))
                    : string.Compare(Path.GetFileName(left.TrimEnd(Path.DirectorySeparatorChar)), Path.GetFileName(right.TrimEnd(Path.DirectorySeparatorChar)), StringComparison.OrdinalIgnoreCase);
                return ascending ? result : -result;
            }
        }

        private void OnItemActivate(object sender, EventArgs e)
        {
            if (listView.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem item = listView.SelectedItems[0];
            if (item.Tag == null)
            {
                DirectoryInfo parent = new DirectoryInfo(currentPath).Parent;
                ShowFolder(parent == null ? "" : parent.FullName);
            }
            else if (Directory.Exists((string)item.Tag))
            {
                ShowFolder((string)item.Tag);
            }
            else
            {
                // A file opens with the program the system has for it, as a cloud file does.
                AirExplorer.TempOpenFileManager.Start((string)item.Tag);
            }
        }

        /// <summary>
        /// Shows the folder; PathChanged tells the step taken (the folder entered, or ".." going up), which a
        /// linked pane follows, and null for any other change.
        /// </summary>
        private void ShowFolder(string path)
        {
            string step = currentPath == null || currentPath.Length == 0 || path.Length == 0 ? null : Path.GetDirectoryName(path) == currentPath ? Path.GetFileName(path) : Path.GetDirectoryName(currentPath) == path ? ".." : null;
            listView.BeginUpdate();
            listView.Items.Clear();
            if (path.Length == 0)
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.IsReady && drive.DriveType != DriveType.Ram && drive.DriveType != DriveType.Unknown)
                    {
                        listView.Items.Add(new ListViewItem(new string[] { drive.Name, AppInfo.FormatSize(drive.TotalSize), "" }) { Tag = drive.RootDirectory.FullName });
                    }
                }
            }
            else
            {
                listView.Items.Add(new ListViewItem(new string[] { "..", "", "" }));
                // Hidden entries are listed only when the ShowHiddenFiles setting is on (off by default).
                bool showHidden = AppConfiguration.AppSettings.GetInstance().configStore.GetBool("ShowHiddenFiles", false);
                try
                {
                    foreach (DirectoryInfo folder in new DirectoryInfo(path).GetDirectories().Where(entry => showHidden || (entry.Attributes & FileAttributes.Hidden) == 0).OrderBy(entry => entry.Name))
                    {
                        listView.Items.Add(new ListViewItem(new string[] { folder.Name, "", folder.LastWriteTime.ToString() }) { Tag = folder.FullName });
                    }
                    foreach (FileInfo file in new DirectoryInfo(path).GetFiles().Where(entry => showHidden || (entry.Attributes & FileAttributes.Hidden) == 0).OrderBy(entry => entry.Name))
                    {
                        listView.Items.Add(new ListViewItem(new string[] { file.Name, AppInfo.FormatSize(file.Length), file.LastWriteTime.ToString() }) { Tag = file.FullName });
                    }
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            listView.EndUpdate();
            currentPath = path;
            PathChanged?.Invoke(this, step);
        }
    }
}
