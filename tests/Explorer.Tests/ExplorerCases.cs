using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AirExplorer.Core;
using AppConfiguration;
using CloudClient;
using CloudClient.Export;
using CloudClient.Model;
using FileTransfer;
using FtpSftp.Tests;
using Localization2;

namespace Explorer.Tests
{
    /// <summary>
    /// The cases, each in a process of its own (Explorer.Tests.exe CASE PORT ROOT LOCAL) so that the program's
    /// start folder is this folder: the explorer window with the FTP account in its left pane and the local
    /// folder in its right one. A case prints what it found; an exception fails it.
    /// </summary>
    public static class ExplorerCases
    {
        static string root;
        static string local;
        static AppForms.MainForm main;
        static TransferForm form;

        [STAThread]
        public static int Main(string[] args)
        {
            Console.SetOut(TextWriter.Synchronized(new StreamWriter(Environment.GetEnvironmentVariable("EXPLORER_CASE_OUTPUT")) { AutoFlush = true }));
            root = args[2];
            local = args[3];
            Localizer.GetInstance().Language = AppSettings.GetInstance().configStore.GetString("Language");
            Account account = FtpServer.AccountFor(int.Parse(args[1]));
            ZALRIZO.AccountManager.GetInstance().List.Add(account);
            // The window's version check goes to a closed local port instead of the vendor's site.
            ServiceRedirect.Apply("http://www.filesapp.example/=http://127.0.0.1:9/");
            if (args[0] == "exit" || args[0] == "exitcopy")
            {
                // The program's own start: the context opens the window and starts the kernel.
                main = ApplicationLauncher.MainApplicationContext.GetInstance().GetFirstWindow();
            }
            else
            {
                main = new AppForms.MainForm(false);
                main.Show();
            }
            form = Field<TransferForm>(main, "explorerPanel");
            if (args[0] != "restart")
            {
                form.OpenAccount(account, "");
                Call("OpenTab", null, false, local);
                WaitFor(() => Cloud().GetSelectedFolder() != null);
            }
            switch (args[0])
            {
                case "upload": Upload(); break;
                case "download": Download(); break;
                case "fileops": FileOps(); break;
                case "localops": LocalOps(); break;
                case "queue": Queue(); break;
                case "cloudpaste": CloudPaste("r.txt", true); break;
                case "cloudcopy": CloudPaste("r.txt", false); break;
                case "localpaste": LocalPaste(); break;
                case "cloudcut": CloudCut(); break;
                case "pasteinto": CloudPaste("rdir", false); break;
                case "queueretry": QueueRetry(); break;
                case "exit": Exit(); return 0;
                case "exitcopy": ExitCopy(); return 0;
                case "uploadconflict": UploadConflict(); break;
                case "open": Open(); break;
                case "dragdrop": DragDrop(); break;
                case "simultaneous": Simultaneous(); break;
                case "simultaneouscopy": SimultaneousCopy(); break;
                case "copyconflict": CopyConflict(); break;
                case "restart": Restart(); break;
                case "retry": Retry(); break;
                case "limit": Limit(); break;
                case "conflict": Conflict(); break;
                case "between": Between(); break;
                case "share": Share(); break;
                case "hidden": Hidden(); break;
                case "multirename": MultiRename(); break;
                case "searchpaste": SearchPaste(); break;
                case "cancel": Cancel(); break;
                case "link": Link(); break;
                case "pastetwice": PasteTwice(); break;
                case "samecontent": SameContent(); break;
                case "sftppaste": SftpPaste(false); break;
                case "sftpcut": SftpPaste(true); break;
                case "status": Status(); break;
                case "stop": Stop(); break;
                case "opengone": OpenGone(); break;
                case "localopen": LocalOpen(); break;
                case "encrypt": Encrypt(); break;
                case "zipupload": ZipUpload(); break;
                case "zipenter": ZipEnter(); break;
                case "pro": Pro(); break;
            }
            // Closed as the program's context closes its last window: state saved, the kernel's thread ends.
            main.SaveAndDisconnect();
            Kernel.Instance.Stop(true);
            main.Close();
            return 0;
        }

        static object Call(string method, params object[] args)
        {
            return typeof(TransferForm).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
        }

        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        static CloudExplorerControl Cloud()
        {
            return (CloudExplorerControl)Field<KRBTabControl.KRBTabControl>(form, "krbTabControlLeft").SelectedTab.Tag;
        }

        static LocalExplorerControl Local()
        {
            return (LocalExplorerControl)Field<KRBTabControl.KRBTabControl>(form, "krbTabControlRight").SelectedTab.Tag;
        }

