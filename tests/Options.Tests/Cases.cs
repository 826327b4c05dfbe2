using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AirExplorer.Core;
using AppConfiguration;
using CloudClient;
using ApplicationLauncher;
using OptionsDialog;

namespace Options.Tests
{
    /// <summary>
    /// The cases, each run in a process of its own (Options.Tests.exe CASE); a case prints what it found,
    /// an exception fails it.
    /// </summary>
    public static class Cases
    {
        [STAThread]
        public static int Main(string[] args)
        {
            switch (args[0])
            {
                case "save": Save(); break;
                case "logs": Logs(); break;
                case "read": Read(); break;
                case "pro": Pro(); break;
                case "password": Password(args[1]); break;
                case "clear": Clear(); break;
                case "mailsave": MailSave(); break;
                case "mailsend": MailSend(); break;
                case "bandwidth": Bandwidth(args[1]); break;
            }
            return 0;
        }

        static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        /// <summary>Prints each modal dialog as it opens and lets <paramref name="answer"/> close it (else Cancel).</summary>
        static System.Windows.Forms.Timer Dialogs(Func<Form, bool> answer)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (form.Modal && form.Visible && form.DialogResult == DialogResult.None)
                    {
                        Console.WriteLine("dialog " + form.GetType().Name);
                        if (!answer(form))
                        {
                            form.DialogResult = DialogResult.Cancel;
                        }
                    }
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>The free edition's choices through the dialog, saved with OK.</summary>
        static void Save()
        {
            AppSettings.GetInstance().configStore.Load();
            using (OptionsForm form = new OptionsForm())
            {
                form.Shown += delegate
                {
                    Field<NumericUpDown>(form, "numericUpDownRetries").Value = 9;
                    Field<NumericUpDown>(form, "numericUpDownDownloads").Value = 3;
                    Field<NumericUpDown>(form, "numericUpDownUploads").Value = 4;
                    Field<CheckBox>(form, "checkBoxHidden").Checked = true;
                    Field<CheckBox>(form, "checkBoxClearCompleted").Checked = true;
                    Field<CheckBox>(form, "checkBoxLogLevel").Checked = true;
                    Field<Button>(form, "buttonOK").PerformClick();
                };
                Console.WriteLine("result " + form.ShowDialog());
            }
        }

