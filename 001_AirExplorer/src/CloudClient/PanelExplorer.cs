/*
 * A user control that logs in to one account's cloud storage on a background worker and then links
 * a folder tree, a virtual file list and a breadcrumb browser bar, so that choosing a folder in
 * any one of them moves the others to it. Connect must be called first, because the client, the
 * browser bar and the history exist only after a successful login. The client's item and refresh
 * events can arrive off the UI thread; they are marshalled back, and each updates the tree node or
 * list that the change touches. LastPath, the navigation history and the NavigateLocked flag
 * together decide which path changes go into back/forward history and which raise PathChanged. The
 * view mode and the tree visibility are saved as account properties and restored on connect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CloudClient.Model;
using CloudClient.FolderTrees;
using CloudClient.FileLists;
using CloudClient.LocalFiles;
using CloudClient.Forms;

namespace CloudClient {
    /// <summary>
    /// Contains a pair of tree and list views for cloud browsing
    /// </summary>
    internal class PanelExplorer : UserControl {
        /// <summary>
        /// Set in Connect before the background login starts, so it is available even when the
        /// login fails.
        /// </summary>
        public Account Account { get; private set; }

        /// <summary>
        /// Assigned on the worker thread in worker_DoWork and null until then. UploadItems,
        /// RefreshQuota, the view-mode handlers and others use it without a null check, so they
        /// need the connection to have completed.
        /// </summary>
        private ExplorerClient ExplorerClient;
        /// <summary>
        /// Created only after a successful login. RefreshFolder checks it for null, but most other
        /// handlers assume it exists.
        /// </summary>
        private CloudBrowserBar BrowserBar;
        /// <summary>
        /// Path last recorded by SetCurrentPath; it starts empty, and an empty previous path
        /// suppresses both the history entry and PathChanged.
        /// </summary>
        private string LastPath;
        /// <summary>
        /// Created on successful login; it holds the previous paths for the back and forward
        /// buttons.
        /// </summary>
        private NavigationHistory history;
        /// <summary>
        /// True only while back or forward navigation runs, so SetCurrentPath does not push the
        /// path being left onto history a second time.
        /// </summary>
        private bool NavigateLocked;
        /// <summary>
        /// Folder id given to Connect; the worker looks it up after login. Null or empty means the
        /// panel starts at the first root.
        /// </summary>
        private string folderId;
        /// <summary>
        /// Written on the worker thread and read in the completion handler, which runs afterwards
        /// on the UI thread.
        /// </summary>
        private ICloudFolder folderToReveal;

        private IContainer components;
        private Panel panel1;
        private SplitContainer splitContainer1;
        private FolderTree folderTree1;
        private FilesListView filesListView1;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private Panel panelConnecting;
        private ProgressBar progressBarConnecting;
        private Label labelConnecting;
        private ToolStrip toolStrip1;
        private ToolStripSplitButton toolStripSplitButtonViewMode;
        private ToolStripMenuItem veryBigIconsToolStripMenuItem;
        private ToolStripMenuItem bigIconsToolStripMenuItem;
        private ToolStripMenuItem mediumIconsToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem listToolStripMenuItem;
        private ToolStripMenuItem detailsToolStripMenuItem;
        private ToolStripButton toolStripButtonTreeView;
        private ToolStripButton toolStripButtonNewFolder;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabelLeft;
        private ToolStripStatusLabel toolStripStatusLabelSize;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolStripButtonEncrypt;
        private TableLayoutPanel tableLayoutPanel1;

        /// <summary>
        /// Raised from SetCurrentPath with the string from UIHelpers.GetPathChange, and only when
        /// there was a previous non-empty path.
        /// </summary>
        public event PathChangedHandler PathChanged;
        /// <summary>
        /// Receives the number of selected items whose Tag is not null, or 0 when nothing is
        /// selected.
        /// </summary>
        public event CountChangedHandler SelectionChanged;

        /// <summary>
        /// Returns "" until a first folder has been recorded through SetCurrentPath.
        /// </summary>
        public string CurrentPath {
            get { return LastPath; }
        }

        public ICloudFolder CurrentFolder {
            get { return filesListView1.CurrentFolder; }
        }

        /// <summary>
        /// Reflects the same checked state that UploadItems passes to the client.
        /// </summary>
        public bool EncryptUploads {
            get { return toolStripButtonEncrypt.Checked; }
        }

        /// <summary>
        /// Initializes a new instance of the PanelExplorer class
        /// </summary>
        public PanelExplorer() {
            // Must run first: every line below uses controls that the designer code creates.
            InitializeComponent();
            UIHelpers.ApplyRenderer(toolStrip1);
            UIHelpers.ApplyRenderer(statusStrip1);
            LastPath = "";
            NavigateLocked = false;
            // These two subscriptions route list item counts to the status label, and folder
            // changes made inside the list to filesListView1_changedFolder, which keeps the tree
            // and the bar in step.
            filesListView1.ItemCountChanged += new CountChangedHandler(filesListView1_ItemCountChanged);
            filesListView1.FolderChanged += new FolderChangedHandler(filesListView1_changedFolder);
            TranslateUI();
        }

        /// <summary>
        /// Rereads every toolbar caption from Translator and can be called again at any time. The
        /// size label tooltip set here is replaced by UpdateSpaceLabel when a quota is known.
        /// </summary>
        public void TranslateUI() {
            veryBigIconsToolStripMenuItem.Text = Translator.Instance.Translate("VERYLARGEICONS");
            bigIconsToolStripMenuItem.Text = Translator.Instance.Translate("LARGEICONS");
            mediumIconsToolStripMenuItem.Text = Translator.Instance.Translate("MEDIUMICONS");
            listToolStripMenuItem.Text = Translator.Instance.Translate("LIST");
            detailsToolStripMenuItem.Text = Translator.Instance.Translate("DETAILS");
            toolStripButtonTreeView.Text = Translator.Instance.Translate("SHOWHIDETREE");
            toolStripButtonNewFolder.Text = Translator.Instance.Translate("NEWFOLDER");
            toolStripButtonEncrypt.Text = Translator.Instance.Translate("ENCRYPTUPLOADS");
            toolStripStatusLabelSize.ToolTipText = Translator.Instance.Translate("CLICKTOREFRESH");
        }

        /// <summary>
        /// Returns at once. The panel shows the connecting overlay, and the remaining setup happens
        /// in worker_RunWorkerCompleted. Tree visibility is restored from the "TreeVisible"
        /// property, which defaults to true.
        /// </summary>
        public void Connect(Account account, string folderId) {
            Account = account;
            this.folderId = folderId;
            bool value = account.GetPropertyBool("TreeVisible", true);
            splitContainer1.Panel1Collapsed = !value;
            // panelConnecting and panel1 both fill the control, so bringing the overlay to the
            // front hides the explorer until a successful login sets it invisible.
            panelConnecting.Visible = true;
            panelConnecting.BringToFront();
            labelConnecting.Text = Translator.Instance.Translate("CONNECTINGTO", account.Name, account.Provider) + "...";

            BackgroundWorker act = new BackgroundWorker();
            act.DoWork += new DoWorkEventHandler(worker_DoWork);
            act.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            // The account travels as a one-element array; worker_DoWork casts pars[0] back to
            // Account.
            object[] pars = new object[] { account };
            act.RunWorkerAsync(pars);
        }

        /// <summary>
        /// Runs off the UI thread. The result array is {false, provider} when the factory returns
        /// no client, and {loginResult} otherwise. The completion handler reads pars[1] only in the
        /// first case.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e) {
            object[] pars = e.Argument as object[];
            Account account = (Account)pars[0];
            ExplorerClient = ExplorerClientFactory.Instance.GetClient(account);

            if (ExplorerClient == null) {
                e.Result = new object[] { false, account.Provider };
            } else {
                bool res = ExplorerClient.Login();
                e.Result = new object[] { res };

                // The start folder is looked up only after a successful login with a non-empty id.
                // A folder whose Files is still null has not been loaded, so it is refreshed here
                // on the worker thread rather than later on the UI thread.
                if (res == true && folderId != null && folderId.Length > 0) {
                    folderToReveal = (ICloudFolder)ExplorerClient.GetItemById(folderId);
                    if (folderToReveal != null && folderToReveal.Files == null) {
                        folderToReveal.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, here the UI thread. If the
        /// control has been removed from its parent in the meantime, it does nothing.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (Parent == null) {
                return;
            }

            try {
                object[] pars = e.Result as object[];

                // Order on success: hide the overlay, subscribe to client events, hand the client
                // to the list and the tree, add the roots, build the bar, create the history, and
                // finally navigate.
                if ((bool)pars[0]) {
                    // Success
                    panelConnecting.Visible = false;
                    ExplorerClient.FolderRefreshed += new FolderChangedHandler(ExplorerClient_FolderRefreshed);
                    ExplorerClient.ItemCreated += new ItemOperationHandler(ExplorerClient_ItemCreated);
                    ExplorerClient.ItemDeleted += new ItemOperationHandler(ExplorerClient_ItemDeleted);
                    ExplorerClient.ItemMoved += new ItemOperationHandler(ExplorerClient_ItemMoved);
                    ExplorerClient.ItemsCopied += new ItemOperationHandler(ExplorerClient_ItemsCopied);
                    ExplorerClient.ItemRenamed += new ItemOperationHandler(ExplorerClient_ItemRenamed);
                    ExplorerClient.QuotaUpdated += new NotifyHandler(ExplorerClient_QuotaUpdated);

                    // roots[0] is used below for the bar, so an empty Roots list throws there; the
                    // catch at the end then reports it as a login failure.
                    List<ICloudFolder> roots = ExplorerClient.Provider.Roots;
                    filesListView1.SetExplorerClient(ExplorerClient);
                    folderTree1.SetExplorerClient(ExplorerClient);
                    filesListView1.SetPanel(this);
                    folderTree1.SetPanel(this);
                    UpdateSpaceLabel();

                    foreach (ICloudFolder cf in roots) {
                        folderTree1.AddRoot(cf);
                    }

                    BrowserBar = new CloudBrowserBar(roots, roots[0].Name + "/", ExplorerClient);
                    elementHost1.Child = (System.Windows.UIElement)BrowserBar.GetControl();
                    // The host height comes from the WPF element's measured height, truncated,
                    // plus 2 pixels. For example, a measured 26.4 gives (int)26.4 + 2 = 28.
                    System.Windows.Size size = UIHelpers.MeasureElement(BrowserBar.GetControl());
                    elementHost1.Height = (int)size.Height + 2;
                    BrowserBar.FolderSelected += new FolderChangedHandler(BrowserBar_FolderSelected);
                    BrowserBar.RefreshClicked += new NotifyHandler(BrowserBar_RefreshClicked);
                    BrowserBar.ForwardClicked += new NotifyHandler(BrowserBar_ForwardClicked);
                    BrowserBar.BackClicked += new NotifyHandler(BrowserBar_BackClicked);

                    // Created after the bar because its state events enable and disable the bar's
                    // back and forward buttons.
                    history = new NavigationHistory();
                    history.BackStateChanged += new StateChangedHandler(history_BackStateChanged);
                    history.ForwardStateChanged += new StateChangedHandler(history_ForwardStateChanged);

                    // The bar, then the list, then the tree are moved to the requested folder, or
                    // to the first root when no folder was found.
                    if (folderToReveal != null) {
                        BrowserBar.NavigateTo(folderToReveal.FullPath);
                        filesListView1.CurrentFolder = folderToReveal;
                        folderTree1.ChangeFolder(folderToReveal);
                    } else {
                        BrowserBar.NavigateTo(ExplorerClient.Provider.Roots[0].FullPath);
                        filesListView1.CurrentFolder = ExplorerClient.Provider.Roots[0];
                        folderTree1.ChangeFolder(ExplorerClient.Provider.Roots[0]);
                    }

                    // Clicks the saved view mode's menu item, which applies the mode and writes
                    // the same property back.
                    UpdateViewModeCheck();
                } else {
                    // When login returned false, a client exists and supplies the provider. When
                    // the factory returned none, the provider comes from pars[1].
                    string provider;
                    if (ExplorerClient != null) {
                        provider = ExplorerClient.Account.Provider;
                    } else {
                        provider = pars[1] as string;
                    }

                    MessageBox.Show(Translator.Instance.Translate("COULDNOTLOGIN", provider), UIHelpers.GetApplicationTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    labelConnecting.Text = Translator.Instance.Translate("COULDNOTLOGIN", provider);
                    progressBarConnecting.Visible = false;
                }
            } catch {
                MessageBox.Show(Translator.Instance.Translate("COULDNOTLOGIN", ExplorerClient.Account.Provider), "Login", MessageBoxButtons.OK, MessageBoxIcon.Error);
                labelConnecting.Text = Translator.Instance.Translate("COULDNOTLOGIN", ExplorerClient.Account.Provider);
                progressBarConnecting.Visible = false;
            }
        }

        /// <summary>
        /// May be raised on a client thread; Invoke re-runs this method synchronously on the UI
        /// thread before the label is touched.
        /// </summary>
        private void ExplorerClient_QuotaUpdated() {
            if (InvokeRequired) {
                Invoke(new MethodInvoker(ExplorerClient_QuotaUpdated));
                return;
            }
            UpdateSpaceLabel();
        }

        /// <summary>
        /// The text always shows free bytes. With a positive quota, percent is the free share in
        /// integer arithmetic: Available 250 and Quota 1000 give 250*100/1000 = 25, which picks the
        /// bitmap and the tooltip. With a quota of 0 or less, only the text is displayed.
        /// </summary>
        private void UpdateSpaceLabel() {
            toolStripStatusLabelSize.Text = Translator.Instance.Translate("FREE", UIHelpers.FormatBytes(ExplorerClient.Provider.Available));
            if (ExplorerClient.Provider.Quota > 0L) {
                int percent = (int)(ExplorerClient.Provider.Available * 100L / ExplorerClient.Provider.Quota);
                Bitmap bitmap = UIHelpers.GetQuotaBitmap(percent);
                toolStripStatusLabelSize.Image = bitmap;
                toolStripStatusLabelSize.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                toolStripStatusLabelSize.ToolTipText = Translator.Instance.Translate("CLICKTOREFRESH") + Environment.NewLine + Translator.Instance.Translate("FREE", percent.ToString() + "%") + Environment.NewLine + UIHelpers.FormatQuota(ExplorerClient.Provider.Available, ExplorerClient.Provider.Quota);
                return;
            }
            toolStripStatusLabelSize.DisplayStyle = ToolStripItemDisplayStyle.Text;
        }

        /// <summary>
        /// Maps the stored "listview" value, default "details", to its menu item. PerformClick runs
        /// the item's Click handler, so mode, icon, check marks and property are all set there. An
        /// unknown value leaves the current mode untouched.
        /// </summary>
        private void UpdateViewModeCheck() {
            string s = ExplorerClient.Account.GetPropertyString("listview", "details");

            switch (s) {
                case "details":
                    detailsToolStripMenuItem.PerformClick();
                    break;
                case "large":
                    bigIconsToolStripMenuItem.PerformClick();
                    break;
                case "veryLarge":
                    veryBigIconsToolStripMenuItem.PerformClick();
                    break;
                case "medium":
                    mediumIconsToolStripMenuItem.PerformClick();
                    break;
                case "list":
                    listToolStripMenuItem.PerformClick();
                    break;
                default:
                    return;
            }
        }

        #region Browser bar
        /// <summary>
        /// history.GoBack receives the current bar path and returns the target, or an empty string
        /// when there is none. The lock keeps SetCurrentPath, if it is reached during NavigateTo,
        /// from adding history.
        /// </summary>
        private void BrowserBar_BackClicked() {
            NavigateLocked = true;
            string path = history.GoBack(BrowserBar.Path);
            if (path.Length > 0) {
                BrowserBar.NavigateTo(path);
            }
            NavigateLocked = false;
        }

        /// <summary>
        /// Mirror of BrowserBar_BackClicked, using the forward side of the history.
        /// </summary>
        private void BrowserBar_ForwardClicked() {
            NavigateLocked = true;
            string path = history.GoForward(BrowserBar.Path);
            if (path.Length > 0) {
                BrowserBar.NavigateTo(path);
            }
            NavigateLocked = false;
        }

        /// <summary>
        /// Reloads the folder shown in the list; the result arrives through
        /// ExplorerClient_FolderRefreshed.
        /// </summary>
        private void BrowserBar_RefreshClicked() {
            ICloudFolder folder = filesListView1.CurrentFolder;
            RefreshFolder(folder, null);
        }

        /// <summary>
        /// A folder chosen in the bar moves the list and the tree, then records the path, which may
        /// add history and raise PathChanged.
        /// </summary>
        private void BrowserBar_FolderSelected(ICloudFolder folder, object tag, bool relevant) {
            filesListView1.CurrentFolder = folder;
            folderTree1.ChangeFolder(folder);
            SetCurrentPath(folder.FullPath);
        }

        /// <summary>
        /// Navigates to a path given relative to the current one.
        /// </summary>
        /// <param name="newPath"></param>
        /// <returns></returns>
        public bool NavigateToPath(string newPath) {
            try {
                var parsed = new Uri(new Uri("local://host/" + (LastPath + "\\").Replace("\\", "/")), newPath);
                string newDirectory = parsed.ToString().Replace("local://host/", "");

                if (BrowserBar.Path != newDirectory) {
                    BrowserBar.NavigateTo(newDirectory);
                }
            } catch {
            }

            return false;
        }

        /// <summary>
        /// These two handlers pass the history's availability straight to the bar's back and
        /// forward buttons.
        /// </summary>
        private void history_BackStateChanged(bool enabled) {
            BrowserBar.SetBackEnabled(enabled);
        }

        private void history_ForwardStateChanged(bool enabled) {
            BrowserBar.SetForwardEnabled(enabled);
        }
        #endregion

        /// <summary>
        /// Does nothing when no client was created. Removing freshly built delegates works because
        /// delegate removal matches on target and method.
        /// </summary>
        public void ReleaseClient() {
            if (ExplorerClient == null) {
                return;
            }
            ExplorerClient.FolderRefreshed -= new FolderChangedHandler(ExplorerClient_FolderRefreshed);
            ExplorerClient.ItemCreated -= new ItemOperationHandler(ExplorerClient_ItemCreated);
            ExplorerClient.ItemDeleted -= new ItemOperationHandler(ExplorerClient_ItemDeleted);
            ExplorerClient.ItemMoved -= new ItemOperationHandler(ExplorerClient_ItemMoved);
            ExplorerClient.ItemsCopied -= new ItemOperationHandler(ExplorerClient_ItemsCopied);
            ExplorerClient.ItemRenamed -= new ItemOperationHandler(ExplorerClient_ItemRenamed);
        }

        /// <summary>
        /// Does nothing if the path is unchanged. From "" to "A", it only stores "A". From "A" to
        /// "A/B", it pushes "A" onto history unless NavigateLocked is set, then raises PathChanged
        /// with GetPathChange("A", "A/B", true).
        /// </summary>
        private void SetCurrentPath(string path) {
            if (LastPath != path) {
                string oldPath = LastPath;
                LastPath = path;
                if (oldPath.Length > 0) {
                    if (!NavigateLocked) {
                        history.Add(oldPath);
                    }
                    string change = UIHelpers.GetPathChange(oldPath, LastPath, true);
                    if (PathChanged != null) {
                        PathChanged(this, change);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the bar's loading indicator when the bar exists; ExplorerClient_FolderRefreshed
        /// stops it when the client reports back.
        /// </summary>
        public void RefreshFolder(ICloudFolder folder, object tag) {
            if (BrowserBar != null) {
                BrowserBar.StartLoading();
            }
            ExplorerClient.RefreshFolder(folder, null);
        }

        /// <summary>
        /// A rename of the folder currently listed makes the list update; a renamed folder also has
        /// its parent node rebuilt in the tree.
        /// </summary>
        private void ExplorerClient_ItemRenamed(ICloudItem item, bool success, object tag) {
            if (InvokeRequired) {
                Invoke(new MethodInvoker(() => ExplorerClient_ItemRenamed(item, success, tag)));
                return;
            }

            if (item == filesListView1.CurrentFolder) {
                filesListView1.UpdateFolderPosition();
            }

            if (item is ICloudFolder) {
                folderTree1.UpdateFolder(item.Parent, null);
            }
        }

        /// <summary>
        /// The list updates when the deleted item was inside the listed folder, and the tree
        /// rebuilds the parent of a deleted folder.
        /// </summary>
        private void ExplorerClient_ItemDeleted(ICloudItem item, bool success, object tag) {
            if (InvokeRequired) {
                Invoke(new MethodInvoker(() => ExplorerClient_ItemDeleted(item, success, tag)));
                return;
            }

            if (item.Parent == filesListView1.CurrentFolder) {
                filesListView1.UpdateFolderPosition();
            }

            if (item is ICloudFolder) {
                folderTree1.UpdateFolder(item.Parent, null);
            }
        }

        /// <summary>
        /// Unlike the delete and rename handlers, the tree updates the new folder itself and
        /// receives the tag.
        /// </summary>
        private void ExplorerClient_ItemCreated(ICloudItem item, bool success, object tag) {
            if (InvokeRequired) {
                Invoke(new MethodInvoker(() => ExplorerClient_ItemCreated(item, success, tag)));
                return;
            }

            if (item.Parent == filesListView1.CurrentFolder) {
                filesListView1.UpdateFolderPosition();
            }

            if (item is ICloudFolder) {
                folderTree1.UpdateFolder(item as ICloudFolder, tag);
            }
        }

        /// <summary>
        /// The tag must be an object[] whose first element is the destination folder; on failure,
        /// nothing is updated.
        /// </summary>
        private void ExplorerClient_ItemsCopied(ICloudItem item, bool success, object tag) {
            if (InvokeRequired) {
                Invoke(new MethodInvoker(() => ExplorerClient_ItemsCopied(item, success, tag)));
                return;
            }

            if (success) {
                object[] pars = (object[])tag;
                ICloudFolder folder = (ICloudFolder)pars[0];
                if (filesListView1.CurrentFolder == folder) {
                    filesListView1.UpdateFolderPosition();
                }
                folderTree1.UpdateFolder(folder, null);
            }
        }

        /// <summary>
        /// The tag must be an object[] of {folder, subfolder}. The list updates when it shows
        /// either folder or folder's parent. The tree is told about moved folders whether or not
        /// the move succeeded.
        /// </summary>
        private void ExplorerClient_ItemMoved(ICloudItem item, bool success, object tag) {
            if (InvokeRequired) {
                Invoke(new MethodInvoker(() => ExplorerClient_ItemMoved(item, success, tag)));
                return;
            }

            object[] pars = (object[])tag;
            ICloudFolder folder = (ICloudFolder)pars[0];
            ICloudFolder subfolder = (ICloudFolder)pars[1];
            if (filesListView1.CurrentFolder == folder || filesListView1.CurrentFolder == subfolder || (folder != null && filesListView1.CurrentFolder == folder.Parent)) {
                filesListView1.UpdateFolderPosition();
            }
            if (item is ICloudFolder) {
                folderTree1.UpdateMovedFolder(folder, success, subfolder);
            }
        }

        /// <summary>
        /// Uses BeginInvoke, so the raising thread is not blocked, unlike the other handlers'
        /// Invoke. StopLoading runs on failure too. On success, the bar is moved to the list's
        /// current folder if it differs.
        /// </summary>
        private void ExplorerClient_FolderRefreshed(ICloudFolder folder, object tag, bool success) {
            if (InvokeRequired) {
                BeginInvoke(new MethodInvoker(() => ExplorerClient_FolderRefreshed(folder, tag, success)));
                return;
            }

            BrowserBar.StopLoading();
            if (success) {
                folderTree1.UpdateFolder(folder, tag);
                filesListView1.UpdateFolder(folder, tag);
                if (BrowserBar.Path != filesListView1.CurrentFolder.FullPath) {
                    BrowserBar.Path = filesListView1.CurrentFolder.FullPath;
                }
            } else {
                MessageBox.Show(Translator.Instance.Translate("REFRESHERROR", folder.Name));
            }
        }

        /// <summary>
        /// Node tags hold the folder. The bar follows only when the folder's SubDirectories is
        /// non-null, while the list and the path always follow. Exceptions are swallowed.
        /// </summary>
        void folderTree1_AfterSelect(object sender, TreeViewEventArgs e) {
            try {
                if (e.Node == null) {
                    return;
                }
                ICloudFolder folder = (ICloudFolder)e.Node.Tag;
                if (folder == null) {
                    return;
                }
                if (folder.SubDirectories != null) {
                    BrowserBar.Path = folder.FullPath;
                }

                filesListView1.CurrentFolder = folder;
                SetCurrentPath(folder.FullPath);
            } catch { }
        }

        /// <summary>
        /// A double-click on a folder item takes the same route as the list's own FolderChanged
        /// event.
        /// </summary>
        private void filesListView1_MouseDoubleClick(object sender, MouseEventArgs e) {
            ListViewHitTestInfo hit = filesListView1.HitTest(e.Location);
            if (hit.Item != null && hit.Item.Tag is ICloudFolder) {
                filesListView1_changedFolder(hit.Item.Tag as ICloudFolder, null, true);
            }
        }

        /// <summary>
        /// Moves the list and the tree, and moves the bar only when SubDirectories is loaded.
        /// SetCurrentPath, and so history and LastPath, are updated only while PathChanged has a
        /// subscriber.
        /// </summary>
        void filesListView1_changedFolder(ICloudFolder folder, object tag, bool relevant) {
            filesListView1.CurrentFolder = folder;
            folderTree1.ChangeFolder(folder);
            if (folder.SubDirectories != null) {
                BrowserBar.Path = folder.FullPath;
            }
            if (PathChanged != null) {
                SetCurrentPath(folder.FullPath);
            }
        }

        /// <summary>
        /// An empty list is ignored. Otherwise the local paths are uploaded into the listed folder,
        /// with encryption taken from the toolbar button.
        /// </summary>
        public void UploadItems(List<LocalItem> localItems) {
            if (localItems.Count == 0) {
                return;
            }
            List<string> paths = new List<string>();
            foreach (LocalItem item in localItems) {
                paths.Add(item.FullPath);
            }
            ExplorerClient.Upload(paths.ToArray(), filesListView1.CurrentFolder, false, toolStripButtonEncrypt.Checked);
        }

        /// <summary>
        /// In virtual mode, Items[index] is produced on demand by the list's virtual item source,
        /// and its Tag carries the cloud item. The collected items are downloaded to the local
        /// target folder.
        /// </summary>
        internal void DownloadSelected(LocalFolder target) {
            List<ICloudItem> items = new List<ICloudItem>();
            for (int i = 0; i < filesListView1.SelectedIndices.Count; i++) {
                int index = filesListView1.SelectedIndices[i];
                ICloudItem item = (ICloudItem)filesListView1.Items[index].Tag;
                items.Add(item);
            }
            ExplorerClient.DownloadItems(items, target.FullPath, false);
        }

        /// <summary>
        /// Same collection as DownloadSelected; returns an empty list when nothing is selected.
        /// </summary>
        public List<ICloudItem> GetSelectedItems() {
            List<ICloudItem> items = new List<ICloudItem>();
            for (int i = 0; i < filesListView1.SelectedIndices.Count; i++) {
                int index = filesListView1.SelectedIndices[i];
                ICloudItem item = (ICloudItem)filesListView1.Items[index].Tag;
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Copies into the listed folder; an empty list makes no client call.
        /// </summary>
        internal void CopyItemsHere(List<ICloudItem> list) {
            if (list.Count > 0) {
                ExplorerClient.CopyItems(list, filesListView1.CurrentFolder, false);
            }
        }

        /// <summary>
        /// Acts only on items inside a split button's drop-down. It copies the item's text to the
        /// button and checks that item alone; the separator is skipped because it is not a
        /// ToolStripMenuItem.
        /// </summary>
        private void SetViewModeCheck(ToolStripMenuItem sender) {
            if (sender.OwnerItem is ToolStripSplitButton) {
                var owner = sender.OwnerItem as ToolStripSplitButton;
                owner.Text = sender.Text;

                foreach (var r in owner.DropDownItems) {
                    if (r is ToolStripMenuItem) {
                        if (r != sender) {
                            (r as ToolStripMenuItem).Checked = false;
                        } else {
                            (r as ToolStripMenuItem).Checked = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each view handler sets the list mode, shows its icon on the split button, moves the
        /// check mark and saves the string that UpdateViewModeCheck maps back.
        /// </summary>
        private void veryBigIconsToolStripMenuItem_Click(object sender, EventArgs e) {
            filesListView1.SetViewMode(ListViewMode.VeryLargeIcons);
            toolStripSplitButtonViewMode.Image = veryBigIconsToolStripMenuItem.Image;
            SetViewModeCheck(sender as ToolStripMenuItem);
            ExplorerClient.Account.SetProperty("listview", "veryLarge");
        }

        private void bigIconsToolStripMenuItem_Click(object sender, EventArgs e) {
            filesListView1.SetViewMode(ListViewMode.LargeIcons);
            toolStripSplitButtonViewMode.Image = bigIconsToolStripMenuItem.Image;
            SetViewModeCheck(sender as ToolStripMenuItem);
            ExplorerClient.Account.SetProperty("listview", "large");
        }

        private void mediumIconsToolStripMenuItem_Click(object sender, EventArgs e) {
            filesListView1.SetViewMode(ListViewMode.MediumIcons);
            toolStripSplitButtonViewMode.Image = mediumIconsToolStripMenuItem.Image;
            SetViewModeCheck(sender as ToolStripMenuItem);
            ExplorerClient.Account.SetProperty("listview", "medium");
        }

        private void listToolStripMenuItem_Click(object sender, EventArgs e) {
            filesListView1.SetViewMode(ListViewMode.List);
            toolStripSplitButtonViewMode.Image = listToolStripMenuItem.Image;
            SetViewModeCheck(sender as ToolStripMenuItem);
            ExplorerClient.Account.SetProperty("listview", "list");
        }

        private void detailsToolStripMenuItem_Click(object sender, EventArgs e) {
            filesListView1.SetViewMode(ListViewMode.Details);
            toolStripSplitButtonViewMode.Image = detailsToolStripMenuItem.Image;
            SetViewModeCheck(sender as ToolStripMenuItem);
            ExplorerClient.Account.SetProperty("listview", "details");
        }

        /// <summary>
        /// Cycles very large, details, list, medium, large, then very large again. If no item is
        /// checked, nothing happens.
        /// </summary>
        private void toolStripSplitButtonViewMode_ButtonClick(object sender, EventArgs e) {
            if (veryBigIconsToolStripMenuItem.Checked) {
                detailsToolStripMenuItem.PerformClick();
            } else if (detailsToolStripMenuItem.Checked) {
                listToolStripMenuItem.PerformClick();
            } else if (listToolStripMenuItem.Checked) {
                mediumIconsToolStripMenuItem.PerformClick();
            } else if (mediumIconsToolStripMenuItem.Checked) {
                bigIconsToolStripMenuItem.PerformClick();
            } else if (bigIconsToolStripMenuItem.Checked) {
                veryBigIconsToolStripMenuItem.PerformClick();
            }
        }

        /// <summary>
        /// The new state is saved only once a client exists, so toggles before login are not
        /// persisted.
        /// </summary>
        private void toolStripButtonShowHideTree_Click(object sender, EventArgs e) {
            splitContainer1.Panel1Collapsed = !splitContainer1.Panel1Collapsed;

            if (ExplorerClient != null) {
                ExplorerClient.Account.SetProperty("TreeVisible", !splitContainer1.Panel1Collapsed);
            }
        }

        private void toolStripButtonNewFolder_Click(object sender, EventArgs e) {
            filesListView1.NewFolder(sender, e);
        }

        /// <summary>
        /// With nothing selected, the label shows the total VirtualListSize. Otherwise it sums the
        /// sizes of selected items with a non-null Tag: two items of 1024 and 2048 give count 2 and
        /// size 3072.
        /// </summary>
        private void filesListView1_SelectedIndexChanged(object sender, EventArgs e) {
            int count = 0;
            if (filesListView1.SelectedIndices.Count == 0) {
                toolStripStatusLabelLeft.Text = Translator.Instance.Translate("ITEMS", filesListView1.VirtualListSize.ToString());
            } else {
                long size = 0L;
                for (int i = 0; i < filesListView1.SelectedIndices.Count; i++) {
                    ListViewItem listItem = filesListView1.Items[filesListView1.SelectedIndices[i]];
                    ICloudItem item = (ICloudItem)listItem.Tag;
                    if (item != null) {
                        size += item.Size;
                        count++;
                    }
                }
                toolStripStatusLabelLeft.Text = Translator.Instance.Translate("ITEMSSELECTED", count.ToString()) + ": " + UIHelpers.FormatBytes(size);
            }
            if (SelectionChanged != null) {
                SelectionChanged(count);
            }
        }

        /// <summary>
        /// Virtual lists report range selections through this event, so it reuses the same status
        /// update; the handler ignores the null EventArgs.
        /// </summary>
        private void filesListView1_VirtualItemsSelectionRangeChanged(object sender, ListViewVirtualItemsSelectionRangeChangedEventArgs e) {
            filesListView1_SelectedIndexChanged(sender, null);
        }

        public void RefreshQuota() {
            ExplorerClient.RefreshQuota();
        }

        /// <summary>
        /// The "..." placeholder stays until QuotaUpdated arrives and UpdateSpaceLabel rewrites the
        /// text.
        /// </summary>
        private void toolStripStatusLabelSize_Click(object sender, EventArgs e) {
            toolStripStatusLabelSize.Text = "...";
            RefreshQuota();
        }

        /// <summary>
        /// The button has no CheckOnClick, so its state changes only here. When
        /// Licensing.IsProVersion() is false, the ProGUI dialog is shown and the state is
        /// unchanged. Turning on requires OK in the settings form, which is prefilled with the
        /// account password and stores the new one. Turning off only unchecks and leaves the
        /// password on the account.
        /// </summary>
        private void toolStripButtonEncrypt_Click(object sender, EventArgs e) {
            if (!Licensing.IsProVersion()) {
                ProGUI p = new ProGUI();
                p.ShowDialog();
                p.Dispose();
                return;
            }

            if (!toolStripButtonEncrypt.Checked) {
                CryptSettingsForm addNew = new CryptSettingsForm();
                if (ExplorerClient.Account.Password != null) {
                    addNew.SetPassword(ExplorerClient.Account.Password);
                }

                if (addNew.ShowDialog() == DialogResult.OK) {
                    toolStripButtonEncrypt.Checked = true;
                    ExplorerClient.Account.Password = addNew.GetPassword();
                }

                addNew.Dispose();
                return;
            }

            toolStripButtonEncrypt.Checked = false;
        }

        /// <summary>
        /// Shows the list's new total item count.
        /// </summary>
        private void filesListView1_ItemCountChanged(int count) {
            toolStripStatusLabelLeft.Text = Translator.Instance.Translate("ITEMS", count.ToString());
        }

        /// <summary>
        /// Disposes the designer's component container along with the control.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Rows of tableLayoutPanel1 top to bottom: browser bar host, toolbar, the split tree and
        /// list taking the remaining height, and the status strip. panelConnecting is added before
        /// panel1, which puts it on top in z-order.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PanelExplorer));
            panel1 = new System.Windows.Forms.Panel();
            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            splitContainer1 = new System.Windows.Forms.SplitContainer();
            toolStrip1 = new System.Windows.Forms.ToolStrip();
            toolStripSplitButtonViewMode = new System.Windows.Forms.ToolStripSplitButton();
            veryBigIconsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            bigIconsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            mediumIconsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            listToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            detailsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripButtonTreeView = new System.Windows.Forms.ToolStripButton();
            toolStripButtonNewFolder = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            toolStripButtonEncrypt = new System.Windows.Forms.ToolStripButton();
            statusStrip1 = new System.Windows.Forms.StatusStrip();
            toolStripStatusLabelLeft = new System.Windows.Forms.ToolStripStatusLabel();
            toolStripStatusLabelSize = new System.Windows.Forms.ToolStripStatusLabel();
            panelConnecting = new System.Windows.Forms.Panel();
            progressBarConnecting = new System.Windows.Forms.ProgressBar();
            labelConnecting = new System.Windows.Forms.Label();
            folderTree1 = new FolderTree();
            filesListView1 = new FilesListView();
            panel1.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            toolStrip1.SuspendLayout();
            statusStrip1.SuspendLayout();
            panelConnecting.SuspendLayout();
            SuspendLayout();
            //
            // panel1
            //
            panel1.Controls.Add(tableLayoutPanel1);
            panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            panel1.Location = new System.Drawing.Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(505, 328);
            panel1.TabIndex = 0;
            //
            // tableLayoutPanel1
            //
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(elementHost1, 0, 0);
            tableLayoutPanel1.Controls.Add(splitContainer1, 0, 2);
            tableLayoutPanel1.Controls.Add(toolStrip1, 0, 1);
            tableLayoutPanel1.Controls.Add(statusStrip1, 0, 3);
            tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.Size = new System.Drawing.Size(505, 328);
            tableLayoutPanel1.TabIndex = 3;
            //
            // elementHost1
            //
            elementHost1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            elementHost1.AutoSize = true;
            elementHost1.Location = new System.Drawing.Point(3, 3);
            elementHost1.Name = "elementHost1";
            elementHost1.Size = new System.Drawing.Size(499, 1);
            elementHost1.TabIndex = 1;
            elementHost1.Text = "elementHost1";
            elementHost1.Child = null;
            //
            // splitContainer1
            //
            splitContainer1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            splitContainer1.Location = new System.Drawing.Point(3, 35);
            splitContainer1.Name = "splitContainer1";
            //
            // splitContainer1.Panel1
            //
            splitContainer1.Panel1.Controls.Add(folderTree1);
            //
            // splitContainer1.Panel2
            //
            splitContainer1.Panel2.Controls.Add(filesListView1);
            splitContainer1.Size = new System.Drawing.Size(499, 269);
            splitContainer1.SplitterDistance = 167;
            splitContainer1.TabIndex = 0;
            //
            // toolStrip1
            //
            toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                toolStripSplitButtonViewMode,
                toolStripButtonTreeView,
                toolStripButtonNewFolder,
                toolStripSeparator1,
                toolStripButtonEncrypt});
            toolStrip1.Location = new System.Drawing.Point(0, 7);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Padding = new System.Windows.Forms.Padding(3, 0, 1, 0);
            toolStrip1.Size = new System.Drawing.Size(505, 25);
            toolStrip1.TabIndex = 1;
            toolStrip1.Text = "toolStrip1";
            //
            // toolStripSplitButtonViewMode
            //
            toolStripSplitButtonViewMode.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            toolStripSplitButtonViewMode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            toolStripSplitButtonViewMode.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                veryBigIconsToolStripMenuItem,
                bigIconsToolStripMenuItem,
                mediumIconsToolStripMenuItem,
                toolStripMenuItem1,
                listToolStripMenuItem,
                detailsToolStripMenuItem});
            toolStripSplitButtonViewMode.Image = ((System.Drawing.Image)(resources.GetObject("toolStripSplitButtonSizes.Image")));
            toolStripSplitButtonViewMode.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripSplitButtonViewMode.Name = "toolStripSplitButtonSizes";
            toolStripSplitButtonViewMode.Size = new System.Drawing.Size(32, 22);
            toolStripSplitButtonViewMode.Text = "toolStripSplitButton1";
            toolStripSplitButtonViewMode.ButtonClick += new System.EventHandler(toolStripSplitButtonViewMode_ButtonClick);
            //
            // veryBigIconsToolStripMenuItem
            //
            veryBigIconsToolStripMenuItem.Image = global::CloudClient.Properties.Resources.view_icons_very_large;
            veryBigIconsToolStripMenuItem.Name = "veryBigIconsToolStripMenuItem";
            veryBigIconsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            veryBigIconsToolStripMenuItem.Text = "Very Large Icons";
            veryBigIconsToolStripMenuItem.Click += new System.EventHandler(veryBigIconsToolStripMenuItem_Click);
            //
            // bigIconsToolStripMenuItem
            //
            bigIconsToolStripMenuItem.Image = global::CloudClient.Properties.Resources.view_list;
            bigIconsToolStripMenuItem.Name = "bigIconsToolStripMenuItem";
            bigIconsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            bigIconsToolStripMenuItem.Text = "Large Icons";
            bigIconsToolStripMenuItem.Click += new System.EventHandler(bigIconsToolStripMenuItem_Click);
            //
            // mediumIconsToolStripMenuItem
            //
            mediumIconsToolStripMenuItem.Image = global::CloudClient.Properties.Resources.shell32_222;
            mediumIconsToolStripMenuItem.Name = "mediumIconsToolStripMenuItem";
            mediumIconsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            mediumIconsToolStripMenuItem.Text = "Medium Icons";
            mediumIconsToolStripMenuItem.Click += new System.EventHandler(mediumIconsToolStripMenuItem_Click);
            //
            // toolStripMenuItem1
            //
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new System.Drawing.Size(156, 6);
            //
            // listToolStripMenuItem
            //
            listToolStripMenuItem.Image = global::CloudClient.Properties.Resources.view_list_text;
            listToolStripMenuItem.Name = "listToolStripMenuItem";
            listToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            listToolStripMenuItem.Text = "List";
            listToolStripMenuItem.Click += new System.EventHandler(listToolStripMenuItem_Click);
            //
            // detailsToolStripMenuItem
            //
            detailsToolStripMenuItem.Image = global::CloudClient.Properties.Resources.application_view_detail;
            detailsToolStripMenuItem.Name = "detailsToolStripMenuItem";
            detailsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            detailsToolStripMenuItem.Text = "Details";
            detailsToolStripMenuItem.Click += new System.EventHandler(detailsToolStripMenuItem_Click);
            //
            // toolStripButtonTreeView
            //
            toolStripButtonTreeView.Checked = true;
            toolStripButtonTreeView.CheckOnClick = true;
            toolStripButtonTreeView.CheckState = System.Windows.Forms.CheckState.Checked;
            toolStripButtonTreeView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            toolStripButtonTreeView.Image = global::CloudClient.Properties.Resources.TreeView;
            toolStripButtonTreeView.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonTreeView.Name = "toolStripButtonTreeView";
            toolStripButtonTreeView.Size = new System.Drawing.Size(23, 22);
            toolStripButtonTreeView.Text = "toolStripButton1";
            toolStripButtonTreeView.Click += new System.EventHandler(toolStripButtonShowHideTree_Click);
            //
            // toolStripButtonNewFolder
            //
            toolStripButtonNewFolder.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            toolStripButtonNewFolder.Image = global::CloudClient.Properties.Resources.FOLDER_1_16;
            toolStripButtonNewFolder.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonNewFolder.Name = "toolStripButtonNewFolder";
            toolStripButtonNewFolder.Size = new System.Drawing.Size(23, 22);
            toolStripButtonNewFolder.Text = "toolStripButton1";
            toolStripButtonNewFolder.Click += new System.EventHandler(toolStripButtonNewFolder_Click);
            //
            // toolStripSeparator1
            //
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            //
            // toolStripButtonEncrypt
            //
            toolStripButtonEncrypt.Image = global::CloudClient.Properties.Resources.LockTile;
            toolStripButtonEncrypt.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonEncrypt.Name = "toolStripButtonEncrypt";
            toolStripButtonEncrypt.Size = new System.Drawing.Size(115, 22);
            toolStripButtonEncrypt.Text = "Encrypt  uploads";
            toolStripButtonEncrypt.Click += new System.EventHandler(toolStripButtonEncrypt_Click);
            //
            // statusStrip1
            //
            statusStrip1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            statusStrip1.AutoSize = false;
            statusStrip1.Dock = System.Windows.Forms.DockStyle.None;
            statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                toolStripStatusLabelLeft,
                toolStripStatusLabelSize});
            statusStrip1.Location = new System.Drawing.Point(0, 307);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            statusStrip1.ShowItemToolTips = true;
            statusStrip1.Size = new System.Drawing.Size(505, 21);
            statusStrip1.SizingGrip = false;
            statusStrip1.TabIndex = 2;
            statusStrip1.Text = "statusStrip1";
            //
            // toolStripStatusLabelLeft
            //
            toolStripStatusLabelLeft.Name = "toolStripStatusLabelLeft";
            toolStripStatusLabelLeft.Size = new System.Drawing.Size(490, 16);
            toolStripStatusLabelLeft.Spring = true;
            toolStripStatusLabelLeft.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // toolStripStatusLabelSize
            //
            toolStripStatusLabelSize.IsLink = true;
            toolStripStatusLabelSize.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            toolStripStatusLabelSize.Name = "toolStripStatusLabelSize";
            toolStripStatusLabelSize.Size = new System.Drawing.Size(0, 16);
            toolStripStatusLabelSize.ToolTipText = "Click to refresh";
            toolStripStatusLabelSize.VisitedLinkColor = System.Drawing.Color.Blue;
            toolStripStatusLabelSize.Click += new System.EventHandler(toolStripStatusLabelSize_Click);
            //
            // panelConnecting
            //
            panelConnecting.Controls.Add(progressBarConnecting);
            panelConnecting.Controls.Add(labelConnecting);
            panelConnecting.Dock = System.Windows.Forms.DockStyle.Fill;
            panelConnecting.Location = new System.Drawing.Point(0, 0);
            panelConnecting.Name = "panelConnecting";
            panelConnecting.Size = new System.Drawing.Size(505, 328);
            panelConnecting.TabIndex = 2;
            //
            // progressBarConnecting
            //
            progressBarConnecting.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            progressBarConnecting.Location = new System.Drawing.Point(27, 145);
            progressBarConnecting.Name = "progressBarConnecting";
            progressBarConnecting.Size = new System.Drawing.Size(441, 17);
            progressBarConnecting.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            progressBarConnecting.TabIndex = 1;
            //
            // labelConnecting
            //
            labelConnecting.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            labelConnecting.Location = new System.Drawing.Point(3, 73);
            labelConnecting.Name = "labelConnecting";
            labelConnecting.Size = new System.Drawing.Size(496, 23);
            labelConnecting.TabIndex = 0;
            labelConnecting.Text = "Connecting to ...";
            labelConnecting.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            //
            // folderTree1
            //
            folderTree1.AllowDrop = true;
            folderTree1.Dock = System.Windows.Forms.DockStyle.Fill;
            folderTree1.Font = new System.Drawing.Font("Segoe UI", 9F);
            folderTree1.FullRowSelect = true;
            folderTree1.HideSelection = false;
            folderTree1.ImageIndex = 0;
            folderTree1.ItemHeight = 20;
            folderTree1.LabelEdit = true;
            folderTree1.Location = new System.Drawing.Point(0, 0);
            folderTree1.Name = "folderTree1";
            folderTree1.SelectedImageIndex = 0;
            folderTree1.ShowLines = false;
            folderTree1.Size = new System.Drawing.Size(167, 269);
            folderTree1.Sorted = true;
            folderTree1.TabIndex = 4;
            folderTree1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(folderTree1_AfterSelect);
            //
            // filesListView1
            //
            filesListView1.AllowDrop = true;
            filesListView1.CurrentFolder = null;
            filesListView1.Dock = System.Windows.Forms.DockStyle.Fill;
            filesListView1.Font = new System.Drawing.Font("Segoe UI", 9F);
            filesListView1.FullRowSelect = true;
            filesListView1.HideSelection = false;
            filesListView1.LabelEdit = true;
            filesListView1.Location = new System.Drawing.Point(0, 0);
            filesListView1.Name = "filesListView1";
            filesListView1.ShowItemToolTips = true;
            filesListView1.Size = new System.Drawing.Size(328, 269);
            filesListView1.TabIndex = 4;
            filesListView1.UseCompatibleStateImageBehavior = false;
            filesListView1.VirtualMode = true;
            filesListView1.SelectedIndexChanged += new System.EventHandler(filesListView1_SelectedIndexChanged);
            filesListView1.VirtualItemsSelectionRangeChanged += new System.Windows.Forms.ListViewVirtualItemsSelectionRangeChangedEventHandler(filesListView1_VirtualItemsSelectionRangeChanged);
            filesListView1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(filesListView1_MouseDoubleClick);
            //
            // PanelExplorer
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(panelConnecting);
            Controls.Add(panel1);
            Name = "PanelExplorer";
            Size = new System.Drawing.Size(505, 328);
            panel1.ResumeLayout(false);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            splitContainer1.ResumeLayout(false);
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            panelConnecting.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion
    }
}
