/*
 * Runs the application's message loop as one shared context that owns every open MainWindow. The
 * constructor loads settings and the language, may ask for a startup password, then shows the
 * first window, and OpenNewForm adds more windows later. Closing the last window checks for
 * unfinished tasks, runs shutdown steps, may offer an upgrade and ends the thread, while closing
 * any other window runs only that window's own shutdown. ProcessCommandLine handles a -runsync
 * request for a named sync profile after a license check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

internal class MainApplicationContext : ApplicationContext
{
    /// <summary>
    /// Created on first access to Instance, under syncRoot, so two threads cannot both build it.
    /// </summary>
    private static MainApplicationContext instance = null;
    private static Object syncRoot = new Object();

    /// <summary>
    /// Kept in opening order, so index 0 is the primary window; entries are removed in
    /// MainForm_FormClosed.
    /// </summary>
    private List<MainWindow> openForms;

    public static MainApplicationContext Instance
    {
        get
        {
            lock (syncRoot) {
                if (instance == null)
                {
                    instance = new MainApplicationContext();
                }
                return instance;
            }
        }
    }

    public int OpenFormCount
    {
        get
        {
            return openForms.Count;
        }
    }

    public MainWindow GetPrimaryForm()
    {
        if (openForms.Count > 0)
            return openForms[0];
        return null;
    }

    public MainApplicationContext()
        : base()
    {
        SettingsProvider.XiC8eqUno9().ADr8QcJ5GA.kKy8ydtvSQ();

        try
        {
            // If setting the language throws, the user is told and Application.Exit is called, but
            // the constructor carries on, so openForms is still created below.
            Localization2.Localizer.GetInstance().Language = SettingsProvider.XiC8eqUno9().ADr8QcJ5GA.a328nC7Dmh("Language");
        }
        catch
        {
            MessageBox.Show("Language files not found, please reinstall the application to fix the problem", Common.Utilities.CommonUtilities.AppName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            Application.Exit();
        }

        openForms = new List<MainWindow>();

        // The password dialog appears only when EnablePassword is true and StartupPassword is
        // non-empty; cancelling ends the thread before any window is created, leaving openForms
        // empty.
        if (SettingsProvider.XiC8eqUno9().ADr8QcJ5GA.P0S8Xfh49b("EnablePassword", false) && SettingsProvider.XiC8eqUno9().ADr8QcJ5GA.Gpx8pn4AZo("StartupPassword", "").Length > 0)
        {
            PasswordDialog passwordDialog = new PasswordDialog();
            if (passwordDialog.ShowDialog() == DialogResult.Cancel)
            {
                Application.ExitThread();
                return;
            }
        }

        // The first window is built with true, while OpenNewForm builds later windows with false.
        MainWindow frmMain = new MainWindow(true);
        openForms.Add(frmMain);

        frmMain.FormClosing += new FormClosingEventHandler(MainForm_FormClosing);
        frmMain.FormClosed += new FormClosedEventHandler(MainForm_FormClosed);

        frmMain.Show();

        AppContext.Jc7rlpcmjO().M0lr1Btc28();
    }

    private void MainForm_FormClosing(Object sender, FormClosingEventArgs e)
    {
        // The count is still 1 for the last open window, because removal happens afterwards in
        // FormClosed.
        if (openForms.Count == 1)
        {
            bool askPassword = false;
            {
                var runningTasks = AppContext.Jc7rlpcmjO().Tasks.QLCAvTeSo3();
                // A task counts as unfinished unless it is Completed or Cancelled; only then is
                // the dialog shown, and a No answer cancels the close.
                if (runningTasks.Any(t => t.State != TaskState.Completed && t.State != TaskState.Cancelled))
                {
                    using (UpgradeDialog frmTO = new UpgradeDialog())
                    {
                        DialogResult exitTO = frmTO.ShowDialog();
                        if (exitTO == DialogResult.No)
                        {
                            e.Cancel = true;
                            return;
                        }
                        askPassword = frmTO.ImFD4PPWl7();
                    }
                }
            }

            {
                (sender as MainWindow).waxsKWxQRv();
            }

            AppContext.Jc7rlpcmjO().ffxrr2ZqGY(askPassword);
            string newVersion = (sender as MainWindow).JUDsUkErsj();
            if (!String.IsNullOrEmpty(newVersion))
            {
                bool runUpgrader;
                try
                {
                    // For a licensed install the upgrade prompt is skipped when the file at the
                    // path from Dm3OFC4LD4 is missing; if this check or the prompt throws,
                    // runUpgrader becomes true and the release notes are shown anyway.
                    if (LicenseManager.IsLicensed() && !System.IO.File.Exists(SettingsProvider.XiC8eqUno9().ADr8QcJ5GA.Dm3OFC4LD4()))
                        runUpgrader = false;
                    else
                        runUpgrader = (MessageBox.Show(sender as MainWindow, Localization2.Localizer.GetInstance().Translate("NEWVERSION") + ", " + Localization2.Localizer.GetInstance().Translate("UPGRADENOW"), Common.Utilities.CommonUtilities.AppName(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
                }
                catch
                {
                    runUpgrader = true;
                }

                if (runUpgrader)
                {
                    ReleaseNotesForm releaseNotes = new ReleaseNotesForm(newVersion, "");
                    releaseNotes.ShowDialog();
                }
            }
            // Ends the message loop only after the last window; the else branch leaves it running
            // for the remaining windows.
            ExitThread();
        }
        else
        {
            (sender as MainWindow).waxsKWxQRv();
        }
    }

    private void MainForm_FormClosed(Object sender, FormClosedEventArgs e)
    {
        // Runs for each window once its close was not cancelled, keeping OpenFormCount and
        // GetPrimaryForm in step with the visible windows.
        openForms.Remove(sender as MainWindow);
    }

    public void OpenNewForm()
    {
        MainWindow frmMain = new MainWindow(false);
        openForms.Add(frmMain);

        frmMain.FormClosed += new FormClosedEventHandler(MainForm_FormClosed);
        frmMain.FormClosing += new FormClosingEventHandler(MainForm_FormClosing);

        frmMain.Show();
    }

    public void ProcessCommandLine(string[] args)
    {
        // Needs at least a switch and a value, e.g. { "-runsync", "\"Backup\"" }; anything shorter
        // is ignored.
        if (args.Length < 2)
            return;
        
        bool expired;
        DateTime expiration;
        // A false license result shows EncryptionSetupDialog and stops before the switch is even
        // examined.
        if (!LicenseManager.TryGetLicenseExpiry(out expired, out expiration))
        {
            EncryptionSetupDialog frmExpiredLicense = new EncryptionSetupDialog();
            frmExpiredLicense.ShowDialog();
            return;
        }

        if (args[0] == "-runsync")
        {
            string id = args[1];
            // Strips surrounding quotes: "\"Backup\"" has length 8, and Substring(1, 6) gives
            // Backup.
            if (id.StartsWith("\"") && id.EndsWith("\""))
                id = id.Substring(1, id.Length - 2);

            SyncProfile synchro = YIjEL1IjZN6qZUmSP9E.F0JAZMISIws3kZAglES.k8J4u9h2qs().xIZ4mij9L7(id);
            // A null profile for the given id only shows a warning, and no sync is started.
            if (synchro == null)
            {
                MessageBox.Show("Synchronization " + id + " not found", Common.Utilities.CommonUtilities.AppName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                SyncProgressForm frmProgress = new SyncProgressForm();
                frmProgress.qH6jVyGI3l(synchro, true);
                frmProgress.Show();
                // The progress window is shown first and then minimized.
                frmProgress.WindowState = FormWindowState.Minimized;
            }
        }
    }
}
