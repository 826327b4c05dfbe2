/*
 * Shows a side-by-side comparison of two folders, local or cloud, and runs the sync between them.
 * A saved pair enters through StartCompare, which resolves both folders on loadWorker;
 * LoadWorker_RunWorkerCompleted then calls StartSyncSession. StartSyncSession builds the
 * FolderSyncTask and runs its comparison on compareWorker. CompareWorker_RunWorkerCompleted binds
 * the task's items to the grid, and ButtonCompare_Click starts, pauses or resumes the transfers.
 * Task and log events arrive on other threads and are marshalled to the UI thread through the
 * small context classes at the end. Refresh, options and exchange all disable the toolbar, reset
 * state and run the comparison again on the shared syncTask.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Sync;
using SyncSettings;
using CloudClient.Sync;
using FolderSync;
using CloudSync.ViewModels;
using SyncModel;
using AirExplorer.Core;
using AirExplorer.Synchronization;
using SyncTasks;
using Microsoft.WindowsAPICodePack.Taskbar;
using TaskState = CloudClient.TaskState;
using Localization2;

/// <summary>
/// Holds one sync session at a time in syncTask; every action except the first load works on that
/// task. Toolbar buttons start disabled in InitializeComponent and are enabled once a comparison
/// has finished.
/// </summary>
internal class SyncForm : Form
{
    // Fields
    private IContainer components;
    /// <summary>
    /// Column order is fixed in InitializeComponent and handlers index into it: 0 is the left path,
    /// 3 is the action column, 4 is the right path.
    /// </summary>
    private DataGridView dataGridView;
    private Button buttonClose;
    private Panel panelCompare;
    private Button buttonCancelCompare;
    private ProgressBar progressBarCompare;
    private Label labelFolderRight;
    private Label labelFolderLeft;
    private Label labelComparing;
    private BackgroundWorker compareWorker;
    private PictureBox pictureBoxDown;
    private PictureBox pictureBoxUp;
    private Label labelSyncInfo;
    private ProgressBar progressBarTasks;
    private BackgroundWorker loadWorker;
    private ToolTip toolTip;
    private Label labelLog;
    private DataGridViewTextBoxColumn columnPathLeft;
    private DataGridViewTextBoxColumn columnSizeLeft;
    private DataGridViewTextBoxColumn columnDateLeft;
    private DataGridViewTextBoxColumn columnSeparator;
    private DataGridViewTextBoxColumn columnPathRight;
    private DataGridViewTextBoxColumn columnSizeRight;
    private DataGridViewTextBoxColumn columnDateRight;
    private DataGridViewTextBoxColumn columnEqual;
    private DataGridViewTextBoxColumn columnState;
    private TableLayoutPanel tableLayoutPanelMain;
    private TableLayoutPanel tableLayoutPanelBottom;
    private CheckBox checkBoxStartAfterCompare;
    private Button buttonViewReport;
    private ToolStrip toolStripFolders;
    private ToolStripLabel labelLeftCloud;
    private ToolStripTextBox textBoxLeft;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripButton buttonExchange;
    private ToolStripSeparator toolStripSeparator2;
    private ToolStripLabel labelRightCloud;
    private ToolStripTextBox textBoxRight;
    private ToolStrip toolStripActions;
    private ToolStripButton buttonConfig;
    private ToolStripButton buttonRefresh;
    private ToolStripButton buttonCompare;
    private ToolStripButton buttonSave;
    private ToolStripButton searchButton;
    private ToolStripTextBox textBoxSearch;
    private ToolStripDropDownButton stateFilterButton;
    private ToolStripMenuItem completedFilter;
    private ToolStripMenuItem errorFilter;
    private ToolStripMenuItem queuedFilter;
    private ToolStripSeparator toolStripSeparator4;
    private ToolStripMenuItem clearStateFilter;
    private ToolStripDropDownButton actionFilterButton;
    private ToolStripMenuItem noActionFilter;
    private ToolStripMenuItem copyToLeftFilter;
    private ToolStripMenuItem copyToRightFilter;
    private ToolStripMenuItem deleteLeftFilter;
    private ToolStripMenuItem deleteRightFilter;
    private ToolStripSeparator toolStripSeparator3;
    private ToolStripMenuItem clearActionFilter;
    private ToolStripButton buttonAutoscroll;
    private ToolStripContainer toolStripContainer1;
    /// <summary>
    /// Replaced on every StartSyncSession call, so an exchange or a new session discards the
    /// previous task and its event subscriptions.
    /// </summary>
    private FolderSyncTask syncTask;
    /// <summary>
    /// Set only by StartCompare, so it stays null when a session is opened directly with
    /// StartSyncSession; saving and naming then fall back to an empty name.
    /// </summary>
    private SyncEntry folderPair;
    /// <summary>
    /// Set from StartCompare's autoStart argument or from the checkbox.
    /// CompareWorker_RunWorkerCompleted clears it after use, so later re-comparisons do not start
    /// transfers unless the checkbox is ticked.
    /// </summary>
    private bool startAfterCompare;
    /// <summary>
    /// True when SyncText.CommonHash finds a shared value for both sides. It is passed to the
    /// options dialog each time it opens.
    /// </summary>
    private bool accountsLinked;
    /// <summary>
    /// Time of the last log text shown, used to throttle label updates to one every 400 ms.
    /// </summary>
    private DateTime lastLogUpdate;
    /// <summary>
    /// Kept so ButtonExchange_Click can restart the session with the sides swapped; non-cloud items
    /// are stored as the LocalFolder built for them.
    /// </summary>
    private IFileSystemItem leftItem;
    private IFileSystemItem rightItem;

    // Methods
    public SyncForm()
    {
        // Before InitializeComponent, icons loaded from files replace the designer images,
        // translations overwrite the designer texts, and the form subscribes to the global log.
        // FormClosing unsubscribes it.
        this.startAfterCompare = false;
        this.lastLogUpdate = DateTime.MinValue;
        this.accountsLinked = false;
        this.InitializeComponent();
        this.BackColor = Color.White;
        this.toolStripFolders.BackColor = Color.White;
        this.toolStripActions.BackColor = Color.White;
        this.toolStripContainer1.TopToolStripPanel.BackColor = Color.White;
        this.buttonConfig.Image = ImageLoader.LoadIcon("tool16x16.png", 0x10, this, this.buttonConfig.Image);
        this.buttonRefresh.Image = ImageLoader.LoadIcon("again16x16.png", 0x10, this, this.buttonRefresh.Image);
        this.buttonCompare.Image = ImageLoader.LoadIcon("continuar16x16.png", 0x10, this, this.buttonCompare.Image);
        this.searchButton.Image = ImageLoader.LoadIcon("lupa16x16.png", 0x10, this, this.searchButton.Image);
        this.buttonExchange.Image = ImageLoader.LoadIcon("intercambiar16x16.png", 0x10, this, null);
        this.buttonSave.Image = ImageLoader.LoadIcon("save16x16.png", 0x10, this, null);
        this.buttonAutoscroll.Image = ImageLoader.LoadIcon("autoscroll16x16.png", 0x10, this, null);
        this.actionFilterButton.Image = ImageLoader.LoadIcon("filteraction16x16.png", 0x10, this, null);
        this.stateFilterButton.Image = ImageLoader.LoadIcon("filterstate16x16.png", 0x10, this, null);
        this.clearActionFilter.Image = ImageLoader.LoadIcon("filterclear16x16.png", 0x10, this, null);
        this.clearStateFilter.Image = ImageLoader.LoadIcon("filterclear16x16.png", 0x10, this, null);
        this.ApplyTranslations();
        Log.Instance.OnLog += new LogDelegate(this.OnLogMessage);
        // Each column whose width changes under display scaling is widened to 90% of the scaled
        // value. For example, 100 scaled to 125 becomes 125 - 12 = 113; columns whose width does
        // not change are left as they are.
        foreach (DataGridViewColumn column in this.dataGridView.Columns)
        {
            int scaledWidth = ImageLoader.ScaleWidth(column.Width, this);
            if (column.Width != scaledWidth)
            {
                column.Width = scaledWidth - ((int)(scaledWidth * 0.1f));
            }
        }
    }

    /// <summary>
    /// Shows hashing progress from the global log in labelLog. Messages closer than 400 ms to the
    /// last shown one are dropped before any thread check. Only messages containing the left or
    /// right path text are shown, and an empty path text matches every message.
    /// </summary>
    private void OnLogMessage(Log.LogImportance importance, string message)
    {
        if (DateTime.UtcNow - this.lastLogUpdate < new TimeSpan(0, 0, 0, 0, 400))
        {
            return;
        }
        // Log events can come from any thread; BeginInvoke queues the call without blocking the
        // logging thread, and the same method runs again on the UI thread.
        if (this.InvokeRequired)
        {
            LogMessageContext context = new LogMessageContext();
            context.form = this;
            context.importance = importance;
            context.message = message;
            this.BeginInvoke(new Action(context.InvokeLogMessage));
            return;
        }
        try
        {
            // lastLogUpdate moves only when a message is actually shown, so non-matching messages
            // do not reset the 400 ms window.
            if (message.Contains(this.textBoxLeft.Text) || message.Contains(this.textBoxRight.Text))
            {
                this.lastLogUpdate = DateTime.UtcNow;
                try
                {
                    // Keeps only the part after the last backslash, so "C:\data\a.txt" is shown as
                    // "a.txt".
                    if (message.IndexOf('\\') >= 0)
                    {
                        message = message.Substring(message.LastIndexOf('\\') + 1);
                    }
                }
                catch
                {
                }
                this.labelLog.Text = Localizer.GetInstance().TranslateFormat("HASHING", new object[] { message });
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Replaces every designer text with a localized string looked up by key; some entries get a
    /// trailing "..." appended.
    /// </summary>
    private void ApplyTranslations()
    {
        this.Text = Localizer.GetInstance().Translate("SYNCHRONIZE");
        this.columnPathLeft.HeaderText = Localizer.GetInstance().Translate("PATH");
        this.columnPathRight.HeaderText = Localizer.GetInstance().Translate("PATH");
        this.columnDateLeft.HeaderText = Localizer.GetInstance().Translate("DATE");
        this.columnDateRight.HeaderText = Localizer.GetInstance().Translate("DATE");
        this.columnSizeLeft.HeaderText = Localizer.GetInstance().Translate("SIZE");
        this.columnSizeRight.HeaderText = Localizer.GetInstance().Translate("SIZE");
        this.columnState.HeaderText = Localizer.GetInstance().Translate("STATUS");
        this.buttonClose.Text = Localizer.GetInstance().Translate("CLOSE");
        this.buttonCompare.Text = Localizer.GetInstance().Translate("START");
        this.labelComparing.Text = Localizer.GetInstance().Translate("COMPARING") + "...";
        this.buttonCancelCompare.Text = Localizer.GetInstance().Translate("CANCEL");
        this.buttonSave.Text = Localizer.GetInstance().Translate("SAVE") + "...";
        this.buttonSave.ToolTipText = Localizer.GetInstance().Translate("SAVESYNC");
        this.checkBoxStartAfterCompare.Text = Localizer.GetInstance().Translate("STARTAFTERCOMPARE");
        this.copyToLeftFilter.Text = Localizer.GetInstance().Translate("COPYTOLEFT");
        this.copyToRightFilter.Text = Localizer.GetInstance().Translate("COPYTORIGHT");
        this.deleteLeftFilter.Text = Localizer.GetInstance().Translate("DELETELEFT");
        this.deleteRightFilter.Text = Localizer.GetInstance().Translate("DELETERIGHT");
        this.noActionFilter.Text = Localizer.GetInstance().Translate("NOACTION");
        this.completedFilter.Text = Localizer.GetInstance().Translate("COMPLETED");
        this.queuedFilter.Text = Localizer.GetInstance().Translate("QUEUED");
        this.errorFilter.Text = Localizer.GetInstance().Translate("ERROR");
        this.searchButton.Text = Localizer.GetInstance().Translate("SEARCH");
        this.clearActionFilter.Text = Localizer.GetInstance().Translate("CLEARFILTER");
        this.clearStateFilter.Text = Localizer.GetInstance().Translate("CLEARFILTER");
        this.buttonAutoscroll.Text = Localizer.GetInstance().Translate("AUTOSCROLL");
        this.actionFilterButton.Text = Localizer.GetInstance().Translate("ACTIONFILTER");
        this.stateFilterButton.Text = Localizer.GetInstance().Translate("STATEFILTER");
        this.buttonExchange.Text = Localizer.GetInstance().Translate("EXCHANGELEFTRIGHT");
    }

    /// <summary>
    /// Entry point for a saved pair. It fills the path boxes and labels and starts loadWorker,
    /// which resolves the folders off the UI thread. Cancel stays disabled until loading finishes,
    /// because syncTask does not exist yet. autoStart makes the transfers begin as soon as the
    /// comparison completes.
    /// </summary>
    internal void StartCompare(SyncEntry pair, bool autoStart = false)
    {
        this.textBoxLeft.Text = pair.LeftPath;
        this.textBoxRight.Text = pair.RightPath;
        this.labelFolderLeft.Text = pair.LeftPath;
        this.labelFolderRight.Text = pair.RightPath;
        this.progressBarCompare.Style = ProgressBarStyle.Marquee;
        this.buttonCancelCompare.Enabled = false;
        this.folderPair = pair;
        this.startAfterCompare = autoStart;
        this.loadWorker.RunWorkerAsync(pair);
    }

    /// <summary>
    /// Builds a new FolderSyncTask for two folders and starts its comparison on compareWorker. Any
    /// item that is not an ICloudItem is rebuilt as a LocalFolder from its path and gets the
    /// local-computer icon. Cloud items take the icon of their account's provider. With no options
    /// given, the options dialog is shown, and cancelling it closes the form without comparing.
    /// </summary>
    internal void StartSyncSession(IFileSystemItem left, IFileSystemItem right, SyncConfig options = null)
    {
        this.textBoxLeft.Text = left.FullPath;
        this.textBoxRight.Text = right.FullPath;
        this.labelFolderLeft.Text = left.FullPath;
        this.labelFolderRight.Text = right.FullPath;
        this.leftItem = left;
        this.rightItem = right;
        if (!(left is ICloudItem))
        {
            this.labelLeftCloud.Image = IconProvider.GetInstance().GetIcon(".MYCOMPUTER", IconSize.Small).ToBitmap();
            this.leftItem = left = new LocalFolder(left.FullPath);
        }
        else
        {
            // GetManager is used without a null check, so a cloud item here must belong to a known
            // account.
            AccountManager account = Kernel.Instance.GetManager(left as ICloudItem);
            this.labelLeftCloud.Image = account.Provider.Icon16x16;
        }
        if (!(right is ICloudItem))
        {
            this.labelRightCloud.Image = IconProvider.GetInstance().GetIcon(".MYCOMPUTER", IconSize.Small).ToBitmap();
            this.rightItem = right = new LocalFolder(right.FullPath);
        }
        else
        {
            AccountManager account2 = Kernel.Instance.GetManager(right as ICloudItem);
            this.labelRightCloud.Image = ImageLoader.ScaleImage(account2.Provider.Icon16x16, this);
        }
        this.accountsLinked = SyncText.CommonHash(left, right).HasValue;
        // The compare panel shows the same side icons as the folder toolbar.
        this.pictureBoxUp.Image = this.labelLeftCloud.Image;
        this.pictureBoxDown.Image = this.labelRightCloud.Image;
        if (options == null)
        {
            options = new DefaultSyncOptions();
            using (FileSync.UI.SyncConfigForm dialog = new FileSync.UI.SyncConfigForm())
            {
                dialog.LoadOptions(options, this.accountsLinked);
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    this.Close();
                    return;
                }
                options = dialog.currentOptions;
            }
        }
        // The options' Note is shown as the text of the config button.
        this.buttonConfig.Text = options.Note;
        // The saved pair's name is used as the task name when the session came from StartCompare;
        // otherwise null is passed.
        this.syncTask = new FolderSyncTask(left, right, (this.folderPair == null) ? null : this.folderPair.Name);
        // ResetSyncState runs before the worker starts, so the comparison begins from a cleared
        // state.
        this.syncTask.SetOptions(options, true);
        this.syncTask.ResetSyncState();
        this.compareWorker.RunWorkerAsync();
        this.progressBarCompare.Style = ProgressBarStyle.Marquee;
    }

    /// <summary>
    /// The same button serves three purposes, chosen from the task state. While the task is running
    /// and paused it resumes; while running it pauses. Otherwise it starts the transfers and locks
    /// config, refresh and exchange for the rest of the run.
    /// </summary>
    private void ButtonCompare_Click(object sender, EventArgs e)
    {
        if ((this.syncTask != null) && this.syncTask.GetIsRunning() && this.syncTask.GetIsPaused())
        {
            this.syncTask.SetIsPaused(false);
            this.buttonCompare.Text = Localizer.GetInstance().Translate("PAUSE");
            this.buttonCompare.Image = ImageLoader.LoadIcon("pause16x16.png", 0x10, this, null);
            return;
        }
        if ((this.syncTask != null) && this.syncTask.GetIsRunning() && !this.syncTask.GetIsPaused())
        {
            this.syncTask.SetIsPaused(true);
            this.buttonCompare.Text = Localizer.GetInstance().Translate("RESUME");
            this.buttonCompare.Image = ImageLoader.LoadIcon("continuar16x16.png", 0x10, this, null);
            return;
        }
        // Handlers are attached on each start, before Start so that a short run's Finished is not missed. FormClosing
        // detaches them before cancelling.
        this.syncTask.Finished += new FinishedHandler(this.OnTaskCompleted);
        this.syncTask.ItemCompleted += new ItemCompletedHandler(this.OnTaskProgress);
        this.syncTask.Start2();
        this.buttonCompare.Text = Localizer.GetInstance().Translate("PAUSE");
        this.buttonCompare.Image = ImageLoader.LoadIcon("pause16x16.png", 0x10, this, null);
        this.buttonConfig.Enabled = false;
        this.buttonRefresh.Enabled = false;
        this.buttonExchange.Enabled = false;
    }

    /// <summary>
    /// Runs per completed item and updates both progress bars and the summary label. Invoke blocks
    /// the calling thread until the UI thread has run the update.
    /// </summary>
    private void OnTaskProgress(SyncItemViewModel row)
    {
        if (this.InvokeRequired)
        {
            TaskProgressContext context = new TaskProgressContext();
            context.form = this;
            context.taskItem = row;
            this.Invoke(new MethodInvoker(context.InvokeTaskProgress));
            return;
        }
        try
        {
            // Maximum is the larger of the completed and pending counts, so Value never exceeds
            // it. For example, 12 completed of 10 pending gives Maximum 12 and Value 12.
            this.progressBarTasks.Maximum = (this.syncTask.GetCompletedCount() > this.syncTask.GetPendingCount()) ? this.syncTask.GetCompletedCount() : this.syncTask.GetPendingCount();
            this.progressBarTasks.Value = this.syncTask.GetCompletedCount();
            // The taskbar progress mirrors the form's bar only where the Windows taskbar API is
            // available.
            if (TaskbarManager.IsPlatformSupported)
            {
                TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.Normal, this.Handle);
                TaskbarManager.Instance.SetProgressValue(this.progressBarTasks.Value, this.progressBarTasks.Maximum, this.Handle);
            }
            int index = (this.dataGridView.DataSource as BindingList<SyncItemViewModel>).IndexOf(row);
            // Autoscroll targets five rows past the finished item so upcoming rows stay visible.
            // ScrollToRow ignores targets past the last row, so the grid stops following near the
            // end. Row 0 never triggers a scroll.
            if (this.buttonAutoscroll.Checked && (index > 0))
            {
                ScrollToRow(this.dataGridView, index + 5);
            }
        }
        catch
        {
        }
        // Label format is "completed/pending SYNCTASKS. transferred/pending-bytes", with sizes
        // formatted by SyncText.FormatSize.
        this.labelSyncInfo.Text = string.Concat(new object[] { this.syncTask.GetCompletedCount().ToString(), "/", this.syncTask.GetPendingCount(), " ", Localizer.GetInstance().Translate("SYNCTASKS"), ". ", SyncText.FormatSize(this.syncTask.GetTransferredBytes()), "/", SyncText.FormatSize(this.syncTask.GetPendingBytes()) });
    }

    /// <summary>
    /// Runs once the task reports Finished, marshalled to the UI thread. The start button is
    /// disabled for good, and the run counts as successful when completed reaches pending. The
    /// report button appears in either case.
    /// </summary>
    private void OnTaskCompleted(FolderSyncTask task)
    {
        if (this.InvokeRequired)
        {
            TaskCompletedContext context = new TaskCompletedContext();
            context.form = this;
            context.task = task;
            this.Invoke(new MethodInvoker(context.InvokeTaskCompleted));
            return;
        }
        this.buttonCompare.Enabled = false;
        if (task.GetCompletedCount() >= task.GetPendingCount())
        {
            MessageBox.Show(Localizer.GetInstance().Translate("SYNCENEDOK"), Localizer.GetInstance().Translate("SYNCHRONIZE"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        else
        {
            MessageBox.Show(Localizer.GetInstance().Translate("SYNCENEDERROR"), Localizer.GetInstance().Translate("SYNCHRONIZE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
        this.buttonViewReport.Visible = true;
    }

    /// <summary>
    /// Opens a non-modal summary window from the task's report. Any exception while building or
    /// showing it is caught, and then no window appears.
    /// </summary>
    private void ShowSummary(FolderSyncTask task)
    {
        try
        {
            FormSyncSummary summary = new FormSyncSummary(task.CreateReport(), task.GetTitle());
            summary.Show();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Lets the user change options mid-session. On OK the options are applied, both filters are
    /// reset, the grid is unbound, and the comparison runs again with the toolbar locked. Cancel
    /// leaves everything as it was. The dialog is disposed in both cases.
    /// </summary>
    private void ButtonConfig_Click(object sender, EventArgs e)
    {
        FileSync.UI.SyncConfigForm dialog = new FileSync.UI.SyncConfigForm();
        dialog.LoadOptions(this.syncTask.GetOptions(), this.accountsLinked);
        if (dialog.ShowDialog() == DialogResult.OK)
        {
            this.syncTask.SetOptions(dialog.currentOptions, false);
            this.ClearActionFilter_Click(this, null);
            this.ClearStateFilter_Click(this, null);
            this.dataGridView.DataSource = null;
            this.panelCompare.Visible = true;
            this.buttonClose.Enabled = false;
            this.buttonConfig.Enabled = false;
            this.buttonCompare.Enabled = false;
            this.buttonRefresh.Enabled = false;
            this.buttonExchange.Enabled = false;
            this.progressBarTasks.Value = 0;
            this.compareWorker.RunWorkerAsync();
            this.progressBarCompare.Style = ProgressBarStyle.Marquee;
            this.buttonConfig.Text = dialog.currentOptions.Note;
        }
        dialog.Dispose();
    }

    /// <summary>
    /// Custom-paints the action column (index 3, bound to SyncActionValue). It draws a background,
    /// the border and a centred icon for the row's action, and sets the action name as the tooltip.
    /// Handled stops the default text drawing.
    /// </summary>
    private void DataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
    {
        if ((e.RowIndex >= 0) && (e.ColumnIndex == 3))
        {
            Image image;
            SyncAction action = (SyncAction) e.Value;
            switch (action)
            {
                case SyncAction.CopyToRight:
                    image = ImageLoader.LoadIcon("copiarderecha.png", 0x20, this, null);
                    break;

                case SyncAction.CopyToLeft:
                    image = ImageLoader.LoadIcon("copiarizquierda.png", 0x20, this, null);
                    break;

                case SyncAction.DeleteRight:
                    image = ImageLoader.LoadIcon("borrarderecha.png", 0x20, this, null);
                    break;

                case SyncAction.DeleteLeft:
                    image = ImageLoader.LoadIcon("borrarizquierda.png", 0x20, this, null);
                    break;

                // NoAction and any other value fall back to the 16-pixel icon; the four copy and
                // delete actions use 32-pixel icons.
                default:
                    image = ImageLoader.LoadIcon("nulo16x16.png", 0x10, this, null);
                    break;
            }
            e.Graphics.FillRectangle(Brushes.WhiteSmoke, e.CellBounds);
            e.Paint(e.CellBounds, DataGridViewPaintParts.Border);
            this.dataGridView[e.ColumnIndex, e.RowIndex].ToolTipText = SyncText.ActionName(action);
            // Centres the icon: a 75-pixel-wide cell with a 32-pixel icon places it 37 - 16 = 21
            // pixels from the left edge.
            e.Graphics.DrawImage(image, e.CellBounds.X + ((e.CellBounds.Width / 2) - (image.Width / 2)), e.CellBounds.Y + ((e.CellBounds.Height / 2) - (image.Height / 2)), image.Width, image.Height);
            // The icon is loaded on every paint and disposed right after drawing.
            image.Dispose();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Clicking the action column cycles that row's action, but only while no transfer is running.
    /// A pending action is pushed to the row's parents. The new action is always applied to its
    /// children, then statistics and the pending summary are recomputed. Exceptions are caught,
    /// which leaves the row as the task left it.
    /// </summary>
    private void DataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
    {
        try
        {
            if (e.ColumnIndex == 3)
            {
                if ((this.syncTask == null) || !this.syncTask.GetIsRunning())
                {
                    SyncItemViewModel row = (SyncItemViewModel) this.dataGridView.Rows[e.RowIndex].DataBoundItem;
                    row.CycleSyncAction();
                    if (row.IsActionPending())
                    {
                        this.syncTask.PropagateActionToParents(row);
                    }
                    this.syncTask.SetChildrenAction(row);
                    this.dataGridView.Refresh();
                    if (this.syncTask != null)
                    {
                        this.syncTask.UpdateStatistics(null);
                        this.labelSyncInfo.Text = ((((this.syncTask.GetPendingCount().ToString() + " ") + Localizer.GetInstance().Translate("SYNCTASKS")) + ". ") + SyncText.FormatSize(this.syncTask.GetPendingBytes()));
                    }
                }
            }
        }
        catch
        {
        }
    }

    private void ButtonClose_Click(object sender, EventArgs e)
    {
        this.Close();
    }

    /// <summary>
    /// Runs on the UI thread after a comparison. A cancelled comparison closes the form. Otherwise
    /// the task's items are bound to the grid, the toolbar is enabled, the pending summary is
    /// shown, and the transfers start when the auto-start flag or checkbox asks for it.
    /// </summary>
    private void CompareWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        if (e.Cancelled)
        {
            this.Close();
            return;
        }
        this.dataGridView.AutoGenerateColumns = false;
        SyncItemCollection rows = this.syncTask.Items;
        // The columns get their property names before DataSource is set, so the first binding binds
        // them. AutoGenerateColumns is off, so only these names are bound to ComparisonRow properties.
        this.columnPathLeft.DataPropertyName = "RelativePathLeft";
        this.columnPathRight.DataPropertyName = "RelativePathRight";
        this.columnDateLeft.DataPropertyName = "ModifiedLeft";
        this.columnDateRight.DataPropertyName = "ModifiedRight";
        this.columnSizeLeft.DataPropertyName = "SizeLeft";
        this.columnSizeRight.DataPropertyName = "SizeRight";
        this.columnSeparator.DataPropertyName = "SyncActionValue";
        this.columnState.DataPropertyName = "StateStr";
        this.columnEqual.DataPropertyName = "Equal";
        // The items are copied into a new BindingList under a lock on the collection, so the grid
        // holds a snapshot rather than the task's live collection.
        lock (rows)
        {
            BindingList<SyncItemViewModel> list = new BindingList<SyncItemViewModel>(this.syncTask.Items.Values.ToList<SyncItemViewModel>());
            this.dataGridView.DataSource = list;
        }
        this.columnState.DefaultCellStyle.BackColor = Color.FromArgb(216, 214, 214);
        this.columnSeparator.DefaultCellStyle.BackColor = Color.FromArgb(216, 214, 214);
        this.panelCompare.Visible = false;
        this.buttonClose.Enabled = true;
        this.buttonConfig.Enabled = true;
        this.buttonCompare.Enabled = true;
        this.buttonRefresh.Enabled = true;
        this.actionFilterButton.Enabled = true;
        this.buttonAutoscroll.Enabled = true;
        this.stateFilterButton.Enabled = true;
        this.buttonExchange.Enabled = true;
        // The task bar starts at 0 of the pending count; OnTaskProgress widens Maximum if the
        // completed count overtakes it.
        this.progressBarTasks.Maximum = this.syncTask.GetPendingCount();
        this.progressBarTasks.Value = 0;
        if (this.syncTask != null)
        {
            this.syncTask.UpdateStatistics(null);
            this.labelSyncInfo.Text = ((((this.syncTask.GetPendingCount().ToString() + " ") + Localizer.GetInstance().Translate("SYNCTASKS")) + ". ") + SyncText.FormatSize(this.syncTask.GetPendingBytes()));
        }
        if (this.checkBoxStartAfterCompare.Checked)
        {
            this.startAfterCompare = true;
        }
        if (this.startAfterCompare)
        {
            this.ButtonCompare_Click(null, null);
        }
        this.startAfterCompare = false;
    }

    /// <summary>
    /// Runs on compareWorker's thread. A true return from RunComparison is reported as Cancelled,
    /// which makes the completed handler close the form.
    /// </summary>
    private void CompareWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        e.Cancel = this.syncTask.RunComparison();
    }

    private void ButtonCancelCompare_Click(object sender, EventArgs e)
    {
        this.syncTask.CancelTransfers();
    }

    /// <summary>
    /// Handling the event keeps the grid from showing its default error dialog for cells that fail
    /// to format; the failing value is simply not shown.
    /// </summary>
    private void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
    {
        e.Cancel = true;
    }

    /// <summary>
    /// Saving needs a license; without one the Renci.Schemes.ServiceRequest dialog is shown
    /// instead. The name defaults to the loaded pair's name. AddOrReplace means saving under an
    /// existing name overwrites that entry.
    /// </summary>
    private void ButtonSave_Click(object sender, EventArgs e)
    {
        if (!LicenseChecker.IsLicensed())
        {
            Renci.Schemes.ServiceRequest registration = new Renci.Schemes.ServiceRequest();
            registration.ShowDialog();
            return;
        }
        string text = (this.folderPair != null) ? this.folderPair.Name : "";
        if (AirExplorer.Utils.InputBox.Show(Localizer.GetInstance().Translate("SAVESYNC"), Localizer.GetInstance().Translate("NAME") + ":", ref text) == DialogResult.OK)
        {
            SyncEntry pair = this.syncTask.CreateSyncSummary(text);
            SyncTasks.SyncTaskManager.Instance.AddOrReplace(pair);
        }
    }

    /// <summary>
    /// Runs on loadWorker's thread and turns a saved pair into two folder items. The provider
    /// "Local" means a directory on disk, which must exist and has its content reset; any other
    /// provider is looked up by provider and account name. The right side is resolved only if the
    /// left succeeded, so only the first error is reported. The result is an error string or a
    /// two-item array.
    /// </summary>
    private void LoadWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        SyncEntry argument = (SyncEntry) e.Argument;
        string str = null;
        IFileSystemItem leftFolder = null;
        IFileSystemItem rightFolder = null;
        if (argument.LeftProvider == "Local")
        {
            if (Directory.Exists(argument.LeftPath))
            {
                LocalFolder local = new LocalFolder(argument.LeftPath);
                local.ResetContent();
                leftFolder = local;
            }
            else
            {
                str = "Folder not found " + argument.LeftPath;
            }
        }
        else
        {
            AccountManager account = Kernel.Instance.GetManager(argument.LeftProvider, argument.LeftAccount);
            if (account == null)
            {
                str = ((("Saved hoster or account not found: " + argument.LeftProvider) + " - ") + argument.LeftAccount);
            }
            else
            {
                leftFolder = account.GetFolder(argument.LeftPath);
                if (leftFolder == null)
                {
                    str = "Folder not found " + argument.LeftPath;
                }
            }
        }
        if (str == null)
        {
            if (argument.RightProvider == "Local")
            {
                if (Directory.Exists(argument.RightPath))
                {
                    LocalFolder local2 = new LocalFolder(argument.RightPath);
                    local2.ResetContent();
                    rightFolder = local2;
                }
                else
                {
                    str = "Folder not found " + argument.RightPath;
                }
            }
            else
            {
                AccountManager account2 = Kernel.Instance.GetManager(argument.RightProvider, argument.RightAccount);
                if (account2 == null)
                {
                    str = ((("Saved hoster or account not found: " + argument.RightProvider) + " - ") + argument.RightAccount);
                }
                else
                {
                    rightFolder = account2.GetFolder(argument.RightPath);
                    if (rightFolder == null)
                    {
                        str = "Folder not found " + argument.RightPath;
                    }
                }
            }
        }
        if (str != null)
        {
            e.Result = str;
            return;
        }
        e.Result = new IFileSystemItem[] { leftFolder, rightFolder };
    }

    /// <summary>
    /// Closes on failure; otherwise it enables cancel and starts the session with the pair's stored
    /// options. If those options are null, StartSyncSession asks for them.
    /// </summary>
    private void LoadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // A string result is the error from LoadWorker_DoWork, as is an exception it threw (read
        // first: Result rethrows it), and the form closes without comparing.
        if (e.Error != null || e.Result is string)
        {
            MessageBox.Show(e.Error != null ? e.Error.Message : e.Result as string, "Error loading synchronization configuration", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            this.Close();
            return;
        }
        // The worker stores an IFileSystemItem[]; array covariance lets it be read as object[].
        object[] items = (object[]) e.Result;
        IFileSystemItem left = (IFileSystemItem) items[0];
        IFileSystemItem right = (IFileSystemItem) items[1];
        this.buttonCancelCompare.Enabled = true;
        this.StartSyncSession(left, right, this.folderPair.Options);
    }

    /// <summary>
    /// Closing while transfers or a comparison run asks for confirmation. On yes, the task events
    /// are detached before cancelling, so no late Finished or progress callback reaches the closing
    /// form. The log subscription from the constructor is dropped only when the close actually goes
    /// ahead.
    /// </summary>
    private void SyncForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        if ((this.syncTask != null) && (this.syncTask.GetIsRunning() || this.syncTask.GetIsComparing()))
        {
            if (MessageBox.Show(Localizer.GetInstance().Translate("SYNCSTOP"), Localizer.GetInstance().Translate("SYNCHRONIZE"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                this.syncTask.Finished -= new FinishedHandler(this.OnTaskCompleted);
                this.syncTask.ItemCompleted -= new ItemCompletedHandler(this.OnTaskProgress);
                this.syncTask.CancelTransfers();
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }
        else
        {
            e.Cancel = false;
        }
        if (!e.Cancel)
        {
            Log.Instance.OnLog -= new LogDelegate(this.OnLogMessage);
        }
    }

    /// <summary>
    /// Re-runs the comparison on the same task with current options: the grid is unbound, the
    /// toolbar is locked and the filters are reset. CompareWorker_RunWorkerCompleted rebinds and
    /// re-enables everything.
    /// </summary>
    private void ButtonRefresh_Click(object sender, EventArgs e)
    {
        this.dataGridView.DataSource = null;
        this.panelCompare.Visible = true;
        this.buttonClose.Enabled = false;
        this.buttonConfig.Enabled = false;
        this.buttonCompare.Enabled = false;
        this.buttonRefresh.Enabled = false;
        this.buttonExchange.Enabled = false;
        this.actionFilterButton.Enabled = false;
        this.stateFilterButton.Enabled = false;
        this.buttonAutoscroll.Enabled = false;
        this.ClearActionFilter_Click(this, null);
        this.ClearStateFilter_Click(this, null);
        this.progressBarTasks.Value = 0;
        // ResetSyncState runs before the worker starts, so the new comparison does not see actions
        // or states from the previous one.
        this.syncTask.ResetSyncState();
        this.compareWorker.RunWorkerAsync();
        this.progressBarCompare.Style = ProgressBarStyle.Marquee;
    }

    private void SyncForm_Load(object sender, EventArgs e)
    {
    }

    private void ButtonViewReport_Click(object sender, EventArgs e)
    {
        this.ShowSummary(this.syncTask);
    }

    /// <summary>
    /// Rebinds the grid whenever a filter item's check changes. A filter group counts as active
    /// when any of its items is unchecked. With neither group active, every item is shown;
    /// otherwise only items passing MatchesFilter are shown. An active group's button gets a
    /// highlight colour. Nothing happens before a task exists.
    /// </summary>
    private void Filter_CheckedChanged(object sender, EventArgs e)
    {
        if (this.syncTask == null)
        {
            return;
        }
        bool actionFilterActive = !this.copyToLeftFilter.Checked || !this.noActionFilter.Checked || !this.copyToRightFilter.Checked || !this.deleteRightFilter.Checked || !this.deleteLeftFilter.Checked;
        bool stateFilterActive = !this.completedFilter.Checked || !this.errorFilter.Checked || !this.queuedFilter.Checked;
        BindingList<SyncItemViewModel> list = !(actionFilterActive || stateFilterActive) ? new BindingList<SyncItemViewModel>(this.syncTask.Items.Values.ToList<SyncItemViewModel>()) : new BindingList<SyncItemViewModel>(this.syncTask.Items.Values.Where<SyncItemViewModel>(new Func<SyncItemViewModel, bool>(this.MatchesFilter)).ToList<SyncItemViewModel>());
        this.dataGridView.DataSource = list;
        if (actionFilterActive)
        {
            this.actionFilterButton.BackColor = Color.FromArgb(0xe5, 0xf3, 0xff);
        }
        else
        {
            this.actionFilterButton.BackColor = Color.Transparent;
        }
        if (stateFilterActive)
        {
            this.stateFilterButton.BackColor = Color.FromArgb(0xe5, 0xf3, 0xff);
        }
        else
        {
            this.stateFilterButton.BackColor = Color.Transparent;
        }
    }

    /// <summary>
    /// Setting each item to checked raises Filter_CheckedChanged only for items whose state
    /// actually changes, so an already clear filter does not rebind the grid.
    /// </summary>
    private void ClearActionFilter_Click(object sender, EventArgs e)
    {
        this.noActionFilter.Checked = true;
        this.copyToLeftFilter.Checked = true;
        this.copyToRightFilter.Checked = true;
        this.deleteRightFilter.Checked = true;
        this.deleteLeftFilter.Checked = true;
    }

    private void ClearStateFilter_Click(object sender, EventArgs e)
    {
        this.completedFilter.Checked = true;
        this.errorFilter.Checked = true;
        this.queuedFilter.Checked = true;
    }

    /// <summary>
    /// Finds the next row whose left or right path (columns 0 and 4) contains the search text,
    /// ignoring case. It starts just after the first selected cell's row and wraps to the top. Each
    /// row is checked at most once, so with no match the selection stays. Empty search text matches
    /// the next row with a non-null path.
    /// </summary>
    private void SearchButton_Click(object sender, EventArgs e)
    {
        int index = 0;
        if (this.dataGridView.SelectedCells.Count > 0)
        {
            index = this.dataGridView.SelectedCells[0].RowIndex + 1;
            if (index >= this.dataGridView.RowCount)
            {
                index = 0;
            }
        }
        for (int i = 0; i < this.dataGridView.RowCount; i++)
        {
            if (((this.dataGridView.Rows[index].Cells[0].Value != null) && this.dataGridView.Rows[index].Cells[0].Value.ToString().ToLower().Contains(this.textBoxSearch.Text.ToLower())) || ((this.dataGridView.Rows[index].Cells[4].Value != null) && this.dataGridView.Rows[index].Cells[4].Value.ToString().ToLower().Contains(this.textBoxSearch.Text.ToLower())))
            {
                this.dataGridView.ClearSelection();
                this.dataGridView.Rows[index].Selected = true;
                this.dataGridView.CurrentCell = this.dataGridView.Rows[index].Cells[0];
                return;
            }
            index++;
            if (index >= this.dataGridView.RowCount)
            {
                index = 0;
            }
        }
    }

    /// <summary>
    /// Enter in the search box runs the search; SuppressKeyPress keeps the key from being processed
    /// further by the text box.
    /// </summary>
    private void TextBoxSearch_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Return)
        {
            this.SearchButton_Click(sender, null);
            e.Handled = true;
            e.SuppressKeyPress = true;
        }
    }

    /// <summary>
    /// Swaps the sides by starting a fresh session with rightItem on the left and leftItem on the
    /// right. The current options are passed, so no dialog appears. StartSyncSession replaces
    /// syncTask, so the old task's state is discarded.
    /// </summary>
    private void ButtonExchange_Click(object sender, EventArgs e)
    {
        this.dataGridView.DataSource = null;
        this.panelCompare.Visible = true;
        this.buttonClose.Enabled = false;
        this.buttonConfig.Enabled = false;
        this.buttonCompare.Enabled = false;
        this.buttonRefresh.Enabled = false;
        this.actionFilterButton.Enabled = false;
        this.stateFilterButton.Enabled = false;
        this.buttonAutoscroll.Enabled = false;
        this.buttonExchange.Enabled = false;
        this.ClearActionFilter_Click(this, null);
        this.ClearStateFilter_Click(this, null);
        this.progressBarTasks.Value = 0;
        this.syncTask.ResetSyncState();
        this.StartSyncSession(this.rightItem, this.leftItem, this.syncTask.GetOptions());
    }

    /// <summary>
    /// Scrolls only as far as needed to bring the row into view, and ignores out-of-range indexes.
    /// For example, with 20 visible rows starting at 0, index 25 makes row 6 the first displayed
    /// row so that row 25 is the last visible one.
    /// </summary>
    private static void ScrollToRow(DataGridView grid, int index)
    {
        if ((index >= 0) && (index < grid.RowCount))
        {
            int displayedRows = grid.DisplayedRowCount(false);
            int firstDisplayedScrollingRowIndex = grid.FirstDisplayedScrollingRowIndex;
            if (index < firstDisplayedScrollingRowIndex)
            {
                grid.FirstDisplayedScrollingRowIndex = index;
            }
            else if (index >= (firstDisplayedScrollingRowIndex + displayedRows))
            {
                grid.FirstDisplayedScrollingRowIndex = (index - displayedRows) + 1;
            }
            grid.Update();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. Column order here fixes the indexes that CellPainting, CellClick and the
    /// search rely on. The state filter items raise CheckStateChanged while the action items raise
    /// CheckedChanged; both go to Filter_CheckedChanged.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new Container();
        DataGridViewCellStyle style = new DataGridViewCellStyle();
        DataGridViewCellStyle style2 = new DataGridViewCellStyle();
        DataGridViewCellStyle style3 = new DataGridViewCellStyle();
        DataGridViewCellStyle style4 = new DataGridViewCellStyle();
        DataGridViewCellStyle style5 = new DataGridViewCellStyle();
        DataGridViewCellStyle style6 = new DataGridViewCellStyle();
        DataGridViewCellStyle style7 = new DataGridViewCellStyle();
        DataGridViewCellStyle style8 = new DataGridViewCellStyle();
        DataGridViewCellStyle style9 = new DataGridViewCellStyle();
        DataGridViewCellStyle style10 = new DataGridViewCellStyle();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(SyncForm));
        this.dataGridView = new DataGridView();
        this.columnPathLeft = new DataGridViewTextBoxColumn();
        this.columnSizeLeft = new DataGridViewTextBoxColumn();
        this.columnDateLeft = new DataGridViewTextBoxColumn();
        this.columnSeparator = new DataGridViewTextBoxColumn();
        this.columnPathRight = new DataGridViewTextBoxColumn();
        this.columnSizeRight = new DataGridViewTextBoxColumn();
        this.columnDateRight = new DataGridViewTextBoxColumn();
        this.columnEqual = new DataGridViewTextBoxColumn();
        this.columnState = new DataGridViewTextBoxColumn();
        this.buttonClose = new Button();
        this.panelCompare = new Panel();
        this.checkBoxStartAfterCompare = new CheckBox();
        this.labelLog = new Label();
        this.pictureBoxDown = new PictureBox();
        this.pictureBoxUp = new PictureBox();
        this.buttonCancelCompare = new Button();
        this.progressBarCompare = new ProgressBar();
        this.labelFolderRight = new Label();
        this.labelFolderLeft = new Label();
        this.labelComparing = new Label();
        this.compareWorker = new BackgroundWorker();
        this.labelSyncInfo = new Label();
        this.progressBarTasks = new ProgressBar();
        this.loadWorker = new BackgroundWorker();
        this.toolTip = new ToolTip(this.components);
        this.tableLayoutPanelMain = new TableLayoutPanel();
        this.tableLayoutPanelBottom = new TableLayoutPanel();
        this.buttonViewReport = new Button();
        this.toolStripFolders = new ToolStrip();
        this.labelLeftCloud = new ToolStripLabel();
        this.textBoxLeft = new ToolStripTextBox();
        this.toolStripSeparator1 = new ToolStripSeparator();
        this.buttonExchange = new ToolStripButton();
        this.toolStripSeparator2 = new ToolStripSeparator();
        this.labelRightCloud = new ToolStripLabel();
        this.textBoxRight = new ToolStripTextBox();
        this.toolStripActions = new ToolStrip();
        this.buttonConfig = new ToolStripButton();
        this.buttonRefresh = new ToolStripButton();
        this.buttonCompare = new ToolStripButton();
        this.buttonSave = new ToolStripButton();
        this.searchButton = new ToolStripButton();
        this.textBoxSearch = new ToolStripTextBox();
        this.stateFilterButton = new ToolStripDropDownButton();
        this.completedFilter = new ToolStripMenuItem();
        this.errorFilter = new ToolStripMenuItem();
        this.queuedFilter = new ToolStripMenuItem();
        this.toolStripSeparator4 = new ToolStripSeparator();
        this.clearStateFilter = new ToolStripMenuItem();
        this.actionFilterButton = new ToolStripDropDownButton();
        this.noActionFilter = new ToolStripMenuItem();
        this.copyToLeftFilter = new ToolStripMenuItem();
        this.copyToRightFilter = new ToolStripMenuItem();
        this.deleteLeftFilter = new ToolStripMenuItem();
        this.deleteRightFilter = new ToolStripMenuItem();
        this.toolStripSeparator3 = new ToolStripSeparator();
        this.clearActionFilter = new ToolStripMenuItem();
        this.buttonAutoscroll = new ToolStripButton();
        this.toolStripContainer1 = new ToolStripContainer();
        ((ISupportInitialize) this.dataGridView).BeginInit();
        this.panelCompare.SuspendLayout();
        ((ISupportInitialize) this.pictureBoxDown).BeginInit();
        ((ISupportInitialize) this.pictureBoxUp).BeginInit();
        this.tableLayoutPanelMain.SuspendLayout();
        this.tableLayoutPanelBottom.SuspendLayout();
        this.toolStripFolders.SuspendLayout();
        this.toolStripActions.SuspendLayout();
        this.toolStripContainer1.ContentPanel.SuspendLayout();
        this.toolStripContainer1.SuspendLayout();
        base.SuspendLayout();
        this.dataGridView.AllowUserToAddRows = false;
        this.dataGridView.AllowUserToDeleteRows = false;
        this.dataGridView.AllowUserToResizeRows = false;
        this.dataGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
        this.dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.dataGridView.Columns.AddRange(new DataGridViewColumn[] { this.columnPathLeft, this.columnSizeLeft, this.columnDateLeft, this.columnSeparator, this.columnPathRight, this.columnSizeRight, this.columnDateRight, this.columnEqual, this.columnState });
        this.tableLayoutPanelMain.SetColumnSpan(this.dataGridView, 8);
        style.Alignment = DataGridViewContentAlignment.MiddleLeft;
        style.BackColor = SystemColors.Window;
        style.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
        style.ForeColor = SystemColors.ControlText;
        style.NullValue = " ";
        style.SelectionBackColor = SystemColors.Highlight;
        style.SelectionForeColor = SystemColors.HighlightText;
        style.WrapMode = DataGridViewTriState.False;
        this.dataGridView.DefaultCellStyle = style;
        this.dataGridView.Dock = DockStyle.Fill;
        this.dataGridView.GridColor = SystemColors.ControlLight;
        this.dataGridView.Location = new Point(5, 3);
        this.dataGridView.Margin = new Padding(5, 3, 5, 3);
        this.dataGridView.Name = "dataGridView1";
        this.dataGridView.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
        this.dataGridView.RowHeadersVisible = false;
        this.dataGridView.ShowCellErrors = false;
        this.dataGridView.ShowRowErrors = false;
        this.dataGridView.Size = new Size(0x465, 0x1ab);
        this.dataGridView.TabIndex = 6;
        this.dataGridView.CellClick += new DataGridViewCellEventHandler(this.DataGridView_CellClick);
        this.dataGridView.CellPainting += new DataGridViewCellPaintingEventHandler(this.DataGridView_CellPainting);
        this.dataGridView.DataError += new DataGridViewDataErrorEventHandler(this.DataGridView_DataError);
        style2.NullValue = " ";
        this.columnPathLeft.DefaultCellStyle = style2;
        this.columnPathLeft.Frozen = true;
        this.columnPathLeft.HeaderText = "Path";
        this.columnPathLeft.Name = "ColumnPathLeft";
        this.columnPathLeft.ReadOnly = true;
        this.columnPathLeft.Width = 250;
        style3.NullValue = " ";
        this.columnSizeLeft.DefaultCellStyle = style3;
        this.columnSizeLeft.Frozen = true;
        this.columnSizeLeft.HeaderText = "Size";
        this.columnSizeLeft.Name = "ColumnSizeLeft";
        this.columnSizeLeft.ReadOnly = true;
        this.columnSizeLeft.Width = 80;
        style4.NullValue = " ";
        this.columnDateLeft.DefaultCellStyle = style4;
        this.columnDateLeft.Frozen = true;
        this.columnDateLeft.HeaderText = "Date";
        this.columnDateLeft.Name = "ColumnDateLeft";
        this.columnDateLeft.ReadOnly = true;
        this.columnDateLeft.Width = 120;
        style5.BackColor = Color.FromArgb(0xe3, 0xe4, 0xe5);
        style5.NullValue = " ";
        this.columnSeparator.DefaultCellStyle = style5;
        this.columnSeparator.Frozen = true;
        this.columnSeparator.HeaderText = "";
        this.columnSeparator.Name = "ColumnSeparator";
        this.columnSeparator.ReadOnly = true;
        this.columnSeparator.Resizable = DataGridViewTriState.False;
        this.columnSeparator.Width = 0x4b;
        style6.NullValue = " ";
        this.columnPathRight.DefaultCellStyle = style6;
        this.columnPathRight.Frozen = true;
        this.columnPathRight.HeaderText = "Path";
        this.columnPathRight.Name = "ColumnPathRight";
        this.columnPathRight.ReadOnly = true;
        this.columnPathRight.Width = 250;
        style7.NullValue = " ";
        this.columnSizeRight.DefaultCellStyle = style7;
        this.columnSizeRight.Frozen = true;
        this.columnSizeRight.HeaderText = "Size";
        this.columnSizeRight.Name = "ColumnSizeRight";
        this.columnSizeRight.ReadOnly = true;
        this.columnSizeRight.Width = 80;
        style8.NullValue = " ";
        this.columnDateRight.DefaultCellStyle = style8;
        this.columnDateRight.Frozen = true;
        this.columnDateRight.HeaderText = "Date";
        this.columnDateRight.Name = "ColumnDateRight";
        this.columnDateRight.ReadOnly = true;
        this.columnDateRight.Width = 120;
        style9.NullValue = " ";
        this.columnEqual.DefaultCellStyle = style9;
        this.columnEqual.HeaderText = "Equal";
        this.columnEqual.Name = "ColumnEqual";
        this.columnEqual.ReadOnly = true;
        this.columnEqual.Visible = false;
        style10.NullValue = " ";
        this.columnState.DefaultCellStyle = style10;
        this.columnState.Frozen = true;
        this.columnState.HeaderText = "State";
        this.columnState.Name = "ColumnState";
        this.columnState.ReadOnly = true;
        this.columnState.Resizable = DataGridViewTriState.True;
        this.columnState.Width = 110;
        this.buttonClose.Anchor = AnchorStyles.None;
        this.buttonClose.AutoSize = true;
        this.buttonClose.Enabled = false;
        this.buttonClose.Location = new Point(0x41b, 5);
        this.buttonClose.Name = "buttonClose";
        this.buttonClose.Size = new Size(0x4b, 0x17);
        this.buttonClose.TabIndex = 0;
        this.buttonClose.Text = "Close";
        this.buttonClose.UseVisualStyleBackColor = true;
        this.buttonClose.Click += new EventHandler(this.ButtonClose_Click);
        this.panelCompare.BorderStyle = BorderStyle.FixedSingle;
        this.panelCompare.Controls.Add(this.checkBoxStartAfterCompare);
        this.panelCompare.Controls.Add(this.labelLog);
        this.panelCompare.Controls.Add(this.pictureBoxDown);
        this.panelCompare.Controls.Add(this.pictureBoxUp);
        this.panelCompare.Controls.Add(this.buttonCancelCompare);
        this.panelCompare.Controls.Add(this.progressBarCompare);
        this.panelCompare.Controls.Add(this.labelFolderRight);
        this.panelCompare.Controls.Add(this.labelFolderLeft);
        this.panelCompare.Controls.Add(this.labelComparing);
        this.panelCompare.Location = new Point(0x13b, 0x1f);
        this.panelCompare.Name = "panelCompare";
        this.panelCompare.Size = new Size(0x198, 0xb0);
        this.panelCompare.TabIndex = 1;
        this.checkBoxStartAfterCompare.Location = new Point(7, 0x71);
        this.checkBoxStartAfterCompare.Name = "checkBoxStartAfterCompare";
        this.checkBoxStartAfterCompare.Size = new Size(0x182, 0x18);
        this.checkBoxStartAfterCompare.TabIndex = 13;
        this.checkBoxStartAfterCompare.Text = "Start the synchronization automatically when the comparison finishes";
        this.checkBoxStartAfterCompare.UseVisualStyleBackColor = true;
        this.labelLog.Location = new Point(4, 0x94);
        this.labelLog.Name = "labelLog";
        this.labelLog.Size = new Size(0x131, 0x17);
        this.labelLog.TabIndex = 4;
        this.pictureBoxDown.Location = new Point(7, 0x33);
        this.pictureBoxDown.Name = "pictureBoxDown";
        this.pictureBoxDown.Size = new Size(0x10, 20);
        this.pictureBoxDown.TabIndex = 12;
        this.pictureBoxDown.TabStop = false;
        this.pictureBoxUp.Location = new Point(7, 20);
        this.pictureBoxUp.Name = "pictureBoxUp";
        this.pictureBoxUp.Size = new Size(0x10, 20);
        this.pictureBoxUp.TabIndex = 11;
        this.pictureBoxUp.TabStop = false;
        this.buttonCancelCompare.Location = new Point(0x13e, 0x94);
        this.buttonCancelCompare.Name = "buttonCancelCompare";
        this.buttonCancelCompare.Size = new Size(0x4b, 0x17);
        this.buttonCancelCompare.TabIndex = 5;
        this.buttonCancelCompare.Text = "Cancel";
        this.buttonCancelCompare.UseVisualStyleBackColor = true;
        this.buttonCancelCompare.Click += new EventHandler(this.ButtonCancelCompare_Click);
        this.progressBarCompare.Location = new Point(7, 0x53);
        this.progressBarCompare.Name = "progressBarCompare";
        this.progressBarCompare.Size = new Size(0x182, 14);
        this.progressBarCompare.TabIndex = 3;
        this.labelFolderRight.Location = new Point(0x19, 0x33);
        this.labelFolderRight.Name = "labelFolderRight";
        this.labelFolderRight.Size = new Size(0x170, 0x1d);
        this.labelFolderRight.TabIndex = 2;
        this.labelFolderRight.Text = "label1";
        this.labelFolderLeft.Location = new Point(0x19, 0x15);
        this.labelFolderLeft.Name = "labelFolderLeft";
        this.labelFolderLeft.Size = new Size(0x170, 0x1d);
        this.labelFolderLeft.TabIndex = 1;
        this.labelFolderLeft.Text = "label1";
        this.labelComparing.AutoSize = true;
        this.labelComparing.Location = new Point(4, 4);
        this.labelComparing.Name = "labelComparing";
        this.labelComparing.Size = new Size(0x42, 13);
        this.labelComparing.TabIndex = 0;
        this.labelComparing.Text = "Comparing...";
        this.compareWorker.DoWork += new DoWorkEventHandler(this.CompareWorker_DoWork);
        this.compareWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.CompareWorker_RunWorkerCompleted);
        this.labelSyncInfo.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        this.labelSyncInfo.Location = new Point(3, 8);
        this.labelSyncInfo.Name = "labelSyncInfo";
        this.labelSyncInfo.Size = new Size(0x33d, 0x11);
        this.labelSyncInfo.TabIndex = 4;
        this.labelSyncInfo.TextAlign = ContentAlignment.TopRight;
        this.progressBarTasks.Anchor = AnchorStyles.None;
        this.progressBarTasks.Location = new Point(0x346, 5);
        this.progressBarTasks.Name = "progressBarTasks";
        this.progressBarTasks.Size = new Size(0x7e, 0x16);
        this.progressBarTasks.TabIndex = 5;
        this.loadWorker.DoWork += new DoWorkEventHandler(this.LoadWorker_DoWork);
        this.loadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.LoadWorker_RunWorkerCompleted);
        this.tableLayoutPanelMain.ColumnCount = 8;
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelBottom, 0, 3);
        this.tableLayoutPanelMain.Controls.Add(this.dataGridView, 0, 2);
        this.tableLayoutPanelMain.Dock = DockStyle.Fill;
        this.tableLayoutPanelMain.Location = new Point(0, 0);
        this.tableLayoutPanelMain.Name = "tableLayoutPanel2";
        this.tableLayoutPanelMain.RowCount = 4;
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.RowStyles.Add(new RowStyle());
        this.tableLayoutPanelMain.Size = new Size(0x46f, 0x1d8);
        this.tableLayoutPanelMain.TabIndex = 0;
        this.tableLayoutPanelBottom.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        this.tableLayoutPanelBottom.ColumnCount = 7;
        this.tableLayoutPanelMain.SetColumnSpan(this.tableLayoutPanelBottom, 8);
        this.tableLayoutPanelBottom.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelBottom.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelBottom.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelBottom.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelBottom.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelBottom.ColumnStyles.Add(new ColumnStyle());
        this.tableLayoutPanelBottom.Controls.Add(this.buttonClose, 6, 0);
        this.tableLayoutPanelBottom.Controls.Add(this.progressBarTasks, 4, 0);
        this.tableLayoutPanelBottom.Controls.Add(this.labelSyncInfo, 3, 0);
        this.tableLayoutPanelBottom.Controls.Add(this.buttonViewReport, 5, 0);
        this.tableLayoutPanelBottom.Location = new Point(3, 0x1b4);
        this.tableLayoutPanelBottom.Name = "tableLayoutPanel3";
        this.tableLayoutPanelBottom.RowCount = 1;
        this.tableLayoutPanelBottom.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        this.tableLayoutPanelBottom.Size = new Size(0x469, 0x21);
        this.tableLayoutPanelBottom.TabIndex = 7;
        this.buttonViewReport.Anchor = AnchorStyles.None;
        this.buttonViewReport.Location = new Point(0x3ca, 5);
        this.buttonViewReport.Name = "buttonViewReport";
        this.buttonViewReport.Size = new Size(0x4b, 0x17);
        this.buttonViewReport.TabIndex = 6;
        this.buttonViewReport.Text = "View Report";
        this.buttonViewReport.UseVisualStyleBackColor = true;
        this.buttonViewReport.Visible = false;
        this.buttonViewReport.Click += new EventHandler(this.ButtonViewReport_Click);
        this.toolStripFolders.GripStyle = ToolStripGripStyle.Hidden;
        this.toolStripFolders.Items.AddRange(new ToolStripItem[] { this.labelLeftCloud, this.textBoxLeft, this.toolStripSeparator1, this.buttonExchange, this.toolStripSeparator2, this.labelRightCloud, this.textBoxRight });
        this.toolStripFolders.Location = new Point(0, 0);
        this.toolStripFolders.Name = "toolStrip1";
        this.toolStripFolders.Size = new Size(0x46f, 0x19);
        this.toolStripFolders.TabIndex = 2;
        this.toolStripFolders.Text = "toolStrip1";
        this.labelLeftCloud.Margin = new Padding(5, 1, 0, 2);
        this.labelLeftCloud.Name = "labelLeftCloud";
        this.labelLeftCloud.Size = new Size(0, 0x16);
        this.textBoxLeft.Name = "textBoxLeft";
        this.textBoxLeft.ReadOnly = true;
        this.textBoxLeft.Size = new Size(450, 0x19);
        this.toolStripSeparator1.Name = "toolStripSeparator1";
        this.toolStripSeparator1.Size = new Size(6, 0x19);
        this.buttonExchange.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.buttonExchange.Enabled = false;
        this.buttonExchange.Image = (Image) resources.GetObject("ButtonExchange.Image");
        this.buttonExchange.ImageTransparentColor = Color.Magenta;
        this.buttonExchange.Margin = new Padding(10, 1, 10, 2);
        this.buttonExchange.Name = "ButtonExchange";
        this.buttonExchange.Size = new Size(0x17, 0x16);
        this.buttonExchange.Text = "toolStripButton1";
        this.buttonExchange.Click += new EventHandler(this.ButtonExchange_Click);
        this.toolStripSeparator2.Name = "toolStripSeparator2";
        this.toolStripSeparator2.Size = new Size(6, 0x19);
        this.labelRightCloud.Name = "labelRightCloud";
        this.labelRightCloud.Size = new Size(0, 0x16);
        this.textBoxRight.Name = "textBoxRight";
        this.textBoxRight.ReadOnly = true;
        this.textBoxRight.Size = new Size(450, 0x19);
        this.toolStripActions.GripStyle = ToolStripGripStyle.Hidden;
        this.toolStripActions.Items.AddRange(new ToolStripItem[] { this.buttonConfig, this.buttonRefresh, this.buttonCompare, this.buttonSave, this.searchButton, this.textBoxSearch, this.stateFilterButton, this.actionFilterButton, this.buttonAutoscroll });
        this.toolStripActions.Location = new Point(0, 0x19);
        this.toolStripActions.Name = "toolStrip2";
        this.toolStripActions.Size = new Size(0x46f, 0x19);
        this.toolStripActions.TabIndex = 3;
        this.toolStripActions.Text = "toolStrip2";
        this.buttonConfig.Enabled = false;
        this.buttonConfig.Image = (Image) CloudClient.Properties.Resources.Options();
        this.buttonConfig.ImageTransparentColor = Color.Magenta;
        this.buttonConfig.Margin = new Padding(5, 1, 0, 2);
        this.buttonConfig.Name = "buttonConfig";
        this.buttonConfig.Size = new Size(60, 0x16);
        this.buttonConfig.Text = "Mirror";
        this.buttonConfig.Click += new EventHandler(this.ButtonConfig_Click);
        this.buttonRefresh.Enabled = false;
        this.buttonRefresh.Image = (Image) CloudClient.Properties.Resources.GetRefreshImage();
        this.buttonRefresh.ImageTransparentColor = Color.Magenta;
        this.buttonRefresh.Name = "buttonRefresh";
        this.buttonRefresh.Size = new Size(0x42, 0x16);
        this.buttonRefresh.Text = "Refresh";
        this.buttonRefresh.Click += new EventHandler(this.ButtonRefresh_Click);
        this.buttonCompare.Enabled = false;
        this.buttonCompare.Image = (Image) CloudClient.Properties.Resources.GetStartImage();
        this.buttonCompare.ImageTransparentColor = Color.Magenta;
        this.buttonCompare.Name = "buttonCompare";
        this.buttonCompare.Size = new Size(0x33, 0x16);
        this.buttonCompare.Text = "Start";
        this.buttonCompare.Click += new EventHandler(this.ButtonCompare_Click);
        this.buttonSave.Image = (Image) resources.GetObject("buttonSave.Image");
        this.buttonSave.ImageTransparentColor = Color.Magenta;
        this.buttonSave.Name = "buttonSave";
        this.buttonSave.Size = new Size(0x33, 0x16);
        this.buttonSave.Text = "Save";
        this.buttonSave.Click += new EventHandler(this.ButtonSave_Click);
        this.searchButton.Alignment = ToolStripItemAlignment.Right;
        this.searchButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
        this.searchButton.Image = (Image) CloudClient.Properties.Resources.Search();
        this.searchButton.ImageTransparentColor = Color.Magenta;
        this.searchButton.Name = "SearchButton";
        this.searchButton.Size = new Size(0x17, 0x16);
        this.searchButton.Text = "toolStripButton2";
        this.searchButton.Click += new EventHandler(this.SearchButton_Click);
        this.textBoxSearch.Alignment = ToolStripItemAlignment.Right;
        this.textBoxSearch.Name = "textBoxSearch";
        this.textBoxSearch.Size = new Size(0x7d, 0x19);
        this.textBoxSearch.KeyDown += new KeyEventHandler(this.TextBoxSearch_KeyDown);
        this.stateFilterButton.Alignment = ToolStripItemAlignment.Right;
        this.stateFilterButton.DropDownItems.AddRange(new ToolStripItem[] { this.completedFilter, this.errorFilter, this.queuedFilter, this.toolStripSeparator4, this.clearStateFilter });
        this.stateFilterButton.Enabled = false;
        this.stateFilterButton.Image = (Image) resources.GetObject("stateFilterButton.Image");
        this.stateFilterButton.ImageTransparentColor = Color.Magenta;
        this.stateFilterButton.Name = "stateFilterButton";
        this.stateFilterButton.Size = new Size(0x5b, 0x16);
        this.stateFilterButton.Text = "State Filter";
        this.completedFilter.Checked = true;
        this.completedFilter.CheckOnClick = true;
        this.completedFilter.CheckState = CheckState.Checked;
        this.completedFilter.Name = "completedFilter";
        this.completedFilter.Size = new Size(0x85, 0x16);
        this.completedFilter.Text = "Completed";
        this.completedFilter.CheckStateChanged += new EventHandler(this.Filter_CheckedChanged);
        this.errorFilter.Checked = true;
        this.errorFilter.CheckOnClick = true;
        this.errorFilter.CheckState = CheckState.Checked;
        this.errorFilter.Name = "errorFilter";
        this.errorFilter.Size = new Size(0x85, 0x16);
        this.errorFilter.Text = "Error";
        this.errorFilter.CheckStateChanged += new EventHandler(this.Filter_CheckedChanged);
        this.queuedFilter.Checked = true;
        this.queuedFilter.CheckOnClick = true;
        this.queuedFilter.CheckState = CheckState.Checked;
        this.queuedFilter.Name = "queuedFilter";
        this.queuedFilter.Size = new Size(0x85, 0x16);
        this.queuedFilter.Text = "Queued";
        this.queuedFilter.CheckStateChanged += new EventHandler(this.Filter_CheckedChanged);
        this.toolStripSeparator4.Name = "toolStripSeparator4";
        this.toolStripSeparator4.Size = new Size(130, 6);
        this.clearStateFilter.Name = "clearStateFilter";
        this.clearStateFilter.Size = new Size(0x85, 0x16);
        this.clearStateFilter.Text = "Clear Filter";
        this.clearStateFilter.Click += new EventHandler(this.ClearStateFilter_Click);
        this.actionFilterButton.Alignment = ToolStripItemAlignment.Right;
        this.actionFilterButton.DropDownItems.AddRange(new ToolStripItem[] { this.noActionFilter, this.copyToLeftFilter, this.copyToRightFilter, this.deleteLeftFilter, this.deleteRightFilter, this.toolStripSeparator3, this.clearActionFilter });
        this.actionFilterButton.Enabled = false;
        this.actionFilterButton.Image = (Image) resources.GetObject("actionFilterButton.Image");
        this.actionFilterButton.ImageTransparentColor = Color.Magenta;
        this.actionFilterButton.Name = "actionFilterButton";
        this.actionFilterButton.Size = new Size(100, 0x16);
        this.actionFilterButton.Text = "Action Filter";
        this.noActionFilter.Checked = true;
        this.noActionFilter.CheckOnClick = true;
        this.noActionFilter.CheckState = CheckState.Checked;
        this.noActionFilter.Name = "noActionFilter";
        this.noActionFilter.Size = new Size(0x93, 0x16);
        this.noActionFilter.Text = "No action";
        this.noActionFilter.CheckedChanged += new EventHandler(this.Filter_CheckedChanged);
        this.copyToLeftFilter.Checked = true;
        this.copyToLeftFilter.CheckOnClick = true;
        this.copyToLeftFilter.CheckState = CheckState.Checked;
        this.copyToLeftFilter.Name = "copyToLeftFilter";
        this.copyToLeftFilter.Size = new Size(0x93, 0x16);
        this.copyToLeftFilter.Text = "Copy to Left";
        this.copyToLeftFilter.CheckedChanged += new EventHandler(this.Filter_CheckedChanged);
        this.copyToRightFilter.Checked = true;
        this.copyToRightFilter.CheckOnClick = true;
        this.copyToRightFilter.CheckState = CheckState.Checked;
        this.copyToRightFilter.Name = "copyToRightFilter";
        this.copyToRightFilter.Size = new Size(0x93, 0x16);
        this.copyToRightFilter.Text = "Copy to Right";
        this.copyToRightFilter.CheckedChanged += new EventHandler(this.Filter_CheckedChanged);
        this.deleteLeftFilter.Checked = true;
        this.deleteLeftFilter.CheckOnClick = true;
        this.deleteLeftFilter.CheckState = CheckState.Checked;
        this.deleteLeftFilter.Name = "deleteLeftFilter";
        this.deleteLeftFilter.Size = new Size(0x93, 0x16);
        this.deleteLeftFilter.Text = "Delete Left";
        this.deleteLeftFilter.CheckedChanged += new EventHandler(this.Filter_CheckedChanged);
        this.deleteRightFilter.Checked = true;
        this.deleteRightFilter.CheckOnClick = true;
        this.deleteRightFilter.CheckState = CheckState.Checked;
        this.deleteRightFilter.Name = "deleteRightFilter";
        this.deleteRightFilter.Size = new Size(0x93, 0x16);
        this.deleteRightFilter.Text = "Delete Right";
        this.deleteRightFilter.CheckedChanged += new EventHandler(this.Filter_CheckedChanged);
        this.toolStripSeparator3.Name = "toolStripSeparator3";
        this.toolStripSeparator3.Size = new Size(144, 6);
        this.clearActionFilter.Name = "clearActionFilter";
        this.clearActionFilter.Size = new Size(0x93, 0x16);
        this.clearActionFilter.Text = "Clear Filter";
        this.clearActionFilter.Click += new EventHandler(this.ClearActionFilter_Click);
        this.buttonAutoscroll.Alignment = ToolStripItemAlignment.Right;
        this.buttonAutoscroll.CheckOnClick = true;
        this.buttonAutoscroll.Enabled = false;
        this.buttonAutoscroll.Image = (Image) resources.GetObject("buttonAutoscroll.Image");
        this.buttonAutoscroll.ImageTransparentColor = Color.Magenta;
        this.buttonAutoscroll.Name = "buttonAutoscroll";
        this.buttonAutoscroll.Size = new Size(0x51, 0x16);
        this.buttonAutoscroll.Text = "Autoscroll";
        this.toolStripContainer1.ContentPanel.Controls.Add(this.panelCompare);
        this.toolStripContainer1.ContentPanel.Controls.Add(this.tableLayoutPanelMain);
        this.toolStripContainer1.ContentPanel.Size = new Size(0x46f, 0x1d8);
        this.toolStripContainer1.Dock = DockStyle.Fill;
        this.toolStripContainer1.Location = new Point(0, 50);
        this.toolStripContainer1.Name = "toolStripContainer1";
        this.toolStripContainer1.Size = new Size(0x46f, 0x1f1);
        this.toolStripContainer1.TabIndex = 4;
        this.toolStripContainer1.Text = "toolStripContainer1";
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.AutoScroll = true;
        base.ClientSize = new Size(0x46f, 0x223);
        base.Controls.Add(this.toolStripContainer1);
        base.Controls.Add(this.toolStripActions);
        base.Controls.Add(this.toolStripFolders);
        base.Icon = (Icon) resources.GetObject("$this.Icon");
        base.Name = "FormSync";
        base.StartPosition = FormStartPosition.CenterParent;
        this.Text = "FormSync";
        base.FormClosing += new FormClosingEventHandler(this.SyncForm_FormClosing);
        base.Load += new EventHandler(this.SyncForm_Load);
        ((ISupportInitialize) this.dataGridView).EndInit();
        this.panelCompare.ResumeLayout(false);
        this.panelCompare.PerformLayout();
        ((ISupportInitialize) this.pictureBoxDown).EndInit();
        ((ISupportInitialize) this.pictureBoxUp).EndInit();
        this.tableLayoutPanelMain.ResumeLayout(false);
        this.tableLayoutPanelBottom.ResumeLayout(false);
        this.tableLayoutPanelBottom.PerformLayout();
        this.toolStripFolders.ResumeLayout(false);
        this.toolStripFolders.PerformLayout();
        this.toolStripActions.ResumeLayout(false);
        this.toolStripActions.PerformLayout();
        this.toolStripContainer1.ContentPanel.ResumeLayout(false);
        this.toolStripContainer1.ResumeLayout(false);
        this.toolStripContainer1.PerformLayout();
        base.ResumeLayout(false);
        base.PerformLayout();
    }

    /// <summary>
    /// A row passes only if neither its action nor its state belongs to an unchecked item. For
    /// example, with Copy to Left unchecked, a CopyToLeft row is hidden whatever its state. With
    /// Error unchecked, an Error row is hidden whatever its action.
    /// </summary>
    private bool MatchesFilter(SyncItemViewModel row)
    {
        if (!this.noActionFilter.Checked && (row.SyncActionValue == SyncAction.NoAction))
        {
            return false;
        }
        if (!this.copyToLeftFilter.Checked && (row.SyncActionValue == SyncAction.CopyToLeft))
        {
            return false;
        }
        if (!this.copyToRightFilter.Checked && (row.SyncActionValue == SyncAction.CopyToRight))
        {
            return false;
        }
        if (!this.deleteRightFilter.Checked && (row.SyncActionValue == SyncAction.DeleteRight))
        {
            return false;
        }
        if (!this.deleteLeftFilter.Checked && (row.SyncActionValue == SyncAction.DeleteLeft))
        {
            return false;
        }
        if (!this.completedFilter.Checked && (row.State == TaskState.Completed))
        {
            return false;
        }
        if (!this.errorFilter.Checked && (row.State == TaskState.Error))
        {
            return false;
        }
        return this.queuedFilter.Checked || (row.State != TaskState.Queued);
    }

    /// <summary>
    /// Carries the arguments of a log call across BeginInvoke so OnLogMessage can run again on the
    /// UI thread.
    /// </summary>
    private sealed class LogMessageContext
    {
        public SyncForm form;
        public Log.LogImportance importance;
        public string message;

        internal void InvokeLogMessage()
        {
            this.form.OnLogMessage(this.importance, this.message);
        }
    }

    /// <summary>
    /// Carries the completed row across Invoke so OnTaskProgress can run again on the UI thread.
    /// </summary>
    private sealed class TaskProgressContext
    {
        public SyncForm form;
        public SyncItemViewModel taskItem;

        internal void InvokeTaskProgress()
        {
            this.form.OnTaskProgress(this.taskItem);
        }
    }

    /// <summary>
    /// Carries the finished task across Invoke so OnTaskCompleted can run again on the UI thread.
    /// </summary>
    private sealed class TaskCompletedContext
    {
        public SyncForm form;
        public FolderSyncTask task;

        internal void InvokeTaskCompleted()
        {
            this.form.OnTaskCompleted(this.task);
        }
    }
}
