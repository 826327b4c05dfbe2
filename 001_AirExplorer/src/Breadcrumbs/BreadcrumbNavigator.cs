/*
 * Wraps a breadcrumb bar for browsing one cloud account's folders. The constructor builds the bar,
 * its item template and the history, refresh and bookmark buttons, then routes the bar's events to
 * the handlers here. When a crumb needs children, RibarPopulateItems fills it from the folder's
 * SubDirectories, refreshing the folder first if they are not loaded. RibarItemdrop reloads a
 * drop-down whose child count no longer matches. A path change made by the user raises
 * FolderSelected, but one made through the Path setter does not. The bookmark button's icon is
 * brought back in line with the bookmark store after each path change and after each bookmark
 * dialog.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CloudClient.Model;
using CloudClient.Properties;

using Odyssey.Controls;

using BookmarkDialogs;

#endregion

namespace Breadcrumbs
{
    internal class BreadcrumbNavigator
    {
        private readonly BreadcrumbBar breadCrumbBar;

        private Button backButton;

        private Button forwardButton;

        private Button addToBookmarksButton;

        private Image imageAddToBookmarks;

        private Image imageRemoveFromBookmarks;

        private Image imageForward;

        private Image imageBack;

        /// <summary>
        /// Fallback icon, copied in the constructor from the local temp folder's image and handed
        /// to any crumb whose properties arrive without an image.
        /// </summary>
        private ImageSource defaultImage;

        /// <summary>
        /// Supplies the provider and account used for the root crumb, folder icons, re-adding roots
        /// in the Path setter, and every bookmark lookup.
        /// </summary>
        private AccountContext context;

        public event FolderSelectedHandler FolderSelected;

        public event NavigationHandler UpRequested;

        public event NavigationHandler ForwardRequested;

        public event NavigationHandler BackRequested;

        /// <summary>
        /// roots must hold at least one folder, since roots[0] is read as the root crumb's Tag.
        /// </summary>
        public BreadcrumbNavigator(List<ICloudFolder> roots, string path, AccountContext context)
        {
            var tempFolder = new LocalFolderItem(System.IO.Path.GetTempPath(), null);
            defaultImage = tempFolder.ImageSrc;
            this.context = context;
            // The template shows only the folder's Name. It is bound OneTime, so a crumb already
            // built keeps the name it had when created. Sealing makes the template immutable
            // before the bar uses it.
            var rootTemplate = new DataTemplate();
            rootTemplate.DataType = typeof(ICloudFolder);
            var factory = new FrameworkElementFactory(typeof(StackPanel));
            factory.Name = "myComboFactory";
            factory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var textFactory = new FrameworkElementFactory(typeof(TextBlock));
            var textBinding = new Binding { Path = new PropertyPath("Name"), Mode = BindingMode.OneTime };

            textFactory.SetBinding(TextBlock.TextProperty, textBinding);
            factory.AppendChild(textFactory);
            rootTemplate.VisualTree = factory;
            rootTemplate.Seal();

            // The root crumb shows the provider's name and icon and lists every root folder as a
            // child, so a provider with several roots offers all of them in its drop-down.
            var rib = new BreadcrumbItem();
            breadCrumbBar = new BreadcrumbBar();
            rib.Header = this.context.Provider.Name;
            rib.Tag = roots[0];
            rib.Image = AppInfo.GetImageSourceFromBitmap((System.Drawing.Bitmap)FolderIconProvider.GetIcon(this.context.Provider, 16));

            for (int i = 0; i < roots.Count; i++)
                rib.Items.Add(roots[i]);

            breadCrumbBar.Root = rib;
            breadCrumbBar.TraceBinding = new Binding("Name");

            breadCrumbBar.PopulateItems += RibarPopulateItems;
            breadCrumbBar.BreadcrumbItemDropDownOpened += RibarItemdrop;
            breadCrumbBar.PathChanged += BreadcrumbBarPathChanged;
            breadCrumbBar.ApplyProperties += ApplyStatsEvent;

            breadCrumbBar.BreadcrumbItemTemplate = rootTemplate;
            breadCrumbBar.Path = path;
            breadCrumbBar.SeparatorString = "/";

            Image refreshimage = new Image();
            refreshimage.Source = AppInfo.GetImageSourceFromBitmap(Resources.refresh);
            refreshimage.Stretch = Stretch.None;

            var synchronizeButton = new Button();
            synchronizeButton.Content = refreshimage;
            synchronizeButton.Name = "Button";
            synchronizeButton.Click += SynchronizeButton_Click;

            imageAddToBookmarks = new Image
            {
                Stretch = Stretch.None,
                Source = AppInfo.GetImageSourceFromBitmap(Resources.bookmark_add)
            };
            imageRemoveFromBookmarks = new Image
            {
                Stretch = Stretch.None,
                Source = AppInfo.GetImageSourceFromBitmap(Resources.bookmark_remove)
            };

            addToBookmarksButton = new Button();
            addToBookmarksButton.Content = imageAddToBookmarks;
            addToBookmarksButton.Name = "Button";
            addToBookmarksButton.ToolTip = Localizer.GetInstance().GetString("ADDTOBOOKMARKS");
            addToBookmarksButton.Click += AddToBookmarksButton_Click;

            imageBack = new Image
            {
                Source = AppInfo.GetImageSourceFromBitmap(Resources.history_back),
                Stretch = Stretch.None
            };

            backButton = new Button();
            backButton.Content = imageBack;
            backButton.Click += BackButton_Click;

            imageForward = new Image
            {
                Source = AppInfo.GetImageSourceFromBitmap(Resources.history_forward),
                Stretch = Stretch.None
            };
            forwardButton = new Button();
            forwardButton.Content = imageForward;
            forwardButton.Click += ForwardButton_Click;

            // Both history buttons start disabled and dimmed; only calls from outside through
            // SetBackEnabled and SetForwardEnabled turn them on.
            SetBackEnabled(false);
            SetForwardEnabled(false);

            breadCrumbBar.Buttons.Add(addToBookmarksButton);
            breadCrumbBar.Buttons.Add(synchronizeButton);

            breadCrumbBar.ButtonsBefore.Add(forwardButton);
            breadCrumbBar.ButtonsBefore.Add(backButton);
        }

        public BreadcrumbBar GetBreadcrumbBar()
        {
            return breadCrumbBar;
        }

        /// <summary>
        /// PathChanged is unhooked while assigning, so setting the path from code does not raise
        /// FolderSelected. If the displayed path still differs from the requested one, the root's
        /// children are rebuilt from the provider's current Roots, skipping duplicates, and the
        /// path is assigned again. This lets a path under a root that the root crumb did not list
        /// yet resolve on the second try. The handler is reattached only after the bookmark icon is
        /// updated.
        /// </summary>
        public string Path { get { return breadCrumbBar.Path; } 
            set {
                breadCrumbBar.PathChanged -= BreadcrumbBarPathChanged;
                breadCrumbBar.Path = value;

                if (breadCrumbBar.GetDisplayPath() != breadCrumbBar.Path)
                {
                    breadCrumbBar.RootItem.Items.Clear();
                    for (int i = 0; i < context.Provider.Roots.Count; i++)
                    {
                        if (!breadCrumbBar.RootItem.Items.Contains(context.Provider.Roots[i]))
                            breadCrumbBar.RootItem.Items.Add(context.Provider.Roots[i]);
                    }
                    breadCrumbBar.Path = value;
                }

                CheckIfIsInBookmarks();
                breadCrumbBar.PathChanged += BreadcrumbBarPathChanged;
            } 
        }

        public bool IsBackEnabled()
        {
            return backButton.IsEnabled;
        }

        /// <summary>
        /// The content is an image, so the disabled state is made visible by dropping it to 0.3
        /// opacity; enabling restores 1.
        /// </summary>
        public void SetBackEnabled(bool value)
        {
            backButton.IsEnabled = value;
            imageBack.Opacity = value ? 1f : 0.3f;
        }

        public bool IsForwardEnabled()
        {
            return forwardButton.IsEnabled;
        }

        /// <summary>
        /// Same pattern as SetBackEnabled: 0.3 opacity when disabled, 1 when enabled.
        /// </summary>
        public void SetForwardEnabled(bool value)
        {
            forwardButton.IsEnabled = value;
            imageForward.Opacity = value ? 1f : 0.3f;
        }

        /// <summary>
        /// Unlike the Path setter, this leaves PathChanged attached, so a change made here goes
        /// through BreadcrumbBarPathChanged and can raise FolderSelected.
        /// </summary>
        public void SetPath(string path)
        {
            breadCrumbBar.Path = path;
        }

        /// <summary>
        /// The animation runs the progress value toward 100 over 2.5 seconds, slowing through the
        /// last 80% of that time. With no From value it starts from the current value, and
        /// SnapshotAndReplace takes over any animation already running.
        /// </summary>
        public void StartProgressAnimation()
        {
            var animation = new DoubleAnimation(100,
                new Duration(TimeSpan.FromMilliseconds(2500)));
            animation.DecelerationRatio = 0.8f;
            breadCrumbBar.BeginAnimation(BreadcrumbBar.ProgressValueProperty, animation, HandoffBehavior.SnapshotAndReplace);
        }

        /// <summary>
        /// Passing null removes the animation, so the progress property returns to its non-animated
        /// value.
        /// </summary>
        public void StopProgressAnimation()
        {
            breadCrumbBar.BeginAnimation(BreadcrumbBar.ProgressValueProperty, null);
        }

        /// <summary>
        /// Shows the edit icon when the store holds a bookmark for this provider, account and path,
        /// and the add icon otherwise. The content comparisons skip reassigning the content and
        /// tooltip when the right image is already shown.
        /// </summary>
        private void CheckIfIsInBookmarks()
        {
            bool o;
            if ((o = BookmarkServiceLocator.GetInstance().Contains(context.Provider.Name, context.Account.Name, breadCrumbBar.Path)) && addToBookmarksButton.Content != imageRemoveFromBookmarks)
            {
                addToBookmarksButton.Content = imageRemoveFromBookmarks;
                addToBookmarksButton.ToolTip = Localizer.GetInstance().GetString("EDITBOOKMARK");
            }
            else if (!o && addToBookmarksButton.Content != imageAddToBookmarks)
            {
                addToBookmarksButton.Content = imageAddToBookmarks;
                addToBookmarksButton.ToolTip = Localizer.GetInstance().GetString("ADDTOBOOKMARKS");
            }
        }

        /// <summary>
        /// Starts the progress animation and raises UpRequested. Nothing in this class stops the
        /// animation; StopProgressAnimation has to be called from outside.
        /// </summary>
        private void SynchronizeButton_Click(object sender, RoutedEventArgs e)
        {
            StartProgressAnimation();
            if (UpRequested != null)
                UpRequested();
        }

        private void ApplyStatsEvent(object sender, ApplyPropertiesEventArgs e)
        {
            if (e.Image == null)
                e.Image = defaultImage;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (BackRequested != null)
                BackRequested();
        }

        /// <summary>
        /// On opening a drop-down, its items are rebuilt only when the folder's loaded subfolder
        /// count differs from the number of items shown. While SubDirectories is still null,
        /// nothing is reloaded here.
        /// </summary>
        private void RibarItemdrop(object sender, BreadcrumbItemEventArgs e)
        {
            BreadcrumbItem item = e.Item;
            // The root crumb carries its folder in Tag; the other crumbs carry theirs as Data.
            var folder = item.Tag != null ? (ICloudFolder)item.Tag : (ICloudFolder)item.Data;
            if (folder.SubDirectories != null && folder.SubDirectories.Count != item.Items.Count)
            {
                item.Items.Clear();
                RibarPopulateItems(sender, e);
            }
        }

        /// <summary>
        /// Changes that leave no crumb selected are ignored. Otherwise FolderSelected receives the
        /// selected folder, null and true, and the bookmark icon is updated for the new path.
        /// </summary>
        private void BreadcrumbBarPathChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            if (breadCrumbBar.SelectedBreadcrumb == null)
                return;

            var selectedFolder = breadCrumbBar.SelectedBreadcrumb.Tag != null ? (ICloudFolder)breadCrumbBar.SelectedBreadcrumb.Tag : (ICloudFolder)breadCrumbBar.SelectedBreadcrumb.Data;

            if (FolderSelected != null)
                FolderSelected(selectedFolder, null, true);


            CheckIfIsInBookmarks();
        }

        /// <summary>
        /// The root's children are the provider roots placed there by the constructor or the Path
        /// setter, so the root is marked handled without loading anything.
        /// </summary>
        private void RibarPopulateItems(object sender, BreadcrumbItemEventArgs e)
        {
            BreadcrumbItem item = e.Item;
            if (item.IsRoot)
            {
                e.Handled = true;
                return;
            }
            // Every non-root crumb gets the provider's 16-pixel folder icon each time it is
            // populated.
            item.Image = AppInfo.GetImageSourceFromBitmap((System.Drawing.Bitmap)FolderIconProvider.GetIcon(context.Provider, 16));

            var folder = item.Tag != null ? (ICloudFolder)item.Tag : (ICloudFolder)item.Data;
            if (folder.SubDirectories == null)
            {
                // If Refresh returns false, the handler returns without setting Handled and
                // without touching the crumb's items.
                if (!folder.Refresh())
                    return;
            }
            try
            {
                // Items are cleared only after SubDirectories has been copied, and the crumb is
                // refilled from that copy.
                var l = new List<ICloudFolder>(folder.SubDirectories);
                item.Items.Clear();
                foreach (var t in l)
                    item.Items.Add(t);
            }
            catch 
            {
            }
            e.Handled = true;

        }

        private void ForwardButton_Click(object sender, RoutedEventArgs e)
        {
            if (ForwardRequested != null)
                ForwardRequested();
        }

        /// <summary>
        /// Opens the edit dialog with the bookmark looked up for the current provider, account and
        /// path. OK saves the dialog's bookmark; any other result deletes the looked-up one. The
        /// icon is updated from the store before the form is disposed.
        /// </summary>
        private void AddToBookmarksButton_Click(object sender, RoutedEventArgs e)
        {
            Bookmark bookmark = BookmarkServiceLocator.GetInstance().GetByParameters(context.Provider.Name, context.Account.Name, breadCrumbBar.Path);
            EditBookmarkForm formAddBookmark = new EditBookmarkForm(bookmark);
            if (formAddBookmark.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                BookmarkServiceLocator.GetInstance().SaveBookMark(formAddBookmark.GetBookmark());
            }
            else
            {
                BookmarkServiceLocator.GetInstance().DeleteBookmark(bookmark);
            }
            CheckIfIsInBookmarks();
            formAddBookmark.Dispose();
        }
    }
}
