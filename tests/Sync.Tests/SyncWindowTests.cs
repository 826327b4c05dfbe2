using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using AirExplorer.Core;
using AppConfiguration;
using BBOOKGPEGMDOOCKGDFEHJHPPLIKHLAPMJGAC;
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

            // Saving the pair needs the licence: without one, the licence dialog opens and nothing is saved.
            Assert.Contains("ServiceRequest", Pump(seen => seen.Count > 0, () => Field<ToolStripButton>(form, "buttonSave").PerformClick()).Single());
            Assert.Null(SyncTaskManager.Instance.FindByName(Path.GetFileName(p.local)));
            form.Close();
        }

        [Fact]
        public void RunSync_OpensTheWindowAndRunsTheSavedSync_AndUnknownNameIsNotFound()
        {
            AppSettings.GetInstance().configStore.Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var context = (ApplicationLauncher.MainApplicationContext)FormatterServices.GetUninitializedObject(typeof(ApplicationLauncher.MainApplicationContext));

            Assert.Contains("Synchronization Nightly not found", Pump(seen => seen.Count > 0, () => context.HandleCommandLine(new[] { "-runsync", "\"Nightly\"" })).Single());
            Assert.Empty(Application.OpenForms.OfType<SyncForm>());

            var p = Pair();
            // The saved pair names its account, which the program finds among the accounts it keeps.
            ZALRIZO.AccountManager.GetInstance().List.Add(Kernel.Instance.GetManager(p.right).Account);
            var task = new FolderSyncTask(p.left, p.right);
            task.SetOptions(new AirExplorer.Synchronization.UpdateSyncConfig(), false);
            SyncTaskManager.Instance.AddOrReplace(task.CreateSyncSummary("Nightly"));
            context.HandleCommandLine(new[] { "-runsync", "\"Nightly\"" });
            SyncForm form = Application.OpenForms.OfType<SyncForm>().Single();
            List<string> shown = Pump(seen => seen.Count > 0);
            Assert.Single(shown);
            Assert.Equal("right both", Read(p.remote, "both.txt"));
            Assert.Equal("left new", Read(p.remote, "leftnew.txt"));
            Assert.Equal("only left", Read(p.remote, "onlyleft.txt"));
            Assert.Equal("only right", Read(p.remote, "onlyright.txt"));
            form.Close();
        }
    }
}
