/*
 * Edits a single scheduled task in a Windows Forms control. LoadTask copies the task's settings
 * into the controls and keeps the task object in SchedulledTaskBackup. SaveToTask later writes the
 * controls back onto that same object and returns the result of its Save. The schedule and
 * pre-command dialogs instead write straight onto the held task as soon as they are confirmed. Two
 * account menus store the chosen account id in each MenuButton's Tag, with 0 meaning the local
 * computer, and BrowsePath uses that id to pick a local or cloud browser. Call order matters: the
 * constructor builds the menus that LoadTask selects from, and LoadTask must run before SaveToTask
 * or any edit button, since they all dereference the held task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32.TaskScheduler;
using CloudClient;
using System.Diagnostics;
using System.Globalization;
using Initialization;
using CloudClient.Forms;
using CloudClient.Model;
using CloudClient.Platform;

namespace CloudClient.TaskScheduler.Editor
{
	internal class TaskScheduleControl : UserControl
	{
		/// <summary>
		/// The task passed to LoadTask. SaveToTask, the trigger dialog and the pre-command dialog
		/// all write onto this object, and it stays null until the first LoadTask.
		/// </summary>
		private ScheduledTask SchedulledTaskBackup;
		/// <summary>
		/// The task name that UpdateLogFileName last put into the default log file name. It starts
		/// null, which string.Format turns into an empty string, so the first recognised pattern is
		/// "ScheduledTasksLog-{DATE}-.txt".
		/// </summary>
		private string lastLogFileNameAppended;
		/// <summary>
		/// Same role as lastLogFileNameAppended, but for the report file name built by
		/// UpdateReportFileName.
		/// </summary>
		private string lastReportFileNameAppended;
		private IContainer components;
		private TableLayoutPanel tableLayoutPanel1;
		private Label labelOperation;
		private ComboBox comboBoxOperation;
		private GroupBox groupBoxSchedule;
		private Button buttonEditSchedule;
		private TextBox textBoxSchedule;
		private GroupBox groupBoxLog;
		private TableLayoutPanel tableLayoutPanel4;
		private Button buttonBrowseLog;
		private TextBox textBoxLogLocation;
		private Label labelLogLocation;
		private CheckBox checkBoxEnableLog;
		private TabControl tabControl2;
		private TabPage tabPageConfiguration;
		private TabPage tabPageStatus;
		private Button buttonOpenLogFile;
		private RichTextBox richTextBoxLog;
		private TableLayoutPanel tableLayoutPanel5;
		private Label labelNextExecutionTime;
		private Label labelLastExecutionTime;
		private TextBox textBoxLastExecutionTime;
		private TextBox textBoxNextExecutionTime;
		private GroupBox groupBoxParameters;
		private Panel panelSyncParameters;
		private TableLayoutPanel tableLayoutPanel3;
		private Button buttonBrowseSync;
		private TextBox textBoxSync;
		private Label labelSynchronization;
		private Panel panelCopyParameters;
		private CheckBox checkBoxOverwrite;
		private TableLayoutPanel tableLayoutPanel2;
		private Label labelDestination;
		private Label labelSource;
		private Button buttonBrowseSource;
		private TextBox textBoxSourcePath;
		private Button buttonBrowseDestination;
		private TextBox textBoxDestinationPath;
		private Label labelName;
		private TextBox textBoxName;
		private MenuButton menuButtonDestination;
		private MenuButton menuButtonSource;
		private CheckBox checkBoxTaskEnabled;
		private Label labelLastLogLines;
		private RadioButton radioButtonNotLoggedOn;
		private RadioButton radioButtonOnlyLoggedOn;
		private Label labelDateInName;
		private TableLayoutPanel tableLayoutPanel6;
		private Button buttonBrowseReportFile;
		private TextBox textBoxReportFile;
		private Label labelReportFile;
		private CheckBox checkBoxSaveReport;
		private TableLayoutPanel tableLayoutPanel7;
		private Label labelRunSysCommand;
		private TextBox textBoxRunSysCommand;
		private Button buttonEditSysCommand;

		public TaskScheduleControl()
		{
			global::Initialization.StartupHelper.EnsureInitialized();
			this.InitializeComponent();
			this.LocalizeControls();
			// Binds the operation list, replacing the designer's placeholder items before any task
			// is loaded.
			this.InitOperations();
			this.menuButtonSource.Menu = new ContextMenuStrip();
			// The menu's Tag points back to its button, so AccountMenuItem_Click can find which
			// button a clicked item belongs to through item.Owner.Tag.
			this.menuButtonSource.Menu.Tag = menuButtonSource;
			IconHelper.ApplyMenuStyle(this.menuButtonSource.Menu);
			this.PopulateAccountMenu(this.menuButtonSource.Menu);
			this.menuButtonDestination.Menu = new ContextMenuStrip();
			this.menuButtonDestination.Menu.Tag = menuButtonDestination;
			IconHelper.ApplyMenuStyle(this.menuButtonDestination.Menu);
			this.PopulateAccountMenu(this.menuButtonDestination.Menu);
		}

		private void LocalizeControls()
		{
			this.tabPageConfiguration.Text = Localizer.GetInstance().GetString("CONFIGURATION");
			this.tabPageStatus.Text = Localizer.GetInstance().GetString("STATUS");
			this.labelName.Text = Localizer.GetInstance().GetString("NAME") + ":";
			this.labelOperation.Text = Localizer.GetInstance().GetString("OPERATION") + ":";
			this.groupBoxParameters.Text = Localizer.GetInstance().GetString("PARAMETERS");
			this.groupBoxSchedule.Text = Localizer.GetInstance().GetString("SCHEDULE");
			this.labelSynchronization.Text = Localizer.GetInstance().GetString("SYNCHRONIZATION") + ":";
			this.labelSource.Text = Localizer.GetInstance().GetString("SOURCE") + ":";
			this.labelDestination.Text = Localizer.GetInstance().GetString("DESTINATION") + ":";
			this.buttonBrowseDestination.Text = Localizer.GetInstance().GetString("BROWSE") + "...";
			this.buttonBrowseSource.Text = Localizer.GetInstance().GetString("BROWSE") + "...";
			this.buttonBrowseSync.Text = Localizer.GetInstance().GetString("BROWSE") + "...";
			this.buttonBrowseLog.Text = Localizer.GetInstance().GetString("BROWSE") + "...";
			this.checkBoxOverwrite.Text = Localizer.GetInstance().GetString("OVERWRITEIFEXISTS");
			this.checkBoxTaskEnabled.Text = Localizer.GetInstance().GetString("ENABLED");
			this.buttonEditSchedule.Text = Localizer.GetInstance().GetString("EDIT") + "...";
			this.groupBoxLog.Text = Localizer.GetInstance().GetString("LOGTOFILE");
			this.checkBoxEnableLog.Text = Localizer.GetInstance().GetString("ENABLELOG");
			this.labelLogLocation.Text = Localizer.GetInstance().GetString("LOGFILE") + ":";
			this.labelLastExecutionTime.Text = Localizer.GetInstance().GetString("LASTEXECUTION") + ":";
			this.labelNextExecutionTime.Text = Localizer.GetInstance().GetString("NEXTEXECUTION") + ":";
			this.buttonOpenLogFile.Text = Localizer.GetInstance().GetString("OPENLOGFILE");
			this.labelLastLogLines.Text = Localizer.GetInstance().GetString("LASTLOGLINES") + ":";
			this.radioButtonNotLoggedOn.Text = Localizer.GetInstance().GetString("RUNNOTLOGGEDON") + " " + Localizer.GetInstance().GetString("PASSWORDREQUIRED");
			this.radioButtonOnlyLoggedOn.Text = Localizer.GetInstance().GetString("RUNONLYLOGGEDON");
			this.labelDateInName.Text = Localizer.GetInstance().GetString("DATEINNAME");
			this.checkBoxSaveReport.Text = Localizer.GetInstance().GetString("SAVESYNCREPORT");
			this.labelReportFile.Text = Localizer.GetInstance().GetString("REPORTFILE");
			this.buttonBrowseReportFile.Text = Localizer.GetInstance().GetString("BROWSE") + "...";
			this.labelRunSysCommand.Text = Localizer.GetInstance().GetString("RUNCOMMANDBEFORETASK") + ":";
			this.buttonEditSysCommand.Text = Localizer.GetInstance().GetString("EDIT") + "...";
		}

		/// <summary>
		/// Selects the item whose Tag equals the account id by running the click handler as if the
		/// user chose it. If no item matches, for example because the account was left out of the
		/// menu, it falls back to item 0, which is the local-computer entry with tag 0.
		/// </summary>
		private void SelectMenuItem(MenuButton button, uint tag)
		{
			foreach (ToolStripMenuItem toolStripMenuItem in button.Menu.Items)
			{
				if ((uint)toolStripMenuItem.Tag == tag)
				{
					// Passing null event args works because the handler reads only the sender.
					this.AccountMenuItem_Click(toolStripMenuItem, null);
					return;
				}
			}
			this.AccountMenuItem_Click(button.Menu.Items[0], null);
		}

		/// <summary>
		/// The menus are selected before the paths are filled in on purpose. Selecting a different
		/// account clears the matching path box, so reversing the order would wipe the paths just
		/// loaded.
		/// </summary>
		public void LoadTask(ScheduledTask task)
		{
			this.SelectMenuItem(this.menuButtonSource, task.GetSourceAccountId());
			this.SelectMenuItem(this.menuButtonDestination, task.GetDestinationAccountId());
			// Setting SelectedValue raises SelectedValueChanged, which shows the copy or the sync
			// parameter panel to match the operation.
			this.comboBoxOperation.SelectedValue = task.Operation;
			this.textBoxSourcePath.Text = task.GetSourcePath();
			this.textBoxDestinationPath.Text = task.GetDestinationPath();
			this.checkBoxEnableLog.Checked = task.EnableLog;
			// Overwrites any default path that checkBoxEnableLog_CheckedChanged may have inserted
			// when the previous line checked the box while the text was still empty.
			this.textBoxLogLocation.Text = task.GetLogFile();
			TextBox textBox = this.textBoxSchedule;
			Trigger trigger = task.Trigger;
			textBox.Text = ((trigger != null) ? trigger.ToString() : null);
			this.textBoxNextExecutionTime.Text = ScheduledTask.FormatTime(task.GetNextRunTime());
			this.textBoxLastExecutionTime.Text = ScheduledTask.FormatTime(task.GetLastRunTime());
			this.checkBoxOverwrite.Checked = task.GetOverwrite();
			// This raises textBoxName_TextChanged while the field still holds the previously
			// loaded task. On the first load that field is null, so no file name is rewritten.
			this.textBoxName.Text = task.Name;
			this.textBoxSync.Text = task.GetSyncName();
			this.checkBoxTaskEnabled.Checked = task.Enabled;
			this.radioButtonNotLoggedOn.Checked = task.GetRunWhenNotLoggedOn();
			this.radioButtonOnlyLoggedOn.Checked = !task.GetRunWhenNotLoggedOn();
			this.textBoxReportFile.Text = task.GetReportFile();
			// The report path is set first, so the checkbox handler inserts a default report file
			// only if this task has none and the box changes to checked.
			this.checkBoxSaveReport.Checked = task.GetSaveReport();
			// A pre-command beginning with "net use" is shown as a localized caption rather than
			// as raw text. Any other command is shown with doubled quotes collapsed, so that
			// ""run"" displays as "run"; a null command leaves the box empty.
			if (task.GetPreCommand() != null && task.GetPreCommand().StartsWith("net use"))
			{
				this.textBoxRunSysCommand.Text = Localizer.GetInstance().GetString("CONNECTNETWORKDRIVE");
			}
			else
			{
				this.textBoxRunSysCommand.Text = task.GetPreCommand()?.Replace("\"\"", "\"");
			}
			// Assigned only after all controls are filled, so the change handlers fired above
			// still see the old value.
			this.SchedulledTaskBackup = task;
			// Fills the status-tab preview from the log file. Any failure is swallowed so that
			// loading never fails because of the log.
			try
			{
				if (!string.IsNullOrEmpty(task.GetLogFile()))
				{
					// The {DATE} placeholder becomes today's date in the invariant culture. "yyy"
					// prints the full year, followed by a two-digit month and day, so only today's
					// log file is previewed.
					string text = task.GetLogFile().Replace("{DATE}", DateTime.Now.ToString("yyyMMdd", CultureInfo.InvariantCulture));
					if (File.Exists(text))
					{
						// FileShare.ReadWrite lets the file be read even while another process has
						// it open for writing.
						using (FileStream fileStream = File.Open(text, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
						{
							using (StreamReader streamReader = new StreamReader(fileStream))
							{
								// Takes 17 lines and shows them in the reverse of the order
								// ReadLastLines returns them.
								string[] lastLines = PathHelper.ReadLastLines(streamReader, 17);
								this.richTextBoxLog.Lines = Enumerable.ToArray<string>(Enumerable.Reverse<string>(lastLines));
							}
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Binding the dictionary through a BindingSource turns each entry into a KeyValuePair.
		/// Value is the text shown, and Key, a TaskOperation, is what SelectedValue returns to
		/// LoadTask and SaveToTask. The panel switch assumes Copy sits at index 0 and Synchronize
		/// at index 1, the order in which they are added here.
		/// </summary>
		private void InitOperations()
		{
			Dictionary<ScheduledTask.TaskOperation, string> source = new Dictionary<ScheduledTask.TaskOperation, string>();
			source.Add(ScheduledTask.TaskOperation.Copy, Localizer.GetInstance().GetString("COPY"));
			source.Add(ScheduledTask.TaskOperation.Synchronize, Localizer.GetInstance().GetString("SYNCHRONIZE"));
			this.comboBoxOperation.DataSource = new BindingSource(source, null);
			this.comboBoxOperation.DisplayMember = "Value";
			this.comboBoxOperation.ValueMember = "Key";
		}

		/// <summary>
		/// The trigger is replaced on the held task as soon as the dialog returns OK, before
		/// SaveToTask runs. Cancel leaves the trigger unchanged.
		/// </summary>
		private void buttonEditSchedule_Click(object sender, EventArgs e)
		{
			using (TriggerEditDialog triggerEditDialog = new TriggerEditDialog(this.SchedulledTaskBackup.Trigger, false))
			{
				if (DialogResult.OK == triggerEditDialog.ShowDialog())
				{
					this.SchedulledTaskBackup.Trigger = triggerEditDialog.Trigger;
					TextBox textBox = this.textBoxSchedule;
					Trigger trigger = this.SchedulledTaskBackup.Trigger;
					textBox.Text = ((trigger != null) ? trigger.ToString() : null);
				}
			}
		}

		private void comboBoxOperation_SelectedValueChanged(object sender, EventArgs e)
		{
			// Both panels sit at the same spot inside the parameters group, so exactly one is
			// visible. An index of -1 hides both.
			this.panelCopyParameters.Visible = (this.comboBoxOperation.SelectedIndex == 0);
			this.panelSyncParameters.Visible = (this.comboBoxOperation.SelectedIndex == 1);
		}

		/// <summary>
		/// An account id of 0 opens the local folder browser, which can also show files when
		/// allowFiles is true. Any other id is looked up and browsed with the cloud explorer. The
		/// method returns null on cancel or when the account is missing, and callers then keep the
		/// current text.
		/// </summary>
		private static string BrowsePath(uint accountId, string path, bool allowFiles)
		{
			string result;
			if (accountId == 0U)
			{
				FolderBrowser folderBrowser = new FolderBrowser
				{
					Description = (allowFiles ? Localizer.GetInstance().GetString("SELECTFILEORFOLDER") : Localizer.GetInstance().GetString("SELECTFOLDER"))
				};
				folderBrowser.SetNewStyle(true);
				folderBrowser.SetShowFiles(allowFiles);
				folderBrowser.SetShowEditBox(true);
				folderBrowser.SetShowFullPathInEditBox(true);
				folderBrowser.SetSelectedPath(path);
				folderBrowser.SetShowNewFolderButton(true);
				if (DialogResult.OK == folderBrowser.ShowDialog())
				{
					return folderBrowser.GetSelectedPath();
				}
				result = null;
			}
			else
			{
				// The lookup can return null when an id no longer matches any account, which leads
				// to the message below.
				Account account = AccountService.GetInstance().FindById(accountId);
				if (account != null)
				{
					using (FormCloudExplore formCloudExplore = new FormCloudExplore(account, path, allowFiles, true))
					{
						if (DialogResult.OK == formCloudExplore.ShowDialog())
						{
							result = formCloudExplore.SelectedItem.FullPath;
						}
						else
						{
							result = null;
						}
					}
				}
				else
				{
					MessageBox.Show("Account not found");
					result = null;
				}
			}
			return result;
		}

		private void buttonBrowseSource_Click(object sender, EventArgs e)
		{
			// The button's Tag holds an account id only after an item has been selected, which
			// LoadTask does through SelectMenuItem. The source may be a file or a folder, while
			// the destination below must be a folder.
			string text = TaskScheduleControl.BrowsePath((uint)this.menuButtonSource.Tag, this.textBoxSourcePath.Text, true);
			if (!string.IsNullOrEmpty(text))
			{
				this.textBoxSourcePath.Text = text;
			}
		}

		private void buttonBrowseDestination_Click(object sender, EventArgs e)
		{
			string text = TaskScheduleControl.BrowsePath((uint)this.menuButtonDestination.Tag, this.textBoxDestinationPath.Text, false);
			if (!string.IsNullOrEmpty(text))
			{
				this.textBoxDestinationPath.Text = text;
			}
		}

		/// <summary>
		/// Copies every editable control onto the held task and returns whatever its Save reports.
		/// The trigger and pre-command are not read here because their dialogs have already stored
		/// them on the task. Copy and sync fields are both written, whichever operation is
		/// selected.
		/// </summary>
		public bool SaveToTask()
		{
			this.SchedulledTaskBackup.SetSourcePath(this.textBoxSourcePath.Text);
			this.SchedulledTaskBackup.SetDestinationPath(this.textBoxDestinationPath.Text);
			this.SchedulledTaskBackup.SetSourceAccountId((uint)this.menuButtonSource.Tag);
			this.SchedulledTaskBackup.SetDestinationAccountId((uint)this.menuButtonDestination.Tag);
			this.SchedulledTaskBackup.Operation = (ScheduledTask.TaskOperation)this.comboBoxOperation.SelectedValue;
			this.SchedulledTaskBackup.EnableLog = this.checkBoxEnableLog.Checked;
			this.SchedulledTaskBackup.SetLogFile(this.textBoxLogLocation.Text);
			this.SchedulledTaskBackup.SetSaveReport(this.checkBoxSaveReport.Checked);
			this.SchedulledTaskBackup.SetReportFile(this.textBoxReportFile.Text);
			this.SchedulledTaskBackup.SetOverwrite(this.checkBoxOverwrite.Checked);
			this.SchedulledTaskBackup.Name = this.textBoxName.Text;
			this.SchedulledTaskBackup.SetSyncName(this.textBoxSync.Text);
			this.SchedulledTaskBackup.Enabled = this.checkBoxTaskEnabled.Checked;
			// Only the logged-on radio is read, because the two radios form one group and the
			// other is its complement.
			this.SchedulledTaskBackup.SetRunOnlyWhenLoggedOn(this.radioButtonOnlyLoggedOn.Checked);
			return this.SchedulledTaskBackup.Save();
		}

		private void buttonBrowseLog_Click(object sender, EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			try
			{
				// Turning off both existence checks lets the user name a log file that does not
				// exist yet. DefaultExt adds ".txt" when a name is typed without an extension.
				openFileDialog.CheckPathExists = false;
				openFileDialog.CheckFileExists = false;
				openFileDialog.DefaultExt = ".txt";
				openFileDialog.Multiselect = false;
				openFileDialog.FileName = this.textBoxLogLocation.Text;
				if (DialogResult.OK == openFileDialog.ShowDialog())
				{
					this.textBoxLogLocation.Text = openFileDialog.FileName;
				}
			}
			finally
			{
				IDisposable disposable = openFileDialog as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		/// <summary>
		/// Item 0 is always the local computer, tagged with a boxed uint 0 to match the (uint)
		/// casts elsewhere. An account is added only when AppHost resolves it to a cloud account,
		/// so ids that fail to resolve end up on item 0 through SelectMenuItem.
		/// </summary>
		private void PopulateAccountMenu(ContextMenuStrip menu)
		{
			ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem(NativeMethods.GetSpecialFolderName(Environment.SpecialFolder.MyComputer), FileIconResolver.GetInstance().GetIcon(".MYCOMPUTER", IconSize.Small).ToBitmap());
			toolStripMenuItem.Tag = 0U;
			toolStripMenuItem.Click += this.AccountMenuItem_Click;
			menu.Items.Add(toolStripMenuItem);
			foreach (Account account in AccountService.GetInstance().List)
			{
				CloudAccount cloudAccount = AppHost.GetInstance().GetCloudAccount(account.Provider, account.Name, account.DisplayName);
				if (cloudAccount != null)
				{
					ToolStripMenuItem toolStripMenuItem2 = new ToolStripMenuItem(account.DisplayName + " - " + account.Provider, IconHelper.GetProviderIcon(cloudAccount.Provider, 16));
					toolStripMenuItem2.Tag = account.Id;
					menu.Items.Add(toolStripMenuItem2);
					toolStripMenuItem2.Click += this.AccountMenuItem_Click;
				}
			}
		}

		private void AccountMenuItem_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem toolStripMenuItem = (ToolStripMenuItem)sender;
			// Relies on the menu's Tag having been set to its button in the constructor.
			MenuButton menuButton = (toolStripMenuItem.Owner as ContextMenuStrip).Tag as MenuButton;
			// Both Tags are typed as object, so this compares references. It is false only when
			// the same item is chosen again, because the assignment below stores that item's own
			// boxed id.
			if (menuButton.Tag != toolStripMenuItem.Tag)
			{
				menuButton.Text = toolStripMenuItem.Text;
				menuButton.Image = toolStripMenuItem.Image;
				menuButton.Tag = toolStripMenuItem.Tag;
				if (menuButton == this.menuButtonSource)
				{
					// A path picked under the previous account is cleared so it is not saved
					// against the new one.
					this.textBoxSourcePath.Text = "";
					return;
				}
				if (menuButton == this.menuButtonDestination)
				{
					this.textBoxDestinationPath.Text = "";
					return;
				}
			}
		}

		/// <summary>
		/// Opens today's log with the file's associated program. It uses the log path stored on the
		/// task rather than the text box, so an unsaved path edit is ignored. Errors such as a
		/// missing file are swallowed.
		/// </summary>
		private void buttonOpenLogFile_Click(object sender, EventArgs e)
		{
			try
			{
				if (!string.IsNullOrEmpty(this.SchedulledTaskBackup.GetLogFile()))
				{
					Process.Start(this.SchedulledTaskBackup.GetLogFile().Replace("{DATE}", DateTime.Now.ToString("yyyMMdd", CultureInfo.InvariantCulture)));
				}
			}
			catch
			{
			}
		}

		private void buttonBrowseSync_Click(object sender, EventArgs e)
		{
			ItemPickerDialog itemPickerDialog = new ItemPickerDialog();
			try
			{
				if (DialogResult.OK == itemPickerDialog.ShowDialog())
				{
					// The read-only sync box receives the name of the picked item, which
					// SaveToTask stores with SetSyncName.
					this.textBoxSync.Text = itemPickerDialog.GetSelectedItem().Name;
				}
			}
			finally
			{
				IDisposable disposable = itemPickerDialog as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		private void UpdateLogFileName()
		{
			try
			{
				string fileName = Path.GetFileName(this.textBoxLogLocation.Text);
				string directoryName = Path.GetDirectoryName(this.textBoxLogLocation.Text);
				// The doubled braces keep a literal {DATE} in the output, to be replaced by a real
				// date only when the file is used.
				string text = string.Format("ScheduledTasksLog-{{DATE}}-{0}.txt", this.lastLogFileNameAppended);
				if (fileName == text || fileName == "ScheduledTasksLog-{DATE}.txt")
				{
					fileName = string.Format("ScheduledTasksLog-{{DATE}}-{0}.txt", this.textBoxName.Text);
					this.lastLogFileNameAppended = this.textBoxName.Text;
					this.textBoxLogLocation.Text = Path.Combine(directoryName, fileName);
				}
			}
			catch
			{
			}
		}

		private void textBoxName_TextChanged(object sender, EventArgs e)
		{
			// Automatic renaming applies only to tasks that report IsNew, so stored paths of
			// existing tasks are never rewritten.
			if (this.SchedulledTaskBackup != null && this.SchedulledTaskBackup.IsNew())
			{
				this.UpdateLogFileName();
				this.UpdateReportFileName();
			}
		}

		private void checkBoxEnableLog_CheckedChanged(object sender, EventArgs e)
		{
			// A default is filled in only when logging is turned on with an empty path.
			// UpdateLogFileName then appends the current task name if the default matches the
			// recognised pattern.
			if (this.checkBoxEnableLog.Checked && this.textBoxLogLocation.Text.Length == 0)
			{
				this.textBoxLogLocation.Text = ScheduledTask.GetDefaultLogFile();
				this.UpdateLogFileName();
			}
		}

		private void buttonBrowseReportFile_Click(object sender, EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			try
			{
				openFileDialog.CheckPathExists = false;
				openFileDialog.CheckFileExists = false;
				openFileDialog.DefaultExt = ".html";
				openFileDialog.Multiselect = false;
				openFileDialog.FileName = this.textBoxReportFile.Text;
				if (DialogResult.OK == openFileDialog.ShowDialog())
				{
					this.textBoxReportFile.Text = openFileDialog.FileName;
				}
			}
			finally
			{
				IDisposable disposable = openFileDialog as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		/// <summary>
		/// The report counterpart of UpdateLogFileName, with the same matching rule. For a task
		/// named Backup it produces "SyncReport-{DATE}-Backup.html".
		/// </summary>
		private void UpdateReportFileName()
		{
			try
			{
				string fileName = Path.GetFileName(this.textBoxReportFile.Text);
				string directoryName = Path.GetDirectoryName(this.textBoxReportFile.Text);
				string text = string.Format("SyncReport-{{DATE}}-{0}.html", this.lastReportFileNameAppended);
				if (fileName == text || fileName == "SyncReport-{DATE}.html")
				{
					fileName = string.Format("SyncReport-{{DATE}}-{0}.html", this.textBoxName.Text);
					this.lastReportFileNameAppended = this.textBoxName.Text;
					this.textBoxReportFile.Text = Path.Combine(directoryName, fileName);
				}
			}
			catch
			{
			}
		}

		private void checkBoxSaveReport_CheckedChanged(object sender, EventArgs e)
		{
			// Same rule as the log checkbox: a default report path is set only when the box is
			// checked and the path is empty.
			if (this.checkBoxSaveReport.Checked && this.textBoxReportFile.Text.Length == 0)
			{
				this.textBoxReportFile.Text = ScheduledTask.GetDefaultReportFile();
				this.UpdateReportFileName();
			}
		}

		private void buttonEditSysCommand_Click(object sender, EventArgs e)
		{
			// The dialog starts from the task's current command. On OK the new command is stored
			// on the held task at once and displayed using the same "net use" and quote rules as
			// LoadTask.
			global::CloudClient.TaskScheduler.FormCustomCommand formCustomCommand = new global::CloudClient.TaskScheduler.FormCustomCommand(this.SchedulledTaskBackup.GetPreCommand());
			try
			{
				if (DialogResult.OK == formCustomCommand.ShowDialog())
				{
					this.SchedulledTaskBackup.SetPreCommand(formCustomCommand.Command);
					if (this.SchedulledTaskBackup.GetPreCommand() != null && this.SchedulledTaskBackup.GetPreCommand().StartsWith("net use"))
					{
						this.textBoxRunSysCommand.Text = Localizer.GetInstance().GetString("CONNECTNETWORKDRIVE");
					}
					else
					{
						this.textBoxRunSysCommand.Text = this.SchedulledTaskBackup.GetPreCommand()?.Replace("\"\"", "\"");
					}
				}
			}
			finally
			{
				IDisposable disposable = formCustomCommand as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// Builds the layout. The copy and sync panels share one position, with the sync panel
        /// hidden at first. The comboBoxOperation items added here are replaced when InitOperations
        /// binds its data source.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelOperation = new System.Windows.Forms.Label();
            this.comboBoxOperation = new System.Windows.Forms.ComboBox();
            this.labelName = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.groupBoxSchedule = new System.Windows.Forms.GroupBox();
            this.buttonEditSchedule = new System.Windows.Forms.Button();
            this.textBoxSchedule = new System.Windows.Forms.TextBox();
            this.groupBoxLog = new System.Windows.Forms.GroupBox();
            this.labelDateInName = new System.Windows.Forms.Label();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonBrowseLog = new System.Windows.Forms.Button();
            this.textBoxLogLocation = new System.Windows.Forms.TextBox();
            this.labelLogLocation = new System.Windows.Forms.Label();
            this.checkBoxEnableLog = new System.Windows.Forms.CheckBox();
            this.tabControl2 = new System.Windows.Forms.TabControl();
            this.tabPageConfiguration = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel7 = new System.Windows.Forms.TableLayoutPanel();
            this.labelRunSysCommand = new System.Windows.Forms.Label();
            this.textBoxRunSysCommand = new System.Windows.Forms.TextBox();
            this.buttonEditSysCommand = new System.Windows.Forms.Button();
            this.radioButtonNotLoggedOn = new System.Windows.Forms.RadioButton();
            this.radioButtonOnlyLoggedOn = new System.Windows.Forms.RadioButton();
            this.checkBoxTaskEnabled = new System.Windows.Forms.CheckBox();
            this.groupBoxParameters = new System.Windows.Forms.GroupBox();
            this.panelSyncParameters = new System.Windows.Forms.Panel();
            this.tableLayoutPanel6 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonBrowseReportFile = new System.Windows.Forms.Button();
            this.textBoxReportFile = new System.Windows.Forms.TextBox();
            this.labelReportFile = new System.Windows.Forms.Label();
            this.checkBoxSaveReport = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonBrowseSync = new System.Windows.Forms.Button();
            this.textBoxSync = new System.Windows.Forms.TextBox();
            this.labelSynchronization = new System.Windows.Forms.Label();
            this.panelCopyParameters = new System.Windows.Forms.Panel();
            this.checkBoxOverwrite = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.menuButtonDestination = new MenuButton();
            this.menuButtonSource = new MenuButton();
            this.labelDestination = new System.Windows.Forms.Label();
            this.labelSource = new System.Windows.Forms.Label();
            this.buttonBrowseSource = new System.Windows.Forms.Button();
            this.textBoxSourcePath = new System.Windows.Forms.TextBox();
            this.buttonBrowseDestination = new System.Windows.Forms.Button();
            this.textBoxDestinationPath = new System.Windows.Forms.TextBox();
            this.tabPageStatus = new System.Windows.Forms.TabPage();
            this.labelLastLogLines = new System.Windows.Forms.Label();
            this.buttonOpenLogFile = new System.Windows.Forms.Button();
            this.richTextBoxLog = new System.Windows.Forms.RichTextBox();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.labelNextExecutionTime = new System.Windows.Forms.Label();
            this.labelLastExecutionTime = new System.Windows.Forms.Label();
            this.textBoxLastExecutionTime = new System.Windows.Forms.TextBox();
            this.textBoxNextExecutionTime = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.groupBoxSchedule.SuspendLayout();
            this.groupBoxLog.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.tabControl2.SuspendLayout();
            this.tabPageConfiguration.SuspendLayout();
            this.tableLayoutPanel7.SuspendLayout();
            this.groupBoxParameters.SuspendLayout();
            this.panelSyncParameters.SuspendLayout();
            this.tableLayoutPanel6.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.panelCopyParameters.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tabPageStatus.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.labelOperation, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.comboBoxOperation, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelName, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.textBoxName, 1, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(6, 6);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(648, 27);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // labelOperation
            // 
            this.labelOperation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.labelOperation.AutoSize = true;
            this.labelOperation.Location = new System.Drawing.Point(224, 0);
            this.labelOperation.Name = "labelOperation";
            this.labelOperation.Size = new System.Drawing.Size(53, 27);
            this.labelOperation.TabIndex = 0;
            this.labelOperation.Text = "Operation";
            this.labelOperation.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBoxOperation
            // 
            this.comboBoxOperation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.comboBoxOperation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxOperation.FormattingEnabled = true;
            this.comboBoxOperation.Items.AddRange(new object[] {
            "Copy file",
            "Run synchronization"});
            this.comboBoxOperation.Location = new System.Drawing.Point(283, 3);
            this.comboBoxOperation.Name = "comboBoxOperation";
            this.comboBoxOperation.Size = new System.Drawing.Size(160, 21);
            this.comboBoxOperation.TabIndex = 1;
            this.comboBoxOperation.SelectedValueChanged += new System.EventHandler(this.comboBoxOperation_SelectedValueChanged);
            // 
            // labelName
            // 
            this.labelName.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(3, 7);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(38, 13);
            this.labelName.TabIndex = 2;
            this.labelName.Text = "Name:";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(47, 3);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(171, 20);
            this.textBoxName.TabIndex = 3;
            this.textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
            // 
            // groupBoxSchedule
            // 
            this.groupBoxSchedule.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxSchedule.Controls.Add(this.buttonEditSchedule);
            this.groupBoxSchedule.Controls.Add(this.textBoxSchedule);
            this.groupBoxSchedule.Location = new System.Drawing.Point(6, 178);
            this.groupBoxSchedule.Name = "groupBoxSchedule";
            this.groupBoxSchedule.Size = new System.Drawing.Size(644, 67);
            this.groupBoxSchedule.TabIndex = 2;
            this.groupBoxSchedule.TabStop = false;
            this.groupBoxSchedule.Text = "Schedule";
            // 
            // buttonEditSchedule
            // 
            this.buttonEditSchedule.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonEditSchedule.Location = new System.Drawing.Point(552, 20);
            this.buttonEditSchedule.Name = "buttonEditSchedule";
            this.buttonEditSchedule.Size = new System.Drawing.Size(75, 23);
            this.buttonEditSchedule.TabIndex = 9;
            this.buttonEditSchedule.Text = "Edit...";
            this.buttonEditSchedule.UseVisualStyleBackColor = true;
            this.buttonEditSchedule.Click += new System.EventHandler(this.buttonEditSchedule_Click);
            // 
            // textBoxSchedule
            // 
            this.textBoxSchedule.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxSchedule.Location = new System.Drawing.Point(10, 20);
            this.textBoxSchedule.Multiline = true;
            this.textBoxSchedule.Name = "textBoxSchedule";
            this.textBoxSchedule.ReadOnly = true;
            this.textBoxSchedule.Size = new System.Drawing.Size(536, 38);
            this.textBoxSchedule.TabIndex = 8;
            // 
            // groupBoxLog
            // 
            this.groupBoxLog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxLog.Controls.Add(this.labelDateInName);
            this.groupBoxLog.Controls.Add(this.tableLayoutPanel4);
            this.groupBoxLog.Controls.Add(this.checkBoxEnableLog);
            this.groupBoxLog.Location = new System.Drawing.Point(6, 362);
            this.groupBoxLog.Name = "groupBoxLog";
            this.groupBoxLog.Size = new System.Drawing.Size(644, 108);
            this.groupBoxLog.TabIndex = 3;
            this.groupBoxLog.TabStop = false;
            this.groupBoxLog.Text = "Log";
            // 
            // labelDateInName
            // 
            this.labelDateInName.AutoSize = true;
            this.labelDateInName.Location = new System.Drawing.Point(8, 84);
            this.labelDateInName.Name = "labelDateInName";
            this.labelDateInName.Size = new System.Drawing.Size(399, 13);
            this.labelDateInName.TabIndex = 2;
            this.labelDateInName.Text = "To have one log file for each day you can include the text {DATE} in the file namee";
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel4.ColumnCount = 3;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel4.Controls.Add(this.buttonBrowseLog, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.textBoxLogLocation, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.labelLogLocation, 0, 0);
            this.tableLayoutPanel4.Location = new System.Drawing.Point(8, 42);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 1;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.Size = new System.Drawing.Size(630, 35);
            this.tableLayoutPanel4.TabIndex = 1;
            // 
            // buttonBrowseLog
            // 
            this.buttonBrowseLog.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonBrowseLog.AutoSize = true;
            this.buttonBrowseLog.Location = new System.Drawing.Point(551, 4);
            this.buttonBrowseLog.Name = "buttonBrowseLog";
            this.buttonBrowseLog.Size = new System.Drawing.Size(76, 27);
            this.buttonBrowseLog.TabIndex = 5;
            this.buttonBrowseLog.Text = "Browse...";
            this.buttonBrowseLog.UseVisualStyleBackColor = true;
            this.buttonBrowseLog.Click += new System.EventHandler(this.buttonBrowseLog_Click);
            // 
            // textBoxLogLocation
            // 
            this.textBoxLogLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxLogLocation.Location = new System.Drawing.Point(53, 7);
            this.textBoxLogLocation.Name = "textBoxLogLocation";
            this.textBoxLogLocation.Size = new System.Drawing.Size(492, 20);
            this.textBoxLogLocation.TabIndex = 4;
            // 
            // labelLogLocation
            // 
            this.labelLogLocation.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelLogLocation.AutoSize = true;
            this.labelLogLocation.Location = new System.Drawing.Point(3, 11);
            this.labelLogLocation.Name = "labelLogLocation";
            this.labelLogLocation.Size = new System.Drawing.Size(44, 13);
            this.labelLogLocation.TabIndex = 2;
            this.labelLogLocation.Text = "Log file:";
            // 
            // checkBoxEnableLog
            // 
            this.checkBoxEnableLog.AutoSize = true;
            this.checkBoxEnableLog.Location = new System.Drawing.Point(8, 19);
            this.checkBoxEnableLog.Name = "checkBoxEnableLog";
            this.checkBoxEnableLog.Size = new System.Drawing.Size(77, 17);
            this.checkBoxEnableLog.TabIndex = 0;
            this.checkBoxEnableLog.Text = "EnableLog";
            this.checkBoxEnableLog.UseVisualStyleBackColor = true;
            this.checkBoxEnableLog.CheckedChanged += new System.EventHandler(this.checkBoxEnableLog_CheckedChanged);
            // 
            // tabControl2
            // 
            this.tabControl2.Controls.Add(this.tabPageConfiguration);
            this.tabControl2.Controls.Add(this.tabPageStatus);
            this.tabControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl2.Location = new System.Drawing.Point(0, 0);
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.SelectedIndex = 0;
            this.tabControl2.Size = new System.Drawing.Size(668, 500);
            this.tabControl2.TabIndex = 4;
            // 
            // tabPageConfiguration
            // 
            this.tabPageConfiguration.Controls.Add(this.tableLayoutPanel7);
            this.tabPageConfiguration.Controls.Add(this.radioButtonNotLoggedOn);
            this.tabPageConfiguration.Controls.Add(this.radioButtonOnlyLoggedOn);
            this.tabPageConfiguration.Controls.Add(this.checkBoxTaskEnabled);
            this.tabPageConfiguration.Controls.Add(this.groupBoxParameters);
            this.tabPageConfiguration.Controls.Add(this.tableLayoutPanel1);
            this.tabPageConfiguration.Controls.Add(this.groupBoxLog);
            this.tabPageConfiguration.Controls.Add(this.groupBoxSchedule);
            this.tabPageConfiguration.Location = new System.Drawing.Point(4, 22);
            this.tabPageConfiguration.Name = "tabPageConfiguration";
            this.tabPageConfiguration.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageConfiguration.Size = new System.Drawing.Size(660, 474);
            this.tabPageConfiguration.TabIndex = 0;
            this.tabPageConfiguration.Text = "Configuration";
            this.tabPageConfiguration.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel7
            // 
            this.tableLayoutPanel7.ColumnCount = 4;
            this.tableLayoutPanel7.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel7.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel7.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel7.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel7.Controls.Add(this.labelRunSysCommand, 0, 0);
            this.tableLayoutPanel7.Controls.Add(this.textBoxRunSysCommand, 1, 0);
            this.tableLayoutPanel7.Controls.Add(this.buttonEditSysCommand, 3, 0);
            this.tableLayoutPanel7.Location = new System.Drawing.Point(6, 325);
            this.tableLayoutPanel7.Name = "tableLayoutPanel7";
            this.tableLayoutPanel7.RowCount = 1;
            this.tableLayoutPanel7.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel7.Size = new System.Drawing.Size(648, 27);
            this.tableLayoutPanel7.TabIndex = 8;
            // 
            // labelRunSysCommand
            // 
            this.labelRunSysCommand.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelRunSysCommand.AutoSize = true;
            this.labelRunSysCommand.Location = new System.Drawing.Point(3, 7);
            this.labelRunSysCommand.Name = "labelrunSysCommand";
            this.labelRunSysCommand.Size = new System.Drawing.Size(162, 13);
            this.labelRunSysCommand.TabIndex = 2;
            this.labelRunSysCommand.Text = "Run a command before the task:";
            // 
            // textBoxRunSysCommand
            // 
            this.textBoxRunSysCommand.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxRunSysCommand.Location = new System.Drawing.Point(171, 3);
            this.textBoxRunSysCommand.Name = "textBoxRunSysCommand";
            this.textBoxRunSysCommand.ReadOnly = true;
            this.textBoxRunSysCommand.Size = new System.Drawing.Size(393, 20);
            this.textBoxRunSysCommand.TabIndex = 3;
            // 
            // buttonEditSysCommand
            // 
            this.buttonEditSysCommand.Location = new System.Drawing.Point(570, 3);
            this.buttonEditSysCommand.Name = "buttoneditSysCommand";
            this.buttonEditSysCommand.Size = new System.Drawing.Size(75, 21);
            this.buttonEditSysCommand.TabIndex = 10;
            this.buttonEditSysCommand.Text = "Edit...";
            this.buttonEditSysCommand.UseVisualStyleBackColor = true;
            this.buttonEditSysCommand.Click += new System.EventHandler(this.buttonEditSysCommand_Click);
            // 
            // radioButtonNotLoggedOn
            // 
            this.radioButtonNotLoggedOn.AutoSize = true;
            this.radioButtonNotLoggedOn.Location = new System.Drawing.Point(6, 274);
            this.radioButtonNotLoggedOn.Name = "radioButtonNotLoggedOn";
            this.radioButtonNotLoggedOn.Size = new System.Drawing.Size(294, 17);
            this.radioButtonNotLoggedOn.TabIndex = 7;
            this.radioButtonNotLoggedOn.Text = "Run whether user is logged on or not (password required)";
            this.radioButtonNotLoggedOn.UseVisualStyleBackColor = true;
            // 
            // radioButtonOnlyLoggedOn
            // 
            this.radioButtonOnlyLoggedOn.AutoSize = true;
            this.radioButtonOnlyLoggedOn.Checked = true;
            this.radioButtonOnlyLoggedOn.Location = new System.Drawing.Point(6, 251);
            this.radioButtonOnlyLoggedOn.Name = "radioButtonOnlyLoggedOn";
            this.radioButtonOnlyLoggedOn.Size = new System.Drawing.Size(197, 17);
            this.radioButtonOnlyLoggedOn.TabIndex = 6;
            this.radioButtonOnlyLoggedOn.TabStop = true;
            this.radioButtonOnlyLoggedOn.Text = "Run only when the user is logged on";
            this.radioButtonOnlyLoggedOn.UseVisualStyleBackColor = true;
            // 
            // checkBoxTaskEnabled
            // 
            this.checkBoxTaskEnabled.AutoSize = true;
            this.checkBoxTaskEnabled.Location = new System.Drawing.Point(6, 302);
            this.checkBoxTaskEnabled.Name = "checkBoxTaskEnabled";
            this.checkBoxTaskEnabled.Size = new System.Drawing.Size(65, 17);
            this.checkBoxTaskEnabled.TabIndex = 5;
            this.checkBoxTaskEnabled.Text = "Enabled";
            this.checkBoxTaskEnabled.UseVisualStyleBackColor = true;
            // 
            // groupBoxParameters
            // 
            this.groupBoxParameters.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxParameters.Controls.Add(this.panelSyncParameters);
            this.groupBoxParameters.Controls.Add(this.panelCopyParameters);
            this.groupBoxParameters.Location = new System.Drawing.Point(6, 39);
            this.groupBoxParameters.Name = "groupBoxParameters";
            this.groupBoxParameters.Size = new System.Drawing.Size(644, 133);
            this.groupBoxParameters.TabIndex = 4;
            this.groupBoxParameters.TabStop = false;
            this.groupBoxParameters.Text = "Parameters";
            // 
            // panelSyncParameters
            // 
            this.panelSyncParameters.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelSyncParameters.Controls.Add(this.tableLayoutPanel6);
            this.panelSyncParameters.Controls.Add(this.checkBoxSaveReport);
            this.panelSyncParameters.Controls.Add(this.tableLayoutPanel3);
            this.panelSyncParameters.Location = new System.Drawing.Point(0, 19);
            this.panelSyncParameters.Name = "panelSyncParameters";
            this.panelSyncParameters.Size = new System.Drawing.Size(644, 108);
            this.panelSyncParameters.TabIndex = 1;
            this.panelSyncParameters.Visible = false;
            // 
            // tableLayoutPanel6
            // 
            this.tableLayoutPanel6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel6.ColumnCount = 3;
            this.tableLayoutPanel6.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel6.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel6.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel6.Controls.Add(this.buttonBrowseReportFile, 0, 0);
            this.tableLayoutPanel6.Controls.Add(this.textBoxReportFile, 0, 0);
            this.tableLayoutPanel6.Controls.Add(this.labelReportFile, 0, 0);
            this.tableLayoutPanel6.Location = new System.Drawing.Point(3, 65);
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            this.tableLayoutPanel6.RowCount = 1;
            this.tableLayoutPanel6.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel6.Size = new System.Drawing.Size(630, 35);
            this.tableLayoutPanel6.TabIndex = 3;
            // 
            // buttonBrowseReportFile
            // 
            this.buttonBrowseReportFile.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonBrowseReportFile.AutoSize = true;
            this.buttonBrowseReportFile.Location = new System.Drawing.Point(551, 4);
            this.buttonBrowseReportFile.Name = "buttonBrowseReportFile";
            this.buttonBrowseReportFile.Size = new System.Drawing.Size(76, 27);
            this.buttonBrowseReportFile.TabIndex = 5;
            this.buttonBrowseReportFile.Text = "Browse...";
            this.buttonBrowseReportFile.UseVisualStyleBackColor = true;
            this.buttonBrowseReportFile.Click += new System.EventHandler(this.buttonBrowseReportFile_Click);
            // 
            // textBoxReportFile
            // 
            this.textBoxReportFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxReportFile.Location = new System.Drawing.Point(67, 7);
            this.textBoxReportFile.Name = "textBoxReportFile";
            this.textBoxReportFile.Size = new System.Drawing.Size(478, 20);
            this.textBoxReportFile.TabIndex = 4;
            // 
            // labelReportFile
            // 
            this.labelReportFile.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelReportFile.AutoSize = true;
            this.labelReportFile.Location = new System.Drawing.Point(3, 11);
            this.labelReportFile.Name = "labelReportFile";
            this.labelReportFile.Size = new System.Drawing.Size(58, 13);
            this.labelReportFile.TabIndex = 2;
            this.labelReportFile.Text = "Report file:";
            // 
            // checkBoxSaveReport
            // 
            this.checkBoxSaveReport.AutoSize = true;
            this.checkBoxSaveReport.Location = new System.Drawing.Point(6, 45);
            this.checkBoxSaveReport.Name = "checkBoxSaveReport";
            this.checkBoxSaveReport.Size = new System.Drawing.Size(166, 17);
            this.checkBoxSaveReport.TabIndex = 2;
            this.checkBoxSaveReport.Text = "Save a synchronization report";
            this.checkBoxSaveReport.UseVisualStyleBackColor = true;
            this.checkBoxSaveReport.CheckedChanged += new System.EventHandler(this.checkBoxSaveReport_CheckedChanged);
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 3;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.Controls.Add(this.buttonBrowseSync, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.textBoxSync, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.labelSynchronization, 0, 0);
            this.tableLayoutPanel3.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(548, 35);
            this.tableLayoutPanel3.TabIndex = 1;
            // 
            // buttonBrowseSync
            // 
            this.buttonBrowseSync.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonBrowseSync.AutoSize = true;
            this.buttonBrowseSync.Location = new System.Drawing.Point(469, 4);
            this.buttonBrowseSync.Name = "buttonBrowseSync";
            this.buttonBrowseSync.Size = new System.Drawing.Size(76, 27);
            this.buttonBrowseSync.TabIndex = 5;
            this.buttonBrowseSync.Text = "Browse...";
            this.buttonBrowseSync.UseVisualStyleBackColor = true;
            this.buttonBrowseSync.Click += new System.EventHandler(this.buttonBrowseSync_Click);
            // 
            // textBoxSync
            // 
            this.textBoxSync.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxSync.Location = new System.Drawing.Point(94, 7);
            this.textBoxSync.Name = "textBoxSync";
            this.textBoxSync.ReadOnly = true;
            this.textBoxSync.Size = new System.Drawing.Size(369, 20);
            this.textBoxSync.TabIndex = 4;
            // 
            // labelSynchronization
            // 
            this.labelSynchronization.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelSynchronization.AutoSize = true;
            this.labelSynchronization.Location = new System.Drawing.Point(3, 11);
            this.labelSynchronization.Name = "labelSynchronization";
            this.labelSynchronization.Size = new System.Drawing.Size(85, 13);
            this.labelSynchronization.TabIndex = 2;
            this.labelSynchronization.Text = "Synchronization:";
            // 
            // panelCopyParameters
            // 
            this.panelCopyParameters.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelCopyParameters.Controls.Add(this.checkBoxOverwrite);
            this.panelCopyParameters.Controls.Add(this.tableLayoutPanel2);
            this.panelCopyParameters.Location = new System.Drawing.Point(0, 19);
            this.panelCopyParameters.Name = "panelCopyParameters";
            this.panelCopyParameters.Size = new System.Drawing.Size(644, 103);
            this.panelCopyParameters.TabIndex = 0;
            // 
            // checkBoxOverwrite
            // 
            this.checkBoxOverwrite.AutoSize = true;
            this.checkBoxOverwrite.Location = new System.Drawing.Point(6, 76);
            this.checkBoxOverwrite.Name = "checkBoxOverwrite";
            this.checkBoxOverwrite.Size = new System.Drawing.Size(132, 17);
            this.checkBoxOverwrite.TabIndex = 3;
            this.checkBoxOverwrite.Text = "Overwrite file if it exists";
            this.checkBoxOverwrite.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel2.ColumnCount = 4;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Controls.Add(this.menuButtonDestination, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.menuButtonSource, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.labelDestination, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.labelSource, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.buttonBrowseSource, 3, 0);
            this.tableLayoutPanel2.Controls.Add(this.textBoxSourcePath, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.buttonBrowseDestination, 3, 1);
            this.tableLayoutPanel2.Controls.Add(this.textBoxDestinationPath, 2, 1);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(6, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.Size = new System.Drawing.Size(625, 67);
            this.tableLayoutPanel2.TabIndex = 2;
            // 
            // menuButtonDestination
            // 
            this.menuButtonDestination.AutoEllipsis = true;
            this.menuButtonDestination.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.menuButtonDestination.Location = new System.Drawing.Point(72, 36);
            this.menuButtonDestination.Name = "menuButtonDestination";
            this.menuButtonDestination.Size = new System.Drawing.Size(140, 25);
            this.menuButtonDestination.TabIndex = 12;
            this.menuButtonDestination.Text = "menuButton1";
            this.menuButtonDestination.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.menuButtonDestination.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.menuButtonDestination.UseVisualStyleBackColor = true;
            // 
            // menuButtonSource
            // 
            this.menuButtonSource.AutoEllipsis = true;
            this.menuButtonSource.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.menuButtonSource.Location = new System.Drawing.Point(72, 3);
            this.menuButtonSource.Name = "menuButtonSource";
            this.menuButtonSource.Size = new System.Drawing.Size(140, 25);
            this.menuButtonSource.TabIndex = 13;
            this.menuButtonSource.Text = "menuButton1";
            this.menuButtonSource.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.menuButtonSource.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.menuButtonSource.UseVisualStyleBackColor = true;
            // 
            // labelDestination
            // 
            this.labelDestination.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelDestination.AutoSize = true;
            this.labelDestination.Location = new System.Drawing.Point(3, 43);
            this.labelDestination.Name = "labelDestination";
            this.labelDestination.Size = new System.Drawing.Size(63, 13);
            this.labelDestination.TabIndex = 5;
            this.labelDestination.Text = "Destination:";
            // 
            // labelSource
            // 
            this.labelSource.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelSource.AutoSize = true;
            this.labelSource.Location = new System.Drawing.Point(3, 10);
            this.labelSource.Name = "labelSource";
            this.labelSource.Size = new System.Drawing.Size(44, 13);
            this.labelSource.TabIndex = 1;
            this.labelSource.Text = "Source:";
            // 
            // buttonBrowseSource
            // 
            this.buttonBrowseSource.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonBrowseSource.AutoSize = true;
            this.buttonBrowseSource.Location = new System.Drawing.Point(546, 3);
            this.buttonBrowseSource.Name = "buttonBrowseSource";
            this.buttonBrowseSource.Size = new System.Drawing.Size(76, 27);
            this.buttonBrowseSource.TabIndex = 4;
            this.buttonBrowseSource.Text = "Browse...";
            this.buttonBrowseSource.UseVisualStyleBackColor = true;
            this.buttonBrowseSource.Click += new System.EventHandler(this.buttonBrowseSource_Click);
            // 
            // textBoxSourcePath
            // 
            this.textBoxSourcePath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxSourcePath.Location = new System.Drawing.Point(218, 6);
            this.textBoxSourcePath.Name = "textBoxSourcePath";
            this.textBoxSourcePath.ReadOnly = true;
            this.textBoxSourcePath.Size = new System.Drawing.Size(322, 20);
            this.textBoxSourcePath.TabIndex = 3;
            // 
            // buttonBrowseDestination
            // 
            this.buttonBrowseDestination.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonBrowseDestination.AutoSize = true;
            this.buttonBrowseDestination.Location = new System.Drawing.Point(546, 36);
            this.buttonBrowseDestination.Name = "buttonBrowseDestination";
            this.buttonBrowseDestination.Size = new System.Drawing.Size(76, 27);
            this.buttonBrowseDestination.TabIndex = 8;
            this.buttonBrowseDestination.Text = "Browse...";
            this.buttonBrowseDestination.UseVisualStyleBackColor = true;
            this.buttonBrowseDestination.Click += new System.EventHandler(this.buttonBrowseDestination_Click);
            // 
            // textBoxDestinationPath
            // 
            this.textBoxDestinationPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxDestinationPath.Location = new System.Drawing.Point(218, 40);
            this.textBoxDestinationPath.Name = "textBoxDestinationPath";
            this.textBoxDestinationPath.ReadOnly = true;
            this.textBoxDestinationPath.Size = new System.Drawing.Size(322, 20);
            this.textBoxDestinationPath.TabIndex = 7;
            // 
            // tabPageStatus
            // 
            this.tabPageStatus.Controls.Add(this.labelLastLogLines);
            this.tabPageStatus.Controls.Add(this.buttonOpenLogFile);
            this.tabPageStatus.Controls.Add(this.richTextBoxLog);
            this.tabPageStatus.Controls.Add(this.tableLayoutPanel5);
            this.tabPageStatus.Location = new System.Drawing.Point(4, 22);
            this.tabPageStatus.Name = "tabPageStatus";
            this.tabPageStatus.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageStatus.Size = new System.Drawing.Size(660, 474);
            this.tabPageStatus.TabIndex = 1;
            this.tabPageStatus.Text = "Status";
            this.tabPageStatus.UseVisualStyleBackColor = true;
            // 
            // labelLastLogLines
            // 
            this.labelLastLogLines.AutoSize = true;
            this.labelLastLogLines.Location = new System.Drawing.Point(6, 78);
            this.labelLastLogLines.Name = "labelLastLogLines";
            this.labelLastLogLines.Size = new System.Drawing.Size(76, 13);
            this.labelLastLogLines.TabIndex = 3;
            this.labelLastLogLines.Text = "Last Log Lines";
            // 
            // buttonOpenLogFile
            // 
            this.buttonOpenLogFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonOpenLogFile.AutoSize = true;
            this.buttonOpenLogFile.Location = new System.Drawing.Point(6, 412);
            this.buttonOpenLogFile.Name = "buttonOpenLogFile";
            this.buttonOpenLogFile.Size = new System.Drawing.Size(98, 27);
            this.buttonOpenLogFile.TabIndex = 2;
            this.buttonOpenLogFile.Text = "Open log file";
            this.buttonOpenLogFile.UseVisualStyleBackColor = true;
            this.buttonOpenLogFile.Click += new System.EventHandler(this.buttonOpenLogFile_Click);
            // 
            // richTextBoxLog
            // 
            this.richTextBoxLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextBoxLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxLog.Location = new System.Drawing.Point(6, 105);
            this.richTextBoxLog.Name = "richTextBoxLog";
            this.richTextBoxLog.Size = new System.Drawing.Size(639, 305);
            this.richTextBoxLog.TabIndex = 1;
            this.richTextBoxLog.Text = "";
            this.richTextBoxLog.WordWrap = false;
            // 
            // tableLayoutPanel5
            // 
            this.tableLayoutPanel5.ColumnCount = 2;
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel5.Controls.Add(this.labelNextExecutionTime, 0, 1);
            this.tableLayoutPanel5.Controls.Add(this.labelLastExecutionTime, 0, 0);
            this.tableLayoutPanel5.Controls.Add(this.textBoxLastExecutionTime, 1, 0);
            this.tableLayoutPanel5.Controls.Add(this.textBoxNextExecutionTime, 1, 1);
            this.tableLayoutPanel5.Location = new System.Drawing.Point(6, 6);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 2;
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel5.Size = new System.Drawing.Size(336, 65);
            this.tableLayoutPanel5.TabIndex = 0;
            // 
            // labelNextExecutionTime
            // 
            this.labelNextExecutionTime.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelNextExecutionTime.AutoSize = true;
            this.labelNextExecutionTime.Location = new System.Drawing.Point(3, 42);
            this.labelNextExecutionTime.Name = "labelNextExecutionTime";
            this.labelNextExecutionTime.Size = new System.Drawing.Size(103, 13);
            this.labelNextExecutionTime.TabIndex = 3;
            this.labelNextExecutionTime.Text = "Next execution time:";
            // 
            // labelLastExecutionTime
            // 
            this.labelLastExecutionTime.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelLastExecutionTime.AutoSize = true;
            this.labelLastExecutionTime.Location = new System.Drawing.Point(3, 9);
            this.labelLastExecutionTime.Name = "labelLastExecutionTime";
            this.labelLastExecutionTime.Size = new System.Drawing.Size(102, 13);
            this.labelLastExecutionTime.TabIndex = 2;
            this.labelLastExecutionTime.Text = "Last Execution time:";
            // 
            // textBoxLastExecutionTime
            // 
            this.textBoxLastExecutionTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxLastExecutionTime.Location = new System.Drawing.Point(112, 6);
            this.textBoxLastExecutionTime.Name = "textBoxLastExecutionTime";
            this.textBoxLastExecutionTime.ReadOnly = true;
            this.textBoxLastExecutionTime.Size = new System.Drawing.Size(221, 20);
            this.textBoxLastExecutionTime.TabIndex = 4;
            // 
            // textBoxNextExecutionTime
            // 
            this.textBoxNextExecutionTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxNextExecutionTime.Location = new System.Drawing.Point(112, 38);
            this.textBoxNextExecutionTime.Name = "textBoxNextExecutionTime";
            this.textBoxNextExecutionTime.ReadOnly = true;
            this.textBoxNextExecutionTime.Size = new System.Drawing.Size(221, 20);
            this.textBoxNextExecutionTime.TabIndex = 5;
            // 
            // SchedulledTaskControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl2);
            this.Name = "SchedulledTaskControl";
            this.Size = new System.Drawing.Size(668, 500);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.groupBoxSchedule.ResumeLayout(false);
            this.groupBoxSchedule.PerformLayout();
            this.groupBoxLog.ResumeLayout(false);
            this.groupBoxLog.PerformLayout();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.tabControl2.ResumeLayout(false);
            this.tabPageConfiguration.ResumeLayout(false);
            this.tabPageConfiguration.PerformLayout();
            this.tableLayoutPanel7.ResumeLayout(false);
            this.tableLayoutPanel7.PerformLayout();
            this.groupBoxParameters.ResumeLayout(false);
            this.panelSyncParameters.ResumeLayout(false);
            this.panelSyncParameters.PerformLayout();
            this.tableLayoutPanel6.ResumeLayout(false);
            this.tableLayoutPanel6.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.panelCopyParameters.ResumeLayout(false);
            this.panelCopyParameters.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tabPageStatus.ResumeLayout(false);
            this.tabPageStatus.PerformLayout();
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel5.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
