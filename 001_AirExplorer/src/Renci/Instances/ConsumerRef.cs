/*
 * Drives a folder synchronization window. The user adds left/right folder pairs as tabs, compares
 * them on a background worker, reviews and edits the resulting per-file actions in a grid, then
 * starts, pauses and resumes the sync while progress and an estimated remaining time are shown. A
 * private CfgSyncState value, written only through RegisterDecorator, decides which toolbar
 * buttons are enabled; the usual path is NotConfigured, Configured, Comparing, Compared,
 * Synchronizing, Synchronized. The tab list merchantRef is the source for building the QueueMethod
 * engine in _PrinterRef. That engine's eventMethod list feeds the grid, and its callbacks
 * MapCustomer and FlushCustomer report progress and completion from other threads. Saved profiles
 * are loaded on the _SetterRef worker, and window and column sizes are stored on close and read
 * back on load.
 */
namespace Renci.Instances {
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;

    using AirExplorer.Expressions;
    using AirExplorer.Filter;
    using AirExplorer.Items;
    using AirExplorer.Licensing;
    using AirExplorer.Listeners;
    using AirExplorer.Properties;
    using AirExplorer.Serialization;
    using AirExplorer.Services;
    using AirExplorer.Structs;
    using CloudClient;
    using CloudClient.Sync;
    using Renci.Common;
    using Renci.Consumers;
    using Renci.Schemes;
    #endregion

    /// <summary>
    /// Besides the designer wiring in InitializeComponent, the constructor subscribes Resize, the
    /// tray-icon clicks and a second Load handler, so WriteCustomer and then PostCustomer both run
    /// on load.
    /// </summary>
    internal class ConsumerRef : Form {
        #region Enumerations

        /// <summary>
        /// Phases of the window. RegisterDecorator maps each value to a fixed set of enabled
        /// controls, and NewDecorator reads the current value back.
        /// </summary>
        private enum CfgSyncState {

            /// <summary>
            /// Start state, and the fallback whenever no tab reports a configured pair
            /// (ConcatDecorator false).
            /// </summary>
            NotConfigured = 0,

            /// <summary>
            /// At least one tab is configured, so Compare is enabled and highlighted.
            /// </summary>
            Configured = 1,

            /// <summary>
            /// Set by CancelCustomer while _ProcessRef runs; of the toolbar, only Save stays
            /// usable, plus the Cancel compare button.
            /// </summary>
            Comparing = 2,

            /// <summary>
            /// Set by ViewCustomer once a comparison finishes without being cancelled; Start and
            /// the grid filters become available.
            /// </summary>
            Compared = 3,

            /// <summary>
            /// Set by ChangeCustomer when a new run begins.
            /// </summary>
            Synchronizing = 4,

            /// <summary>
            /// Set by FlushCustomer when the engine reports completion.
            /// </summary>
            Synchronized = 5
        }

        #endregion
        #region Fields


        /// <summary>
        /// Sync engine built by InstantiateDecorator from the configured tabs; it stays null until
        /// a call finds at least one configured tab.
        /// </summary>
        private QueueMethod _PrinterRef;


        /// <summary>
        /// Currently loaded or last saved profile. Its Name is the default when saving, and it is
        /// passed into each new engine.
        /// </summary>
        private RegistryListenerFilter _AttrRef;

        /// <summary>
        /// One-shot flag: when true, ViewCustomer starts the sync right after the comparison and
        /// then clears it.
        /// </summary>
        private bool exceptionRef;

        /// <summary>
        /// Reference time for the 400 ms throttle in EnableCustomer.
        /// </summary>
        private DateTime parserRef;

        /// <summary>
        /// One entry per folder-pair tab, in the order added; every enable, configured and
        /// visibility check loops over it.
        /// </summary>
        private readonly List<ContextUtilsInstance> merchantRef;

        /// <summary>
        /// Current phase, assigned only inside RegisterDecorator.
        /// </summary>
        private CfgSyncState m_GetterRef;

        /// <summary>
        /// Comparison and sync settings. The dialog in ListCustomer replaces them, and they default
        /// to a ResolverBaseExpression while still null.
        /// </summary>
        private ValMethod m_AuthenticationRef;

        /// <summary>
        /// Top row index that RevertCustomer last scrolled to. Targets at or below it are ignored,
        /// so autoscroll only moves forward until the value is reset.
        /// </summary>
        private int invocationRef;

        /// <summary>
        /// Tray icon shown while the window is minimized to the tray.
        /// </summary>
        private NotifyIcon m_StructRef;

        /// <summary>
        /// Last window state other than Minimized, restored when the tray icon is clicked.
        /// </summary>
        private FormWindowState m_ReaderRef;

        /// <summary>
        /// Total time spent paused; IncludeDecorator subtracts it from elapsed time so pauses don't
        /// inflate the estimate.
        /// </summary>
        private TimeSpan _ComparatorRef = TimeSpan.FromSeconds(0);

        /// <summary>
        /// Moment the last pause began.
        /// </summary>
        private DateTime _ConfigRef;

        /// <summary>
        /// Moment of the last resume; the span from _ConfigRef to this value is added to
        /// _ComparatorRef.
        /// </summary>
        private DateTime _RegRef;

        /// <summary>
        /// 2x2 covariance matrix of the recursive least-squares fit in IncludeDecorator; it is
        /// created as the identity on first use.
        /// </summary>
        private double[,] _StubRef;

        /// <summary>
        /// Fitted seconds per unit of each of the two progress counters; both start at zero.
        /// </summary>
        private double[] m_FilterRef;

        /// <summary>
        /// Time of the last estimate refresh; estimates are recomputed at most once every three
        /// seconds.
        /// </summary>
        private DateTime m_IndexerRef = DateTime.MinValue;

        /// <summary>
        /// Cached remaining-time estimate, returned between refreshes.
        /// </summary>
        private TimeSpan m_ExporterRef;




        #endregion
        private CfgSyncState NewDecorator() {

            return m_GetterRef;
        }



        /// <summary>
        /// Stores the new phase and sets every phase-dependent control in one place. This covers
        /// the toolbar Enabled flags, tab editability through RateDecorator, the compare panel and
        /// Close button, and which of Compare or Start is highlighted with ViewBatchProxy() as the
        /// suggested next step. It touches controls, so callers on other threads marshal to the UI
        /// thread first, as FlushCustomer does.
        /// </summary>
        private void RegisterDecorator(CfgSyncState first) {
            m_GetterRef = first;

            // The default case does nothing, so an unlisted value only updates m_GetterRef.
            switch (first) {
                default:
                    break;

                case CfgSyncState.NotConfigured:

                    accountRef.Enabled = false;
                    m_PublisherRef.Enabled = false;
                    _BaseMethod.Enabled = true;
                    _PoolRef.Enabled = true;
                    infoRef.Enabled = false;
                    m_DecoratorRef.Enabled = false;


                    _FactoryMethod.Enabled = false;
                    _ErrorMethod.Enabled = false;
                    _PolicyRef.Enabled = false;
                    m_ProxyRef.Enabled = false;

                    // Tabs stay editable while nothing is running.
                    RateDecorator(true);
                    customerRef.Visible = false;
                    creatorRef.Enabled = true;

                    accountRef.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
                    m_PublisherRef.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;

                    break;

                case CfgSyncState.Configured:

                    accountRef.Enabled = true;
                    m_PublisherRef.Enabled = false;
                    _BaseMethod.Enabled = true;
                    _PoolRef.Enabled = true;
                    infoRef.Enabled = true;
                    m_DecoratorRef.Enabled = false;


                    _FactoryMethod.Enabled = false;
                    _ErrorMethod.Enabled = false;
                    _PolicyRef.Enabled = false;
                    m_ProxyRef.Enabled = false;

                    RateDecorator(true);
                    customerRef.Visible = false;
                    creatorRef.Enabled = true;

                    // Compare is highlighted because comparing is the next step.
                    accountRef.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ViewBatchProxy();
                    m_PublisherRef.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;

                    break;

                case CfgSyncState.Comparing:

                    accountRef.Enabled = false;
                    m_PublisherRef.Enabled = false;
                    _BaseMethod.Enabled = false;
                    _PoolRef.Enabled = false;
                    infoRef.Enabled = true;
                    m_DecoratorRef.Enabled = true;


                    _FactoryMethod.Enabled = false;
                    _ErrorMethod.Enabled = false;
                    _PolicyRef.Enabled = false;
                    m_ProxyRef.Enabled = false;

                    // While the comparison runs, tabs are locked, the compare panel is shown and
                    // Close is disabled.
                    RateDecorator(false);
                    customerRef.Visible = true;
                    creatorRef.Enabled = false;

                    accountRef.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
                    m_PublisherRef.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;

                    break;

                case CfgSyncState.Compared:

                    accountRef.Enabled = true;
                    m_PublisherRef.Enabled = true;
                    _BaseMethod.Enabled = true;
                    _PoolRef.Enabled = true;
                    infoRef.Enabled = true;
                    m_DecoratorRef.Enabled = false;


                    _FactoryMethod.Enabled = true;
                    _ErrorMethod.Enabled = true;
                    _PolicyRef.Enabled = true;
                    m_ProxyRef.Enabled = true;

                    RateDecorator(true);
                    customerRef.Visible = false;
                    creatorRef.Enabled = true;

                    accountRef.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
                    // Start is highlighted because the plan is ready to run.
                    m_PublisherRef.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ViewBatchProxy();

                    break;

                case CfgSyncState.Synchronizing:

                    accountRef.Enabled = false;
                    // Start stays enabled during a run because ChangeCustomer uses it as
                    // Pause/Resume.
                    m_PublisherRef.Enabled = true;
                    _BaseMethod.Enabled = false;
                    _PoolRef.Enabled = false;
                    infoRef.Enabled = true;
                    m_DecoratorRef.Enabled = false;


                    _FactoryMethod.Enabled = true;
                    _ErrorMethod.Enabled = true;
                    _PolicyRef.Enabled = true;
                    m_ProxyRef.Enabled = true;

                    RateDecorator(false);
                    customerRef.Visible = false;
                    creatorRef.Enabled = true;

                    accountRef.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
                    m_PublisherRef.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;

                    break;

                case CfgSyncState.Synchronized:

                    accountRef.Enabled = false;
                    m_PublisherRef.Enabled = false;
                    _BaseMethod.Enabled = false;
                    _PoolRef.Enabled = false;
                    infoRef.Enabled = true;
                    m_DecoratorRef.Enabled = false;


                    _FactoryMethod.Enabled = true;
                    _ErrorMethod.Enabled = true;
                    _PolicyRef.Enabled = true;
                    m_ProxyRef.Enabled = true;

                    RateDecorator(false);
                    customerRef.Visible = false;
                    creatorRef.Enabled = true;

                    accountRef.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
                    m_PublisherRef.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
                    // The remaining-time label is hidden once the run has ended.
                    m_ValueMethod.Visible = false;

                    break;
            }
        }

        /// <summary>
        /// Order matters here. The tray icon and event hooks are set up first. RegisterDecorator,
        /// OrderCustomer, the icon loading and CallDecorator all use controls created by
        /// InitializeComponent, so they come after it.
        /// </summary>
        public ConsumerRef() {
            merchantRef = new List<ContextUtilsInstance>();


            m_StructRef = new NotifyIcon();
            m_StructRef.Text = FacadeIdentifier.CalcStub() + " " + RuleListenerFilter.MoveTest().InterruptTest("SYNCHRONIZATION");
            m_StructRef.Visible = false;

            // Resize tracks minimize-to-tray; single and double tray clicks both restore the
            // window.
            this.Resize += ResetCustomer;
            m_StructRef.MouseClick += SetupCustomer;
            m_StructRef.MouseDoubleClick += SetupCustomer;


            this.exceptionRef = false;
            this.parserRef = DateTime.MinValue;


            InitializeComponent();
            this.MinimumSize = new Size(1280, 650);

            // InitializeComponent has already added WriteCustomer to Load, so PostCustomer runs
            // after it.
            Load += PostCustomer;

            this.RegisterDecorator(CfgSyncState.NotConfigured);
            this.BackColor = Color.White;
            m_ConnectionRef.BackColor = Color.White;
            dispatcherMethod.TopToolStripPanel.BackColor = Color.White;
            m_StructRef.Icon = Icon;

            // Each icon is reloaded at 16 px through RuleStrategy.InsertStatus; the last argument
            // passes the designer image where one exists, or null.
            _PoolRef.Image = RuleStrategy.InsertStatus("tool16x16.png", 16, this, this._PoolRef.Image);
            accountRef.Image = RuleStrategy.InsertStatus("compare16x16.png", 16, this, this.accountRef.Image);
            m_PublisherRef.Image = RuleStrategy.InsertStatus("continuar16x16.png", 16, this, this.m_PublisherRef.Image);
            m_ProxyRef.Image = RuleStrategy.InsertStatus("lupa16x16.png", 16, this, this.m_ProxyRef.Image);
            infoRef.Image = RuleStrategy.InsertStatus("save16x16.png", 16, this, null);
            _ErrorMethod.Image = RuleStrategy.InsertStatus("autoscroll16x16.png", 16, this, null);
            _FactoryMethod.Image = RuleStrategy.InsertStatus("filteraction16x16.png", 16, this, null);
            _PolicyRef.Image = RuleStrategy.InsertStatus("filterstate16x16.png", 16, this, null);
            m_ListenerMethod.Image = RuleStrategy.InsertStatus("filterclear16x16.png", 16, this, null);
            m_ProcRef.Image = RuleStrategy.InsertStatus("filterclear16x16.png", 16, this, null);

            _BaseMethod.Image = RuleStrategy.InsertStatus("add16x16.png", 16, this, null);

            OrderCustomer();

            // Scales each column width. When the scaled width wc differs from the design width,
            // the column is set 10% narrower than wc; for example, wc 300 gives 300 - 30 = 270.
            // Unfreezing every column lets all of them scroll horizontally.
            foreach (DataGridViewColumn col in pageRef.Columns) {
                int wc = RuleStrategy.SelectStatus(col.Width, this);
                if (col.Width != wc) col.Width = wc - (int)(wc * 0.1f);

                col.Frozen = false;
            }

            // Saved widths, when present, then override the scaled ones.
            CallDecorator();
        }

