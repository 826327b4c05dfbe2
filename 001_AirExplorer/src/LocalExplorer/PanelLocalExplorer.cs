/*
 * Hosts a local disk browser made of a folder tree, a virtual-mode file list, a WPF navigation bar
 * above them, a toolbar and a status bar. Every way of opening a folder (tree selection, Enter or
 * double-click in the list, the navigation bar, Alt+Up) ends by pointing the list and tree at the
 * folder and then calling _localFolderTreeManager_onPathSelect. That method updates _currentPath,
 * records back history, raises PathChanged and moves the FileSystemWatcher. Back and forward go
 * through NavigationHistory with _syncLocalExplorerLocationFlag set, so those moves are not pushed
 * onto the history again. View mode and tree visibility are saved in the app config store and
 * restored in the constructor by simulated clicks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;
using CloudClient.Forms;

namespace LocalExplorer
{
    internal class PanelLocalExplorer : UserControl
    {
        /// <summary>
        /// Supplies the roots: the first root seeds both the tree and the list. SelectPath also
        /// uses it to turn a full path into a node.
        /// </summary>
        LocalRootSource _localDiskTreeAdapter;
        /// <summary>
        /// WPF navigation bar hosted in elementHost1. Its Path is compared before each LoadPath so
        /// that an unchanged path is not reloaded.
        /// </summary>
        WpfFileBrowser _localExplorerPresenter;
        /// <summary>
        /// Empty until the first navigation. An empty previous path means that first move is
        /// neither added to history nor reported through PathChanged.
        /// </summary>
        string _currentPath;
        NavigationHistory _localFolderTreeManager;
        /// <summary>
        /// True only while a back or forward move is loading. It stops
        /// _localFolderTreeManager_onPathSelect from pushing the previous path onto the history.
        /// </summary>
        bool _syncLocalExplorerLocationFlag;

        /// <summary>
        /// Raised only when the path changes from a non-empty one. It carries the result of
        /// ComboItemConverter.CompareStrings on the old and new paths.
        /// </summary>
        internal event PathChangedHandler PathChanged;
        public event SelectionCountHandler SelectionCountChanged;
        /// <summary>
        /// Raised only for bookmarks whose provider is not "Local". Local bookmarks are opened
        /// inside this panel.
        /// </summary>
        public event BookmarkHandler BookmarkSelected;
        /// <summary>
        /// Raised on Ctrl+W or Ctrl+F4 with this panel as the argument.
        /// </summary>
        public event Action<object> CloseTabRequested;

        /// <summary>
        /// Created in the constructor and not added to components, so Dispose does not release it;
        /// StopWatching is what disposes it.
        /// </summary>
        private FileSystemWatcher fileSystemWatcher1;
        private IContainer components;
        private SplitContainer splitContainer1;
        private FolderTreeView localFolderTreeView;
        private FileListView fileListView;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private ToolStrip toolStrip;
        private ToolStripButton toolStripButtonShowTree;
        private ToolStripButton toolStripButtonNewFolder;
        private ToolStripSplitButton toolStripSplitButtonSizes;
        private ToolStripMenuItem veryBigIconsToolStripMenuItem;
        private ToolStripMenuItem bigIconsToolStripMenuItem;
        private ToolStripMenuItem mediumIconsToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem listToolStripMenuItem;
        private ToolStripMenuItem detailsToolStripMenuItem;
        private TableLayoutPanel tableLayoutPanel1;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel toolStripStatusLabelLeft;
        private ToolStripStatusLabel toolStripStatusLabelSize;
        private ToolStripDropDownButton toolStripDropDownButtonBookmarks;

        /// <summary>
        /// Returns the GetPath() value recorded by the last path change, or an empty string before
        /// any navigation. It is not read from the list, unlike GetCurrentFullPath.
        /// </summary>
        public string GetCurrentPath()
        {
            return _currentPath;
        }

        /// <summary>
        /// Returns null when the list has no folder, otherwise that folder's FullPath.
        /// </summary>
        public string GetCurrentFullPath()
        {
            if (fileListView.FolderBeingDisplayed() == null)
            {
                return null;
            }
            return fileListView.FolderBeingDisplayed().FullPath;
        }

        public FileItem GetCurrentItem()
        {
            return fileListView.FolderBeingDisplayed();
        }

        /// <summary>
        /// The order matters. The root must be set on the list before the watcher reads its folder.
        /// Texts are localized before LoadCommandState, because ChangeViewChecked copies the
        /// checked menu item's text onto the split button.
        /// </summary>
        public PanelLocalExplorer()
        {
            InitializeComponent();

            fileListView.BorderStyle = BorderStyle.None;
            fileListView.Margin = new Padding(0);
            
            localFolderTreeView.BorderStyle = BorderStyle.None;
            toolStrip.BackColor = Color.Transparent;
            statusStrip.BackColor = Color.Transparent;

            IconHelper.SetIcons(toolStrip);
            toolStripButtonShowTree.Image = IconHelper.GetImage("arbol16x16.png", 16, this, null);
            toolStripButtonNewFolder.Image = IconHelper.GetImage("crearcarpeta16x16.png", 16, this, null);
            toolStripDropDownButtonBookmarks.Image = IconHelper.GetImage("favoritos16x16.png", 16, this, null);
            veryBigIconsToolStripMenuItem.Image = IconHelper.GetImage("iconos_muygrandes16x16.png", 16, this, null);
            bigIconsToolStripMenuItem.Image = IconHelper.GetImage("iconos_grande16x16s.png", 16, this, null);
            mediumIconsToolStripMenuItem.Image = IconHelper.GetImage("iconos_medianos16x16.png", 16, this, null);
            listToolStripMenuItem.Image = IconHelper.GetImage("lista16x16.png", 16, this, null);
            detailsToolStripMenuItem.Image = IconHelper.GetImage("detalles16x16.png", 16, this, null);
            toolStripSplitButtonSizes.Image = IconHelper.GetImage("lista16x16.png", 16, this, null);

            fileListView.SetParent(null);
            _currentPath = "";
            _syncLocalExplorerLocationFlag = false;

            _localDiskTreeAdapter = new LocalRootSource();
            // Indexes the first root, so at least one root is expected; the tree and the list
            // start on the same node.
            localFolderTreeView.SetRoot(_localDiskTreeAdapter.GetRoots()[0]);
            fileListView.SetParent(_localDiskTreeAdapter.GetRoots()[0]);

            localFolderTreeView.FolderContentChanged += new FileItemHandler(localFolderTreeView_FolderContentChanged);
            fileListView.MouseWheel += new MouseEventHandler(fileListView_MouseWheel);

            // The presenter takes the same root source, so its paths resolve against the same
            // nodes as the tree.
            _localExplorerPresenter = new WpfFileBrowser(_localDiskTreeAdapter);
            elementHost1.Child = (System.Windows.UIElement)_localExplorerPresenter.GetControl();
            _localExplorerPresenter.FolderOpenRequested += new FileItemHandler(_localExplorerPresenter_onFolderOpen);
            _localExplorerPresenter.RefreshRequested += new NotifyHandler(_localExplorerPresenter_onRefresh);
            _localExplorerPresenter.ForwardRequested += new NotifyHandler(_localExplorerPresenter_onGoForward);
            _localExplorerPresenter.BackRequested += new NotifyHandler(_localExplorerPresenter_onGoBack);

            // The history only reports whether back and forward are possible; the two handlers
            // pass that on to the presenter's buttons.
            _localFolderTreeManager = new NavigationHistory();
            _localFolderTreeManager.CanGoBackChanged += new FlagChangedHandler(_localFolderTreeManager_onCanGoBackChanged);
            _localFolderTreeManager.CanGoForwardChanged += new FlagChangedHandler(_localFolderTreeManager_onCanGoForwardChanged);

            // The show-tree button starts checked with the tree visible. One simulated click
            // collapses the tree, and its handler writes false back to the setting, which leaves
            // the stored value unchanged.
            if (!AppConfiguration.AppSettings.GetInstance().configStore.GetBool("LocalTreeVisible"))
            {
                toolStripButtonShowTree.PerformClick();
            }

            ApplyLocalizedTexts();

            // Replays the saved view mode as a menu click. This sets the list mode, the split
            // button image and text, and the check marks in one path.
            LoadCommandState();

            fileSystemWatcher1 = new FileSystemWatcher();
            // Only the displayed folder is watched, not its subfolders.
            // _localFolderTreeManager_onPathSelect re-targets it on each folder change.
            fileSystemWatcher1.IncludeSubdirectories = false;
            // Events are raised on the thread that owns this control.
            fileSystemWatcher1.SynchronizingObject = this;
            fileSystemWatcher1.Created += new FileSystemEventHandler(fileSystemWatcher1_Created);
            fileSystemWatcher1.Deleted += new FileSystemEventHandler(fileSystemWatcher1_Deleted);
            fileSystemWatcher1.Changed += new FileSystemEventHandler(fileSystemWatcher1_Changed);
            fileSystemWatcher1.Renamed += new RenamedEventHandler(fileSystemWatcher1_Renamed);
            fileSystemWatcher1.Path = fileListView.FolderBeingDisplayed().FullPath;
            fileSystemWatcher1.EnableRaisingEvents = true;

            fileListView.ItemCountChanged += new SelectionCountHandler(fileListView_ItemCountChanged);
        }

        /// <summary>
        /// Ctrl+wheel steps through the view modes. Wheel down goes very large, large, medium,
        /// list, details; wheel up goes the reverse way. Each end stays put, so wheeling down in
        /// Details does nothing. For example, in Medium a wheel-down clicks List, which also saves
        /// "list" to the config store.
        /// </summary>
        void fileListView_MouseWheel(object sender, MouseEventArgs e)
        {
            if (Control.ModifierKeys == Keys.Control)
            {
                if (e.Delta < 0)
                {
                    if (veryBigIconsToolStripMenuItem.Checked)
                    {
                        bigIconsToolStripMenuItem.PerformClick();
                    }
                    else if (bigIconsToolStripMenuItem.Checked)
                    {
                        mediumIconsToolStripMenuItem.PerformClick();
                    }
                    else if (mediumIconsToolStripMenuItem.Checked)
                    {
                        listToolStripMenuItem.PerformClick();
                    }
                    else if (listToolStripMenuItem.Checked)
                    {
                        detailsToolStripMenuItem.PerformClick();
                    }
                }
                else
                {
                    if (detailsToolStripMenuItem.Checked)
                    {
                        listToolStripMenuItem.PerformClick();
                    }
                    else if (listToolStripMenuItem.Checked)
                    {
                        mediumIconsToolStripMenuItem.PerformClick();
                    }
                    else if (mediumIconsToolStripMenuItem.Checked)
                    {
                        bigIconsToolStripMenuItem.PerformClick();
                    }
                    else if (bigIconsToolStripMenuItem.Checked)
                    {
                        veryBigIconsToolStripMenuItem.PerformClick();
                    }

                }
            }
        }

        /// <summary>
        /// Disposes the watcher for good. Nothing in this class creates a new one, so file changes
        /// no longer refresh the view after this call.
        /// </summary>
        public void StopWatching()
        {
            fileSystemWatcher1.Dispose();
        }

        /// <summary>
        /// Public so it can be re-run when the language changes. The split button's text is set
        /// only by ChangeViewChecked, so it picks up the new language on the next view change.
        /// </summary>
        public void ApplyLocalizedTexts()
        {
            veryBigIconsToolStripMenuItem.Text = Localizer.GetInstance().GetString("VERYLARGEICONS");
            bigIconsToolStripMenuItem.Text = Localizer.GetInstance().GetString("LARGEICONS");
            mediumIconsToolStripMenuItem.Text = Localizer.GetInstance().GetString("MEDIUMICONS");
            listToolStripMenuItem.Text = Localizer.GetInstance().GetString("LIST");
            detailsToolStripMenuItem.Text = Localizer.GetInstance().GetString("DETAILS");
            toolStripButtonShowTree.Text = Localizer.GetInstance().GetString("SHOWHIDETREE");
            toolStripButtonNewFolder.Text = Localizer.GetInstance().GetString("NEWFOLDER");
            toolStripDropDownButtonBookmarks.Text = Localizer.GetInstance().GetString("BOOKMARKS");
        }

        /// <summary>
        /// Asks the history for the previous path relative to the presenter's current path; an
        /// empty result means there is nowhere to go. The flag is raised around LoadPath so that
        /// any path change it causes is not pushed back onto the history. It is then cleared so
        /// normal navigation records history again.
        /// </summary>
        void _localExplorerPresenter_onGoBack()
        {
            _syncLocalExplorerLocationFlag = true;

            string path = _localFolderTreeManager.GoBack(_localExplorerPresenter.Path);
            if (path.Length > 0)
            {
                _localExplorerPresenter.LoadPath(path);
            }

            _syncLocalExplorerLocationFlag = false;
        }

        /// <summary>
        /// Mirror of the back handler, using GoForward, with the same flag bracketing.
        /// </summary>
        void _localExplorerPresenter_onGoForward()
        {
            _syncLocalExplorerLocationFlag = true;

            string path = _localFolderTreeManager.GoForward(_localExplorerPresenter.Path);
            if (path.Length > 0)
            {
                _localExplorerPresenter.LoadPath(path);
            }

            _syncLocalExplorerLocationFlag = false;
        }

        /// <summary>
        /// Re-reads the displayed folder first. If both its folder and file lists come back null,
        /// the folder is treated as gone: the view moves to its parent, or stays as it is when
        /// there is no parent. Otherwise the list, the tree node and the presenter are refreshed in
        /// that order. F5 also routes here.
        /// </summary>
        void _localExplorerPresenter_onRefresh()
        {
            FileItem folder = fileListView.FolderBeingDisplayed();
            folder.Refresh();
            if (folder.GetFolders() == null && folder.GetFiles() == null)
            {
                if (folder.GetParent() != null)
                {
                    _localExplorerPresenter.RefreshView();
                    NavigateTo(folder.GetParent().GetPath());
                }
                return;
            }

            fileListView.RefreshItems();
            localFolderTreeView.RefreshFolder(fileListView.FolderBeingDisplayed());
            _localExplorerPresenter.RefreshView();
        }

        /// <summary>
        /// Only the first entry of SelectedIndices is opened, so with several items selected, Enter
        /// acts on one of them.
        /// </summary>
        private void fileListView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Return)//Open element with Enter
            {
                if (fileListView.SelectedIndices.Count > 0)
                {
                    LocalFileList_OpenFolder(fileListView.Items[fileListView.SelectedIndices[0]].Tag as ExplorerItem);
                }
            }
        }

        /// <summary>
        /// Central bookkeeping after every folder change; calling it again with the same path does
        /// nothing at all, the watcher included. Example: going from "X\A" to "X\A\B" sets
        /// _currentPath to "X\A\B", pushes "X\A" unless a back or forward move is running, and
        /// raises PathChanged. Callers must point fileListView at the new folder first, because the
        /// watcher follows the list's folder, not the path argument.
        /// </summary>
        void _localFolderTreeManager_onPathSelect(string path)
        {
            if (_currentPath != path)
            {
                string oldPath = _currentPath;
                
                _currentPath = path;
                if (oldPath.Length > 0)
                {
                    if (!_syncLocalExplorerLocationFlag)
                    {
                        _localFolderTreeManager.AddPath(oldPath);
                    }

                    string shortest = ComboItemConverter.CompareStrings(oldPath, _currentPath, true);
                    if (PathChanged != null)
                    {
                        PathChanged(this, shortest);
                    }
                }

                try
                {
                    // A folder with an empty FullPath has nothing on disk to watch, so events are
                    // switched off. Any exception while re-targeting is swallowed, which leaves
                    // the watcher in whatever state it reached.
                    if (fileListView.FolderBeingDisplayed().FullPath.Length > 0)
                    {
                        fileSystemWatcher1.Path = fileListView.FolderBeingDisplayed().FullPath;
                        fileSystemWatcher1.EnableRaisingEvents = true;
                    }
                    else
                    {
                        fileSystemWatcher1.EnableRaisingEvents = false;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Accepts only existing directories or virtual folders. The list is set before
        /// _localFolderTreeManager_onPathSelect runs, because that method reads the list's folder
        /// to re-target the watcher.
        /// </summary>
        void _localExplorerPresenter_onFolderOpen(FileItem fileNodeDirectory)
        {
            if (Directory.Exists(fileNodeDirectory.FullPath) || fileNodeDirectory.IsVirtualFolder())
            {
                fileListView.SetParent(fileNodeDirectory);
                localFolderTreeView.SelectFolder(fileNodeDirectory);
                _localFolderTreeManager_onPathSelect(fileNodeDirectory.GetPath());
            }
        }

        /// <summary>
        /// Compares by reference, so the list refreshes only when the tree reports a change to the
        /// exact node on display.
        /// </summary>
        void localFolderTreeView_FolderContentChanged(FileItem folder)
        {
            if (fileListView.FolderBeingDisplayed() == folder)
            {
                fileListView.RefreshItems();
            }
        }

        /// <summary>
        /// Sets the presenter's Path property directly instead of calling LoadPath. Then it does
        /// the same list and path bookkeeping as opening a folder.
        /// </summary>
        private void LocalFolderTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            FileItem node = (FileItem)e.Node.Tag;
            _localExplorerPresenter.Path = node.GetPath();
            
            fileListView.SetParent(node);
            _localFolderTreeManager_onPathSelect(node.GetPath());
        }

        public bool NavigateToRelativePath(string v)
        {
            Uri oldUri = new Uri("local://" + (_currentPath + @"\").Replace("\\", "/"));
            String rootOld = oldUri.OriginalString.Substring(8, oldUri.Host.Length);

            Uri uri = new Uri(new Uri("local://" + (_currentPath + @"\").Replace("\\", "/")), v);

            string local = rootOld + uri.LocalPath.Replace("/", @"\");

            if (_localExplorerPresenter.Path != local) // if it's the same path, DO NOT RELOAD. It will impact on performance
            {
                _localExplorerPresenter.LoadPath(local);
            }

            return false;
        }

        /// <summary>
        /// Loads through the presenter only when the path differs from the one it already shows.
        /// </summary>
        public void NavigateTo(string path)
        {
            if (_localExplorerPresenter.Path != path) // if it's the same path, DO NOT RELOAD. It will impact on performance
            {
                _localExplorerPresenter.LoadPath(path);
            }
        }

        /// <summary>
        /// Paths with no matching node are ignored. Unlike NavigateTo, it also points the list and
        /// tree at the node itself. It does not call _localFolderTreeManager_onPathSelect.
        /// </summary>
        public void SelectPath(string path)
        {
            var selectedNode = _localDiskTreeAdapter.FindFileNodeFromFullPath(path);

            if (selectedNode != null)
            {
                if (_localExplorerPresenter.Path != path) // if it's the same path, DO NOT RELOAD. It will impact on performance
                {
                    _localExplorerPresenter.LoadPath(path);
                    fileListView.SetParent(selectedNode);
                    localFolderTreeView.SelectFolder(selectedNode);
                }
            }
        }

        /// <summary>
        /// Folders open inside the panel; any other item is handed to the shell with Process.Start,
        /// and launch failures are swallowed. A FileItem that is neither an existing directory nor
        /// a virtual folder does nothing.
        /// </summary>
        private void LocalFileList_OpenFolder(ExplorerItem file)
        {
            if (file is FileItem)
            {
                if (Directory.Exists((file as FileItem).FullPath) || (file as FileItem).IsVirtualFolder())
                {
                    fileListView.SetParent((file as FileItem));
                    localFolderTreeView.SelectFolder((file as FileItem));
                    _localFolderTreeManager_onPathSelect((file as FileItem).GetPath());
                }
            }
            else
            {
                try
                {
                    System.Diagnostics.Process.Start(file.FullPath);
                }
                catch { }
            }
        }

        /// <summary>
        /// The hit test means a double-click on empty space, with no item under the pointer, does
        /// nothing.
        /// </summary>
        private void fileListView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ExplorerItem file;
            ListViewHitTestInfo hit = fileListView.HitTest(e.Location);
            if (hit.Item != null)
            {
                file = hit.Item.Tag as ExplorerItem;
                LocalFileList_OpenFolder(file);
            }
        }

        public bool HasSelection()
        {
            return fileListView.SelectedIndices.Count > 0;
        }

        /// <summary>
        /// In virtual mode, each Items[index] is fetched from the list on demand. The result
        /// follows the order of SelectedIndices.
        /// </summary>
        public List<ExplorerItem> GetSelectedItems()
        {
            List<ExplorerItem> selectedFiles = new List<ExplorerItem>();
            foreach (var index in fileListView.SelectedIndices)
            {
                ExplorerItem item = (ExplorerItem)(fileListView.Items[(int)index] as ListViewItem).Tag;
                selectedFiles.Add(item);
            }

            return selectedFiles;
        }

        public FileItem GetCurrentFolder()
        {
            return fileListView.FolderBeingDisplayed();
        }

        /// <summary>
        /// Flips the tree pane and saves whether it is now visible, which the constructor reads on
        /// the next start.
        /// </summary>
        void toolStripButtonShowTree_Click(object sender, EventArgs e)
        {
            splitContainer1.Panel1Collapsed = !splitContainer1.Panel1Collapsed;
            AppConfiguration.AppSettings.GetInstance().configStore.SetValue("LocalTreeVisible", !splitContainer1.Panel1Collapsed);
        }

        void toolStripButtonNewFolder_Click(object sender, EventArgs e)
        {
            fileListView.CreateNewFolder();
        }

        /// <summary>
        /// Each view handler sets the list mode, copies its icon to the split button, checks itself
        /// and saves a key. The keys are "verylarge", "large", "medium", "list" and "details", and
        /// they must match the cases in LoadCommandState.
        /// </summary>
        private void veryBigIconsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            fileListView.SetViewMode(ViewMode.VeryLarge);
            toolStripSplitButtonSizes.Image = veryBigIconsToolStripMenuItem.Image;
            AppConfiguration.AppSettings.GetInstance().configStore.SetValue("localListViewMode", "verylarge");
            ChangeViewChecked(sender as ToolStripMenuItem);
        }

        private void bigIconsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            fileListView.SetViewMode(ViewMode.Large);
            toolStripSplitButtonSizes.Image = bigIconsToolStripMenuItem.Image;
            ChangeViewChecked(sender as ToolStripMenuItem);
            AppConfiguration.AppSettings.GetInstance().configStore.SetValue("localListViewMode", "large");
        }

        private void mediumIconsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            fileListView.SetViewMode(ViewMode.Medium);
            toolStripSplitButtonSizes.Image = mediumIconsToolStripMenuItem.Image;

            ChangeViewChecked(sender as ToolStripMenuItem);
            AppConfiguration.AppSettings.GetInstance().configStore.SetValue("localListViewMode", "medium");
        }

        private void listToolStripMenuItem_Click(object sender, EventArgs e)
        {
            fileListView.SetViewMode(ViewMode.List);
            toolStripSplitButtonSizes.Image = listToolStripMenuItem.Image;
            ChangeViewChecked(sender as ToolStripMenuItem);
            AppConfiguration.AppSettings.GetInstance().configStore.SetValue("localListViewMode", "list");
        }

        private void detailsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            fileListView.SetViewMode(ViewMode.Details);
            toolStripSplitButtonSizes.Image = detailsToolStripMenuItem.Image;
            ChangeViewChecked(sender as ToolStripMenuItem);
            AppConfiguration.AppSettings.GetInstance().configStore.SetValue("localListViewMode", "details");
        }

        /// <summary>
        /// Works like a radio group: the clicked item is checked and every other menu item under
        /// the same split button is unchecked. Separators are skipped by the type check. Nothing
        /// happens if the item is not owned by a ToolStripSplitButton.
        /// </summary>
        private void ChangeViewChecked(ToolStripMenuItem mnuitem)
        {
            ToolStripSplitButton parent = mnuitem.OwnerItem as ToolStripSplitButton;
            if (parent != null)
            {
                parent.Text = mnuitem.Text;
                foreach (System.Windows.Forms.ToolStripItem item in parent.DropDownItems)
                {
                    if (item is ToolStripMenuItem)
                    {
                        if (item != mnuitem)
                        {
                            (item as ToolStripMenuItem).Checked = false;
                        }
                        else
                        {
                            (item as ToolStripMenuItem).Checked = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to "details" when nothing is stored. A stored value that matches no case clicks
        /// nothing, so no menu item is checked and the list keeps its current View.
        /// </summary>
        private void LoadCommandState()
        {
            string mode = AppConfiguration.AppSettings.GetInstance().configStore.GetString("localListViewMode", "details");
            switch (mode)
            {
                case "details":
                    detailsToolStripMenuItem.PerformClick();
                    break;
                case "large":
                    bigIconsToolStripMenuItem.PerformClick();
                    break;
                case "verylarge":
                    veryBigIconsToolStripMenuItem.PerformClick();
                    break;
                case "medium":
                    mediumIconsToolStripMenuItem.PerformClick();
                    break;
                case "list":
                    listToolStripMenuItem.PerformClick();
                    break;
            }
        }

        /// <summary>
        /// Clicking the main part of the split button cycles very large, details, list, medium,
        /// large, then back to very large. If no item is checked, nothing happens.
        /// </summary>
        void toolStripSplitButtonSizes_ButtonClick(object sender, EventArgs e)
        {
            if (veryBigIconsToolStripMenuItem.Checked)
            {
                detailsToolStripMenuItem.PerformClick();
            }
            else
            if (detailsToolStripMenuItem.Checked)
            {
                listToolStripMenuItem.PerformClick();
            }
            else
            if (listToolStripMenuItem.Checked)
            {
                mediumIconsToolStripMenuItem.PerformClick();
            }
            else
            if (mediumIconsToolStripMenuItem.Checked)
            {
                bigIconsToolStripMenuItem.PerformClick();
            }
            else
            if (bigIconsToolStripMenuItem.Checked)
            {
                veryBigIconsToolStripMenuItem.PerformClick();
            }
        }

        /// <summary>
        /// With nothing selected, the status shows the total item count. Otherwise it sums the size
        /// of selected items that have a non-null Tag. Example: two selected files of 1024 and 2048
        /// bytes give count 2 and size 3072 for FormatSize. An exception stops the summing early,
        /// but the partial totals are still shown. SelectionCountChanged receives 0 when nothing is
        /// selected.
        /// </summary>
        void fileListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            int count = 0;
            if (fileListView.SelectedIndices.Count == 0)
            {
                toolStripStatusLabelLeft.Text = Localizer.GetInstance().FormatString("ITEMS", new object[] { fileListView.VirtualListSize.ToString() });
            }
            else
            {
                long size = 0;
                try
                {
                    foreach (int index in fileListView.SelectedIndices)
                    {
                        ListViewItem item = fileListView.Items[index] as ListViewItem;
                        ExplorerItem file = (ExplorerItem)item.Tag;
                        if (file != null)
                        {
                            size += file.Size;
                            ++count;
                        }
                    }
                }
                catch { }
                toolStripStatusLabelLeft.Text = Localizer.GetInstance().FormatString("ITEMSSELECTED", new object[] { count.ToString() }) + ": " + ComboItemConverter.FormatSize(size);
            }
            if (SelectionCountChanged != null)
                SelectionCountChanged(count);
        }

        /// <summary>
        /// In virtual mode, range selections such as Shift+click raise this event instead of one
        /// SelectedIndexChanged per item. So it reuses the same handler; the handler ignores its
        /// arguments, so passing null is harmless.
        /// </summary>
        void fileListView_VirtualItemsSelectionRangeChanged(object sender, ListViewVirtualItemsSelectionRangeChangedEventArgs e)
        {
            fileListView_SelectedIndexChanged(sender, null);
        }

        private void toolStripDropDownButtonBookmarks_DropDownOpening(object sender, EventArgs e)
        {
            FillBookmarksMenu();
        }

        /// <summary>
        /// Rebuilt each time the menu opens, so store edits show up at once. Local bookmarks are
        /// inserted at the front in store order and remote ones are appended. Example: store [R1,
        /// L1, R2, L2] gives L1, L2, separator, R1, R2, separator, Edit. With only local bookmarks,
        /// the result is L1, separator, Edit.
        /// </summary>
        private void FillBookmarksMenu()
        {
            toolStripDropDownButtonBookmarks.DropDownItems.Clear();
            int localCount = 0;
            bool hasRemote = false;
            foreach (BookmarkEntry bookmark in BookmarkStore.GetInstance().List)
            {
                ToolStripMenuItem menuItem = new ToolStripMenuItem(bookmark.DisplayName);
                menuItem.Tag = bookmark;
                bool isLocal = false;
                if (bookmark.Provider == "Local")
                {
                    isLocal = true;
                    menuItem.Image = ShellIcons.ShellIconCache.Instance().GetFileIcon(".MYCOMPUTER", IconSize.Small).ToBitmap();
                }
                else
                {
                    // A negative index means the provider has no icon, and the item is left
                    // without an image.
                    int imageIndex = ProviderRegistry.GetInstance().GetProviderImageIndex(bookmark.Provider);
                    if (imageIndex >= 0)
                    {
                        Image image = ProviderRegistry.GetInstance().ProviderIcons.Images[imageIndex];
                        menuItem.Image = image;
                    }
                }
                menuItem.Click += new EventHandler(bookmarkMenuItem_Click);
                if (isLocal)
                {
                    toolStripDropDownButtonBookmarks.DropDownItems.Insert(localCount, menuItem);
                    localCount++;
                }
                else
                {
                    toolStripDropDownButtonBookmarks.DropDownItems.Add(menuItem);
                    hasRemote = true;
                }
            }
            if (localCount > 0)
            {
                toolStripDropDownButtonBookmarks.DropDownItems.Insert(localCount, new ToolStripSeparator());
            }
            if (toolStripDropDownButtonBookmarks.DropDownItems.Count > 0 && hasRemote)
            {
                toolStripDropDownButtonBookmarks.DropDownItems.Add(new ToolStripSeparator());
            }
            ToolStripMenuItem editItem = new ToolStripMenuItem(Localizer.GetInstance().GetString("EDITBOOKMARKS"));
            editItem.Image = IconHelper.GetImage("rename16x16.png", 16, this, null);
            // The dialog is modal and disposed when closed. Changes show up because the menu is
            // rebuilt on its next opening.
            editItem.Click += (sender, e) =>
            {
                using (FormManageBookmarks form = new FormManageBookmarks())
                {
                    form.ShowDialog();
                }
            };
            toolStripDropDownButtonBookmarks.DropDownItems.Add(editItem);
        }

        /// <summary>
        /// Only close, back and forward are marked handled. F5, Ctrl+Shift+N and Alt+Up run their
        /// action and still pass the key to the base class. Ctrl+W counts as handled even when
        /// nobody is subscribed to CloseTabRequested.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool handled = false;
            if (keyData == (Keys.F5))
            {
                _localExplorerPresenter_onRefresh();
            }
            else if (keyData == (Keys.Control | Keys.Shift | Keys.N))
            {
                toolStripButtonNewFolder_Click(this, null);
            }
            else if (keyData == (Keys.Control | Keys.W) || keyData == (Keys.Control | Keys.F4))
            {
                if (CloseTabRequested != null)
                {
                    CloseTabRequested(this);
                }
                handled = true;
            }
            else if (keyData == (Keys.Alt | Keys.Left))
            {
                _localExplorerPresenter_onGoBack();
                handled = true;
            }
            else if (keyData == (Keys.Alt | Keys.Right))
            {
                _localExplorerPresenter_onGoForward();
                handled = true;
            }
            else if (keyData == (Keys.Alt | Keys.Up))
            {
                // Alt+Up opens the parent through the same path as the navigation bar; nothing
                // happens at a node without a parent.
                if (GetCurrentItem() != null &&
                    GetCurrentItem().GetParent() != null)
                {
                    _localExplorerPresenter_onFolderOpen(GetCurrentItem().GetParent());
                }
            }

            return handled || base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Draws a pale vertical line at the splitter position, inset 5 pixels from the top and
        /// ending at Height minus 5. With a height of 249, it runs from y=5 to y=244.
        /// </summary>
        private void splitContainer1_Paint(object sender, PaintEventArgs e)
        {
            SplitContainer sc = sender as SplitContainer;
            if (sc != null)
            {
                int verticalOffset = 5;
                int lineHeight = sc.Height - verticalOffset;
                int position = sc.SplitterDistance;
                using (Pen pen = new Pen(Color.FromArgb(0xF7, 0xF7, 0xF7)))
                {
                    e.Graphics.DrawLine(pen, position, verticalOffset, position, lineHeight);
                }

            }
        }

        /// <summary>
        /// Releases only the components container; the watcher is released separately by
        /// StopWatching.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a one-column, four-row table: the WPF host in row 0, the toolbar in row 1, the
        /// split container in row 2 (which takes the remaining height) and the status strip in row
        /// 3. It also wires the tree, list, menu and button events. The constructor later overrides
        /// some of these values, such as border styles and icons.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PanelLocalExplorer));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.localFolderTreeView = new FolderTreeView();
            this.fileListView = new FileListView();
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonShowTree = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonNewFolder = new System.Windows.Forms.ToolStripButton();
            this.toolStripSplitButtonSizes = new System.Windows.Forms.ToolStripSplitButton();
            this.veryBigIconsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bigIconsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mediumIconsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.listToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.detailsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripDropDownButtonBookmarks = new System.Windows.Forms.ToolStripDropDownButton();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabelLeft = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelSize = new System.Windows.Forms.ToolStripStatusLabel();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(3, 35);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.localFolderTreeView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.fileListView);
            this.splitContainer1.Size = new System.Drawing.Size(452, 249);
            this.splitContainer1.SplitterDistance = 150;
            this.splitContainer1.TabIndex = 0;
            this.splitContainer1.Paint += new System.Windows.Forms.PaintEventHandler(this.splitContainer1_Paint);
            // 
            // localFolderTreeView
            // 
            this.localFolderTreeView.AllowDrop = true;
            this.localFolderTreeView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.localFolderTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.localFolderTreeView.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.localFolderTreeView.FullRowSelect = true;
            this.localFolderTreeView.HideSelection = false;
            this.localFolderTreeView.ImageIndex = 0;
            this.localFolderTreeView.ItemHeight = 20;
            this.localFolderTreeView.LabelEdit = true;
            this.localFolderTreeView.Location = new System.Drawing.Point(0, 0);
            this.localFolderTreeView.Name = "localFolderTreeView1";
            this.localFolderTreeView.SelectedImageIndex = 0;
            this.localFolderTreeView.ShowLines = false;
            this.localFolderTreeView.Size = new System.Drawing.Size(150, 249);
            this.localFolderTreeView.Sorted = true;
            this.localFolderTreeView.TabIndex = 0;
            this.localFolderTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.LocalFolderTree_AfterSelect);
            // 
            // fileListView
            // 
            this.fileListView.AllowColumnReorder = true;
            this.fileListView.AllowDrop = true;
            this.fileListView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.fileListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fileListView.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.fileListView.FullRowSelect = true;
            this.fileListView.HideSelection = false;
            this.fileListView.LabelEdit = true;
            this.fileListView.Location = new System.Drawing.Point(0, 0);
            this.fileListView.Name = "localFileListView1";
            this.fileListView.ShowItemToolTips = true;
            this.fileListView.Size = new System.Drawing.Size(298, 249);
            this.fileListView.TabIndex = 0;
            this.fileListView.UseCompatibleStateImageBehavior = false;
            this.fileListView.View = System.Windows.Forms.View.Details;
            this.fileListView.VirtualMode = true;
            this.fileListView.SelectedIndexChanged += new System.EventHandler(this.fileListView_SelectedIndexChanged);
            this.fileListView.VirtualItemsSelectionRangeChanged += new System.Windows.Forms.ListViewVirtualItemsSelectionRangeChangedEventHandler(this.fileListView_VirtualItemsSelectionRangeChanged);
            this.fileListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.fileListView_KeyDown);
            this.fileListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.fileListView_MouseDoubleClick);
            // 
            // elementHost1
            // 
            this.elementHost1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.elementHost1.AutoSize = true;
            this.elementHost1.Location = new System.Drawing.Point(3, 3);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(452, 1);
            this.elementHost1.TabIndex = 2;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = null;
            // 
            // toolStrip
            // 
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonShowTree,
            this.toolStripButtonNewFolder,
            this.toolStripSplitButtonSizes,
            this.toolStripDropDownButtonBookmarks});
            this.toolStrip.Location = new System.Drawing.Point(0, 7);
            this.toolStrip.Name = "toolStrip1";
            this.toolStrip.Padding = new System.Windows.Forms.Padding(3, 0, 1, 0);
            this.toolStrip.Size = new System.Drawing.Size(458, 25);
            this.toolStrip.TabIndex = 3;
            this.toolStrip.Text = "toolStrip1";
            // 
            // toolStripButtonShowTree
            // 
            this.toolStripButtonShowTree.Checked = true;
            this.toolStripButtonShowTree.CheckOnClick = true;
            this.toolStripButtonShowTree.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolStripButtonShowTree.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonShowTree.Image = global::CloudClient.Properties.Resources.arbol16x16;
            this.toolStripButtonShowTree.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonShowTree.Name = "toolStripButtonShowTree";
            this.toolStripButtonShowTree.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonShowTree.Text = "Show / hide Tree";
            this.toolStripButtonShowTree.Click += new System.EventHandler(this.toolStripButtonShowTree_Click);
            // 
            // toolStripButtonNewFolder
            // 
            this.toolStripButtonNewFolder.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonNewFolder.Image = global::CloudClient.Properties.Resources.crearcarpeta16x16;
            this.toolStripButtonNewFolder.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonNewFolder.Name = "toolStripButtonNewFolder";
            this.toolStripButtonNewFolder.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonNewFolder.Text = "New folder...";
            this.toolStripButtonNewFolder.Click += new System.EventHandler(this.toolStripButtonNewFolder_Click);
            // 
            // toolStripSplitButtonSizes
            // 
            this.toolStripSplitButtonSizes.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripSplitButtonSizes.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripSplitButtonSizes.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.veryBigIconsToolStripMenuItem,
            this.bigIconsToolStripMenuItem,
            this.mediumIconsToolStripMenuItem,
            this.toolStripMenuItem1,
            this.listToolStripMenuItem,
            this.detailsToolStripMenuItem});
            this.toolStripSplitButtonSizes.Image = ((System.Drawing.Image)(resources.GetObject("toolStripSplitButtonSizes.Image")));
            this.toolStripSplitButtonSizes.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripSplitButtonSizes.Name = "toolStripSplitButtonSizes";
            this.toolStripSplitButtonSizes.Size = new System.Drawing.Size(32, 22);
            this.toolStripSplitButtonSizes.Text = "toolStripSplitButton1";
            this.toolStripSplitButtonSizes.ButtonClick += new System.EventHandler(this.toolStripSplitButtonSizes_ButtonClick);
            // 
            // veryBigIconsToolStripMenuItem
            // 
            this.veryBigIconsToolStripMenuItem.Image = global::CloudClient.Properties.Resources.iconos_muygrandes16x16;
            this.veryBigIconsToolStripMenuItem.Name = "veryBigIconsToolStripMenuItem";
            this.veryBigIconsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.veryBigIconsToolStripMenuItem.Text = "Very Large Icons";
            this.veryBigIconsToolStripMenuItem.Click += new System.EventHandler(this.veryBigIconsToolStripMenuItem_Click);
            // 
            // bigIconsToolStripMenuItem
            // 
            this.bigIconsToolStripMenuItem.Image = global::CloudClient.Properties.Resources.iconos_grande16x16s;
            this.bigIconsToolStripMenuItem.Name = "bigIconsToolStripMenuItem";
            this.bigIconsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.bigIconsToolStripMenuItem.Text = "Large Icons";
            this.bigIconsToolStripMenuItem.Click += new System.EventHandler(this.bigIconsToolStripMenuItem_Click);
            // 
            // mediumIconsToolStripMenuItem
            // 
            this.mediumIconsToolStripMenuItem.Image = global::CloudClient.Properties.Resources.iconos_medianos16x16;
            this.mediumIconsToolStripMenuItem.Name = "mediumIconsToolStripMenuItem";
            this.mediumIconsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.mediumIconsToolStripMenuItem.Text = "Medium Icons";
            this.mediumIconsToolStripMenuItem.Click += new System.EventHandler(this.mediumIconsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(156, 6);
            // 
            // listToolStripMenuItem
            // 
            this.listToolStripMenuItem.Image = global::CloudClient.Properties.Resources.lista16x16;
            this.listToolStripMenuItem.Name = "listToolStripMenuItem";
            this.listToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.listToolStripMenuItem.Text = "List";
            this.listToolStripMenuItem.Click += new System.EventHandler(this.listToolStripMenuItem_Click);
            // 
            // detailsToolStripMenuItem
            // 
            this.detailsToolStripMenuItem.Image = global::CloudClient.Properties.Resources.detalles16x16;
            this.detailsToolStripMenuItem.Name = "detailsToolStripMenuItem";
            this.detailsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.detailsToolStripMenuItem.Text = "Details";
            this.detailsToolStripMenuItem.Click += new System.EventHandler(this.detailsToolStripMenuItem_Click);
            // 
            // toolStripDropDownButtonBookmarks
            // 
            this.toolStripDropDownButtonBookmarks.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripDropDownButtonBookmarks.Image = global::CloudClient.Properties.Resources.favoritos16x16;
            this.toolStripDropDownButtonBookmarks.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButtonBookmarks.Name = "toolStripDropDownButtonBookmarks";
            this.toolStripDropDownButtonBookmarks.Size = new System.Drawing.Size(29, 22);
            this.toolStripDropDownButtonBookmarks.Text = "toolStripDropDownButton1";
            this.toolStripDropDownButtonBookmarks.DropDownOpening += new System.EventHandler(this.toolStripDropDownButtonBookmarks_DropDownOpening);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.statusStrip, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.toolStrip, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.elementHost1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 0, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(458, 308);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // statusStrip
            // 
            this.statusStrip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.statusStrip.AutoSize = false;
            this.statusStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelLeft,
            this.toolStripStatusLabelSize});
            this.statusStrip.Location = new System.Drawing.Point(0, 287);
            this.statusStrip.Name = "statusStrip1";
            this.statusStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.statusStrip.ShowItemToolTips = true;
            this.statusStrip.Size = new System.Drawing.Size(458, 21);
            this.statusStrip.SizingGrip = false;
            this.statusStrip.TabIndex = 4;
            this.statusStrip.Text = "statusStrip1";
            // 
            // toolStripStatusLabelLeft
            // 
            this.toolStripStatusLabelLeft.Name = "toolStripStatusLabelLeft";
            this.toolStripStatusLabelLeft.Size = new System.Drawing.Size(443, 16);
            this.toolStripStatusLabelLeft.Spring = true;
            this.toolStripStatusLabelLeft.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripStatusLabelSize
            // 
            this.toolStripStatusLabelSize.IsLink = true;
            this.toolStripStatusLabelSize.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.toolStripStatusLabelSize.Name = "toolStripStatusLabelSize";
            this.toolStripStatusLabelSize.Size = new System.Drawing.Size(0, 16);
            this.toolStripStatusLabelSize.ToolTipText = "Click to refresh";
            this.toolStripStatusLabelSize.VisitedLinkColor = System.Drawing.Color.Blue;
            // 
            // PanelLocalExplorer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "PanelLocalExplorer";
            this.Size = new System.Drawing.Size(458, 308);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Keeps the presenter's back button in step with whether the history can go back.
        /// </summary>
        void _localFolderTreeManager_onCanGoBackChanged(bool enabled)
        {
            _localExplorerPresenter.SetBackEnabled(enabled);
        }

        void _localFolderTreeManager_onCanGoForwardChanged(bool enabled)
        {
            _localExplorerPresenter.SetForwardEnabled(enabled);
        }

        /// <summary>
        /// Every watcher event re-reads the whole displayed folder, then refreshes the list and its
        /// tree node. The events run on the UI thread through SynchronizingObject. A single file
        /// operation that raises several events triggers that many full refreshes.
        /// </summary>
        void fileSystemWatcher1_Created(object sender, FileSystemEventArgs e)
        {
            fileListView.FolderBeingDisplayed().Refresh();
            fileListView.RefreshItems();
            localFolderTreeView.RefreshFolder(fileListView.FolderBeingDisplayed());
        }

        /// <summary>
        /// Same refresh as for a created file.
        /// </summary>
        void fileSystemWatcher1_Deleted(object sender, FileSystemEventArgs e)
        {
            fileListView.FolderBeingDisplayed().Refresh();
            fileListView.RefreshItems();
            localFolderTreeView.RefreshFolder(fileListView.FolderBeingDisplayed());
        }

        void fileSystemWatcher1_Changed(object sender, FileSystemEventArgs e)
        {
            fileListView.FolderBeingDisplayed().Refresh();
            fileListView.RefreshItems();
            localFolderTreeView.RefreshFolder(fileListView.FolderBeingDisplayed());
        }

        void fileSystemWatcher1_Renamed(object sender, RenamedEventArgs e)
        {
            fileListView.FolderBeingDisplayed().Refresh();
            fileListView.RefreshItems();
            localFolderTreeView.RefreshFolder(fileListView.FolderBeingDisplayed());
        }

        /// <summary>
        /// Overwrites the status text with the new total, in the same format used when nothing is
        /// selected.
        /// </summary>
        void fileListView_ItemCountChanged(int count)
        {
            toolStripStatusLabelLeft.Text = Localizer.GetInstance().FormatString("ITEMS", new object[] { count.ToString() });
        }

        /// <summary>
        /// Local bookmarks navigate within this panel and stop there. Others are passed on to the
        /// owner through BookmarkSelected, and are dropped if nobody subscribes.
        /// </summary>
        void bookmarkMenuItem_Click(object sender, EventArgs e)
        {
            BookmarkEntry bookmark = (sender as ToolStripItem).Tag as BookmarkEntry;
            if (bookmark.Provider == "Local")
            {
                NavigateTo(bookmark.Path);
                return;
            }
            if (BookmarkSelected != null)
            {
                BookmarkSelected(this, bookmark);
            }
        }
    }
}
