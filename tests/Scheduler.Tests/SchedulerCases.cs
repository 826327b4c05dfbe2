using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using AirExplorer.Annotations;
using ApplicationLauncher;
using CloudClient;
using CloudClient.Model;
using Microsoft.Win32.TaskScheduler;
using Renci.Consumers;
using Renci.Schemes;
using AirExplorer.Core;
using AppForms;

namespace Scheduler.Tests
{
    /// <summary>
    /// The cases, each run in a process of its own (Scheduler.Tests.exe CASE) so that the program's start folder is
    /// this folder. A case prints what it found; an exception fails it. The tests read the task store afterwards.
    /// </summary>
    public static class SchedulerCases
    {
        [STAThread]
        public static int Main(string[] args)
        {
            switch (args[0])
            {
                case "view": View(); break;
                case "savedsync": SavedSync(); break;
                case "transfer": Transfer(int.Parse(args[1])); break;
                case "triggers": Triggers(); break;
                case "enable": Enable(); break;
                case "delete": Delete(); break;
                case "runnow": RunNow(); break;
                case "rules": Rules(); break;
                case "licence": Licence(); break;
                case "upload": Upload(args[1], int.Parse(args[2])); break;
            }
            return 0;
        }

        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        static void Call(object owner, string name)
        {
            owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { null, EventArgs.Empty });
        }

        /// <summary>Acts on each modal dialog as it opens (the action returns true when it closed it), else cancels it; prints its class.</summary>
        static System.Windows.Forms.Timer OnDialogs(Func<Form, bool> act)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (form.Modal && form.DialogResult == DialogResult.None)
                    {
                        Console.WriteLine("dialog " + form.GetType().Name);
                        if (!act(form))
                        {
                            form.DialogResult = DialogResult.Cancel;
                        }
                    }
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>The task editor on a task, shown in a window as the editor dialog shows it.</summary>
        static ScheduledTaskControl Editor(ScheduledTask task)
        {
            Form host = new Form();
            ScheduledTaskControl editor = new ScheduledTaskControl();
            host.Controls.Add(editor);
            host.Show();
            editor.GetCandidate(task);
            return editor;
        }

        /// <summary>In the editor's picker, as the user picks an item: opens each folder on its way, selects it, OK.</summary>
        static bool Pick(Form picker, params string[] names)
        {
            TreeNode node = null;
            foreach (string name in names)
            {
                node?.Expand();
                node = (node?.Nodes ?? picker.Controls.OfType<TreeView>().Single().Nodes).Cast<TreeNode>().Single(child => child.Text == name);
            }
            node.TreeView.SelectedNode = node;
            ((Button)picker.AcceptButton).PerformClick();
            return true;
        }

        /// <summary>Fills the editor as the user does for a saved sync run only while logged on, and saves.</summary>
        static bool SaveSync(ScheduledTaskControl editor, string name, string sync)
        {
            Field<TextBox>(editor, "textBoxName").Text = name;
            Field<ComboBox>(editor, "comboBoxOperation").SelectedValue = ScheduledTask.OperationTypes.Sync;
            Field<TextBox>(editor, "textBoxSync").Text = sync;
            Field<RadioButton>(editor, "radioButtonOnlyLoggedOn").Checked = true;
            return editor.Save();
        }

        static Task Stored(string name)
        {
            return TaskService.Instance.FindAllTasks(t => t.Name == name, true).Single();
        }

        /// <summary>The scheduled program's arguments as the command-line program decodes them.</summary>
        static string Decoded(Task task)
        {
            string[] arguments = ScheduledTask.SplitArguments(((ExecAction)task.Definition.Actions[0]).Arguments).ToArray();
            return string.Join("|", ScheduledTask.DecodeArguments(arguments[1], arguments[2]));
        }

        static string Rows(FormSchedule view)
        {
            return string.Join(";", Field<ListView>(view, "listViewTasks").Items.Cast<ListViewItem>().Select(item => item.Text + "," + item.SubItems[1].Text));
        }

        static FormSchedule OpenView()
        {
            FormSchedule view = new FormSchedule();
            view.Show();
            return view;
        }

        static void Select(FormSchedule view, string name)
        {
            foreach (ListViewItem item in Field<ListView>(view, "listViewTasks").Items)
            {
                item.Selected = item.Text == name;
            }
        }

