/*
 * Edits one ScheduledTask in a two-tab WinForms control: a configuration tab holding the
 * operation, paths, accounts, schedule, log and options, and a status tab showing run times and
 * recent log lines. GetCandidate copies the task into the controls, event handlers and modal
 * dialogs change the controls or fields, and Save writes everything back before calling the task's
 * own Save. Shared state is the task reference, the encryption and zip fields, and the four
 * account menu buttons, whose Tag holds the selected account id. GetCandidate must run before Save
 * or any browse, edit-schedule or edit-command button, since it assigns the task and the account
 * tags those read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using Renci.Consumers;
using Renci.Common;
using Renci.Schemes;
using System.Diagnostics;
using System.Linq;
using AirExplorer.Classes;
using AirExplorer.Properties;
using AirExplorer.Annotations;
using Localization2;
using Microsoft.Win32.TaskScheduler;
using ZALRIZO;
using ProviderIcons;
using AirExplorer.Lists;
using AirExplorer.Listeners;
using AirExplorer.Services;
using CloudClient.Model;

namespace AirExplorer.Annotations
{
    internal class ScheduledTaskControl : UserControl
    {
        /// <summary>
        /// The task being edited, set by GetCandidate. The schedule, pre-command and speed-limit
        /// dialogs write into it directly, so those edits land on this object even if Save is never
        /// called.
        /// </summary>
        private ScheduledTask task;

        private string lastLogName;

        /// <summary>
        /// Same role as lastLogName, for the sync report file name.
        /// </summary>
        private string lastReportName;

        /// <summary>
        /// 0 means no encryption and 1 encrypts uploads. Each of the file-name and folder-name
        /// options adds one, so the value ranges from 0 to 3.
        /// </summary>
        private int encryptionMode;

        /// <summary>
        /// Password handed to and taken back from the encryption dialog, then stored on the task by
        /// Save.
        /// </summary>
        private string encryptionPassword;

        /// <summary>
        /// Zip settings shown and replaced by the zip options dialog. It is loaded from the task
        /// only for ZipUpload tasks and written back only for them.
        /// </summary>
        private ZipOptions zipOptions;

        private TableLayoutPanel tableLayoutPanel1;

        private Label labelOperation;

        private ComboBox comboBoxOperation;

        private Label labelName;

        private TextBox textBoxName;

        private GroupBox groupBoxSchedule;

        private Button buttonEditSchedule;

        private TextBox textBoxSchedule;

        private GroupBox groupBoxLog;

        private CheckBox checkBoxEmail;

        private Label labelDateInName;

        private TableLayoutPanel tableLayoutPanel4;

        private Button buttonBrowseLog;

        private TextBox textBoxLogLocation;

        private Label labelLogLocation;

        private CheckBox checkBoxEnableLog;

        private TabControl tabControl2;

        private TabPage tabPageConfiguration;

        private TabPage tabPageStatus;

        private Label labelLastLogLines;

        private Button buttonOpenLogFile;

        private RichTextBox richTextBoxLog;

        private TableLayoutPanel tableLayoutPanel5;

        private Label labelNextExecutionTime;

        private Label labelLastExecutionTime;

        private TextBox textBoxLastExecutionTime;

        private TextBox textBoxNextExecutionTime;

        private TableLayoutPanel tableLayoutPanel12;

        private Label labelTaskPriority;

        private ComboBox comboBoxTaskPriority;

        private TableLayoutPanel tableLayoutPanel7;

        private Label labelRunSysCommand;

        private TextBox textBoxRunSysCommand;

        private Button buttonEditSysCommand;

        private RadioButton radioButtonNotLoggedOn;

        private RadioButton radioButtonOnlyLoggedOn;

        private CheckBox checkBoxTaskEnabled;

        private GroupBox groupBoxParameters;

        private IContainer components;

        private Panel panelZipParameters;

        private TableLayoutPanel tableLayoutPanel10;

        private Button buttonZipParameters;

        private TableLayoutPanel tableLayoutPanel11;

        /// <summary>
        /// Each of the four ContextStrategy buttons serves as an account picker: OrderStatus is its
        /// drop-down menu, and Tag holds the boxed uint id of the chosen menu item, with 0 meaning
        /// the local computer.
        /// </summary>
        private ContextStrategy menuButtonDestinationZip;

        private ContextStrategy menuButtonSourceZip;

        private Label labelDestinationZip;

        private Label labelSourceZip;

        private Button buttonBrowseSourceZip;

        private TextBox textBoxSourceZip;

        private Button buttonBrowseDestinationZip;

        private TextBox textBoxDestinationZip;

        private Panel panelCopyParameters;

        private TableLayoutPanel tableLayoutPanel9;

        private CheckBox checkBoxEncrypt;

        private CheckBox checkBoxOverwrite;

        private TableLayoutPanel tableLayoutPanel2;

        private ContextStrategy menuButtonDestination;

        private ContextStrategy menuButtonSource;

        private Label labelDestination;

        private Label labelSource;

        private Button buttonBrowseSource;

        private TextBox textBoxSourcePath;

        private Button buttonBrowseDestination;

        private TextBox textBoxDestinationPath;

        private TableLayoutPanel tableLayoutPanel8;

        private Button buttonEditBandwidth;

        private CheckBox checkBoxLimitBandWidth;

        private Panel panelSyncParameters;

        private TableLayoutPanel tableLayoutPanel6;

        private Button buttonBrowseReportFile;

        private TextBox textBoxReportFile;

        private Label labelReportFile;

        private CheckBox checkBoxSaveReport;

        private TableLayoutPanel tableLayoutPanel3;

        private Button buttonBrowseSync;

        private TextBox textBoxSync;

        private Label labelSynchronization;

        /// <summary>
        /// Creates the controls, localises their texts, binds the two combo boxes, then builds one
        /// account menu per picker. Each menu's Tag points back to its button so
        /// AccountMenuItem_Click can find which picker was used.
        /// </summary>
        public ScheduledTaskControl()
        {
            InitializeComponent();
            LocalizeControls();
            FillComboBoxes();
            menuButtonSource.OrderStatus = new ContextMenuStrip();
            menuButtonSource.OrderStatus.Tag = menuButtonSource;
            ImageLoader.ScaleContextMenu(menuButtonSource.OrderStatus);
            FillAccountsMenu(menuButtonSource.OrderStatus);
            menuButtonDestination.OrderStatus = new ContextMenuStrip();
            menuButtonDestination.OrderStatus.Tag = menuButtonDestination;
            ImageLoader.ScaleContextMenu(menuButtonDestination.OrderStatus);
            FillAccountsMenu(menuButtonDestination.OrderStatus);
            // Default zip options, in place before GetCandidate or the zip dialog replaces any
            // value.
            zipOptions = new ZipOptions();
            menuButtonSourceZip.OrderStatus = new ContextMenuStrip();
            menuButtonSourceZip.OrderStatus.Tag = menuButtonSourceZip;
            ImageLoader.ScaleContextMenu(menuButtonSourceZip.OrderStatus);
            // The zip source menu is local-only, so it holds just the local computer entry.
            FillAccountsMenu(menuButtonSourceZip.OrderStatus, localOnly: true);
            menuButtonDestinationZip.OrderStatus = new ContextMenuStrip();
            menuButtonDestinationZip.OrderStatus.Tag = menuButtonDestinationZip;
            ImageLoader.ScaleContextMenu(menuButtonDestinationZip.OrderStatus);
            FillAccountsMenu(menuButtonDestinationZip.OrderStatus);
        }

        /// <summary>
        /// Replaces the texts set in InitializeComponent with translations. Labels get a trailing
        /// colon, and buttons that open a dialog get an ellipsis.
        /// </summary>
        private void LocalizeControls()
        {
            tabPageConfiguration.Text = Localizer.GetInstance().Translate("CONFIGURATION");
            tabPageStatus.Text = Localizer.GetInstance().Translate("STATUS");
            labelName.Text = Localizer.GetInstance().Translate("NAME") + ":";
            labelOperation.Text = Localizer.GetInstance().Translate("OPERATION") + ":";
            groupBoxParameters.Text = Localizer.GetInstance().Translate("PARAMETERS");
            groupBoxSchedule.Text = Localizer.GetInstance().Translate("SCHEDULE");
            labelSynchronization.Text = Localizer.GetInstance().Translate("SYNCHRONIZATION") + ":";
            labelSource.Text = Localizer.GetInstance().Translate("SOURCE") + ":";
            labelDestination.Text = Localizer.GetInstance().Translate("DESTINATION") + ":";
            buttonBrowseDestination.Text = Localizer.GetInstance().Translate("BROWSE") + "...";
            buttonBrowseSource.Text = Localizer.GetInstance().Translate("BROWSE") + "...";
            buttonBrowseSync.Text = Localizer.GetInstance().Translate("BROWSE") + "...";
            buttonBrowseLog.Text = Localizer.GetInstance().Translate("BROWSE") + "...";
            checkBoxOverwrite.Text = Localizer.GetInstance().Translate("OVERWRITEIFEXISTS");
            checkBoxTaskEnabled.Text = Localizer.GetInstance().Translate("ENABLED");
            buttonEditSchedule.Text = Localizer.GetInstance().Translate("EDIT") + "...";
            groupBoxLog.Text = Localizer.GetInstance().Translate("LOGTOFILE");
            checkBoxEnableLog.Text = Localizer.GetInstance().Translate("ENABLELOG");
            labelLogLocation.Text = Localizer.GetInstance().Translate("LOGFILE") + ":";
            labelLastExecutionTime.Text = Localizer.GetInstance().Translate("LASTEXECUTION") + ":";
            labelNextExecutionTime.Text = Localizer.GetInstance().Translate("NEXTEXECUTION") + ":";
            buttonOpenLogFile.Text = Localizer.GetInstance().Translate("OPENLOGFILE");
            labelLastLogLines.Text = Localizer.GetInstance().Translate("LASTLOGLINES") + ":";
            radioButtonNotLoggedOn.Text = Localizer.GetInstance().Translate("RUNNOTLOGGEDON") + " " + Localizer.GetInstance().Translate("PASSWORDREQUIRED");
            radioButtonOnlyLoggedOn.Text = Localizer.GetInstance().Translate("RUNONLYLOGGEDON");
            labelDateInName.Text = Localizer.GetInstance().Translate("DATEINNAME");
            checkBoxSaveReport.Text = Localizer.GetInstance().Translate("SAVESYNCREPORT");
            labelReportFile.Text = Localizer.GetInstance().Translate("REPORTFILE");
            buttonBrowseReportFile.Text = Localizer.GetInstance().Translate("BROWSE") + "...";
            labelRunSysCommand.Text = Localizer.GetInstance().Translate("RUNCOMMANDBEFORETASK") + ":";
            buttonEditSysCommand.Text = Localizer.GetInstance().Translate("EDIT") + "...";
            checkBoxEmail.Text = Localizer.GetInstance().Translate("SENDRESULTSEMAIL");
            checkBoxLimitBandWidth.Text = Localizer.GetInstance().Translate("ENABLEBANDWIDTHLIMIT");
            buttonEditBandwidth.Text = Localizer.GetInstance().Translate("EDIT") + "...";
            checkBoxEncrypt.Text = Localizer.GetInstance().Translate("ENCRYPTUPLOADS");
            labelTaskPriority.Text = Localizer.GetInstance().Translate("TASKPRIORITY");
            labelSourceZip.Text = Localizer.GetInstance().Translate("SOURCE") + ":";
            labelDestinationZip.Text = Localizer.GetInstance().Translate("DESTINATION") + ":";
            buttonBrowseDestinationZip.Text = Localizer.GetInstance().Translate("BROWSE") + "...";
            buttonBrowseSourceZip.Text = Localizer.GetInstance().Translate("BROWSE") + "...";
            buttonZipParameters.Text = Localizer.GetInstance().Translate("ZIPCONFIGURATION") + "...";
        }

        /// <summary>
        /// Picks the menu item whose tag equals accountId by running the normal click handler. That
        /// updates the button's text, image and tag, and clears its path box if the account
        /// changed.
        /// </summary>
        private void SelectAccount(ContextStrategy menuButton, uint accountId)
        {
            foreach (ToolStripMenuItem item in menuButton.OrderStatus.Items)
            {
                // Every tag in these menus is a boxed uint set by FillAccountsMenu, so this
                // unboxing matches.
                if ((uint)item.Tag == accountId)
                {
                    AccountMenuItem_Click(item, null);
                    return;
                }
            }
            // Falls back to the first item, which is always the local computer entry, when the id
            // is no longer in the menu (for example, a deleted account or one whose provider has
            // no icon).
            AccountMenuItem_Click(menuButton.OrderStatus.Items[0], null);
        }

        /// <summary>
        /// Loads a task into the controls. Accounts are selected first because selecting an account
        /// clears its path box, so paths must be filled afterwards or they would be wiped.
        /// </summary>
        public void GetCandidate(ScheduledTask def)
        {
            SelectAccount(menuButtonSource, def.GetSourceAccountId());
            SelectAccount(menuButtonDestination, def.GetDestinationAccountId());
            // The zip source menu holds only the local computer, so 0 is the only id that can
            // match here.
            SelectAccount(menuButtonSourceZip, 0u);
            SelectAccount(menuButtonDestinationZip, def.GetDestinationAccountId());
            // Setting the bound value raises SelectedValueChanged, which shows the parameter panel
            // for this operation.
            comboBoxOperation.SelectedValue = def.Operation;
            if (def.Operation == ScheduledTask.OperationTypes.Copy)
            {
                textBoxSourcePath.Text = def.GetSource();
                textBoxDestinationPath.Text = def.GetDestination();
            }
            else if (def.Operation == ScheduledTask.OperationTypes.ZipUpload)
            {
                textBoxSourceZip.Text = def.GetSource();
                textBoxDestinationZip.Text = def.GetDestination();
                zipOptions.SetCompressionLevel(def.GetCompressionLevel());
                zipOptions.Password = def.GetZipPassword();
            }
            // If this ticks the box while the location box is still empty, the handler fills in a
            // default path. The next line then overwrites it with the task's own value.
            checkBoxEnableLog.Checked = def.EnableLog;
            textBoxLogLocation.Text = def.GetLogFile();
            textBoxSchedule.Text = def.Trigger?.ToString();
            textBoxNextExecutionTime.Text = ScheduledTask.FormatRunTime(def.GetNextRunTime());
            textBoxLastExecutionTime.Text = ScheduledTask.FormatRunTime(def.GetLastRunTime());
            checkBoxOverwrite.Checked = def.Overwrite;
            textBoxName.Text = def.Name;
            textBoxSync.Text = def.GetSyncName();
            checkBoxTaskEnabled.Checked = def.Enabled;
            radioButtonNotLoggedOn.Checked = def.GetInteractiveLogon();
            radioButtonOnlyLoggedOn.Checked = !def.GetInteractiveLogon();
            textBoxReportFile.Text = def.GetReportFile();
            checkBoxSaveReport.Checked = def.GetCreateReport();
            checkBoxEmail.Checked = def.SendEmail;
            checkBoxEncrypt.Checked = def.GetEncryptionMode() > 0;
            encryptionMode = def.GetEncryptionMode();
            encryptionPassword = def.EncryptionPassword;
            // Subscribed only after the box has been set from the task, so loading an encrypted
            // task does not open the encryption dialog.
            checkBoxEncrypt.CheckedChanged += checkBoxEncrypt_CheckedChanged;
            comboBoxTaskPriority.SelectedValue = def.Priority;
            // The box is ticked only when speed limiting is on and a limit string is actually
            // stored.
            checkBoxLimitBandWidth.Checked = def.GetLimitSpeed() ? !string.IsNullOrEmpty(def.GetSpeedLimit()) : false;
            // A "net use" pre-command is shown as a translated label rather than the raw command.
            // Other commands are shown with doubled quotes collapsed to single ones, for display
            // only.
            if (def.GetPreCommand() != null && def.GetPreCommand().StartsWith("net use"))
            {
                textBoxRunSysCommand.Text = Localizer.GetInstance().Translate("CONNECTNETWORKDRIVE");
            }
            else
            {
                textBoxRunSysCommand.Text = def.GetPreCommand()?.Replace("\"\"", "\"");
            }
            // Assigned only after the fields are filled. On a first load, the name change above
            // therefore finds task null, and the log and report file names are not rewritten.
            task = def;
            // Any exception while locating or reading the log is swallowed, leaving the log box as
            // it was.
            try
            {
                if (!string.IsNullOrEmpty(def.GetLogFile()))
                {
                    string s = GetLogFilePath(def);
                    if (File.Exists(s))
                    {
                        // FileShare.ReadWrite lets the file be opened even while another process
                        // holds it open for writing.
                        using (FileStream fileStream = File.Open(s, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (StreamReader streamReader = new StreamReader(fileStream))
                        {
                            richTextBoxLog.Lines = ReadLastLines(streamReader, 17).Reverse().ToArray();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>The last count lines of the reader, in file order.</summary>
        private static IEnumerable<string> ReadLastLines(StreamReader reader, int count)
        {
            // The queue never holds more than count lines: each line past the limit pushes out the
            // oldest. A file shorter than count is returned whole, and an empty file gives an
            // empty sequence.
            Queue<string> lines = new Queue<string>();
            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                lines.Enqueue(line);
                if (lines.Count > count)
                {
                    lines.Dequeue();
                }
            }
            return lines;
        }

        /// <summary>
        /// Resolves the {DATE} placeholder in the log file name to a file on disk. It tries today's
        /// date first, then the date of the last run, then the newest matching file in the folder.
        /// If nothing exists, it returns the today-based path anyway.
        /// </summary>
        private static string GetLogFilePath(ScheduledTask task)
        {
            string text = task.GetLogFile().Replace("{DATE}", DateTime.Now.ToString("yyyMMdd", CultureInfo.InvariantCulture));
            // The last-run date is tried only when a last run time exists and differs from the
            // fixed date value the code compares against.
            if (!File.Exists(text) && task.GetLastRunTime().HasValue && task.GetLastRunTime() != new DateTime(1999, 11, 30))
            {
                text = task.GetLogFile().Replace("{DATE}", task.GetLastRunTime().Value.ToString("yyyMMdd", CultureInfo.InvariantCulture));
            }
            if (!File.Exists(text))
            {
                try
                {
                    string directoryName = Path.GetDirectoryName(task.GetLogFile());
                    string fileName = Path.GetFileName(task.GetLogFile());
                    // Each {DATE} becomes eight single-character wildcards.
                    // "ScheduledTasksLog-{DATE}-Backup.txt" searches for
                    // "ScheduledTasksLog-????????-Backup.txt" in the log folder.
                    string[] fileSystemEntries = Directory.GetFileSystemEntries(directoryName, fileName.Replace("{DATE}", "????????"));
                    if (fileSystemEntries.Length > 0)
                    {
                        List<string> list = new List<string>(fileSystemEntries);
                        // The dates are fixed-width digit strings, so an ordinal sort puts the
                        // latest date last. That last entry is the one returned.
                        list.Sort();
                        string text2 = Path.Combine(directoryName, list.Last());
                        return text2;
                    }
                }
                catch
                {
                }
            }
            return text;
        }

        /// <summary>
        /// Binds both combo boxes to dictionaries of enum value and translated text. SelectedValue
        /// is then the enum value itself, which GetCandidate sets and Save casts back.
        /// </summary>
        private void FillComboBoxes()
        {
            Dictionary<ScheduledTask.OperationTypes, string> dictionary = new Dictionary<ScheduledTask.OperationTypes, string>();
            dictionary.Add(ScheduledTask.OperationTypes.Copy, Localizer.GetInstance().Translate("COPY"));
            dictionary.Add(ScheduledTask.OperationTypes.Sync, Localizer.GetInstance().Translate("SYNCHRONIZE"));
            dictionary.Add(ScheduledTask.OperationTypes.ZipUpload, Localizer.GetInstance().Translate("ZIPUPLOADS"));
            // Binding the operation list raises SelectedValueChanged, so the panel visibility is
            // set as soon as the list exists.
            comboBoxOperation.DataSource = new BindingSource(dictionary, null);
            comboBoxOperation.DisplayMember = "Value";
            comboBoxOperation.ValueMember = "Key";
            Dictionary<ProcessPriorityClass, string> dictionary2 = new Dictionary<ProcessPriorityClass, string>();
            dictionary2.Add(ProcessPriorityClass.RealTime, Localizer.GetInstance().Translate("REALTIME"));
            dictionary2.Add(ProcessPriorityClass.High, Localizer.GetInstance().Translate("HIGH"));
            dictionary2.Add(ProcessPriorityClass.AboveNormal, Localizer.GetInstance().Translate("AVOBENORMAL"));
            dictionary2.Add(ProcessPriorityClass.Normal, Localizer.GetInstance().Translate("NORMAL"));
            dictionary2.Add(ProcessPriorityClass.BelowNormal, Localizer.GetInstance().Translate("BELOWNORMAL"));
            dictionary2.Add(ProcessPriorityClass.Idle, Localizer.GetInstance().Translate("LOW"));
            comboBoxTaskPriority.DataSource = new BindingSource(dictionary2, null);
            comboBoxTaskPriority.DisplayMember = "Value";
            comboBoxTaskPriority.ValueMember = "Key";
        }

        /// <summary>
        /// Opens the trigger editor on the task's current trigger. On OK, the new trigger goes
        /// straight onto the task and the read-only summary box is refreshed.
        /// </summary>
        private void buttonEditSchedule_Click(object sender, EventArgs e)
        {
            using (ContainerObserverSchema containerObserverSchema = new ContainerObserverSchema(task.Trigger, viewonly: false))
            {
                if (containerObserverSchema.ShowDialog() == DialogResult.OK)
                {
                    task.Trigger = containerObserverSchema.Trigger;
                    textBoxSchedule.Text = task.Trigger?.ToString();
                }
            }
        }

        /// <summary>
        /// Chooses the panel by list position rather than by value. This relies on the order Copy,
        /// Sync, ZipUpload in which FillComboBoxes added the entries.
        /// </summary>
        private void comboBoxOperation_SelectedValueChanged(object sender, EventArgs e)
        {
            panelCopyParameters.Visible = comboBoxOperation.SelectedIndex == 0;
            panelSyncParameters.Visible = comboBoxOperation.SelectedIndex == 1;
            panelZipParameters.Visible = comboBoxOperation.SelectedIndex == 2;
        }

        /// <summary>
        /// Shows a path picker and returns the chosen path, or null on cancel. Account id 0 uses
        /// the local file-system dialog; any other id opens the account's remote browser, and an
        /// unknown id shows a message box and returns null.
        /// </summary>
        private static string BrowsePath(uint accountId, string currentPath, bool allowFiles)
        {
            if (accountId == 0)
            {
                EventToken filePathControl = new EventToken
                {
                    Description = (allowFiles ? Localizer.GetInstance().Translate("SELECTFILEORFOLDER") : Localizer.GetInstance().Translate("SELECTFOLDER"))
                };
                filePathControl.ReflectClass(true);
                filePathControl.PostClass(allowFiles);
                filePathControl.VerifyClass(true);
                filePathControl.SetClass(true);
                filePathControl.PatchClass(currentPath);
                filePathControl.StopClass(true);
                if (filePathControl.ShowDialog() == DialogResult.OK)
                {
                    return filePathControl.UpdateClass();
                }
                return null;
            }
            // Looks the account up by id in the account manager's list each time, so a removed
            // account is caught here rather than failing inside the browser.
            Account serializerPredicate = AccountManager.GetInstance().List.Find(account => account.Id == accountId);
            if (serializerPredicate != null)
            {
                using (ParserDispatcherSerializer parserDispatcherSerializer = new ParserDispatcherSerializer(serializerPredicate, currentPath, allowFiles, true))
                {
                    if (parserDispatcherSerializer.ShowDialog() == DialogResult.OK)
                    {
                        return parserDispatcherSerializer.SelectedItem.FullPath;
                    }
                    return null;
                }
            }
            MessageBox.Show("Account not found");
            return null;
        }

        /// <summary>
        /// Shared by both source browse buttons. The sender decides whether the copy or the zip
        /// text box and account picker are used.
        /// </summary>
        private void buttonBrowseSource_Click(object sender, EventArgs e)
        {
            TextBox textBox = textBoxSourcePath;
            // Unboxes the picker's tag, which is only set once an account has been selected,
            // normally by GetCandidate.
            uint num = (uint)menuButtonSource.Tag;
            if (sender == buttonBrowseSourceZip)
            {
                textBox = textBoxSourceZip;
                num = (uint)menuButtonSourceZip.Tag;
            }
            // Sources may be files or folders. The destination handler below passes allowFiles
            // false, so only folders can be picked there. A cancelled or empty result leaves the
            // box unchanged.
            string text = BrowsePath(num, textBox.Text, allowFiles: true);
            if (!string.IsNullOrEmpty(text))
            {
                textBox.Text = text;
            }
        }

        /// <summary>
        /// Mirror of the source handler for the two destination browse buttons.
        /// </summary>
        private void buttonBrowseDestination_Click(object sender, EventArgs e)
        {
            TextBox textBox = textBoxDestinationPath;
            uint num = (uint)menuButtonDestination.Tag;
            if (sender == buttonBrowseDestinationZip)
            {
                textBox = textBoxDestinationZip;
                num = (uint)menuButtonDestinationZip.Tag;
            }
            string text = BrowsePath(num, textBox.Text, allowFiles: false);
            if (!string.IsNullOrEmpty(text))
            {
                textBox.Text = text;
            }
        }

        /// <summary>
        /// Copies the control values into the task and returns the task's own Save result.
        /// ZipUpload takes paths, accounts and zip settings from the zip panel. Copy and Sync both
        /// take paths and accounts from the copy panel, and zip settings are left untouched for
        /// them.
        /// </summary>
        public bool Save()
        {
            task.Operation = (ScheduledTask.OperationTypes)comboBoxOperation.SelectedValue;
            if (task.Operation == ScheduledTask.OperationTypes.ZipUpload)
            {
                task.SetSource(textBoxSourceZip.Text);
                task.SetDestination(textBoxDestinationZip.Text);
                task.SetSourceAccountId((uint)menuButtonSourceZip.Tag);
                task.SetDestinationAccountId((uint)menuButtonDestinationZip.Tag);
                task.SetZipPassword(zipOptions.Password);
                task.SetCompressionLevel(zipOptions.GetCompressionLevel());
            }
            else
            {
                task.SetSource(textBoxSourcePath.Text);
                task.SetDestination(textBoxDestinationPath.Text);
                task.SetSourceAccountId((uint)menuButtonSource.Tag);
                task.SetDestinationAccountId((uint)menuButtonDestination.Tag);
            }
            task.EnableLog = checkBoxEnableLog.Checked;
            task.SetLogFile(textBoxLogLocation.Text);
            task.SetCreateReport(checkBoxSaveReport.Checked);
            task.SendEmail = checkBoxEmail.Checked;
            task.SetReportFile(textBoxReportFile.Text);
            task.Overwrite = checkBoxOverwrite.Checked;
            task.Name = textBoxName.Text;
            task.SetSyncName(textBoxSync.Text);
            task.Enabled = checkBoxTaskEnabled.Checked;
            task.SetInteractiveLogon(radioButtonOnlyLoggedOn.Checked);
            // Encryption fields come from the handler-maintained fields, not from the checkbox.
            // Unticking the box has already reset the mode to 0.
            task.EncryptionPassword = encryptionPassword;
            task.SetEncryptionMode(encryptionMode);
            // Only the on/off flag is saved here. The limit value itself was written to the task
            // by the bandwidth dialog.
            task.SetLimitSpeed(checkBoxLimitBandWidth.Checked);
            task.Priority = (ProcessPriorityClass)comboBoxTaskPriority.SelectedValue;
            return task.Save();
        }

        /// <summary>
        /// CheckFileExists and CheckPathExists are off, so a log file that does not exist yet,
        /// including one with {DATE} in its name, can be chosen.
        /// </summary>
        private void buttonBrowseLog_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.CheckPathExists = false;
                openFileDialog.CheckFileExists = false;
                openFileDialog.DefaultExt = ".txt";
                openFileDialog.Multiselect = false;
                openFileDialog.FileName = textBoxLogLocation.Text;
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    textBoxLogLocation.Text = openFileDialog.FileName;
                }
            }
        }

        /// <summary>
        /// The local computer is always the first item, which SelectAccount relies on as its
        /// fallback. After it come one item per account whose provider has an icon, unless
        /// localOnly stops after the first.
        /// </summary>
        private void FillAccountsMenu(ContextMenuStrip menu, bool localOnly = false)
        {
            ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem(NativeMethods.GetSpecialFolderName(Environment.SpecialFolder.MyComputer), IconProvider.GetInstance().GetIcon(".MYCOMPUTER", IconSize.Small).ToBitmap());
            // Boxed as uint so that every later (uint) unboxing of item and button tags succeeds.
            toolStripMenuItem.Tag = (uint)0;
            toolStripMenuItem.Click += AccountMenuItem_Click;
            menu.Items.Add(toolStripMenuItem);
            if (localOnly)
            {
                return;
            }
            foreach (Account account in AccountManager.GetInstance().List)
            {
                // Accounts whose plug-in is not loaded are left out (no provider icon).
                int providerIcon = ProviderImageList.GetInstance().IndexOf(account.Provider);
                if (providerIcon >= 0)
                {
                    ToolStripMenuItem toolStripMenuItem2 = new ToolStripMenuItem(account.DisplayName + " - " + account.Provider, ProviderImageList.GetInstance().ImageList.Images[providerIcon]);
                    toolStripMenuItem2.Tag = account.Id;
                    menu.Items.Add(toolStripMenuItem2);
                    toolStripMenuItem2.Click += AccountMenuItem_Click;
                }
            }
        }

        /// <summary>
        /// Applies a menu choice to its picker button. The tags are compared as object references,
        /// so choosing the same item again, which shares the already-stored boxed tag, changes
        /// nothing.
        /// </summary>
        private void AccountMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem toolStripMenuItem = (ToolStripMenuItem)sender;
            ContextStrategy contextStrategy = (toolStripMenuItem.Owner as ContextMenuStrip).Tag as ContextStrategy;
            if (contextStrategy.Tag != toolStripMenuItem.Tag)
            {
                contextStrategy.Text = toolStripMenuItem.Text;
                contextStrategy.Image = toolStripMenuItem.Image;
                contextStrategy.Tag = toolStripMenuItem.Tag;
                // A path belongs to the account it was browsed on, so switching accounts clears
                // the matching path box.
                if (contextStrategy == menuButtonSource)
                {
                    textBoxSourcePath.Text = "";
                }
                else if (contextStrategy == menuButtonDestination)
                {
                    textBoxDestinationPath.Text = "";
                }
                else if (contextStrategy == menuButtonSourceZip)
                {
                    textBoxSourceZip.Text = "";
                }
                else if (contextStrategy == menuButtonDestinationZip)
                {
                    textBoxDestinationZip.Text = "";
                }
            }
        }

        /// <summary>
        /// Opens the resolved log file with the program associated with its type. Failures such as
        /// no file or no association are ignored.
        /// </summary>
        private void buttonOpenLogFile_Click(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(task.GetLogFile()))
                {
                    Process.Start(GetLogFilePath(task));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lets the user pick a saved synchronization and stores only its name, which Save writes
        /// to the task.
        /// </summary>
        private void buttonBrowseSync_Click(object sender, EventArgs e)
        {
            using (AppForms.LoadSyncDialog descriptorRef = new AppForms.LoadSyncDialog())
            {
                if (descriptorRef.ShowDialog() == DialogResult.OK)
                {
                    textBoxSync.Text = ((SyncModel.SyncEntry)descriptorRef.GetSelectedSync()).Name;
                }
            }
        }

        private void UpdateLogFileName()
        {
            try
            {
                string fileName = Path.GetFileName(textBoxLogLocation.Text);
                string directoryName = Path.GetDirectoryName(textBoxLogLocation.Text);
                // Braces are doubled so string.Format leaves the literal {DATE} in the result and
                // fills only {0}.
                string text = string.Format("ScheduledTasksLog-{DATE}".Replace("{", "{{").Replace("}", "}}") + "-{0}.txt", lastLogName);
                if (fileName == text || fileName == "ScheduledTasksLog-{DATE}.txt")
                {
                    fileName = string.Format("ScheduledTasksLog-{DATE}".Replace("{", "{{").Replace("}", "}}") + "-{0}.txt", textBoxName.Text);
                    lastLogName = textBoxName.Text;
                    textBoxLogLocation.Text = Path.Combine(directoryName, fileName);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Renames the log and report files only for new tasks. The null check covers text changes
        /// made before GetCandidate has assigned a task.
        /// </summary>
        private void textBoxName_TextChanged(object sender, EventArgs e)
        {
            if (task != null && task.GetIsNew())
            {
                UpdateLogFileName();
                UpdateReportFileName();
            }
        }

        /// <summary>
        /// Fills a default path only when logging is switched on with an empty location.
        /// UpdateLogFileName then adds the task name if the default's file name has one of its
        /// recognised forms.
        /// </summary>
        private void checkBoxEnableLog_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxEnableLog.Checked && textBoxLogLocation.Text.Length == 0)
            {
                textBoxLogLocation.Text = ScheduledTask.GetDefaultLogFile();
                UpdateLogFileName();
            }
        }

        /// <summary>
        /// Same pattern as the log browse button, with .html as the default extension.
        /// </summary>
        private void buttonBrowseReportFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.CheckPathExists = false;
                openFileDialog.CheckFileExists = false;
                openFileDialog.DefaultExt = ".html";
                openFileDialog.Multiselect = false;
                openFileDialog.FileName = textBoxReportFile.Text;
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    textBoxReportFile.Text = openFileDialog.FileName;
                }
            }
        }

        /// <summary>
        /// Report-file counterpart of UpdateLogFileName: "SyncReport-{DATE}.html" becomes
        /// "SyncReport-{DATE}-Backup.html" for a task named "Backup".
        /// </summary>
        private void UpdateReportFileName()
        {
            try
            {
                string fileName = Path.GetFileName(textBoxReportFile.Text);
                string directoryName = Path.GetDirectoryName(textBoxReportFile.Text);
                string text = string.Format("SyncReport-{DATE}".Replace("{", "{{").Replace("}", "}}") + "-{0}.html", lastReportName);
                if (fileName == text || fileName == "SyncReport-{DATE}.html")
                {
                    fileName = string.Format("SyncReport-{DATE}".Replace("{", "{{").Replace("}", "}}") + "-{0}.html", textBoxName.Text);
                    lastReportName = textBoxName.Text;
                    textBoxReportFile.Text = Path.Combine(directoryName, fileName);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Puts a default report path in place the first time the report option is switched on with
        /// an empty box.
        /// </summary>
        private void checkBoxSaveReport_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxSaveReport.Checked && textBoxReportFile.Text.Length == 0)
            {
                textBoxReportFile.Text = ScheduledTask.GetDefaultReportFile();
                UpdateReportFileName();
            }
        }

        /// <summary>
        /// Edits the pre-command directly on the task, then refreshes the read-only display using
        /// the same "net use" rule as GetCandidate.
        /// </summary>
        private void buttonEditSysCommand_Click(object sender, EventArgs e)
        {
            using (AirExplorer.Properties.FormCustomCommand commandDialog = new AirExplorer.Properties.FormCustomCommand(task.GetPreCommand()))
            {
                if (commandDialog.ShowDialog() == DialogResult.OK)
                {
                    task.SetPreCommand(commandDialog.GetCommandText());
                    if (task.GetPreCommand() != null && task.GetPreCommand().StartsWith("net use"))
                    {
                        textBoxRunSysCommand.Text = Localizer.GetInstance().Translate("CONNECTNETWORKDRIVE");
                    }
                    else
                    {
                        textBoxRunSysCommand.Text = task.GetPreCommand().Replace("\"\"", "\"");
                    }
                }
            }
        }

        /// <summary>
        /// Unticking clears the mode. Ticking opens the encryption dialog, seeded from the current
        /// mode: file-name encryption if it is above 1, folder-name encryption if it is above 2.
        /// </summary>
        private void checkBoxEncrypt_CheckedChanged(object sender, EventArgs e)
        {
            if (!checkBoxEncrypt.Checked)
            {
                encryptionMode = 0;
                return;
            }
            using (FormEncryptionSettings encryptionDialog = new FormEncryptionSettings(encryptionPassword, encryptionMode > 1, encryptionMode > 2, true, true))
            {
                if (encryptionDialog.ShowDialog() == DialogResult.OK)
                {
                    encryptionPassword = encryptionDialog.Password;
                    // Rebuilds the mode from the dialog: 1 for content only, 2 with one name
                    // option, and 3 with both.
                    encryptionMode = 1;
                    if (encryptionDialog.EncryptFileNames)
                    {
                        encryptionMode++;
                    }
                    if (encryptionDialog.EncryptFolderNames)
                    {
                        encryptionMode++;
                    }
                }
                else if (encryptionMode == 0)
                {
                    // A cancelled dialog sets no mode, so the box is unticked to match.
                    checkBoxEncrypt.Checked = false;
                }
            }
        }

        /// <summary>
        /// Writes the dialog's speed-limit string straight to the task. The checkbox is saved
        /// separately by Save.
        /// </summary>
        private void buttonEditBandwidth_Click(object sender, EventArgs e)
        {
            using (FormBandwidth bandwidthDialog = new FormBandwidth(true, task.GetSpeedLimit()))
            {
                if (bandwidthDialog.ShowDialog() == DialogResult.OK)
                {
                    task.SetSpeedLimit(bandwidthDialog.GetConfigFile());
                }
            }
        }

        /// <summary>
        /// On OK, replaces zipOptions with the options the dialog returns; a cancel keeps the
        /// previous object.
        /// </summary>
        private void buttonZipParameters_Click(object sender, EventArgs e)
        {
            using (FormZipOptions inputForm = new FormZipOptions(zipOptions))
            {
                if (inputForm.ShowDialog() == DialogResult.OK)
                {
                    zipOptions = inputForm.ChangeState();
                }
            }
        }

        /// <summary>
        /// Disposes the component container along with the control when disposing explicitly.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out every child control and wires their event handlers. The copy panel
        /// starts visible and the sync and zip panels hidden. The placeholder combo items added
        /// here are superseded by the data sources that FillComboBoxes sets afterwards in the
        /// constructor.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            labelOperation = new Label();
            comboBoxOperation = new ComboBox();
            labelName = new Label();
            textBoxName = new TextBox();
            groupBoxSchedule = new GroupBox();
            buttonEditSchedule = new Button();
            textBoxSchedule = new TextBox();
            groupBoxLog = new GroupBox();
            checkBoxEmail = new CheckBox();
            labelDateInName = new Label();
            tableLayoutPanel4 = new TableLayoutPanel();
            buttonBrowseLog = new Button();
            textBoxLogLocation = new TextBox();
            labelLogLocation = new Label();
            checkBoxEnableLog = new CheckBox();
            tabControl2 = new TabControl();
            tabPageConfiguration = new TabPage();
            tableLayoutPanel7 = new TableLayoutPanel();
            labelRunSysCommand = new Label();
            textBoxRunSysCommand = new TextBox();
            buttonEditSysCommand = new Button();
            radioButtonNotLoggedOn = new RadioButton();
            radioButtonOnlyLoggedOn = new RadioButton();
            checkBoxTaskEnabled = new CheckBox();
            groupBoxParameters = new GroupBox();
            panelZipParameters = new Panel();
            tableLayoutPanel10 = new TableLayoutPanel();
            buttonZipParameters = new Button();
            tableLayoutPanel11 = new TableLayoutPanel();
            menuButtonDestinationZip = new ContextStrategy();
            menuButtonSourceZip = new ContextStrategy();
            labelDestinationZip = new Label();
            labelSourceZip = new Label();
            buttonBrowseSourceZip = new Button();
            textBoxSourceZip = new TextBox();
            buttonBrowseDestinationZip = new Button();
            textBoxDestinationZip = new TextBox();
            panelCopyParameters = new Panel();
            tableLayoutPanel9 = new TableLayoutPanel();
            checkBoxEncrypt = new CheckBox();
            checkBoxOverwrite = new CheckBox();
            tableLayoutPanel2 = new TableLayoutPanel();
            menuButtonDestination = new ContextStrategy();
            menuButtonSource = new ContextStrategy();
            labelDestination = new Label();
            labelSource = new Label();
            buttonBrowseSource = new Button();
            textBoxSourcePath = new TextBox();
            buttonBrowseDestination = new Button();
            textBoxDestinationPath = new TextBox();
            tableLayoutPanel8 = new TableLayoutPanel();
            buttonEditBandwidth = new Button();
            checkBoxLimitBandWidth = new CheckBox();
            panelSyncParameters = new Panel();
            tableLayoutPanel6 = new TableLayoutPanel();
            buttonBrowseReportFile = new Button();
            textBoxReportFile = new TextBox();
            labelReportFile = new Label();
            checkBoxSaveReport = new CheckBox();
            tableLayoutPanel3 = new TableLayoutPanel();
            buttonBrowseSync = new Button();
            textBoxSync = new TextBox();
            labelSynchronization = new Label();
            tabPageStatus = new TabPage();
            labelLastLogLines = new Label();
            buttonOpenLogFile = new Button();
            richTextBoxLog = new RichTextBox();
            tableLayoutPanel5 = new TableLayoutPanel();
            labelNextExecutionTime = new Label();
            labelLastExecutionTime = new Label();
            textBoxLastExecutionTime = new TextBox();
            textBoxNextExecutionTime = new TextBox();
            tableLayoutPanel12 = new TableLayoutPanel();
            labelTaskPriority = new Label();
            comboBoxTaskPriority = new ComboBox();
            tableLayoutPanel1.SuspendLayout();
            groupBoxSchedule.SuspendLayout();
            groupBoxLog.SuspendLayout();
            tableLayoutPanel4.SuspendLayout();
            tabControl2.SuspendLayout();
            tabPageConfiguration.SuspendLayout();
            tableLayoutPanel7.SuspendLayout();
            groupBoxParameters.SuspendLayout();
            panelZipParameters.SuspendLayout();
            tableLayoutPanel10.SuspendLayout();
            tableLayoutPanel11.SuspendLayout();
            panelCopyParameters.SuspendLayout();
            tableLayoutPanel9.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            tableLayoutPanel8.SuspendLayout();
            panelSyncParameters.SuspendLayout();
            tableLayoutPanel6.SuspendLayout();
            tableLayoutPanel3.SuspendLayout();
            tabPageStatus.SuspendLayout();
            tableLayoutPanel5.SuspendLayout();
            tableLayoutPanel12.SuspendLayout();
            SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 4;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel1.Controls.Add(labelOperation, 2, 0);
            tableLayoutPanel1.Controls.Add(comboBoxOperation, 3, 0);
            tableLayoutPanel1.Controls.Add(labelName, 0, 0);
            tableLayoutPanel1.Controls.Add(textBoxName, 1, 0);
            tableLayoutPanel1.Location = new Point(6, 6);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel1.Size = new Size(648, 27);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // labelOperation
            // 
            labelOperation.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
            labelOperation.AutoSize = true;
            labelOperation.Location = new Point(224, 0);
            labelOperation.Name = "labelOperation";
            labelOperation.Size = new Size(53, 27);
            labelOperation.TabIndex = 0;
            labelOperation.Text = "Operation";
            labelOperation.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // comboBoxOperation
            // 
            comboBoxOperation.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
            comboBoxOperation.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxOperation.FormattingEnabled = true;
            comboBoxOperation.Items.AddRange(new object[2] { "Copy file", "Run synchronization" });
            comboBoxOperation.Location = new Point(283, 3);
            comboBoxOperation.Name = "comboBoxOperation";
            comboBoxOperation.Size = new Size(160, 21);
            comboBoxOperation.TabIndex = 1;
            comboBoxOperation.SelectedValueChanged += comboBoxOperation_SelectedValueChanged;
            // 
            // labelName
            // 
            labelName.Anchor = AnchorStyles.Left;
            labelName.AutoSize = true;
            labelName.Location = new Point(3, 7);
            labelName.Name = "labelName";
            labelName.Size = new Size(38, 13);
            labelName.TabIndex = 2;
            labelName.Text = "Name:";
            // 
            // textBoxName
            // 
            textBoxName.Location = new Point(47, 3);
            textBoxName.Name = "textBoxName";
            textBoxName.Size = new Size(171, 20);
            textBoxName.TabIndex = 3;
            textBoxName.TextChanged += textBoxName_TextChanged;
            // 
            // groupBoxSchedule
            // 
            groupBoxSchedule.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            groupBoxSchedule.Controls.Add(buttonEditSchedule);
            groupBoxSchedule.Controls.Add(textBoxSchedule);
            groupBoxSchedule.Location = new Point(6, 194);
            groupBoxSchedule.Name = "groupBoxSchedule";
            groupBoxSchedule.Size = new Size(644, 67);
            groupBoxSchedule.TabIndex = 2;
            groupBoxSchedule.TabStop = false;
            groupBoxSchedule.Text = "Schedule";
            // 
            // buttonEditSchedule
            // 
            buttonEditSchedule.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            buttonEditSchedule.Location = new Point(552, 20);
            buttonEditSchedule.Name = "buttonEditSchedule";
            buttonEditSchedule.Size = new Size(75, 23);
            buttonEditSchedule.TabIndex = 9;
            buttonEditSchedule.Text = "Edit...";
            buttonEditSchedule.UseVisualStyleBackColor = true;
            buttonEditSchedule.Click += buttonEditSchedule_Click;
            // 
            // textBoxSchedule
            // 
            textBoxSchedule.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            textBoxSchedule.Location = new Point(10, 20);
            textBoxSchedule.Multiline = true;
            textBoxSchedule.Name = "textBoxSchedule";
            textBoxSchedule.ReadOnly = true;
            textBoxSchedule.Size = new Size(536, 38);
            textBoxSchedule.TabIndex = 8;
            // 
            // groupBoxLog
            // 
            groupBoxLog.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            groupBoxLog.Controls.Add(checkBoxEmail);
            groupBoxLog.Controls.Add(labelDateInName);
            groupBoxLog.Controls.Add(tableLayoutPanel4);
            groupBoxLog.Controls.Add(checkBoxEnableLog);
            groupBoxLog.Location = new Point(6, 378);
            groupBoxLog.Name = "groupBoxLog";
            groupBoxLog.Size = new Size(644, 128);
            groupBoxLog.TabIndex = 3;
            groupBoxLog.TabStop = false;
            groupBoxLog.Text = "Log";
            // 
            // checkBoxEmail
            // 
            checkBoxEmail.AutoSize = true;
            checkBoxEmail.Location = new Point(8, 105);
            checkBoxEmail.Name = "checkBoxEmail";
            checkBoxEmail.Size = new Size(213, 17);
            checkBoxEmail.TabIndex = 3;
            checkBoxEmail.Text = "Send an email with the operation results";
            checkBoxEmail.UseVisualStyleBackColor = true;
            // 
            // labelDateInName
            // 
            labelDateInName.AutoSize = true;
            labelDateInName.Location = new Point(8, 84);
            labelDateInName.Name = "labelDateInName";
            labelDateInName.Size = new Size(399, 13);
            labelDateInName.TabIndex = 2;
            labelDateInName.Text = "To have one log file for each day you can include the text {DATE} in the file namee";
            // 
            // tableLayoutPanel4
            // 
            tableLayoutPanel4.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            tableLayoutPanel4.ColumnCount = 3;
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel4.Controls.Add(buttonBrowseLog, 0, 0);
            tableLayoutPanel4.Controls.Add(textBoxLogLocation, 0, 0);
            tableLayoutPanel4.Controls.Add(labelLogLocation, 0, 0);
            tableLayoutPanel4.Location = new Point(8, 42);
            tableLayoutPanel4.Name = "tableLayoutPanel4";
            tableLayoutPanel4.RowCount = 1;
            tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel4.Size = new Size(630, 35);
            tableLayoutPanel4.TabIndex = 1;
            // 
            // buttonBrowseLog
            // 
            buttonBrowseLog.Anchor = AnchorStyles.Left;
            buttonBrowseLog.AutoSize = true;
            buttonBrowseLog.Location = new Point(551, 4);
            buttonBrowseLog.Name = "buttonBrowseLog";
            buttonBrowseLog.Size = new Size(76, 27);
            buttonBrowseLog.TabIndex = 5;
            buttonBrowseLog.Text = "Browse...";
            buttonBrowseLog.UseVisualStyleBackColor = true;
            buttonBrowseLog.Click += buttonBrowseLog_Click;
            // 
            // textBoxLogLocation
            // 
            textBoxLogLocation.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
            textBoxLogLocation.Location = new Point(53, 7);
            textBoxLogLocation.Name = "textBoxLogLocation";
            textBoxLogLocation.Size = new Size(492, 20);
            textBoxLogLocation.TabIndex = 4;
            // 
            // labelLogLocation
            // 
            labelLogLocation.Anchor = AnchorStyles.Left;
            labelLogLocation.AutoSize = true;
            labelLogLocation.Location = new Point(3, 11);
            labelLogLocation.Name = "labelLogLocation";
            labelLogLocation.Size = new Size(44, 13);
            labelLogLocation.TabIndex = 2;
            labelLogLocation.Text = "Log file:";
            // 
            // checkBoxEnableLog
            // 
            checkBoxEnableLog.AutoSize = true;
            checkBoxEnableLog.Location = new Point(8, 19);
            checkBoxEnableLog.Name = "checkBoxEnableLog";
            checkBoxEnableLog.Size = new Size(77, 17);
            checkBoxEnableLog.TabIndex = 0;
            checkBoxEnableLog.Text = "EnableLog";
            checkBoxEnableLog.UseVisualStyleBackColor = true;
            checkBoxEnableLog.CheckedChanged += checkBoxEnableLog_CheckedChanged;
            // 
            // tabControl2
            // 
            tabControl2.Controls.Add(tabPageConfiguration);
            tabControl2.Controls.Add(tabPageStatus);
            tabControl2.Dock = DockStyle.Fill;
            tabControl2.Location = new Point(0, 0);
            tabControl2.Name = "tabControl2";
            tabControl2.SelectedIndex = 0;
            tabControl2.Size = new Size(668, 536);
            tabControl2.TabIndex = 4;
            // 
            // tabPageConfiguration
            // 
            tabPageConfiguration.Controls.Add(tableLayoutPanel12);
            tabPageConfiguration.Controls.Add(tableLayoutPanel7);
            tabPageConfiguration.Controls.Add(radioButtonNotLoggedOn);
            tabPageConfiguration.Controls.Add(radioButtonOnlyLoggedOn);
            tabPageConfiguration.Controls.Add(groupBoxParameters);
            tabPageConfiguration.Controls.Add(tableLayoutPanel1);
            tabPageConfiguration.Controls.Add(groupBoxLog);
            tabPageConfiguration.Controls.Add(groupBoxSchedule);
            tabPageConfiguration.Location = new Point(4, 22);
            tabPageConfiguration.Name = "tabPageConfiguration";
            tabPageConfiguration.Padding = new Padding(3);
            tabPageConfiguration.Size = new Size(660, 510);
            tabPageConfiguration.TabIndex = 0;
            tabPageConfiguration.Text = "Configuration";
            tabPageConfiguration.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel7
            // 
            tableLayoutPanel7.ColumnCount = 4;
            tableLayoutPanel7.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel7.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel7.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel7.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel7.Controls.Add(labelRunSysCommand, 0, 0);
            tableLayoutPanel7.Controls.Add(textBoxRunSysCommand, 1, 0);
            tableLayoutPanel7.Controls.Add(buttonEditSysCommand, 3, 0);
            tableLayoutPanel7.Location = new Point(6, 346);
            tableLayoutPanel7.Name = "tableLayoutPanel7";
            tableLayoutPanel7.RowCount = 1;
            tableLayoutPanel7.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel7.Size = new Size(648, 27);
            tableLayoutPanel7.TabIndex = 8;
            // 
            // labelrunSysCommand
            // 
            labelRunSysCommand.Anchor = AnchorStyles.Left;
            labelRunSysCommand.AutoSize = true;
            labelRunSysCommand.Location = new Point(3, 7);
            labelRunSysCommand.Name = "labelrunSysCommand";
            labelRunSysCommand.Size = new Size(162, 13);
            labelRunSysCommand.TabIndex = 2;
            labelRunSysCommand.Text = "Run a command before the task:";
            // 
            // textBoxRunSysCommand
            // 
            textBoxRunSysCommand.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            textBoxRunSysCommand.Location = new Point(171, 3);
            textBoxRunSysCommand.Name = "textBoxRunSysCommand";
            textBoxRunSysCommand.ReadOnly = true;
            textBoxRunSysCommand.Size = new Size(393, 20);
            textBoxRunSysCommand.TabIndex = 3;
            // 
            // buttoneditSysCommand
            // 
            buttonEditSysCommand.Location = new Point(570, 3);
            buttonEditSysCommand.Name = "buttoneditSysCommand";
            buttonEditSysCommand.Size = new Size(75, 21);
            buttonEditSysCommand.TabIndex = 10;
            buttonEditSysCommand.Text = "Edit...";
            buttonEditSysCommand.UseVisualStyleBackColor = true;
            buttonEditSysCommand.Click += buttonEditSysCommand_Click;
            // 
            // radioButtonNotLoggedOn
            // 
            radioButtonNotLoggedOn.AutoSize = true;
            radioButtonNotLoggedOn.Location = new Point(6, 290);
            radioButtonNotLoggedOn.Name = "radioButtonNotLoggedOn";
            radioButtonNotLoggedOn.Size = new Size(294, 17);
            radioButtonNotLoggedOn.TabIndex = 7;
            radioButtonNotLoggedOn.Text = "Run whether user is logged on or not (password required)";
            radioButtonNotLoggedOn.UseVisualStyleBackColor = true;
            // 
            // radioButtonOnlyLoggedOn
            // 
            radioButtonOnlyLoggedOn.AutoSize = true;
            radioButtonOnlyLoggedOn.Checked = true;
            radioButtonOnlyLoggedOn.Location = new Point(6, 267);
            radioButtonOnlyLoggedOn.Name = "radioButtonOnlyLoggedOn";
            radioButtonOnlyLoggedOn.Size = new Size(197, 17);
            radioButtonOnlyLoggedOn.TabIndex = 6;
            radioButtonOnlyLoggedOn.TabStop = true;
            radioButtonOnlyLoggedOn.Text = "Run only when the user is logged on";
            radioButtonOnlyLoggedOn.UseVisualStyleBackColor = true;
            // 
            // checkBoxTaskEnabled
            // 
            checkBoxTaskEnabled.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
            checkBoxTaskEnabled.AutoSize = true;
            checkBoxTaskEnabled.Location = new Point(3, 3);
            checkBoxTaskEnabled.Name = "checkBoxTaskEnabled";
            checkBoxTaskEnabled.Size = new Size(65, 20);
            checkBoxTaskEnabled.TabIndex = 5;
            checkBoxTaskEnabled.Text = "Enabled";
            checkBoxTaskEnabled.UseVisualStyleBackColor = true;
            // 
            // groupBoxParameters
            // 
            groupBoxParameters.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            groupBoxParameters.Controls.Add(panelZipParameters);
            groupBoxParameters.Controls.Add(panelCopyParameters);
            groupBoxParameters.Controls.Add(tableLayoutPanel8);
            groupBoxParameters.Controls.Add(panelSyncParameters);
            groupBoxParameters.Location = new Point(6, 39);
            groupBoxParameters.Name = "groupBoxParameters";
            groupBoxParameters.Size = new Size(644, 154);
            groupBoxParameters.TabIndex = 4;
            groupBoxParameters.TabStop = false;
            groupBoxParameters.Text = "Parameters";
            // 
            // panelZipParameters
            // 
            panelZipParameters.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            panelZipParameters.Controls.Add(tableLayoutPanel10);
            panelZipParameters.Controls.Add(tableLayoutPanel11);
            panelZipParameters.Location = new Point(0, 19);
            panelZipParameters.Name = "panelZipParameters";
            panelZipParameters.Size = new Size(638, 103);
            panelZipParameters.TabIndex = 3;
            panelZipParameters.Visible = false;
            // 
            // tableLayoutPanel10
            // 
            tableLayoutPanel10.ColumnCount = 2;
            tableLayoutPanel10.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel10.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel10.Controls.Add(buttonZipParameters, 0, 0);
            tableLayoutPanel10.Location = new Point(6, 76);
            tableLayoutPanel10.Name = "tableLayoutPanel10";
            tableLayoutPanel10.RowCount = 1;
            tableLayoutPanel10.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel10.Size = new Size(621, 28);
            tableLayoutPanel10.TabIndex = 4;
            // 
            // buttonZipParameters
            // 
            buttonZipParameters.AutoSize = true;
            buttonZipParameters.Location = new Point(3, 3);
            buttonZipParameters.Name = "buttonZipParameters";
            buttonZipParameters.Size = new Size(129, 22);
            buttonZipParameters.TabIndex = 11;
            buttonZipParameters.Text = "Zip paramaters...";
            buttonZipParameters.UseVisualStyleBackColor = true;
            buttonZipParameters.Click += buttonZipParameters_Click;
            // 
            // tableLayoutPanel11
            // 
            tableLayoutPanel11.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            tableLayoutPanel11.ColumnCount = 4;
            tableLayoutPanel11.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel11.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel11.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel11.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel11.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20f));
            tableLayoutPanel11.Controls.Add(menuButtonDestinationZip, 1, 1);
            tableLayoutPanel11.Controls.Add(menuButtonSourceZip, 1, 0);
            tableLayoutPanel11.Controls.Add(labelDestinationZip, 0, 1);
            tableLayoutPanel11.Controls.Add(labelSourceZip, 0, 0);
            tableLayoutPanel11.Controls.Add(buttonBrowseSourceZip, 3, 0);
            tableLayoutPanel11.Controls.Add(textBoxSourceZip, 2, 0);
            tableLayoutPanel11.Controls.Add(buttonBrowseDestinationZip, 3, 1);
            tableLayoutPanel11.Controls.Add(textBoxDestinationZip, 2, 1);
            tableLayoutPanel11.Location = new Point(6, 3);
            tableLayoutPanel11.Name = "tableLayoutPanel11";
            tableLayoutPanel11.RowCount = 2;
            tableLayoutPanel11.RowStyles.Add(new RowStyle());
            tableLayoutPanel11.RowStyles.Add(new RowStyle());
            tableLayoutPanel11.Size = new Size(619, 67);
            tableLayoutPanel11.TabIndex = 2;
            // 
            // menuButtonDestinationZip
            // 
            menuButtonDestinationZip.AutoEllipsis = true;
            menuButtonDestinationZip.ImageAlign = ContentAlignment.TopLeft;
            menuButtonDestinationZip.Location = new Point(72, 36);
            menuButtonDestinationZip.Name = "menuButtonDestinationZip";
            menuButtonDestinationZip.Size = new Size(140, 25);
            menuButtonDestinationZip.TabIndex = 12;
            menuButtonDestinationZip.Text = "menuButton1";
            menuButtonDestinationZip.TextAlign = ContentAlignment.TopLeft;
            menuButtonDestinationZip.TextImageRelation = TextImageRelation.ImageBeforeText;
            menuButtonDestinationZip.UseVisualStyleBackColor = true;
            // 
            // menuButtonSourceZip
            // 
            menuButtonSourceZip.AutoEllipsis = true;
            menuButtonSourceZip.ImageAlign = ContentAlignment.TopLeft;
            menuButtonSourceZip.Location = new Point(72, 3);
            menuButtonSourceZip.Name = "menuButtonSourceZip";
            menuButtonSourceZip.Size = new Size(140, 25);
            menuButtonSourceZip.TabIndex = 13;
            menuButtonSourceZip.Text = "menuButton1";
            menuButtonSourceZip.TextAlign = ContentAlignment.TopLeft;
            menuButtonSourceZip.TextImageRelation = TextImageRelation.ImageBeforeText;
            menuButtonSourceZip.UseVisualStyleBackColor = true;
            // 
            // labelDestinationZip
            // 
            labelDestinationZip.Anchor = AnchorStyles.Left;
            labelDestinationZip.AutoSize = true;
            labelDestinationZip.Location = new Point(3, 43);
            labelDestinationZip.Name = "labelDestinationZip";
            labelDestinationZip.Size = new Size(63, 13);
            labelDestinationZip.TabIndex = 5;
            labelDestinationZip.Text = "Destination:";
            // 
            // labelSourceZip
            // 
            labelSourceZip.Anchor = AnchorStyles.Left;
            labelSourceZip.AutoSize = true;
            labelSourceZip.Location = new Point(3, 10);
            labelSourceZip.Name = "labelSourceZip";
            labelSourceZip.Size = new Size(44, 13);
            labelSourceZip.TabIndex = 1;
            labelSourceZip.Text = "Source:";
            // 
            // buttonBrowseSourceZip
            // 
            buttonBrowseSourceZip.Anchor = AnchorStyles.Left;
            buttonBrowseSourceZip.AutoSize = true;
            buttonBrowseSourceZip.Location = new Point(540, 3);
            buttonBrowseSourceZip.Name = "buttonBrowseSourceZip";
            buttonBrowseSourceZip.Size = new Size(76, 27);
            buttonBrowseSourceZip.TabIndex = 4;
            buttonBrowseSourceZip.Text = "Browse...";
            buttonBrowseSourceZip.UseVisualStyleBackColor = true;
            buttonBrowseSourceZip.Click += buttonBrowseSource_Click;
            // 
            // textBoxSourceZip
            // 
            textBoxSourceZip.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
            textBoxSourceZip.Location = new Point(218, 6);
            textBoxSourceZip.Name = "textBoxSourceZip";
            textBoxSourceZip.ReadOnly = true;
            textBoxSourceZip.Size = new Size(316, 20);
            textBoxSourceZip.TabIndex = 3;
            // 
            // buttonBrowseDestinationZip
            // 
            buttonBrowseDestinationZip.Anchor = AnchorStyles.Left;
            buttonBrowseDestinationZip.AutoSize = true;
            buttonBrowseDestinationZip.Location = new Point(540, 36);
            buttonBrowseDestinationZip.Name = "buttonBrowseDestinationZip";
            buttonBrowseDestinationZip.Size = new Size(76, 27);
            buttonBrowseDestinationZip.TabIndex = 8;
            buttonBrowseDestinationZip.Text = "Browse...";
            buttonBrowseDestinationZip.UseVisualStyleBackColor = true;
            buttonBrowseDestinationZip.Click += buttonBrowseDestination_Click;
            // 
            // textBoxDestinationZip
            // 
            textBoxDestinationZip.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
            textBoxDestinationZip.Location = new Point(218, 40);
            textBoxDestinationZip.Name = "textBoxDestinationZip";
            textBoxDestinationZip.ReadOnly = true;
            textBoxDestinationZip.Size = new Size(316, 20);
            textBoxDestinationZip.TabIndex = 7;
            // 
            // panelCopyParameters
            // 
            panelCopyParameters.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            panelCopyParameters.Controls.Add(tableLayoutPanel9);
            panelCopyParameters.Controls.Add(tableLayoutPanel2);
            panelCopyParameters.Location = new Point(0, 19);
            panelCopyParameters.Name = "panelCopyParameters";
            panelCopyParameters.Size = new Size(638, 103);
            panelCopyParameters.TabIndex = 0;
            // 
            // tableLayoutPanel9
            // 
            tableLayoutPanel9.ColumnCount = 2;
            tableLayoutPanel9.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel9.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel9.Controls.Add(checkBoxEncrypt, 1, 0);
            tableLayoutPanel9.Controls.Add(checkBoxOverwrite, 0, 0);
            tableLayoutPanel9.Location = new Point(6, 76);
            tableLayoutPanel9.Name = "tableLayoutPanel9";
            tableLayoutPanel9.RowCount = 1;
            tableLayoutPanel9.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel9.Size = new Size(621, 24);
            tableLayoutPanel9.TabIndex = 4;
            // 
            // checkBoxEncrypt
            // 
            checkBoxEncrypt.AutoSize = true;
            checkBoxEncrypt.Location = new Point(141, 3);
            checkBoxEncrypt.Name = "checkBoxEncrypt";
            checkBoxEncrypt.Size = new Size(104, 17);
            checkBoxEncrypt.TabIndex = 4;
            checkBoxEncrypt.Text = "Encrypt Uploads";
            checkBoxEncrypt.UseVisualStyleBackColor = true;
            // 
            // checkBoxOverwrite
            // 
            checkBoxOverwrite.AutoSize = true;
            checkBoxOverwrite.Location = new Point(3, 3);
            checkBoxOverwrite.Name = "checkBoxOverwrite";
            checkBoxOverwrite.Size = new Size(132, 17);
            checkBoxOverwrite.TabIndex = 3;
            checkBoxOverwrite.Text = "Overwrite file if it exists";
            checkBoxOverwrite.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            tableLayoutPanel2.ColumnCount = 4;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20f));
            tableLayoutPanel2.Controls.Add(menuButtonDestination, 1, 1);
            tableLayoutPanel2.Controls.Add(menuButtonSource, 1, 0);
            tableLayoutPanel2.Controls.Add(labelDestination, 0, 1);
            tableLayoutPanel2.Controls.Add(labelSource, 0, 0);
            tableLayoutPanel2.Controls.Add(buttonBrowseSource, 3, 0);
            tableLayoutPanel2.Controls.Add(textBoxSourcePath, 2, 0);
            tableLayoutPanel2.Controls.Add(buttonBrowseDestination, 3, 1);
            tableLayoutPanel2.Controls.Add(textBoxDestinationPath, 2, 1);
            tableLayoutPanel2.Location = new Point(6, 3);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 2;
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.Size = new Size(619, 67);
            tableLayoutPanel2.TabIndex = 2;
            // 
            // menuButtonDestination
            // 
            menuButtonDestination.AutoEllipsis = true;
            menuButtonDestination.ImageAlign = ContentAlignment.TopLeft;
            menuButtonDestination.Location = new Point(72, 36);
            menuButtonDestination.Name = "menuButtonDestination";
            menuButtonDestination.Size = new Size(140, 25);
            menuButtonDestination.TabIndex = 12;
            menuButtonDestination.Text = "menuButton1";
            menuButtonDestination.TextAlign = ContentAlignment.TopLeft;
            menuButtonDestination.TextImageRelation = TextImageRelation.ImageBeforeText;
            menuButtonDestination.UseVisualStyleBackColor = true;
            // 
            // menuButtonSource
            // 
            menuButtonSource.AutoEllipsis = true;
            menuButtonSource.ImageAlign = ContentAlignment.TopLeft;
            menuButtonSource.Location = new Point(72, 3);
            menuButtonSource.Name = "menuButtonSource";
            menuButtonSource.Size = new Size(140, 25);
            menuButtonSource.TabIndex = 13;
            menuButtonSource.Text = "menuButton1";
            menuButtonSource.TextAlign = ContentAlignment.TopLeft;
            menuButtonSource.TextImageRelation = TextImageRelation.ImageBeforeText;
            menuButtonSource.UseVisualStyleBackColor = true;
            // 
            // labelDestination
            // 
            labelDestination.Anchor = AnchorStyles.Left;
            labelDestination.AutoSize = true;
            labelDestination.Location = new Point(3, 43);
            labelDestination.Name = "labelDestination";
            labelDestination.Size = new Size(63, 13);
            labelDestination.TabIndex = 5;
            labelDestination.Text = "Destination:";
            // 
            // labelSource
            // 
            labelSource.Anchor = AnchorStyles.Left;
            labelSource.AutoSize = true;
            labelSource.Location = new Point(3, 10);
            labelSource.Name = "labelSource";
            labelSource.Size = new Size(44, 13);
            labelSource.TabIndex = 1;
            labelSource.Text = "Source:";
            // 
            // buttonBrowseSource
            // 
            buttonBrowseSource.Anchor = AnchorStyles.Left;
            buttonBrowseSource.AutoSize = true;
            buttonBrowseSource.Location = new Point(540, 3);
            buttonBrowseSource.Name = "buttonBrowseSource";
            buttonBrowseSource.Size = new Size(76, 27);
            buttonBrowseSource.TabIndex = 4;
            buttonBrowseSource.Text = "Browse...";
            buttonBrowseSource.UseVisualStyleBackColor = true;
            buttonBrowseSource.Click += buttonBrowseSource_Click;
            // 
            // textBoxSourcePath
            // 
            textBoxSourcePath.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
            textBoxSourcePath.Location = new Point(218, 6);
            textBoxSourcePath.Name = "textBoxSourcePath";
            textBoxSourcePath.ReadOnly = true;
            textBoxSourcePath.Size = new Size(316, 20);
            textBoxSourcePath.TabIndex = 3;
            // 
            // buttonBrowseDestination
            // 
            buttonBrowseDestination.Anchor = AnchorStyles.Left;
            buttonBrowseDestination.AutoSize = true;
            buttonBrowseDestination.Location = new Point(540, 36);
            buttonBrowseDestination.Name = "buttonBrowseDestination";
            buttonBrowseDestination.Size = new Size(76, 27);
            buttonBrowseDestination.TabIndex = 8;
            buttonBrowseDestination.Text = "Browse...";
            buttonBrowseDestination.UseVisualStyleBackColor = true;
            buttonBrowseDestination.Click += buttonBrowseDestination_Click;
            // 
            // textBoxDestinationPath
            // 
            textBoxDestinationPath.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
            textBoxDestinationPath.Location = new Point(218, 40);
            textBoxDestinationPath.Name = "textBoxDestinationPath";
            textBoxDestinationPath.ReadOnly = true;
            textBoxDestinationPath.Size = new Size(316, 20);
            textBoxDestinationPath.TabIndex = 7;
            // 
            // tableLayoutPanel8
            // 
            tableLayoutPanel8.ColumnCount = 2;
            tableLayoutPanel8.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel8.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel8.Controls.Add(buttonEditBandwidth, 1, 0);
            tableLayoutPanel8.Controls.Add(checkBoxLimitBandWidth, 0, 0);
            tableLayoutPanel8.Location = new Point(6, 124);
            tableLayoutPanel8.Name = "tableLayoutPanel8";
            tableLayoutPanel8.RowCount = 1;
            tableLayoutPanel8.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel8.Size = new Size(623, 29);
            tableLayoutPanel8.TabIndex = 2;
            // 
            // buttonEditBandwidth
            // 
            buttonEditBandwidth.Location = new Point(141, 3);
            buttonEditBandwidth.Name = "buttonEditBandwidth";
            buttonEditBandwidth.Size = new Size(75, 23);
            buttonEditBandwidth.TabIndex = 10;
            buttonEditBandwidth.Text = "Edit...";
            buttonEditBandwidth.UseVisualStyleBackColor = true;
            buttonEditBandwidth.Click += buttonEditBandwidth_Click;
            // 
            // checkBoxLimitBandWidth
            // 
            checkBoxLimitBandWidth.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
            checkBoxLimitBandWidth.AutoSize = true;
            checkBoxLimitBandWidth.Location = new Point(3, 3);
            checkBoxLimitBandWidth.Name = "checkBoxLimitBandWidth";
            checkBoxLimitBandWidth.Size = new Size(132, 23);
            checkBoxLimitBandWidth.TabIndex = 0;
            checkBoxLimitBandWidth.Text = "Enable Bandwidth limit";
            checkBoxLimitBandWidth.UseVisualStyleBackColor = true;
            // 
            // panelSyncParameters
            // 
            panelSyncParameters.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            panelSyncParameters.Controls.Add(tableLayoutPanel6);
            panelSyncParameters.Controls.Add(checkBoxSaveReport);
            panelSyncParameters.Controls.Add(tableLayoutPanel3);
            panelSyncParameters.Location = new Point(0, 19);
            panelSyncParameters.Name = "panelSyncParameters";
            panelSyncParameters.Size = new Size(641, 108);
            panelSyncParameters.TabIndex = 1;
            panelSyncParameters.Visible = false;
            // 
            // tableLayoutPanel6
            // 
            tableLayoutPanel6.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            tableLayoutPanel6.ColumnCount = 3;
            tableLayoutPanel6.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel6.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel6.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel6.Controls.Add(buttonBrowseReportFile, 0, 0);
            tableLayoutPanel6.Controls.Add(textBoxReportFile, 0, 0);
            tableLayoutPanel6.Controls.Add(labelReportFile, 0, 0);
            tableLayoutPanel6.Location = new Point(3, 65);
            tableLayoutPanel6.Name = "tableLayoutPanel6";
            tableLayoutPanel6.RowCount = 1;
            tableLayoutPanel6.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel6.Size = new Size(627, 35);
            tableLayoutPanel6.TabIndex = 3;
            // 
            // buttonBrowseReportFile
            // 
            buttonBrowseReportFile.Anchor = AnchorStyles.Left;
            buttonBrowseReportFile.AutoSize = true;
            buttonBrowseReportFile.Location = new Point(548, 4);
            buttonBrowseReportFile.Name = "buttonBrowseReportFile";
            buttonBrowseReportFile.Size = new Size(76, 27);
            buttonBrowseReportFile.TabIndex = 5;
            buttonBrowseReportFile.Text = "Browse...";
            buttonBrowseReportFile.UseVisualStyleBackColor = true;
            buttonBrowseReportFile.Click += buttonBrowseReportFile_Click;
            // 
            // textBoxReportFile
            // 
            textBoxReportFile.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
            textBoxReportFile.Location = new Point(67, 7);
            textBoxReportFile.Name = "textBoxReportFile";
            textBoxReportFile.Size = new Size(475, 20);
            textBoxReportFile.TabIndex = 4;
            // 
            // labelReportFile
            // 
            labelReportFile.Anchor = AnchorStyles.Left;
            labelReportFile.AutoSize = true;
            labelReportFile.Location = new Point(3, 11);
            labelReportFile.Name = "labelReportFile";
            labelReportFile.Size = new Size(58, 13);
            labelReportFile.TabIndex = 2;
            labelReportFile.Text = "Report file:";
            // 
            // checkBoxSaveReport
            // 
            checkBoxSaveReport.AutoSize = true;
            checkBoxSaveReport.Location = new Point(6, 45);
            checkBoxSaveReport.Name = "checkBoxSaveReport";
            checkBoxSaveReport.Size = new Size(166, 17);
            checkBoxSaveReport.TabIndex = 2;
            checkBoxSaveReport.Text = "Save a synchronization report";
            checkBoxSaveReport.UseVisualStyleBackColor = true;
            checkBoxSaveReport.CheckedChanged += checkBoxSaveReport_CheckedChanged;
            // 
            // tableLayoutPanel3
            // 
            tableLayoutPanel3.ColumnCount = 3;
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel3.Controls.Add(buttonBrowseSync, 0, 0);
            tableLayoutPanel3.Controls.Add(textBoxSync, 0, 0);
            tableLayoutPanel3.Controls.Add(labelSynchronization, 0, 0);
            tableLayoutPanel3.Location = new Point(3, 3);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 1;
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel3.Size = new Size(548, 35);
            tableLayoutPanel3.TabIndex = 1;
            // 
            // buttonBrowseSync
            // 
            buttonBrowseSync.Anchor = AnchorStyles.Left;
            buttonBrowseSync.AutoSize = true;
            buttonBrowseSync.Location = new Point(469, 4);
            buttonBrowseSync.Name = "buttonBrowseSync";
            buttonBrowseSync.Size = new Size(76, 27);
            buttonBrowseSync.TabIndex = 5;
            buttonBrowseSync.Text = "Browse...";
            buttonBrowseSync.UseVisualStyleBackColor = true;
            buttonBrowseSync.Click += buttonBrowseSync_Click;
            // 
            // textBoxSync
            // 
            textBoxSync.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
            textBoxSync.Location = new Point(94, 7);
            textBoxSync.Name = "textBoxSync";
            textBoxSync.ReadOnly = true;
            textBoxSync.Size = new Size(369, 20);
            textBoxSync.TabIndex = 4;
            // 
            // labelSynchronization
            // 
            labelSynchronization.Anchor = AnchorStyles.Left;
            labelSynchronization.AutoSize = true;
            labelSynchronization.Location = new Point(3, 11);
            labelSynchronization.Name = "labelSynchronization";
            labelSynchronization.Size = new Size(85, 13);
            labelSynchronization.TabIndex = 2;
            labelSynchronization.Text = "Synchronization:";
            // 
            // tabPageStatus
            // 
            tabPageStatus.Controls.Add(labelLastLogLines);
            tabPageStatus.Controls.Add(buttonOpenLogFile);
            tabPageStatus.Controls.Add(richTextBoxLog);
            tabPageStatus.Controls.Add(tableLayoutPanel5);
            tabPageStatus.Location = new Point(4, 22);
            tabPageStatus.Name = "tabPageStatus";
            tabPageStatus.Padding = new Padding(3);
            tabPageStatus.Size = new Size(660, 510);
            tabPageStatus.TabIndex = 1;
            tabPageStatus.Text = "Status";
            tabPageStatus.UseVisualStyleBackColor = true;
            // 
            // labelLastLogLines
            // 
            labelLastLogLines.AutoSize = true;
            labelLastLogLines.Location = new Point(6, 78);
            labelLastLogLines.Name = "labelLastLogLines";
            labelLastLogLines.Size = new Size(76, 13);
            labelLastLogLines.TabIndex = 3;
            labelLastLogLines.Text = "Last Log Lines";
            // 
            // buttonOpenLogFile
            // 
            buttonOpenLogFile.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
            buttonOpenLogFile.AutoSize = true;
            buttonOpenLogFile.Location = new Point(6, 432);
            buttonOpenLogFile.Name = "buttonOpenLogFile";
            buttonOpenLogFile.Size = new Size(98, 27);
            buttonOpenLogFile.TabIndex = 2;
            buttonOpenLogFile.Text = "Open log file";
            buttonOpenLogFile.UseVisualStyleBackColor = true;
            buttonOpenLogFile.Click += buttonOpenLogFile_Click;
            // 
            // richTextBoxLog
            // 
            richTextBoxLog.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            richTextBoxLog.BorderStyle = BorderStyle.None;
            richTextBoxLog.Location = new Point(6, 105);
            richTextBoxLog.Name = "richTextBoxLog";
            richTextBoxLog.Size = new Size(639, 325);
            richTextBoxLog.TabIndex = 1;
            richTextBoxLog.Text = "";
            richTextBoxLog.WordWrap = false;
            // 
            // tableLayoutPanel5
            // 
            tableLayoutPanel5.ColumnCount = 2;
            tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel5.Controls.Add(labelNextExecutionTime, 0, 1);
            tableLayoutPanel5.Controls.Add(labelLastExecutionTime, 0, 0);
            tableLayoutPanel5.Controls.Add(textBoxLastExecutionTime, 1, 0);
            tableLayoutPanel5.Controls.Add(textBoxNextExecutionTime, 1, 1);
            tableLayoutPanel5.Location = new Point(6, 6);
            tableLayoutPanel5.Name = "tableLayoutPanel5";
            tableLayoutPanel5.RowCount = 2;
            tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            tableLayoutPanel5.Size = new Size(336, 65);
            tableLayoutPanel5.TabIndex = 0;
            // 
            // labelNextExecutionTime
            // 
            labelNextExecutionTime.Anchor = AnchorStyles.Left;
            labelNextExecutionTime.AutoSize = true;
            labelNextExecutionTime.Location = new Point(3, 42);
            labelNextExecutionTime.Name = "labelNextExecutionTime";
            labelNextExecutionTime.Size = new Size(103, 13);
            labelNextExecutionTime.TabIndex = 3;
            labelNextExecutionTime.Text = "Next execution time:";
            // 
            // labelLastExecutionTime
            // 
            labelLastExecutionTime.Anchor = AnchorStyles.Left;
            labelLastExecutionTime.AutoSize = true;
            labelLastExecutionTime.Location = new Point(3, 9);
            labelLastExecutionTime.Name = "labelLastExecutionTime";
            labelLastExecutionTime.Size = new Size(102, 13);
            labelLastExecutionTime.TabIndex = 2;
            labelLastExecutionTime.Text = "Last Execution time:";
            // 
            // textBoxLastExecutionTime
            // 
            textBoxLastExecutionTime.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
            textBoxLastExecutionTime.Location = new Point(112, 6);
            textBoxLastExecutionTime.Name = "textBoxLastExecutionTime";
            textBoxLastExecutionTime.ReadOnly = true;
            textBoxLastExecutionTime.Size = new Size(221, 20);
            textBoxLastExecutionTime.TabIndex = 4;
            // 
            // textBoxNextExecutionTime
            // 
            textBoxNextExecutionTime.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
            textBoxNextExecutionTime.Location = new Point(112, 38);
            textBoxNextExecutionTime.Name = "textBoxNextExecutionTime";
            textBoxNextExecutionTime.ReadOnly = true;
            textBoxNextExecutionTime.Size = new Size(221, 20);
            textBoxNextExecutionTime.TabIndex = 5;
            // 
            // tableLayoutPanel12
            // 
            tableLayoutPanel12.ColumnCount = 4;
            tableLayoutPanel12.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel12.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20f));
            tableLayoutPanel12.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel12.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel12.Controls.Add(comboBoxTaskPriority, 3, 0);
            tableLayoutPanel12.Controls.Add(labelTaskPriority, 2, 0);
            tableLayoutPanel12.Controls.Add(checkBoxTaskEnabled, 0, 0);
            tableLayoutPanel12.Location = new Point(6, 313);
            tableLayoutPanel12.Name = "tableLayoutPanel12";
            tableLayoutPanel12.RowCount = 1;
            tableLayoutPanel12.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel12.Size = new Size(648, 26);
            tableLayoutPanel12.TabIndex = 9;
            // 
            // labelTaskPriority
            // 
            labelTaskPriority.Anchor = AnchorStyles.Left;
            labelTaskPriority.AutoSize = true;
            labelTaskPriority.Location = new Point(94, 6);
            labelTaskPriority.Name = "labelTaskPriority";
            labelTaskPriority.Size = new Size(67, 13);
            labelTaskPriority.TabIndex = 6;
            labelTaskPriority.Text = "Task priority:";
            // 
            // comboBoxTaskPriority
            // 
            comboBoxTaskPriority.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
            comboBoxTaskPriority.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxTaskPriority.FormattingEnabled = true;
            comboBoxTaskPriority.Items.AddRange(new object[2] { "Copy file", "Run synchronization" });
            comboBoxTaskPriority.Location = new Point(167, 3);
            comboBoxTaskPriority.Name = "comboBoxTaskPriority";
            comboBoxTaskPriority.Size = new Size(173, 21);
            comboBoxTaskPriority.TabIndex = 7;
            // 
            // ScheduledTaskControl
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tabControl2);
            Name = "SchedulledTaskControl";
            Size = new Size(668, 536);
            tableLayoutPanel1.ResumeLayout(performLayout: false);
            tableLayoutPanel1.PerformLayout();
            groupBoxSchedule.ResumeLayout(performLayout: false);
            groupBoxSchedule.PerformLayout();
            groupBoxLog.ResumeLayout(performLayout: false);
            groupBoxLog.PerformLayout();
            tableLayoutPanel4.ResumeLayout(performLayout: false);
            tableLayoutPanel4.PerformLayout();
            tabControl2.ResumeLayout(performLayout: false);
            tabPageConfiguration.ResumeLayout(performLayout: false);
            tabPageConfiguration.PerformLayout();
            tableLayoutPanel7.ResumeLayout(performLayout: false);
            tableLayoutPanel7.PerformLayout();
            groupBoxParameters.ResumeLayout(performLayout: false);
            panelZipParameters.ResumeLayout(performLayout: false);
            tableLayoutPanel10.ResumeLayout(performLayout: false);
            tableLayoutPanel10.PerformLayout();
            tableLayoutPanel11.ResumeLayout(performLayout: false);
            tableLayoutPanel11.PerformLayout();
            panelCopyParameters.ResumeLayout(performLayout: false);
            tableLayoutPanel9.ResumeLayout(performLayout: false);
            tableLayoutPanel9.PerformLayout();
            tableLayoutPanel2.ResumeLayout(performLayout: false);
            tableLayoutPanel2.PerformLayout();
            tableLayoutPanel8.ResumeLayout(performLayout: false);
            tableLayoutPanel8.PerformLayout();
            panelSyncParameters.ResumeLayout(performLayout: false);
            panelSyncParameters.PerformLayout();
            tableLayoutPanel6.ResumeLayout(performLayout: false);
            tableLayoutPanel6.PerformLayout();
            tableLayoutPanel3.ResumeLayout(performLayout: false);
            tableLayoutPanel3.PerformLayout();
            tabPageStatus.ResumeLayout(performLayout: false);
            tabPageStatus.PerformLayout();
            tableLayoutPanel5.ResumeLayout(performLayout: false);
            tableLayoutPanel5.PerformLayout();
            tableLayoutPanel12.ResumeLayout(performLayout: false);
            tableLayoutPanel12.PerformLayout();
            ResumeLayout(performLayout: false);
        }
    }
}