        #region Manage events

        /// <summary>
        /// Load handler that restores the saved window size, applied only when both the stored
        /// width and height are positive. It also maximizes the window when SyncStartMaximized is
        /// set. The current size is the fallback for each read, and any failure while reading keeps
        /// the current size.
        /// </summary>
        private void PostCustomer(object first, EventArgs second) {
            Size size = Size;

            try {
                if (StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("SyncWindowWidth", size.Width) > 0 &
                    StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("SyncWindowHeight", size.Height) > 0) {
                    size.Width = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("SyncWindowWidth", size.Width);
                    size.Height = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("SyncWindowHeight", size.Height);
                }

                if (StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.CheckAuthentication("SyncStartMaximized", false))
                    WindowState = FormWindowState.Maximized;
            } catch {
                size = Size;
            }

            Size = size;
        }

        private void ResetCustomer(object init, EventArgs vis) {
            // Remembers the last visible state so SetupCustomer can restore it as maximized or
            // normal.
            if (WindowState != FormWindowState.Minimized) m_ReaderRef = WindowState;

            // Minimizing goes to the tray only when the MinimizeToTray setting is on; any other
            // resize hides the tray icon.
            if (WindowState == FormWindowState.Minimized && StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ExcludeAuthentication("MinimizeToTray")) {
                m_StructRef.Visible = true;
                Hide();
            } else
                m_StructRef.Visible = false;
        }

        private void SetupCustomer(object init, MouseEventArgs cont) {
            // A null argument also restores the window, so the method can be called directly;
            // right clicks are ignored.
            if (cont == null || cont.Button == MouseButtons.Left) {
                Show();
                Activate();

                try {
                    WindowState = m_ReaderRef;
                } catch {
                }
            }
        }

        /// <summary>
        /// Manage the LogImportance event
        /// </summary>
        private void EnableCustomer(BridgeTokenLicense.LogImportance spec, string ord) {

            // Calls within 400 ms of parserRef are dropped.
            if (DateTime.UtcNow - this.parserRef < new TimeSpan(0, 0, 0, 0, 400)) return;
            // Off the UI thread, the call is reposted to the form's thread with BeginInvoke, so
            // the caller doesn't wait.
            if (this.InvokeRequired)
                this.BeginInvoke((Action)(() => {
                    EnableCustomer(spec, ord);
                }));
        }

        /// <summary>
        /// Sets every caption, column header and menu text from the RuleListenerFilter string
        /// table, by key.
        /// </summary>
        private void OrderCustomer() {
            Text = RuleListenerFilter.MoveTest().InterruptTest("SYNCHRONIZE");

            m_AdapterRef.HeaderText = RuleListenerFilter.MoveTest().InterruptTest("PATH");
            _CallbackRef.HeaderText = RuleListenerFilter.MoveTest().InterruptTest("PATH");
            serverRef.HeaderText = RuleListenerFilter.MoveTest().InterruptTest("DATE");
            stateRef.HeaderText = RuleListenerFilter.MoveTest().InterruptTest("DATE");
            resolverRef.HeaderText = RuleListenerFilter.MoveTest().InterruptTest("SIZE");
            m_TaskRef.HeaderText = RuleListenerFilter.MoveTest().InterruptTest("SIZE");
            _ItemRef.HeaderText = RuleListenerFilter.MoveTest().InterruptTest("STATUS");
            creatorRef.Text = RuleListenerFilter.MoveTest().InterruptTest("CLOSE");
            m_PublisherRef.Text = RuleListenerFilter.MoveTest().InterruptTest("START");

            _WriterRef.Text = RuleListenerFilter.MoveTest().InterruptTest("READINGFOLDERS") + "...";
            // Tag 0 marks the reading-folders phase that LogoutDecorator checks against. It must
            // stay a boxed int because LogoutDecorator casts it.
            _WriterRef.Tag = 0;

            m_DecoratorRef.Text = RuleListenerFilter.MoveTest().InterruptTest("CANCEL");

            infoRef.Text = RuleListenerFilter.MoveTest().InterruptTest("SAVE") + "...";
            infoRef.ToolTipText = RuleListenerFilter.MoveTest().InterruptTest("SAVESYNC");
            reponseRef.Text = RuleListenerFilter.MoveTest().InterruptTest("STARTAFTERCOMPARE");

            _ObserverMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("COPYTOLEFT");
            modelMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("COPYTORIGHT");
            _TokenMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("DELETELEFT");
            _AttributeMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("DELETERIGHT");
            m_UtilsMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("NOACTION");

            _WorkerRef.Text = RuleListenerFilter.MoveTest().InterruptTest("COMPLETED");
            _ClassMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("FILTERED");
            m_TagRef.Text = RuleListenerFilter.MoveTest().InterruptTest("QUEUED");
            _FacadeRef.Text = RuleListenerFilter.MoveTest().InterruptTest("ERROR");
            m_ProxyRef.Text = RuleListenerFilter.MoveTest().InterruptTest("SEARCH");

            accountRef.Text = RuleListenerFilter.MoveTest().InterruptTest("COMPARE");
            _BaseMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("ADDFOLDERS");

            m_ListenerMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("CLEARFILTER");
            m_ProcRef.Text = RuleListenerFilter.MoveTest().InterruptTest("CLEARFILTER");

            _ErrorMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("AUTOSCROLL");
            _FactoryMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("ACTIONFILTER");
            _PolicyRef.Text = RuleListenerFilter.MoveTest().InterruptTest("STATEFILTER");
        }

        #endregion

        #region Manage synchronization


        /// <summary>
        /// Loads a saved profile. It resets to NotConfigured, takes the profile's settings, shows
        /// the compare panel with a connecting message and hands the profile to the _SetterRef
        /// worker; InterruptCustomer then adds its folder pairs. attrinstall makes the next
        /// finished comparison start the sync automatically.
        /// </summary>
        internal void ConnectCustomer(RegistryListenerFilter param, bool attrinstall = false) {
            _ManagerRef.Style = ProgressBarStyle.Marquee;
            m_DecoratorRef.Enabled = false;

            _AttrRef = param;
            exceptionRef = attrinstall;

            this.RegisterDecorator(CfgSyncState.NotConfigured);

            m_AuthenticationRef = param.m_ConfigurationCollection;

            customerRef.Visible = true;
            m_MessageRef.Text = RuleListenerFilter.MoveTest().InterruptTest("CONNECTING");

            _WriterRef.Text = "";
            // Tag 2 matches neither phase code, so the first LogoutDecorator tick always writes a
            // phase text.
            _WriterRef.Tag = 2;
            _SetterRef.RunWorkerAsync(param);
        }



        /// <summary>
        /// Adds one tab for the given left/right pair, makes sure settings exist and moves to
        /// Configured; InterruptCustomer calls it once per pair loaded from a profile.
        /// </summary>
        internal void InvokeCustomer(ExceptionDispatcherSerializer first, ExceptionDispatcherSerializer second, ValMethod third = null) {

            this.PrepareDecorator(first, second);

            if (m_AuthenticationRef == null) m_AuthenticationRef = new ResolverBaseExpression();

            _PoolRef.Text  = RuleListenerFilter.MoveTest().InterruptTest("CONFIGURATION") + "-" + m_AuthenticationRef.Name;

            this.RegisterDecorator(CfgSyncState.Configured);
        }


        /// <summary>
        /// Start/Pause/Resume button. With an engine where CallManager is true, it toggles pause.
        /// When InsertManager is true, it calls SearchManager(false), adds the paused span to
        /// _ComparatorRef and relabels the button Pause. Otherwise it records when the pause began,
        /// hides the estimate, calls SearchManager(true) and relabels the button Resume. Any other
        /// case starts a new run.
        /// </summary>
        private void ChangeCustomer(object key, EventArgs ivk) {
            if (_PrinterRef != null && _PrinterRef.CallManager() && _PrinterRef.InsertManager()) {
                _RegRef = DateTime.Now;
                _PrinterRef.SearchManager(false);

                // Example: a 30 s pause adds 30 s here, which IncludeDecorator then subtracts from
                // elapsed time.
                _ComparatorRef += _RegRef - _ConfigRef;
                m_ValueMethod.Visible = true;


                m_PublisherRef.Text = RuleListenerFilter.MoveTest().InterruptTest("PAUSE");
                m_PublisherRef.Image = RuleStrategy.InsertStatus("pause16x16.png", 16, this, null);
            } else if (_PrinterRef != null && _PrinterRef.CallManager() && !_PrinterRef.InsertManager()) {
                _ConfigRef = DateTime.Now;

                m_ValueMethod.Visible = false;


                _PrinterRef.SearchManager(true);

                m_PublisherRef.Text = RuleListenerFilter.MoveTest().InterruptTest("RESUME");
                m_PublisherRef.Image = RuleStrategy.InsertStatus("continuar16x16.png", 16, this, null);
            } else {
                // The phase is set before the run starts so the toolbar reflects it.
                this.RegisterDecorator(CfgSyncState.Synchronizing);

                // Begin a new sync
                _PrinterRef.CancelDecorator();
                // FlushCustomer is the completion callback and MapCustomer the per-item progress
                // callback. ComputeCustomer passes the same delegates to ReadManager and
                // WriteManager when the form closes mid-run.
                _PrinterRef.ComputeManager(FlushCustomer);
                _PrinterRef.RunManager(MapCustomer);


                m_PublisherRef.Text = RuleListenerFilter.MoveTest().InterruptTest("PAUSE");
                m_PublisherRef.Image = RuleStrategy.InsertStatus("pause16x16.png", 16, this, null);
            }
        }

        /// <summary>
        /// Progress callback for one finished item. It may arrive on a worker thread, in which case
        /// it reruns itself through Invoke and returns.
        /// </summary>
        void MapCustomer(QueueUtilsInstance spec) {
            if (this.InvokeRequired) {
                try {
                    Invoke((MethodInvoker)(() => {
                        MapCustomer(spec);
                    }));

                    return;
                } catch {
                }
            }

            try {
                // Maximum is the larger of the done and total counts, so setting Value to the done
                // count cannot exceed it.
                this.initializerRef.Maximum = _PrinterRef.VerifyManager() > _PrinterRef.ReflectManager() ? _PrinterRef.VerifyManager() : _PrinterRef.ReflectManager();
                this.initializerRef.Value = _PrinterRef.VerifyManager();
                _ProducerRef.SetToolTip(this.initializerRef, FacadeIdentifier.ViewIndexer(_PrinterRef.SetManager(), _PrinterRef.PatchManager()));

                // Mirrors the progress on the Windows taskbar button when the platform supports
                // it.
                if (Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager.IsPlatformSupported) {
                    Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager.Instance.SetProgressState(Microsoft.WindowsAPICodePack.Taskbar.TaskbarProgressBarState.Normal, this.Handle);
                    Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager.Instance.SetProgressValue(this.initializerRef.Value, this.initializerRef.Maximum, this.Handle);
                }

                // Retrieve the row index which corresponds to the item
                int itempos = (this.pageRef.DataSource as BindingList<QueueUtilsInstance>).IndexOf(spec);

                // With Autoscroll checked, the grid scrolls toward five rows past the item so
                // upcoming rows stay visible. An item at index 0, or one not found (-1), is
                // skipped.
                if (_ErrorMethod.Checked && itempos > 0) RevertCustomer(this.pageRef, itempos + 5);
            } catch {
            } finally {
                // The labels are updated in finally, so they refresh even when the grid work above
                // throws. Example: an estimate of 79.2 s shows as 0:1:19s, while zero or less
                // shows nothing.
                var remaining = IncludeDecorator();
                string remainingText = (remaining.TotalSeconds > 0 ? RuleListenerFilter.MoveTest().InterruptTest("ESTIMATED") + ": " + string.Format("{0}:{1}:{2}s", remaining.Hours, remaining.Minutes, remaining.Seconds) : "");
                m_ValueMethod.Text = remainingText;
                // Shows done/total tasks, then the second done/total pair formatted by
                // FacadeIdentifier.FillIndexer.
                _TestsRef.Text = _PrinterRef.VerifyManager().ToString() + "/" + _PrinterRef.ReflectManager().ToString() + " " + RuleListenerFilter.MoveTest().InterruptTest("SYNCTASKS") + ". " + FacadeIdentifier.FillIndexer(_PrinterRef.SetManager()) + "/" + FacadeIdentifier.FillIndexer(_PrinterRef.PatchManager());
            }
        }

