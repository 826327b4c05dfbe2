using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Localization2;
using Microsoft.Win32.TaskScheduler;

// What the scheduled-task classes (Renci/Consumers/FormSchedule = the scheduler view,
// FormTaskEditor and AirExplorer/Annotations/ScheduledTaskControl = the task editor,
// Renci/Consumers/ScheduledTask = the task model) call and no file of the tree holds, written from those calls.

namespace Renci.Common
{
    /// <summary>A button that drops its menu (OrderStatus) below itself when clicked (the editor's account pickers).</summary>
    internal class ContextStrategy : Button
    {
        public ContextMenuStrip OrderStatus { get; set; }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (OrderStatus != null)
            {
                OrderStatus.Show(this, new Point(0, Height));
            }
        }
    }
}

namespace Renci.Schemes
{
    /// <summary>
    /// The editor's schedule dialog: one trigger, once, daily, weekly or at log on, starting at a date and time;
    /// a daily trigger repeats every N days, a weekly one every N weeks on the checked days.
    /// </summary>
    internal class ContainerObserverSchema : Form
    {
        readonly ComboBox comboBoxType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        readonly DateTimePicker pickerStart = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "g", Width = 160 };
        readonly NumericUpDown numericInterval = new NumericUpDown { Minimum = 1, Maximum = 365, Width = 60 };
        readonly CheckBox[] checkBoxDays = new CheckBox[7];
        readonly Button buttonOK = new Button { DialogResult = DialogResult.OK };
        readonly Button buttonCancel = new Button { DialogResult = DialogResult.Cancel };

        public Trigger Trigger { get; private set; }

        public ContainerObserverSchema(Trigger trigger, bool viewonly)
        {
            Text = Localizer.GetInstance().Translate("SCHEDULE");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(420, 190);
            comboBoxType.Items.AddRange(new object[] { TaskTriggerType.Time, TaskTriggerType.Daily, TaskTriggerType.Weekly, TaskTriggerType.Logon });
            comboBoxType.SelectedIndexChanged += (s, e) => UpdateControls();
            FlowLayoutPanel days = new FlowLayoutPanel { Width = 400, Height = 30 };
            for (int i = 0; i < 7; i++)
            {
                checkBoxDays[i] = new CheckBox { Text = ((DayOfWeek)i).ToString().Substring(0, 3), Width = 52, Tag = (DaysOfTheWeek)(1 << i) };
                days.Controls.Add(checkBoxDays[i]);
            }
            buttonOK.Text = Localizer.GetInstance().Translate("OK");
            buttonCancel.Text = Localizer.GetInstance().Translate("CANCEL");
            buttonOK.Click += ButtonOK_Click;
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[] { comboBoxType, pickerStart, numericInterval, days, buttonOK, buttonCancel });
            Controls.Add(panel);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;

