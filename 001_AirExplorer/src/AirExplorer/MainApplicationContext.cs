/*
 * Runs the application's message loop across any number of main windows, keeping them in a list
 * that drives shutdown. The constructor loads settings and language, may ask for a startup
 * password, opens the first window and starts the transfer manager. Closing the last remaining
 * window asks about unfinished transfers, shuts the transfer manager down and ends the thread,
 * while FormClosed drops each window from the list. Command-line arguments can start a named
 * synchronization after a license check.
 */
using AirExplorer.Dialogs;
using AirExplorer.Sync;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace AirExplorer
{
    internal class MainApplicationContext : ApplicationContext
    {
        public MainApplicationContext()
        {
            // Settings must be loaded before the language and password keys below are read.
            AppSettings.Instance.Config.Load();
            try
            {
                LanguageManager.Instance.Language = AppSettings.Instance.Config.GetString("Language");
            }
            catch
            {
                MessageBox.Show("Language files not found, please reinstall the application to fix the problem", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Application.Exit();
            }
            this.mainForms = new List<MainForm>();
            // The prompt appears only when the password option is on and a non-empty password is
            // stored; cancelling ends the thread before any window exists.
            if (AppSettings.Instance.Config.GetBool("EnablePassword", false) && AppSettings.Instance.Config.GetString("StartupPassword", "").Length > 0)
            {
                StartupPasswordForm passwordForm = new StartupPasswordForm();
                if (passwordForm.ShowDialog() == DialogResult.Cancel)
                {
                    Application.ExitThread();
                    return;
                }
            }
            MainForm mainForm = new MainForm(true);
            this.mainForms.Add(mainForm);
            mainForm.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            mainForm.FormClosed += new FormClosedEventHandler(this.MainForm_FormClosed);
            mainForm.Show();
            // Transfers start only after the first window is shown, so a cancelled password prompt
            // never reaches this line.
            TransferManager.Instance.Start();
        }

        public static MainApplicationContext Instance
        {
            get
            {
                // Created on first access and reused afterwards.
                return MainApplicationContext.instance = MainApplicationContext.instance ?? new MainApplicationContext();
            }
        }

        public int WindowCount
        {
            get
            {
                return this.mainForms.Count;
            }
        }

        public MainForm GetFirstWindow()
        {
            return (this.mainForms.Count > 0) ? this.mainForms[0] : null;
        }

        private void MainForm_FormClosing(object e, FormClosingEventArgs f)
        {
            // A count of one means this is the last open window, because windows leave the list
            // only in FormClosed, after closing has gone ahead.
            if (this.mainForms.Count == 1)
            {
                bool flag = false;
                List<TransferTask> list = TransferManager.Instance.Tasks.GetAll();
                // The dialog is needed only if some task is neither completed nor cancelled;
                // answering No cancels the close and keeps everything running.
                if (list.Any<TransferTask>(x => x.State != TransferState.Completed && x.State != TransferState.Cancelled))
                {
                    using (ExitConfirmationForm exitConfirmationForm = new ExitConfirmationForm())
                    {
                        DialogResult dialogResult = exitConfirmationForm.ShowDialog();
                        if (dialogResult == DialogResult.No)
                        {
                            f.Cancel = true;
                            return;
                        }
                        // The dialog's choice tells Shutdown whether to cancel pending tasks; with
                        // no pending tasks the flag stays false.
                        flag = exitConfirmationForm.ShouldCancelTasks();
                    }
                }
                TransferManager.Instance.Shutdown(flag);
                ExitThread();
            }
        }

        private void MainForm_FormClosed(object e, FormClosedEventArgs f)
        {
            this.mainForms.Remove((MainForm)e);
        }

        public void OpenNewWindow()
        {
            MainForm mainForm = new MainForm(false);
            this.mainForms.Add(mainForm);
            mainForm.FormClosed += new FormClosedEventHandler(this.MainForm_FormClosed);
            mainForm.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            mainForm.Show();
        }

        public void ProcessCommandLine(string[] e)
        {
            // At least two arguments are needed, a switch and its value, e.g. -runsync "Nightly".
            if (e.Length < 2)
            {
                return;
            }
            bool flag;
            DateTime d;
            if (!LicenseChecker.CheckLicense(out flag, out d))
            {
                LicenseForm licenseForm = new LicenseForm();
                licenseForm.ShowDialog();
                return;
            }
            if (e[0] == "-runsync")
            {
                string text = e[1];
                // Surrounding quotes are stripped, so "Nightly" becomes Nightly before the name
                // lookup.
                if (text.StartsWith("\"") && text.EndsWith("\""))
                {
                    text = text.Substring(1, text.Length - 2);
                }
                Synchronization synchronization = SyncManager.Instance.FindByName(text);
                if (synchronization == null)
                {
                    MessageBox.Show("Synchronization " + text + " not found", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                SyncForm syncForm = new SyncForm();
                syncForm.Initialize(synchronization, true);
                syncForm.Show();
                syncForm.WindowState = FormWindowState.Minimized;
            }
        }

        private static MainApplicationContext instance;

        private List<MainForm> mainForms;
    }
}
