/*
 * A settings panel for a synchronization filter: name include and exclude patterns, older-than and
 * newer-than date rules, smaller-than and larger-than size rules, a root-only switch and a
 * filter-while-comparing switch. The constructor binds the choice lists for units and period
 * types, then puts localized captions on the controls. PushWriter copies a PropertyUtilsInstance
 * into the controls and keeps a reference to it. PrepareWriter writes the edited control values
 * back into that same object, so PushWriter must be called first. The two period-type handlers
 * show only the inputs that match the chosen period kind.
 */
using Renci.Instances;
using CloudClient.Sync;
using AirExplorer.Filter;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AirExplorer.Listeners;

namespace AirExplorer.Resolver
{
    class WorkerMethod : UserControl
    {
        /// <summary>
        /// The definition being edited. It stays null until PushWriter runs, and PrepareWriter
        /// writes straight into it.
        /// </summary>
        private PropertyUtilsInstance m_Definition;
        /// <summary>
        /// Owns components created with it, such as toolTip1, so Dispose can release them together.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBoxDateFilter;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.DateTimePicker dateTimePickerNewFilesDateTime;
        private System.Windows.Forms.DateTimePicker dateTimePickerOldFilesDateTime;
        private System.Windows.Forms.CheckBox checkBoxExcludeOldFiles;
        private System.Windows.Forms.ComboBox comboBoxOldFilesUnit;
        private System.Windows.Forms.NumericUpDown numericUpDownOldFilesValue;
        private System.Windows.Forms.ComboBox comboBoxOlderDatePeriodType;
        private System.Windows.Forms.ComboBox comboBoxNewFilesUnit;
        private System.Windows.Forms.NumericUpDown numericUpDownNewFilesValue;
        private System.Windows.Forms.ComboBox comboBoxNewerDatePeriodType;
        private System.Windows.Forms.CheckBox checkBoxExcludeNewFiles;
        private System.Windows.Forms.GroupBox groupBoxSizeFilter;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ComboBox comboBoxUpperSizeUnits;
        private System.Windows.Forms.CheckBox checkBoxExcludeSmallerThan;
        private System.Windows.Forms.CheckBox checkBoxExcludeLargerThan;
        private System.Windows.Forms.NumericUpDown numericUpDownLowerSizeLimit;
        private System.Windows.Forms.NumericUpDown numericUpDownUpperSizeLimit;
        private System.Windows.Forms.ComboBox comboBoxLowerSizeUnits;
        private System.Windows.Forms.GroupBox groupBoxNameFilter;
        private System.Windows.Forms.TextBox textBoxExclude;
        private System.Windows.Forms.LinkLabel linkLabelMoreInfo;
        private System.Windows.Forms.Label labelOneCondition;
        private System.Windows.Forms.Label labelExamples;
        private System.Windows.Forms.TextBox textBoxInclude;
        private System.Windows.Forms.Label labelInclude;
        private System.Windows.Forms.Label labelExclude;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.CheckBox checkBoxOnlyRoot;
        private System.Windows.Forms.CheckBox checkBoxFilterWhileComparing;
        private System.Windows.Forms.ToolTip toolTip1;