        /// <summary>
        /// Completion callback. On the UI thread it sets Synchronized, reports success when the
        /// done count reached the total (a warning otherwise) and reveals the report button.
        /// </summary>
        void FlushCustomer(QueueMethod item) {
            void post() {
                this.RegisterDecorator(CfgSyncState.Synchronized);
                if (item.VerifyManager() >= item.ReflectManager())
                    MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest("SYNCENEDOK"), RuleListenerFilter.MoveTest().InterruptTest("SYNCHRONIZE"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                    MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest("SYNCENEDERROR"), RuleListenerFilter.MoveTest().InterruptTest("SYNCHRONIZE"), MessageBoxButtons.OK, MessageBoxIcon.Warning);

                m_RepositoryRef.Visible = true;
            }

            // Invoke waits for the UI thread, so the callback returns only after the message box
            // is closed.
            if (this.InvokeRequired) {
                Invoke((MethodInvoker)(() => {
                    post();
                }));
                return;
            }

            post();
        }

        /// <summary>
        /// Opens the report window for the given engine; any error, including one from a null
        /// engine, is swallowed.
        /// </summary>
        private void AddCustomer(QueueMethod def) {
            try {
                ServiceUtilsInstance prompt = new ServiceUtilsInstance(def.QueryManager(), def.GetManager());
                prompt.Show();
            } catch {
            }
        }

        #endregion

        #region Comparison tab events

        /// <summary>
        /// Settings dialog. Hash-check options are offered when any tab's pair gets a value from
        /// DefinitionTokenizer.SearchAuthentication. On OK, the new settings go to the engine, both
        /// filters are reset and the phase returns to Configured when a tab is configured. If a
        /// comparison had already finished, it is rerun so the grid reflects the new settings.
        /// </summary>
        private void ListCustomer(object reference, EventArgs second) {
            AccountObserverSchema smform = new AccountObserverSchema();

            bool hasHashCheckCapabilities = false;
            foreach (ContextUtilsInstance tform in merchantRef) {
                if (DefinitionTokenizer.SearchAuthentication(tform.IncludeTests(), tform.NewTests()).HasValue) {
                    hasHashCheckCapabilities = true;
                    break;
                }
            }

            smform.InsertDecorator(m_AuthenticationRef, hasHashCheckCapabilities);

            if (smform.ShowDialog() == DialogResult.OK) {
                m_AuthenticationRef = smform.m_WrapperMethod;

                // Passes false here and true in InstantiateDecorator; the engine can still be null
                // before the first compare.
                _PrinterRef?.ForgotDecorator(m_AuthenticationRef, false);

                CollectCustomer(this, null);
                RemoveCustomer(this, null);

                // Captured before RegisterDecorator can change it.
                CfgSyncState pinitialstate = NewDecorator();
                if (ConcatDecorator()) this.RegisterDecorator(CfgSyncState.Configured);

                initializerRef.Value = 0;

                _PoolRef.Text = RuleListenerFilter.MoveTest().InterruptTest("CONFIGURATION") + "-" + smform.m_WrapperMethod.Name;

                if (pinitialstate == CfgSyncState.Compared) CancelCustomer();
            }

            smform.Dispose();
        }
        /// <summary>
        /// Custom painting for column 3, the action column bound to SyncActionValue. It fills the
        /// cell, draws its border, sets a tooltip naming the action and centers the action icon.
        /// Example: a 75 px wide cell and a 32 px icon put the icon at X + 37 - 16 = X + 21.
        /// </summary>
        private void PublishCustomer(object info, global::System.Windows.Forms.DataGridViewCellPaintingEventArgs selection) {
            if (selection.RowIndex >= 0 && selection.ColumnIndex == 3) {
                SyncAction value = (SyncAction)selection.Value;
                Image img;
                switch (value) {
                    default:
                        // Unlisted actions such as NoAction get a 16 px icon; the four copy and
                        // delete actions use 32 px icons.
                        img = RuleStrategy.InsertStatus("nulo16x16.png", 16, this, null);
                        break;

                    case SyncAction.CopyToRight:
                        img = RuleStrategy.InsertStatus("copiarderecha.png", 32, this, null);
                        break;

                    case SyncAction.CopyToLeft:
                        img = RuleStrategy.InsertStatus("copiarizquierda.png", 32, this, null);
                        break;

                    case SyncAction.DeleteRight:
                        img = RuleStrategy.InsertStatus("borrarderecha.png", 32, this, null);
                        break;

                    case SyncAction.DeleteLeft:
                        img = RuleStrategy.InsertStatus("borrarizquierda.png", 32, this, null);
                        break;
                }

                // The background is dark grey when PatchIndexer() is true and WhiteSmoke
                // otherwise, matching the column colors set in ViewCustomer.
                selection.Graphics.FillRectangle(DicUtilsInstance.SearchIndexer().PatchIndexer() ? new SolidBrush(Color.FromArgb(255, 150, 150, 150)) : Brushes.WhiteSmoke, selection.CellBounds);
                selection.Paint(selection.CellBounds, DataGridViewPaintParts.Border);

                pageRef[selection.ColumnIndex, selection.RowIndex].ToolTipText = FacadeIdentifier.SortIndexer(value);

                selection.Graphics.DrawImage(img, selection.CellBounds.X + ((selection.CellBounds.Width / 2) - (img.Width / 2)), selection.CellBounds.Y + ((selection.CellBounds.Height / 2) - (img.Height / 2)), img.Width, img.Height);
                img.Dispose();

                // Handled stops the grid from painting the cell's own text over the icon.
                selection.Handled = true;
            }
        }
        /// <summary>
        /// A click on the action cell while no run is active changes that row's action. It calls
        /// NewWriter on the row's item, passes the item to ResolveDecorator when CompareWriter is
        /// true, then to CountDecorator, and repaints the grid. The task count label is refreshed
        /// afterwards. Any exception, such as from a click on the header row, is ignored.
        /// </summary>
        private void TestCustomer(object param, global::System.Windows.Forms.DataGridViewCellEventArgs token) {
            try {
                if (token.ColumnIndex == 3 && (_PrinterRef == null || !_PrinterRef.CallManager())) {
                    QueueUtilsInstance item = (QueueUtilsInstance)pageRef.Rows[token.RowIndex].DataBoundItem;

                    item.NewWriter();
                    if (item.CompareWriter()) {
                        _PrinterRef.ResolveDecorator(item);
                    }
                    _PrinterRef.CountDecorator(item);

                    pageRef.Refresh();

                    if (_PrinterRef != null) {
                        _PrinterRef.InterruptDecorator(null);
                        _TestsRef.Text = _PrinterRef.ReflectManager().ToString() + " " + RuleListenerFilter.MoveTest().InterruptTest("SYNCTASKS") + ". " + FacadeIdentifier.FillIndexer(_PrinterRef.PatchManager());
                    }
                }
            } catch {
            }
        }
        /// <summary>
        /// Close errors are ignored; the close still passes through ComputeCustomer.
        /// </summary>
        private void FillCustomer(object asset, EventArgs caller) {
            try {
                Close();
            } catch {
            }
        }

        #endregion

        #region Manage comparison

