/*
 * Hosts the application's main window: a toolbar that switches between three embedded panels
 * (explorer, search, scheduler), a status strip for log text and transfer progress, and menu
 * commands for sync, accounts, options, licensing, help and update checks. The constructor builds
 * and translates the toolbar. FormMain_Load then creates the panels, subscribes to task-queue, log
 * and license events, and restores the saved window geometry. SaveAndDisconnect later unsubscribes
 * and writes that geometry back. Events raised off the UI thread are marshalled with BeginInvoke
 * before any control is touched, and the update check keeps at most one WebClient alive at a time
 * in versionClient.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Diagnostics;
using System.Text;
using CloudClient;
using CloudClient.Model;
using CloudClient.PanelSearch;
using CloudClient.Export;
using System.Globalization;
using AirExplorer;
using AirExplorer.Core;
using AppConfiguration;
using ApplicationLauncher;
using FileTransfer;
using Localization2;
using OptionsDialog;
using AirExplorer.Properties;
using Renci.Consumers;

namespace AppForms
{
	/// <summary>
	/// Top-level window that owns the three content panels and routes menu and toolbar commands to
	/// them or to the dialogs they open; the panel fields stay null until the Load event runs.
	/// </summary>
	internal class MainForm : Form
	{
        /// <summary>
        /// Embedded explorer panel, created in FormMain_Load; it is the panel shown at start and
        /// the target of the drag-over and OpenAccountFolder calls.
        /// </summary>
        private TransferForm explorerPanel;
        /// <summary>
        /// Embedded search panel, created hidden in FormMain_Load and shown only through
        /// toolStripButtonSearch_Click or SearchInFolder.
        /// </summary>
        private SearchPanel searchPanel;
        /// <summary>
        /// Embedded scheduler panel, created hidden in FormMain_Load; SaveAndDisconnect calls
        /// Disconnect on it.
        /// </summary>
        private FormSchedule schedulePanel;
        /// <summary>
        /// Non-null only while a version request is in flight; CheckVersion returns early when it
        /// is set, so two checks can never overlap, and both the failure path and the completion
        /// handler reset it to null.
        /// </summary>
        private WebClient versionClient = null;
        /// <summary>
        /// Set from the constructor argument; when true, FormMain_Load logs the product version and
        /// starts an automatic update check.
        /// </summary>
        private bool checkForUpdates = false;
        /// <summary>
        /// True between a user-started check and the end of its completion handler; it selects a
        /// dialog instead of a status-line message for "no new version" and suppresses the promo
        /// window.
        /// </summary>
        private bool manualVersionCheck;
        /// <summary>
        /// Holds the update address accepted by the completion handler; it stays null until a check
        /// returns a new version that passes the address test.
        /// </summary>
        private string newVersionUrl;
        /// <summary>
        /// Last state other than Minimized, recorded by FormMain_Resize and reapplied when the tray
        /// icon is clicked, so the window comes back maximized if it was maximized before.
        /// </summary>
        private FormWindowState lastWindowState;

        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonExplore;
        private System.Windows.Forms.ToolStripButton toolStripButtonSearch;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonView;
        private System.Windows.Forms.ToolStripMenuItem onePanelToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem twoPanelsToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButtonAccounts;
        private System.Windows.Forms.ToolStripButton toolStripButtonOptions;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonHelp;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem newWindowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sendUsBugsAndRequestsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpWebToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem checkUpdatesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem facebookPageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem followUsInTwitterToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonSyncMenu;
        private System.Windows.Forms.ToolStripMenuItem currentFoldersToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem loadSavedSynchronizationToolStripMenuItem;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonPro;
        private System.Windows.Forms.ToolStripMenuItem buyProVersionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem enterActivationCodeToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelLog;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelTotal;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusSpeedDown;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelSpeedUp;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem logsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem winLepImageCompressorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem commandLineToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButtonScheduler;
        private System.Windows.Forms.ToolStripMenuItem mountCloudDriveToolStripMenuItem;
        private System.Windows.Forms.NotifyIcon notifyIcon1;

        /// <summary>
        /// Read-only to callers; assigned only in VersionClient_DownloadStringCompleted after the
        /// returned address is checked.
        /// </summary>
        public string NewVersionUrl
        {
            get { return newVersionUrl; }
            private set { newVersionUrl = value; }
        }

        /// <summary>
        /// The order matters: every control must exist (InitializeComponent) before colours,
        /// translated texts and icons are applied, and the renderer is set globally on
        /// ToolStripManager, so it affects every tool strip in the process.
        /// </summary>
        public MainForm(bool checkForUpdates)
        {
            this.checkForUpdates = checkForUpdates;
            InitializeComponent();
            toolStrip1.BackColor = Color.White;
            toolStripContainer1.TopToolStripPanel.BackColor = Color.White;
            ToolStripManager.Renderer = new Win10ToolStripRenderer();

            // Runs before InitializeFolders and before the title line that reads the product name
            // and version.
            AppInfo.Initialize();

            // Drag & Drop
            toolStripButtonExplore.AllowDrop = true;
            // Together with DragOver, this lets a file dragged from outside land on the Explore
            // button with a copy cursor instead of a "no drop" one.
            toolStripButtonExplore.DragEnter += new DragEventHandler(toolStripButtonExplore_DragEnter);
            toolStripButtonExplore.DragOver += new DragEventHandler(toolStripButtonExplore_DragOver);

            // Fills in the translated text of every toolbar button and menu item; it has to run
            // after InitializeComponent, which assigns the designer's English defaults.
            p2pPatch();

            // Title becomes "<product> v<version>"; UpdateLicenseInfo later rewrites it with "
            // Pro" appended.
            Text = AppInfo.GetProductName() + " v" + AppInfo.GetVersion();

            
            AppInfo.InitializeFolders();

            // Icons toolstrip
            ImageLoader.PrepareToolStrip(toolStrip1);

            // Each LoadIcon call receives the designer image as its last argument, used as the
            // fallback for the requested file name and pixel size (32 for toolbar buttons, 16 for
            // menu items).
            toolStripButtonExplore.Image = ImageLoader.LoadIcon("explorar32x32.png", 32, this, toolStripButtonExplore.Image);
            toolStripButtonAccounts.Image = ImageLoader.LoadIcon("cuentas32x32.png", 32, this, toolStripButtonAccounts.Image);
            toolStripButtonOptions.Image = ImageLoader.LoadIcon("opciones32x32.png", 32, this, toolStripButtonOptions.Image);
            toolStripButtonSearch.Image = ImageLoader.LoadIcon("buscar32x32.png", 32, this, toolStripButtonSearch.Image);
            
            toolStripDropDownButtonView.Image = ImageLoader.LoadIcon("interface32x32.png", 32, this, toolStripDropDownButtonView.Image);
            toolStripDropDownButtonHelp.Image = ImageLoader.LoadIcon("ayuda32x32.png", 32, this, toolStripDropDownButtonHelp.Image);
            toolStripDropDownButtonPro.Image = ImageLoader.LoadIcon("pro32x32.png", 32, this, toolStripDropDownButtonPro.Image);

            toolStripDropDownButtonSyncMenu.Image = ImageLoader.LoadIcon("sincronizar32x32.png", 32, this, toolStripDropDownButtonSyncMenu.Image);
            toolStripButtonScheduler.Image = ImageLoader.LoadIcon("schedule32x32.png", 32, this, toolStripButtonScheduler.Image);

            currentFoldersToolStripMenuItem.Image = ImageLoader.LoadIcon("sinchronize16x16.png", 16, this, currentFoldersToolStripMenuItem.Image);
            loadSavedSynchronizationToolStripMenuItem.Image = ImageLoader.LoadIcon("cargarsincronizacion16x16.png", 16, this, loadSavedSynchronizationToolStripMenuItem.Image);
            onePanelToolStripMenuItem.Image = ImageLoader.LoadIcon("unaventana16x16.png", 16, this, onePanelToolStripMenuItem.Image);
            twoPanelsToolStripMenuItem.Image = ImageLoader.LoadIcon("dosventanas16x16.png", 16, this, twoPanelsToolStripMenuItem.Image);
            newWindowToolStripMenuItem.Image = ImageLoader.LoadIcon("abrirventana16x16.png", 16, this, newWindowToolStripMenuItem.Image);
            logsToolStripMenuItem.Image = ImageLoader.LoadIcon("log16x16.png", 16, this, logsToolStripMenuItem.Image);
            commandLineToolStripMenuItem.Image = ImageLoader.LoadIcon("cmd_icon.png", 16, this, commandLineToolStripMenuItem.Image);
            buyProVersionToolStripMenuItem.Image = ImageLoader.LoadIcon("premium16x16.png", 16, this, buyProVersionToolStripMenuItem.Image);
            enterActivationCodeToolStripMenuItem.Image = ImageLoader.LoadIcon("licence16x16.png", 16, this, enterActivationCodeToolStripMenuItem.Image);

            sendUsBugsAndRequestsToolStripMenuItem.Image = ImageLoader.LoadIcon("sugerencias16x16.png", 16, this, sendUsBugsAndRequestsToolStripMenuItem.Image);
            checkUpdatesToolStripMenuItem.Image = ImageLoader.LoadIcon("actualizaciones16x16.png", 16, this, checkUpdatesToolStripMenuItem.Image);
            helpWebToolStripMenuItem.Image = ImageLoader.LoadIcon("ayuda16x16.png", 16, this, helpWebToolStripMenuItem.Image);
            followUsInTwitterToolStripMenuItem.Image = ImageLoader.LoadIcon("favicontwitter.png", 16, this, followUsInTwitterToolStripMenuItem.Image);
            facebookPageToolStripMenuItem.Image = ImageLoader.LoadIcon("faviconfacebook.png", 16, this, facebookPageToolStripMenuItem.Image);
            aboutToolStripMenuItem.Image = ImageLoader.LoadIcon("cloud16.png", 16, this, aboutToolStripMenuItem.Image);
            // The designer gives this item no image, so null is passed as its fallback.
            mountCloudDriveToolStripMenuItem.Image = ImageLoader.LoadIcon("airlivedrive16x16.png", 16, this, null);
            

            // Lets the strip grow to fit the newly loaded 32-pixel icons and the translated
            // labels, which can be longer than the designer text.
            toolStrip1.AutoSize = true;

        }

        /// <summary>
        /// Sets the translated texts of the toolbar and menu items
        /// </summary>
        private void p2pPatch()
        {
            // Each call fetches the shared Localizer instance and looks up a fixed key; the one
            // used for the help drop-down is also used for the web-help item.
            toolStripButtonExplore.Text = Localizer.GetInstance().Translate("EXPLORE");
            toolStripButtonAccounts.Text = Localizer.GetInstance().Translate("ACCOUNTS");
            toolStripButtonOptions.Text = Localizer.GetInstance().Translate("OPTIONS");
            toolStripButtonSearch.Text = Localizer.GetInstance().Translate("SEARCH");
            toolStripDropDownButtonHelp.Text = Localizer.GetInstance().Translate("HELP");
            toolStripDropDownButtonView.Text = Localizer.GetInstance().Translate("VIEW");
            toolStripDropDownButtonSyncMenu.Text = Localizer.GetInstance().Translate("SYNCHRONIZE");
            commandLineToolStripMenuItem.Text = Localizer.GetInstance().Translate("COMMANDLINE");

            onePanelToolStripMenuItem.Text = Localizer.GetInstance().Translate("ONEPANEL");
            twoPanelsToolStripMenuItem.Text = Localizer.GetInstance().Translate("TWOPANELS");
            newWindowToolStripMenuItem.Text = Localizer.GetInstance().Translate("NEWWINDOW");

            sendUsBugsAndRequestsToolStripMenuItem.Text = Localizer.GetInstance().Translate("SENDERROR");
            // The "..." suffix is appended after translation, so the translated key itself carries
            // no ellipsis.
            aboutToolStripMenuItem.Text = Localizer.GetInstance().Translate("ABOUT") + "...";
            helpWebToolStripMenuItem.Text = Localizer.GetInstance().Translate("HELP");
            checkUpdatesToolStripMenuItem.Text = Localizer.GetInstance().Translate("CHECKVERSION");
            followUsInTwitterToolStripMenuItem.Text = Localizer.GetInstance().Translate("TWITTERFOLLOW");
            facebookPageToolStripMenuItem.Text = Localizer.GetInstance().Translate("FACEBOOKPAGE");

            loadSavedSynchronizationToolStripMenuItem.Text = Localizer.GetInstance().Translate("LOADSYNC");
            currentFoldersToolStripMenuItem.Text = Localizer.GetInstance().Translate("CURRENTFOLDERS");
            buyProVersionToolStripMenuItem.Text = Localizer.GetInstance().Translate("GETPROVERSION");
            toolStripDropDownButtonPro.Text = Localizer.GetInstance().Translate("PROVERSION");
            enterActivationCodeToolStripMenuItem.Text = Localizer.GetInstance().Translate("ENTERACTIVATION");

            logsToolStripMenuItem.Text = Localizer.GetInstance().Translate("LOGS");

            toolStripButtonScheduler.Text = Localizer.GetInstance().Translate("SCHEDULER");

            mountCloudDriveToolStripMenuItem.Text = Localizer.GetInstance().Translate("MOUNTCLOUDDRIVES");
        }

        /// <summary>
        /// Accepting Copy here is what makes the button a valid drop target while something is
        /// dragged across it.
        /// </summary>
        private void toolStripButtonExplore_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy;
        }
        /// <summary>
        /// Hovering a drag over the Explore button switches to the explorer view by simulating a
        /// click, so the user can then drop onto the explorer panel itself; explorerPanel must
        /// already exist, which holds once Load has run.
        /// </summary>
        private void toolStripButtonExplore_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy;
            if (!this.explorerPanel.Visible)
            {
                toolStripButtonExplore.PerformClick();
            }
        }
        /// <summary>
        /// Callable from any thread; off the UI thread it queues itself with BeginInvoke and
        /// returns before the window is actually restored.
        /// </summary>
        public void RestoreWindow()
        {
            if (this.InvokeRequired)
            {
                MethodInvoker invoker = new MethodInvoker(this.RestoreWindow);
                this.BeginInvoke(invoker);
            }
            else
            {
                this.DoRestoreWindow();
            }
        }
        /// <summary>
        /// Delegates to the explorer panel, which is created only in FormMain_Load, so callers must
        /// wait until the form has loaded.
        /// </summary>
        public void OpenAccountFolder(Account account, string folder)
        {
            this.explorerPanel.OpenAccount(account, folder);
        }
        /// <summary>
        /// Runs once before the window is first shown; it creates the embedded panels, wires
        /// long-lived event handlers that SaveAndDisconnect later removes, and restores size,
        /// location and maximized state from the settings store.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            

            // Al cargar esta ventana nos aseguramos que solo existe una instancia en ejecucion

            SingleInstance.Register(this.Handle, "airexplorer-BCB6EDAA-1696-4801-80A1-67E0A04A69C5", 1);

            // status strip icons: set up once the window has its handle, so that Mono makes the
            // (hidden) strip's own handle inside the bottom panel rather than outside the window
            ImageLoader.PrepareToolStrip(statusStrip1);
            // In its tool strip panel Mono lays the strip out as a stack, where the log label keeps its designer
            // width and pushes the speed labels out of the window; the table layout gives it (Spring) the room left.
            statusStrip1.LayoutStyle = ToolStripLayoutStyle.Table;
            // Status icons are loaded here, not in the constructor, because the status strip is
            // prepared only after the window handle exists.
            toolStripStatusSpeedDown.Image = ImageLoader.LoadIcon("arrow_down16x16.png", 16, this, toolStripStatusSpeedDown.Image);
            toolStripStatusLabelSpeedUp.Image = ImageLoader.LoadIcon("arrow_up16x16.png", 16, this, toolStripStatusLabelSpeedUp.Image);

            // Each panel is a Form turned into a child control (TopLevel = false) and docked to
            // fill the content panel; all three overlap, and the view buttons decide which one is
            // visible.
            explorerPanel = new TransferForm();
            explorerPanel.TopLevel = false;
            this.toolStripContainer1.ContentPanel.Controls.Add(explorerPanel);
            explorerPanel.Dock = DockStyle.Fill;
            explorerPanel.Show();

            searchPanel = new SearchPanel();
            searchPanel.TopLevel = false;
            this.toolStripContainer1.ContentPanel.Controls.Add(searchPanel);
            searchPanel.Dock = DockStyle.Fill;
            searchPanel.Hide();

            schedulePanel = new FormSchedule();
            schedulePanel.TopLevel = false;
            this.toolStripContainer1.ContentPanel.Controls.Add(this.schedulePanel);
            schedulePanel.Dock = DockStyle.Fill;
            schedulePanel.Hide();        

            // Reapplies the single-panel layout the user last chose through the View menu.
            if (AppSettings.GetInstance().configStore.IsEnabled("OnePanel"))
            {
                this.explorerPanel.CollapseLayoutToLeft();
            }

            // Restores the saved tabs; SaveAndDisconnect writes them back with SaveTabLayout.
            this.explorerPanel.LoadTabLayout();
            


            // Both subscriptions can fire from background threads; their handlers marshal onto the
            // UI thread themselves.
            Kernel.Instance.Tasks.QueueSizeChanged += new QueueSizeChangedHandler(this.Tasks_QueueSizeChanged);

            Log.Instance.OnLog += new LogDelegate(Instance_OnLog);

            // Start from the designer size and location so that any value rejected below leaves
            // the current geometry unchanged.
            System.Drawing.Size size = this.Size;
            System.Drawing.Point location = this.Location;
            
            // License activation, possibly raised from another thread, leads to UpdateLicenseInfo
            // through License_Activated.
            LicenseChecker.LicenseActivated += new LicenseActivatedHandler(License_Activated);           
            

            // Init size
            try
            {
                // Size is restored only when both stored dimensions are positive; a missing key
                // falls back to the current size, which passes the test and changes nothing.
                if (AppSettings.GetInstance().configStore.GetInt("WindowWidth", size.Width) > 0 & AppSettings.GetInstance().configStore.GetInt("WindowHeight", size.Height) > 0)
                {
				    System.Console.WriteLine("Startup: setting size");
				    size.Width = AppSettings.GetInstance().configStore.GetInt("WindowWidth", size.Width);
                    size.Height = AppSettings.GetInstance().configStore.GetInt("WindowHeight", size.Height);
                }
                // Location is restored only when X lies strictly between 0 and the primary
                // screen's working-area width and Y strictly between 0 and its height; for example
                // X = 0 or X = 1920 on a 1920-pixel-wide area is rejected, so the window cannot
                // open at or beyond the edge.
                if (AppSettings.GetInstance().configStore.GetInt("WindowLocationX", location.X) < Screen.PrimaryScreen.WorkingArea.Width & AppSettings.GetInstance().configStore.GetInt("WindowLocationX", location.X) > 0 &
                    AppSettings.GetInstance().configStore.GetInt("WindowLocationY", location.Y) < Screen.PrimaryScreen.WorkingArea.Height & AppSettings.GetInstance().configStore.GetInt("WindowLocationY", location.Y) > 0)
                {
				    System.Console.WriteLine("Startup: setting location");
				    location.X = AppSettings.GetInstance().configStore.GetInt("WindowLocationX", location.X);
                    location.Y = AppSettings.GetInstance().configStore.GetInt("WindowLocationY", location.Y);
                }
                // Maximizing here leaves the restored normal size and location in place for when
                // the user un-maximizes.
                if (AppSettings.GetInstance().configStore.GetBool("StartMaximized", false))
                {
                    this.WindowState = FormWindowState.Maximized;
                }
            }
            catch 
            {
                // Any settings read failure discards partial results and keeps the designer
                // geometry.
                size = Size;
                location = Location;
            }

            Size = size;
            Location = location;

            
            // The two checks are separate but share one flag: the version line goes to the log
            // first, then the network check starts.
            if (checkForUpdates)
            {
                Log.Instance.DoLog(Log.LogImportance.Normal, AppInfo.GetProductName() + " " + AppInfo.GetVersion());

            }
            if (checkForUpdates)
            {
                this.CheckVersion();
            }

        }
        /// <summary>
        /// Runs on whatever thread logged the message; it re-posts itself to the UI thread and then
        /// shows only Normal and Status messages, with tabs turned into spaces so the single-line
        /// label stays readable.
        /// </summary>
        private void Instance_OnLog(Log.LogImportance importance, string message)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(delegate
                {
                    Instance_OnLog(importance, message);
                }));
            }
            else
            {
                if (importance == Log.LogImportance.Normal || importance == Log.LogImportance.Status)
                {
                    toolStripStatusLabelLog.Text = message.Replace("\t", " ");
                }
            }
        }
        /// <summary>
        /// Shows the status strip only while at least one task is queued; for example a new size of
        /// 0 hides it, and UpdateTransferStatus then does nothing because it checks Visible.
        /// </summary>
        private void Tasks_QueueSizeChanged(int newSize)
        {
            if (this.InvokeRequired)
            {
                MethodInvoker invoker = new MethodInvoker(delegate
                {
                    Tasks_QueueSizeChanged(newSize);
                });
                this.BeginInvoke(invoker);
            }
            else
            {
                this.statusStrip1.Visible = newSize > 0;
                // Mono does not lay the container out again when its bottom panel grows or shrinks.
                this.toolStripContainer1.PerformLayout();
            }
        }
        /// <summary>
        /// Ejecutado desde el evento LicenseActivated de LicenseChecker
        /// </summary>
        void License_Activated()
        {
            // Posts UpdateLicenseInfo to the UI thread with BeginInvoke.
            if (this.InvokeRequired) this.BeginInvoke(new Action(UpdateLicenseInfo));
        }
        
        /// <summary>
        /// Counterpart to FormMain_Load: it stores the tab layout, stops the panels and detaches
        /// the two global handlers so the shared Kernel and Log objects no longer call into this
        /// form. The null checks cover a form closed before Load ran.
        /// </summary>
        public void SaveAndDisconnect()
        {

            if (this.explorerPanel != null)
            {
                this.explorerPanel.SaveTabLayout();
                this.explorerPanel.Shutdown();
            }
            if (searchPanel != null)
            {
                searchPanel.StopSearch();
            }
            if (this.schedulePanel != null)
            {
                this.schedulePanel.Disconnect();
            }
            // Removing a newly created delegate works because delegate equality compares target
            // and method, so this matches the one added in Load.
            Kernel.Instance.Tasks.QueueSizeChanged -= new QueueSizeChangedHandler(this.Tasks_QueueSizeChanged);
            Log.Instance.OnLog -= new LogDelegate(Instance_OnLog);

            // Nothing is saved while minimized, since the reported size and position would not be
            // a usable restore geometry.
            if (this.WindowState != FormWindowState.Minimized)
            {
                
                // When maximized only the flag is stored, so the last normal size and location
                // saved earlier are kept for un-maximizing on the next start.
                if (this.WindowState == FormWindowState.Maximized)
                {
                    AppSettings.GetInstance().configStore.SetValue("StartMaximized", true);
                }
                else
                {
                    AppSettings.GetInstance().configStore.SetValue("WindowWidth", this.Width);
                    AppSettings.GetInstance().configStore.SetValue("WindowHeight", this.Height);
                    AppSettings.GetInstance().configStore.SetValue("WindowLocationX", this.Left);
                    AppSettings.GetInstance().configStore.SetValue("WindowLocationY", this.Top);
                    AppSettings.GetInstance().configStore.SetValue("StartMaximized", false);
                }                
            }
           
        }
        /// <summary>
        /// Brings a minimized window back to Normal, not to its prior maximized state, then raises
        /// and focuses it.
        /// </summary>
        private void DoRestoreWindow()
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.WindowState = FormWindowState.Normal;
            }
            this.BringToFront();
            this.Activate();
        }
        
        /// <summary>
        /// Changes the layout and persists the choice, so FormMain_Load reapplies it on the next
        /// start.
        /// </summary>
        private void onePanelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            explorerPanel.CollapseLayoutToLeft();
            AppSettings.GetInstance().configStore.SetValue("OnePanel", true);
        }

        private void twoPanelsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            explorerPanel.RestoreSplitLayout();
            AppSettings.GetInstance().configStore.SetValue("OnePanel", false);
        }

        /// <summary>
        /// Opening another window goes through the application context, which owns every MainForm
        /// instance.
        /// </summary>
        private void newWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MainApplicationContext.GetInstance().OpenWindow();
        }

        /// <summary>
        /// The accounts dialog is modal; after it closes, the service panels are rebuilt so added
        /// or removed accounts appear at once.
        /// </summary>
        private void toolStripButtonAccounts_Click(object sender, EventArgs e)
        {
            GC.Collect();
            FormAccounts form = new FormAccounts();
            form.ShowDialog();
            form.Dispose();
            explorerPanel.RefreshServicePanels();
        }

        /// <summary>
        /// The three view handlers keep one invariant: exactly one of the three panels is visible
        /// and only its toolbar button is checked.
        /// </summary>
        private void toolStripButtonExplore_Click(object sender, EventArgs e)
        {
            explorerPanel.Show();
            searchPanel.Hide();
            schedulePanel.Hide();
            toolStripButtonSearch.Checked = false;
            toolStripButtonScheduler.Checked = false;
            toolStripButtonExplore.Checked = true;
        }

        private void toolStripButtonSearch_Click(object sender, EventArgs arg)
        {
            explorerPanel.Hide();
            searchPanel.Show();
            schedulePanel.Hide();
            toolStripButtonExplore.Checked = false;
            toolStripButtonScheduler.Checked = false;
            toolStripButtonSearch.Checked = true;
        }
        /// <summary>
        /// Goes through PerformClick so the same Click handler and check-state updates run as for a
        /// real click.
        /// </summary>
        public void ShowExplorer()
        {
            toolStripButtonExplore.PerformClick();
        }
        /// <summary>
        /// Modal options dialog, disposed right after it closes.
        /// </summary>
        private void toolStripButtonOptions_Click(object sender, EventArgs e)
        {
            OptionsForm form = new OptionsForm();
            form.ShowDialog();
            form.Dispose();
        }

        private void saveCurrentScreenToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The using block disposes the About dialog after ShowDialog returns.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GC.Collect();
            using (AboutForm form = new AboutForm())
            {
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Runs after the window is first displayed, so the license warning and the accounts dialog
        /// appear over a visible main window.
        /// </summary>
        private void FormMain_Shown(object sender, EventArgs e)
        {
            
            DateTime expiredTime;
            bool expired;
            LicenseChecker.CheckLicense(out expired, out expiredTime);


            if (expired)
            {
                DateTime lastExpirationmessage;
                // If the stored text is missing or unparsable, TryParse leaves DateTime.MinValue,
                // so the gap is huge and the warning is shown.
                DateTime.TryParse(AppSettings.GetInstance().configStore.GetString("LastExpiredMsg", DateTime.MinValue.ToString()), out lastExpirationmessage);
                // Throttle: the warning shows if more than three days have passed since the last
                // one; for example a warning shown two days ago is skipped.
                if (DateTime.Now - lastExpirationmessage > new TimeSpan(3,0,0,0)) // at most once every 3 days
                {
                    // The timestamp is written before the message box, so a crash while it is open
                    // still counts as shown.
                    AppSettings.GetInstance().configStore.SetValue("LastExpiredMsg", DateTime.Now.ToString());
                    MessageBox.Show(Localizer.GetInstance().TranslateFormat("LICENSEEXPIRED", expiredTime), AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            // With no accounts configured, the accounts dialog opens straight away so the user can
            // add one.
            if (ZALRIZO.AccountManager.GetInstance().List.Count == 0)
            {
                toolStripButtonAccounts_Click(null, null);
            }
        }
        /// <summary>
        /// Starts an asynchronous version request unless one is already running; the answer is
        /// handled by VersionClient_DownloadStringCompleted on the UI thread.
        /// </summary>
        private void CheckVersion()
        {
            if (versionClient != null)
            {
                return;
            }
            try
            {
                // Clears the data folder's "updates" subfolder before each check; deletion errors
                // are ignored so a locked file cannot block the check.
                string str = AppSettings.GetInstance().configStore.GetDataFolder() + "updates" + "/";
                if (Directory.Exists(str))
                {
                    Directory.Delete(str, true);
                }
            }
            catch
            {
            }
            versionClient = new WebClient();
            try
            {
                versionClient.DownloadStringCompleted += new DownloadStringCompletedEventHandler(this.VersionClient_DownloadStringCompleted);
                // The query string is built in parts: a license flag added only for an unexpired
                // license, then the app version, the current culture name and the program id.
                string s = "http" + "://www." + "filesapp.example/checkversion/?ad=1&sv=1";
                DateTime expiredTime;
                bool expired;
                if(LicenseChecker.CheckLicense(out expired, out expiredTime) && !expired) s += "&p=1";
                // DownloadStringAsync returns immediately; failures during the request arrive
                // later through e.Error in the completion handler.
                versionClient.DownloadStringAsync(new System.Uri(s + "&v=" + AppInfo.GetVersion() + "&l=" + System.Globalization.CultureInfo.CurrentCulture.Name + "&s=" + AppInfo.GetProgramId()));
            }
            catch
            {
                // On a synchronous failure the client is detached and cleared, so a later
                // CheckVersion call can start afresh.
                versionClient.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(this.VersionClient_DownloadStringCompleted);
                versionClient.Dispose();
                versionClient = null;
            }
        }

        /// <summary>
        /// Runs on the WebClient's thread, so it re-posts itself with the same sender and event
        /// args and does all the work on the UI thread.
        /// </summary>
        private void VersionClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DownloadStringCompletedEventHandler(this.VersionClient_DownloadStringCompleted), new object[] { sender, e });
            }
            else
            {
                // The client is released before the result is parsed, so even an early return
                // below leaves versionClient null and permits the next check.
                versionClient.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(this.VersionClient_DownloadStringCompleted);
                versionClient.Dispose();
                versionClient = null;
                // Cancelled or failed requests end silently, with no message even for a manual
                // check.
                if (!e.Cancelled && e.Error == null)
                {
                    string version;
                    string promo;
                    try
                    {
                        System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        // The response is expected as a JSON object of string values; a parse
                        // error or a missing "version" or "promo" key ends the handler without any
                        // message.
                        Dictionary<string, string> values = serializer.Deserialize<Dictionary<string, string>>(e.Result);
                        version = values["version"];
                        promo = values["promo"];
                    }
                    catch
                    {
                        return;
                    }

                    // "ok" means the running version is current; any other value is taken as the
                    // address of the new version.
                    if (version != "ok")
                    {
                        DateTime lastVersioncheck = new DateTime();
                        DateTime.TryParse(AppSettings.GetInstance().configStore.GetString("LastVersioncheck"), out lastVersioncheck);
                        // A new version is only logged if the last accepted notification was under
                        // four hours ago; a manual check stores DateTime.MinValue first, so it
                        // always gets past this.
                        if (DateTime.Now - lastVersioncheck < new TimeSpan(0, 4, 0, 0)) // 4 horas minimo
                        {
                            Log.Instance.DoLog(Log.LogImportance.Status, Localizer.GetInstance().Translate("NEWVERSION") + ": " + e.Result);
                            return;
                        }
                        else
                        {
                            string url = version;

                            Uri updateUri;
                            // The address is accepted only when it is absolute, uses the plain
                            // http scheme and names one of three fixed hosts; anything else is
                            // dropped with no message and no timestamp update.
                            if (Uri.TryCreate(url, UriKind.Absolute, out updateUri) && updateUri.Scheme == Uri.UriSchemeHttp && (updateUri.Host == "www.filesapp.example" || updateUri.Host == "download.filesapp.example" || updateUri.Host == "www.vendorsite.example"))
                            {
                                // The timestamp is saved before NewVersionUrl is set and the
                                // dialog shown, which starts the four-hour quiet period.
                                AppSettings.GetInstance().configStore.SetValue("LastVersioncheck", DateTime.Now.ToString());
                                AppSettings.GetInstance().configStore.Save();
                                NewVersionUrl = url;
                                MessageBox.Show(this, Localizer.GetInstance().Translate("NEWVERSION") + ". " + Localizer.GetInstance().Translate("RESTARTTOINSTALL"), AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                        }
                    }
                    else if (!this.manualVersionCheck)
                    {
                        Log.Instance.DoLog(Log.LogImportance.Status, Localizer.GetInstance().Translate("NONEWVERSION"));
                    }
                    else
                    {
                        MessageBox.Show(Localizer.GetInstance().Translate("NONEWVERSION"), AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    // The promo window opens only after automatic checks, only when the server
                    // sent a non-empty promo value, and only when more than two accounts exist; an
                    // invalid promo address is swallowed by the catch.
                    if (!string.IsNullOrEmpty(promo) && !this.manualVersionCheck && ZALRIZO.AccountManager.GetInstance().List.Count > 2)
                    {
                        try
                        {
                            using (FormInfo form = new FormInfo(new System.Uri(promo)))
                            {
                                form.ShowDialog();
                            }
                        }
                        catch
                        {
                        }
                    }
                    // Reset only on the success path, after both the version message and the promo
                    // decision have read the flag.
                    this.manualVersionCheck = false;
                }
            }
        }

        /// <summary>
        /// Clearing the stored check time and setting the manual flag makes a found update show its
        /// dialog, and a "no new version" result show a message box instead of a status line.
        /// </summary>
        private void checkUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AppSettings.GetInstance().configStore.SetValue("LastVersioncheck", DateTime.MinValue.ToString());
            AppSettings.GetInstance().configStore.Save();
            this.manualVersionCheck = true;
            this.CheckVersion();
        }
        /// <summary>
        /// Another instance passes its command line in a WM_COPYDATA message; this override decodes
        /// it and hands it on, and every other message goes straight to the base window procedure.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            SingleInstance.WindowMessage message = (SingleInstance.WindowMessage)m.Msg;
            if (SingleInstance.WindowMessage.WM_COPYDATA == message)
            {
                SingleInstance.CopyDataStruct linkClicked = new SingleInstance.CopyDataStruct();
                // The lParam points to a COPYDATASTRUCT; cbData bytes are copied from lpData into
                // managed memory before decoding.
                linkClicked = (SingleInstance.CopyDataStruct)m.GetLParam(linkClicked.GetType());
                byte[] managedArray = new byte[linkClicked.cbData];
                System.Runtime.InteropServices.Marshal.Copy(linkClicked.lpData, managedArray, 0, linkClicked.cbData);
                // Decoded with the system default code page, so the sender must encode with the
                // same one for non-ASCII paths to survive.
                string linkedClickedString = System.Text.Encoding.Default.GetString(managedArray);
                if (linkedClickedString != null)
                {
                    string[] data = AppInfo.SplitArguments(linkedClickedString);
                    // A command line is forwarded only when it has at least two parts after
                    // splitting; shorter input just brings the window forward.
                    if (data.Length >= 2)
                    {
                        MainApplicationContext.GetInstance().HandleCommandLine(data);
                    }
                }
                // Whatever the payload, the window is restored if minimized and activated so the
                // user sees the instance that handled the request.
                if (this.WindowState == FormWindowState.Minimized)
                {
                    this.WindowState = FormWindowState.Normal;
                }
                this.Activate();
                base.WndProc(ref m);
            }
            else
            {
                base.WndProc(ref m);
            }
        }
        /// <summary>
        /// Each web-link handler opens a fixed address in the default browser and swallows any
        /// failure, such as no registered browser.
        /// </summary>
        private void sendUsBugsAndRequestsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http" + "://www." + "filesapp.example/contactform/");
            }
            catch
            {
            }
        }
        private void helpWebToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http" + "://www." + "filesapp.example/help/");
            }
            catch
            {
            }
        }
        
        private void facebookPageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https" + "://www." + "facebook.com/examplefilesapp");
            }
            catch
            {
            }
        }
        
        private void followUsInTwitterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://" + "twitter." + "com/examplefilesapp/");
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Starts a sync session between the folders selected on the left and right explorer
        /// panels; both must be selected.
        /// </summary>
        private void currentFoldersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            IFileSystemItem localItem = explorerPanel.LeftSelectedItem();
            IFileSystemItem remoteItem = explorerPanel.RightSelectedItem();
            if (localItem != null && remoteItem != null)
            {
                // A local folder item with an empty path on either side cannot be synchronised.
                if ((localItem.FullPath.Length == 0 && localItem is LocalFolderItem) || (remoteItem.FullPath.Length == 0 && remoteItem is LocalFolderItem))
                {
                    MessageBox.Show(Localizer.GetInstance().Translate("CANNOTSYNCFOLDER"), Localizer.GetInstance().Translate("SYNCHRONIZE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    // The Desktop folder is the one system folder refused here; other system
                    // folders pass through to SyncForm.
                    if (localItem is LocalFolderItem && (localItem as LocalFolderItem).IsSystemFolder())
                    {
                        string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);

                        if (localItem.FullPath == path)
                        {
                            MessageBox.Show(Localizer.GetInstance().Translate("CANNOTSYNCFOLDER"), Localizer.GetInstance().Translate("SYNCHRONIZE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                    }
                    SyncForm form = new SyncForm();
                    // StartSyncSession may close the form itself, so Show is called only when the
                    // form has not been disposed.
                    form.StartSyncSession(localItem, remoteItem, null);
                    if (!form.IsDisposed)
                    {
                        form.Show();
                    }
                }
            }
            else
            {
                MessageBox.Show(Localizer.GetInstance().Translate("SYNC2FOLDERS"), Localizer.GetInstance().Translate("SYNCHRONIZE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
        /// <summary>
        /// Unlicensed users get the ServiceRequest dialog; licensed users pick a saved sync, which
        /// is then opened for comparison in a new SyncForm.
        /// </summary>
        private void loadSavedSynchronizationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!LicenseChecker.IsLicensed())
            {
                Renci.Schemes.ServiceRequest form = new Renci.Schemes.ServiceRequest();
                form.ShowDialog();
            }
            else
            {
                LoadSyncDialog win = new LoadSyncDialog();
                if (win.ShowDialog() == DialogResult.OK)
                {
                    SyncForm formSync = new SyncForm();
                    // The chosen sync is read before win.Dispose below, while the dialog still
                    // holds it.
                    formSync.StartCompare(win.GetSelectedSync(), false);
                    formSync.Show();
                }
                win.Dispose();
            }
        }

        /// <summary>
        /// Switches to the scheduler view only when the scheduler panel reports that it found and
        /// selected the task.
        /// </summary>
        internal void OnTaskScheduleChanged(ScheduledTask task)
        {
            if (this.schedulePanel.SelectTask(task))
            {
                toolStripButtonScheduler_Click(null, null);
            } 
        }

        /// <summary>
        /// With a license already active, the user must confirm before re-activating; choosing No
        /// keeps the current license.
        /// </summary>
        private void enterActivationCodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (LicenseChecker.IsLicensed())
            {
                if (MessageBox.Show(Localizer.GetInstance().TranslateFormat("REACTIVATE", new string[] { LicenseChecker.LicensedTo }), AppInfo.GetProductName() + " Pro", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    return;
                }
            }
            ActivationForm form = new ActivationForm();
            form.ShowDialog();
        }

        /// <summary>
        /// Opens the pricing page returned by AppInfo; failures are ignored.
        /// </summary>
        private void buyProVersionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(AppInfo.GetPricingUrl());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Refreshes speed labels, progress bar and totals from the shared task queue, but only
        /// while the status strip is visible, which means the queue is non-empty.
        /// </summary>
        internal void UpdateTransferStatus()
        {
            if (this.statusStrip1.Visible)
            {
                this.toolStripStatusLabelSpeedUp.Text = AppInfo.FormatSpeed(Kernel.Instance.Tasks.GetUploadSpeed());
                this.toolStripStatusSpeedDown.Text = AppInfo.FormatSpeed(Kernel.Instance.Tasks.GetDownloadSpeed());
                // Percent is transferred divided by total times 100; for example 512 of 2048 bytes
                // gives 25. A total of 0 gives NaN (0/0) or Infinity (x/0), which the next line
                // filters out.
                double percent = ((double)Kernel.Instance.Tasks.GetTransferredBytes() / (double)Kernel.Instance.Tasks.GetTotalBytes()) * 100d;
                if (!double.IsNaN(percent) && !double.IsInfinity(percent))
                {   // When no tasks, we receive NaN and produce OverflowException for some sizes
                    int percentValue = 0;
                    try
                    {
                        // Convert.ToInt32 rounds to the nearest integer and throws on out-of-range
                        // values; the range check keeps ProgressBar.Value from throwing when a
                        // value lands outside Minimum..Maximum, for example above 100.
                        percentValue = Convert.ToInt32(percent);
                        if(percentValue <= this.toolStripProgressBar1.Maximum && percentValue >= this.toolStripProgressBar1.Minimum)
                            this.toolStripProgressBar1.Value = percentValue;
                        toolStripStatusLabelTotal.Text = Localizer.GetInstance().Translate("TOTAL") + ": " + AppInfo.FormatProgress(Kernel.Instance.Tasks.GetTransferredBytes(), Kernel.Instance.Tasks.GetTotalBytes());
                    }
                    catch { }
                }
                else
                {
                    // With no valid ratio the total label is cleared but the speeds and the bar
                    // keep their last values.
                    this.toolStripStatusLabelTotal.Text = "";
                }
            }
        }

        /// <summary>
        /// Shows the logs window modally.
        /// </summary>
        private void logsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LogsForm form = new LogsForm();
            form.ShowDialog();
        }

        private void winLepImageCompressorToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens a console with cmd /K, which keeps the window open after the command ends; it runs
        /// the command-line executable (program id plus "Cmd") from the startup folder with "help",
        /// and /U makes cmd write piped output as Unicode.
        /// </summary>
        private void commandLineToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {

                string exeLocation = Path.Combine(System.Windows.Forms.Application.StartupPath, AppInfo.GetProgramId() + "Cmd");

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WorkingDirectory = System.Windows.Forms.Application.StartupPath;
                startInfo.FileName = "cmd";
                // The executable path is quoted so a startup folder with spaces still works.
                startInfo.Arguments = "/U /K " + "\"" + exeLocation + "\"" + " help";
                Process.Start(startInfo);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Scheduler counterpart of the explore and search handlers; it also runs from
        /// OnTaskScheduleChanged with null arguments.
        /// </summary>
        private void toolStripButtonScheduler_Click(object sender, EventArgs e)
        {
            explorerPanel.Hide();
            searchPanel.Hide();
            schedulePanel.Show();
            toolStripButtonExplore.Checked = false;
            toolStripButtonSearch.Checked = false;
            toolStripButtonScheduler.Checked = true;
        }

        /// <summary>
        /// Looks up the default value of an App Paths registry key; if a path is registered, that
        /// program is started and the method returns. Otherwise, including on a registry error, it
        /// shows an install message and opens a download page.
        /// </summary>
        private void mountCloudDriveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
            try
            {
                string driveLetterPath = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\AirLiveDrive.exe", "", null);
                if(driveLetterPath != null) {
                    Process.Start(driveLetterPath);
                    return;
                }
            }
            catch { }
            // install before
            System.Windows.Forms.MessageBox.Show(Localizer.GetInstance().Translate("INSTALLAIRLIVEDRIVE"), AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            try
            {
                System.Diagnostics.Process.Start("https://www.clouddriveapp.example/");
            }
            catch {
            }
            
        }

        /// <summary>
        /// Wired to both MouseClick and MouseDoubleClick; a null event is treated like a left
        /// click. The window is shown again and given back its last non-minimized state.
        /// </summary>
        private void notifyIcon1_MouseClick(Object sender, MouseEventArgs e)
        {
            if (e == null || e.Button == MouseButtons.Left)
            {
                this.Show();
                this.Activate();
                try
                {
                    // Assigning WindowState can throw while the form is in a transitional state;
                    // such errors are ignored so the window at least stays visible.
                    this.WindowState = lastWindowState;
                }
                catch {}
            }
        }
        /// <summary>
        /// Tracks the last non-minimized state for the tray icon, and hides the window into the
        /// tray on minimize when the MinimizeToTray setting is on; in every other case the tray
        /// icon is hidden.
        /// </summary>
        private void FormMain_Resize(object sender, EventArgs e)
        {

            if (this.WindowState != FormWindowState.Minimized)
            {
                this.lastWindowState = this.WindowState;
            }
            if (this.WindowState == FormWindowState.Minimized && AppSettings.GetInstance().configStore.IsEnabled("MinimizeToTray"))
            {
                this.notifyIcon1.Visible = true;
                this.Hide();
            }
            else
            {
                this.notifyIcon1.Visible = false;
            }
        }
        /// <summary>
        /// Switches to the search view first, then points the search at the given folder.
        /// </summary>
        public void SearchInFolder(ICloudFolder rootFolder)
        {
            toolStripButtonSearch_Click(null, null);
            
            this.searchPanel.SetSearchRoot(rootFolder);
        }
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds the designer-created non-control parts such as the tray icon, which
            // would otherwise stay in the notification area.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.toolStripContainer1 = new ToolStripContainer();
            this.statusStrip1 = new StatusStrip();
            this.toolStripStatusLabelLog = new ToolStripStatusLabel();
            this.toolStripStatusLabelTotal = new ToolStripStatusLabel();
            this.toolStripProgressBar1 = new ToolStripProgressBar();
            this.toolStripStatusSpeedDown = new ToolStripStatusLabel();
            this.toolStripStatusLabelSpeedUp = new ToolStripStatusLabel();
            this.toolStrip1 = new  ToolStrip();
            this.toolStripButtonExplore = new ToolStripButton();
            this.toolStripButtonSearch = new ToolStripButton();
            this.toolStripButtonScheduler = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.toolStripDropDownButtonSyncMenu = new ToolStripDropDownButton();
            this.currentFoldersToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem4 = new ToolStripSeparator();
            this.loadSavedSynchronizationToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripButtonAccounts = new ToolStripButton();
            this.toolStripButtonOptions = new ToolStripButton();
            this.toolStripDropDownButtonView = new ToolStripDropDownButton();
            this.onePanelToolStripMenuItem = new ToolStripMenuItem();
            this.twoPanelsToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem1 = new ToolStripSeparator();
            this.newWindowToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem5 = new ToolStripSeparator();
            this.logsToolStripMenuItem = new ToolStripMenuItem();
            this.commandLineToolStripMenuItem = new ToolStripMenuItem();
            this.mountCloudDriveToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripDropDownButtonPro = new ToolStripDropDownButton();
            this.buyProVersionToolStripMenuItem = new ToolStripMenuItem();
            this.enterActivationCodeToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripDropDownButtonHelp = new ToolStripDropDownButton();
            this.sendUsBugsAndRequestsToolStripMenuItem = new ToolStripMenuItem();
            this.checkUpdatesToolStripMenuItem = new ToolStripMenuItem();
            this.helpWebToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem3 = new ToolStripSeparator();
            this.followUsInTwitterToolStripMenuItem = new ToolStripMenuItem();
            this.facebookPageToolStripMenuItem = new ToolStripMenuItem();
            this.winLepImageCompressorToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem2 = new ToolStripSeparator();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.notifyIcon1 = new NotifyIcon(this.components);
            this.toolStripContainer1.BottomToolStripPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            this.toolStripContainer1.AllowDrop = true;
            // 
            // toolStripContainer1.BottomToolStripPanel
            // 
            this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.statusStrip1);
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(929, 478);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(929, 517);
            this.toolStripContainer1.TabIndex = 0;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelLog,
            this.toolStripStatusLabelTotal,
            this.toolStripProgressBar1,
            this.toolStripStatusSpeedDown,
            this.toolStripStatusLabelSpeedUp});
            this.statusStrip1.Location = new System.Drawing.Point(0, 0);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(939, 25);
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Visible = false;
            // 
            // toolStripStatusLabelLog
            // 
            this.toolStripStatusLabelLog.AutoSize = false;
            this.toolStripStatusLabelLog.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripStatusLabelLog.Name = "toolStripStatusLabelLog";
            this.toolStripStatusLabelLog.Size = new System.Drawing.Size(627, 20);
            this.toolStripStatusLabelLog.Spring = true;
            this.toolStripStatusLabelLog.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripStatusLabelTotal
            // 
            this.toolStripStatusLabelTotal.Name = "toolStripStatusLabelTotal";
            this.toolStripStatusLabelTotal.Size = new System.Drawing.Size(35, 20);
            this.toolStripStatusLabelTotal.Text = "Total:";
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(80, 19);
            // 
            // toolStripStatusSpeedDown
            // 
            this.toolStripStatusSpeedDown.AutoSize = false;
            this.toolStripStatusSpeedDown.Image = global::CloudClient.Properties.Resources.ArrowDown();
            this.toolStripStatusSpeedDown.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripStatusSpeedDown.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripStatusSpeedDown.Name = "toolStripStatusSpeedDown";
            this.toolStripStatusSpeedDown.Size = new System.Drawing.Size(90, 20);
            this.toolStripStatusSpeedDown.Text = "KB/s";
            this.toolStripStatusSpeedDown.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripStatusLabelSpeedUp
            // 
            this.toolStripStatusLabelSpeedUp.AutoSize = false;
            this.toolStripStatusLabelSpeedUp.Image = global::CloudClient.Properties.Resources.ArrowUp();
            this.toolStripStatusLabelSpeedUp.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripStatusLabelSpeedUp.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripStatusLabelSpeedUp.Name = "toolStripStatusLabelSpeedUp";
            this.toolStripStatusLabelSpeedUp.Size = new System.Drawing.Size(90, 20);
            this.toolStripStatusLabelSpeedUp.Text = "KB/s";
            this.toolStripStatusLabelSpeedUp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStrip1
            // 
            this.toolStrip1.AllowDrop = true;
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonExplore,
            this.toolStripButtonSearch,
            this.toolStripButtonScheduler,
            this.toolStripSeparator1,
            this.toolStripDropDownButtonSyncMenu,
            this.toolStripButtonAccounts,
            this.toolStripButtonOptions,
            this.toolStripDropDownButtonView,
            this.toolStripDropDownButtonPro,
            this.toolStripDropDownButtonHelp});
            this.toolStrip1.Location = new System.Drawing.Point(3, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(791, 39);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.TabStop = true;
            // 
            // toolStripButtonExplore
            // 
            this.toolStripButtonExplore.Checked = true;
            this.toolStripButtonExplore.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolStripButtonExplore.Image = global::CloudClient.Properties.Resources.Explore();
            this.toolStripButtonExplore.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonExplore.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonExplore.Name = "toolStripButtonExplore";
            this.toolStripButtonExplore.Size = new System.Drawing.Size(82, 36);
            this.toolStripButtonExplore.Text = "Explore";
            this.toolStripButtonExplore.Click += new System.EventHandler(this.toolStripButtonExplore_Click);
            // 
            // toolStripButtonSearch
            // 
            this.toolStripButtonSearch.Image = global::CloudClient.Properties.Resources.Search();
            this.toolStripButtonSearch.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSearch.Name = "toolStripButtonSearch";
            this.toolStripButtonSearch.Size = new System.Drawing.Size(78, 36);
            this.toolStripButtonSearch.Text = "Search";
            this.toolStripButtonSearch.Click += new System.EventHandler(this.toolStripButtonSearch_Click);
            // 
            // toolStripButtonScheduler
            // 
            this.toolStripButtonScheduler.Image = global::CloudClient.Properties.Resources.Schedule();
            this.toolStripButtonScheduler.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonScheduler.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonScheduler.Name = "toolStripButtonScheduler";
            this.toolStripButtonScheduler.Size = new System.Drawing.Size(95, 36);
            this.toolStripButtonScheduler.Text = "Scheduler";
            this.toolStripButtonScheduler.Click += new System.EventHandler(toolStripButtonScheduler_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 39);
            // 
            // toolStripDropDownButtonSyncMenu
            // 
            this.toolStripDropDownButtonSyncMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.currentFoldersToolStripMenuItem,
            this.toolStripMenuItem4,
            this.loadSavedSynchronizationToolStripMenuItem});
            this.toolStripDropDownButtonSyncMenu.Image = global::CloudClient.Properties.Resources.Synchronize();
            this.toolStripDropDownButtonSyncMenu.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripDropDownButtonSyncMenu.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButtonSyncMenu.Name = "toolStripDropDownButtonSyncMenu";
            this.toolStripDropDownButtonSyncMenu.Size = new System.Drawing.Size(116, 36);
            this.toolStripDropDownButtonSyncMenu.Text = "Synchronize";
            // 
            // currentFoldersToolStripMenuItem
            // 
            this.currentFoldersToolStripMenuItem.Image = global::CloudClient.Properties.Resources.CurrentFolders();
            this.currentFoldersToolStripMenuItem.Name = "currentFoldersToolStripMenuItem";
            this.currentFoldersToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.currentFoldersToolStripMenuItem.Text = "Current folders";
            this.currentFoldersToolStripMenuItem.Click += new System.EventHandler(this.currentFoldersToolStripMenuItem_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(219, 6);
            // 
            // loadSavedSynchronizationToolStripMenuItem
            // 
            this.loadSavedSynchronizationToolStripMenuItem.Image = global::CloudClient.Properties.Resources.LoadSync();
            this.loadSavedSynchronizationToolStripMenuItem.Name = "loadSavedSynchronizationToolStripMenuItem";
            this.loadSavedSynchronizationToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.loadSavedSynchronizationToolStripMenuItem.Text = "Load Saved Synchronization";
            this.loadSavedSynchronizationToolStripMenuItem.Click += new System.EventHandler(this.loadSavedSynchronizationToolStripMenuItem_Click);
            // 
            // toolStripButtonAccounts
            // 
            this.toolStripButtonAccounts.Image = global::CloudClient.Properties.Resources.Accounts();
            this.toolStripButtonAccounts.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonAccounts.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonAccounts.Name = "toolStripButtonAccounts";
            this.toolStripButtonAccounts.Size = new System.Drawing.Size(93, 36);
            this.toolStripButtonAccounts.Text = "Accounts";
            this.toolStripButtonAccounts.Click += new System.EventHandler(this.toolStripButtonAccounts_Click);
            // 
            // toolStripButtonOptions
            // 
            this.toolStripButtonOptions.Image = global::CloudClient.Properties.Resources.Options();
            this.toolStripButtonOptions.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonOptions.Name = "toolStripButtonOptions";
            this.toolStripButtonOptions.Size = new System.Drawing.Size(85, 36);
            this.toolStripButtonOptions.Text = "Options";
            this.toolStripButtonOptions.Click += new System.EventHandler(this.toolStripButtonOptions_Click);
            // 
            // toolStripDropDownButtonView
            // 
            this.toolStripDropDownButtonView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.onePanelToolStripMenuItem,
            this.twoPanelsToolStripMenuItem,
            this.toolStripMenuItem1,
            this.newWindowToolStripMenuItem,
            this.toolStripMenuItem5,
            this.logsToolStripMenuItem,
            this.commandLineToolStripMenuItem,
            this.mountCloudDriveToolStripMenuItem});
            this.toolStripDropDownButtonView.Image = global::CloudClient.Properties.Resources.View();
            this.toolStripDropDownButtonView.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripDropDownButtonView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButtonView.Name = "toolStripDropDownButtonView";
            this.toolStripDropDownButtonView.Size = new System.Drawing.Size(77, 36);
            this.toolStripDropDownButtonView.Text = "View";
            // 
            // onePanelToolStripMenuItem
            // 
            this.onePanelToolStripMenuItem.Image = global::CloudClient.Properties.Resources.OnePanel();
            this.onePanelToolStripMenuItem.Name = "onePanelToolStripMenuItem";
            this.onePanelToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.onePanelToolStripMenuItem.Text = "One panel";
            this.onePanelToolStripMenuItem.Click += new System.EventHandler(this.onePanelToolStripMenuItem_Click);
            // 
            // twoPanelsToolStripMenuItem
            // 
            this.twoPanelsToolStripMenuItem.Image = global::CloudClient.Properties.Resources.TwoPanels();
            this.twoPanelsToolStripMenuItem.Name = "twoPanelsToolStripMenuItem";
            this.twoPanelsToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.twoPanelsToolStripMenuItem.Text = "Two panels";
            this.twoPanelsToolStripMenuItem.Click += new System.EventHandler(this.twoPanelsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(169, 6);
            // 
            // newWindowToolStripMenuItem
            // 
            this.newWindowToolStripMenuItem.Image = global::CloudClient.Properties.Resources.NewWindow();
            this.newWindowToolStripMenuItem.Name = "newWindowToolStripMenuItem";
            this.newWindowToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.newWindowToolStripMenuItem.Text = "New window";
            this.newWindowToolStripMenuItem.Click += new System.EventHandler(this.newWindowToolStripMenuItem_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(169, 6);
            // 
            // logsToolStripMenuItem
            // 
            this.logsToolStripMenuItem.Image = global::CloudClient.Properties.Resources.Logs();
            this.logsToolStripMenuItem.Name = "logsToolStripMenuItem";
            this.logsToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.logsToolStripMenuItem.Text = "Logs";
            this.logsToolStripMenuItem.Click += new System.EventHandler(this.logsToolStripMenuItem_Click);
            // 
            // commandLineToolStripMenuItem
            // 
            this.commandLineToolStripMenuItem.Image = global::CloudClient.Properties.Resources.CommandLine();
            this.commandLineToolStripMenuItem.Name = "commandLineToolStripMenuItem";
            this.commandLineToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.commandLineToolStripMenuItem.Text = "Command Line";
            this.commandLineToolStripMenuItem.Click += new System.EventHandler(this.commandLineToolStripMenuItem_Click);
            // 
            // mountCloudDriveToolStripMenuItem
            // 
            this.mountCloudDriveToolStripMenuItem.Name = "mountCloudDriveToolStripMenuItem";
            this.mountCloudDriveToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.mountCloudDriveToolStripMenuItem.Text = "Mount cloud drive";
            this.mountCloudDriveToolStripMenuItem.Click += new System.EventHandler(this.mountCloudDriveToolStripMenuItem_Click);

            // 
            // toolStripDropDownButtonPro
            // 

            this.toolStripDropDownButtonPro.BackColor = System.Drawing.Color.Gainsboro;
            
            this.toolStripDropDownButtonPro.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buyProVersionToolStripMenuItem,
            this.enterActivationCodeToolStripMenuItem});
            this.toolStripDropDownButtonPro.Image = global::CloudClient.Properties.Resources.Pro();
            this.toolStripDropDownButtonPro.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripDropDownButtonPro.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButtonPro.Name = "toolStripDropDownButtonPro";
            this.toolStripDropDownButtonPro.Size = new System.Drawing.Size(111, 36);
            this.toolStripDropDownButtonPro.Text = "Pro version";
            // 
            // buyProVersionToolStripMenuItem
            // 
            this.buyProVersionToolStripMenuItem.Image = global::CloudClient.Properties.Resources.Premium();
            this.buyProVersionToolStripMenuItem.Name = "buyProVersionToolStripMenuItem";
            this.buyProVersionToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            this.buyProVersionToolStripMenuItem.Text = "Get Pro Version";
            this.buyProVersionToolStripMenuItem.Click += new System.EventHandler(this.buyProVersionToolStripMenuItem_Click);
            // 
            // enterActivationCodeToolStripMenuItem
            // 
            this.enterActivationCodeToolStripMenuItem.Image = global::CloudClient.Properties.Resources.Licence();
            this.enterActivationCodeToolStripMenuItem.Name = "enterActivationCodeToolStripMenuItem";
            this.enterActivationCodeToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            this.enterActivationCodeToolStripMenuItem.Text = "Enter Activation Code";
            this.enterActivationCodeToolStripMenuItem.Click += new System.EventHandler(this.enterActivationCodeToolStripMenuItem_Click);
            // 
            // toolStripDropDownButtonHelp
            // 
            this.toolStripDropDownButtonHelp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripDropDownButtonHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sendUsBugsAndRequestsToolStripMenuItem,
            this.checkUpdatesToolStripMenuItem,
            this.helpWebToolStripMenuItem,
            this.toolStripMenuItem3,
            this.followUsInTwitterToolStripMenuItem,
            this.facebookPageToolStripMenuItem,
            this.winLepImageCompressorToolStripMenuItem,
            this.toolStripMenuItem2,
            this.aboutToolStripMenuItem});
            this.toolStripDropDownButtonHelp.Image = global::CloudClient.Properties.Resources.Help();
            this.toolStripDropDownButtonHelp.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripDropDownButtonHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButtonHelp.Name = "toolStripDropDownButtonHelp";
            this.toolStripDropDownButtonHelp.Size = new System.Drawing.Size(45, 36);
            this.toolStripDropDownButtonHelp.Text = "Help";
            // 
            // sendUsBugsAndRequestsToolStripMenuItem
            // 
            this.sendUsBugsAndRequestsToolStripMenuItem.Image = global::CloudClient.Properties.Resources.Suggestions();
            this.sendUsBugsAndRequestsToolStripMenuItem.Name = "sendUsBugsAndRequestsToolStripMenuItem";
            this.sendUsBugsAndRequestsToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.sendUsBugsAndRequestsToolStripMenuItem.Text = "Send us bugs and requests";
            this.sendUsBugsAndRequestsToolStripMenuItem.Click += new System.EventHandler(sendUsBugsAndRequestsToolStripMenuItem_Click);
            // 
            // checkUpdatesToolStripMenuItem
            // 
            this.checkUpdatesToolStripMenuItem.Image = global::CloudClient.Properties.Resources.Updates();
            this.checkUpdatesToolStripMenuItem.Name = "checkUpdatesToolStripMenuItem";
            this.checkUpdatesToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.checkUpdatesToolStripMenuItem.Text = "Check updates";
            this.checkUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkUpdatesToolStripMenuItem_Click);
            // 
            // helpWebToolStripMenuItem
            // 
            this.helpWebToolStripMenuItem.Image = global::CloudClient.Properties.Resources.HelpWeb();
            this.helpWebToolStripMenuItem.Name = "helpWebToolStripMenuItem";
            this.helpWebToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.helpWebToolStripMenuItem.Text = "Help - Web";
            this.helpWebToolStripMenuItem.Click += new System.EventHandler(this.helpWebToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(214, 6);
            // 
            // followUsInTwitterToolStripMenuItem
            // 
            this.followUsInTwitterToolStripMenuItem.Image = global::CloudClient.Properties.Resources.Twitter();
            this.followUsInTwitterToolStripMenuItem.Name = "followUsInTwitterToolStripMenuItem";
            this.followUsInTwitterToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.followUsInTwitterToolStripMenuItem.Text = "Follow us in Twitter";
            this.followUsInTwitterToolStripMenuItem.Click += new System.EventHandler(this.followUsInTwitterToolStripMenuItem_Click);
            // 
            // facebookPageToolStripMenuItem
            // 
            this.facebookPageToolStripMenuItem.Image = global::CloudClient.Properties.Resources.Facebook();
            this.facebookPageToolStripMenuItem.Name = "facebookPageToolStripMenuItem";
            this.facebookPageToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.facebookPageToolStripMenuItem.Text = "Facebook page";
            this.facebookPageToolStripMenuItem.Click += new System.EventHandler(this.facebookPageToolStripMenuItem_Click);
            // 
            // winLepImageCompressorToolStripMenuItem
            // 
            this.winLepImageCompressorToolStripMenuItem.Image = global::CloudClient.Properties.Resources.WinLep();
            this.winLepImageCompressorToolStripMenuItem.Name = "winLepImageCompressorToolStripMenuItem";
            this.winLepImageCompressorToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.winLepImageCompressorToolStripMenuItem.Text = "WinLep Image Compressor";
            this.winLepImageCompressorToolStripMenuItem.Visible = false;
            this.winLepImageCompressorToolStripMenuItem.Click += new System.EventHandler(this.winLepImageCompressorToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(214, 6);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Image = global::CloudClient.Properties.Resources.About();
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(217, 22);
            this.aboutToolStripMenuItem.Text = "About...";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "notifyIcon1";
            this.notifyIcon1.MouseClick += new MouseEventHandler(this.notifyIcon1_MouseClick);
            this.notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseClick);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(929, 517);
            this.Controls.Add(this.toolStripContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormMain";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.Shown += new System.EventHandler(this.FormMain_Shown);
            this.Resize += new System.EventHandler(this.FormMain_Resize);
            this.toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.BottomToolStripPanel.PerformLayout();
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }



        /// <summary>
        /// Marks the window as Pro and extends the Pro drop-down with a separator and a "licensed
        /// to" entry that opens the About dialog.
        /// </summary>
        private void UpdateLicenseInfo()
        {
            // Update version info. Render 'pro' on title as a remainer
            this.Text = AppInfo.GetProductName() + " v" + AppInfo.GetVersion() + " Pro";

            // Designer count is 2 (buy and activation), and this block adds 2 more, so the check
            // lets the entries be added only once even if activation fires repeatedly.
            if (this.toolStripDropDownButtonPro.DropDownItems.Count < 3)
            {
                // Time left on the license; a remaining span above zero and under seven days, for
                // example three days, triggers an early-expiry notice in the ServiceRequest
                // dialog.
                var expiredTime = LicenseChecker.ExpirationDate - DateTime.Now;
                if (expiredTime < new TimeSpan(7, 0, 0, 0) && expiredTime > new TimeSpan(0))
                {
                    // Express notification about remaining days until license expiration.
                    Renci.Schemes.ServiceRequest form = new Renci.Schemes.ServiceRequest();
                    form.OrderSpecification(Localizer.GetInstance().TranslateFormat("LICENSEABOUTEXPIRE", LicenseChecker.ExpirationDate.ToShortDateString()));
                    form.ShowDialog();
                }

                // A "-" string becomes a separator when added to a drop-down's item collection.
                this.toolStripDropDownButtonPro.DropDownItems.Add("-");
                this.toolStripDropDownButtonPro.DropDownItems.Add(
                    Localizer.GetInstance().TranslateFormat("LICENSEDTO", LicenseChecker.LicensedTo),
                    global::CloudClient.Properties.Resources.User(),
                    new System.EventHandler((o, e) =>
                    {
                        // Each click creates its own About dialog and disposes it after it closes.
                        AboutForm form = new AboutForm();
                        form.ShowDialog();
                        form.Dispose();
                    })
                );
            }
        }
        #endregion
    }
}