            Trigger = trigger;
            comboBoxType.SelectedItem = trigger == null ? TaskTriggerType.Daily : trigger.TriggerType;
            pickerStart.Value = trigger == null ? DateTime.Today.AddHours(1) : trigger.StartBoundary;
            if (trigger is DailyTrigger daily)
                numericInterval.Value = daily.DaysInterval;
            if (trigger is WeeklyTrigger weekly)
            {
                numericInterval.Value = weekly.WeeksInterval;
                foreach (CheckBox box in checkBoxDays)
                    box.Checked = (weekly.DaysOfWeek & (DaysOfTheWeek)box.Tag) != 0;
            }
            panel.Enabled = !viewonly;
            buttonCancel.Enabled = true;
            UpdateControls();
        }

        void UpdateControls()
        {
            TaskTriggerType type = (TaskTriggerType)comboBoxType.SelectedItem;
            pickerStart.Enabled = type != TaskTriggerType.Logon;
            numericInterval.Enabled = type == TaskTriggerType.Daily || type == TaskTriggerType.Weekly;
            foreach (CheckBox box in checkBoxDays)
                box.Enabled = type == TaskTriggerType.Weekly;
        }

        /// <summary>Builds the trigger from the controls; a weekly trigger with no day checked keeps the dialog open.</summary>
        void ButtonOK_Click(object sender, EventArgs e)
        {
            DaysOfTheWeek daysOfWeek = 0;
            foreach (CheckBox box in checkBoxDays)
                if (box.Checked)
                    daysOfWeek |= (DaysOfTheWeek)box.Tag;
            switch ((TaskTriggerType)comboBoxType.SelectedItem)
            {
                case TaskTriggerType.Daily:
                    Trigger = new DailyTrigger((short)numericInterval.Value);
                    break;
                case TaskTriggerType.Weekly:
                    if (daysOfWeek == 0)
                    {
                        DialogResult = DialogResult.None;
                        return;
                    }
                    Trigger = new WeeklyTrigger(daysOfWeek, (short)numericInterval.Value);
                    break;
                case TaskTriggerType.Logon:
                    Trigger = new LogonTrigger();
                    break;
                default:
                    Trigger = new TimeTrigger();
                    break;
            }
            Trigger.StartBoundary = pickerStart.Value;
        }
    }
}

namespace CloudClient.Properties
{
    /// <summary>Blank placeholders for the scheduler view's images, which are not in the tree.</summary>
    internal static partial class Resources
    {
        internal static Bitmap addschedule16x16 { get { return Blank(16); } }
        internal static Bitmap again16x16 { get { return Blank(16); } }
        internal static Bitmap continuar16x16 { get { return Blank(16); } }
        internal static Bitmap rename16x16 { get { return Blank(16); } }
        internal static Bitmap cancel16x16 { get { return Blank(16); } }
        internal static Bitmap borrar16x16 { get { return Blank(16); } }
    }
}

namespace Renci.Common
{
    /// <summary>The editor's local file-or-folder picker: the folder dialog, or the tree of folders and files when files are asked for.</summary>
    internal class EventToken : IDisposable
    {
        readonly FolderBrowserDialog dialog = new FolderBrowserDialog();
        bool showFiles;

        public string Description { get { return dialog.Description; } set { dialog.Description = value; } }

        public void ReflectClass(bool newStyle) { }

        public void PostClass(bool showFiles) { this.showFiles = showFiles; }

        public void VerifyClass(bool showEditBox) { }

        public void SetClass(bool showFullPathInEditBox) { }

        public void PatchClass(string path) { dialog.SelectedPath = path; }

        public void StopClass(bool showNewFolderButton) { dialog.ShowNewFolderButton = showNewFolderButton; }

        public DialogResult ShowDialog()
        {
            if (!showFiles)
            {
                return dialog.ShowDialog();
            }
            using (TreePicker picker = new TreePicker(Description, dialog.SelectedPath, item => item == null
                ? Directory.GetLogicalDrives().Select(drive => TreePicker.Node(new DirectoryInfo(drive), drive, drive, true))
                : ((DirectoryInfo)item).GetDirectories().OrderBy(folder => folder.Name).Select(folder => TreePicker.Node(folder, folder.Name, folder.FullName, true))
                    .Concat(((DirectoryInfo)item).GetFiles().OrderBy(file => file.Name).Select(file => TreePicker.Node(file, file.Name, file.FullName, false)))))
            {
                DialogResult result = picker.ShowDialog();
                if (result == DialogResult.OK)
                {
                    dialog.SelectedPath = ((FileSystemInfo)picker.Selected).FullName;
                }
                return result;
            }
        }

        public string UpdateClass() { return dialog.SelectedPath; }

        public void Dispose() { dialog.Dispose(); }
    }