        /// <summary>Selects the named entries of a pane's list as the user clicks them.</summary>
        static void Select(Control pane, params string[] names)
        {
            foreach (ListViewItem item in Field<ListView>(pane, "listView").Items)
            {
                item.Selected = names.Contains(item.Text);
            }
        }

        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; !done(); i++)
            {
                if (i > 1200)
                {
                    throw new TimeoutException();
                }
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits until the queue has run every task, then prints each one's end.</summary>
        static void WaitQueue()
        {
            List<CloudTask> tasks = Kernel.Instance.Tasks.GetList();
            WaitFor(() => { lock (tasks) return tasks.All(t => t.State == TaskState.Completed || t.State == TaskState.Error); });
            foreach (CloudTask task in tasks)
            {
                Console.WriteLine("task " + task.Operation + " " + task.State + " " + task.GetErrorMessage());
            }
            Thread.Sleep(600);
            Application.DoEvents();
            Console.WriteLine("status " + Field<ToolStripStatusLabel>(main, "toolStripStatusLabelTotal").Text);
        }

        static void Print(string folder)
        {
            foreach (string path in Directory.GetFileSystemEntries(folder, "*", SearchOption.AllDirectories).OrderBy(p => p))
            {
                Console.WriteLine("entry " + path.Substring(folder.Length).Replace('\\', '/') + (File.Exists(path) ? " " + File.ReadAllText(path) : "/"));
            }
        }

        /// <summary>A file and a folder of the right (local) pane, copied with the ← button into the account's root.</summary>
        static void Upload()
        {
            Select(Local(), "a.txt", "dir");
            Kernel.Instance.Start();
            Call("buttonRightToLeft_Click", null, EventArgs.Empty);
            WaitQueue();
            Print(root);
        }

        /// <summary>A file and a folder of the left (cloud) pane, copied with the → button into the local folder.</summary>
        static void Download()
        {
            Select(Cloud(), "r.txt", "rdir");
            Kernel.Instance.Start();
            Call("buttonLeftToRight_Click", null, EventArgs.Empty);
            WaitQueue();
            Print(local);
        }

        /// <summary>New folder, rename and delete (the Delete key, its question answered Yes) in the cloud pane, then select all (Ctrl+E) and what the pane lists.</summary>
        static void FileOps()
        {
            Cloud().CreateFolder("made");
            Select(Cloud(), "r.txt");
            Cloud().RenameItem(Cloud().GetSelectedItems()[0], "renamed.txt");
            Select(Cloud(), "gone.txt", "rdir");
            System.Windows.Forms.Timer timer = OnDialogs(dialog => dialog.DialogResult = DialogResult.Yes);
            Key(Cloud(), Keys.Delete);
            timer.Stop();
            Key(Cloud(), Keys.Control | Keys.E);
            Print(root);
            ListView list = Field<ListView>(Cloud(), "listView");
            Console.WriteLine("listed " + string.Join(",", list.Items.Cast<ListViewItem>().Select(i => i.Text)) + " selected " + list.SelectedItems.Count);
        }

        /// <summary>
        /// The local pane: new folder, rename, copy and paste (through the clipboard), cut and paste into the new
        /// folder, delete, then select all, sort by name (descending: the list came by name) and the list view, and what the pane lists.
        /// </summary>
        static void LocalOps()
        {
            Local().CreateFolder("made");
            Local().CreateFolder("gone");
            Select(Local(), "a.txt");
            Local().RenameItem(Local().GetSelectedPaths()[0], "renamed.txt");
            Select(Local(), "renamed.txt");
            Local().CopySelected(false);
            Local().Paste();
            Select(Local(), "dir");
            Local().CopySelected(true);
            Local().NavigateTo(Path.Combine(local, "made"));
            Local().Paste();
            Local().NavigateTo(local);
            Select(Local(), "gone");
            Local().DeleteItems(Local().GetSelectedPaths());
            Local().SelectAll();
            Local().SortBy(0);
            Local().SetViewMode(View.List);
            Print(local);
            ListView list = Field<ListView>(Local(), "listView");
            Console.WriteLine("listed " + string.Join(",", list.Items.Cast<ListViewItem>().Select(i => i.Text)) + " selected " + list.SelectedItems.Count + " " + list.View);
        }

        /// <summary>
        /// r.txt opened from the cloud pane's menu: downloaded into the temporary folder the opener names and
        /// handed, read-only, to the temporary-file manager that starts the system's program for it.
        /// </summary>
        static void Open()
        {
            Select(Cloud(), "r.txt");
            Field<ListView>(Cloud(), "listView").ContextMenuStrip.Items[0].PerformClick();
            string path = Path.Combine(Path.GetTempPath(), AppInfo.GetProductName() + "Temp", "r.txt");
            WaitFor(() => File.Exists(path) && (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0);
            Console.WriteLine("opened " + File.ReadAllText(path));
        }

        /// <summary>Drops data on a pane as its list's DragDrop event hands it (no OLE drag under Mono).</summary>
        static void Drop(Control pane, IDataObject data)
        {
            pane.GetType().GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(object), typeof(DragEventArgs) }, null).Invoke(pane, new object[] { null, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
        }

        /// <summary>
        /// Drag and drop between the panes, with the data each pane's drag starts: a.txt and dir of the local pane
        /// dropped on the cloud pane (uploaded), r.txt and rdir of the cloud pane dropped on the local pane (downloaded).
        /// </summary>
        static void DragDrop()
        {
            Kernel.Instance.Start();
            Select(Local(), "a.txt", "dir");
            Drop(Cloud(), new DataObject(DataFormats.FileDrop, Local().GetSelectedPaths()));
            Select(Cloud(), "r.txt", "rdir");
            Drop(Local(), new DataObject(Cloud().GetSelectedItems()));
            WaitQueue();
            Print(root);
            Print(local);
        }

        /// <summary>An item (r.txt, or rdir itself) cut or copied in the cloud pane and pasted into the folder rdir (FTP: through the queue).</summary>
        static void CloudPaste(string name, bool cut)
        {
            Select(Cloud(), name);
            Cloud().CopySelected(cut);
            Cloud().TryNavigateRelative("rdir");
            Kernel.Instance.Start();
            Cloud().Paste();
            WaitQueue();
            Print(root);
        }

        /// <summary>
        /// r.txt copied in the cloud pane (Ctrl+C), then a.txt copied and dir cut in the local pane, each pasted into the cloud pane's
        /// folder rdir (the first with Ctrl+V); the cut dir leaves the disk once its upload has completed.
        /// </summary>
        static void LocalPaste()
        {
            Select(Cloud(), "r.txt");
            Key(Cloud(), Keys.Control | Keys.C);
            Cloud().TryNavigateRelative("rdir");
            Kernel.Instance.Start();
            Select(Local(), "a.txt");
            Local().CopySelected(false);
            Key(Cloud(), Keys.Control | Keys.V);
            Select(Local(), "dir");
            Local().CopySelected(true);
            Cloud().Paste();
            WaitQueue();
            WaitFor(() => !Directory.Exists(Path.Combine(local, "dir")));
            Print(root);
            Print(local);
        }

        /// <summary>
        /// r.txt and rdir cut in the cloud pane and pasted into the local pane: they leave the server once downloaded; prints what the
        /// clipboard keeps. Then the local dir is pasted into the server's folder keep, listed before the cut.
        /// </summary>
        static void CloudCut()
        {
            Cloud().TryNavigateRelative("keep");
            Cloud().TryNavigateRelative("..");
            Select(Cloud(), "r.txt", "rdir");
            Cloud().CopySelected(true);
            Kernel.Instance.Start();
            Local().Paste();
            WaitQueue();
            WaitFor(() => !File.Exists(Path.Combine(root, "r.txt")) && !Directory.Exists(Path.Combine(root, "rdir")));
            Print(local);
            Console.WriteLine("clipboard " + CloudClient.Controls.ClipboardManager.GetInstance().Items.Count);
            Cloud().TryNavigateRelative("keep");
            Select(Local(), "dir");
            Local().CopySelected(false);
            Cloud().Paste();
            WaitQueue();
            Print(root);
        }

        /// <summary>Clicks the entry of the queue view's menu at the index (stop, resume, cancel, retry, clear completed …).</summary>
        static void QueueMenu(int index, params string[] names)
        {
            TasksPanel panel = Field<TasksPanel>(form, "panelTasks1");
            panel.RefreshTasks(true);
            Select(panel, names);
            Field<ListView>(panel, "listView").ContextMenuStrip.Items[index].PerformClick();
        }

        static CloudTask Task(string name)
        {
            return Kernel.Instance.Tasks.GetList().Find(t => Path.GetFileName(t.Source) == name);
        }

        /// <summary>
        /// Three uploads queued before the kernel runs: d.txt moved up one place, a.txt stopped, c.txt cancelled;
        /// the kernel runs d.txt only; a.txt resumed runs; clear completed empties the view.
        /// </summary>
        static void Queue()
        {
            AppSettings.GetInstance().configStore.SetValue("ClearCompleted", 1);
            File.WriteAllText(Path.Combine(local, "c.txt"), "local c");
            File.WriteAllText(Path.Combine(local, "d.txt"), "local d");
            Local().NavigateTo(local);
            Select(Local(), "a.txt", "c.txt", "d.txt");
            Call("buttonRightToLeft_Click", null, EventArgs.Empty);
            QueueMenu(6, "d.txt");
            Console.WriteLine("order " + string.Join(",", Kernel.Instance.Tasks.GetList().Select(t => Path.GetFileName(t.Source))));
            QueueMenu(0, "a.txt");
            QueueMenu(2, "c.txt");
            Kernel.Instance.Start();
            WaitFor(() => Task("d.txt").State == TaskState.Completed);
            Thread.Sleep(1500);
            Console.WriteLine("states " + string.Join(",", Kernel.Instance.Tasks.GetList().Select(t => t.State)));
            Print(root);
            QueueMenu(1, "a.txt");
            WaitFor(() => Task("a.txt").State == TaskState.Completed);
            QueueMenu(4);
            Field<TasksPanel>(form, "panelTasks1").RefreshTasks(true);
            Console.WriteLine("rows " + Field<ListView>(Field<TasksPanel>(form, "panelTasks1"), "listView").Items.Count);
            Print(root);
        }

        /// <summary>
        /// Three 64 MB uploads (long enough to overlap) with one simultaneous upload allowed: the kernel never runs two at once (prints the
        /// most seen running together).
        /// </summary>
        static void Simultaneous()
        {
            AppSettings.GetInstance().configStore.SetValue("SimultaneousUploads", 1);
            foreach (string name in new[] { "x.bin", "y.bin", "z.bin" })
            {
                File.WriteAllBytes(Path.Combine(local, name), new byte[64 << 20]);
            }
            Local().NavigateTo(local);
            Select(Local(), "x.bin", "y.bin", "z.bin");
            Call("buttonRightToLeft_Click", null, EventArgs.Empty);
            RunPrintingMostRunning();
            foreach (string name in new[] { "x.bin", "y.bin", "z.bin" })
            {
                Console.WriteLine("uploaded " + name + " " + new FileInfo(Path.Combine(root, name)).Length);
                File.Delete(Path.Combine(local, name));
                File.Delete(Path.Combine(root, name));
            }
        }

        /// <summary>Starts the kernel and waits until every task has completed; prints the most seen running together.</summary>
        static void RunPrintingMostRunning()
        {
            List<CloudTask> tasks = Kernel.Instance.Tasks.GetList();
            int most = 0;
            Kernel.Instance.Start();
            WaitFor(() => { lock (tasks) { most = Math.Max(most, tasks.Count(t => t.State == TaskState.Running)); return tasks.All(t => t.State == TaskState.Completed); } });
            Console.WriteLine("most running " + most);
        }

        /// <summary>
        /// Three 64 MB copies between the account's panes (into rdir) with one simultaneous download and upload allowed:
        /// the kernel never runs two at once (prints the most seen running together).
        /// </summary>
        static void SimultaneousCopy()
        {
            AppSettings.GetInstance().configStore.SetValue("SimultaneousUploads", 1);
            AppSettings.GetInstance().configStore.SetValue("SimultaneousDownloads", 1);
            OpenSecondPane();
            Select(Cloud(), "x.bin", "y.bin", "z.bin");
            Call("buttonLeftToRight_Click", null, EventArgs.Empty);
            RunPrintingMostRunning();
            foreach (string name in new[] { "x.bin", "y.bin", "z.bin" })
            {
                Console.WriteLine("copied " + name + " " + new FileInfo(Path.Combine(root, "rdir", name)).Length);
            }
        }

        /// <summary>An upload that failed (its folder gone) is retried from the queue view at once, not 40 s later.</summary>
        static void QueueRetry()
        {
            Cloud().CreateFolder("target");
            Cloud().TryNavigateRelative("target");
            Directory.Delete(Path.Combine(root, "target"));
            Select(Local(), "a.txt");
            Kernel.Instance.Start();
            Call("buttonRightToLeft_Click", null, EventArgs.Empty);
            WaitFor(() => Task("a.txt").State == TaskState.Error);
            Directory.CreateDirectory(Path.Combine(root, "target"));
            DateTime failed = DateTime.UtcNow;
            QueueMenu(3, "a.txt");
            WaitFor(() => Task("a.txt").State == TaskState.Completed);
            Console.WriteLine("retried within 20 s " + (DateTime.UtcNow - failed < TimeSpan.FromSeconds(20)));
            Print(root);
        }

        /// <summary>
        /// An upload waiting in the queue (no simultaneous uploads allowed) when the user closes the window: the
        /// program asks first; answered "save pending tasks" and yes, it keeps them in tasks.xml. a.txt is on the
        /// server already: the file-exists prompt is answered keep both.
        /// </summary>
        static void Exit()
        {
            AppSettings.GetInstance().configStore.SetValue("SimultaneousUploads", 0);
            System.Windows.Forms.Timer timer = AnswerPrompts("a.txt", null, null);
            Select(Local(), "a.txt");
            Call("buttonRightToLeft_Click", null, EventArgs.Empty);
            timer.Stop();
            CloseAndSave();
        }

        /// <summary>
        /// A copy between two panes of the account (r.txt into rdir) waiting in the queue (no simultaneous
        /// transfers allowed) when the user closes the window: kept in tasks.xml as the upload is.
        /// </summary>
        static void ExitCopy()
        {
            AppSettings.GetInstance().configStore.SetValue("SimultaneousUploads", 0);
            AppSettings.GetInstance().configStore.SetValue("SimultaneousDownloads", 0);
            OpenSecondPane();
            Select(Cloud(), "r.txt");
            Call("buttonLeftToRight_Click", null, EventArgs.Empty);
            CloseAndSave();
        }

        /// <summary>The account opened again in the right pane, showing its folder rdir.</summary>
        static CloudExplorerControl OpenSecondPane()
        {
            Call("OpenTab", Cloud().GetAccount(), false, null);
            CloudExplorerControl right = (CloudExplorerControl)Field<KRBTabControl.KRBTabControl>(form, "krbTabControlRight").SelectedTab.Tag;
            WaitFor(() => right.GetSelectedFolder() != null);
            right.TryNavigateRelative("rdir");
            return right;
        }

        /// <summary>Closes the window answering its pending-transfers question "save pending tasks" and yes; prints tasks.xml.</summary>
        static void CloseAndSave()
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
                {
                    Console.WriteLine("dialog " + dialog.GetType().Name);
                    Field<CheckBox>(dialog, "checkBoxSaveTasks").Checked = true;
                    Field<Button>(dialog, "buttonYes").PerformClick();
                }
            };
            timer.Start();
            main.Close();
            timer.Stop();
            string tasks = Path.Combine(AppSettings.GetInstance().configStore.GetDataFolder(), "tasks.xml");
            WaitFor(() => File.Exists(tasks));
            Thread.Sleep(500);
            Console.WriteLine(File.ReadAllText(tasks));
        }