        /// <summary>
        /// Completion of the comparison worker. Unless cancelled, it binds the grid to the engine's
        /// item list, maps each column to an item property, shows the counts, moves to Compared and
        /// may start the sync at once. It then lists up to ten refresh errors from VisitManager in
        /// one warning.
        /// </summary>
        private void ViewCustomer(object key, RunWorkerCompletedEventArgs ivk) {
            candidateMethod.Stop();

            if (!ivk.Cancelled) {
                this.pageRef.AutoGenerateColumns = false;
                BindingList<QueueUtilsInstance> items;
                // The engine's eventMethod list is locked while it is wrapped for binding.
                lock (_PrinterRef.eventMethod) {
                    items = new BindingList<QueueUtilsInstance>(_PrinterRef.eventMethod);
                    pageRef.DataSource = items;

                }

                // These property names bind the designer columns to item properties; with
                // AutoGenerateColumns off, only these nine columns appear.
                m_AdapterRef.DataPropertyName = "RelativePathLeft";
                _CallbackRef.DataPropertyName = "RelativePathRight";
                serverRef.DataPropertyName = "ModifiedLeft";
                stateRef.DataPropertyName = "ModifiedRight";
                resolverRef.DataPropertyName = "SizeLeft";
                m_TaskRef.DataPropertyName = "SizeRight";
                m_MockRef.DataPropertyName = "SyncActionValue";
                _ItemRef.DataPropertyName = "StateStr";
                _SpecificationRef.DataPropertyName = "Equal";

                _ItemRef.DefaultCellStyle.BackColor = Color.FromArgb(216, 214, 214);
                m_MockRef.DefaultCellStyle.BackColor = Color.FromArgb(216, 214, 214);

                if (DicUtilsInstance.SearchIndexer().PatchIndexer()) {
                    _ItemRef.DefaultCellStyle.BackColor = Color.FromArgb(255, 150, 150, 150);
                    m_MockRef.DefaultCellStyle.BackColor = Color.FromArgb(255, 150, 150, 150);
                }

                this.RegisterDecorator(CfgSyncState.Compared);

                initializerRef.Maximum = _PrinterRef.ReflectManager();
                initializerRef.Value = 0;

                if (_PrinterRef != null) {

                    _PrinterRef.InterruptDecorator(null);
                    _TestsRef.Text = _PrinterRef.ReflectManager().ToString() + " " + RuleListenerFilter.MoveTest().InterruptTest("SYNCTASKS") + ". " + FacadeIdentifier.FillIndexer(_PrinterRef.PatchManager());
                }
                // Auto-start happens if the checkbox is ticked or a profile load requested it;
                // exceptionRef is then cleared so the request applies to one comparison only.
                if (reponseRef.Checked) exceptionRef = true;

                if (exceptionRef) ChangeCustomer(null, null);

                exceptionRef = false;

                if (_PrinterRef.VisitManager()?.Count > 0) {
                    string errorText = "";
                    int errorCount = 0;
                    foreach (KeyValuePair<string, string> ferror in _PrinterRef.VisitManager()) {
                        string error = RuleListenerFilter.MoveTest().DeleteTest("REFRESHERROR", ferror.Key) + " - " + ferror.Value;
                        errorText += error + Environment.NewLine;
                        // Only the first ten entries are listed.
                        if (++errorCount >= 10) break;
                    }
                    MessageBox.Show(errorText, RuleListenerFilter.MoveTest().InterruptTest("SOMEREFRESHFAILED"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        #endregion
        #region Comparer thread

        /// <summary>
        /// Runs on the comparison worker, where a true result from SortDecorator is reported as
        /// cancellation. Fast runs are padded: finishing in 0.5 s adds a 1 s sleep, so the compare
        /// panel stays visible for about 1.5 s.
        /// </summary>
        private void DeleteCustomer(object i, DoWorkEventArgs reg) {

            var fDate = DateTime.Now;
            var result = _PrinterRef.SortDecorator();


            if (DateTime.Now - fDate < TimeSpan.FromSeconds(2))
                System.Threading.Thread.Sleep(1000);


            reg.Cancel = result;
        }
        /// <summary>
        /// Cancels the engine and returns to Configured without waiting for the worker to finish.
        /// </summary>
        private void MoveCustomer(object instance, EventArgs map) {
            _PrinterRef.Cancel();
            this.RegisterDecorator(CfgSyncState.Configured);
        }
        private void SortCustomer(object info, global::System.Windows.Forms.DataGridViewDataErrorEventArgs token) {
            // Avoid data error to be displayed
            token.Cancel = true;
        }


        #endregion
        #region Synchronization thread


        #region Configuration thread
        /// <summary>
        /// Save button. Without a license it shows the ServiceRequest dialog and stops. Before a
        /// comparison, the engine is rebuilt from the tabs; after one, the compared engine is kept.
        /// The name prompt starts with the current profile name. On OK, the result of the engine's
        /// MoveDecorator becomes the current profile and is passed to LoginProcess.
        /// </summary>
        private void GetCustomer(object info, EventArgs caller) {

            if (!WriterModelConsumer.ValidateStruct()) {
                ServiceRequest dlgMust = new ServiceRequest();
                dlgMust.ShowDialog();
                return;
            }

            if (_PrinterRef == null || this.NewDecorator() == CfgSyncState.NotConfigured || NewDecorator() == CfgSyncState.Configured)
                InstantiateDecorator();

            string name = _AttrRef != null ? _AttrRef.Name : "";
            if (ProcessorWrapperItem.InterruptSpecification(RuleListenerFilter.MoveTest().InterruptTest("SAVESYNC"), RuleListenerFilter.MoveTest().InterruptTest("NAME") + ":", ref name) == DialogResult.OK) {
                _AttrRef = _PrinterRef.MoveDecorator(name);
                TestsAttributeService.RestartProcess().LoginProcess(_AttrRef);

                return;
            }
        }

        /// <summary>
        /// Runs on the configuration worker and touches no controls. For each saved server pair it
        /// resolves a left and a right side. A Local side needs an existing directory and is read
        /// with Refresh(false); any other side looks up the saved account with ConnectConfig and
        /// opens the folder with LoginAuthentication. A pair is kept if either side resolved, so
        /// one side may be null, and each failure adds a message.
        /// </summary>
        private void ForgotCustomer(object reference, DoWorkEventArgs args) {
            RegistryListenerFilter activeProfile = (RegistryListenerFilter)args.Argument;

            string error = null;
            ExceptionDispatcherSerializer left = null;
            ExceptionDispatcherSerializer right = null;
            List<KeyValuePair<ExceptionDispatcherSerializer, ExceptionDispatcherSerializer>> ftps = new List<KeyValuePair<ExceptionDispatcherSerializer, ExceptionDispatcherSerializer>>();
            List<string> errors = new List<string>();

            foreach (ServerBaseExpression profileServer in activeProfile.InstantiateProcess()) {
                left = null;
                right = null;

                error = null;
                // Left
                if (profileServer._RulesCollection == "Local") {
                    if (Directory.Exists(profileServer.m_DicCollection)) {
                        InitializerAttributeService localServer = new InitializerAttributeService(profileServer.m_DicCollection, null);
                        localServer.Refresh(false);
                        left = localServer;
                    } else {
                        error = "Folder not found " + profileServer.m_DicCollection;
                    }
                } else {
                    DefinitionTokenizer section = PredicateCandidateProperty.PublishConfig().ConnectConfig(profileServer._RulesCollection, profileServer.m_ServiceCollection, profileServer._PropertyCollection);

                    if (section == null) {
                        error = "Saved hoster or account not found: " + profileServer._RulesCollection + " - " + profileServer.m_ServiceCollection;
                    } else {
                        left = section.LoginAuthentication(profileServer.m_DicCollection);
                        if (left == null) {
                            error = "Folder not found " + profileServer.m_DicCollection + " in " + profileServer._RulesCollection + " - " + profileServer.m_ServiceCollection;
                        }
                    }
                }
                if (error != null) {
                    errors.Add(error);
                    error = null;
                }

                // Right
                if (profileServer._MappingCollection == "Local") {
                    if (Directory.Exists(profileServer._PrototypeCollection)) {
                        InitializerAttributeService localServer = new InitializerAttributeService(profileServer._PrototypeCollection, null);
                        localServer.Refresh(false);
                        right = localServer;
                    } else {
                        error = "Folder not found " + profileServer._PrototypeCollection;
                    }
                } else {
                    DefinitionTokenizer section = PredicateCandidateProperty.PublishConfig().ConnectConfig(profileServer._MappingCollection, profileServer.m_QueueCollection, profileServer.contextCollection);

                    if (section == null) {
                        error = "Saved hoster or account not found: " + profileServer._MappingCollection + " - " + profileServer.m_QueueCollection;
                    } else {
                        right = section.LoginAuthentication(profileServer._PrototypeCollection);
                        if (right == null) {
                            error = "Folder not found " + profileServer._PrototypeCollection + " in " + profileServer._MappingCollection + " - " + profileServer.m_QueueCollection;
                        }
                    }
                }
                if (error != null) {
                    errors.Add(error);
                    error = null;
                }

                if (left != null || right != null)
                    ftps.Add(new KeyValuePair<ExceptionDispatcherSerializer, ExceptionDispatcherSerializer>(left, right));
            }

            // InterruptCustomer reads index 0 as the pairs and index 1 as the messages, so this
            // order must stay.
            args.Result = new object[] { ftps, errors };
        }


        /// <summary>
        /// Back on the UI thread, it adds a tab per resolved pair and shows each message in its own
        /// box. It then sets Configured if any tab is configured, or NotConfigured otherwise. A
        /// worker exception skips the pairs and only sets the phase.
        /// </summary>
        private void InterruptCustomer(object reference, RunWorkerCompletedEventArgs counter) {
            if (counter.Error != null) {
                MessageBox.Show(counter.Error.Message, "Error loading synchronization configuration", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.RegisterDecorator(ConcatDecorator() ? CfgSyncState.Configured : CfgSyncState.NotConfigured);
                return;
            }
            object[] result = (object[])counter.Result;
            foreach (KeyValuePair<ExceptionDispatcherSerializer, ExceptionDispatcherSerializer> profileServer in (List<KeyValuePair<ExceptionDispatcherSerializer, ExceptionDispatcherSerializer>>)result[0]) {
                this.InvokeCustomer(profileServer.Key, profileServer.Value);
            }
            foreach (string message in (List<string>)result[1]) {
                MessageBox.Show(message, "Error loading synchronization configuration", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            this.RegisterDecorator(ConcatDecorator() ? CfgSyncState.Configured : CfgSyncState.NotConfigured);
        }
        #endregion
        #endregion
        #region Comparison events Tab

        /// <summary>
        /// Closing handler. During a run, or while InitManager is true, the user must confirm. Yes
        /// hands back the callbacks and cancels the engine; No keeps the form open. Whenever the
        /// close goes ahead, the layout is saved, EnableCustomer is passed to
        /// DescriptorUtilsInstance.CustomizeException and the compare timer stops.
        /// </summary>
        private void ComputeCustomer(object setup, FormClosingEventArgs map) {
            if (_PrinterRef != null && (_PrinterRef.CallManager() || _PrinterRef.InitManager())) {
                if (MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest("SYNCSTOP"), RuleListenerFilter.MoveTest().InterruptTest("SYNCHRONIZE"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                    _PrinterRef.ReadManager(FlushCustomer);
                    _PrinterRef.WriteManager(MapCustomer);
                    _PrinterRef.Cancel();

                    map.Cancel = false;

                } else {
                    map.Cancel = true;
                }
            } else {
                map.Cancel = false;
            }

            if (map.Cancel == false) {
                CompareDecorator();
                DescriptorUtilsInstance.CustomizeException(new CallbackClassStruct(EnableCustomer));
                candidateMethod.Stop();
            }
        }

        /// <summary>
        /// Compare button. After a finished comparison it asks for confirmation first, and No
        /// aborts. It then rebuilds the engine from the tabs, resets both filters and the progress,
        /// calls RevertDecorator on the engine and starts the comparison.
        /// </summary>
        private void ReadCustomer(object sender, EventArgs second) {

            if (this.NewDecorator() == CfgSyncState.Compared) {
                // Compared, if modify predicates or accounts need to show a warning
                if (MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest("COMPAREWARNING"), FacadeIdentifier.CreateStub(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) {
                    return;
                }
            }

            // If no tab is configured, InstantiateDecorator leaves _PrinterRef unchanged.
            InstantiateDecorator();
            CollectCustomer(this, null);
            RemoveCustomer(this, null);
            initializerRef.Value = 0;
            _PrinterRef.RevertDecorator();
            this.CancelCustomer();
        }

        /// <summary>
        /// Starts a comparison. It sets Comparing, clears the grid, starts the 200 ms timer that
        /// drives LogoutDecorator, runs DeleteCustomer on _ProcessRef and switches the compare bar
        /// to marquee.
        /// </summary>
        private void CancelCustomer() {
            this.RegisterDecorator(CfgSyncState.Comparing);

            this.RestartDecorator();

            candidateMethod.Start();
            _ProcessRef.RunWorkerAsync();
            _ManagerRef.Style = ProgressBarStyle.Marquee;

        }

        #endregion

        #region General Tab events

        /// <summary>
        /// Applies the current theme; when PatchIndexer() is true, the grid and the tab panel get
        /// the dark colors.
        /// </summary>
        private void RunCustomer() {
            DicUtilsInstance.SearchIndexer().CalcIndexer().OrderException(this, true);

            if (DicUtilsInstance.SearchIndexer().PatchIndexer()) {
                pageRef.BackgroundColor = DicUtilsInstance.SearchIndexer().CalcIndexer().MoveBatchProxy();
                pageRef.ForeColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
                pageRef.DefaultCellStyle.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().MoveBatchProxy();
                pageRef.DefaultCellStyle.ForeColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy;

                annotationMethod.TopToolStripPanel.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
                annotationMethod.ContentPanel.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ConcatBatchProxy;
            }
        }
        /// <summary>
        /// First Load handler. It applies the theme and, when no profile was loaded, opens the
        /// settings dialog straight away.
        /// </summary>
        private void WriteCustomer(object v, EventArgs caller) {

            RunCustomer();
            if (_AttrRef == null) {
                ListCustomer(v, caller);
            }
        }

        private void CheckCustomer(object last, EventArgs vis) {
            AddCustomer(_PrinterRef);
        }
        /// <summary>
        /// Rebuilds the grid source from the engine's items whenever a filter item changes. filter1
        /// is true if any action item is unchecked, and filter2 if any state item is. With neither,
        /// all items are shown; otherwise only those that InitDecorator accepts. An active filter
        /// is marked by coloring its drop-down button.
        /// </summary>
        private void ExcludeCustomer(object ident, EventArgs selection) {
            // Filter items can change before any engine exists, for example through
            // CollectCustomer from the settings dialog.
            if (_PrinterRef == null) return;

            bool filter1 = !this._ObserverMethod.Checked || !this.m_UtilsMethod.Checked || !this.modelMethod.Checked || !this._AttributeMethod.Checked || !this._TokenMethod.Checked;
            bool filter2 = !this._WorkerRef.Checked || !this._FacadeRef.Checked || !this.m_TagRef.Checked || !this._ClassMethod.Checked;
            BindingList<QueueUtilsInstance> items;
            if (!filter1 && !filter2) {
                items = new BindingList<QueueUtilsInstance>(_PrinterRef.eventMethod);
            } else {
                items = new BindingList<QueueUtilsInstance>(_PrinterRef.eventMethod.Where(InitDecorator).ToList());
            }

            pageRef.DataSource = items;

            if (filter1) {
                _FactoryMethod.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().MoveBatchProxy();
            } else {
                _FactoryMethod.BackColor = Color.Transparent;
            }

            if (filter2) {
                _PolicyRef.BackColor = DicUtilsInstance.SearchIndexer().CalcIndexer().MoveBatchProxy();
            } else {
                _PolicyRef.BackColor = Color.Transparent;
            }
        }
        /// <summary>
        /// Rechecks every action item. Each change fires ExcludeCustomer, so the grid can be
        /// rebuilt several times in a row.
        /// </summary>
        private void CollectCustomer(object sender, EventArgs map) {
            m_UtilsMethod.Checked = true;
            _ObserverMethod.Checked = true;
            modelMethod.Checked = true;
            _AttributeMethod.Checked = true;
            _TokenMethod.Checked = true;
        }
        /// <summary>
        /// Rechecks every state item, with the same repeated ExcludeCustomer calls.
        /// </summary>
        private void RemoveCustomer(object config, EventArgs second) {
            _WorkerRef.Checked = true;
            _FacadeRef.Checked = true;
            m_TagRef.Checked = true;
            _ClassMethod.Checked = true;
        }
        /// <summary>
        /// Finds the next row whose left path (column 0) or right path (column 4) contains the
        /// search text, ignoring case. It starts after the first selected cell's row, wraps around
        /// and tries each row once; with 10 rows and row 9 selected, it starts at row 0. An empty
        /// search text matches the first row with a non-null path.
        /// </summary>
        private void ResolveCustomer(object asset, EventArgs caller) {
            int cel = 0;
            bool found = false;
            string searchText = textBoxSearch.Text.ToLower();

            if (pageRef.SelectedCells.Count > 0) {
                cel = pageRef.SelectedCells[0].RowIndex + 1;
                if (cel >= pageRef.RowCount) cel = 0;
            }

            for (int row = 0; row < pageRef.RowCount; row++) {
                if ((pageRef.Rows[cel].Cells[0].Value != null &&
                     pageRef.Rows[cel].Cells[0].Value.ToString().ToLower().Contains(searchText)) ||
                    (pageRef.Rows[cel].Cells[4].Value != null &&
                     pageRef.Rows[cel].Cells[4].Value.ToString().ToLower().Contains(searchText))
                    ) {
                    found = true;
                    break;
                }

                if (++cel >= pageRef.RowCount) cel = 0;
            }

            // No match leaves the selection unchanged.
            if (!found) return;

            pageRef.ClearSelection();
            pageRef.Rows[cel].Selected = true;
            pageRef.CurrentCell = pageRef.Rows[cel].Cells[0];
        }
        /// <summary>
        /// Enter runs the search and suppresses the key press.
        /// </summary>
        private void CountCustomer(object asset, KeyEventArgs ord) {
            if (ord.KeyCode == Keys.Return) {
                ResolveCustomer(asset, null);
                ord.Handled = true;
                ord.SuppressKeyPress = true;
            }
        }

        #endregion
        #region Functions

        /// <summary>
        /// Autoscroll: moves the grid only when row size_pol lies outside the visible rows.
        /// Example: with 100 rows and 20 visible from row 0, target 30 sets the first visible row
        /// to 30 - 20 + 1 = 11 and remembers 11. A target at or past the next-to-last row resets
        /// invocationRef to 0.
        /// </summary>
        private void RevertCustomer(DataGridView info, int size_pol) {
            if (size_pol >= info.RowCount - 1) invocationRef = 0;

            // Out-of-range targets and targets at or below the last scroll position are ignored.
            if (size_pol < 0 || size_pol >= info.RowCount || size_pol <= invocationRef)
                return;

            bool scroll = false;

            // The number of displayed rows
            int displayedRows = info.DisplayedRowCount(false);

            // The index of the first displayed row
            int firstDisplayedRow = info.FirstDisplayedScrollingRowIndex;

            if (size_pol < firstDisplayedRow) {
                info.FirstDisplayedScrollingRowIndex = size_pol;
                invocationRef = size_pol;
                scroll = true;
            } else if (size_pol >= firstDisplayedRow + displayedRows) {
                info.FirstDisplayedScrollingRowIndex = size_pol - displayedRows + 1;
                invocationRef = size_pol - displayedRows + 1;
                scroll = true;
            }

            // Update repaints the grid at once after a scroll.
            if (scroll) info.Update();
        }
        /// <summary>
        /// Enables or disables editing on every tab.
        /// </summary>
        private void RateDecorator(bool containsconfig) {
            foreach (ContextUtilsInstance aTab in merchantRef) {
                aTab.ResolveProcess(containsconfig);
            }
        }
        /// <summary>
        /// True if any tab reports a configured pair; false when there are no tabs.
        /// </summary>
        private bool ConcatDecorator() {
            foreach (ContextUtilsInstance aTab in merchantRef) {
                if (aTab.CountProcess()) {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Add Folders button. Without a license only one tab is allowed: a second one is added,
        /// the ServiceRequest dialog is shown, and the new tab is then removed through
        /// QueryDecorator.
        /// </summary>
        private void PushDecorator(object v, EventArgs token) {

            if (!WriterModelConsumer.ValidateStruct() && merchantRef.Count >= 1) {
                ContextUtilsInstance thisTab = this.PrepareDecorator();
                ServiceRequest dlgMust = new ServiceRequest();
                dlgMust.ShowDialog();
                dlgMust.Dispose();
                this.QueryDecorator(thisTab, token);
                return;
            }

            this.PrepareDecorator();
        }

        /// <summary>
        /// Creates a tab for an optional left/right pair and subscribes its remove request to
        /// QueryDecorator and its change notice to LoginDecorator. It then appends the tab as a new
        /// row in the top panel and refreshes tab visibility. The first tab also caps the panel at
        /// six times its current height, so further tabs scroll.
        /// </summary>
        private ContextUtilsInstance PrepareDecorator(ExceptionDispatcherSerializer first = null, ExceptionDispatcherSerializer cfg = null) {
            ContextUtilsInstance thisAccount = new ContextUtilsInstance(first, cfg);

            thisAccount.PatchTests(this.QueryDecorator);
            thisAccount.ReflectTests(LoginDecorator);

            merchantRef.Add(thisAccount);

            // Add account to layout
            annotationMethod.TopToolStripPanel.RowMargin = new Padding(0, 0, 0, 6);
            annotationMethod.TopToolStripPanel.BackColor = Color.White;

            // Rows.Length puts the new tab on a row after the existing ones.
            annotationMethod.TopToolStripPanel.Join(thisAccount.DefineTests(), annotationMethod.TopToolStripPanel.Rows.Length);

            if (merchantRef.Count == 1) {
                // Add control's maximum height in order to make the control an expandable
                annotationMethod.TopToolStripPanel.MaximumSize = new Size(0, annotationMethod.TopToolStripPanel.Height * 6);

                // Set the AutoScrollPosition beacuse of an MS bug y dissapears.
                annotationMethod.TopToolStripPanel.HorizontalScroll.Maximum = 0;
                annotationMethod.TopToolStripPanel.AutoScroll = false;
                annotationMethod.TopToolStripPanel.VerticalScroll.Visible = false;
                annotationMethod.TopToolStripPanel.AutoScroll = true;
            }

            AssetDecorator();

            return thisAccount;
        }


        /// <summary>
        /// A tab changed: old results are cleared, and the phase follows whether any tab is
        /// configured.
        /// </summary>
        private void LoginDecorator(object reference, EventArgs visitor) {
            RestartDecorator();

            if (!ConcatDecorator()) {
                this.RegisterDecorator(CfgSyncState.NotConfigured);
            } else {

                this.RegisterDecorator(CfgSyncState.Configured);

            }
        }

        /// <summary>
        /// Removes a tab unless it is the last one. Before the tab and its control are removed, the
        /// same handlers are passed to PopTests and CreateTests, the counterparts of the
        /// subscription calls in PrepareDecorator.
        /// </summary>
        private void QueryDecorator(object res, EventArgs caller) {
            if (merchantRef.Count <= 1)
                return;

            this.RestartDecorator();

            ContextUtilsInstance thisAccount = (ContextUtilsInstance)res;
            thisAccount.PopTests(QueryDecorator);
            thisAccount.CreateTests(LoginDecorator);


            merchantRef.Remove(thisAccount);
            annotationMethod.TopToolStripPanel.Controls.Remove(thisAccount.DefineTests());
            if (!ConcatDecorator()) {
                this.RegisterDecorator(CfgSyncState.NotConfigured);
            } else {

                this.RegisterDecorator(CfgSyncState.Configured);

            }
            AssetDecorator();
        }

        /// <summary>
        /// Clears the task count label and unbinds the grid so stale results aren't shown.
        /// </summary>
        private void RestartDecorator() {
            _TestsRef.Text = "";
            pageRef.DataSource = null;
        }

        /// <summary>
        /// Each tab's SearchTests receives true only when there is more than one tab.
        /// </summary>
        private void AssetDecorator() {
            bool visibleUrl = merchantRef.Count > 1;

            foreach (ContextUtilsInstance aTab in merchantRef) {
                aTab.SearchTests(visibleUrl);
            }
        }
        /// <summary>
        /// Compare timer tick, every 200 ms. SelectManager picks the phase text, reading folders
        /// (Tag 0) or comparing (Tag 1), and the Tag check rewrites the label only when the phase
        /// changes. The status line is refreshed from FillManager on every tick.
        /// </summary>
        private void LogoutDecorator(object def, EventArgs pred) {
            if (_PrinterRef != null) {
                int st = (int)this._WriterRef.Tag;
                if (_PrinterRef.SelectManager() && st != 0) {
                    _WriterRef.Text = RuleListenerFilter.MoveTest().InterruptTest("READINGFOLDERS") + "...";
                    _WriterRef.Tag = 0;
                }
                if (!_PrinterRef.SelectManager() && st != 1) {
                    _WriterRef.Text = RuleListenerFilter.MoveTest().InterruptTest("COMPARING") + "...";
                    _WriterRef.Tag = 1;
                }

                m_MessageRef.Text = _PrinterRef.FillManager();
            }
        }
        /// <summary>
        /// Builds a new engine from the configured tabs only. It passes the profile name (or null)
        /// and LogCompareEvents.No, then hands over the current settings with true. With no
        /// configured tab it returns early and leaves _PrinterRef unchanged.
        /// </summary>
        private void InstantiateDecorator() {
            var accountConfigList = new List<KeyValuePair<ExceptionDispatcherSerializer, ExceptionDispatcherSerializer>>();



            foreach (ContextUtilsInstance aTab in merchantRef) {

                if (aTab.CountProcess()) {

                    accountConfigList.Add(new KeyValuePair<ExceptionDispatcherSerializer, ExceptionDispatcherSerializer>(aTab.IncludeTests(), aTab.NewTests()));
                }

            }



            if (accountConfigList.Count < 1)
                return;



            _PrinterRef = new QueueMethod(accountConfigList, _AttrRef?.Name, LogCompareEvents.No);

            if (m_AuthenticationRef == null) m_AuthenticationRef = new ResolverBaseExpression();

            _PrinterRef.ForgotDecorator(m_AuthenticationRef, true);
        }


        /// <summary>
        /// Saves the nine column widths, so the grid must keep at least nine columns. A maximized
        /// window stores only the maximized flag, a normal one stores its size and clears the flag,
        /// and a minimized one stores nothing about the window.
        /// </summary>
        private void CompareDecorator() {
            for (var i = 0; i < 9; i++)
                StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("SyncCol" + i.ToString() + "Width", pageRef.Columns[i].Width);

            if (this.WindowState != FormWindowState.Minimized) {
                if (this.WindowState == FormWindowState.Maximized) {
                    StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("SyncStartMaximized", true);
                } else {
                    StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("SyncWindowWidth", this.Width);
                    StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("SyncWindowHeight", this.Height);
                    StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("SyncStartMaximized", false);
                }
            }
        }
        /// <summary>
        /// Reads the nine widths back, using the current width as the fallback.
        /// </summary>
        private void CallDecorator() {
            for (var i = 0; i < 9; i++)
                pageRef.Columns[i].Width = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("SyncCol" + i.ToString() + "Width", pageRef.Columns[i].Width);
        }

        /// <summary>
        /// Estimates remaining time with a recursive least-squares fit. Elapsed seconds, minus
        /// paused time, are fitted against the two done counters z1 (VerifyManager) and z2
        /// (SetManager), and the fit projects the time still needed for the remaining amounts. The
        /// estimate is refreshed at most every three seconds, and it is zero with no engine or with
        /// fewer than ten done items.
        /// </summary>
        private TimeSpan IncludeDecorator() {
            if (_PrinterRef == null) return TimeSpan.FromSeconds(0);

            if (_StubRef == null) {
                _StubRef = new double[,] {
                                            { 1, 0 },
                                            { 0, 1 }
                                        };
                m_FilterRef = new double[2];
            }

            // Between refreshes, the last estimate is returned unchanged.
            if (DateTime.Now - m_IndexerRef < TimeSpan.FromSeconds(3)) return m_ExporterRef;
            m_IndexerRef = DateTime.Now;

            double z1 = _PrinterRef.VerifyManager();
            double z2 = _PrinterRef.SetManager();
            var znew = (DateTime.Now - _PrinterRef.PostManager() - _ComparatorRef).TotalSeconds;

            // The gain denominator is 1 + zᵀPz, with P as _StubRef. Example on the first refresh
            // (P is the identity, the fit is zero): z1 = 10 and z2 = 0 give 101, so k1 = 10/101 ≈
            // 0.099 and k2 = 0.
            double normalisation = 1 + z1 * _StubRef[0, 0] * z1 + z2 * _StubRef[0, 1] * z1 + z1 * _StubRef[1, 0] * z2 + z2 * _StubRef[1, 1] * z2;
            double k1 = (_StubRef[0, 0] * z1 + _StubRef[0, 1] * z2) / normalisation;
            double k2 = (_StubRef[1, 0] * z1 + _StubRef[1, 1] * z2) / normalisation;

            double[,] tempStub = new double[2, 2];
            // P becomes P - k zᵀP, shrinking as more samples arrive.
            tempStub[0, 0] = _StubRef[0, 0] - (k1 * z1 * _StubRef[0, 0] + k1 * z2 * _StubRef[1, 0]);
            tempStub[0, 1] = _StubRef[0, 1] - (k1 * z1 * _StubRef[0, 1] + k1 * z2 * _StubRef[1, 1]);
            tempStub[1, 0] = _StubRef[1, 0] - (k2 * z1 * _StubRef[0, 0] + k2 * z2 * _StubRef[1, 0]);
            tempStub[1, 1] = _StubRef[1, 1] - (k2 * z1 * _StubRef[0, 1] + k2 * z2 * _StubRef[1, 1]);
            _StubRef = tempStub;

            double[] tempFit = new double[2];
            // The fit moves by the gain times the prediction error. Continuing the example with 20
            // s elapsed, m_FilterRef[0] becomes 0.099 × 20 ≈ 1.98 s per item.
            tempFit[0] = m_FilterRef[0] + k1 * (znew - z1 * m_FilterRef[0] - z2 * m_FilterRef[1]);
            tempFit[1] = m_FilterRef[1] + k2 * (znew - z1 * m_FilterRef[0] - z2 * m_FilterRef[1]);
            m_FilterRef = tempFit;

            // Predicted total time is the elapsed time plus the fitted cost of what is left. With
            // 50 items in total: 20 + 1.98 × 40 ≈ 99.2 s.
            double max = znew + m_FilterRef[0] * (_PrinterRef.ReflectManager() - z1) + m_FilterRef[1] * (_PrinterRef.PatchManager() - z2);

            // Fewer than ten done items give zero, though the fit above has still been updated.
            if (_PrinterRef.VerifyManager() < 10) return TimeSpan.FromSeconds(0);

            // Remaining time is the predicted total minus elapsed, about 79.2 s in the example,
            // and it is cached for the next three seconds.
            m_ExporterRef = TimeSpan.FromSeconds(max) - (DateTime.Now - _PrinterRef.PostManager() - _ComparatorRef);

            return m_ExporterRef;
        }

        /// <summary>
        /// Grid filter used by ExcludeCustomer. Action checks come first, then state checks.
        /// Unchecking Completed hides completed items that EnableWriter doesn't mark, Filtered
        /// hides the items it does mark, Error hides errors and Queued hides queued items. Example:
        /// a queued CopyToRight item returns false when every action item is checked but Queued is
        /// unchecked.
        /// </summary>
        private bool InitDecorator(QueueUtilsInstance info) {
            if (!m_UtilsMethod.Checked && info.SyncActionValue == SyncAction.NoAction) return false;
            if (!_ObserverMethod.Checked && info.SyncActionValue == SyncAction.CopyToLeft) return false;
            if (!modelMethod.Checked && info.SyncActionValue == SyncAction.CopyToRight) return false;
            if (!_AttributeMethod.Checked && info.SyncActionValue == SyncAction.DeleteRight) return false;
            if (!_TokenMethod.Checked && info.SyncActionValue == SyncAction.DeleteLeft) return false;

            if (!_WorkerRef.Checked && info.State == TaskState.Completed && !info.EnableWriter()) return false;
            if (!_ClassMethod.Checked && info.EnableWriter()) return false;
            if (!_FacadeRef.Checked && info.State == TaskState.Error) return false;

            return m_TagRef.Checked || info.State != TaskState.Queued;
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Container for the tooltip and timer; Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer m_ValRef;
        /// <summary>
        /// Result grid. Its column order fixes index 0 as the left path, 3 as the action column and
        /// 4 as the right path, which PublishCustomer, TestCustomer and ResolveCustomer rely on.
        /// </summary>
        private System.Windows.Forms.DataGridView pageRef;
        private System.Windows.Forms.Button creatorRef;
        /// <summary>
        /// Compare progress panel, shown while connecting and comparing.
        /// </summary>
        private System.Windows.Forms.Panel customerRef;
        private System.Windows.Forms.Button m_DecoratorRef;
        private System.Windows.Forms.ProgressBar _ManagerRef;
        private System.Windows.Forms.Label m_MessageRef;
        /// <summary>
        /// Phase label whose Tag holds an int phase code for LogoutDecorator.
        /// </summary>
        private System.Windows.Forms.Label _WriterRef;
        /// <summary>
        /// Comparison worker: DeleteCustomer does the work, and ViewCustomer handles completion.
        /// </summary>
        private System.ComponentModel.BackgroundWorker _ProcessRef;
        private System.Windows.Forms.Label _TestsRef;
        private System.Windows.Forms.ProgressBar initializerRef;
        /// <summary>
        /// Profile-loading worker: ForgotCustomer does the work, and InterruptCustomer handles
        /// completion.
        /// </summary>
        private System.ComponentModel.BackgroundWorker _SetterRef;
        private System.Windows.Forms.ToolTip _ProducerRef;
        private System.Windows.Forms.Label statusRef;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_AdapterRef;
        private System.Windows.Forms.DataGridViewTextBoxColumn resolverRef;
        private System.Windows.Forms.DataGridViewTextBoxColumn serverRef;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_MockRef;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CallbackRef;
        private System.Windows.Forms.DataGridViewTextBoxColumn m_TaskRef;
        private System.Windows.Forms.DataGridViewTextBoxColumn stateRef;
        private System.Windows.Forms.DataGridViewTextBoxColumn _SpecificationRef;
        private System.Windows.Forms.DataGridViewTextBoxColumn _ItemRef;
        private System.Windows.Forms.TableLayoutPanel m_BroadcasterRef;
        private System.Windows.Forms.TableLayoutPanel m_IssuerRef;
        private System.Windows.Forms.CheckBox reponseRef;
        private System.Windows.Forms.Button m_RepositoryRef;
        private System.Windows.Forms.ToolStrip m_ConnectionRef;
        private System.Windows.Forms.ToolStripButton _PoolRef;
        private System.Windows.Forms.ToolStripButton accountRef;
        private System.Windows.Forms.ToolStripButton m_PublisherRef;
        private System.Windows.Forms.ToolStripButton infoRef;
        private System.Windows.Forms.ToolStripButton m_ProxyRef;
        private System.Windows.Forms.ToolStripTextBox textBoxSearch;
        private System.Windows.Forms.ToolStripDropDownButton _PolicyRef;
        private System.Windows.Forms.ToolStripMenuItem _WorkerRef;
        private System.Windows.Forms.ToolStripMenuItem _FacadeRef;
        private System.Windows.Forms.ToolStripMenuItem m_TagRef;
        private System.Windows.Forms.ToolStripSeparator m_ProductRef;
        private System.Windows.Forms.ToolStripMenuItem m_ProcRef;
        private System.Windows.Forms.ToolStripDropDownButton _FactoryMethod;
        private System.Windows.Forms.ToolStripMenuItem m_UtilsMethod;
        private System.Windows.Forms.ToolStripMenuItem _ObserverMethod;
        private System.Windows.Forms.ToolStripMenuItem modelMethod;
        private System.Windows.Forms.ToolStripMenuItem _TokenMethod;
        private System.Windows.Forms.ToolStripMenuItem _AttributeMethod;
        private System.Windows.Forms.ToolStripSeparator m_ExpressionMethod;
        private System.Windows.Forms.ToolStripMenuItem m_ListenerMethod;
        private System.Windows.Forms.ToolStripButton _ErrorMethod;
        private System.Windows.Forms.ToolStripContainer dispatcherMethod;
        private System.Windows.Forms.ToolStripContainer annotationMethod;
        private System.Windows.Forms.ToolStripButton _BaseMethod;
        private System.Windows.Forms.ToolStripSeparator _InterpreterMethod;
        /// <summary>
        /// 200 ms timer that drives LogoutDecorator while comparing.
        /// </summary>
        private System.Windows.Forms.Timer candidateMethod;
        private System.Windows.Forms.ToolStripMenuItem _ClassMethod;
        /// <summary>
        /// Remaining-time label, filled by MapCustomer.
        /// </summary>
        private System.Windows.Forms.Label m_ValueMethod;

        /// <summary>
        /// Releases the designer components container together with the form.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && m_ValRef != null) {
                m_ValRef.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: builds the grid with its nine columns, the compare panel, the bottom
        /// status row and the toolbar with its filter menus, and wires the handlers, including
        /// WriteCustomer on Load and ComputeCustomer on FormClosing. Action filter items raise
        /// CheckedChanged and state filter items raise CheckStateChanged, and both go to
        /// ExcludeCustomer.
        /// </summary>
        private void InitializeComponent() {
            this.m_ValRef = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConsumerRef));
            this.pageRef = new System.Windows.Forms.DataGridView();
            this.m_AdapterRef = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.resolverRef = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.serverRef = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_MockRef = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CallbackRef = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_TaskRef = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.stateRef = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._SpecificationRef = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._ItemRef = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.creatorRef = new System.Windows.Forms.Button();
            this.customerRef = new System.Windows.Forms.Panel();
            this.reponseRef = new System.Windows.Forms.CheckBox();
            this.statusRef = new System.Windows.Forms.Label();
            this.m_DecoratorRef = new System.Windows.Forms.Button();
            this._ManagerRef = new System.Windows.Forms.ProgressBar();
            this.m_MessageRef = new System.Windows.Forms.Label();
            this._WriterRef = new System.Windows.Forms.Label();
            this._ProcessRef = new System.ComponentModel.BackgroundWorker();
            this._TestsRef = new System.Windows.Forms.Label();
            this.initializerRef = new System.Windows.Forms.ProgressBar();
            this._SetterRef = new System.ComponentModel.BackgroundWorker();
            this._ProducerRef = new System.Windows.Forms.ToolTip(this.m_ValRef);
            this.m_BroadcasterRef = new System.Windows.Forms.TableLayoutPanel();
            this.m_IssuerRef = new System.Windows.Forms.TableLayoutPanel();
            this.m_ValueMethod = new System.Windows.Forms.Label();
            this.m_RepositoryRef = new System.Windows.Forms.Button();
            this.m_ConnectionRef = new System.Windows.Forms.ToolStrip();
            this._BaseMethod = new System.Windows.Forms.ToolStripButton();
            this._PoolRef = new System.Windows.Forms.ToolStripButton();
            this.infoRef = new System.Windows.Forms.ToolStripButton();
            this.m_ProxyRef = new System.Windows.Forms.ToolStripButton();
            this.textBoxSearch = new System.Windows.Forms.ToolStripTextBox();
            this._PolicyRef = new System.Windows.Forms.ToolStripDropDownButton();
            this._WorkerRef = new System.Windows.Forms.ToolStripMenuItem();
            this._FacadeRef = new System.Windows.Forms.ToolStripMenuItem();
            this.m_TagRef = new System.Windows.Forms.ToolStripMenuItem();
            this._ClassMethod = new System.Windows.Forms.ToolStripMenuItem();
            this.m_ProductRef = new System.Windows.Forms.ToolStripSeparator();
            this.m_ProcRef = new System.Windows.Forms.ToolStripMenuItem();
            this._FactoryMethod = new System.Windows.Forms.ToolStripDropDownButton();
            this.m_UtilsMethod = new System.Windows.Forms.ToolStripMenuItem();
            this._ObserverMethod = new System.Windows.Forms.ToolStripMenuItem();
            this.modelMethod = new System.Windows.Forms.ToolStripMenuItem();
            this._TokenMethod = new System.Windows.Forms.ToolStripMenuItem();
            this._AttributeMethod = new System.Windows.Forms.ToolStripMenuItem();
            this.m_ExpressionMethod = new System.Windows.Forms.ToolStripSeparator();
            this.m_ListenerMethod = new System.Windows.Forms.ToolStripMenuItem();
            this._ErrorMethod = new System.Windows.Forms.ToolStripButton();
            this._InterpreterMethod = new System.Windows.Forms.ToolStripSeparator();
            this.accountRef = new System.Windows.Forms.ToolStripButton();
            this.m_PublisherRef = new System.Windows.Forms.ToolStripButton();
            this.dispatcherMethod = new System.Windows.Forms.ToolStripContainer();
            this.annotationMethod = new System.Windows.Forms.ToolStripContainer();
            this.candidateMethod = new System.Windows.Forms.Timer(this.m_ValRef);
            ((System.ComponentModel.ISupportInitialize)(this.pageRef)).BeginInit();
            this.customerRef.SuspendLayout();
            this.m_BroadcasterRef.SuspendLayout();
            this.m_IssuerRef.SuspendLayout();
            this.m_ConnectionRef.SuspendLayout();
            this.dispatcherMethod.ContentPanel.SuspendLayout();
            this.dispatcherMethod.TopToolStripPanel.SuspendLayout();
            this.dispatcherMethod.SuspendLayout();
            this.annotationMethod.ContentPanel.SuspendLayout();
            this.annotationMethod.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.pageRef.AllowUserToAddRows = false;
            this.pageRef.AllowUserToDeleteRows = false;
            this.pageRef.AllowUserToResizeRows = false;
            this.pageRef.BackgroundColor = System.Drawing.Color.White;
            this.pageRef.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.pageRef.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.pageRef.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.m_AdapterRef,
            this.resolverRef,
            this.serverRef,
            this.m_MockRef,
            this._CallbackRef,
            this.m_TaskRef,
            this.stateRef,
            this._SpecificationRef,
            this._ItemRef});
            this.m_BroadcasterRef.SetColumnSpan(this.pageRef, 8);
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.NullValue = " ";
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.pageRef.DefaultCellStyle = dataGridViewCellStyle1;
            this.pageRef.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pageRef.GridColor = System.Drawing.SystemColors.ControlLight;
            this.pageRef.Location = new System.Drawing.Point(5, 3);
            this.pageRef.Margin = new System.Windows.Forms.Padding(5, 3, 5, 3);
            this.pageRef.Name = "dataGridView1";
            this.pageRef.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.pageRef.RowHeadersVisible = false;
            this.pageRef.ShowCellErrors = false;
            this.pageRef.ShowRowErrors = false;
            this.pageRef.Size = new System.Drawing.Size(1089, 452);
            this.pageRef.TabIndex = 6;
            this.pageRef.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.TestCustomer);
            this.pageRef.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.PublishCustomer);
            this.pageRef.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.SortCustomer);
            // 
            // ColumnPathLeft
            // 
            dataGridViewCellStyle2.NullValue = " ";
            this.m_AdapterRef.DefaultCellStyle = dataGridViewCellStyle2;
            this.m_AdapterRef.Frozen = true;
            this.m_AdapterRef.HeaderText = "Path";
            this.m_AdapterRef.Name = "ColumnPathLeft";
            this.m_AdapterRef.ReadOnly = true;
            this.m_AdapterRef.Width = 250;
            // 
            // ColumnSizeLeft
            // 
            dataGridViewCellStyle3.NullValue = " ";
            this.resolverRef.DefaultCellStyle = dataGridViewCellStyle3;
            this.resolverRef.Frozen = true;
            this.resolverRef.HeaderText = "Size";
            this.resolverRef.Name = "ColumnSizeLeft";
            this.resolverRef.ReadOnly = true;
            this.resolverRef.Width = 80;
            // 
            // ColumnDateLeft
            // 
            dataGridViewCellStyle4.NullValue = " ";
            this.serverRef.DefaultCellStyle = dataGridViewCellStyle4;
            this.serverRef.Frozen = true;
            this.serverRef.HeaderText = "Date";
            this.serverRef.Name = "ColumnDateLeft";
            this.serverRef.ReadOnly = true;
            this.serverRef.Width = 120;
            // 
            // ColumnSeparator
            // 
            dataGridViewCellStyle5.BackColor = System.Drawing.Color.FromArgb(227, 228, 229);
            dataGridViewCellStyle5.NullValue = " ";
            this.m_MockRef.DefaultCellStyle = dataGridViewCellStyle5;
            this.m_MockRef.Frozen = true;
            this.m_MockRef.HeaderText = "";
            this.m_MockRef.Name = "ColumnSeparator";
            this.m_MockRef.ReadOnly = true;
            this.m_MockRef.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.m_MockRef.Width = 75;
            // 
            // ColumnPathRight
            // 
            dataGridViewCellStyle6.NullValue = " ";
            this._CallbackRef.DefaultCellStyle = dataGridViewCellStyle6;
            this._CallbackRef.Frozen = true;
            this._CallbackRef.HeaderText = "Path";
            this._CallbackRef.Name = "ColumnPathRight";
            this._CallbackRef.ReadOnly = true;
            this._CallbackRef.Width = 250;
            // 
            // ColumnSizeRight
            // 
            dataGridViewCellStyle7.NullValue = " ";
            this.m_TaskRef.DefaultCellStyle = dataGridViewCellStyle7;
            this.m_TaskRef.Frozen = true;
            this.m_TaskRef.HeaderText = "Size";
            this.m_TaskRef.Name = "ColumnSizeRight";
            this.m_TaskRef.ReadOnly = true;
            this.m_TaskRef.Width = 80;
            // 
            // ColumnDateRight
            // 
            dataGridViewCellStyle8.NullValue = " ";
            this.stateRef.DefaultCellStyle = dataGridViewCellStyle8;
            this.stateRef.Frozen = true;
            this.stateRef.HeaderText = "Date";
            this.stateRef.Name = "ColumnDateRight";
            this.stateRef.ReadOnly = true;
            this.stateRef.Width = 120;
            // 
            // ColumnEqual
            // 
            dataGridViewCellStyle9.NullValue = " ";
            this._SpecificationRef.DefaultCellStyle = dataGridViewCellStyle9;
            this._SpecificationRef.HeaderText = "Equal";
            this._SpecificationRef.Name = "ColumnEqual";
            this._SpecificationRef.ReadOnly = true;
            this._SpecificationRef.Visible = false;
            // 
            // ColumnState
            // 
            dataGridViewCellStyle10.NullValue = " ";
            this._ItemRef.DefaultCellStyle = dataGridViewCellStyle10;
            this._ItemRef.Frozen = true;
            this._ItemRef.HeaderText = "State";
            this._ItemRef.Name = "ColumnState";
            this._ItemRef.ReadOnly = true;
            this._ItemRef.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this._ItemRef.Width = 110;
            // 
            // buttonClose
            // 
            this.creatorRef.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.creatorRef.AutoSize = true;
            this.creatorRef.Enabled = false;
            this.creatorRef.Location = new System.Drawing.Point(1015, 5);
            this.creatorRef.Name = "buttonClose";
            this.creatorRef.Size = new System.Drawing.Size(75, 23);
            this.creatorRef.TabIndex = 0;
            this.creatorRef.Text = "Close";
            this.creatorRef.UseVisualStyleBackColor = true;
            this.creatorRef.Click += new System.EventHandler(this.FillCustomer);
            // 
            // panelCompare
            // 
            this.customerRef.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.customerRef.Controls.Add(this.reponseRef);
            this.customerRef.Controls.Add(this.statusRef);
            this.customerRef.Controls.Add(this.m_DecoratorRef);
            this.customerRef.Controls.Add(this._ManagerRef);
            this.customerRef.Controls.Add(this.m_MessageRef);
            this.customerRef.Controls.Add(this._WriterRef);
            this.customerRef.Location = new System.Drawing.Point(315, 31);
            this.customerRef.Name = "panelCompare";
            this.customerRef.Size = new System.Drawing.Size(408, 176);
            this.customerRef.TabIndex = 1;
            this.customerRef.Visible = false;
            // 
            // checkBoxStartAfterCompare
            // 
            this.reponseRef.Location = new System.Drawing.Point(7, 113);
            this.reponseRef.Name = "checkBoxStartAfterCompare";
            this.reponseRef.Size = new System.Drawing.Size(386, 24);
            this.reponseRef.TabIndex = 13;
            this.reponseRef.Text = "Start the synchronization automatically when the comparison finishes";
            this.reponseRef.UseVisualStyleBackColor = true;
            // 
            // labelLog
            // 
            this.statusRef.Location = new System.Drawing.Point(4, 148);
            this.statusRef.Name = "labelLog";
            this.statusRef.Size = new System.Drawing.Size(305, 23);
            this.statusRef.TabIndex = 4;
            // 
            // buttonCancelCompare
            // 
            this.m_DecoratorRef.Location = new System.Drawing.Point(318, 148);
            this.m_DecoratorRef.Name = "buttonCancelCompare";
            this.m_DecoratorRef.Size = new System.Drawing.Size(75, 23);
            this.m_DecoratorRef.TabIndex = 5;
            this.m_DecoratorRef.Text = "Cancel";
            this.m_DecoratorRef.UseVisualStyleBackColor = true;
            this.m_DecoratorRef.Click += new System.EventHandler(this.MoveCustomer);
            // 
            // progressBarCompare
            // 
            this._ManagerRef.Location = new System.Drawing.Point(7, 83);
            this._ManagerRef.Name = "progressBarCompare";
            this._ManagerRef.Size = new System.Drawing.Size(386, 14);
            this._ManagerRef.TabIndex = 3;
            // 
            // labelFolderLeft
            // 
            this.m_MessageRef.Location = new System.Drawing.Point(7, 29);
            this.m_MessageRef.Name = "labelFolderLeft";
            this.m_MessageRef.Size = new System.Drawing.Size(386, 51);
            this.m_MessageRef.TabIndex = 1;
            this.m_MessageRef.Text = "label1";
            // 
            // labelComparing
            // 
            this._WriterRef.AutoSize = true;
            this._WriterRef.Location = new System.Drawing.Point(4, 4);
            this._WriterRef.Name = "labelComparing";
            this._WriterRef.Size = new System.Drawing.Size(93, 13);
            this._WriterRef.TabIndex = 0;
            this._WriterRef.Tag = "";
            this._WriterRef.Text = "Reading Folders...";
            // 
            // backgroundWorkerComparer
            // 
            this._ProcessRef.DoWork += new System.ComponentModel.DoWorkEventHandler(this.DeleteCustomer);
            this._ProcessRef.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.ViewCustomer);
            // 
            // labelSyncInfo
            // 
            this._TestsRef.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this._TestsRef.Location = new System.Drawing.Point(221, 8);
            this._TestsRef.Name = "labelSyncInfo";
            this._TestsRef.Size = new System.Drawing.Size(575, 17);
            this._TestsRef.TabIndex = 4;
            this._TestsRef.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // progressBarTasks
            // 
            this.initializerRef.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.initializerRef.Location = new System.Drawing.Point(802, 5);
            this.initializerRef.Name = "progressBarTasks";
            this.initializerRef.Size = new System.Drawing.Size(126, 22);
            this.initializerRef.TabIndex = 5;
            // 
            // backgroundWorkerConfiguration
            // 
            this._SetterRef.DoWork += new System.ComponentModel.DoWorkEventHandler(this.ForgotCustomer);
            this._SetterRef.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.InterruptCustomer);
            // 
            // tableLayoutPanel2
            // 
            this.m_BroadcasterRef.ColumnCount = 8;
            this.m_BroadcasterRef.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_BroadcasterRef.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_BroadcasterRef.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_BroadcasterRef.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_BroadcasterRef.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_BroadcasterRef.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_BroadcasterRef.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_BroadcasterRef.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_BroadcasterRef.Controls.Add(this.m_IssuerRef, 1, 3);
            this.m_BroadcasterRef.Controls.Add(this.pageRef, 0, 2);
            this.m_BroadcasterRef.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_BroadcasterRef.Location = new System.Drawing.Point(0, 0);
            this.m_BroadcasterRef.Name = "tableLayoutPanel2";
            this.m_BroadcasterRef.RowCount = 4;
            this.m_BroadcasterRef.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_BroadcasterRef.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_BroadcasterRef.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_BroadcasterRef.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_BroadcasterRef.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_BroadcasterRef.Size = new System.Drawing.Size(1099, 497);
            this.m_BroadcasterRef.TabIndex = 0;
            // 
            // tableLayoutPanel3
            // 
            this.m_IssuerRef.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_IssuerRef.ColumnCount = 8;
            this.m_BroadcasterRef.SetColumnSpan(this.m_IssuerRef, 8);
            this.m_IssuerRef.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_IssuerRef.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_IssuerRef.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_IssuerRef.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_IssuerRef.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_IssuerRef.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_IssuerRef.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_IssuerRef.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_IssuerRef.Controls.Add(this.m_ValueMethod, 0, 0);
            this.m_IssuerRef.Controls.Add(this.creatorRef, 7, 0);
            this.m_IssuerRef.Controls.Add(this.initializerRef, 5, 0);
            this.m_IssuerRef.Controls.Add(this._TestsRef, 4, 0);
            this.m_IssuerRef.Controls.Add(this.m_RepositoryRef, 6, 0);
            this.m_IssuerRef.Location = new System.Drawing.Point(3, 461);
            this.m_IssuerRef.Name = "tableLayoutPanel3";
            this.m_IssuerRef.RowCount = 1;
            this.m_IssuerRef.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_IssuerRef.Size = new System.Drawing.Size(1093, 33);
            this.m_IssuerRef.TabIndex = 7;
            // 
            // labelEstimated
            // 
            this.m_ValueMethod.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_ValueMethod.Location = new System.Drawing.Point(3, 8);
            this.m_ValueMethod.Name = "labelEstimated";
            this.m_ValueMethod.Size = new System.Drawing.Size(212, 17);
            this.m_ValueMethod.TabIndex = 7;
            // 
            // buttonViewReport
            // 
            this.m_RepositoryRef.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_RepositoryRef.Location = new System.Drawing.Point(934, 5);
            this.m_RepositoryRef.Name = "buttonViewReport";
            this.m_RepositoryRef.Size = new System.Drawing.Size(75, 23);
            this.m_RepositoryRef.TabIndex = 6;
            this.m_RepositoryRef.Text = "View Report";
            this.m_RepositoryRef.UseVisualStyleBackColor = true;
            this.m_RepositoryRef.Visible = false;
            this.m_RepositoryRef.Click += new System.EventHandler(this.CheckCustomer);
            // 
            // toolStrip2
            // 
            this.m_ConnectionRef.Dock = System.Windows.Forms.DockStyle.None;
            this.m_ConnectionRef.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_ConnectionRef.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._BaseMethod,
            this._PoolRef,
            this.infoRef,
            this.m_ProxyRef,
            this.textBoxSearch,
            this._PolicyRef,
            this._FactoryMethod,
            this._ErrorMethod,
            this._InterpreterMethod,
            this.accountRef,
            this.m_PublisherRef});
            this.m_ConnectionRef.Location = new System.Drawing.Point(0, 0);
            this.m_ConnectionRef.Name = "toolStrip2";
            this.m_ConnectionRef.Size = new System.Drawing.Size(1099, 25);
            this.m_ConnectionRef.Stretch = true;
            this.m_ConnectionRef.TabIndex = 3;
            this.m_ConnectionRef.Text = "toolStrip2";
            // 
            // toolStripButtonAddFolders
            // 
            this._BaseMethod.Image = CloudClient.Properties.Resources.add16x16;
            this._BaseMethod.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._BaseMethod.Margin = new System.Windows.Forms.Padding(5, 1, 0, 2);
            this._BaseMethod.Name = "toolStripButtonAddFolders";
            this._BaseMethod.Size = new System.Drawing.Size(90, 22);
            this._BaseMethod.Text = "Add Folders";
            this._BaseMethod.Click += new System.EventHandler(this.PushDecorator);
            // 
            // buttonConfig
            // 
            this._PoolRef.Enabled = false;
            this._PoolRef.Image = CloudClient.Properties.Resources.tool16x16;
            this._PoolRef.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._PoolRef.Name = "buttonConfig";
            this._PoolRef.Size = new System.Drawing.Size(60, 22);
            this._PoolRef.Text = "Mirror";
            this._PoolRef.Click += new System.EventHandler(this.ListCustomer);
            // 
            // buttonSave
            // 
            this.infoRef.Image = (System.Drawing.Image)resources.GetObject("buttonSave.Image");
            this.infoRef.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.infoRef.Name = "buttonSave";
            this.infoRef.Size = new System.Drawing.Size(51, 22);
            this.infoRef.Text = "Save";
            this.infoRef.Click += new System.EventHandler(this.GetCustomer);
            // 
            // SearchButton
            // 
            this.m_ProxyRef.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.m_ProxyRef.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_ProxyRef.Image = CloudClient.Properties.Resources.lupa16x16;
            this.m_ProxyRef.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_ProxyRef.Name = "SearchButton";
            this.m_ProxyRef.Size = new System.Drawing.Size(23, 22);
            this.m_ProxyRef.Text = "toolStripButton2";
            this.m_ProxyRef.Click += new System.EventHandler(this.ResolveCustomer);
            // 
            // textBoxSearch
            // 
            this.textBoxSearch.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.textBoxSearch.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new System.Drawing.Size(125, 25);
            this.textBoxSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CountCustomer);
            // 
            // stateFilterButton
            // 
            this._PolicyRef.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this._PolicyRef.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._WorkerRef,
            this._FacadeRef,
            this.m_TagRef,
            this._ClassMethod,
            this.m_ProductRef,
            this.m_ProcRef});
            this._PolicyRef.Enabled = false;
            this._PolicyRef.Image = (System.Drawing.Image)resources.GetObject("stateFilterButton.Image");
            this._PolicyRef.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._PolicyRef.Name = "stateFilterButton";
            this._PolicyRef.Size = new System.Drawing.Size(91, 22);
            this._PolicyRef.Text = "State Filter";
            // 
            // completedFilter
            // 
            this._WorkerRef.Checked = true;
            this._WorkerRef.CheckOnClick = true;
            this._WorkerRef.CheckState = System.Windows.Forms.CheckState.Checked;
            this._WorkerRef.Name = "completedFilter";
            this._WorkerRef.Size = new System.Drawing.Size(133, 22);
            this._WorkerRef.Text = "Completed";
            this._WorkerRef.CheckStateChanged += new System.EventHandler(this.ExcludeCustomer);
            // 
            // errorFilter
            // 
            this._FacadeRef.Checked = true;
            this._FacadeRef.CheckOnClick = true;
            this._FacadeRef.CheckState = System.Windows.Forms.CheckState.Checked;
            this._FacadeRef.Name = "errorFilter";
            this._FacadeRef.Size = new System.Drawing.Size(133, 22);
            this._FacadeRef.Text = "Error";
            this._FacadeRef.CheckStateChanged += new System.EventHandler(this.ExcludeCustomer);
            // 
            // queuedFilter
            // 
            this.m_TagRef.Checked = true;
            this.m_TagRef.CheckOnClick = true;
            this.m_TagRef.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_TagRef.Name = "queuedFilter";
            this.m_TagRef.Size = new System.Drawing.Size(133, 22);
            this.m_TagRef.Text = "Queued";
            this.m_TagRef.CheckStateChanged += new System.EventHandler(this.ExcludeCustomer);
            // 
            // filteredFilter
            // 
            this._ClassMethod.Checked = true;
            this._ClassMethod.CheckOnClick = true;
            this._ClassMethod.CheckState = System.Windows.Forms.CheckState.Checked;
            this._ClassMethod.Name = "filteredFilter";
            this._ClassMethod.Size = new System.Drawing.Size(133, 22);
            this._ClassMethod.Text = "Filtered";
            this._ClassMethod.CheckStateChanged += new System.EventHandler(this.ExcludeCustomer);
            // 
            // toolStripSeparator4
            // 
            this.m_ProductRef.Name = "toolStripSeparator4";
            this.m_ProductRef.Size = new System.Drawing.Size(130, 6);
            // 
            // clearStateFilter
            // 
            this.m_ProcRef.Name = "clearStateFilter";
            this.m_ProcRef.Size = new System.Drawing.Size(133, 22);
            this.m_ProcRef.Text = "Clear Filter";
            this.m_ProcRef.Click += new System.EventHandler(this.RemoveCustomer);
            // 
            // actionFilterButton
            // 
            this._FactoryMethod.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this._FactoryMethod.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_UtilsMethod,
            this._ObserverMethod,
            this.modelMethod,
            this._TokenMethod,
            this._AttributeMethod,
            this.m_ExpressionMethod,
            this.m_ListenerMethod});
            this._FactoryMethod.Enabled = false;
            this._FactoryMethod.Image = (System.Drawing.Image)resources.GetObject("actionFilterButton.Image");
            this._FactoryMethod.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._FactoryMethod.Name = "actionFilterButton";
            this._FactoryMethod.Size = new System.Drawing.Size(100, 22);
            this._FactoryMethod.Text = "Action Filter";
            // 
            // noActionFilter
            // 
            this.m_UtilsMethod.Checked = true;
            this.m_UtilsMethod.CheckOnClick = true;
            this.m_UtilsMethod.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_UtilsMethod.Name = "noActionFilter";
            this.m_UtilsMethod.Size = new System.Drawing.Size(147, 22);
            this.m_UtilsMethod.Text = "No action";
            this.m_UtilsMethod.CheckedChanged += new System.EventHandler(this.ExcludeCustomer);
            // 
            // copyToLeftFilter
            // 
            this._ObserverMethod.Checked = true;
            this._ObserverMethod.CheckOnClick = true;
            this._ObserverMethod.CheckState = System.Windows.Forms.CheckState.Checked;
            this._ObserverMethod.Name = "copyToLeftFilter";
            this._ObserverMethod.Size = new System.Drawing.Size(147, 22);
            this._ObserverMethod.Text = "Copy to Left";
            this._ObserverMethod.CheckedChanged += new System.EventHandler(this.ExcludeCustomer);
            // 
            // copyToRightFilter
            // 
            this.modelMethod.Checked = true;
            this.modelMethod.CheckOnClick = true;
            this.modelMethod.CheckState = System.Windows.Forms.CheckState.Checked;
            this.modelMethod.Name = "copyToRightFilter";
            this.modelMethod.Size = new System.Drawing.Size(147, 22);
            this.modelMethod.Text = "Copy to Right";
            this.modelMethod.CheckedChanged += new System.EventHandler(this.ExcludeCustomer);
            // 
            // deleteLeftFilter
            // 
            this._TokenMethod.Checked = true;
            this._TokenMethod.CheckOnClick = true;
            this._TokenMethod.CheckState = System.Windows.Forms.CheckState.Checked;
            this._TokenMethod.Name = "deleteLeftFilter";
            this._TokenMethod.Size = new System.Drawing.Size(147, 22);
            this._TokenMethod.Text = "Delete Left";
            this._TokenMethod.CheckedChanged += new System.EventHandler(this.ExcludeCustomer);
            // 
            // deleteRightFilter
            // 
            this._AttributeMethod.Checked = true;
            this._AttributeMethod.CheckOnClick = true;
            this._AttributeMethod.CheckState = System.Windows.Forms.CheckState.Checked;
            this._AttributeMethod.Name = "deleteRightFilter";
            this._AttributeMethod.Size = new System.Drawing.Size(147, 22);
            this._AttributeMethod.Text = "Delete Right";
            this._AttributeMethod.CheckedChanged += new System.EventHandler(this.ExcludeCustomer);
            // 
            // toolStripSeparator3
            // 
            this.m_ExpressionMethod.Name = "toolStripSeparator3";
            this.m_ExpressionMethod.Size = new System.Drawing.Size(144, 6);
            // 
            // clearActionFilter
            // 
            this.m_ListenerMethod.Name = "clearActionFilter";
            this.m_ListenerMethod.Size = new System.Drawing.Size(147, 22);
            this.m_ListenerMethod.Text = "Clear Filter";
            this.m_ListenerMethod.Click += new System.EventHandler(this.CollectCustomer);
            // 
            // buttonAutoscroll
            // 
            this._ErrorMethod.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this._ErrorMethod.CheckOnClick = true;
            this._ErrorMethod.Enabled = false;
            this._ErrorMethod.Image = (System.Drawing.Image)resources.GetObject("buttonAutoscroll.Image");
            this._ErrorMethod.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._ErrorMethod.Name = "buttonAutoscroll";
            this._ErrorMethod.Size = new System.Drawing.Size(81, 22);
            this._ErrorMethod.Text = "Autoscroll";
            // 
            // toolStripSeparator1
            // 
            this._InterpreterMethod.Name = "toolStripSeparator1";
            this._InterpreterMethod.Size = new System.Drawing.Size(6, 25);
            // 
            // buttonRefresh
            // 
            this.accountRef.Enabled = false;
            this.accountRef.Image = CloudClient.Properties.Resources.compare16x16;
            this.accountRef.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.accountRef.Name = "buttonRefresh";
            this.accountRef.Size = new System.Drawing.Size(76, 22);
            this.accountRef.Text = "Compare";
            this.accountRef.Click += new System.EventHandler(this.ReadCustomer);
            // 
            // buttonStart
            // 
            this.m_PublisherRef.Enabled = false;
            this.m_PublisherRef.Image = CloudClient.Properties.Resources.continuar16x16;
            this.m_PublisherRef.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_PublisherRef.Name = "buttonStart";
            this.m_PublisherRef.Size = new System.Drawing.Size(51, 22);
            this.m_PublisherRef.Text = "Start";
            this.m_PublisherRef.Click += new System.EventHandler(this.ChangeCustomer);
            // 
            // toolStripContainer1
            // 
            this.dispatcherMethod.ContentPanel.Controls.Add(this.customerRef);
            this.dispatcherMethod.ContentPanel.Controls.Add(this.m_BroadcasterRef);
            this.dispatcherMethod.ContentPanel.Size = new System.Drawing.Size(1099, 497);
            this.dispatcherMethod.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dispatcherMethod.Location = new System.Drawing.Point(0, 0);
            this.dispatcherMethod.Name = "toolStripContainer1";
            this.dispatcherMethod.Size = new System.Drawing.Size(1099, 522);
            this.dispatcherMethod.TabIndex = 4;
            this.dispatcherMethod.Text = "toolStripContainer1";
            this.dispatcherMethod.TopToolStripPanel.Controls.Add(this.m_ConnectionRef);
            // 
            // toolStripContainer2
            // 
            this.annotationMethod.ContentPanel.Controls.Add(this.dispatcherMethod);
            this.annotationMethod.ContentPanel.Size = new System.Drawing.Size(1099, 522);
            this.annotationMethod.Dock = System.Windows.Forms.DockStyle.Fill;
            this.annotationMethod.Location = new System.Drawing.Point(0, 0);
            this.annotationMethod.Name = "toolStripContainer2";
            this.annotationMethod.Size = new System.Drawing.Size(1099, 547);
            this.annotationMethod.TabIndex = 5;
            this.annotationMethod.Text = "toolStripContainer2";
            // 
            // tmrComparator
            // 
            this.candidateMethod.Interval = 200;
            this.candidateMethod.Tick += new System.EventHandler(this.LogoutDecorator);
            // 
            // FormSync
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(1099, 547);
            this.Controls.Add(this.annotationMethod);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Name = "FormSync";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FormSync";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ComputeCustomer);
            this.Load += new System.EventHandler(this.WriteCustomer);
            ((System.ComponentModel.ISupportInitialize)(this.pageRef)).EndInit();
            this.customerRef.ResumeLayout(false);
            this.customerRef.PerformLayout();
            this.m_BroadcasterRef.ResumeLayout(false);
            this.m_IssuerRef.ResumeLayout(false);
            this.m_IssuerRef.PerformLayout();
            this.m_ConnectionRef.ResumeLayout(false);
            this.m_ConnectionRef.PerformLayout();
            this.dispatcherMethod.ContentPanel.ResumeLayout(false);
            this.dispatcherMethod.TopToolStripPanel.ResumeLayout(false);
            this.dispatcherMethod.TopToolStripPanel.PerformLayout();
            this.dispatcherMethod.ResumeLayout(false);
            this.dispatcherMethod.PerformLayout();
            this.annotationMethod.ContentPanel.ResumeLayout(false);
            this.annotationMethod.ResumeLayout(false);
            this.annotationMethod.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