    /// <summary>
    /// The editor's pickers' tree and OK/Cancel: the items below a folder are read when it is opened (its node holds an
    /// empty one until then), the tree opens down to the path given; OK closes with the selected item, Cancel with none.
    /// </summary>
    internal class TreePicker : Form
    {
        readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        readonly Func<object, IEnumerable<TreeNode>> children;

        /// <param name="children">The nodes below a folder's item (below null: the top ones), made by Node.</param>
        public TreePicker(string title, string path, Func<object, IEnumerable<TreeNode>> children)
        {
            this.children = children;
            Text = title;
            ClientSize = new Size(400, 440);
            Button buttonOK = new Button { Text = Localizer.GetInstance().Translate("OK"), DialogResult = DialogResult.OK };
            Button buttonCancel = new Button { Text = Localizer.GetInstance().Translate("CANCEL"), DialogResult = DialogResult.Cancel };
            buttonOK.Click += delegate { Selected = tree.SelectedNode?.Tag; if (Selected == null) DialogResult = DialogResult.None; };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { buttonCancel, buttonOK });
            Controls.Add(tree);
            Controls.Add(buttons);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            tree.BeforeExpand += (sender, e) => Open(e.Node.Nodes, e.Node.Tag);
            TreeNodeCollection nodes = tree.Nodes;
            Open(nodes, null);
            path = path ?? "";
            for (TreeNode node; (node = nodes.Cast<TreeNode>().FirstOrDefault(n => path == n.Name || path.StartsWith(n.Name.TrimEnd('/') + "/"))) != null; nodes = node.Nodes)
            {
                tree.SelectedNode = node;
                Open(node.Nodes, node.Tag);
                node.Expand();
            }
        }

        /// <summary>The item selected when OK was pressed.</summary>
        public object Selected { get; private set; }

        /// <summary>An item's node, named by its full path; a folder's holds an empty node until it is opened.</summary>
        public static TreeNode Node(object item, string name, string path, bool folder)
        {
            TreeNode node = new TreeNode(name) { Tag = item, Name = path };
            if (folder)
            {
                node.Nodes.Add(new TreeNode());
            }
            return node;
        }

        /// <summary>Reads the items below a folder the first time it is opened (the top ones at once).</summary>
        void Open(TreeNodeCollection nodes, object item)
        {
            if (item == null || (nodes.Count == 1 && nodes[0].Tag == null))
            {
                nodes.Clear();
                nodes.AddRange(children(item).ToArray());
            }
        }
    }

    /// <summary>
    /// The editor's cloud picker: the account's folders (and files, when allowed) read from the service once it is
    /// logged in; SelectedItem is the item chosen.
    /// </summary>
    internal class ParserDispatcherSerializer : TreePicker
    {
        public ParserDispatcherSerializer(CloudClient.Model.Account account, string path, bool allowFiles, bool allowFolders)
            : base(Localizer.GetInstance().Translate(allowFiles ? "SELECTFILEORFOLDER" : "SELECTFOLDER"), path, item => Children(account, item, allowFiles)) { }

        public CloudClient.Model.IFileSystemItem SelectedItem { get { return (CloudClient.Model.IFileSystemItem)Selected; } }

        static IEnumerable<TreeNode> Children(CloudClient.Model.Account account, object item, bool allowFiles)
        {
            if (item == null)
            {
                AirExplorer.Core.AccountManager manager = AirExplorer.Core.Kernel.Instance.GetOrCreateManager(account);
                return manager != null && manager.Connect() ? manager.Provider.Roots.Select(root => Node(root, root.Name, root.FullPath, true)) : new TreeNode[0];
            }
            CloudClient.Model.ICloudFolder folder = (CloudClient.Model.ICloudFolder)item;
            folder.RefreshIfNeeded();
            return folder.SubDirectories.Select(sub => Node(sub, sub.Name, sub.FullPath, true))
                .Concat(allowFiles ? folder.Files.Select(file => Node(file, file.Name, file.FullPath, false)) : new TreeNode[0]);
        }
    }
}
