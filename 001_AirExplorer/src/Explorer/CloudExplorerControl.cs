using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AirExplorer.Core;
using CloudClient;
using CloudClient.Model;
using Localization2;

namespace FileTransfer
{
    /// <summary>
    /// A cloud account's pane in an explorer tab, written from what the explorer window calls on it
    /// (the fuller pane, CloudClient/PanelExplorer, stands on a list, tree, WPF address bar and
    /// session that no file holds). It logs in through the account's manager, shows the folders and
    /// files of the folder being shown (".." goes up), opens a file with its local program, makes, renames, deletes, cuts, copies and pastes items, and hands
    /// transfers to the queue; its toolbar's Pro switches encrypt or zip the uploads and show encrypted names decrypted.
    /// </summary>
    internal partial class CloudExplorerControl : UserControl
    {
        private readonly ListView listView;

        private Account account;

        private AccountManager manager;

        private ICloudFolder currentFolder;

        private string startPath;

        // The toolbar's Pro switches (the first commit's pane, AirExplorer/Roles/UtilsBaseRole): uploads encrypted with the
        // encryption dialog's name options, encrypted names shown decrypted, uploads zipped with the zip options.
        private readonly ToolStripButton encryptButton, namesButton, zipButton;

        private bool encryptFileNames, encryptFolderNames;

        private AirExplorer.Classes.ZipOptions zipOptions;

        public event PathChangedHandler PathChanged;

        public event CountChangedHandler CountChanged;

        public event FolderRequestedHandler FolderRequested;

        public event Action<object> CloseRequested;

