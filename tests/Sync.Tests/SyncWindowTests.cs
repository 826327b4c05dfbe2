using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using AirExplorer.Core;
using AppConfiguration;
using SyncTasks;
using CloudClient.Model;
using FolderSync;
using Xunit;

namespace Sync.Tests
{
    /// <summary>
    /// The sync window (SyncForm) as the main window's Sync menu and -runsync open it, on a display (xvfb-run).
    /// A timer answers the modal windows it opens: OK in the options dialog, and it closes (and records) the
    /// message boxes and the licence dialog.
    /// </summary>
    public partial class SyncTests
    {
        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Pumps the UI until done() or a minute passes; the timer answers the modal windows meanwhile.</summary>
        static List<string> Pump(Func<List<string>, bool> done, Action start = null)
        {
            var seen = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f is FileSync.UI.SyncConfigForm && f.Visible)
                        Field<Button>(f, "buttonOK").PerformClick();
                    else if (f.GetType().Name.Contains("MessageBox") || f is Renci.Schemes.ServiceRequest)
                    {
                        FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        seen.Add(f.GetType().Name + ": " + (text != null ? text.GetValue(f) : f.Text));
                        f.Close();
                    }
                }
            };
            timer.Start();
            start?.Invoke();
            DateTime end = DateTime.UtcNow.AddMinutes(1);
            while (!done(seen) && DateTime.UtcNow < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            timer.Stop();
            return seen;
        }

        [Fact]
        public void Window_SyncCurrentFolders_ComparesThenMirrors_AndSaveIsBehindTheLicence()
        {
            var p = Pair();
            // As the Sync menu hands the panes' folders over: the local pane's item and the FTP folder.
            var form = new SyncForm();
            Pump(seen => Field<DataGridView>(form, "dataGridView").DataSource != null, () =>
            {
                form.StartSyncSession(new LocalFolderItem(p.local), p.right, null);
                form.Show();
            });
            FolderSyncTask task = Field<FolderSyncTask>(form, "syncTask");
            Assert.Equal(4, task.GetPendingCount());
            Assert.Equal(4, ((System.Collections.IList)Field<DataGridView>(form, "dataGridView").DataSource).Count);
            Assert.Equal("right both", Read(p.remote, "both.txt"));

            Field<ToolStripButton>(form, "buttonCompare").PerformClick();
            List<string> shown = Pump(seen => seen.Count > 0);
            Assert.Single(shown);
            Assert.Equal("left both", Read(p.remote, "both.txt"));
            Assert.Equal("only left", Read(p.remote, "onlyleft.txt"));
            Assert.Null(Read(p.remote, "onlyright.txt"));
            // The summary: the report window.
            Field<Button>(form, "buttonViewReport").PerformClick();
            Assert.Single(Application.OpenForms.OfType<CloudClient.Sync.FormSyncSummary>()).Close();

            // Saving the pair needs the licence: without one, the licence dialog opens and nothing is saved.
            Assert.Contains("ServiceRequest", Pump(seen => seen.Count > 0, () => Field<ToolStripButton>(form, "buttonSave").PerformClick()).Single());
            Assert.Null(SyncTaskManager.Instance.FindByName(Path.GetFileName(p.local)));
            form.Close();
        }

        [Fact]
        public void OptionsDialog_KeepsTheHashBoxTheUserSet_WhenTheModeChanges()
        {
            using (var dialog = new FileSync.UI.SyncConfigForm())
            {
                dialog.LoadOptions(new AirExplorer.Synchronization.DefaultSyncOptions(), true);
                // Its mode buttons are wired when it is first shown.
                dialog.Show();
                for (int i = 0; i < 25; i++) { Application.DoEvents(); Thread.Sleep(20); }
                CheckBox hash = Field<CheckBox>(dialog, "checkBoxCompare");
                bool wanted = !hash.Checked;
                hash.Checked = wanted;
                Field<RadioButton>(dialog, "radioButtonUpdate").PerformClick();
                Assert.IsType<AirExplorer.Synchronization.UpdateSyncConfig>(dialog.currentOptions);
                Assert.Equal(wanted, hash.Checked);
                Field<Button>(dialog, "buttonOK").PerformClick();
                Assert.Equal(wanted, dialog.currentOptions.CompareHash);
            }
        }

        [Fact]
        public void LoadSavedSync_ListsTheSavedSyncs_AndLoadsTheChosenOneIntoTheWindow()
        {
            AppSettings.GetInstance().configStore.Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The menu item is behind the licence check: without a licence it opens the licence dialog.
            var main = FormatterServices.GetUninitializedObject(typeof(AppForms.MainForm));
            MethodInfo menu = main.GetType().GetMethod("loadSavedSynchronizationToolStripMenuItem_Click", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Contains("ServiceRequest", Pump(seen => seen.Count > 0, () => menu.Invoke(main, new object[] { null, EventArgs.Empty })).Single());

            var p = Pair();
            ZALRIZO.AccountManager.GetInstance().List.Add(Kernel.Instance.GetManager(p.right).Account);
            SyncTaskManager.Instance.Load();
            var task = new FolderSyncTask(p.left, p.right);
            task.SetOptions(new AirExplorer.Synchronization.DefaultSyncOptions(), false);
            SyncTaskManager.Instance.AddOrReplace(task.CreateSyncSummary("Nightly"));
            SyncTaskManager.Instance.AddOrReplace(task.CreateSyncSummary("Weekly"));

            // Behind the check, as the menu does it: the dialog, then the window compares the chosen pair.
            var dialog = new AppForms.LoadSyncDialog();
            ListBox list = Field<ListBox>(dialog, "listBox1");
            Assert.Equal(new[] { "Weekly", "Nightly" }, list.Items.Cast<string>());
            list.SelectedItem = "Nightly";
            Assert.Equal(p.local, Field<Label>(dialog, "labelPathLeft").Text);
            dialog.Show();
            Field<Button>(dialog, "buttonOK").PerformClick();
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
            var form = new SyncForm();
            Pump(seen => Field<DataGridView>(form, "dataGridView").DataSource != null, () =>
            {
                form.StartCompare(dialog.GetSelectedSync(), false);
                form.Show();
            });
            Assert.Equal(4, Field<FolderSyncTask>(form, "syncTask").GetPendingCount());
            Assert.Equal("right both", Read(p.remote, "both.txt"));
            form.Close();
        }

        [Fact]
        public void RunSync_PassedToTheProgram_RunsTheSavedSync_AndUnknownNameIsNotFound()
        {
            string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), data = Path.Combine(config, "AirExplorer");
            AppSettings.GetInstance().configStore.Folder = data;
            SyncTaskManager.Instance.Load();
            var context = (ApplicationLauncher.MainApplicationContext)FormatterServices.GetUninitializedObject(typeof(ApplicationLauncher.MainApplicationContext));
            Assert.Contains("Synchronization Nightly not found", Pump(seen => seen.Count > 0, () => context.HandleCommandLine(new[] { "-runsync", "\"Nightly\"" })).Single());
            Assert.Empty(Application.OpenForms.OfType<SyncForm>());

            // The program as a user starts it, its accounts and saved syncs in its settings folder: Program.Main
            // hands its arguments to its main window as WM_COPYDATA, which runs the sync.
            var p = Pair();
            var accounts = new XmlDocument();
            accounts.LoadXml("<CloudAccounts version=\"1.0\"><accounts /></CloudAccounts>");
            accounts.DocumentElement["accounts"].AppendChild(Kernel.Instance.GetManager(p.right).Account.ExportToXmlElement(accounts.DocumentElement["accounts"]));
            accounts.Save(Path.Combine(data, "Accounts.xml"));
            var task = new FolderSyncTask(p.left, p.right);
            task.SetOptions(new AirExplorer.Synchronization.UpdateSyncConfig(), false);
            new SyncTaskManager().AddOrReplace(task.CreateSyncSummary("Nightly"));
            string exe = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(GetType().Assembly.CodeBase).LocalPath), "../../../../../build/app/AirExplorer.exe"));
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" -runsync Nightly") { UseShellExecute = false };
            // The same user: Mono keeps the key of the account's protected strings in the user's settings folder.
            string keys = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "keypairs");
            Directory.CreateDirectory(Path.Combine(config, ".mono", "keypairs"));
            foreach (string key in Directory.GetFiles(keys))
                File.Copy(key, Path.Combine(config, ".mono", "keypairs", Path.GetFileName(key)));
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = config;
            using (Process program = Process.Start(info))
            {
                DateTime end = DateTime.UtcNow.AddMinutes(1);
                while ((Read(p.remote, "onlyleft.txt") != "only left" || Read(p.remote, "leftnew.txt") != "left new") && DateTime.UtcNow < end && !program.HasExited)
                    Thread.Sleep(200);
                if (!program.HasExited)
                    program.Kill();
            }
            Assert.Equal("right both", Read(p.remote, "both.txt"));
            Assert.Equal("left new", Read(p.remote, "leftnew.txt"));
            Assert.Equal("only left", Read(p.remote, "onlyleft.txt"));
            Assert.Equal("only right", Read(p.remote, "onlyright.txt"));
        }
    }
}
