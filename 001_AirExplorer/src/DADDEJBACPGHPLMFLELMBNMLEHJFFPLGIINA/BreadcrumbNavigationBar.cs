/*
 * Wraps an Odyssey BreadcrumbBar that shows a tree of FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE nodes,
 * and adds back, forward and refresh buttons to it. The constructor builds the root segment from
 * the first node in roots and its direct children. Deeper drop-downs are filled lazily by
 * OnPopulateItems, when the bar asks for them or a drop-down opens. Path changes, except those
 * made through the Path setter, become ItemSelected with the selected node, and button clicks
 * become BackRequested, ForwardRequested and RefreshRequested. The owner decides what navigation
 * means, toggles the arrows with SetBackEnabled and SetForwardEnabled, and ends the refresh
 * animation with StopProgress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Odyssey;
using Odyssey.Controls;
using CloudClient.Properties;
using ZALRIZO;
using BreadcrumbNavigationStateEventHandler = ZALRIZO.JCNAPCBKAADCLBFIPACGDIHBHJDHMKGHBDNN;



namespace DADDEJBACPGHPLMFLELMBNMLEHJFFPLGIINA
{
    using System.Windows.Media.Animation;
    using BreadcrumbSelectionEventHandler = ANLEMNIJEIHEMLDIFBENINKKENFKGGELIMMM;

    internal class BreadcrumbNavigationBar
    {
        /// <summary>
        /// Created once in the constructor and never replaced. Every member except OnPathChanged
        /// uses it without a null check.
        /// </summary>
        private BreadcrumbBar breadcrumbBar;
        private Button forwardButton;
        private Button backButton;
        /// <summary>
        /// The two images are kept as fields so that SetBackEnabled and SetForwardEnabled can dim
        /// them, not only the buttons that hold them.
        /// </summary>
        private Image backImage;
        private Image forwardImage;
        /// <summary>
        /// Backing delegates for the four events. Each stays null while no handler is attached, and
        /// the click and path handlers test for null before invoking.
        /// </summary>
        private BreadcrumbSelectionEventHandler itemSelected;
        private BreadcrumbNavigationStateEventHandler refreshRequested;
        private BreadcrumbNavigationStateEventHandler backRequested;
        private BreadcrumbNavigationStateEventHandler forwardRequested;

        /// <summary>
        /// The class builds the control but never places it in a visual tree, so the owner hosts
        /// the returned bar itself.
        /// </summary>
        public BreadcrumbBar GetBreadcrumbBar()
        {
            return breadcrumbBar;
        }

        public string Path
        {
            get
            {
                return breadcrumbBar.Path;
            }
            // The handler is detached around the assignment, so a PathChanged raised while the
            // value is set does not reach OnPathChanged and no ItemSelected fires. SetPath, by
            // contrast, leaves the handler attached.
            set
            {
                breadcrumbBar.PathChanged -= new RoutedPropertyChangedEventHandler<string>(OnPathChanged);
                breadcrumbBar.Path = value;
                breadcrumbBar.PathChanged += new RoutedPropertyChangedEventHandler<string>(OnPathChanged);
            }
        }

        public bool IsForwardEnabled()
        {
            return forwardButton.IsEnabled;
        }
        /// <summary>
        /// An opacity of 0.3 dims the arrow icon as the visual cue for a disabled button, and 1
        /// restores it. The same pattern applies to SetBackEnabled.
        /// </summary>
        public void SetForwardEnabled(bool enabled)
        {
            forwardButton.IsEnabled = enabled;
            forwardImage.Opacity = enabled ? 1f : 0.3f;
        }

        public bool IsBackEnabled()
        {
            return backButton.IsEnabled;
        }
        public void SetBackEnabled(bool enabled)
        {
            backButton.IsEnabled = enabled;
            backImage.Opacity = enabled ? 1f : 0.3f;
        }



        public event BreadcrumbSelectionEventHandler ItemSelected
        {
            // Lock-free subscription: the combined delegate is stored only if the field still
            // holds the value read. If another thread changed it meanwhile, CompareExchange
            // returns that newer value and the loop retries with it, so no concurrent add or
            // remove is lost. The comparison is by reference.
            add
            {
                BreadcrumbSelectionEventHandler current = itemSelected;
                BreadcrumbSelectionEventHandler previous;
                do
                {
                    previous = current;
                    BreadcrumbSelectionEventHandler combined = (BreadcrumbSelectionEventHandler)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref itemSelected, combined, previous);

                }
                while ((object)current != (object)previous);
            }
            // Same compare-and-retry loop as add. Delegate.Remove leaves the list unchanged when
            // the handler is absent and yields null when the last handler is removed, which turns
            // the null checks at the raise sites back on.
            remove
            {
                BreadcrumbSelectionEventHandler current = itemSelected;
                BreadcrumbSelectionEventHandler previous;
                do
                {
                    previous = current;
                    BreadcrumbSelectionEventHandler combined = (BreadcrumbSelectionEventHandler)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref itemSelected, combined, previous);

                }
                while ((object)current != (object)previous);
            }
        }
        public event BreadcrumbNavigationStateEventHandler RefreshRequested
        {
            add
            {
                BreadcrumbNavigationStateEventHandler current = refreshRequested;
                BreadcrumbNavigationStateEventHandler previous;
                do
                {
                    previous = current;
                    BreadcrumbNavigationStateEventHandler combined = (BreadcrumbNavigationStateEventHandler)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref refreshRequested, combined, previous);

                }
                while ((object)current != (object)previous);
            }
            remove
            {
                BreadcrumbNavigationStateEventHandler current = refreshRequested;
                BreadcrumbNavigationStateEventHandler previous;
                do
                {
                    previous = current;
                    BreadcrumbNavigationStateEventHandler combined = (BreadcrumbNavigationStateEventHandler)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref refreshRequested, combined, previous);

                }
                while ((object)current != (object)previous);
            }
        }
        public event BreadcrumbNavigationStateEventHandler BackRequested
        {
            add
            {
                BreadcrumbNavigationStateEventHandler current = backRequested;
                BreadcrumbNavigationStateEventHandler previous;
                do
                {
                    previous = current;
                    BreadcrumbNavigationStateEventHandler combined = (BreadcrumbNavigationStateEventHandler)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref backRequested, combined, previous);

                }
                while ((object)current != (object)previous);
            }
            remove
            {
                BreadcrumbNavigationStateEventHandler current = backRequested;
                BreadcrumbNavigationStateEventHandler previous;
                do
                {
                    previous = current;
                    BreadcrumbNavigationStateEventHandler combined = (BreadcrumbNavigationStateEventHandler)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref backRequested, combined, previous);

                }
                while ((object)current != (object)previous);
            }
        }
        public event BreadcrumbNavigationStateEventHandler ForwardRequested
        {
            add
            {
                BreadcrumbNavigationStateEventHandler current = forwardRequested;
                BreadcrumbNavigationStateEventHandler previous;
                do
                {
                    previous = current;
                    BreadcrumbNavigationStateEventHandler combined = (BreadcrumbNavigationStateEventHandler)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref forwardRequested, combined, previous);

                }
                while ((object)current != (object)previous);
            }
            remove
            {
                BreadcrumbNavigationStateEventHandler current = forwardRequested;
                BreadcrumbNavigationStateEventHandler previous;
                do
                {
                    previous = current;
                    BreadcrumbNavigationStateEventHandler combined = (BreadcrumbNavigationStateEventHandler)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref forwardRequested, combined, previous);

                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Unlike the Path setter, this keeps OnPathChanged attached, so a path set here is
        /// reported through ItemSelected if the bar raises PathChanged.
        /// </summary>
        public void SetPath(string path)
        {
            breadcrumbBar.Path = path;
        }

        public BreadcrumbNavigationBar(List<FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE> roots, string path)
        {
            // Runs before any control is built.
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();

            // Initialize DataTemplate
            DataTemplate comboTemplate = new DataTemplate();
            comboTemplate.DataType = typeof(FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE);

            // Create UI layout.
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(StackPanel));
            factory.Name = "myComboFactory";
            factory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            FrameworkElementFactory myComboStackPanelItem =
                new FrameworkElementFactory(typeof(TextBlock));
            myComboStackPanelItem.SetBinding(
                TextBlock.TextProperty,
                new Binding("Name"));
            factory.AppendChild(myComboStackPanelItem);
            comboTemplate.VisualTree = factory;
            comboTemplate.Seal();

            // Only roots[0] is used, so an empty list throws here. Its children become
            // BreadcrumbItems with Tag set to the node, and OnPopulateItems and OnPathChanged read
            // the node from that Tag.
            breadcrumbBar = new BreadcrumbBar();
            BreadcrumbItem rootItem = new BreadcrumbItem();
            rootItem.Header = roots[0].Name;
            rootItem.Tag = roots[0];
            rootItem.Image = roots[0].ImageSrc;
            for (int i = 0; i < roots[0].EGCINCMOHBFODDBIMBOFELNBPOFPNBDECEHN().Count; i++)
            {
                BreadcrumbItem breadcrumbItem = new BreadcrumbItem();
                breadcrumbItem.Header = roots[0].EGCINCMOHBFODDBIMBOFELNBPOFPNBDECEHN()[i].Name;
                breadcrumbItem.Tag = roots[0].EGCINCMOHBFODDBIMBOFELNBPOFPNBDECEHN()[i];
                breadcrumbItem.Image = roots[0].EGCINCMOHBFODDBIMBOFELNBPOFPNBDECEHN()[i].ImageSrc;
                rootItem.Items.Add(breadcrumbItem);
            }
            breadcrumbBar.Root = rootItem;
            // TraceBinding supplies the text of each path segment and ImageBinding its icon, both
            // read from the node's Name and ImageSrc.
            breadcrumbBar.TraceBinding = new Binding("Name");
            breadcrumbBar.ImageBinding = new Binding("ImageSrc");
            breadcrumbBar.PopulateItems += new BreadcrumbItemEventHandler(OnPopulateItems);
            breadcrumbBar.BreadcrumbItemDropDownOpened += new BreadcrumbItemEventHandler(OnDropDownOpened);
            // PathChanged is subscribed before the initial Path is assigned. Inside the
            // constructor no ItemSelected handler can be attached yet, so the initial path
            // notifies nobody.
            breadcrumbBar.PathChanged += new RoutedPropertyChangedEventHandler<string>(OnPathChanged);
            breadcrumbBar.BreadcrumbItemTemplate = comboTemplate;
            breadcrumbBar.Path = path;

            // Segments in Path are separated by a backslash, for example a path like
            // root\folder\sub.
            breadcrumbBar.SeparatorString = "\\";

            Image image = new Image();
            image.Source = ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.APNJFFEBPALJICADDJDDLPFPODFKPHFNPDNM(Resources.OEILIFAHJHHBHIJFNPJIPFPDFKBGJPHIHEID());
            image.Stretch = Stretch.None;

            Button adoButton = new Button();
            adoButton.Content = image;
            adoButton.Name = "Button";
            adoButton.Click += new RoutedEventHandler(OnRefreshClick);

            forwardImage = new Image();
            forwardImage.Source = ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.APNJFFEBPALJICADDJDDLPFPODFKPHFNPDNM(Resources.DINMPFDCMAFGOCOGBHAOHKONPGLANAJDNPJI());
            forwardImage.Stretch = Stretch.None;
            forwardButton = new Button();
            forwardButton.Content = forwardImage;
            forwardButton.Click += new RoutedEventHandler(OnForwardClick);

            backImage = new Image();
            backImage.Source = ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.APNJFFEBPALJICADDJDDLPFPODFKPHFNPDNM(Resources.ILPIBHODFHIGJNOJLMCHFIFCCKJCJJOPLIMJ());
            backImage.Stretch = Stretch.None;
            backButton = new Button();
            backButton.Content = backImage;
            backButton.Click += new RoutedEventHandler(OnBackClick);


            // Both arrows start disabled and dimmed until the owner enables them.
            SetForwardEnabled(false);
            SetBackEnabled(false);

            // The refresh button goes into Buttons, and back then forward into ButtonsBefore, in
            // that order.
            breadcrumbBar.Buttons.Add(adoButton);
            breadcrumbBar.ButtonsBefore.Add(backButton);
            breadcrumbBar.ButtonsBefore.Add(forwardButton);
        }

        /// <summary>
        /// The progress animation starts before the event is raised and is not stopped here. The
        /// owner must call StopProgress when the refresh completes.
        /// </summary>
        private void OnRefreshClick(object sender, RoutedEventArgs args)
        {
            StartProgress();
            if (refreshRequested != null)
            {
                refreshRequested();
            }
        }

        private void OnDropDownOpened(object sender, BreadcrumbItemEventArgs args)
        {
            BreadcrumbItem breadcrumbItem = args.Item;
            // The node is read here but not used; the drop-down of any segment but the root is
            // rebuilt by clearing the items and populating them again, so subfolders added since
            // the last opening appear.
            FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE node = breadcrumbItem.Tag == null ? (FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE)breadcrumbItem.Data : (FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE)breadcrumbItem.Tag;
            // The root is not cleared because its items come only from the constructor.
            // OnPopulateItems skips the root, so clearing it would leave the root drop-down empty.
            if (!breadcrumbItem.IsRoot)
            {
                breadcrumbItem.Items.Clear();
            }
            OnPopulateItems(sender, args);
        }

        private void OnPathChanged(object sender, RoutedPropertyChangedEventArgs<string> args)
        {
            // Nothing is raised while no breadcrumb is selected.
            if (breadcrumbBar != null && breadcrumbBar.SelectedBreadcrumb != null)
            {
                // Items built in the constructor carry the node in Tag. Nodes added by
                // OnPopulateItems are read from Data, so both kinds resolve to the same node type.
                FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE selectedNode = breadcrumbBar.SelectedBreadcrumb.Tag != null
                    ? (FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE)breadcrumbBar.SelectedBreadcrumb.Tag
                    : (FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE)breadcrumbBar.SelectedBreadcrumb.Data;
                if (itemSelected != null)
                {
                    itemSelected(selectedNode);
                }

            }
        }

        /// <summary>
        /// Children are added as the node objects themselves, not as BreadcrumbItems, and the bar
        /// renders them with the template set in the constructor.
        /// </summary>
        private void OnPopulateItems(object sender, BreadcrumbItemEventArgs args)
        {
            BreadcrumbItem breadcrumbItem = args.Item;
            if (breadcrumbItem.IsRoot)
            {
                return;
            }
            FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE node = breadcrumbItem.Tag == null ? (FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE)breadcrumbItem.Data : (FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE)breadcrumbItem.Tag;
            // A null child list adds nothing, but the event is still marked handled.
            if (node.EGCINCMOHBFODDBIMBOFELNBPOFPNBDECEHN() != null)
            {
                foreach (FMGLDALDNDFHNDEBNBFNGFKNJDPBAAIJDBKE item in node.EGCINCMOHBFODDBIMBOFELNBPOFPNBDECEHN())
                {
                    // The Contains check keeps a node from being listed twice when population runs
                    // again without a prior Clear.
                    if (!breadcrumbItem.Items.Contains(item))
                    {
                        breadcrumbItem.Items.Add(item);
                    }
                }
            }
            // Marking the event handled stops it from routing further once this class has filled
            // the items.
            args.Handled = true;
        }

        public void StartProgress()
        {
            // Animates ProgressValue from its current value to 100 over 2500 ms. A
            // DecelerationRatio of 0.8 spends the last 80% of that time (2000 ms) slowing down, so
            // the bar fills quickly at first and then creeps.
            DoubleAnimation doubleAnimation = new DoubleAnimation(100.0, new Duration(new TimeSpan(0, 0, 0, 0, 2500)));
            doubleAnimation.DecelerationRatio = 0.800000011920929;
            // SnapshotAndReplace takes the current animated value as the start and replaces any
            // running animation. A second refresh click therefore restarts from where the bar is,
            // not from zero.
            breadcrumbBar.BeginAnimation(BreadcrumbBar.ProgressValueProperty, doubleAnimation, HandoffBehavior.SnapshotAndReplace);
        }

        public void StopProgress()
        {
            // Passing null removes the animation from ProgressValue, so the property returns to
            // its non-animated value.
            breadcrumbBar.BeginAnimation(BreadcrumbBar.ProgressValueProperty, null);
        }

        /// <summary>
        /// The click only raises ForwardRequested. Moving to another path and re-enabling the
        /// arrows are left to the handlers.
        /// </summary>
        private void OnForwardClick(object sender, RoutedEventArgs args)
        {
            if (forwardRequested != null)
            {
                forwardRequested();
            }
        }

        private void OnBackClick(object sender, RoutedEventArgs args)
        {
            if (backRequested != null)
            {
                backRequested();
            }
        }


    }
}