        public CloudExplorerControl()
        {
            listView = new ListView();
            listView.Dock = DockStyle.Fill;
            listView.View = View.Details;
            listView.FullRowSelect = true;
            listView.LabelEdit = true;
            listView.Columns.Add(Localizer.GetInstance().Translate("NAME"), 260);
            listView.Columns.Add(Localizer.GetInstance().Translate("SIZE"), 90);
            listView.Columns.Add(Localizer.GetInstance().Translate("MODIFIED"), 140);
            listView.ItemActivate += new EventHandler(OnItemActivate);
            listView.AfterLabelEdit += new LabelEditEventHandler(OnAfterLabelEdit);
            listView.KeyDown += new KeyEventHandler(OnKeyDown);
            // Drag and drop between the panes: the selected items travel in the program under their
            // list's type (as the clipboard managers' drag data holds them), local files as a file drop.
            listView.AllowDrop = true;
            listView.ItemDrag += delegate { DoDragDrop(new DataObject(GetSelectedItems()), DragDropEffects.Copy | DragDropEffects.Move); };
            listView.DragEnter += delegate(object sender, DragEventArgs e) { e.Effect = DragDropEffects.Copy; };
            listView.DragDrop += new DragEventHandler(OnDragDrop);
            listView.SelectedIndexChanged += delegate { CountChanged?.Invoke(listView.SelectedItems.Count); };
            listView.ContextMenuStrip = new ContextMenuStrip();
            ToolStripItem open = listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("OPEN"), null, delegate { OpenFile((ICloudFile)GetSelectedItems()[0]); });
            listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("NEWFOLDER"), null, new EventHandler(OnNewFolderClick));
            listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("RENAME"), null, delegate { if (listView.SelectedItems.Count == 1) listView.SelectedItems[0].BeginEdit(); else if (listView.SelectedItems.Count > 1) RenameSeveral(GetSelectedItems()); });
            listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("DELETE"), null, new EventHandler(OnDeleteClick));
            listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("CUT"), null, delegate { CopySelected(true); });
            listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("COPY"), null, delegate { CopySelected(false); });
            listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("PASTE"), null, delegate { Paste(); });
            listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("REFRESH"), null, delegate { RefreshFolder(); });
            ToolStripItem openInBrowser = listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("OPENINBROWSER"), null, delegate { GetSelectedItems()[0].OpenInWebBrowser(); });
            ToolStripItem shareLink = listView.ContextMenuStrip.Items.Add(Localizer.GetInstance().Translate("SHARELINK") + "...", null, delegate { ShowShareLink(GetSelectedItems()[0]); });
            listView.ContextMenuStrip.Opening += delegate
            {
                // As the provider offers them, for one selected entry.
                open.Visible = listView.SelectedItems.Count == 1 && GetSelectedItems()[0] is ICloudFile;
                openInBrowser.Visible = listView.SelectedItems.Count == 1 && manager.Provider.SupportsFeature(CloudFeatures.OpenFileInBrowser);
                shareLink.Visible = HasSelectedItems() && manager.Provider.SupportsFeature(CloudFeatures.CreateSharedLink);
            };
            Controls.Add(listView);
            ToolStrip toolStrip = new ToolStrip();
            encryptButton = new ToolStripButton(Localizer.GetInstance().Translate("ENCRYPTUPLOADS"), null, delegate { if (Licensed()) EncryptUploads(); });
            namesButton = new ToolStripButton(Localizer.GetInstance().Translate("VIEWORIGINALNAMES"), null, delegate { if (Licensed()) ViewOriginalNames(); });
            zipButton = new ToolStripButton(Localizer.GetInstance().Translate("ZIPUPLOADS"), null, delegate { if (Licensed()) ZipUploads(); });
            toolStrip.Items.AddRange(new ToolStripItem[] { encryptButton, namesButton, zipButton });
            Controls.Add(toolStrip);
            AddSearchMenus();
        }

        /// <summary>
        /// Logs in on a worker; the pane shows the folder at the path (the first root when it is
        /// empty or gone) once the login ends.
        /// </summary>
        public void BeginConnect(Account account, string path)
        {
            this.account = account;
            startPath = path ?? "";
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                manager = Kernel.Instance.GetOrCreateManager(account);
                if (manager != null && manager.Connect())
                {
                    ICloudFolder folder = QueuedTransfers.FindFolder(manager, startPath);
                    folder = folder ?? manager.Provider.Roots[0];
                    folder.RefreshIfNeeded();
                    e.Result = folder;
                }
            };
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                if (e.Error != null || e.Result == null)
                {
                    listView.Items.Clear();
                    listView.Items.Add(Localizer.GetInstance().TranslateFormat("CONNECTERROR", new object[] { account.Name }));
                    return;
                }
                ShowFolder((ICloudFolder)e.Result);
            };
            worker.RunWorkerAsync();
        }

        public Account GetAccount()
        {
            return account;
        }

        public string GetCurrentPath()
        {
            return currentFolder == null ? startPath : currentFolder.FullPath;
        }

        public IFileSystemItem GetSelectedFolder()
        {
            return currentFolder;
        }

        public List<ICloudItem> GetSelectedItems()
        {
            List<ICloudItem> items = new List<ICloudItem>();
            foreach (ListViewItem item in listView.SelectedItems)
            {
                if (item.Tag is ICloudItem)
                {
                    items.Add((ICloudItem)item.Tag);
                }
            }
            return items;
        }

        public bool HasSelectedItems()
        {
            return GetSelectedItems().Count > 0;
        }

        /// <summary>
        /// Follows the other pane: the relative path is taken below the folder being shown, ".." goes up.
        /// </summary>
        public void TryNavigateRelative(string path)
        {
            if (currentFolder != null && !string.IsNullOrEmpty(path))
            {
                ICloudFolder folder = path == ".." ? currentFolder.Parent : QueuedTransfers.FindFolder(manager, currentFolder.FullPath.TrimEnd('/') + "/" + path.Replace('\\', '/').TrimStart('/'));
                if (folder != null)
                {
                    ShowFolder(folder);
                }
            }
        }

        /// <summary>
        /// Local files and folders are uploaded here (with Encrypt uploads or Zip uploads on, as the command line's uploads); after a cut (move)
        /// each leaves the disk once the upload of each file it holds (its zip) has completed (a hidden file the upload leaves out keeps its folder).
        /// </summary>
        public void DropLocalFiles(string[] paths, bool move = false)
        {
            ZALRIZO.UploadConflictResolver resolver = new ZALRIZO.UploadConflictResolver(currentFolder, new List<string>(paths));
            foreach (string path in paths)
            {
                List<CloudTask> queued = Kernel.Instance.Tasks.GetList().ToList();
                if (encryptButton.Checked || zipOptions != null)
                    manager.InterruptGetter(new[] { path }, currentFolder, false, encryptButton.Checked, encryptFileNames, encryptFolderNames, null, ConflictOptions.NotSelected, zipOptions);
                else
                    QueuedTransfers.Upload(manager, currentFolder, path, resolver);
                if (move)
                {
                    DeleteWhenCopied(queued, Directory.Exists(path) && zipOptions == null ? Directory.GetFiles(path, "*", SearchOption.AllDirectories).Length : 1, delegate { (Directory.Exists(path) ? new FolderSync.LocalFolder(path) : (FolderSync.FileSystemItem)new FolderSync.LocalFile(path)).Delete(); });
                }
            }
        }

        public void TransferSelectedItems(TransferTarget target)
        {
            FileConflicts.FileConflictResolver resolver = new FileConflicts.FileConflictResolver(target.Path, GetSelectedItems());
            foreach (ICloudItem item in GetSelectedItems())
            {
                QueuedTransfers.Download(manager, item, target.Path, resolver);
            }
        }

        public void TransferItemsToCurrent(List<ICloudItem> items, bool move = false)
        {
            FileConflictExport.ConflictResolver resolver = new FileConflictExport.ConflictResolver(currentFolder, items);
            foreach (ICloudItem item in items)
            {
                List<CloudTask> queued = Kernel.Instance.Tasks.GetList().ToList();
                if (encryptButton.Checked && item.CloudProvider != manager.Provider)
                    manager.CancelGetter(new List<ICloudItem> { item }, currentFolder, false, true, encryptFileNames, encryptFolderNames, null, ConflictOptions.NotSelected);
                else
                    QueuedTransfers.Copy(manager, item, currentFolder, resolver);
                if (move)
                {
                    DeleteWhenCopied(item, queued);
                }
            }
        }

        /// <summary>
        /// A cut into another account (or the local pane) leaves its account once the transfer of each file it holds, queued since the
        /// queue held the tasks noted, has completed.
        /// </summary>
        internal static void DeleteWhenCopied(ICloudItem item, List<CloudTask> queued)
        {
            DeleteWhenCopied(queued, CountFiles(item), delegate { Kernel.Instance.GetManager(item).DeleteItems(new[] { item }); });
        }

        /// <summary>
        /// A cut item is deleted once the transfer of each of its files, queued since the queue held the tasks noted, has completed; a file
        /// the file-exists prompt skipped, or a transfer that fails or is cancelled, keeps it there.
        /// </summary>
        private static void DeleteWhenCopied(List<CloudTask> queued, int files, Action delete)
        {
            List<CloudTask> tasks = Kernel.Instance.Tasks.GetList().ToList().Except(queued).ToList();
            if (tasks.Count != files)
            {
                return;
            }
            int deleted = 0;
            Action check = delegate
            {
                if (tasks.All(task => task.State == CloudClient.TaskState.Completed) && System.Threading.Interlocked.Exchange(ref deleted, 1) == 0)
                {
                    delete();
                }
            };
            tasks.ForEach(task => task.Completed += delegate { check(); });
            check();
        }

        /// <summary>-1 when a folder in the tree could not be listed: its files were not all queued, so no count matches and the cut keeps it.</summary>
        private static int CountFiles(ICloudItem item)
        {
            if (!(item is ICloudFolder))
            {
                return 1;
            }
            List<int> counts = ((ICloudFolder)item).RefreshNeeded() ? new List<int> { -1 } : QueuedTransfers.Children((ICloudFolder)item).Select(CountFiles).ToList();
            return counts.Contains(-1) ? -1 : counts.Sum();
        }

        public void DisconnectSession()
        {
            listView.Items.Clear();
            currentFolder = null;
        }

        public void CreateFolder(string name)
        {
            ShowResult(manager.CreateSubfolder(currentFolder, name));
        }

        public void RenameItem(ICloudItem item, string name)
        {
            ShowResult(item.Rename(name));
        }

        /// <summary>Several selected items are renamed at once in the multi-rename dialog (search for, replace with).</summary>
        public void RenameSeveral(List<ICloudItem> items)
        {
            using (AirExplorer.Resolver.FormMultiRename dialog = new AirExplorer.Resolver.FormMultiRename())
            {
                dialog.InitState(items);
                dialog.ShowDialog();
            }
            // The dialog renames on workers through the account's manager: the folder is shown again after each.
            manager.RenameCompleted -= OnRenameCompleted;
            manager.RenameCompleted += OnRenameCompleted;
        }

        private void OnRenameCompleted(ICloudItem item, bool success, object tag)
        {
            try
            {
                BeginInvoke(new MethodInvoker(delegate { if (currentFolder != null) RefreshFolder(); }));
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Puts the selected items on the program's clipboard of cloud items (the search results' too) for a
        /// paste in a cloud folder of any pane, where a cut moves them and a copy copies them (another account's, and copies a service can't make on its server, go through the transfer queue), or in a local one.
        /// </summary>
        public void CopySelected(bool cut)
        {
            if (cut)
                CloudClient.Controls.ClipboardManager.GetInstance().Cut(GetSelectedItems());
            else
                CloudClient.Controls.ClipboardManager.GetInstance().Copy(GetSelectedItems());
        }

        public void Paste()
        {
            // Local files copied or cut in the local pane are uploaded here (a cloud Copy or Cut takes them off the clipboard, a local one the cloud items).
            DataObject dataObject = Clipboard.GetDataObject() as DataObject;
            if (dataObject != null && dataObject.ContainsFileDropList())
            {
                DropLocalFiles(dataObject.GetFileDropList().Cast<string>().ToArray(), LocalExplorerControl.IsCut(dataObject));
                return;
            }
            CloudClient.Controls.ClipboardManager clipboard = CloudClient.Controls.ClipboardManager.GetInstance();
            List<ICloudItem> items = clipboard.Items ?? new List<ICloudItem>();
            TransferItemsToCurrent(items.FindAll(item => item.CloudProvider != manager.Provider), clipboard.IsCut);
            List<ICloudItem> uncopied = new List<ICloudItem>();
            foreach (ICloudItem item in items.FindAll(item => item.CloudProvider == manager.Provider))
            {
                if (!clipboard.IsCut && !item.Copy(currentFolder))
                {
                    // A service without copies on the server (FTP): the queue downloads and uploads it, as the command line's copy does.
                    uncopied.Add(item);
                }
                else if (clipboard.IsCut && !ShowResult(item.Move(currentFolder)))
                {
                    return;
                }
            }
            TransferItemsToCurrent(uncopied);
            if (clipboard.IsCut)
            {
                clipboard.Items.Clear();
            }
        }

        public void DeleteItems(List<ICloudItem> items)
        {
            foreach (ICloudItem item in items)
            {
                if (!ShowResult(item.Delete()))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Opens a file with its local program: the opening window downloads it into the temporary
        /// folder and hands it to the program the system has for it.
        /// </summary>
        public void OpenFile(ICloudFile file)
        {
            RemoteFileOpener.FormOpenRemote form = new RemoteFileOpener.FormOpenRemote();
            form.Show();
            form.Open(file);
        }

        /// <summary>
        /// The share-link dialog: it asks the provider for the item's link and shows it to copy or mail.
        /// </summary>
        public void ShowShareLink(ICloudItem item)
        {
            using (CloudShareDialogs.ShareLinkForm form = new CloudShareDialogs.ShareLinkForm())
            {
                form.Show(item);
                form.ShowDialog();
            }
        }

        public void RefreshFolder()
        {
            currentFolder.Refresh();
            ShowFolder(currentFolder);
        }

        /// <summary>
        /// Reloads the folder after a change; a refused one tells the user why.
        /// </summary>
        private bool ShowResult(CloudResult result)
        {
            RefreshFolder();
            if (!result)
            {
                MessageBox.Show(result.ResultInfo ?? Localizer.GetInstance().Translate("ERRDETECTED"), account.Name, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            return result;
        }

        private void OnNewFolderClick(object sender, EventArgs e)
        {
            string name = Localizer.GetInstance().Translate("NEWFOLDER");
            if (AirExplorer.Utils.InputBox.Show(Localizer.GetInstance().Translate("NEWFOLDER"), Localizer.GetInstance().Translate("NAME"), ref name) == DialogResult.OK && name.Length > 0)
            {
                CreateFolder(name);
            }
        }

        private void OnDeleteClick(object sender, EventArgs e)
        {
            List<ICloudItem> items = GetSelectedItems();
            if (items.Count > 0 && MessageBox.Show(Localizer.GetInstance().Translate("DELETECONFIRM"), account.Name, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                DeleteItems(items);
            }
        }

        /// <summary>
        /// Items of another cloud pane are copied into the folder being shown, local files and
        /// folders uploaded there, as the arrow buttons do.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            List<ICloudItem> items = e.Data.GetData(typeof(List<ICloudItem>)) as List<ICloudItem>;
            if (items != null)
            {
                TransferItemsToCurrent(items);
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                DropLocalFiles((string[])e.Data.GetData(DataFormats.FileDrop));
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
            if (e.KeyData == (Keys.Control | Keys.E))
                CloudClient.Controls.ListViewHelper.SelectAll(listView);
            if (e.KeyData == Keys.Delete)
                OnDeleteClick(this, e);
        }

        private void OnAfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            ICloudItem item = listView.Items[e.Item].Tag as ICloudItem;
            e.CancelEdit = true;
            if (item != null && !string.IsNullOrEmpty(e.Label) && e.Label != item.Name)
            {
                RenameItem(item, e.Label);
            }
        }

        private void OnItemActivate(object sender, EventArgs e)
        {
            if (listView.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem item = listView.SelectedItems[0];
            if (item.Tag is ICloudFolder)
            {
                ShowFolder((ICloudFolder)item.Tag);
            }
            else if (item.Tag is ICloudFile)
            {
                OpenFile((ICloudFile)item.Tag);
            }
            else if (item.Tag == null && currentFolder.Parent != null)
            {
                ShowFolder(currentFolder.Parent);
            }
        }

        /// <summary>
        /// Shows the folder; PathChanged tells the step taken (the folder entered, or ".." going up), which a
        /// linked pane follows, and null for any other change.
        /// </summary>
        private void ShowFolder(ICloudFolder folder)
        {
            string step = currentFolder == null ? null : folder.Parent != null && folder.Parent.FullPath == currentFolder.FullPath ? folder.Name : currentFolder.Parent != null && currentFolder.Parent.FullPath == folder.FullPath ? ".." : null;
            folder.RefreshIfNeeded();
            listView.BeginUpdate();
            listView.Items.Clear();
            if (folder.Parent != null)
            {
                listView.Items.Add(new ListViewItem(new string[] { "..", "", "" }));
            }
            foreach (ICloudItem item in QueuedTransfers.Children(folder))
            {
                listView.Items.Add(new ListViewItem(new string[] { ShownName(item), item is ICloudFile ? AppInfo.FormatSize(item.Size) : "", item.UpdatedTime.ToString() }) { Tag = item });
            }
            listView.EndUpdate();
            currentFolder = folder;
            PathChanged?.Invoke(this, step);
        }

        /// <summary>The stored name; with View original names on, a ".cloudencoded2" or ".cl2" name decrypted with the account's password where its "-vrfy-" check holds.</summary>
        private string ShownName(ICloudItem item)
        {
            string name = item.Name, suffix = name.EndsWith(".cl2") ? ".cl2" : ".cloudencoded2";
            return namesButton.Checked && !string.IsNullOrEmpty(account.Password) && name.EndsWith(suffix) ? DownloadFileTask.DecryptName(name, suffix, account.Password) ?? name : name;
        }

        /// <summary>The toolbar's switches are Pro features: without a licence the Pro dialog opens instead.</summary>
        private static bool Licensed()
        {
            if (LicenseChecker.IsLicensed())
            {
                return true;
            }
            using (Renci.Schemes.ServiceRequest request = new Renci.Schemes.ServiceRequest())
            {
                request.ShowDialog();
            }
            return false;
        }

        /// <summary>
        /// Encrypt uploads: turned on in the encryption dialog, whose password the account keeps (downloads decrypt with it) with
        /// its name options; Cancel leaves it off. Turned off, the name options are cleared.
        /// </summary>
        private void EncryptUploads()
        {
            if (!encryptButton.Checked)
            {
                using (AirExplorer.Lists.FormEncryptionSettings dialog = new AirExplorer.Lists.FormEncryptionSettings(account.Password, encryptFileNames, encryptFolderNames, account.SavePassword))
                {
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        encryptButton.Checked = true;
                        account.Password = dialog.Password;
                        account.SavePassword = dialog.GetSavePassword();
                        encryptFileNames = dialog.EncryptFileNames;
                        encryptFolderNames = dialog.EncryptFolderNames;
                    }
                }
                return;
            }
            encryptButton.Checked = encryptFileNames = encryptFolderNames = false;
        }

        /// <summary>View original names: turned on, it asks for the password where the account has none (Cancel leaves it off); the folder is shown again.</summary>
        private void ViewOriginalNames()
        {
            if (!namesButton.Checked && string.IsNullOrEmpty(DownloadFileTask.Password(account)))
            {
                return;
            }
            namesButton.Checked = !namesButton.Checked;
            if (currentFolder != null)
            {
                ShowFolder(currentFolder);
            }
        }

        /// <summary>Zip uploads: turned on with the zip options dialog's options (Cancel leaves it off and clears them), off clears them.</summary>
        private void ZipUploads()
        {
            zipOptions = null;
            if (!zipButton.Checked)
            {
                using (AirExplorer.Services.FormZipOptions dialog = new AirExplorer.Services.FormZipOptions(null))
                {
                    zipOptions = dialog.ShowDialog() == DialogResult.OK ? dialog.ChangeState() : null;
                }
            }
            zipButton.Checked = zipOptions != null;
        }
    }
}
