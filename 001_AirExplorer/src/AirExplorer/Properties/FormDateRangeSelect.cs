/*
 * Presents a dialog for picking an optional start and end date, each switched on by its own check
 * box. The constructor builds the controls, applies translated captions and preloads each picker
 * from its nullable argument, checking the box when a value was given. Check boxes enable or
 * disable their picker through CheckedChanged handlers. The OK handler copies each picker's value
 * into a nullable field only while its box is checked, and leaves null otherwise. Callers read the
 * outcome through SearchAdapter and PopAdapter after the dialog closes with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AirExplorer.Properties
{

    public class FormDateRangeSelect : Form

    {
        private IContainer m_GetterStrategy;
        private DateTimePicker _AuthenticationStrategy;
        private DateTimePicker _InvocationStrategy;
        private TableLayoutPanel _StructStrategy;
        private Button _ReaderStrategy;
        private Button _ConfigStrategy;
        private CheckBox _RegStrategy;
        private CheckBox m_ComparatorStrategy;

        /// <summary>
        /// task is the initial start date and cust the initial end date; a null argument leaves
        /// that box unchecked and its picker disabled, showing today's date.
        /// </summary>
        public FormDateRangeSelect(DateTime? task, DateTime? cust)

        {
            // Must run first: every control used below is created there, and the designer captions
            // set there are overwritten by the translated ones that follow.
            InsertAdapter();
            // RegisterAdapter has an empty body, so this handler changes nothing on Load.
            Load += new EventHandler(RegisterAdapter);
            Text = Localization2.Localizer.GetInstance().Translate("SELECTDATERANGE");
            _ConfigStrategy.Text = Localization2.Localizer.GetInstance().Translate("OK");
            _ReaderStrategy.Text = Localization2.Localizer.GetInstance().Translate("CANCEL");
            m_ComparatorStrategy.Text = Localization2.Localizer.GetInstance().Translate("FROM") + ":";
            _RegStrategy.Text = Localization2.Localizer.GetInstance().Translate("TO") + ":";

            // Setting Checked to true here fires DefineAdapter, already wired in InsertAdapter,
            // which enables the start picker; no separate Enabled assignment is needed.
            if (task.HasValue)

            {
                // Assigning a date outside the picker's MinDate to MaxDate range throws
                // ArgumentOutOfRangeException, so the caller's value must lie within it.
                _AuthenticationStrategy.Value = task.Value;
                m_ComparatorStrategy.Checked = true;

            }

            else

            {
                // Today is only a display default; with the box unchecked, OK still reports null
                // for the start.
                _AuthenticationStrategy.Value = DateTime.Today;

            }

            // Mirrors the start-date branch for the end picker and its check box, whose
            // CheckedChanged handler CloneAdapter enables the picker.
            if (cust.HasValue)
            {
                _InvocationStrategy.Value = cust.Value;
                _RegStrategy.Checked = true;
            }

            else
            {
                _InvocationStrategy.Value = DateTime.Today;
            }
        }

        /// <summary>
        /// Results of the dialog: start and end, both null until OK is clicked, and left that way
        /// on Cancel because only SelectAdapter writes them.
        /// </summary>
        private DateTime? _ParserStrategy, _MerchantStrategy;

        /// <summary>
        /// Returns the start date chosen on OK, or null when its box was unchecked or the dialog
        /// was cancelled.
        /// </summary>
        public DateTime? SearchAdapter() => _ParserStrategy;

        private void UpdateAdapter(DateTime? setup) => _ParserStrategy = setup;

        /// <summary>
        /// Returns the end date chosen on OK, or null when its box was unchecked or the dialog was
        /// cancelled.
        /// </summary>
        public DateTime? PopAdapter() => _MerchantStrategy;

        private void CalcAdapter(DateTime? v) => _MerchantStrategy = v;

        private void RegisterAdapter(object instance, EventArgs ivk)
        {
            // The colour theme (Renci.Instances.DicUtilsInstance) is not in the build: nothing to apply.
        }

        /// <summary>
        /// OK click handler. Example: From checked with 5 March and To unchecked gives
        /// SearchAdapter() = 5 March and PopAdapter() = null. The two dates are not compared, so a
        /// start later than the end is returned as is.
        /// </summary>
        private void SelectAdapter(object task, EventArgs ivk)

        {
            DateTime? instance = (m_ComparatorStrategy.Checked == false) ? null : (DateTime?)_AuthenticationStrategy.Value;
            UpdateAdapter(instance);
            DateTime? binding = (_RegStrategy.Checked == false) ? null : (DateTime?)_InvocationStrategy.Value;
            CalcAdapter(binding);

            // The OK button has no DialogResult of its own, so it is set here before closing;
            // Cancel relies on its button's DialogResult instead.
            DialogResult = DialogResult.OK;
            Close();

        }

        /// <summary>
        /// Keeps the start picker enabled exactly while the From box is checked.
        /// </summary>
        private void DefineAdapter(object sender, EventArgs map) => _AuthenticationStrategy.Enabled = m_ComparatorStrategy.Checked;

        /// <summary>
        /// Same rule for the end picker and the To box.
        /// </summary>
        private void CloneAdapter(object last, EventArgs col) => _InvocationStrategy.Enabled = _RegStrategy.Checked;

        /// <summary>
        /// Only the components container is disposed here; the controls in Controls are released by
        /// the base Form disposal.
        /// </summary>
        protected override void Dispose(bool isparam)
        {
            if (isparam && m_GetterStrategy != null)
            {
                m_GetterStrategy.Dispose();
            }

            base.Dispose(isparam);
        }

        /// <summary>
        /// Creates the controls, lays them out and wires the event handlers; layout is suspended
        /// while properties change and resumed at the end.
        /// </summary>
        private void InsertAdapter()
        {
            _AuthenticationStrategy = new DateTimePicker();
            _InvocationStrategy = new DateTimePicker();
            _StructStrategy = new TableLayoutPanel();
            _ReaderStrategy = new Button();
            _ConfigStrategy = new Button();
            m_ComparatorStrategy = new CheckBox();
            _RegStrategy = new CheckBox();
            _StructStrategy.SuspendLayout();
            SuspendLayout();
            // 
            // dateTimePickerStart
            // 
            _AuthenticationStrategy.Enabled = false;
            // The picker starts disabled, as set just above; it becomes usable only when
            // checkBoxFrom is checked.
            _AuthenticationStrategy.Format = DateTimePickerFormat.Short;
            _AuthenticationStrategy.Location = new Point(58, 3);
            _AuthenticationStrategy.Name = "dateTimePickerStart";
            _AuthenticationStrategy.Size = new Size(117, 20);
            _AuthenticationStrategy.TabIndex = 0;
            // 
            // dateTimePickerEnd
            // 
            _InvocationStrategy.Enabled = false;
            _InvocationStrategy.Format = DateTimePickerFormat.Short;
            _InvocationStrategy.Location = new Point(58, 30);
            _InvocationStrategy.Name = "dateTimePickerEnd";
            _InvocationStrategy.Size = new Size(117, 20);
            _InvocationStrategy.TabIndex = 1;
            // 
            // tableLayoutPanel1
            // 
            _StructStrategy.ColumnCount = 2;
            // Column 0 sizes to its content, the check boxes, and column 1 takes the remaining
            // width for the pickers.
            _StructStrategy.ColumnStyles.Add(new ColumnStyle());
            _StructStrategy.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            // Row 0 holds the From box and start picker, row 1 the To box and end picker.
            _StructStrategy.Controls.Add(_RegStrategy, 0, 1);
            _StructStrategy.Controls.Add(m_ComparatorStrategy, 0, 0);
            _StructStrategy.Controls.Add(_InvocationStrategy, 1, 1);
            _StructStrategy.Controls.Add(_AuthenticationStrategy, 1, 0);
            _StructStrategy.Location = new Point(16, 13);
            _StructStrategy.Name = "tableLayoutPanel1";
            _StructStrategy.RowCount = 2;
            _StructStrategy.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            _StructStrategy.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            _StructStrategy.Size = new Size(199, 54);
            _StructStrategy.TabIndex = 3;
            // 
            // buttonCancel
            // 
            _ReaderStrategy.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // Pressing this button closes the dialog with Cancel without any handler, so the
            // result fields stay null.
            _ReaderStrategy.DialogResult = DialogResult.Cancel;
            _ReaderStrategy.Location = new Point(140, 87);
            _ReaderStrategy.Name = "buttonCancel";
            _ReaderStrategy.Size = new Size(75, 23);
            _ReaderStrategy.TabIndex = 5;
            _ReaderStrategy.Text = "Cancel";
            _ReaderStrategy.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            _ConfigStrategy.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _ConfigStrategy.Location = new Point(59, 87);
            _ConfigStrategy.Name = "buttonOK";
            _ConfigStrategy.Size = new Size(75, 23);
            _ConfigStrategy.TabIndex = 4;
            _ConfigStrategy.Text = "OK";
            _ConfigStrategy.UseVisualStyleBackColor = true;
            // The only handler that stores results.
            _ConfigStrategy.Click += new EventHandler(SelectAdapter);
            // 
            // checkBoxFrom
            // 
            m_ComparatorStrategy.AutoSize = true;
            m_ComparatorStrategy.Location = new Point(3, 3);
            m_ComparatorStrategy.Name = "checkBoxFrom";
            m_ComparatorStrategy.Size = new Size(49, 17);
            m_ComparatorStrategy.TabIndex = 6;
            m_ComparatorStrategy.Text = "From";
            m_ComparatorStrategy.UseVisualStyleBackColor = true;
            // Wired before the constructor sets Checked, which is why preloading a date also
            // enables its picker.
            m_ComparatorStrategy.CheckedChanged += new EventHandler(DefineAdapter);
            // 
            // checkBoxTo
            // 
            _RegStrategy.AutoSize = true;
            _RegStrategy.Location = new Point(3, 30);
            _RegStrategy.Name = "checkBoxTo";
            _RegStrategy.Size = new Size(39, 17);
            _RegStrategy.TabIndex = 7;
            _RegStrategy.Text = "To";
            _RegStrategy.UseVisualStyleBackColor = true;
            _RegStrategy.CheckedChanged += new EventHandler(CloneAdapter);
            // 
            // FormDateRangeSelect
            // 
            AcceptButton = _ConfigStrategy;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = _ReaderStrategy;
            ClientSize = new Size(227, 122);
            Controls.Add(_ReaderStrategy);
            Controls.Add(_ConfigStrategy);
            Controls.Add(_StructStrategy);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormDateRangeSelect";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Select Date Range";
            // ResumeLayout(false) defers layout; the panel's PerformLayout then lays out its
            // children once, now that all of them are added.
            _StructStrategy.ResumeLayout(false);
            _StructStrategy.PerformLayout();
            ResumeLayout(false);

        }
    }
}