        /// <summary>
        /// Saves the log options in the dialog (no detailed log, saved to a folder of the per-user one), logs a
        /// normal and a detailed entry, and prints the logs window's rows and the log file.
        /// </summary>
        static void Logs()
        {
            string folder = System.IO.Path.Combine(AppSettings.GetInstance().configStore.GetDataFolder(), "logs");
            System.IO.Directory.CreateDirectory(folder);
            using (OptionsForm form = new OptionsForm())
            {
                form.Shown += delegate
                {
                    Field<CheckBox>(form, "checkBoxLogLevel").Checked = false;
                    Field<CheckBox>(form, "checkBoxLogToFile").Checked = true;
                    Field<TextBox>(form, "textBoxLogPath").Text = folder;
                    Field<Button>(form, "buttonOK").PerformClick();
                };
                form.ShowDialog();
            }
            CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Normal, "normal entry");
            CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.Detailed, "detailed entry");
            using (Form logs = new AppForms.LogsForm())
            {
                foreach (ListViewItem row in logs.Controls.OfType<ListView>().Single().Items)
                {
                    Console.WriteLine("row " + row.SubItems[1].Text + " " + row.SubItems[2].Text);
                }
            }
            foreach (string file in System.IO.Directory.GetFiles(folder))
            {
                Console.WriteLine("file " + System.IO.File.ReadAllText(file).Replace("\t", " "));
            }
        }

        /// <summary>The dialog at the next start, and the values the program reads.</summary>
        static void Read()
        {
            AppSettings.GetInstance().configStore.Load();
            using (OptionsForm form = new OptionsForm())
            {
                Console.WriteLine("dialog language " + Field<ComboBox>(form, "comboBoxLanguage").SelectedValue + " retries " + Field<NumericUpDown>(form, "numericUpDownRetries").Value +
                    " downloads " + Field<NumericUpDown>(form, "numericUpDownDownloads").Value + " uploads " + Field<NumericUpDown>(form, "numericUpDownUploads").Value +
                    " hidden " + Field<CheckBox>(form, "checkBoxHidden").Checked + " clear " + Field<CheckBox>(form, "checkBoxClearCompleted").Checked +
                    " detailed " + Field<CheckBox>(form, "checkBoxLogLevel").Checked);
            }
            AirExplorer.XmlSettings settings = AppSettings.GetInstance().configStore;
            Console.WriteLine("store Retries " + settings.GetInt("Retries", 6) + " SimultaneousDownloads " + settings.GetInt("SimultaneousDownloads", 5) +
                " SimultaneousUploads " + settings.GetInt("SimultaneousUploads", 5) + " ClearCompleted " + settings.GetInt("ClearCompleted"));
        }

        /// <summary>Each Pro-only choice of the dialog, made without a licence.</summary>
        static void Pro()
        {
            using (Dialogs(form => false))
            using (OptionsForm form = new OptionsForm())
            {
                form.Shown += delegate
                {
                    foreach (string name in new[] { "checkBoxProtect", "checkBoxDownloadSpeedLimit", "checkBoxUploadSpeedLimit", "checkBoxLogToFile", "checkBoxCommandLine" })
                    {
                        CheckBox box = Field<CheckBox>(form, name);
                        box.Checked = true;
                        box.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { EventArgs.Empty });
                        Console.WriteLine(name + " " + box.Checked);
                    }
                    NumericUpDown downloads = Field<NumericUpDown>(form, "numericUpDownDownloads");
                    downloads.Value = 8;
                    Console.WriteLine("downloads " + downloads.Value);
                    form.Close();
                };
                form.ShowDialog();
            }
        }

        /// <summary>The start with a startup password, the given one typed.</summary>
        static void Password(string typedPassword)
        {
            string[] typed = { typedPassword };
            int tries = 0;
            bool warned = false;
            using (Dialogs(form =>
            {
                // A refused password leaves the prompt open behind its warning; it is cancelled once the warning is closed.
                if (form is Renci.Schemes.FormPasswordInitial && tries == typed.Length && !warned)
                {
                    return true;
                }
                if (!(form is Renci.Schemes.FormPasswordInitial) || tries == typed.Length)
                {
                    warned = true;
                    return false;
                }
                string password = typed[tries++];
                Field<TextBox>(form, "passwordTextBox").Text = password;
                // Clicked after this tick: a refusal opens a message box, which a later tick closes.
                form.BeginInvoke((Action)(() =>
                {
                    Field<Button>(form, "okBtn").PerformClick();
                    Console.WriteLine("after " + password + " " + form.DialogResult);
                }));
                return true;
            }))
            {
                MainApplicationContext context = new MainApplicationContext();
                Console.WriteLine("windows " + context.GetWindowCount());
                Kernel.Instance.Stop(true);
                Environment.Exit(0);
            }
        }

        /// <summary>A finished transfer in the engine's queue, as the saved ClearCompleted setting treats it.</summary>
        static void Clear()
        {
            AppSettings.GetInstance().configStore.Load();
            Kernel.Instance.Tasks.Add(new DoneTask());
            Kernel.Instance.Start();
            Thread.Sleep(4000);
            Console.WriteLine("tasks " + Kernel.Instance.Tasks.GetList().Count);
            Kernel.Instance.Stop(true);
        }

        /// <summary>The mail settings typed into their dialog and saved with OK, the settings file written as the main window does when it closes.</summary>
        static void MailSave()
        {
            AppSettings.GetInstance().configStore.Load();
            using (CloudClient.Forms.FormEmailSettings form = new CloudClient.Forms.FormEmailSettings())
            {
                form.Shown += delegate
                {
                    Field<TextBox>(form, "textBoxServer").Text = "127.0.0.1";
                    Field<ComboBox>(form, "comboBoxPort").Text = "587";
                    Field<CheckBox>(form, "checkBoxEnableSSL").Checked = false;
                    Field<TextBox>(form, "textBoxFrom").Text = "sender@mail.example";
                    Field<TextBox>(form, "textBoxFromName").Text = "Sender";
                    Field<TextBox>(form, "textBoxDestination").Text = "reports@mail.example";
                    Field<Button>(form, "buttonOK").PerformClick();
                };
                form.ShowDialog();
            }
            AppSettings.GetInstance().configStore.Save();
        }

        /// <summary>At the next start: the dialog's test mail, then a result mail as /emailresult sends it.</summary>
        static void MailSend()
        {
            AppSettings.GetInstance().configStore.Load();
            using (Dialogs(form => form is CloudClient.Forms.FormEmailSettings))
            using (CloudClient.Forms.FormEmailSettings form = new CloudClient.Forms.FormEmailSettings())
            {
                form.Shown += delegate
                {
                    Console.WriteLine("port " + Field<ComboBox>(form, "comboBoxPort").Text + " ssl " + Field<CheckBox>(form, "checkBoxEnableSSL").Checked);
                    form.BeginInvoke((Action)(() =>
                    {
                        Field<Button>(form, "buttonTest").PerformClick();
                        form.Close();
                    }));
                };
                form.ShowDialog();
            }
            string message;
            AirExplorer.Listeners.FacadeIdentifier.SendEmail("upload task executed - OK", "Command upload executed", false, out message);
            Console.WriteLine("result " + message);
        }

        /// <summary>The task editor's bandwidth scheduler on a new schedule file: 100 KB/s for every upload hour, saved with OK.</summary>
        static void Bandwidth(string path)
        {
            AppSettings.GetInstance().configStore.Load();
            using (AirExplorer.Listeners.FormBandwidth form = new AirExplorer.Listeners.FormBandwidth(true, path))
            {
                form.Shown += delegate
                {
                    AirExplorer.Licensing.ParameterTokenLicense grid = Field<AirExplorer.Licensing.ParameterTokenLicense>(form, "specificationClient");
                    Field<TabControl>(grid, "tabControl1").SelectedTab = Field<TabPage>(grid, "tabPageUpload");
                    Field<DataGridView>(grid, "dataGridViewUpload").SelectAll();
                    Field<NumericUpDown>(grid, "numericUpDownLimit").Value = 100;
                    Field<Button>(grid, "buttonSet").PerformClick();
                    Field<Button>(form, "m_BroadcasterClient").PerformClick();
                };
                Console.WriteLine("result " + form.ShowDialog() + " file " + form.GetConfigFile());
            }
        }

        class DoneTask : UploadTask
        {
            public override void Start()
            {
                State = TaskState.Completed;
            }
        }
    }
}
