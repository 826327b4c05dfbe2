using System;
using System.Collections.Generic;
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
    /// being shown. Opening a folder (double click or Enter) goes into it, ".." goes up.
    /// </summary>
    internal class LocalExplorerControl : UserControl
    {
        private readonly ListView listView;

        private string currentPath;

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
            listView.ItemActivate += new EventHandler(OnItemActivate);
            listView.SelectedIndexChanged += delegate { CountChanged?.Invoke(listView.SelectedItems.Count); };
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
        /// Follows the other pane: the relative path is taken below the folder being shown.
        /// </summary>
        public void TryNavigateRelative(string path)
        {
            if (currentPath.Length > 0 && !string.IsNullOrEmpty(path))
            {
                NavigateTo(Path.Combine(currentPath, path.TrimStart('/', '\\')));
            }
        }

        public void Release()
        {
            listView.Items.Clear();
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
        }

        private void ShowFolder(string path)
        {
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
                try
                {
                    foreach (DirectoryInfo folder in new DirectoryInfo(path).GetDirectories().OrderBy(entry => entry.Name))
                    {
                        listView.Items.Add(new ListViewItem(new string[] { folder.Name, "", folder.LastWriteTime.ToString() }) { Tag = folder.FullName });
                    }
                    foreach (FileInfo file in new DirectoryInfo(path).GetFiles().OrderBy(entry => entry.Name))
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
            PathChanged?.Invoke(this, path);
        }
    }
}