        /// <summary>
        /// InitializeComponent must run first because every binding below uses controls it creates.
        /// Each paired combo box (old/new, lower/upper) gets its own list instance. Two controls
        /// bound to one list object share a CurrencyManager in the same BindingContext, so changing
        /// one selection would move the other.
        /// </summary>
        public WorkerMethod()
        {
            InitializeComponent();
            // Each entry pairs a localized caption with the TimeUnits value that PrepareWriter
            // later reads back through SelectedValue.
            var comboboxItems = new List<KeyValuePair<string, TimeUnits>>();
            comboboxItems.Add(new KeyValuePair<string, TimeUnits>(RuleListenerFilter.MoveTest().InterruptTest("DAYS"), TimeUnits.Days));
            comboboxItems.Add(new KeyValuePair<string, TimeUnits>(RuleListenerFilter.MoveTest().InterruptTest("HOURS"), TimeUnits.Hours));
            comboboxItems.Add(new KeyValuePair<string, TimeUnits>(RuleListenerFilter.MoveTest().InterruptTest("MINUTES"), TimeUnits.Minutes));

            this.comboBoxOldFilesUnit.DisplayMember = "key";
            this.comboBoxOldFilesUnit.ValueMember = "value";
            this.comboBoxOldFilesUnit.DataSource = comboboxItems;
            // Choosing index 0 up front means SelectedValue is never null before PushWriter.
            // PrepareWriter's unboxing casts depend on that.
            this.comboBoxOldFilesUnit.SelectedIndex = 0;
            this.comboBoxNewFilesUnit.DisplayMember = "key";
            this.comboBoxNewFilesUnit.ValueMember = "value";
            // This is a copy of comboboxItems, not the same list, so the old and new unit
            // selections stay independent.
            this.comboBoxNewFilesUnit.DataSource = new List<KeyValuePair<string, TimeUnits>>(comboboxItems);
            this.comboBoxNewFilesUnit.SelectedIndex = 0;

            var sizeUnitsComboboxItems = new List<KeyValuePair<string, SizeUnits>>();
            // The display text for each size unit comes from FacadeIdentifier.QueryStub. This data
            // source replaces the designer's literal "bytes/KB/MB" items as the values the combo
            // returns.
            sizeUnitsComboboxItems.Add(new KeyValuePair<string, SizeUnits>(FacadeIdentifier.QueryStub(SizeUnits.bytes), SizeUnits.bytes));
            sizeUnitsComboboxItems.Add(new KeyValuePair<string, SizeUnits>(FacadeIdentifier.QueryStub(SizeUnits.KB), SizeUnits.KB));
            sizeUnitsComboboxItems.Add(new KeyValuePair<string, SizeUnits>(FacadeIdentifier.QueryStub(SizeUnits.MB), SizeUnits.MB));

            this.comboBoxLowerSizeUnits.DisplayMember = "key";
            this.comboBoxLowerSizeUnits.ValueMember = "value";
            this.comboBoxLowerSizeUnits.DataSource = sizeUnitsComboboxItems;
            this.comboBoxLowerSizeUnits.SelectedIndex = 0;
            this.comboBoxUpperSizeUnits.DisplayMember = "key";
            this.comboBoxUpperSizeUnits.ValueMember = "value";
            this.comboBoxUpperSizeUnits.DataSource = new List<KeyValuePair<string, SizeUnits>>(sizeUnitsComboboxItems);
            this.comboBoxUpperSizeUnits.SelectedIndex = 0;

            // Order matters. SpecifyPeriod is first, so index 0 selects it, and it matches the
            // designer state where the date picker is hidden and the number and unit are shown.
            var datePeriodItems = new List<KeyValuePair<string, DatePeriodType>>();
            datePeriodItems.Add(new KeyValuePair<string, DatePeriodType>(FacadeIdentifier.CloneStub(DatePeriodType.SpecifyPeriod), DatePeriodType.SpecifyPeriod));
            datePeriodItems.Add(new KeyValuePair<string, DatePeriodType>(FacadeIdentifier.CloneStub(DatePeriodType.SpecifyDate), DatePeriodType.SpecifyDate));
            datePeriodItems.Add(new KeyValuePair<string, DatePeriodType>(FacadeIdentifier.CloneStub(DatePeriodType.ThisMonth), DatePeriodType.ThisMonth));
            datePeriodItems.Add(new KeyValuePair<string, DatePeriodType>(FacadeIdentifier.CloneStub(DatePeriodType.ThisYear), DatePeriodType.ThisYear));

            this.comboBoxOlderDatePeriodType.DisplayMember = "key";
            this.comboBoxOlderDatePeriodType.ValueMember = "value";
            this.comboBoxOlderDatePeriodType.DataSource = datePeriodItems;
            // The SelectedIndexChanged handler was attached in InitializeComponent, so binding and
            // selecting here can already run it and set the visibility of the period inputs.
            this.comboBoxOlderDatePeriodType.SelectedIndex = 0;
            this.comboBoxNewerDatePeriodType.DisplayMember = "key";
            this.comboBoxNewerDatePeriodType.ValueMember = "value";
            this.comboBoxNewerDatePeriodType.DataSource =
                new List<KeyValuePair<string, DatePeriodType>>(datePeriodItems);
            this.comboBoxNewerDatePeriodType.SelectedIndex = 0;
            // Runs last so the localized captions overwrite the designer's English defaults.
            Translate();
        }

        /// <summary>
        /// Every caption is fetched by key through RuleListenerFilter.MoveTest().InterruptTest. The
        /// results replace the Text values set in InitializeComponent.
        /// </summary>
        private void Translate()
        {
            checkBoxExcludeOldFiles.Text = RuleListenerFilter.MoveTest().InterruptTest("EXCLUDEOLDER");
            labelExclude.Text = RuleListenerFilter.MoveTest().InterruptTest("EXCLUDEMATCHING");
            labelOneCondition.Text = RuleListenerFilter.MoveTest().InterruptTest("ONECONDITIONLINE");
            // Only the prefix is localized. The sample patterns are fixed text and are separated
            // by spaces here, replacing the semicolon-separated designer text.
            labelExamples.Text = RuleListenerFilter.MoveTest().InterruptTest("EXAMPLES") + " *.ini   */thumbs.db   /subfolder/*.txt";
            linkLabelMoreInfo.Text = RuleListenerFilter.MoveTest().InterruptTest("MOREEXAMPLES");
            groupBoxNameFilter.Text = RuleListenerFilter.MoveTest().InterruptTest("NAMEFILTER");
            groupBoxDateFilter.Text = RuleListenerFilter.MoveTest().InterruptTest("DATEFILTER");
            groupBoxSizeFilter.Text = RuleListenerFilter.MoveTest().InterruptTest("SIZEFILTER");
            checkBoxExcludeLargerThan.Text = RuleListenerFilter.MoveTest().InterruptTest("EXCLUDELARGERTHAN");
            checkBoxExcludeNewFiles.Text = RuleListenerFilter.MoveTest().InterruptTest("EXCLUDENEWERTHAN");
            checkBoxExcludeSmallerThan.Text = RuleListenerFilter.MoveTest().InterruptTest("EXCLUDESMALLERTHAN");
            checkBoxExcludeOldFiles.Text = RuleListenerFilter.MoveTest().InterruptTest("EXCLUDEOLDER");
            checkBoxOnlyRoot.Text = RuleListenerFilter.MoveTest().InterruptTest("SYNCONLYROOT");
            labelInclude.Text = RuleListenerFilter.MoveTest().InterruptTest("INCLUDEONLY");
            checkBoxFilterWhileComparing.Text = RuleListenerFilter.MoveTest().InterruptTest("FILTERWHILECOMPARE");
            // The tooltip text set in InitializeComponent is replaced with the localized help
            // string.
            toolTip1.SetToolTip(checkBoxFilterWhileComparing, RuleListenerFilter.MoveTest().InterruptTest("FILTERWHILECOMPAREHELP"));
        }