        static void View()
        {
            Console.WriteLine("saved " + SaveSync(Editor(new ScheduledTask()), "Nightly", "Photos"));
            CloudClient.Export.ServiceRedirect.Apply("http://www.filesapp.example/=http://127.0.0.1:9/");
            using (OnDialogs(form => false))
            {
                MainForm window = MainApplicationContext.GetInstance().GetFirstWindow();
                Call(window, "toolStripButtonScheduler_Click");
                FormSchedule view = Field<FormSchedule>(window, "schedulePanel");
                Console.WriteLine("view visible " + view.Visible + " rows " + Rows(view));
                window.Close();
            }
        }

        static void SavedSync()
        {
            Console.WriteLine("saved " + SaveSync(Editor(new ScheduledTask()), "Nightly", "Photos"));
            Task task = Stored("Nightly");
            Console.WriteLine("decoded " + Decoded(task));
            ScheduledTask loaded = new ScheduledTask(task);
            Console.WriteLine("loaded " + loaded.Operation + " " + loaded.GetSyncName() + " " + loaded.Enabled);
        }

        /// <summary>Behind the licence check: an upload to the FTP server's Backups folder run by the window's queue; "Schedule this
        /// task" on it there opens the editor filled from it, which is saved, then the scheduler view. A copy into it from a second
        /// account of the server names that account as its source.</summary>
        static void Transfer(int port)
        {
            string local = Path.Combine(Path.GetTempPath(), "scheduler-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(local, "report");
            CloudClient.Model.Account account = FtpSftp.Tests.FtpServer.AccountFor(port), other = FtpSftp.Tests.FtpServer.AccountFor(port, name: "other");
            account.DisplayName = "backup";
            ZALRIZO.AccountManager.GetInstance().Add(account);
            ZALRIZO.AccountManager.GetInstance().Add(other);
            CloudClient.Export.ServiceRedirect.Apply("http://www.filesapp.example/=http://127.0.0.1:9/");
            MainForm window = MainApplicationContext.GetInstance().GetFirstWindow();
            AccountManager manager = Kernel.Instance.GetOrCreateManager(account);
            QueuedTransfers.Upload(manager, manager.GetFolder("ROOT/Backups"), local);
            for (int i = 0; i < 600 && Kernel.Instance.Tasks.GetList().Single().State != CloudClient.TaskState.Completed; i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            FileTransfer.TasksPanel queue = Field<FileTransfer.TasksPanel>(Field<FileTransfer.TransferForm>(window, "explorerPanel"), "panelTasks1");
            queue.RefreshTasks(true);
            Field<ListView>(queue, "listView").Items[0].Selected = true;
            using (OnDialogs(form =>
            {
                if (!(form is FormTaskEditor))
                {
                    return false;
                }
                ScheduledTaskControl editor = Field<ScheduledTaskControl>(form, "schedulledTaskControl1");
                Console.WriteLine("editor " + Field<TextBox>(editor, "textBoxSourcePath").Text.Replace(local, "LOCAL") + " " + Field<Renci.Common.ContextStrategy>(editor, "menuButtonDestination").Text + " " + Field<TextBox>(editor, "textBoxDestinationPath").Text);
                Field<TextBox>(editor, "textBoxName").Text = "Upload report";
                Field<RadioButton>(editor, "radioButtonOnlyLoggedOn").Checked = true;
                Console.WriteLine("saved " + editor.Save());
                form.DialogResult = DialogResult.OK;
                return true;
            }))
            {
                Field<ListView>(queue, "listView").ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "Schedule this task").PerformClick();
                Console.WriteLine("scheduler shown " + Field<ToolStripButton>(window, "toolStripButtonScheduler").Checked);
            }
            ICloudFile file = Kernel.Instance.GetOrCreateManager(other).GetFolder("ROOT/Backups").GetFileByName(Path.GetFileName(local));
            ScheduledTask copy = ScheduledTask.From(QueuedTransfers.CopyFile(manager, file, manager.GetFolder("ROOT/Backups")));
            Console.WriteLine("copy from other " + (copy.GetSourceAccountId() == other.Id) + " to " + (copy.GetDestinationAccountId() == account.Id));
            window.Close();
        }

        /// <summary>Behind the licence check: the FTP server's account as the accounts dialog saved it before accounts had Ids;
        /// an upload of a local file to it built in the editor (the file picked in the Source picker, the account from the
        /// Destination menu and its folder "reports" in the Destination picker), "Encrypt uploads" ticked with a password, and saved,
        /// the accounts saved as the program saves them when it ends; then the task edited and saved with no change, and run.</summary>
        static void Upload(string local, int port)
        {
            XmlDocument accounts = new XmlDocument();
            accounts.LoadXml("<?xml version=\"1.0\"?>\n<CloudAccounts version=\"1.0\"><accounts/></CloudAccounts>");
            accounts.DocumentElement["accounts"].AppendChild(FtpSftp.Tests.FtpServer.AccountFor(port).ExportToXmlElement(accounts.DocumentElement["accounts"]));
            accounts.Save(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AirExplorer", "Accounts.xml"));
            ScheduledTaskControl editor = Editor(new ScheduledTask());
            Renci.Common.ContextStrategy destination = Field<Renci.Common.ContextStrategy>(editor, "menuButtonDestination");
            editor.GetType().GetMethod("AccountMenuItem_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { destination.OrderStatus.Items[1], null });
            using (OnDialogs(form => Pick(form, new[] { "/" }.Concat(local.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)).ToArray())))
            {
                Call(editor, "buttonBrowseSource_Click");
            }
            using (OnDialogs(form => Pick(form, "ROOT", "reports")))
            {
                Call(editor, "buttonBrowseDestination_Click");
            }
            using (OnDialogs(form =>
            {
                Field<TextBox>(form, "serializerDatabase").Text = Field<TextBox>(form, "m_GlobalDatabase").Text = "pw";
                Field<Button>(form, "_ProcessorDatabase").PerformClick();
                return true;
            }))
            {
                Field<CheckBox>(editor, "checkBoxEncrypt").Checked = true;
            }
            Field<TextBox>(editor, "textBoxName").Text = "Upload";
            Field<RadioButton>(editor, "radioButtonOnlyLoggedOn").Checked = true;
            Console.WriteLine("saved " + editor.Save() + " " + Field<TextBox>(editor, "textBoxSourcePath").Text.Replace(local, "LOCAL") + " " + destination.Text + " " + Field<TextBox>(editor, "textBoxDestinationPath").Text);
            ZALRIZO.AccountManager.GetInstance().Save();
            Editor(new ScheduledTask(Stored("Upload"))).Save();
            Stored("Upload").Run();
            for (int i = 0; i < 600 && Stored("Upload").LastTaskResult == 0x41301; i++)
            {
                Thread.Sleep(100);
            }
            Console.WriteLine("ended " + Stored("Upload").LastTaskResult);
        }

        /// <summary>The schedule button: a weekly trigger on Monday and Wednesday every second week at 07:30.</summary>
        static void Triggers()
        {
            ScheduledTaskControl editor = Editor(new ScheduledTask());
            using (OnDialogs(form =>
            {
                if (!(form is ContainerObserverSchema))
                {
                    return false;
                }
                Field<ComboBox>(form, "comboBoxType").SelectedItem = TaskTriggerType.Weekly;
                Field<DateTimePicker>(form, "pickerStart").Value = new DateTime(2030, 1, 7, 7, 30, 0);
                Field<NumericUpDown>(form, "numericInterval").Value = 2;
                CheckBox[] days = Field<CheckBox[]>(form, "checkBoxDays");
                days[(int)DayOfWeek.Monday].Checked = true;
                days[(int)DayOfWeek.Wednesday].Checked = true;
                Field<Button>(form, "buttonOK").PerformClick();
                return true;
            }))
            {
                Call(editor, "buttonEditSchedule_Click");
            }
            Console.WriteLine("schedule " + Field<TextBox>(editor, "textBoxSchedule").Text);
            Console.WriteLine("saved " + SaveSync(editor, "Weekly", "Photos"));
            Console.WriteLine("next " + Stored("Weekly").NextRunTime.ToString("yyyy-MM-dd HH:mm"));
        }

        /// <summary>Disables a task in the editor; the view then offers no "Run now" for it; enabling it again does.</summary>
        static void Enable()
        {
            SaveSync(Editor(new ScheduledTask()), "Nightly", "Photos");
            foreach (bool enabled in new[] { false, true })
            {
                ScheduledTaskControl editor = Editor(new ScheduledTask(Stored("Nightly")));
                Field<CheckBox>(editor, "checkBoxTaskEnabled").Checked = enabled;
                editor.Save();
                FormSchedule view = OpenView();
                Select(view, "Nightly");
                view.GetType().GetMethod("OnContextMenuOpening", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { null, new System.ComponentModel.CancelEventArgs() });
                Console.WriteLine("enabled " + enabled + " rows " + Rows(view) + " runnow " + Field<ToolStripMenuItem>(view, "menuRunNow").Enabled);
                view.Close();
            }
        }

        static void Delete()
        {
            SaveSync(Editor(new ScheduledTask()), "Nightly", "Photos");
            SaveSync(Editor(new ScheduledTask()), "Weekly", "Music");
            FormSchedule view = OpenView();
            Select(view, "Nightly");
            Call(view, "OnDeleteClick");
            Console.WriteLine("rows " + Rows(view));
        }

        static void RunNow()
        {
            SaveSync(Editor(new ScheduledTask()), "Nightly", "Photos");
            FormSchedule view = OpenView();
            Select(view, "Nightly");
            Call(view, "OnRunNowClick");
            for (int i = 0; i < 600 && Stored("Nightly").LastTaskResult == 0x41301; i++)
            {
                Thread.Sleep(100);
            }
            Console.WriteLine("ended " + (Stored("Nightly").LastTaskResult != 0x41301));
        }

        /// <summary>The rules the editor rests on: the new task's default schedule, the verb each pair of accounts
        /// gives, "overwrite" off, a hand-edited task refused, a weekly schedule without a day refused, a log-on
        /// trigger saved without asking for the Windows password.</summary>
        static void Rules()
        {
            Console.WriteLine("default " + new ScheduledTask().Trigger.TriggerType + " " + new ScheduledTask().Trigger.StartBoundary.ToString("HH:mm"));
            foreach (uint[] pair in new[] { new uint[] { 0, 5 }, new uint[] { 5, 0 }, new uint[] { 5, 7 }, new uint[] { 5, 5 } })
            {
                ScheduledTask task = new ScheduledTask { Name = "Copy " + pair[0] + " " + pair[1], Overwrite = pair[0] != 5 || pair[1] != 5 };
                task.SetSourceAccountId(pair[0]);
                task.SetDestinationAccountId(pair[1]);
                task.SetSource("/from");
                task.SetDestination("/to");
                task.SetInteractiveLogon(true);
                Console.WriteLine("saved " + task.Save() + " " + Decoded(Stored(task.Name)));
            }
            string[] arguments = ScheduledTask.SplitArguments(((ExecAction)Stored("Copy 0 5").Definition.Actions[0]).Arguments).ToArray();
            Console.WriteLine("edited " + (ScheduledTask.DecodeArguments(ScheduledTask.SplitArguments(((ExecAction)Stored("Copy 5 0").Definition.Actions[0]).Arguments).ToArray()[1], arguments[2]) == null));

            using (OnDialogs(form =>
            {
                if (!(form is ContainerObserverSchema))
                {
                    return false;
                }
                Field<ComboBox>(form, "comboBoxType").SelectedItem = TaskTriggerType.Weekly;
                Field<Button>(form, "buttonOK").PerformClick();
                Console.WriteLine("weekly without a day open " + (form.DialogResult == DialogResult.None));
                return false;
            }))
            using (ContainerObserverSchema dialog = new ContainerObserverSchema(new DailyTrigger(1), false))
            {
                dialog.ShowDialog();
            }

            using (OnDialogs(form => false))
            {
                ScheduledTask logon = new ScheduledTask { Name = "At logon", Operation = ScheduledTask.OperationTypes.Sync };
                logon.SetSyncName("Photos");
                logon.Trigger = new LogonTrigger();
                Console.WriteLine("logon saved " + logon.Save() + " " + Stored("At logon").Definition.Principal.LogonType);
            }
        }

        /// <summary>OK in the editor dialog without a licence: the Pro dialog, nothing saved.</summary>
        static void Licence()
        {
            using (OnDialogs(form => false))
            {
                FormTaskEditor dialog = new FormTaskEditor(new ScheduledTask());
                dialog.Show();
                ScheduledTaskControl editor = Field<ScheduledTaskControl>(dialog, "schedulledTaskControl1");
                Field<TextBox>(editor, "textBoxName").Text = "Nightly";
                Field<TextBox>(editor, "textBoxSync").Text = "Photos";
                Call(dialog, "ButtonOK_Click");
                Console.WriteLine("tasks " + TaskService.Instance.FindAllTasks(null, true).Length);
            }
        }
    }
}
