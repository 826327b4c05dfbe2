/*
 * A modal dialog that edits a sync configuration object held in m_WrapperMethod. The caller passes
 * that object to InsertDecorator, which fills the three-choice action lists, checks the radio
 * button that matches the object's type and copies its settings into the controls. Clicking a mode
 * button replaces the object with a new instance of the chosen type and carries over its filter,
 * hash flag, encryption password and level. The encryption level is held in roleMethod until OK.
 * The OK handler then writes the custom actions (Customized mode only), the hash flag and that
 * level back and closes the dialog. Cancel skips this write-back, but a mode switch or an accepted
 * encryption dialog has already changed m_WrapperMethod.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Renci.Common;
using AirExplorer.Expressions;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using Renci.Consumers;
using Renci.Properties;
using Renci.Instances;
using CloudClient.Sync;
using AirExplorer.Filter;

namespace Renci.Schemes
{
	internal class AccountObserverSchema : Form
	{
		/// <summary>
		/// Configuration being edited. CalcDecorator swaps it for a new object on each mode change,
		/// so a caller must read this field after the dialog closes, not keep its own reference.
		/// </summary>
		internal ValMethod m_WrapperMethod;

		/// <summary>
		/// Whether hash comparison may be offered, as passed to InsertDecorator. ValidateDecorator
		/// uses it to allow the hash option again when encryption is switched off.
		/// </summary>
		private bool m_DefinitionMethod;

		/// <summary>
		/// Pending encryption level: 0 means off. CustomizeDecorator builds it as 1, plus one each
		/// for file names and folder names, so both give 3. It is copied to EncryptionLevel only by
		/// the OK handler.
		/// </summary>
		private int roleMethod;

		/// <summary>
		/// Component container that Dispose releases when it is not null.
		/// </summary>
		private System.ComponentModel.IContainer _RecordMethod = null;

		/// <summary>
		/// Cancel button. Its DialogResult is Cancel, and it is also the form's CancelButton.
		/// </summary>
		private Button bridgeMethod;

		private GroupBox m_RuleMethod;

		private Label m_AdvisorMethod;

		/// <summary>
		/// Action list for when the right side file is newer.
		/// </summary>
		private ComboBox m_InterceptorMethod;

		private Label m_ParameterMethod;

		/// <summary>
		/// Action list for when the left side file is newer.
		/// </summary>
		private ComboBox registryMethod;

		private Label _WatcherMethod;

		/// <summary>
		/// Action list for when an element exists only on the right side.
		/// </summary>
		private ComboBox instanceMethod;

		private Label databaseMethod;

		/// <summary>
		/// Action list for when an element exists only on the left side.
		/// </summary>
		private ComboBox _SingletonMethod;

		private Label m_TokenizerMethod;

		/// <summary>
		/// Mirror mode button, Tag "0", which maps to ResolverBaseExpression.
		/// </summary>
		private RadioButton _IdentifierMethod;

		/// <summary>
		/// Mirror update mode button, Tag "1", which maps to SetterMethod.
		/// </summary>
		private RadioButton objectMethod;

		/// <summary>
		/// Update mode button, Tag "2", which maps to ProducerMethod.
		/// </summary>
		private RadioButton paramsMethod;

		/// <summary>
		/// Bidirectional mode button, Tag "3", which maps to StatusMethod.
		/// </summary>
		private RadioButton refMethod;

		/// <summary>
		/// Customized mode button, Tag "4", which maps to InitializerModelConsumer. Only this mode
		/// enables the four action lists.
		/// </summary>
		private RadioButton m_MethodMethod;

		private Button collectionMethod;

		/// <summary>
		/// Hash comparison check box. SetDecorator uses its AutoCheck property as the flag for
		/// whether the option may be changed.
		/// </summary>
		private CheckBox schemaMethod;

		private LinkLabel m_StrategyMethod;

		private FlowLayoutPanel predicateMethod;

		private Button m_CodeMethod;

		/// <summary>
		/// Shows a text form of the current filter.
		/// </summary>
		private Label templateMethod;

		/// <summary>
		/// Encrypt uploads check box. Its CheckedChanged handler is ValidateDecorator, which also
		/// runs when code sets Checked.
		/// </summary>
		private CheckBox m_SystemMethod;

		private TableLayoutPanel requestMethod;

		/// <summary>
		/// Opens the encryption settings dialog. It is enabled only while encryption is checked.
		/// </summary>
		private Button m_ClientMethod;
		/// <summary>
		/// VisitDecorator must run first because it creates the controls. CloneDecorator then
		/// replaces their built-in English captions with the looked-up texts.
		/// </summary>
		public AccountObserverSchema()
		{
			this.VisitDecorator();
			this.CloneDecorator();
		}

		/// <summary>
		/// Returns a height that fits the check box text once wrapped. It measures the text on one
		/// line, divides by the control width, rounds up to whole lines, multiplies by the line
		/// height and adds 4. Example: text 800 px wide in a 388 px box gives ceil(2.06) = 3 lines;
		/// at 13 px per line that is 39 + 4 = 43.
		/// </summary>
		private static int DefineDecorator(CheckBox last)
		{
			int result;
			using (Graphics graphics = last.CreateGraphics())
			{
				SizeF sizeF = graphics.MeasureString(last.Text, last.Font);
				result = (int)((int)Math.Ceiling((double)sizeF.Width / (double)last.Width) * sizeF.Height) + 4;
			}
			return result;
		}

		/// <summary>
		/// Sets the title, button, label and option captions from text keys through the shared
		/// lookup.
		/// </summary>
		private void CloneDecorator()
		{
			this.Text = RuleListenerFilter.MoveTest().InterruptTest("SYNCHRONIZE") + " - " + RuleListenerFilter.MoveTest().InterruptTest("OPTIONS");
			this.bridgeMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("CANCEL");
			this.collectionMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("OK");
			this.m_TokenizerMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("ONLYLEFT");
			this.databaseMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("ONLYRIGHT");
			this._WatcherMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("LEFTNEWER");
			this.m_ParameterMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("RIGHTNEWER");
			this._IdentifierMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("MIRROR");
			this.objectMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("MIRRORUPDATE");
			this.paramsMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("UPDATE");
			this.refMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("BIDIRECTIONAL");
			this.m_MethodMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("CUSTOM");
			this.schemaMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("HASHCOMPAREOPTION");
			this.m_CodeMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("FILTER");
			this.m_StrategyMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("HELP");
			this.m_ClientMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("CONFIGURATION");
			this.m_SystemMethod.Text = RuleListenerFilter.MoveTest().InterruptTest("ENCRYPTUPLOADS");
			// Resized after its caption is replaced, because the new text may wrap onto a
			// different number of lines.
			this.schemaMethod.Height = AccountObserverSchema.DefineDecorator(this.schemaMethod);
		}

		/// <summary>
		/// Loads a configuration into the dialog; a null argument starts from a new
		/// ResolverBaseExpression, the Mirror type. extractcust decides whether hash comparison may
		/// be chosen. The lists must be filled before PatchDecorator selects items in them, because
		/// a SelectedItem that is not in the list selects nothing.
		/// </summary>
		internal void InsertDecorator(ValMethod syncMethod, bool extractcust)
		{
			if (syncMethod == null)
			{
				syncMethod = new ResolverBaseExpression();
			}
			this.m_WrapperMethod = syncMethod;
			this.UpdateDecorator();
			this.SearchDecorator();
			// roleMethod must be set before PatchDecorator checks the encrypt box. Otherwise
			// ValidateDecorator would see a level of 0 and open the encryption dialog while the
			// form is loading.
			this.roleMethod = this.m_WrapperMethod.EncryptionLevel;
			this.m_DefinitionMethod = extractcust;
			// SetDecorator must run before PatchDecorator, because PatchDecorator copies the hash
			// flag only into a check box whose option is available.
			this.SetDecorator(extractcust);
			this.PatchDecorator();
			if (!extractcust)
			{
				this.schemaMethod.Checked = false;
			}
			// Replaces the filter text that PatchDecorator just wrote with the filter's ToString
			// form.
			this.templateMethod.Text = this.m_WrapperMethod.Filter.ToString();
		}

		/// <summary>
		/// Checks the mode button that matches the runtime type of the configuration; the first
		/// matching test wins. An object of none of these five types leaves every button unchanged.
		/// </summary>
		private void SearchDecorator()
		{
			if (this.m_WrapperMethod is ResolverBaseExpression)
			{
				this._IdentifierMethod.Checked = true;
				return;
			}
			if (this.m_WrapperMethod is SetterMethod)
			{
				this.objectMethod.Checked = true;
				return;
			}
			if (this.m_WrapperMethod is ProducerMethod)
			{
				this.paramsMethod.Checked = true;
				return;
			}
			if (this.m_WrapperMethod is StatusMethod)
			{
				this.refMethod.Checked = true;
				return;
			}
			if (this.m_WrapperMethod is InitializerModelConsumer)
			{
				this.m_MethodMethod.Checked = true;
			}
		}

		/// <summary>
		/// Each list gets three entries from SortIndexer. Both "newer" lists offer CopyToRight,
		/// NoAction and CopyToLeft. The left-only list offers CopyToRight, NoAction and DeleteLeft;
		/// the right-only list offers CopyToLeft, NoAction and DeleteRight. A second call would add
		/// the entries twice.
		/// </summary>
		private void UpdateDecorator()
		{
			this.registryMethod.Items.Add(FacadeIdentifier.SortIndexer(SyncAction.CopyToRight));
			this.registryMethod.Items.Add(FacadeIdentifier.SortIndexer(SyncAction.NoAction));
			this.registryMethod.Items.Add(FacadeIdentifier.SortIndexer(SyncAction.CopyToLeft));
			this.m_InterceptorMethod.Items.Add(FacadeIdentifier.SortIndexer(SyncAction.CopyToRight));
			this.m_InterceptorMethod.Items.Add(FacadeIdentifier.SortIndexer(SyncAction.NoAction));
			this.m_InterceptorMethod.Items.Add(FacadeIdentifier.SortIndexer(SyncAction.CopyToLeft));
			this._SingletonMethod.Items.Add(FacadeIdentifier.SortIndexer(SyncAction.CopyToRight));
			this._SingletonMethod.Items.Add(FacadeIdentifier.SortIndexer(SyncAction.NoAction));
			this._SingletonMethod.Items.Add(FacadeIdentifier.SortIndexer(SyncAction.DeleteLeft));
			this.instanceMethod.Items.Add(FacadeIdentifier.SortIndexer(SyncAction.CopyToLeft));
			this.instanceMethod.Items.Add(FacadeIdentifier.SortIndexer(SyncAction.NoAction));
			this.instanceMethod.Items.Add(FacadeIdentifier.SortIndexer(SyncAction.DeleteRight));
		}

		/// <summary>
		/// Refreshes every control from m_WrapperMethod. It runs at load and after each mode
		/// switch. In preset modes the lists are disabled and only show the preset's four actions.
		/// </summary>
		private void PatchDecorator()
		{
			this.m_AdvisorMethod.Text = this.m_WrapperMethod.Description;
			if (this.m_WrapperMethod is InitializerModelConsumer)
			{
				this.registryMethod.Enabled = true;
				this.m_InterceptorMethod.Enabled = true;
				this._SingletonMethod.Enabled = true;
				this.instanceMethod.Enabled = true;
			}
			else
			{
				this.registryMethod.Enabled = false;
				this.m_InterceptorMethod.Enabled = false;
				this._SingletonMethod.Enabled = false;
				this.instanceMethod.Enabled = false;
			}
			// Each action is mapped through SortIndexer so that it equals one of the entries added
			// by UpdateDecorator.
			this.registryMethod.SelectedItem = FacadeIdentifier.SortIndexer(this.m_WrapperMethod.m_CustomerMethod);
			this.m_InterceptorMethod.SelectedItem = FacadeIdentifier.SortIndexer(this.m_WrapperMethod.decoratorMethod);
			this._SingletonMethod.SelectedItem = FacadeIdentifier.SortIndexer(this.m_WrapperMethod.pageMethod);
			this.instanceMethod.SelectedItem = FacadeIdentifier.SortIndexer(this.m_WrapperMethod.creatorMethod);
			this.templateMethod.Text = this.m_WrapperMethod.Filter.ReflectMessage().Replace(Environment.NewLine, "; ");
			// The hash flag is copied only while the option is allowed, so a disallowed option
			// stays unchecked.
			if (this.schemaMethod.AutoCheck)
			{
				this.schemaMethod.Checked = this.m_WrapperMethod.m_WriterMethod;
			}
			// Reads the object's EncryptionLevel, not roleMethod. A change in Checked raises
			// ValidateDecorator.
			this.m_SystemMethod.Checked = (this.m_WrapperMethod.EncryptionLevel > 0);
		}

		/// <summary>
		/// Cancel handler. It closes without the write-back that the OK handler does.
		/// </summary>
		private void PopDecorator(object instance, EventArgs vis)
		{
			this.Close();
		}

		/// <summary>
		/// Click handler for the five mode buttons. The shared settings are read from the old
		/// object before it is replaced, because the new instance starts with its own defaults. The
		/// four action fields are not carried over. A Tag outside "0" to "4" keeps the current
		/// object but still rewrites and refreshes it.
		/// </summary>
		private void CalcDecorator(object ident, EventArgs b)
		{
			RadioButton radioButton = (RadioButton)ident;
			PropertyUtilsInstance filter = this.m_WrapperMethod.Filter;
			bool writerMethod = this.m_WrapperMethod.m_WriterMethod;
			string encryptionPassword = this.m_WrapperMethod.EncryptionPassword;
			int encryptionLevel = this.m_WrapperMethod.EncryptionLevel;
			string text = (string)radioButton.Tag;
			if (!(text == "0"))
			{
				if (text == "1")
				{
					this.m_WrapperMethod = new SetterMethod();
				}
				else if (!(text == "2"))
				{
					if (text == "3")
					{
						this.m_WrapperMethod = new StatusMethod();
					}
					else if (text == "4")
					{
						this.m_WrapperMethod = new InitializerModelConsumer();
					}
				}
				else
				{
					this.m_WrapperMethod = new ProducerMethod();
				}
			}
			else
			{
				this.m_WrapperMethod = new ResolverBaseExpression();
			}
			// Copies the saved settings onto the new instance so that changing mode does not lose
			// the filter, hash flag or encryption.
			this.m_WrapperMethod.Filter = filter;
			this.m_WrapperMethod.m_WriterMethod = writerMethod;
			this.m_WrapperMethod.EncryptionPassword = encryptionPassword;
			this.m_WrapperMethod.EncryptionLevel = encryptionLevel;
			this.PatchDecorator();
		}

		/// <summary>
		/// OK handler. Only Customized mode parses the list texts back with GetIndexer; preset
		/// modes keep their own actions. roleMethod becomes the object's EncryptionLevel only here.
		/// The button's DialogResult of OK is what ShowDialog returns.
		/// </summary>
		private void ReflectDecorator(object asset, EventArgs connection)
		{
			if (this.m_MethodMethod.Checked)
			{
				this.m_WrapperMethod.m_CustomerMethod = FacadeIdentifier.GetIndexer(this.registryMethod.Text);
				this.m_WrapperMethod.decoratorMethod = FacadeIdentifier.GetIndexer(this.m_InterceptorMethod.Text);
				this.m_WrapperMethod.pageMethod = FacadeIdentifier.GetIndexer(this._SingletonMethod.Text);
				this.m_WrapperMethod.creatorMethod = FacadeIdentifier.GetIndexer(this.instanceMethod.Text);
			}
			this.m_WrapperMethod.m_WriterMethod = this.schemaMethod.Checked;
			this.m_WrapperMethod.EncryptionLevel = this.roleMethod;
			this.Close();
		}

		/// <summary>
		/// Opens the hash comparison help page. Any exception from starting it is swallowed, so a
		/// failure leaves the dialog as it was.
		/// </summary>
		private void CreateDecorator(object value, LinkLabelLinkClickedEventArgs cont)
		{
			try
			{
				System.Diagnostics.Process.Start("https://www.help-site.example/helphash.php");
			}
			catch
			{
			}
		}

		/// <summary>
		/// Edits m_WrapperMethod.Filter in a child dialog. The filter label is refreshed only when
		/// that dialog returns OK.
		/// </summary>
		private void FindDecorator(object res, EventArgs counter)
		{
			using (PrototypeUtilsInstance filterManagerDlg = new PrototypeUtilsInstance(this.m_WrapperMethod.Filter))
			{
				if (filterManagerDlg.ShowDialog() == DialogResult.OK)
				{
					this.templateMethod.Text = this.m_WrapperMethod.Filter.ToString();
				}
			}
		}

		/// <summary>
		/// Shown handler; Shown is raised only the first time the form is displayed. The mode
		/// buttons are wired here, after InsertDecorator's setup, so the handlers are attached
		/// once.
		/// </summary>
		private void VerifyDecorator(object last, EventArgs b)
		{
			this._IdentifierMethod.Click += this.CalcDecorator;
			this.objectMethod.Click += this.CalcDecorator;
			this.paramsMethod.Click += this.CalcDecorator;
			this.refMethod.Click += this.CalcDecorator;
			this.m_MethodMethod.Click += this.CalcDecorator;
		}

		private void DestroyDecorator()
		{
			// Passes this form and true to a shared helper.
			DicUtilsInstance.SearchIndexer().CalcIndexer().OrderException(this, true);
		}

		/// <summary>
		/// Load handler; it only forwards to DestroyDecorator.
		/// </summary>
		private void DisableDecorator(object last, EventArgs pol)
		{
			this.DestroyDecorator();
		}

		/// <summary>
		/// When applylast is false, AutoCheck off stops clicks from toggling the hash box and the
		/// box is cleared. If the shared PatchIndexer check fails, the box is instead enabled only
		/// when the option is allowed. Otherwise it stays enabled, and its text colour comes from
		/// the shared helper, which differs for the allowed and not allowed cases.
		/// </summary>
		private void SetDecorator(bool applylast)
		{
			this.schemaMethod.AutoCheck = applylast;
			if (!this.schemaMethod.AutoCheck)
			{
				this.schemaMethod.Checked = false;
			}
			if (!DicUtilsInstance.SearchIndexer().PatchIndexer())
			{
				this.schemaMethod.Enabled = this.schemaMethod.AutoCheck;
				return;
			}
			if (this.schemaMethod.AutoCheck)
			{
				this.schemaMethod.ForeColor = DicUtilsInstance.SearchIndexer().CalcIndexer().ComputeBatchProxy;
				return;
			}
			this.schemaMethod.ForeColor = DicUtilsInstance.SearchIndexer().CalcIndexer().MoveBatchProxy();
		}

		/// <summary>
		/// Runs on every change to the encrypt box, including changes made by code. If
		/// ValidateStruct fails while the box is checked, the box is unchecked and a ServiceRequest
		/// dialog is shown. The uncheck re-enters this handler, which then takes the unchecked
		/// path.
		/// </summary>
		private void ValidateDecorator(object sender, EventArgs reg)
		{
			if (!WriterModelConsumer.ValidateStruct() && this.m_SystemMethod.Checked)
			{
				this.m_SystemMethod.Checked = false;
				ServiceRequest serviceRequest = new ServiceRequest();
				serviceRequest.ShowDialog();
				serviceRequest.Dispose();
				return;
			}
			// The configuration button follows the encrypt box.
			this.m_ClientMethod.Enabled = this.m_SystemMethod.Checked;
			// Hash comparison is allowed only if the caller allowed it and encryption is off.
			this.SetDecorator(this.m_DefinitionMethod ? (!this.m_SystemMethod.Checked) : false);
			if (this.m_SystemMethod.Checked)
			{
				// Turning encryption on with no level set opens the settings dialog at once. If
				// that dialog is cancelled, the box is unchecked again to match roleMethod of 0.
				if (this.roleMethod == 0)
				{
					this.CustomizeDecorator(sender, reg);
					if (this.roleMethod == 0)
					{
						// Unchecking re-enters this handler through CheckedChanged, which sets
						// roleMethod to 0 again and disables the configuration button.
						this.m_SystemMethod.Checked = false;
					}
					return;
				}
			}
			else
			{
				// Turning encryption off clears the pending level, but the password stays on
				// m_WrapperMethod.
				this.roleMethod = 0;
			}
		}

		/// <summary>
		/// Opens the encryption dialog with the current password, file names flag set when
		/// roleMethod &gt; 1 and folder names flag set when roleMethod &gt; 2. Example: roleMethod
		/// 2 opens with file names on and folder names off. On OK the password goes straight onto
		/// m_WrapperMethod and roleMethod is rebuilt. Cancel leaves both unchanged.
		/// </summary>
		private void CustomizeDecorator(object res, EventArgs connection)
		{
			using (FormEncryptionSettings encryptionSettingsDlg = new FormEncryptionSettings(this.m_WrapperMethod.EncryptionPassword, this.roleMethod > 1, this.roleMethod > 2, true, true))
			{
				if (encryptionSettingsDlg.ShowDialog() == DialogResult.OK)
				{
					this.m_WrapperMethod.EncryptionPassword = encryptionSettingsDlg.Password;
					// Level 1 plus one for each name option chosen; file names alone gives 2.
					this.roleMethod = 1;
					if (encryptionSettingsDlg.EncryptFileNames)
					{
						this.roleMethod++;
					}
					if (encryptionSettingsDlg.EncryptFolderNames)
					{
						this.roleMethod++;
					}
				}
			}
		}

		/// <summary>
		/// Releases the component container only on an explicit dispose, then lets Form release the
		/// controls.
		/// </summary>
		protected override void Dispose(bool isinit)
		{
			if (isinit && this._RecordMethod != null)
			{
				this._RecordMethod.Dispose();
			}
			base.Dispose(isinit);
		}

		/// <summary>
		/// Builds the controls, their layout and their event wiring. Cancel runs PopDecorator, OK
		/// runs ReflectDecorator, Help runs CreateDecorator, the filter button runs FindDecorator,
		/// the encrypt box runs ValidateDecorator, the configuration button runs
		/// CustomizeDecorator, and Load and Shown are handled too. Captions set here are replaced
		/// by CloneDecorator.
		/// </summary>
		private void VisitDecorator()
		{
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(AccountObserverSchema));
			this.bridgeMethod = new System.Windows.Forms.Button();
			this.m_RuleMethod = new System.Windows.Forms.GroupBox();
			this.m_AdvisorMethod = new System.Windows.Forms.Label();
			this.m_InterceptorMethod = new System.Windows.Forms.ComboBox();
			this.m_ParameterMethod = new System.Windows.Forms.Label();
			this.registryMethod = new System.Windows.Forms.ComboBox();
			this._WatcherMethod = new System.Windows.Forms.Label();
			this.instanceMethod = new System.Windows.Forms.ComboBox();
			this.databaseMethod = new System.Windows.Forms.Label();
			this._SingletonMethod = new System.Windows.Forms.ComboBox();
			this.m_TokenizerMethod = new System.Windows.Forms.Label();
			this._IdentifierMethod = new System.Windows.Forms.RadioButton();
			this.objectMethod = new System.Windows.Forms.RadioButton();
			this.paramsMethod = new System.Windows.Forms.RadioButton();
			this.refMethod = new System.Windows.Forms.RadioButton();
			this.m_MethodMethod = new System.Windows.Forms.RadioButton();
			this.collectionMethod = new System.Windows.Forms.Button();
			this.schemaMethod = new System.Windows.Forms.CheckBox();
			this.m_StrategyMethod = new System.Windows.Forms.LinkLabel();
			this.predicateMethod = new System.Windows.Forms.FlowLayoutPanel();
			this.m_CodeMethod = new System.Windows.Forms.Button();
			this.templateMethod = new System.Windows.Forms.Label();
			this.m_SystemMethod = new System.Windows.Forms.CheckBox();
			this.requestMethod = new System.Windows.Forms.TableLayoutPanel();
			this.m_ClientMethod = new System.Windows.Forms.Button();
			// Layout is suspended while many properties change, so the panels do not lay out again
			// after each one; it resumes at the end.
			this.m_RuleMethod.SuspendLayout();
			this.predicateMethod.SuspendLayout();
			this.requestMethod.SuspendLayout();
			base.SuspendLayout();
			this.bridgeMethod.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.bridgeMethod.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bridgeMethod.Location = new System.Drawing.Point(485, 356);
			this.bridgeMethod.Name = "buttonCancel";
			this.bridgeMethod.Size = new System.Drawing.Size(75, 23);
			this.bridgeMethod.TabIndex = 10;
			this.bridgeMethod.Text = "Cancel";
			this.bridgeMethod.UseVisualStyleBackColor = true;
			this.bridgeMethod.Click += new System.EventHandler(this.PopDecorator);
			this.m_RuleMethod.Controls.Add(this.m_AdvisorMethod);
			this.m_RuleMethod.Controls.Add(this.m_InterceptorMethod);
			this.m_RuleMethod.Controls.Add(this.m_ParameterMethod);
			this.m_RuleMethod.Controls.Add(this.registryMethod);
			this.m_RuleMethod.Controls.Add(this._WatcherMethod);
			this.m_RuleMethod.Controls.Add(this.instanceMethod);
			this.m_RuleMethod.Controls.Add(this.databaseMethod);
			this.m_RuleMethod.Controls.Add(this._SingletonMethod);
			this.m_RuleMethod.Controls.Add(this.m_TokenizerMethod);
			this.m_RuleMethod.Location = new System.Drawing.Point(172, 12);
			this.m_RuleMethod.Name = "groupBox1";
			this.m_RuleMethod.Size = new System.Drawing.Size(388, 198);
			this.m_RuleMethod.TabIndex = 5;
			this.m_RuleMethod.TabStop = false;
			this.m_AdvisorMethod.Location = new System.Drawing.Point(6, 16);
			this.m_AdvisorMethod.Name = "labelDescription";
			this.m_AdvisorMethod.Size = new System.Drawing.Size(375, 33);
			this.m_AdvisorMethod.TabIndex = 0;
			this.m_AdvisorMethod.Text = "Description";
			this.m_InterceptorMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_InterceptorMethod.FormattingEnabled = true;
			this.m_InterceptorMethod.Location = new System.Drawing.Point(235, 153);
			this.m_InterceptorMethod.Name = "comboBoxRightNewer";
			this.m_InterceptorMethod.Size = new System.Drawing.Size(146, 21);
			this.m_InterceptorMethod.TabIndex = 8;
			this.m_ParameterMethod.Location = new System.Drawing.Point(6, 156);
			this.m_ParameterMethod.Name = "labelRightNewer";
			this.m_ParameterMethod.Size = new System.Drawing.Size(223, 13);
			this.m_ParameterMethod.TabIndex = 7;
			this.m_ParameterMethod.Text = "The right side file is newer";
			this.m_ParameterMethod.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.registryMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.registryMethod.FormattingEnabled = true;
			this.registryMethod.Location = new System.Drawing.Point(235, 122);
			this.registryMethod.Name = "comboBoxLeftNewer";
			this.registryMethod.Size = new System.Drawing.Size(146, 21);
			this.registryMethod.TabIndex = 6;
			this._WatcherMethod.Location = new System.Drawing.Point(6, 125);
			this._WatcherMethod.Name = "labelLeftNewer";
			this._WatcherMethod.Size = new System.Drawing.Size(223, 13);
			this._WatcherMethod.TabIndex = 5;
			this._WatcherMethod.Text = "The left side file is newer";
			this._WatcherMethod.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.instanceMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.instanceMethod.FormattingEnabled = true;
			this.instanceMethod.Location = new System.Drawing.Point(235, 88);
			this.instanceMethod.Name = "comboBoxOnlyRight";
			this.instanceMethod.Size = new System.Drawing.Size(146, 21);
			this.instanceMethod.TabIndex = 4;
			this.databaseMethod.Location = new System.Drawing.Point(6, 91);
			this.databaseMethod.Name = "labelOnlyRight";
			this.databaseMethod.Size = new System.Drawing.Size(223, 13);
			this.databaseMethod.TabIndex = 3;
			this.databaseMethod.Text = "The element only exists on the right side:";
			this.databaseMethod.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this._SingletonMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._SingletonMethod.FormattingEnabled = true;
			this._SingletonMethod.Location = new System.Drawing.Point(235, 54);
			this._SingletonMethod.Name = "comboBoxOnlyLeft";
			this._SingletonMethod.Size = new System.Drawing.Size(146, 21);
			this._SingletonMethod.TabIndex = 2;
			this.m_TokenizerMethod.Location = new System.Drawing.Point(6, 57);
			this.m_TokenizerMethod.Name = "labelOnlyLeft";
			this.m_TokenizerMethod.Size = new System.Drawing.Size(223, 13);
			this.m_TokenizerMethod.TabIndex = 1;
			this.m_TokenizerMethod.Text = "The element only exists on the left side:";
			this.m_TokenizerMethod.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this._IdentifierMethod.Appearance = System.Windows.Forms.Appearance.Button;
			this._IdentifierMethod.Location = new System.Drawing.Point(12, 12);
			this._IdentifierMethod.Name = "radioButtonMirror";
			this._IdentifierMethod.Size = new System.Drawing.Size(154, 30);
			this._IdentifierMethod.TabIndex = 0;
			this._IdentifierMethod.TabStop = true;
			// CalcDecorator reads these Tag strings, "0" to "4", to pick the configuration type;
			// they must stay in step with its tests.
			this._IdentifierMethod.Tag = "0";
			this._IdentifierMethod.Text = "Mirror";
			this._IdentifierMethod.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this._IdentifierMethod.UseVisualStyleBackColor = true;
			this.objectMethod.Appearance = System.Windows.Forms.Appearance.Button;
			this.objectMethod.Location = new System.Drawing.Point(12, 48);
			this.objectMethod.Name = "radioButtonMirrorUpdate";
			this.objectMethod.Size = new System.Drawing.Size(154, 30);
			this.objectMethod.TabIndex = 1;
			this.objectMethod.TabStop = true;
			this.objectMethod.Tag = "1";
			this.objectMethod.Text = "Mirror update";
			this.objectMethod.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.objectMethod.UseVisualStyleBackColor = true;
			this.paramsMethod.Appearance = System.Windows.Forms.Appearance.Button;
			this.paramsMethod.Location = new System.Drawing.Point(12, 84);
			this.paramsMethod.Name = "radioButtonUpdate";
			this.paramsMethod.Size = new System.Drawing.Size(154, 30);
			this.paramsMethod.TabIndex = 2;
			this.paramsMethod.TabStop = true;
			this.paramsMethod.Tag = "2";
			this.paramsMethod.Text = "Update";
			this.paramsMethod.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.paramsMethod.UseVisualStyleBackColor = true;
			this.refMethod.Appearance = System.Windows.Forms.Appearance.Button;
			this.refMethod.Location = new System.Drawing.Point(12, 120);
			this.refMethod.Name = "radioButtonBidirectional";
			this.refMethod.Size = new System.Drawing.Size(154, 30);
			this.refMethod.TabIndex = 3;
			this.refMethod.TabStop = true;
			this.refMethod.Tag = "3";
			this.refMethod.Text = "Bidirectional";
			this.refMethod.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.refMethod.UseVisualStyleBackColor = true;
			this.m_MethodMethod.Appearance = System.Windows.Forms.Appearance.Button;
			this.m_MethodMethod.Location = new System.Drawing.Point(12, 156);
			this.m_MethodMethod.Name = "radioButtonCustomized";
			this.m_MethodMethod.Size = new System.Drawing.Size(154, 30);
			this.m_MethodMethod.TabIndex = 4;
			this.m_MethodMethod.TabStop = true;
			this.m_MethodMethod.Tag = "4";
			this.m_MethodMethod.Text = "Customized";
			this.m_MethodMethod.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.m_MethodMethod.UseVisualStyleBackColor = true;
			this.collectionMethod.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			// Clicking OK makes ShowDialog return OK after ReflectDecorator has written the
			// settings back.
			this.collectionMethod.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.collectionMethod.Location = new System.Drawing.Point(407, 356);
			this.collectionMethod.Name = "buttonOK";
			this.collectionMethod.Size = new System.Drawing.Size(75, 23);
			this.collectionMethod.TabIndex = 9;
			this.collectionMethod.Text = "OK";
			this.collectionMethod.UseVisualStyleBackColor = true;
			this.collectionMethod.Click += new System.EventHandler(this.ReflectDecorator);
			this.schemaMethod.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
			this.schemaMethod.Location = new System.Drawing.Point(3, 3);
			// The hash box is capped at 388 by 40 px; DefineDecorator later resizes it to fit its
			// translated text.
			this.schemaMethod.MaximumSize = new System.Drawing.Size(388, 40);
			this.schemaMethod.Name = "checkBoxCompare";
			this.schemaMethod.Size = new System.Drawing.Size(388, 40);
			this.schemaMethod.TabIndex = 0;
			this.schemaMethod.Text = "Compare the files content to check if the files are equal when it is possible (Hash comparison)";
			this.schemaMethod.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.schemaMethod.UseVisualStyleBackColor = true;
			this.m_StrategyMethod.AutoSize = true;
			this.m_StrategyMethod.Location = new System.Drawing.Point(18, 46);
			this.m_StrategyMethod.Margin = new System.Windows.Forms.Padding(18, 0, 3, 0);
			this.m_StrategyMethod.Name = "linkLabelHelpHash";
			this.m_StrategyMethod.Size = new System.Drawing.Size(29, 13);
			this.m_StrategyMethod.TabIndex = 1;
			this.m_StrategyMethod.TabStop = true;
			this.m_StrategyMethod.Text = "Help";
			this.m_StrategyMethod.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.CreateDecorator);
			this.predicateMethod.Controls.Add(this.schemaMethod);
			this.predicateMethod.Controls.Add(this.m_StrategyMethod);
			this.predicateMethod.Location = new System.Drawing.Point(172, 249);
			this.predicateMethod.Name = "flowLayoutPanel1";
			this.predicateMethod.Size = new System.Drawing.Size(388, 65);
			this.predicateMethod.TabIndex = 8;
			this.m_CodeMethod.Location = new System.Drawing.Point(175, 217);
			this.m_CodeMethod.Name = "buttonFilter";
			this.m_CodeMethod.Size = new System.Drawing.Size(104, 23);
			this.m_CodeMethod.TabIndex = 6;
			// "button1" is only the built-in caption; CloneDecorator replaces it.
			this.m_CodeMethod.Text = "button1";
			this.m_CodeMethod.UseVisualStyleBackColor = true;
			this.m_CodeMethod.Click += new System.EventHandler(this.FindDecorator);
			this.templateMethod.Location = new System.Drawing.Point(285, 222);
			this.templateMethod.Name = "labelFilter";
			this.templateMethod.Size = new System.Drawing.Size(275, 18);
			this.templateMethod.TabIndex = 7;
			this.m_SystemMethod.AutoSize = true;
			this.m_SystemMethod.Location = new System.Drawing.Point(3, 3);
			this.m_SystemMethod.Name = "checkBoxEncrypt";
			this.m_SystemMethod.Size = new System.Drawing.Size(104, 17);
			this.m_SystemMethod.TabIndex = 11;
			this.m_SystemMethod.Text = "Encrypt Uploads";
			this.m_SystemMethod.UseVisualStyleBackColor = true;
			this.m_SystemMethod.CheckedChanged += new System.EventHandler(this.ValidateDecorator);
			this.requestMethod.ColumnCount = 2;
			this.requestMethod.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			// The first column sizes to the encrypt box, and the configuration button takes the
			// remaining width.
			this.requestMethod.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.requestMethod.Controls.Add(this.m_ClientMethod, 1, 0);
			this.requestMethod.Controls.Add(this.m_SystemMethod, 0, 0);
			this.requestMethod.Location = new System.Drawing.Point(172, 321);
			this.requestMethod.Name = "tableLayoutPanel1";
			this.requestMethod.RowCount = 1;
			this.requestMethod.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.requestMethod.Size = new System.Drawing.Size(388, 29);
			this.requestMethod.TabIndex = 12;
			this.m_ClientMethod.AutoSize = true;
			this.m_ClientMethod.Location = new System.Drawing.Point(113, 3);
			this.m_ClientMethod.Name = "buttonEncryptConfig";
			this.m_ClientMethod.Size = new System.Drawing.Size(79, 23);
			this.m_ClientMethod.TabIndex = 12;
			this.m_ClientMethod.Text = "Configuration";
			this.m_ClientMethod.UseVisualStyleBackColor = true;
			this.m_ClientMethod.Click += new System.EventHandler(this.CustomizeDecorator);
			// Enter presses OK and Esc presses Cancel, and both run their Click handlers.
			base.AcceptButton = this.collectionMethod;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.CancelButton = this.bridgeMethod;
			base.ClientSize = new System.Drawing.Size(572, 391);
			base.Controls.Add(this.requestMethod);
			base.Controls.Add(this.templateMethod);
			base.Controls.Add(this.m_CodeMethod);
			base.Controls.Add(this.predicateMethod);
			base.Controls.Add(this.collectionMethod);
			base.Controls.Add(this.m_MethodMethod);
			base.Controls.Add(this.refMethod);
			base.Controls.Add(this.paramsMethod);
			base.Controls.Add(this.objectMethod);
			base.Controls.Add(this._IdentifierMethod);
			base.Controls.Add(this.m_RuleMethod);
			base.Controls.Add(this.bridgeMethod);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "FormSyncConfig";
			base.ShowInTaskbar = false;
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Configurate";
			// Load runs DisableDecorator; Shown wires the mode buttons once the form is first
			// displayed.
			base.Load += new System.EventHandler(this.DisableDecorator);
			base.Shown += new System.EventHandler(this.VerifyDecorator);
			this.m_RuleMethod.ResumeLayout(false);
			this.predicateMethod.ResumeLayout(false);
			this.predicateMethod.PerformLayout();
			this.requestMethod.ResumeLayout(false);
			this.requestMethod.PerformLayout();
			base.ResumeLayout(false);
		}
	}
}