        /// <summary>
        /// Loads a definition into the controls. The reference is kept so PrepareWriter can write
        /// back into the same object.
        /// </summary>
        public void PushWriter(PropertyUtilsInstance def)
        {
            m_Definition = def;
            this.textBoxExclude.Text = m_Definition.ReflectMessage();
            this.textBoxInclude.Text = m_Definition.IncludeFilter;
            checkBoxExcludeLargerThan.Checked = m_Definition.VisitMessage();
            checkBoxExcludeSmallerThan.Checked = m_Definition.DisableMessage();
            checkBoxExcludeNewFiles.Checked = m_Definition.PublishMessage();
            checkBoxExcludeOldFiles.Checked = m_Definition.FlushMessage();
            // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum.
            // These two controls have a Minimum of 1, so a stored 0 or a negative value fails
            // here.
            this.numericUpDownOldFilesValue.Value = m_Definition.OldFilesValue;
            numericUpDownNewFilesValue.Value = m_Definition.NewFilesValue;
            numericUpDownLowerSizeLimit.Value = m_Definition.StopMessage();
            numericUpDownUpperSizeLimit.Value = m_Definition.PostMessage();
            // Setting the period types triggers their SelectedIndexChanged handlers, which updates
            // which date inputs are visible for the loaded values.
            this.comboBoxOlderDatePeriodType.SelectedValue = m_Definition.OlderDatePeriodType;
            this.comboBoxNewerDatePeriodType.SelectedValue = m_Definition.NewerDatePeriodType;
            this.comboBoxOldFilesUnit.SelectedValue = m_Definition.OldFilesUnit;
            comboBoxNewFilesUnit.SelectedValue = m_Definition.NewFilesUnit;
            // DateTimePicker.Value also throws when the date lies outside the picker's
            // MinDate..MaxDate range.
            this.dateTimePickerOldFilesDateTime.Value = m_Definition.OldFilesDateTime;
            this.dateTimePickerNewFilesDateTime.Value = m_Definition.NewFilesDateTime;
            // SelectedValue matches against the bound SizeUnits values. If the value isn't in the
            // list, the selection is not set to it.
            this.comboBoxLowerSizeUnits.SelectedValue = m_Definition.EnableMessage();
            comboBoxUpperSizeUnits.SelectedValue = m_Definition.InvokeMessage();
            this.checkBoxOnlyRoot.Checked = m_Definition.SyncOnlyRoot;
            checkBoxFilterWhileComparing.Checked = m_Definition.FilterWhileComparing;
        }

        /// <summary>
        /// The reverse of PushWriter, field by field. It calls m_Definition without a null check,
        /// so PushWriter must have run first.
        /// </summary>
        public void PrepareWriter()
        {
            this.m_Definition.CreateMessage(this.textBoxExclude.Text);
            this.m_Definition.IncludeFilter = this.textBoxInclude.Text;
            this.m_Definition.AwakeMessage(checkBoxExcludeLargerThan.Checked);
            this.m_Definition.ValidateMessage(checkBoxExcludeSmallerThan.Checked);
            this.m_Definition.TestMessage(checkBoxExcludeNewFiles.Checked);
            this.m_Definition.AddMessage(checkBoxExcludeOldFiles.Checked);
            // NumericUpDown values are decimals. Casting to int or long drops any fraction; with
            // the default of zero decimal places, the shown values are whole numbers anyway.
            this.m_Definition.OldFilesValue = (int)this.numericUpDownOldFilesValue.Value;
            this.m_Definition.NewFilesValue = (int)this.numericUpDownNewFilesValue.Value;
            // The size limits are raw numbers. The unit chosen in the combo boxes below is stored
            // separately through OrderMessage and ChangeMessage.
            this.m_Definition.StartMessage((long)numericUpDownLowerSizeLimit.Value);
            this.m_Definition.ResetMessage((long)numericUpDownUpperSizeLimit.Value);
            // An unboxing cast that relies on a selection existing, which the constructor's
            // SelectedIndex = 0 ensures.
            this.m_Definition.OlderDatePeriodType = (DatePeriodType)comboBoxOlderDatePeriodType.SelectedValue;
            this.m_Definition.NewerDatePeriodType = (DatePeriodType)comboBoxNewerDatePeriodType.SelectedValue;
            this.m_Definition.OldFilesUnit = (TimeUnits)comboBoxOldFilesUnit.SelectedValue;
            this.m_Definition.NewFilesUnit = (TimeUnits)comboBoxNewFilesUnit.SelectedValue;
            // Both dates are saved even when their pickers are hidden, so switching the period
            // type never erases the last date chosen.
            this.m_Definition.OldFilesDateTime = dateTimePickerOldFilesDateTime.Value;
            this.m_Definition.NewFilesDateTime = dateTimePickerNewFilesDateTime.Value;
            this.m_Definition.OrderMessage((SizeUnits)comboBoxLowerSizeUnits.SelectedValue);
            this.m_Definition.ChangeMessage((SizeUnits)comboBoxUpperSizeUnits.SelectedValue);
            this.m_Definition.SyncOnlyRoot = checkBoxOnlyRoot.Checked;
            this.m_Definition.FilterWhileComparing = checkBoxFilterWhileComparing.Checked;
        }

