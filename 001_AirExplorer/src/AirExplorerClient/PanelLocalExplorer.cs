/*
 * Hosts a local file browser in which a folder tree, a virtual-mode file list and a breadcrumb bar
 * are kept pointing at the same folder. Navigation can start in any of them (tree selection,
 * double-clicking a folder, breadcrumb, back/forward, refresh), and each route updates the other
 * views before calling SetCurrentPath. SetCurrentPath records the old path in the navigation
 * history, raises PathChanged with the relative move and retargets the file system watcher. The
 * watcher's events reload the shown folder, and list selection drives the status bar text and the
 * SelectedCountChanged event. The view mode and tree visibility are read from and written back to
 * the application settings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

using ClientLibrary;

namespace AirExplorerClient
{
    internal partial class PanelLocalExplorer : UserControl
    {
        /// <summary>
        /// Supplies the drives; the first drive is the starting folder for the tree, list,
        /// breadcrumb and watcher, so at least one drive must be returned.
        /// </summary>
        private LocalFileSystem localFileSystem;
        private LocalBreadcrumb breadcrumb;
        /// <summary>
        /// Starts empty, and an empty value means there is no earlier location, so the first
        /// navigation adds nothing to history and raises no PathChanged.
        /// </summary>
        private string currentPath;
        private NavigationHistory history;
        /// <summary>
        /// Set only while a back or forward handler runs, so SetCurrentPath does not push the path
        /// being left onto the history again.
        /// </summary>
        private bool navigatingHistory;
        /// <summary>
        /// Not part of the designer's components container, so Dispose does not release it;
        /// DisposeWatcher is the call that does.
        /// </summary>
        private System.IO.FileSystemWatcher watcher;

        public string GetCurrentPath()
        {
            return currentPath;
        }

        public string GetCurrentFullPath()
        {
            // The list may hold no folder, as when it is cleared during construction, so this
            // returns null instead of dereferencing it.
            if (localFileListView1.GetFolder() == null)
            {
                return null;
            }
            return localFileListView1.GetFolder().FullPath;
        }

        public LocalFolder GetFolder()
        {
            return localFileListView1.GetFolder();
        }

        internal event PathChangedEventHandler PathChanged;

        public event ItemCountEventHandler SelectedCountChanged;

        public PanelLocalExplorer()
        {
            AppRuntime.Bootstrap.EnsureInitialized();

            InitializeComponent();

            Utils.SetupToolStrip(toolStrip1);

            // Clears the list before the file system exists; the real starting folder is set a few
            // lines below.
            localFileListView1.SetFolder(null);

            currentPath = "";
            navigatingHistory = false;

            localFileSystem = new LocalFileSystem();

            localFolderTreeView1.SetRoot(localFileSystem.GetDrives()[0]);

            localFileListView1.SetFolder(localFileSystem.GetDrives()[0]);

            localFolderTreeView1.FolderChanged += new LocalFolderEventHandler(OnTreeFolderChanged);

            breadcrumb = new LocalBreadcrumb(localFileSystem.GetDrives(), localFileSystem.GetDrives()[0].Name + "\\");
            elementHost1.Child = breadcrumb.GetControl();

            System.Windows.Size breadcrumbSize = Utils.MeasureElement(breadcrumb.GetControl());
            // The host starts at a height of 1 in the designer; the breadcrumb's measured height
            // plus 2 pixels sizes it to the content.
            elementHost1.Height = (int)breadcrumbSize.Height + 2;

            breadcrumb.FolderSelected += OnBreadcrumbFolderSelected;
            breadcrumb.RefreshClicked += OnRefreshClicked;
            breadcrumb.ForwardClicked += OnForwardClicked;
            breadcrumb.BackClicked += OnBackClicked;

            history = new NavigationHistory();
            history.BackAvailableChanged += new AvailabilityChangedHandler(OnBackAvailableChanged);
            history.ForwardAvailableChanged += new AvailabilityChangedHandler(OnForwardAvailableChanged);

            // The tree starts visible and checked, so a stored false is applied by clicking the
            // button, which also writes the same value back to the settings.
            if (!AppSettings.GetInstance().Options.GetBool("LocalTreeVisible"))
            {
                toolStripButtonShowTree.PerformClick();
            }

            ApplyLanguage();
            // Replays the stored view mode through the menu items, so the split button image and
            // check marks match the list.
            LoadViewMode();

            watcher = new System.IO.FileSystemWatcher();
            // Only direct children of the shown folder are watched, matching the one level the
            // list displays.
            watcher.IncludeSubdirectories = false;
            // Events are raised on the panel's UI thread so the handlers may touch the controls.
            watcher.SynchronizingObject = this;
            watcher.Created += watcher_Created;
            watcher.Deleted += watcher_Deleted;
            watcher.Changed += watcher_Changed;
            watcher.Renamed += watcher_Renamed;
            // Needs the list's folder, which is why the list is given the first drive before the
            // watcher is built.
            watcher.Path = localFileListView1.GetFolder().FullPath;
            watcher.EnableRaisingEvents = true;

            localFileListView1.TotalItemCountChanged += new ItemCountEventHandler(localFileListView1_TotalItemCountChanged);
        }

        public void DisposeWatcher()
        {
            // The watcher is never re-created, so this should be called once, when the panel is no
            // longer used.
            watcher.Dispose();
        }

        public void ApplyLanguage()
        {
            // ViewMode menu
            veryBigIconsToolStripMenuItem.Text = Language.GetInstance().GetText("VERYLARGEICONS");
            bigIconsToolStripMenuItem.Text = Language.GetInstance().GetText("LARGEICONS");
            mediumIconsToolStripMenuItem.Text = Language.GetInstance().GetText("MEDIUMICONS");
            listToolStripMenuItem.Text = Language.GetInstance().GetText("LIST");
            detailsToolStripMenuItem.Text = Language.GetInstance().GetText("DETAILS");

            // Show/Hide Tree
            toolStripButtonShowTree.Text = Language.GetInstance().GetText("SHOWHIDETREE");

            // New folder...
            toolStripButtonNewFolder.Text = Language.GetInstance().GetText("NEWFOLDER");
        }

        private void OnBackClicked()
        {
            navigatingHistory = true;
            // The current breadcrumb path is passed in, and an empty result means there is nothing
            // to go back to, so the view stays put.
            string previousPath = history.GoBack(breadcrumb.Path);
            if (previousPath.Length > 0)
            {
                breadcrumb.ChangePath(previousPath);
            }
            navigatingHistory = false;
        }

        private void OnForwardClicked()
        {
            navigatingHistory = true;
            string nextPath = history.GoForward(breadcrumb.Path);
            if (nextPath.Length > 0)
            {
                breadcrumb.ChangePath(nextPath);
            }
            navigatingHistory = false;
        }

        private void OnRefreshClicked()
        {
            // Reloads the shown folder from disk; when both its folder and file lists come back
            // null it is treated as gone and the view moves to its parent, while a folder without
            // a parent is left as is.
            LocalFolder folder = localFileListView1.GetFolder();
            folder.Reload();
            if (folder.GetFolders() != null || folder.GetFiles() != null)
            {
                localFileListView1.RefreshList();
                localFolderTreeView1.RefreshFolder(localFileListView1.GetFolder());
                breadcrumb.RefreshPath();
            }
            else
            {
                if (folder.GetParent() != null)
                {
                    breadcrumb.RefreshPath();
                    NavigateTo(folder.GetParent().GetPath());
                }
            }
        }

        private void SetCurrentPath(string path)
        {
            // Repeated calls with the same path change nothing, so history gets no duplicates and
            // no PathChanged is raised.
            if (currentPath != path)
            {
                string previousPath = currentPath;
                currentPath = path;

                if (previousPath.Length > 0)
                {
                    if (!navigatingHistory)
                    {
                        history.Add(previousPath);
                    }

                    // The relative path from the old location to the new one is what PathChanged
                    // listeners receive.
                    string relativePath = Utils.GetRelativePath(previousPath, currentPath, true);
                    if (PathChanged != null)
                    {
                        PathChanged(this, relativePath);
                    }
                }

                // Update watcher path
                try
                {
                    // An empty full path cannot be watched, so watching is switched off; a path
                    // that no longer exists throws here and the watcher keeps its previous state.
                    if (localFileListView1.GetFolder().FullPath.Length > 0)
                    {
                        watcher.Path = localFileListView1.GetFolder().FullPath;
                        watcher.EnableRaisingEvents = true;
                    }
                    else
                    {
                        watcher.EnableRaisingEvents = false;
                    }
                }
                catch { } // May throw an System.ArgumentException if path does not exist
            }
        }

        private void OnBreadcrumbFolderSelected(LocalFolder folder)
        {
            // A folder that no longer exists on disk is ignored, leaving the list, tree and
            // current path unchanged.
            if (System.IO.Directory.Exists(folder.FullPath))
            {
                localFileListView1.SetFolder(folder);
                localFolderTreeView1.SelectFolder(folder);
                SetCurrentPath(folder.GetPath());
            }
        }

        private void OnTreeFolderChanged(LocalFolder folder)
        {
            // Only a change to the folder the list is showing needs a list refresh.
            if (localFileListView1.GetFolder() == folder)
            {
                localFileListView1.RefreshList();
            }
        }

        private void localFolderTreeView1_AfterSelect(Object sender, TreeViewEventArgs e)
        {
            LocalFolder folder = (LocalFolder)e.Node.Tag;
            // Sets the breadcrumb path directly instead of calling ChangePath, which is the route
            // the other navigation handlers use.
            breadcrumb.Path = folder.GetPath();

            localFileListView1.SetFolder(folder);
            SetCurrentPath(folder.GetPath());
        }

        public bool NavigateRelative(string relativePath)
        {
            Uri baseUri = new Uri("local://" + (currentPath + "\\").Replace("\\", "/"));
            string host = baseUri.OriginalString.Substring(8, baseUri.Host.Length);
            Uri targetUri = new Uri(baseUri, relativePath);
            // The resolved URI path is turned back into backslashes and prefixed with the host;
            // for example "../Other" against a base ending in "/Data/" resolves to "/Other",
            // giving host + "\Other".
            string targetPath = host + targetUri.LocalPath.Replace("/", "\\");

            // The breadcrumb is changed only when the target differs; the method returns false
            // whether or not it navigated.
            if (breadcrumb.Path != targetPath)
            {
                breadcrumb.ChangePath(targetPath);
            }

            return false;
        }

        public void NavigateTo(string path)
        {
            if (breadcrumb.Path != path)
            {
                breadcrumb.ChangePath(path);
            }
        }

        public void OpenFolder(string path)
        {
            // Nothing happens when the path cannot be found or is already shown; this method does
            // not call SetCurrentPath itself.
            LocalFolder folder = localFileSystem.FindFolder(path);
            if (folder != null)
            {
                if (breadcrumb.Path != path)
                {
                    breadcrumb.ChangePath(path);
                    localFileListView1.SetFolder(folder);
                    localFolderTreeView1.SelectFolder(folder);
                }
            }
        }

        private void localFileListView1_MouseDoubleClick(Object sender, MouseEventArgs e)
        {
            ListViewHitTestInfo hitInfo = localFileListView1.HitTest(e.Location);
            // Only folder items react to a double click; files and empty space are ignored.
            if (hitInfo.Item != null && hitInfo.Item.Tag is LocalFolder)
            {
                // Virtual folders are opened even though they have no directory on disk.
                if (System.IO.Directory.Exists((hitInfo.Item.Tag as LocalFolder).FullPath) || (hitInfo.Item.Tag as LocalFolder).IsVirtualFolder())
                {
                    localFileListView1.SetFolder(hitInfo.Item.Tag as LocalFolder);
                    localFolderTreeView1.SelectFolder(hitInfo.Item.Tag as LocalFolder);

                    SetCurrentPath((hitInfo.Item.Tag as LocalFolder).GetPath());
                }
            }
        }

        public System.Collections.Generic.List<LocalItem> GetSelectedItems()
        {
            System.Collections.Generic.List<LocalItem> selectedItems = new System.Collections.Generic.List<LocalItem>();
            // Items are fetched by selected index, which in virtual mode asks the list for each
            // item, and every Tag is cast to LocalItem.
            for (int i = 0; i < localFileListView1.SelectedIndices.Count; i++)
            {
                int index = localFileListView1.SelectedIndices[i];
                LocalItem item = (LocalItem)localFileListView1.Items[index].Tag;
                selectedItems.Add(item);
            }
            return selectedItems;
        }

        public LocalFolder GetCurrentFolder()
        {
            return localFileListView1.GetFolder();
        }

        private void toolStripButtonShowTree_Click(Object sender, EventArgs e)
        {
            // Toggles the tree pane and stores the new visibility under the same key the
            // constructor reads.
            splitContainer1.Panel1Collapsed = !splitContainer1.Panel1Collapsed;
            AppSettings.GetInstance().Options.SetValue("LocalTreeVisible", !splitContainer1.Panel1Collapsed);
        }

        private void toolStripButtonNewFolder_Click(Object sender, EventArgs e)
        {
            localFileListView1.CreateNewFolder();
        }

        private void veryBigIconsToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            localFileListView1.SetViewMode(ListViewMode.VeryLargeIcons);
            toolStripSplitButtonSizes.Image = veryBigIconsToolStripMenuItem.Image;
            AppSettings.GetInstance().Options.SetValue("localListViewMode", "verylarge");
            CheckViewModeItem(sender as ToolStripMenuItem);
        }

        private void bigIconsToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            localFileListView1.SetViewMode(ListViewMode.LargeIcons);
            toolStripSplitButtonSizes.Image = bigIconsToolStripMenuItem.Image;
            CheckViewModeItem(sender as ToolStripMenuItem);
            AppSettings.GetInstance().Options.SetValue("localListViewMode", "large");
        }

        private void mediumIconsToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            localFileListView1.SetViewMode(ListViewMode.MediumIcons);
            toolStripSplitButtonSizes.Image = mediumIconsToolStripMenuItem.Image;
            CheckViewModeItem(sender as ToolStripMenuItem);
            AppSettings.GetInstance().Options.SetValue("localListViewMode", "medium");
        }

        private void listToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            localFileListView1.SetViewMode(ListViewMode.List);
            toolStripSplitButtonSizes.Image = listToolStripMenuItem.Image;
            CheckViewModeItem(sender as ToolStripMenuItem);
            AppSettings.GetInstance().Options.SetValue("localListViewMode", "list");
        }

        private void detailsToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            localFileListView1.SetViewMode(ListViewMode.Details);
            toolStripSplitButtonSizes.Image = detailsToolStripMenuItem.Image;
            CheckViewModeItem(sender as ToolStripMenuItem);
            AppSettings.GetInstance().Options.SetValue("localListViewMode", "details");
        }

        /// <summary>
        /// Updates the split button text and checks only the chosen item; separators are skipped
        /// because they are not menu items.
        /// </summary>
        private void CheckViewModeItem(ToolStripMenuItem selectedItem)
        {
            ToolStripSplitButton splitButton = selectedItem.OwnerItem as ToolStripSplitButton;
            if (splitButton != null)
            {
                splitButton.Text = selectedItem.Text;
                foreach (ToolStripItem item in splitButton.DropDownItems)
                {
                    if (item is ToolStripMenuItem)
                    {
                        if (item != selectedItem)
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
        /// A missing setting defaults to "details"; an unknown value matches no case, so no item is
        /// checked and the split button's cycling then does nothing.
        /// </summary>
        private void LoadViewMode()
        {
            string viewMode = AppSettings.GetInstance().Options.GetString("localListViewMode", "details");
            switch (viewMode)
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
        /// Clicking the button face cycles the modes: very large icons, then details, list, medium
        /// and large icons, then back to very large icons.
        /// </summary>
        private void toolStripSplitButtonSizes_ButtonClick(Object sender, EventArgs e)
        {
            if (veryBigIconsToolStripMenuItem.Checked)
            {
                detailsToolStripMenuItem.PerformClick();
            }
            else if (detailsToolStripMenuItem.Checked)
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

        private void localFileListView1_SelectedIndexChanged(Object sender, EventArgs e)
        {
            int selectedCount = 0;

            // With no selection the status shows the total item count from VirtualListSize, and
            // SelectedCountChanged still fires with 0.
            if (localFileListView1.SelectedIndices.Count == 0)
            {
                toolStripStatusLabelLeft.Text = Language.GetInstance().GetFormattedText("ITEMS", localFileListView1.VirtualListSize.ToString());
            }
            else
            {
                long totalSize = 0;

                for (int i = 0; i < localFileListView1.SelectedIndices.Count; i++)
                {
                    ListViewItem listItem = localFileListView1.Items[localFileListView1.SelectedIndices[i]];
                    LocalItem item = (LocalItem)listItem.Tag;
                    // Items with no Tag are left out of both the count and the summed size, so the
                    // count can be lower than the number of selected indices.
                    if (item != null)
                    {
                        totalSize += item.Size;
                        selectedCount++;
                    }
                }

                toolStripStatusLabelLeft.Text = Language.GetInstance().GetFormattedText("ITEMSSELECTED", selectedCount.ToString()) + ": " + Utils.FormatSize(totalSize);
            }
            if (SelectedCountChanged != null)
            {
                SelectedCountChanged(selectedCount);
            }
        }

        private void OnBackAvailableChanged(bool available)
        {
            breadcrumb.SetBackEnabled(available);
        }

        private void OnForwardAvailableChanged(bool available)
        {
            breadcrumb.SetForwardEnabled(available);
        }

        /// <summary>
        /// The four watcher handlers all do the same thing: reload the shown folder, then redraw
        /// the list and its tree node; SynchronizingObject delivers these on the panel's UI thread.
        /// </summary>
        private void watcher_Created(object sender, System.IO.FileSystemEventArgs e)
        {
            // Preprocess
            localFileListView1.GetFolder().Reload();

            // Update gui
            localFileListView1.RefreshList();
            localFolderTreeView1.RefreshFolder(localFileListView1.GetFolder());
        }

        private void watcher_Deleted(object sender, System.IO.FileSystemEventArgs e)
        {
            // Preprocess
            localFileListView1.GetFolder().Reload();

            // Update gui
            localFileListView1.RefreshList();
            localFolderTreeView1.RefreshFolder(localFileListView1.GetFolder());
        }

        private void watcher_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
            // Preprocess
            localFileListView1.GetFolder().Reload();

            // Update gui
            localFileListView1.RefreshList();
            localFolderTreeView1.RefreshFolder(localFileListView1.GetFolder());
        }

        private void watcher_Renamed(object sender, System.IO.RenamedEventArgs e)
        {
            // Preprocess
            localFileListView1.GetFolder().Reload();

            // Update gui
            localFileListView1.RefreshList();
            localFolderTreeView1.RefreshFolder(localFileListView1.GetFolder());
        }

        private void localFileListView1_TotalItemCountChanged(int count)
        {
            // Raised by the list when its item total changes, and uses the same "ITEMS" text as
            // the empty-selection status.
            toolStripStatusLabelLeft.Text = Language.GetInstance().GetFormattedText("ITEMS", count.ToString());
        }
    }
}