        /// <summary>The next start: the kernel loads tasks.xml and runs what it holds.</summary>
        static void Restart()
        {
            // Transfers allowed again (the exit cases closed with none allowed).
            AppSettings.GetInstance().configStore.SetValue("SimultaneousUploads", 2);
            AppSettings.GetInstance().configStore.SetValue("SimultaneousDownloads", 2);
            Kernel.Instance.Start();
            WaitFor(() => Kernel.Instance.Tasks.GetList().Count > 0);
            WaitQueue();
            Print(root);
        }

        /// <summary>An upload into a folder removed on the server fails; once the folder is back the kernel tries again.</summary>
        static void Retry()
        {
            Cloud().CreateFolder("target");
            Cloud().TryNavigateRelative("target");
            Directory.Delete(Path.Combine(root, "target"));
            Select(Local(), "a.txt");
            Kernel.Instance.Start();
            Call("buttonRightToLeft_Click", null, EventArgs.Empty);
            CloudTask task = Kernel.Instance.Tasks.GetList()[0];
            WaitFor(() => task.State == TaskState.Error);
            Console.WriteLine("failed " + task.Retries);
            Directory.CreateDirectory(Path.Combine(root, "target"));
            WaitFor(() => task.State == TaskState.Completed);
            Console.WriteLine("task " + task.Operation + " " + task.State + " " + task.Retries);
            Print(root);
        }

