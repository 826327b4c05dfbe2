// Stand-in for the Odyssey BreadcrumbBar (Odyssey.Controls, a WPF control), which no package
// registry serves. Only the members the program calls. Like the original it is a WPF element (the
// program builds WPF buttons, templates and animations for it and hosts it in an ElementHost):
// the buttons of ButtonsBefore, the crumbs of the current Path, the buttons of Buttons, and a
// progress fill behind the crumbs that follows ProgressValueProperty.
// Path is the trace of each crumb below the root, joined by SeparatorString; a crumb's trace is
// its Header, or TraceBinding's property of its data item. Resolving a path raises PopulateItems
// for each crumb whose children are searched; children that are data items get a crumb of their
// own (Data = the item, image from ImageBinding, then ApplyProperties). SelectedBreadcrumb is the
// last crumb when the whole path resolves, else null. Clicking a crumb goes to it; its arrow
// raises BreadcrumbItemDropDownOpened (not for the root, whose children the owner keeps) and
// lists its children (shown through BreadcrumbItemTemplate) to go to one. A change of Path raises
// PathChanged.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace Odyssey.Controls
{
    public delegate void BreadcrumbItemEventHandler(object sender, BreadcrumbItemEventArgs e);

    public delegate void ApplyPropertiesEventHandler(object sender, ApplyPropertiesEventArgs e);

    public class BreadcrumbItemEventArgs : EventArgs
    {
        public BreadcrumbItemEventArgs(BreadcrumbItem item)
        {
            Item = item;
        }

        public BreadcrumbItem Item { get; private set; }

        public bool Handled { get; set; }
    }

    public class ApplyPropertiesEventArgs : EventArgs
    {
        public ApplyPropertiesEventArgs(BreadcrumbItem item, ImageSource image)
        {
            Item = item;
            Image = image;
        }

        public BreadcrumbItem Item { get; private set; }

        public ImageSource Image { get; set; }
    }

    public class BreadcrumbItem
    {
        // The crumbs made for data items of Items, kept so that a data item keeps its crumb when
        // the owner clears and refills Items.
        internal readonly Dictionary<object, BreadcrumbItem> DataItems = new Dictionary<object, BreadcrumbItem>();

        public BreadcrumbItem()
        {
            Items = new List<object>();
        }

        public object Header { get; set; }

        public ImageSource Image { get; set; }

        public object Tag { get; set; }

        public object Data { get; set; }

        public bool IsRoot { get; internal set; }

        public List<object> Items { get; private set; }
    }

    public class BreadcrumbBar : DockPanel
    {
        public static readonly DependencyProperty ProgressValueProperty = DependencyProperty.Register("ProgressValue", typeof(double), typeof(BreadcrumbBar),
            new PropertyMetadata(0d, (d, e) => ((BreadcrumbBar)d).progress.Value = (double)e.NewValue));

        private readonly StackPanel before = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly StackPanel after = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly StackPanel crumbs = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        private readonly ProgressBar progress = new ProgressBar { Minimum = 0, Maximum = 100, BorderThickness = new Thickness(0), Background = Brushes.White, Foreground = new SolidColorBrush(Color.FromRgb(188, 225, 255)) };
        private readonly List<BreadcrumbItem> trail = new List<BreadcrumbItem>();
        private string path = "";
        private string separator = "\\";
        private BreadcrumbItem root;

        public BreadcrumbBar()
        {
            Buttons = new ObservableCollection<ButtonBase>();
            ButtonsBefore = new ObservableCollection<ButtonBase>();
            Buttons.CollectionChanged += (s, e) => Fill(after, Buttons);
            ButtonsBefore.CollectionChanged += (s, e) => Fill(before, ButtonsBefore);
            SetDock(before, Dock.Left);
            SetDock(after, Dock.Right);
            Grid middle = new Grid();
            middle.Children.Add(progress);
            middle.Children.Add(crumbs);
            Children.Add(before);
            Children.Add(after);
            Children.Add(middle);
            Background = Brushes.White;
        }

        public event RoutedPropertyChangedEventHandler<string> PathChanged;

        public event BreadcrumbItemEventHandler PopulateItems;

        public event BreadcrumbItemEventHandler BreadcrumbItemDropDownOpened;

        public event ApplyPropertiesEventHandler ApplyProperties;

        public ObservableCollection<ButtonBase> Buttons { get; private set; }

        public ObservableCollection<ButtonBase> ButtonsBefore { get; private set; }

        public BindingBase TraceBinding { get; set; }

        public BindingBase ImageBinding { get; set; }

        public DataTemplate BreadcrumbItemTemplate { get; set; }

        public BreadcrumbItem SelectedBreadcrumb { get; private set; }

        public BreadcrumbItem RootItem
        {
            get { return root; }
        }

        public object Root
        {
            get { return root; }
            set
            {
                root = value as BreadcrumbItem ?? NewDataItem(value);
                root.IsRoot = true;
                Resolve();
            }
        }

        public string SeparatorString
        {
            get { return separator; }
            set
            {
                separator = value;
                Resolve();
            }
        }

        public string Path
        {
            get { return path; }
            set
            {
                string oldPath = path;
                path = value ?? "";
                Resolve();
                if (oldPath != path && PathChanged != null)
                {
                    PathChanged(this, new RoutedPropertyChangedEventArgs<string>(oldPath, path));
                }
            }
        }

        public string GetDisplayPath()
        {
            return string.Join(separator, trail.Skip(1).Select(Trace));
        }

        private void Resolve()
        {
            trail.Clear();
            SelectedBreadcrumb = null;
            if (root != null)
            {
                BreadcrumbItem current = root;
                trail.Add(current);
                foreach (string segment in path.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Populate(current);
                    current = Child(current, segment);
                    if (current == null)
                    {
                        break;
                    }
                    trail.Add(current);
                }
                if (current != null)
                {
                    SelectedBreadcrumb = current;
                }
            }
            ShowTrail();
        }

        private void Populate(BreadcrumbItem item)
        {
            if (PopulateItems != null)
            {
                PopulateItems(this, new BreadcrumbItemEventArgs(item));
            }
        }

        private BreadcrumbItem Child(BreadcrumbItem parent, string trace)
        {
            BreadcrumbItem match = null;
            foreach (object entry in parent.Items.ToArray())
            {
                BreadcrumbItem item = ItemFor(parent, entry);
                if (Trace(item) == trace)
                {
                    return item;
                }
                if (match == null && string.Equals(Trace(item), trace, StringComparison.OrdinalIgnoreCase))
                {
                    match = item;
                }
            }
            return match;
        }

        private BreadcrumbItem ItemFor(BreadcrumbItem parent, object entry)
        {
            BreadcrumbItem item = entry as BreadcrumbItem;
            if (item == null && !parent.DataItems.TryGetValue(entry, out item))
            {
                item = NewDataItem(entry);
                parent.DataItems[entry] = item;
            }
            return item;
        }

        private BreadcrumbItem NewDataItem(object data)
        {
            BreadcrumbItem item = new BreadcrumbItem { Data = data, Header = Convert.ToString(Evaluate(TraceBinding, data)), Image = Evaluate(ImageBinding, data) as ImageSource };
            ApplyPropertiesEventArgs args = new ApplyPropertiesEventArgs(item, item.Image);
            if (ApplyProperties != null)
            {
                ApplyProperties(this, args);
            }
            item.Image = args.Image;
            return item;
        }

        // A binding's path is read as a chain of property names of the data item.
        private static object Evaluate(BindingBase binding, object data)
        {
            Binding plain = binding as Binding;
            if (plain == null || plain.Path == null || string.IsNullOrEmpty(plain.Path.Path))
            {
                return data;
            }
            foreach (string name in plain.Path.Path.Split('.'))
            {
                data = data == null || data.GetType().GetProperty(name) == null ? null : data.GetType().GetProperty(name).GetValue(data, null);
            }
            return data;
        }

        private static string Trace(BreadcrumbItem item)
        {
            return Convert.ToString(item.Header);
        }

        private string PathTo(int depth, BreadcrumbItem child)
        {
            IEnumerable<string> traces = trail.Take(depth + 1).Skip(1).Select(Trace);
            return string.Join(separator, child == null ? traces : traces.Concat(new string[] { Trace(child) }));
        }

        private void ShowTrail()
        {
            crumbs.Children.Clear();
            for (int i = 0; i < trail.Count; i++)
            {
                BreadcrumbItem item = trail[i];
                int depth = i;
                StackPanel content = new StackPanel { Orientation = Orientation.Horizontal };
                if (item.Image != null)
                {
                    content.Children.Add(new Image { Source = item.Image, Width = 16, Height = 16, Margin = new Thickness(0, 0, 3, 0) });
                }
                content.Children.Add(new TextBlock { Text = Trace(item), VerticalAlignment = VerticalAlignment.Center });
                Button crumb = new Button { Content = content, Background = Brushes.Transparent, BorderThickness = new Thickness(0), Padding = new Thickness(3, 1, 3, 1) };
                crumb.Click += (s, e) => Path = PathTo(depth, null);
                Button arrow = new Button { Content = "\u203A", Background = Brushes.Transparent, BorderThickness = new Thickness(0), Padding = new Thickness(3, 1, 3, 1) };
                arrow.Click += (s, e) => ShowDropDown(arrow, item, depth);
                crumbs.Children.Add(crumb);
                crumbs.Children.Add(arrow);
            }
        }

        private void ShowDropDown(Button arrow, BreadcrumbItem item, int depth)
        {
            if (!item.IsRoot && BreadcrumbItemDropDownOpened != null)
            {
                BreadcrumbItemDropDownOpened(this, new BreadcrumbItemEventArgs(item));
            }
            if (item.Items.Count == 0)
            {
                Populate(item);
            }
            ContextMenu menu = new ContextMenu { PlacementTarget = arrow, Placement = PlacementMode.Bottom };
            foreach (object entry in item.Items.ToArray())
            {
                BreadcrumbItem child = ItemFor(item, entry);
                MenuItem menuItem = new MenuItem();
                if (child.Data != null && BreadcrumbItemTemplate != null)
                {
                    menuItem.Header = child.Data;
                    menuItem.HeaderTemplate = BreadcrumbItemTemplate;
                }
                else
                {
                    menuItem.Header = Trace(child);
                }
                if (child.Image != null)
                {
                    menuItem.Icon = new Image { Source = child.Image, Width = 16, Height = 16 };
                }
                menuItem.Click += (s, e) => Path = PathTo(depth, child);
                menu.Items.Add(menuItem);
            }
            menu.IsOpen = true;
        }

        private static void Fill(StackPanel panel, IEnumerable<ButtonBase> buttons)
        {
            panel.Children.Clear();
            foreach (ButtonBase button in buttons.Distinct())
            {
                panel.Children.Add(button);
            }
        }
    }
}