        /// <summary>
        /// Shows the inputs for the chosen "older than" mode. SpecifyPeriod shows number and unit,
        /// SpecifyDate shows the date picker, and ThisMonth or ThisYear need no input, so all three
        /// are hidden.
        /// </summary>
        private void comboBoxOlderDatePeriodType_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch ((DatePeriodType)comboBoxOlderDatePeriodType.SelectedValue)
            {
                case DatePeriodType.SpecifyPeriod:
                    dateTimePickerOldFilesDateTime.Visible = false;
                    comboBoxOldFilesUnit.Visible = true;
                    numericUpDownOldFilesValue.Visible = true;
                    break;
                case DatePeriodType.SpecifyDate:
                    dateTimePickerOldFilesDateTime.Visible = true;
                    comboBoxOldFilesUnit.Visible = false;
                    numericUpDownOldFilesValue.Visible = false;
                    break;
                case DatePeriodType.ThisMonth:
                case DatePeriodType.ThisYear:
                    dateTimePickerOldFilesDateTime.Visible = false;
                    comboBoxOldFilesUnit.Visible = false;
                    numericUpDownOldFilesValue.Visible = false;
                    break;
                // Any unlisted value leaves visibility as it was.
                default:
                    break;
            }
        }

        /// <summary>
        /// The same visibility rules as the older-date handler, applied to the newer-date row's
        /// controls.
        /// </summary>
        private void comboBoxNewerDatePeriodType_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch ((DatePeriodType)comboBoxNewerDatePeriodType.SelectedValue)
            {
                case DatePeriodType.SpecifyPeriod:
                    dateTimePickerNewFilesDateTime.Visible = false;
                    comboBoxNewFilesUnit.Visible = true;
                    numericUpDownNewFilesValue.Visible = true;
                    break;
                case DatePeriodType.SpecifyDate:
                    dateTimePickerNewFilesDateTime.Visible = true;
                    comboBoxNewFilesUnit.Visible = false;
                    numericUpDownNewFilesValue.Visible = false;
                    break;
                case DatePeriodType.ThisMonth:
                case DatePeriodType.ThisYear:
                    dateTimePickerNewFilesDateTime.Visible = false;
                    comboBoxNewFilesUnit.Visible = false;
                    numericUpDownNewFilesValue.Visible = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Opens the filter help page with the shell's default handler.
        /// </summary>
        private void linkLabelMoreInfo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {

            // Any failure to launch is swallowed, so the click simply does nothing if no handler
            // can open the address.
            try
            {
                System.Diagnostics.Process.Start("http://www.cloudsync-help.example/helpfilter.php");
            }
            catch
            {
            }
        }

        /// <summary>
        /// When disposing, releases everything in components, such as the tooltip. The base class
        /// then disposes the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is null only if InitializeComponent never ran, so the check keeps Dispose
            // from throwing in that case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out every control and sets the designer defaults. It also wires the two
        /// period-type handlers and the link handler, and starts both date pickers hidden to match
        /// the default SpecifyPeriod mode.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupBoxDateFilter = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.comboBoxNewerDatePeriodType = new System.Windows.Forms.ComboBox();
            this.dateTimePickerNewFilesDateTime = new System.Windows.Forms.DateTimePicker();
            this.numericUpDownNewFilesValue = new System.Windows.Forms.NumericUpDown();
            this.comboBoxNewFilesUnit = new System.Windows.Forms.ComboBox();
            this.checkBoxExcludeNewFiles = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.checkBoxExcludeOldFiles = new System.Windows.Forms.CheckBox();
            this.comboBoxOlderDatePeriodType = new System.Windows.Forms.ComboBox();
            this.dateTimePickerOldFilesDateTime = new System.Windows.Forms.DateTimePicker();
            this.comboBoxOldFilesUnit = new System.Windows.Forms.ComboBox();
            this.numericUpDownOldFilesValue = new System.Windows.Forms.NumericUpDown();
            this.groupBoxSizeFilter = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.comboBoxUpperSizeUnits = new System.Windows.Forms.ComboBox();
            this.checkBoxExcludeSmallerThan = new System.Windows.Forms.CheckBox();
            this.checkBoxExcludeLargerThan = new System.Windows.Forms.CheckBox();
            this.numericUpDownLowerSizeLimit = new System.Windows.Forms.NumericUpDown();
            this.numericUpDownUpperSizeLimit = new System.Windows.Forms.NumericUpDown();
            this.comboBoxLowerSizeUnits = new System.Windows.Forms.ComboBox();
            this.groupBoxNameFilter = new System.Windows.Forms.GroupBox();
            this.labelInclude = new System.Windows.Forms.Label();
            this.labelExclude = new System.Windows.Forms.Label();
            this.textBoxInclude = new System.Windows.Forms.TextBox();
            this.textBoxExclude = new System.Windows.Forms.TextBox();
            this.linkLabelMoreInfo = new System.Windows.Forms.LinkLabel();
            this.labelOneCondition = new System.Windows.Forms.Label();
            this.labelExamples = new System.Windows.Forms.Label();
            this.checkBoxOnlyRoot = new System.Windows.Forms.CheckBox();
            this.checkBoxFilterWhileComparing = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxDateFilter.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownNewFilesValue)).BeginInit();
            this.tableLayoutPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownOldFilesValue)).BeginInit();
            this.groupBoxSizeFilter.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLowerSizeLimit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownUpperSizeLimit)).BeginInit();
            this.groupBoxNameFilter.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxDateFilter
            // 
            this.groupBoxDateFilter.Controls.Add(this.tableLayoutPanel2);
            this.groupBoxDateFilter.Controls.Add(this.tableLayoutPanel3);
            this.groupBoxDateFilter.Location = new System.Drawing.Point(3, 270);
            this.groupBoxDateFilter.Name = "groupBoxDateFilter";
            this.groupBoxDateFilter.Size = new System.Drawing.Size(544, 85);
            this.groupBoxDateFilter.TabIndex = 12;
            this.groupBoxDateFilter.TabStop = false;
            this.groupBoxDateFilter.Text = "Date Filter";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 5;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.comboBoxNewerDatePeriodType, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.dateTimePickerNewFilesDateTime, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.numericUpDownNewFilesValue, 3, 0);
            this.tableLayoutPanel2.Controls.Add(this.comboBoxNewFilesUnit, 4, 0);
            this.tableLayoutPanel2.Controls.Add(this.checkBoxExcludeNewFiles, 0, 0);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(6, 52);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(532, 27);
            this.tableLayoutPanel2.TabIndex = 13;
            //
            // comboBoxNewerDatePeriodType
            //
            this.comboBoxNewerDatePeriodType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxNewerDatePeriodType.FormattingEnabled = true;
            this.comboBoxNewerDatePeriodType.Location = new System.Drawing.Point(150, 3);
            this.comboBoxNewerDatePeriodType.Name = "comboBoxNewerDatePeriodType";
            this.comboBoxNewerDatePeriodType.Size = new System.Drawing.Size(86, 21);
            this.comboBoxNewerDatePeriodType.TabIndex = 7;
            this.comboBoxNewerDatePeriodType.SelectedIndexChanged += comboBoxNewerDatePeriodType_SelectedIndexChanged;
            // 
            // dateTimePickerNewFilesDateTime
            // 
            this.dateTimePickerNewFilesDateTime.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dateTimePickerNewFilesDateTime.Location = new System.Drawing.Point(242, 3);
            this.dateTimePickerNewFilesDateTime.Name = "dateTimePickerNewFilesDateTime";
            this.dateTimePickerNewFilesDateTime.Size = new System.Drawing.Size(105, 20);
            this.dateTimePickerNewFilesDateTime.TabIndex = 14;
            this.dateTimePickerNewFilesDateTime.Visible = false;
            // 
            // numericUpDownNewFilesValue
            // 
            this.numericUpDownNewFilesValue.Location = new System.Drawing.Point(353, 3);
            this.numericUpDownNewFilesValue.Maximum = new decimal(new int[] {
            1410065408,
            2,
            0,
            0});
            this.numericUpDownNewFilesValue.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownNewFilesValue.Name = "numericUpDownNewFilesValue";
            this.numericUpDownNewFilesValue.Size = new System.Drawing.Size(62, 20);
            this.numericUpDownNewFilesValue.TabIndex = 4;
            this.numericUpDownNewFilesValue.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // comboBoxNewFilesUnit
            // 
            this.comboBoxNewFilesUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxNewFilesUnit.FormattingEnabled = true;
            this.comboBoxNewFilesUnit.Location = new System.Drawing.Point(421, 3);
            this.comboBoxNewFilesUnit.Name = "comboBoxNewFilesUnit";
            this.comboBoxNewFilesUnit.Size = new System.Drawing.Size(82, 21);
            this.comboBoxNewFilesUnit.TabIndex = 5;
            // 
            // checkBoxExcludeNewFiles
            // 
            this.checkBoxExcludeNewFiles.AutoSize = true;
            this.checkBoxExcludeNewFiles.Location = new System.Drawing.Point(3, 3);
            this.checkBoxExcludeNewFiles.Name = "checkBoxExcludeNewFiles";
            this.checkBoxExcludeNewFiles.Size = new System.Drawing.Size(141, 17);
            this.checkBoxExcludeNewFiles.TabIndex = 3;
            this.checkBoxExcludeNewFiles.Text = "Exclude files newer than";
            this.checkBoxExcludeNewFiles.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 5;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.Controls.Add(this.checkBoxExcludeOldFiles, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.comboBoxOlderDatePeriodType, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.dateTimePickerOldFilesDateTime, 2, 0);
            this.tableLayoutPanel3.Controls.Add(this.comboBoxOldFilesUnit, 4, 0);
            this.tableLayoutPanel3.Controls.Add(this.numericUpDownOldFilesValue, 3, 0);
            this.tableLayoutPanel3.Location = new System.Drawing.Point(6, 18);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(532, 28);
            this.tableLayoutPanel3.TabIndex = 12;
            // 
            // checkBoxExcludeOldFiles
            // 
            this.checkBoxExcludeOldFiles.AutoSize = true;
            this.checkBoxExcludeOldFiles.Location = new System.Drawing.Point(3, 3);
            this.checkBoxExcludeOldFiles.Name = "checkBoxExcludeOldFiles";
            this.checkBoxExcludeOldFiles.Size = new System.Drawing.Size(135, 17);
            this.checkBoxExcludeOldFiles.TabIndex = 0;
            this.checkBoxExcludeOldFiles.Text = "Exclude files older than";
            this.checkBoxExcludeOldFiles.UseVisualStyleBackColor = true;
            //
            // comboBoxOlderDatePeriodType
            //
            this.comboBoxOlderDatePeriodType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxOlderDatePeriodType.FormattingEnabled = true;
            this.comboBoxOlderDatePeriodType.Location = new System.Drawing.Point(144, 3);
            this.comboBoxOlderDatePeriodType.Name = "comboBoxOlderDatePeriodType";
            this.comboBoxOlderDatePeriodType.Size = new System.Drawing.Size(86, 21);
            this.comboBoxOlderDatePeriodType.TabIndex = 6;
            this.comboBoxOlderDatePeriodType.SelectedIndexChanged += comboBoxOlderDatePeriodType_SelectedIndexChanged;
            // 
            // dateTimePickerOldFilesDateTime
            // 
            this.dateTimePickerOldFilesDateTime.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dateTimePickerOldFilesDateTime.Location = new System.Drawing.Point(236, 3);
            this.dateTimePickerOldFilesDateTime.Name = "dateTimePickerOldFilesDateTime";
            this.dateTimePickerOldFilesDateTime.Size = new System.Drawing.Size(105, 20);
            this.dateTimePickerOldFilesDateTime.TabIndex = 13;
            this.dateTimePickerOldFilesDateTime.Visible = false;
            // 
            // comboBoxOldFilesUnit
            // 
            this.comboBoxOldFilesUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxOldFilesUnit.FormattingEnabled = true;
            this.comboBoxOldFilesUnit.Location = new System.Drawing.Point(415, 3);
            this.comboBoxOldFilesUnit.Name = "comboBoxOldFilesUnit";
            this.comboBoxOldFilesUnit.Size = new System.Drawing.Size(82, 21);
            this.comboBoxOldFilesUnit.TabIndex = 2;
            // 
            // numericUpDownOldFilesValue
            // 
            this.numericUpDownOldFilesValue.Location = new System.Drawing.Point(347, 3);
            this.numericUpDownOldFilesValue.Maximum = new decimal(new int[] {
            1410065408,
            2,
            0,
            0});
            this.numericUpDownOldFilesValue.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownOldFilesValue.Name = "numericUpDownOldFilesValue";
            this.numericUpDownOldFilesValue.Size = new System.Drawing.Size(62, 20);
            this.numericUpDownOldFilesValue.TabIndex = 1;
            this.numericUpDownOldFilesValue.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // groupBoxSizeFilter
            // 
            this.groupBoxSizeFilter.Controls.Add(this.tableLayoutPanel1);
            this.groupBoxSizeFilter.Location = new System.Drawing.Point(3, 361);
            this.groupBoxSizeFilter.Name = "groupBoxSizeFilter";
            this.groupBoxSizeFilter.Size = new System.Drawing.Size(544, 82);
            this.groupBoxSizeFilter.TabIndex = 11;
            this.groupBoxSizeFilter.TabStop = false;
            this.groupBoxSizeFilter.Text = "Size Filter";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.comboBoxUpperSizeUnits, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxExcludeSmallerThan, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxExcludeLargerThan, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.numericUpDownLowerSizeLimit, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.numericUpDownUpperSizeLimit, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.comboBoxLowerSizeUnits, 2, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(7, 20);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(531, 50);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // comboBoxUpperSizeUnits
            // 
            this.comboBoxUpperSizeUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxUpperSizeUnits.FormattingEnabled = true;
            this.comboBoxUpperSizeUnits.Items.AddRange(new object[] {
            "bytes",
            "KB",
            "MB"});
            this.comboBoxUpperSizeUnits.Location = new System.Drawing.Point(224, 28);
            this.comboBoxUpperSizeUnits.Name = "comboBoxUpperSizeUnits";
            this.comboBoxUpperSizeUnits.Size = new System.Drawing.Size(65, 21);
            this.comboBoxUpperSizeUnits.TabIndex = 5;
            // 
            // checkBoxExcludeSmallerThan
            // 
            this.checkBoxExcludeSmallerThan.AutoSize = true;
            this.checkBoxExcludeSmallerThan.Location = new System.Drawing.Point(3, 3);
            this.checkBoxExcludeSmallerThan.Name = "checkBoxExcludeSmallerThan";
            this.checkBoxExcludeSmallerThan.Size = new System.Drawing.Size(144, 17);
            this.checkBoxExcludeSmallerThan.TabIndex = 0;
            this.checkBoxExcludeSmallerThan.Text = "Exclude files smaller than";
            this.checkBoxExcludeSmallerThan.UseVisualStyleBackColor = true;
            // 
            // checkBoxExcludeLargerThan
            // 
            this.checkBoxExcludeLargerThan.AutoSize = true;
            this.checkBoxExcludeLargerThan.Location = new System.Drawing.Point(3, 28);
            this.checkBoxExcludeLargerThan.Name = "checkBoxExcludeLargerThan";
            this.checkBoxExcludeLargerThan.Size = new System.Drawing.Size(138, 17);
            this.checkBoxExcludeLargerThan.TabIndex = 1;
            this.checkBoxExcludeLargerThan.Text = "Exclude files larger than";
            this.checkBoxExcludeLargerThan.UseVisualStyleBackColor = true;
            // 
            // numericUpDownLowerSizeLimit
            // 
            this.numericUpDownLowerSizeLimit.Location = new System.Drawing.Point(153, 3);
            this.numericUpDownLowerSizeLimit.Maximum = new decimal(new int[] {
            2043514880,
            2095,
            0,
            0});
            this.numericUpDownLowerSizeLimit.Name = "numericUpDownLowerSizeLimit";
            this.numericUpDownLowerSizeLimit.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownLowerSizeLimit.TabIndex = 2;
            // 
            // numericUpDownUpperSizeLimit
            // 
            this.numericUpDownUpperSizeLimit.Location = new System.Drawing.Point(153, 28);
            this.numericUpDownUpperSizeLimit.Maximum = new decimal(new int[] {
            2043514880,
            2095,
            0,
            0});
            this.numericUpDownUpperSizeLimit.Name = "numericUpDownUpperSizeLimit";
            this.numericUpDownUpperSizeLimit.Size = new System.Drawing.Size(65, 20);
            this.numericUpDownUpperSizeLimit.TabIndex = 3;
            // 
            // comboBoxLowerSizeUnits
            // 
            this.comboBoxLowerSizeUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLowerSizeUnits.FormattingEnabled = true;
            this.comboBoxLowerSizeUnits.Items.AddRange(new object[] {
            "bytes",
            "KB",
            "MB"});
            this.comboBoxLowerSizeUnits.Location = new System.Drawing.Point(224, 3);
            this.comboBoxLowerSizeUnits.Name = "comboBoxLowerSizeUnits";
            this.comboBoxLowerSizeUnits.Size = new System.Drawing.Size(65, 21);
            this.comboBoxLowerSizeUnits.TabIndex = 4;
            // 
            // groupBoxNameFilter
            // 
            this.groupBoxNameFilter.Controls.Add(this.labelInclude);
            this.groupBoxNameFilter.Controls.Add(this.labelExclude);
            this.groupBoxNameFilter.Controls.Add(this.textBoxInclude);
            this.groupBoxNameFilter.Controls.Add(this.textBoxExclude);
            this.groupBoxNameFilter.Controls.Add(this.linkLabelMoreInfo);
            this.groupBoxNameFilter.Controls.Add(this.labelOneCondition);
            this.groupBoxNameFilter.Controls.Add(this.labelExamples);
            this.groupBoxNameFilter.Location = new System.Drawing.Point(3, 3);
            this.groupBoxNameFilter.Name = "groupBoxNameFilter";
            this.groupBoxNameFilter.Size = new System.Drawing.Size(544, 261);
            this.groupBoxNameFilter.TabIndex = 10;
            this.groupBoxNameFilter.TabStop = false;
            this.groupBoxNameFilter.Text = "Name filter";
            // 
            // labelInclude
            // 
            this.labelInclude.AutoSize = true;
            this.labelInclude.Location = new System.Drawing.Point(285, 24);
            this.labelInclude.Name = "labelInclude";
            this.labelInclude.Size = new System.Drawing.Size(152, 13);
            this.labelInclude.TabIndex = 9;
            this.labelInclude.Text = "Include only the files matching:";
            // 
            // labelExclude
            // 
            this.labelExclude.AutoSize = true;
            this.labelExclude.Location = new System.Drawing.Point(13, 24);
            this.labelExclude.Name = "labelExclude";
            this.labelExclude.Size = new System.Drawing.Size(133, 13);
            this.labelExclude.TabIndex = 8;
            this.labelExclude.Text = "Exclude the files matching:";
            // 
            // textBoxInclude
            // 
            this.textBoxInclude.AcceptsReturn = true;
            this.textBoxInclude.Location = new System.Drawing.Point(288, 43);
            this.textBoxInclude.MaxLength = 655340;
            this.textBoxInclude.Multiline = true;
            this.textBoxInclude.Name = "textBoxInclude";
            this.textBoxInclude.Size = new System.Drawing.Size(240, 148);
            this.textBoxInclude.TabIndex = 7;
            // 
            // textBoxExclude
            // 
            this.textBoxExclude.AcceptsReturn = true;
            this.textBoxExclude.Location = new System.Drawing.Point(16, 43);
            this.textBoxExclude.MaxLength = 655340;
            this.textBoxExclude.Multiline = true;
            this.textBoxExclude.Name = "textBoxExclude";
            this.textBoxExclude.Size = new System.Drawing.Size(240, 148);
            this.textBoxExclude.TabIndex = 1;
            // 
            // linkLabelMoreInfo
            // 
            this.linkLabelMoreInfo.AutoSize = true;
            this.linkLabelMoreInfo.Location = new System.Drawing.Point(15, 239);
            this.linkLabelMoreInfo.Name = "linkLabelMoreInfo";
            this.linkLabelMoreInfo.Size = new System.Drawing.Size(122, 13);
            this.linkLabelMoreInfo.TabIndex = 4;
            this.linkLabelMoreInfo.TabStop = true;
            this.linkLabelMoreInfo.Text = "More examples and help";
            this.linkLabelMoreInfo.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelMoreInfo_LinkClicked);
            // 
            // labelOneCondition
            // 
            this.labelOneCondition.AutoSize = true;
            this.labelOneCondition.Location = new System.Drawing.Point(15, 194);
            this.labelOneCondition.Name = "labelOneCondition";
            this.labelOneCondition.Size = new System.Drawing.Size(136, 13);
            this.labelOneCondition.TabIndex = 2;
            this.labelOneCondition.Text = "Enter one condition per line";
            // 
            // labelExamples
            // 
            this.labelExamples.AutoSize = true;
            this.labelExamples.Location = new System.Drawing.Point(15, 216);
            this.labelExamples.Name = "labelExamples";
            this.labelExamples.Size = new System.Drawing.Size(216, 13);
            this.labelExamples.TabIndex = 3;
            this.labelExamples.Text = "Examples: *.ini; */thumbs.db; /subfolder/*.txt";
            // 
            // checkBoxOnlyRoot
            // 
            this.checkBoxOnlyRoot.AutoSize = true;
            this.checkBoxOnlyRoot.Location = new System.Drawing.Point(12, 449);
            this.checkBoxOnlyRoot.Name = "checkBoxOnlyRoot";
            this.checkBoxOnlyRoot.Size = new System.Drawing.Size(278, 17);
            this.checkBoxOnlyRoot.TabIndex = 13;
            this.checkBoxOnlyRoot.Text = "Do not synchronize subdirectories, only the root folder";
            this.checkBoxOnlyRoot.UseVisualStyleBackColor = true;
            // 
            // checkBoxFilterWhileComparing
            // 
            this.checkBoxFilterWhileComparing.AutoSize = true;
            this.checkBoxFilterWhileComparing.Location = new System.Drawing.Point(12, 473);
            this.checkBoxFilterWhileComparing.Name = "checkBoxFilterWhileComparing";
            this.checkBoxFilterWhileComparing.Size = new System.Drawing.Size(254, 17);
            this.checkBoxFilterWhileComparing.TabIndex = 14;
            this.checkBoxFilterWhileComparing.Text = "Do not read and compare folders that are filtered";
            this.toolTip1.SetToolTip(this.checkBoxFilterWhileComparing, "It allows faster folder comparison, but the filtered folders will not be shown in" +
                    " the  synchronization list");
            this.checkBoxFilterWhileComparing.UseVisualStyleBackColor = true;
            // 
            // SyncFilterControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBoxFilterWhileComparing);
            this.Controls.Add(this.checkBoxOnlyRoot);
            this.Controls.Add(this.groupBoxDateFilter);
            this.Controls.Add(this.groupBoxSizeFilter);
            this.Controls.Add(this.groupBoxNameFilter);
            this.Name = "SyncFilterControl";
            this.Size = new System.Drawing.Size(557, 504);
            this.groupBoxDateFilter.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownNewFilesValue)).EndInit();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownOldFilesValue)).EndInit();
            this.groupBoxSizeFilter.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLowerSizeLimit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownUpperSizeLimit)).EndInit();
            this.groupBoxNameFilter.ResumeLayout(false);
            this.groupBoxNameFilter.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