        /// <summary>
        /// Downloads onto files that are there already: the file-exists prompt opens for each, answered by file
        /// name (s.txt keep both, u.txt skip, r.txt replace).
        /// </summary>
        static void Conflict()
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
                {
                    Button[] buttons = dialog.Controls[0].Controls.OfType<Button>().ToArray();
                    int choice = buttons[0].Text.Contains("s.txt") ? 2 : buttons[0].Text.Contains("u.txt") ? 1 : 0;
                    Console.WriteLine("prompt " + buttons[0].Text.Split('\r', '\n')[2] + " " + choice);
                    buttons[choice].PerformClick();
                }
            };
            timer.Start();
            Select(Cloud(), "r.txt", "rdir");
            Kernel.Instance.Start();
            Call("buttonLeftToRight_Click", null, EventArgs.Empty);
            timer.Stop();
            WaitQueue();
            Print(local);
        }

        /// <summary>
        /// Answers each file-exists prompt as the file name says: keep both, skip, or replace with "for all"
        /// checked; prints the file each prompt names.
        /// </summary>
        static System.Windows.Forms.Timer AnswerPrompts(string keepBoth, string skip, string replaceForAll)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
                {
                    Button[] buttons = dialog.Controls[0].Controls.OfType<Button>().ToArray();
                    string name = Path.GetFileName(buttons[0].Text.Split('\r', '\n')[2]);
                    Console.WriteLine("prompt " + name);
                    dialog.Controls[0].Controls.OfType<CheckBox>().First().Checked = name == replaceForAll;
                    buttons[name == keepBoth ? 2 : name == skip ? 1 : 0].PerformClick();
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Uploads onto files that are there already (the → button from the local pane): dir/b.txt skipped,
        /// a.txt kept both, c.txt replaced for all, so d.txt is replaced without a prompt.
        /// </summary>
        static void UploadConflict()
        {
            Local().NavigateTo(local);
            System.Windows.Forms.Timer timer = AnswerPrompts("a.txt", "b.txt", "c.txt");
            Select(Local(), "dir", "a.txt", "c.txt", "d.txt");
            Kernel.Instance.Start();
            Call("buttonRightToLeft_Click", null, EventArgs.Empty);
            timer.Stop();
            WaitQueue();
            Print(root);
        }

        /// <summary>
        /// Copies between two panes of the account (r.txt, gone.txt into rdir, which holds both names):
        /// r.txt kept both, gone.txt replaced.
        /// </summary>
        static void CopyConflict()
        {
            OpenSecondPane();
            System.Windows.Forms.Timer timer = AnswerPrompts("r.txt", null, null);
            Select(Cloud(), "r.txt", "gone.txt");
            Kernel.Instance.Start();
            Call("buttonLeftToRight_Click", null, EventArgs.Empty);
            timer.Stop();
            WaitQueue();
            Print(Path.Combine(root, "rdir"));
        }

        /// <summary>
        /// A file and a folder of the FTP account (left) copied with the → button into a MediaFire account opened
        /// in the right pane (the MediaFire stand-in, here in this process).
        /// </summary>
        static void Between()
        {
            Stubs.MediaFireServer server;
            OpenMediaFire(out server);
            Select(Cloud(), "r.txt", "rdir");
            Kernel.Instance.Start();
            Call("buttonLeftToRight_Click", null, EventArgs.Empty);
            WaitQueue();
            Print(server.Root);
        }

        /// <summary>The MediaFire stand-in here in this process, its account opened in the right pane.</summary>
        static CloudExplorerControl OpenMediaFire(out Stubs.MediaFireServer server)
        {
            server = new Stubs.MediaFireServer(Path.Combine(Path.GetTempPath(), "explorer-mediafire-" + Guid.NewGuid().ToString("N")));
            server.Start();
            File.WriteAllText(Path.Combine(server.Root, "m.txt"), "mediafire m");
            ServiceRedirect.Apply("https://api.mediafire.com/=" + server.BaseUrl + ";https://www.mediafire.com/=" + server.BaseUrl);
            Account second = new Account { Provider = "MediaFire", Name = Stubs.MediaFireServer.Email };
            second.SetProperty("AccountType", Utils.ProtectString(Stubs.MediaFireServer.Email));
            second.SetProperty("OauthToken", Utils.ProtectString(Stubs.MediaFireServer.Password));
            ZALRIZO.AccountManager.GetInstance().List.Add(second);
            Call("OpenTab", second, false, null);
            CloudExplorerControl right = (CloudExplorerControl)Field<KRBTabControl.KRBTabControl>(form, "krbTabControlRight").SelectedTab.Tag;
            WaitFor(() => right.GetSelectedFolder() != null);
            return right;
        }

        /// <summary>The share-link dialog for a MediaFire file: the link it shows, and what the link serves.</summary>
        static void Share()
        {
            Stubs.MediaFireServer server;
            CloudExplorerControl right = OpenMediaFire(out server);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
                {
                    string link = Field<TextBox>(dialog, "textBoxLink").Text;
                    if (link.Length > 0)
                    {
                        Console.WriteLine("link " + link.StartsWith(server.BaseUrl) + " " + new System.Net.WebClient().DownloadString(link));
                        dialog.Close();
                    }
                }
            };
            timer.Start();
            Select(right, "m.txt");
            right.ShowShareLink(right.GetSelectedItems()[0]);
            timer.Stop();
        }

        /// <summary>
        /// Hidden entries (dot names, hidden under Mono) with the ShowHiddenFiles setting off, then on: what the local
        /// pane lists, and what uploading the folder dir (off), then dir2 (on) with the ← button puts on the server.
        /// </summary>
        static void Hidden()
        {
            Directory.CreateDirectory(Path.Combine(local, "dir2"));
            File.WriteAllText(Path.Combine(local, ".h.txt"), "local h");
            File.WriteAllText(Path.Combine(local, "dir", ".g.txt"), "local g");
            File.WriteAllText(Path.Combine(local, "dir2", ".k.txt"), "local k");
            Kernel.Instance.Start();
            foreach (string folder in new[] { "dir", "dir2" })
            {
                AppSettings.GetInstance().configStore.SetValue("ShowHiddenFiles", folder == "dir2");
                Local().NavigateTo(local);
                Console.WriteLine("listed " + string.Join(",", Field<ListView>(Local(), "listView").Items.Cast<ListViewItem>().Select(i => i.Text)));
                Select(Local(), folder);
                Call("buttonRightToLeft_Click", null, EventArgs.Empty);
                WaitQueue();
            }
            Print(root);
        }

        /// <summary>A search result (rdir/s.txt) copied from the search view's list menu and pasted in the local pane.</summary>
        static void SearchPaste()
        {
            Field<ToolStripButton>(main, "toolStripButtonSearch").PerformClick();
            CloudClient.PanelSearch.SearchPanel panel = Field<CloudClient.PanelSearch.SearchPanel>(main, "searchPanel");
            WaitFor(() => panel.Visible);
            Field<TextBox>(panel, "_textBox").Text = "s.txt";
            ToolStripButton button = Field<ToolStripButton>(panel, "buttonSearch");
            button.PerformClick();
            WaitFor(() => button.Enabled);
            ListView list = Field<ListView>(panel, "listViewSearch1");
            list.Items.Cast<ListViewItem>().Single(i => ((ICloudItem)i.Tag).Name == "s.txt").Selected = true;
            Field<ToolStripMenuItem>(list, "toolStripMenuItemCopy").PerformClick();
            Kernel.Instance.Start();
            Local().Paste();
            WaitQueue();
            Print(local);
        }

        /// <summary>
        /// r.txt and gone.txt selected in the cloud pane and renamed from its menu: the multi-rename dialog opens,
        /// answered "search for" .txt, "replace with" .md; prints the new names it shows.
        /// </summary>
        static void MultiRename()
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
                {
                    Field<TextBox>(dialog, "m_ProcessorSystem").Text = ".txt";
                    Field<TextBox>(dialog, "_SerializerSystem").Text = ".md";
                    Console.WriteLine("shown " + string.Join(",", Field<ListView>(dialog, "descriptorSystem").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).OrderBy(t => t)));
                    Field<Button>(dialog, "_IteratorSystem").PerformClick();
                }
            };
            timer.Start();
            Select(Cloud(), "r.txt", "gone.txt");
            Field<ListView>(Cloud(), "listView").ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == Localizer.GetInstance().Translate("RENAME")).PerformClick();
            timer.Stop();
            WaitFor(() => File.Exists(Path.Combine(root, "r.md")) && File.Exists(Path.Combine(root, "gone.md")));
            Print(root);
        }

        /// <summary>Starts a 4 MB upload at 1 MB/s (the limit set in the options the given time before) and gives its task.</summary>
        static CloudTask UploadBig(int idle = 0)
        {
            AppSettings.GetInstance().configStore.SetValue("UploadSpeedLimit", 1024);
            AppSettings.GetInstance().configStore.SetValue("EnableUploadSpeedLimit", true);
            File.WriteAllBytes(Path.Combine(local, "big.bin"), new byte[4 << 20]);
            Local().NavigateTo(local);
            Select(Local(), "big.bin");
            Thread.Sleep(idle);
            Kernel.Instance.Start();
            Call("buttonRightToLeft_Click", null, EventArgs.Empty);
            return Task("big.bin");
        }

        /// <summary>The upload cancelled from the queue view while it runs: it stops and stays cancelled.</summary>
        static void Cancel()
        {
            CloudTask task = UploadBig();
            WaitFor(() => task.Progress > 0);
            QueueMenu(2, "big.bin");
            Thread.Sleep(6000);
            Console.WriteLine("state " + task.State + " " + File.Exists(Path.Combine(root, "big.bin")));
        }

        /// <summary>
        /// The upload started 3 s after the limit was set: the status bar's speed and total while it runs, and
        /// whether it took the time the limit asks (4 MB, 1 s ahead at most: 3 s) though the program was idle.
        /// </summary>
        static void Status()
        {
            CloudTask task = UploadBig(3000);
            WaitFor(() => task.State != TaskState.Queued);
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            ToolStripStatusLabel speed = Field<ToolStripStatusLabel>(main, "toolStripStatusLabelSpeedUp"), total = Field<ToolStripStatusLabel>(main, "toolStripStatusLabelTotal");
            WaitFor(() => task.State == TaskState.Completed || speed.Text != "0 B/s" && total.Text.Contains(" / ") && !total.Text.Contains(": 0 B"));
            Console.WriteLine("moving " + task.State + " " + speed.Text + " | " + total.Text);
            WaitFor(() => task.State == TaskState.Completed);
            Console.WriteLine("took 2 s " + (clock.ElapsedMilliseconds > 2000));
        }

        /// <summary>The upload stopped from the queue view while it runs: it stops and stays paused; resumed, it runs to the end.</summary>
        static void Stop()
        {
            CloudTask task = UploadBig();
            WaitFor(() => task.Progress > 0);
            QueueMenu(0, "big.bin");
            Thread.Sleep(6000);
            Console.WriteLine("stopped " + task.State + " " + File.Exists(Path.Combine(root, "big.bin")));
            AppSettings.GetInstance().configStore.SetValue("EnableUploadSpeedLimit", false);
            QueueMenu(1, "big.bin");
            WaitFor(() => task.State == TaskState.Completed);
            Console.WriteLine("resumed " + new FileInfo(Path.Combine(root, "big.bin")).Length);
        }

        /// <summary>gone.txt removed on the server after it was listed, then opened from the cloud pane's menu: its window closes, the log tells why.</summary>
        static void OpenGone()
        {
            Select(Cloud(), "gone.txt");
            File.Delete(Path.Combine(root, "gone.txt"));
            Field<ListView>(Cloud(), "listView").ContextMenuStrip.Items[0].PerformClick();
            WaitFor(() => !Application.OpenForms.OfType<RemoteFileOpener.FormOpenRemote>().Any());
            Console.WriteLine("log " + Log.Instance.GetItems().Last().Message);
        }

        /// <summary>Linked browsing: rdir entered in the cloud pane is entered in the local one; ".." there goes up in the cloud one.</summary>
        static void Link()
        {
            Directory.CreateDirectory(Path.Combine(local, "rdir"));
            Local().NavigateTo(local);
            Field<CheckBox>(form, "checkBoxLink").Checked = true;
            Activate(Cloud(), "rdir");
            Console.WriteLine("followed " + Local().GetCurrentPath().Substring(local.Length));
            Activate(Local(), "..");
            Console.WriteLine("up " + Cloud().GetCurrentPath().Contains("rdir"));
        }

        /// <summary>a.txt opened in the local pane as a double click does, by an xdg-open of this case's that notes the file it is given.</summary>
        static void LocalOpen()
        {
            string bin = Path.Combine(Path.GetTempPath(), "explorer-bin-" + Guid.NewGuid().ToString("N")), opened = Path.Combine(bin, "opened");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > \"" + opened + "\"\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + Path.Combine(bin, "xdg-open") + "\"").WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
            Local().NavigateTo(local);
            Activate(Local(), "a.txt");
            WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0);
            Console.WriteLine("opened " + File.ReadAllText(opened).Trim());
        }

        /// <summary>The keys pressed in a pane's list.</summary>
        static void Key(Control pane, Keys keys)
        {
            pane.GetType().GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(object), typeof(KeyEventArgs) }, null).Invoke(pane, new object[] { null, new KeyEventArgs(keys) });
        }

        /// <summary>Opens the named entry of a pane's list as a double click does.</summary>
        static void Activate(Control pane, string name)
        {
            Select(pane, name);
            pane.GetType().GetMethod("OnItemActivate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pane, new object[] { null, EventArgs.Empty });
        }

        /// <summary>a.txt copied and pasted twice into its own folder in the local pane.</summary>
        static void PasteTwice()
        {
            Select(Local(), "a.txt");
            Local().CopySelected(false);
            Local().Paste();
            Local().Paste();
            Print(local);
        }

        /// <summary>a.txt dropped on a MediaFire account that holds its content already (m.txt): the plug-in's uploader throws.</summary>
        static void SameContent()
        {
            Stubs.MediaFireServer server;
            CloudExplorerControl right = OpenMediaFire(out server);
            File.WriteAllText(Path.Combine(server.Root, "m.txt"), "local a");
            Kernel.Instance.Start();
            Drop(right, new DataObject(DataFormats.FileDrop, new[] { Path.Combine(local, "a.txt") }));
            WaitQueue();
        }

        /// <summary>
        /// A file of an SFTP account (sshd started here, its pane on the right) copied (or cut) and pasted into the FTP
        /// pane's folder tmp, a path the SFTP host has too: prints whether it arrived whole on the FTP server, whether the
        /// host's /tmp got it, and how many entries the SFTP folder holds (once a cut file has left it).
        /// </summary>
        static void SftpPaste(bool cut)
        {
            using (SftpServer sftp = new SftpServer())
            {
                string name = "paste-" + Guid.NewGuid().ToString("N") + ".bin";
                byte[] data = new byte[100000];
                new Random(5).NextBytes(data);
                File.WriteAllBytes(sftp.Disk(name), data);
                sftp.Own();
                Account second = new Account { Provider = "SFTP", Name = LocalServer.User + "@127.0.0.1" };
                second.SetProperty("SFTP.Username", Utils.ProtectString(LocalServer.User));
                second.SetProperty("SFTP.Password", Utils.ProtectString(LocalServer.Password));
                second.SetProperty("SFTP.Host", Utils.ProtectString("127.0.0.1"));
                second.SetProperty("SFTP.Port", sftp.Port.ToString());
                ZALRIZO.AccountManager.GetInstance().List.Add(second);
                Call("OpenTab", second, false, "[root]" + sftp.Root);
                CloudExplorerControl right = (CloudExplorerControl)Field<KRBTabControl.KRBTabControl>(form, "krbTabControlRight").SelectedTab.Tag;
                WaitFor(() => right.GetSelectedFolder() != null);
                Select(right, name);
                right.CopySelected(cut);
                Cloud().TryNavigateRelative("tmp");
                Kernel.Instance.Start();
                Cloud().Paste();
                WaitQueue();
                WaitFor(() => !cut || !File.Exists(sftp.Disk(name)));
                string pasted = Path.Combine(root, "tmp", name);
                Console.WriteLine("ftp " + (File.Exists(pasted) && File.ReadAllBytes(pasted).SequenceEqual(data)) + " host " + File.Exists("/tmp/" + name) + " sftp " + Directory.GetFileSystemEntries(sftp.Root).Length);
            }
        }

        /// <summary>The free edition opens one account per provider: a second FTP account is refused (Pro dialog).</summary>
        static void Limit()
        {
            Account second = new Account { Provider = "FTP", Name = "other@127.0.0.1" };
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                {
                    Console.WriteLine("dialog " + dialog.GetType().Name);
                    dialog.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
            form.OpenAccount(second, "");
            timer.Stop();
            Console.WriteLine("tabs " + Field<KRBTabControl.KRBTabControl>(form, "krbTabControlLeft").TabPages.Count);
        }
    
        /// <summary>Answers each modal dialog as it opens: prints its class, then acts on it (the action closes it).</summary>
        static System.Windows.Forms.Timer OnDialogs(Action<Form> act)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += delegate
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
                {
                    Console.WriteLine("dialog " + dialog.GetType().Name);
                    act(dialog);
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>A switch of the cloud pane's toolbar, behind its licence check.</summary>
        static void Switch(string name)
        {
            typeof(CloudExplorerControl).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Cloud(), null);
        }

        static string Listed()
        {
            return string.Join(",", Field<ListView>(Cloud(), "listView").Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(n => n, StringComparer.Ordinal));
        }

        /// <summary>
        /// Encrypt uploads on with file and folder names in the encryption dialog, a.txt and dir dropped on the cloud pane; then, the
        /// account without its password (as in a later run), View original names on (the password prompt) and off again.
        /// </summary>
        static void Encrypt()
        {
            Kernel.Instance.Start();
            using (OnDialogs(dialog =>
            {
                ((AirExplorer.Lists.FormEncryptionSettings)dialog).Password = "pw";
                ((AirExplorer.Lists.FormEncryptionSettings)dialog).EncryptFileNames = ((AirExplorer.Lists.FormEncryptionSettings)dialog).EncryptFolderNames = true;
                ((Button)dialog.AcceptButton).PerformClick();
            }))
            {
                Switch("EncryptUploads");
            }
            Drop(Cloud(), new DataObject(DataFormats.FileDrop, new[] { Path.Combine(local, "a.txt"), Path.Combine(local, "dir") }));
            WaitQueue();
            Print(root);
            Cloud().RefreshFolder();
            Cloud().GetAccount().Password = null;
            using (OnDialogs(dialog =>
            {
                Field<TextBox>(dialog, "textBoxPass").Text = "pw";
                Field<Button>(dialog, "buttonOK").PerformClick();
            }))
            {
                Switch("ViewOriginalNames");
            }
            Console.WriteLine("listed " + Listed());
            Switch("ViewOriginalNames");
            Console.WriteLine("stored " + Listed());
        }

        /// <summary>Zip uploads on (OK in the zip options dialog), dir dropped on the cloud pane; prints the server's entries and the zip's.</summary>
        static void ZipUpload()
        {
            Kernel.Instance.Start();
            using (OnDialogs(dialog => Field<Button>(dialog, "exporterSystem").PerformClick()))
            {
                Switch("ZipUploads");
            }
            Drop(Cloud(), new DataObject(DataFormats.FileDrop, new[] { Path.Combine(local, "dir") }));
            WaitQueue();
            Print(root);
            using (ICSharpCode.SharpZipLib.Zip.ZipFile zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(Path.Combine(root, "dir.zip")))
            {
                foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in zip)
                {
                    Console.WriteLine("zipped " + entry.Name + " " + new StreamReader(zip.GetInputStream(entry)).ReadToEnd());
                }
            }
        }

        /// <summary>Zip uploads switched on with Enter in the zip options dialog, a password typed in both boxes.</summary>
        static void ZipEnter()
        {
            using (OnDialogs(dialog =>
            {
                Field<CheckBox>(dialog, "_FilterSystem").Checked = true;
                Field<TextBox>(dialog, "m_StubSystem").Text = Field<TextBox>(dialog, "m_RegSystem").Text = "pw";
                typeof(Form).GetMethod("ProcessDialogKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { Keys.Enter });
            }))
            {
                Switch("ZipUploads");
            }
            AirExplorer.Classes.ZipOptions zip = Field<AirExplorer.Classes.ZipOptions>(Cloud(), "zipOptions");
            Console.WriteLine("zip " + (zip != null) + " password " + zip?.Password);
        }

        /// <summary>Without a licence, each of the cloud pane's toolbar buttons clicked (the Pro dialog closed); then the buttons' state.</summary>
        static void Pro()
        {
            ToolStripItemCollection buttons = Cloud().Controls.OfType<ToolStrip>().Single().Items;
            using (OnDialogs(dialog => dialog.Close()))
            {
                foreach (ToolStripItem button in buttons)
                {
                    button.PerformClick();
                }
            }
            Console.WriteLine("checked " + string.Join(",", buttons.Cast<ToolStripButton>().Select(b => b.Checked)) + " zip " + (Field<object>(Cloud(), "zipOptions") != null));
        }
    }
}
