/*
 * Wraps an Odyssey BreadcrumbBar so it can browse one cloud account's folder tree, and adds back,
 * forward and refresh buttons whose clicks are passed on as events. The constructor builds a root
 * item whose fixed drop-down lists the account's root folders. It also installs a template that
 * shows each folder by its Name and hooks the bar's events. Child items load on demand: opening a
 * drop-down or a populate request copies the folder's SubDirectories into the item, calling
 * Refresh first when they are not loaded yet. Path changes made through the bar raise
 * FolderSelected with the selected breadcrumb's folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CloudClient.Model;
using CloudClient.Properties;
using Odyssey.Controls;

using Image = System.Windows.Controls.Image;

namespace CloudClient.GUI
{
    internal class KBreadcrumbBar
    {
        #region Member Variables
        /// <summary>
        /// Owns the root item, the crumb items and the three buttons created in the constructor.
        /// </summary>
        private Odyssey.Controls.BreadcrumbBar _breadcrumbBar;
        private Button _forwardButton;
        private Button _backButton;
        private Image _backImage;
        private Image _forwardImage;
        private CloudAccount _account;

        #endregion

        #region Public APIs

        public event FolderSelectedEventHandler FolderSelected;
        public event NavigationButtonEventHandler RefreshClicked;
        public event NavigationButtonEventHandler BackClicked;
        public event NavigationButtonEventHandler ForwardClicked;

        public Odyssey.Controls.BreadcrumbBar BreadcrumbBar
        {
            get
            {
                return _breadcrumbBar;
            }
        }

        /// <summary>
        /// The setter detaches PathChanged around the assignment, so setting the path here never
        /// raises FolderSelected; SetPath assigns without detaching and so can raise it.
        /// </summary>
        public string Path
        {
            get
            {
                return _breadcrumbBar.Path;
            }
            set
            {
                _breadcrumbBar.PathChanged -= BreadcrumbBar_PathChanged;
                _breadcrumbBar.Path = value;
                _breadcrumbBar.PathChanged += BreadcrumbBar_PathChanged;
            }
        }

        /// <summary>
        /// Disabling also dims the button's icon to 0.3 opacity, and enabling restores full
        /// opacity.
        /// </summary>
        public bool ForwardEnabled
        {
            get
            {
                return _forwardButton.IsEnabled;
            }
            set
            {
                _forwardButton.IsEnabled = value;
                _forwardImage.Opacity = value ? 1f : 0.3f;
            }
        }

        public bool BackEnabled
        {
            get
            {
                return _backButton.IsEnabled;
            }
            set
            {
                _backButton.IsEnabled = value;
                _backImage.Opacity = value ? 1f : 0.3f;
            }
        }

        public void SetPath(string path)
        {
            _breadcrumbBar.Path = path;
        }

        /// <summary>
        /// roots must hold at least one folder because roots[0] is read unguarded; an empty list
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public KBreadcrumbBar(List<ICloudFolder> roots, string path, CloudAccount account)
        {
            _account = account;

            // Subfolders are added to items as plain ICloudFolder objects, so this template
            // renders each one as a horizontal panel holding its Name.
            DataTemplate template = new DataTemplate();
            template.DataType = typeof(ICloudFolder);
            FrameworkElementFactory panelFactory = new FrameworkElementFactory(typeof(StackPanel));
            panelFactory.Name = "myComboFactory";
            panelFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            FrameworkElementFactory textFactory = new FrameworkElementFactory(typeof(TextBlock));
            textFactory.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            panelFactory.AppendChild(textFactory);
            template.VisualTree = panelFactory;
            template.Seal();

            _breadcrumbBar = new Odyssey.Controls.BreadcrumbBar();

            // The root's Tag is the first root folder, so selecting the root item itself selects
            // roots[0].
            BreadcrumbItem rootItem = new BreadcrumbItem();
            rootItem.Header = _account.Provider.Name;
            rootItem.Tag = roots[0];
            rootItem.Image = ImageHelper.ToImageSource((Bitmap)_account.Provider.Icon16x16);
            // Every root folder, including roots[0], becomes a child of the root item; these
            // children stay fixed because the populate and drop-down handlers skip the root.
            for (int i = 0; i < roots.Count; i++)
            {
                BreadcrumbItem item = new BreadcrumbItem();
                item.Header = roots[i].Name;
                item.Tag = roots[i];
                item.Image = ImageHelper.ToImageSource((Bitmap)_account.Provider.Icon16x16);
                rootItem.Items.Add(item);
            }

            _breadcrumbBar.Root = rootItem;
            _breadcrumbBar.TraceBinding = new Binding("Name");
            _breadcrumbBar.PopulateItems += BreadcrumbBar_PopulateItems;
            _breadcrumbBar.BreadcrumbItemDropDownOpened += BreadcrumbBar_BreadcrumbItemDropDownOpened;
            _breadcrumbBar.PathChanged += BreadcrumbBar_PathChanged;
            _breadcrumbBar.ApplyProperties += BreadcrumbBar_ApplyProperties;
            _breadcrumbBar.BreadcrumbItemTemplate = template;
            // The path is assigned after PathChanged is hooked, but no caller can have subscribed
            // to FolderSelected yet, so nothing is raised during construction.
            _breadcrumbBar.Path = path;
            _breadcrumbBar.SeparatorString = "/";

            Image refreshImage = new Image();
            refreshImage.Source = ImageHelper.ToImageSource(Resources.Refresh);
            refreshImage.Stretch = Stretch.None;
            Button refreshButton = new Button();
            refreshButton.Content = refreshImage;
            refreshButton.Name = "Button";
            refreshButton.Click += RefreshButton_Click;
            _breadcrumbBar.Buttons.Add(refreshButton);

            _forwardImage = new Image();
            _forwardImage.Source = ImageHelper.ToImageSource(Resources.Forward);
            _forwardImage.Stretch = Stretch.None;
            _forwardButton = new Button();
            _forwardButton.Content = _forwardImage;
            _forwardButton.Click += ForwardButton_Click;

            _backImage = new Image();
            _backImage.Source = ImageHelper.ToImageSource(Resources.Back);
            _backImage.Stretch = Stretch.None;
            _backButton = new Button();
            _backButton.Content = _backImage;
            _backButton.Click += BackButton_Click;

            // Going through the properties dims both icons as well; the caller enables the buttons
            // once history exists.
            ForwardEnabled = false;
            BackEnabled = false;

            // Back is added before forward, which sets their left-to-right order.
            _breadcrumbBar.ButtonsBefore.Add(_backButton);
            _breadcrumbBar.ButtonsBefore.Add(_forwardButton);
        }

        public void StartProgress()
        {
            // Animates ProgressValue to 100 over 2.5 seconds, slowing toward the end;
            // SnapshotAndReplace restarts a running animation from its current value when refresh
            // is clicked again.
            DoubleAnimation animation = new DoubleAnimation(100d, new Duration(new TimeSpan(0, 0, 0, 0, 2500)));
            animation.DecelerationRatio = 0.800000011920929;
            _breadcrumbBar.BeginAnimation(Odyssey.Controls.BreadcrumbBar.ProgressValueProperty, animation, HandoffBehavior.SnapshotAndReplace);
        }

        public void StopProgress()
        {
            // A null animation removes the running one, so ProgressValue returns to its base
            // value.
            _breadcrumbBar.BeginAnimation(Odyssey.Controls.BreadcrumbBar.ProgressValueProperty, null);
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Every item gets the shell icon of the system temp folder, whichever folder it stands
        /// for; a new ShellItem is built on each call.
        /// </summary>
        private void BreadcrumbBar_ApplyProperties(object sender, ApplyPropertiesEventArgs e)
        {
            ShellObjects.ShellItem shellItem = new ShellObjects.ShellItem(System.IO.Path.GetTempPath(), (ShellObjects.ShellItem)null);
            e.Image = shellItem.ImageSrc;
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Progress starts before subscribers run; ending it through StopProgress is left to
            // the caller.
            StartProgress();
            if (RefreshClicked != null)
            {
                RefreshClicked();
            }
        }

        private void BreadcrumbBar_BreadcrumbItemDropDownOpened(object sender, BreadcrumbItemEventArgs e)
        {
            BreadcrumbItem item = e.Item;
            // Items built from roots carry their folder in Tag, while items generated from
            // subfolder data carry it in Data.
            ICloudFolder folder = item.Tag != null ? (ICloudFolder)item.Tag : (ICloudFolder)item.Data;
            // Clearing first makes each opening reload the current subfolders instead of keeping a
            // stale list; the root keeps its fixed list of roots.
            if (!item.IsRoot)
            {
                item.Items.Clear();
            }
            BreadcrumbBar_PopulateItems(sender, e);
        }

        private void BreadcrumbBar_PathChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            // Path changes that leave no breadcrumb selected raise nothing.
            if (_breadcrumbBar.SelectedBreadcrumb == null)
            {
                return;
            }

            ICloudFolder folder = _breadcrumbBar.SelectedBreadcrumb.Tag != null
                ? (ICloudFolder)_breadcrumbBar.SelectedBreadcrumb.Tag
                : (ICloudFolder)_breadcrumbBar.SelectedBreadcrumb.Data;
            if (FolderSelected != null)
            {
                // The folder goes out with null and true as the remaining arguments.
                FolderSelected(folder, null, true);
            }
        }

        private void BreadcrumbBar_PopulateItems(object sender, BreadcrumbItemEventArgs e)
        {
            BreadcrumbItem item = e.Item;
            // The root's children are the fixed root list from the constructor, so nothing is
            // loaded for it.
            if (item.IsRoot)
            {
                return;
            }

            ICloudFolder folder = item.Tag != null ? (ICloudFolder)item.Tag : (ICloudFolder)item.Data;
            // A null SubDirectories means the folder has not been loaded. If Refresh returns
            // false, the item is left as it was and e.Handled stays false.
            if (folder.SubDirectories == null && !folder.Refresh())
            {
                return;
            }

            try
            {
                // The loop runs over a snapshot of SubDirectories. The Contains check keeps a
                // repeated populate from adding the same folder twice. Any exception abandons the
                // remaining folders silently.
                List<ICloudFolder> subFolders = new List<ICloudFolder>(folder.SubDirectories);
                foreach (ICloudFolder subFolder in subFolders)
                {
                    if (!item.Items.Contains(subFolder))
                    {
                        item.Items.Add(subFolder);
                    }
                }
            }
            catch
            {
            }
            // Set even when the loop above failed part-way.
            e.Handled = true;
        }

        private void ForwardButton_Click(object sender, RoutedEventArgs e)
        {
            // Back and forward only signal the caller, which keeps the history and updates
            // BackEnabled and ForwardEnabled.
            if (ForwardClicked != null)
            {
                ForwardClicked();
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (BackClicked != null)
            {
                BackClicked();
            }
        }
        #endregion
    }
}
