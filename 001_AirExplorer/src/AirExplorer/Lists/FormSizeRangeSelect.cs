/*
 * Lets the user set an optional lower and upper bound on file size, each typed as a whole number
 * plus a unit, and turns them into byte counts. The constructor builds the controls in
 * ManageAdapter, then replaces their captions with localized text and picks KB as the default
 * unit. Each checkbox's CheckedChanged handler enables or disables the number box and unit list in
 * its row. The OK click handler parses the rows, stores the results through the private setters,
 * sets DialogResult and closes. Callers read GetMinimumSize and GetMaximumSize after the dialog
 * returns, and null means that row was unchecked.
 */
using System;
using System.Windows.Forms;

namespace AirExplorer.Lists
{
    /// <summary>
    /// Dialog for selecting a file size range
    /// </summary>
    public class FormSizeRangeSelect : Form
    {
        // Minimum size
        private long? m_MinimumSize;
        /// <summary>
        /// Lower bound in bytes as stored by AwakeAdapter; null before OK is clicked or when the
        /// minimum row was left unchecked.
        /// </summary>
        public long? GetMinimumSize()
        {
            return m_MinimumSize;
        }

        /// <summary>
        /// Private, so only code in this form writes the bound, which AwakeAdapter does.
        /// </summary>
        private void SetMinimumSize(long? setup)
        {
            this.m_MinimumSize = setup;
        }

        // Maximum size
        private long? m_MaximumSize;
        /// <summary>
        /// Upper bound in bytes as stored by AwakeAdapter; null before OK is clicked or when the
        /// maximum row was left unchecked.
        /// </summary>
        public long? GetMaximumSize()
        {
            return m_MaximumSize;
        }

        private void SetMaximumSize(long? i)
        {
            this.m_MaximumSize = i;
        }

        public FormSizeRangeSelect()
        {
            // Must run first because it creates every control the following lines touch; without
            // it those fields are still null.
            this.ManageAdapter();

            this.Load += this.CustomizeAdapter;

            // These localized captions replace the English defaults that ManageAdapter assigned.
            this.Text = Localization2.Localizer.GetInstance().Translate("SELECTSIZERANGE");
            this._WriterStrategy.Text = Localization2.Localizer.GetInstance().Translate("OK");
            this._MessageStrategy.Text = Localization2.Localizer.GetInstance().Translate("CANCEL");
            this._InitializerStrategy.Text = Localization2.Localizer.GetInstance().Translate("MINIMUMSIZE") + ":";
            this.m_TestsStrategy.Text = Localization2.Localizer.GetInstance().Translate("MAXIMUMSIZE") + ":";

            // Index 1 is "KB", and AwakeAdapter uses the index as the power of 1024, so both
            // bounds default to kilobytes.
            this.m_AdapterStrategy.SelectedIndex = 1;
            this._SetterStrategy.SelectedIndex = 1;
        }

        private void CustomizeAdapter(object init, EventArgs vis)
        {
            // The colour theme (Renci.Instances.DicUtilsInstance) is not in the build: nothing to apply.
        }

        /// <summary>
        /// KeyPress filter shared by both number boxes. Setting Handled discards the key, so only
        /// digits and control keys such as Backspace reach the text, and minus signs or separators
        /// are refused while typing.
        /// </summary>
        private void VisitAdapter(object task, KeyPressEventArgs visitor)
        {
            visitor.Handled = !(char.IsDigit(visitor.KeyChar) || char.IsControl(visitor.KeyChar));
        }

        private void AwakeAdapter(object sender, EventArgs connection)
        {
            // If a checked row has an empty box or a number too large for long, long.Parse throws
            // and the catch returns Cancel instead of OK.
            try
            {
                // Value times 1024 raised to the unit index: "5" with MB (index 2) gives 5 × 1024²
                // = 5,242,880 bytes. An unchecked row yields null without its box being parsed.
                this.SetMinimumSize(this._InitializerStrategy.Checked ? (long?)(long.Parse(this.statusStrategy.Text) * Math.Pow(1024, this.m_AdapterStrategy.SelectedIndex)) : null);
                this.SetMaximumSize(this.m_TestsStrategy.Checked ? (long?)long.Parse(this.m_ProducerStrategy.Text) * (long)Math.Pow(1024, this._SetterStrategy.SelectedIndex) : null);

                // Set before Close so that a modal caller sees OK.
                this.DialogResult = DialogResult.OK;
            }
            catch
            {
                this.DialogResult = DialogResult.Cancel;
            }

            // Runs on both paths, so the dialog closes whether or not parsing succeeded.
            this.Close();
        }

        /// <summary>
        /// CheckedChanged handler for the minimum checkbox. Its number box and unit list can be
        /// edited only while it is checked, and both start disabled in ManageAdapter.
        /// </summary>
        private void CalculateAdapter(object spec, EventArgs attr)
        {
            this.statusStrategy.Enabled = this._InitializerStrategy.Checked;
            this.m_AdapterStrategy.Enabled = this._InitializerStrategy.Checked;
        }

        /// <summary>
        /// CheckedChanged handler for the maximum checkbox, with the same rule for the second row.
        /// </summary>
        private void StopAdapter(object init, EventArgs col)
        {
            this.m_ProducerStrategy.Enabled = this.m_TestsStrategy.Checked;
            this._SetterStrategy.Enabled = this.m_TestsStrategy.Checked;
        }

        /// <summary>
        /// The Cancel button also carries DialogResult.Cancel, which closes the dialog when it is
        /// shown modally, so this handler adds nothing to that.
        /// </summary>
        private void StartAdapter(object config, EventArgs token)
        {
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool readdef)
        {
            // readdef is true for an explicit Dispose call; only then is the component container
            // disposed, and base.Dispose releases the form and its controls.
            if (readdef && (this.managerStrategy!= null))
            {
                this.managerStrategy.Dispose();
            }
            base.Dispose(readdef);
        }
        
        /// <summary>
        /// Creates and places all controls. Layout is suspended while properties are set and
        /// resumed at the end, so the form is not laid out again after each change.
        /// </summary>
        private void ManageAdapter()
        {
            this._MessageStrategy = new System.Windows.Forms.Button();
            this._WriterStrategy = new System.Windows.Forms.Button();
            this._ProcessStrategy = new System.Windows.Forms.TableLayoutPanel();
            this._SetterStrategy = new System.Windows.Forms.ComboBox();
            this.m_ProducerStrategy = new System.Windows.Forms.TextBox();
            this.m_TestsStrategy = new System.Windows.Forms.CheckBox();
            this._InitializerStrategy = new System.Windows.Forms.CheckBox();
            this.statusStrategy = new System.Windows.Forms.TextBox();
            this.m_AdapterStrategy = new System.Windows.Forms.ComboBox();
            this._ProcessStrategy.SuspendLayout();
            this.SuspendLayout();
            this._MessageStrategy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            // Clicking this button sets the form's DialogResult to Cancel, which closes a form
            // shown with ShowDialog.
            this._MessageStrategy.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._MessageStrategy.Location = new System.Drawing.Point(139, 83);
            this._MessageStrategy.Name = "buttonCancel";
            this._MessageStrategy.Size = new System.Drawing.Size(75, 23);
            this._MessageStrategy.TabIndex = 8;
            this._MessageStrategy.Text = "Cancel";
            this._MessageStrategy.UseVisualStyleBackColor = true;
            this._MessageStrategy.Click += new System.EventHandler(this.StartAdapter);
            this._WriterStrategy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._WriterStrategy.Location = new System.Drawing.Point(58, 83);
            this._WriterStrategy.Name = "buttonOK";
            this._WriterStrategy.Size = new System.Drawing.Size(75, 23);
            this._WriterStrategy.TabIndex = 7;
            this._WriterStrategy.Text = "OK";
            this._WriterStrategy.UseVisualStyleBackColor = true;
            // The OK button has no DialogResult of its own; AwakeAdapter chooses OK or Cancel
            // after parsing.
            this._WriterStrategy.Click += new System.EventHandler(this.AwakeAdapter);
            // The grid has three columns and two rows. Column 0 holds the checkbox, column 1 the
            // number box and column 2 the unit list. Row 0 is the minimum and row 1 the maximum,
            // and the last column takes the remaining width.
            this._ProcessStrategy.ColumnCount = 3;
            this._ProcessStrategy.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._ProcessStrategy.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._ProcessStrategy.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._ProcessStrategy.Controls.Add(this._SetterStrategy, 2, 1);
            this._ProcessStrategy.Controls.Add(this.m_ProducerStrategy, 1, 1);
            this._ProcessStrategy.Controls.Add(this.m_TestsStrategy, 0, 1);
            this._ProcessStrategy.Controls.Add(this._InitializerStrategy, 0, 0);
            this._ProcessStrategy.Controls.Add(this.statusStrategy, 1, 0);
            this._ProcessStrategy.Controls.Add(this.m_AdapterStrategy, 2, 0);
            this._ProcessStrategy.Location = new System.Drawing.Point(12, 12);
            this._ProcessStrategy.Name = "tableLayoutPanel1";
            this._ProcessStrategy.RowCount = 2;
            this._ProcessStrategy.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this._ProcessStrategy.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this._ProcessStrategy.Size = new System.Drawing.Size(199, 54);
            this._ProcessStrategy.TabIndex = 6;
            this._SetterStrategy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._SetterStrategy.Enabled = false;
            this._SetterStrategy.FormattingEnabled = true;
            // Item order matters because AwakeAdapter uses the selected index as the exponent of
            // 1024: B=0, KB=1, MB=2, GB=3.
            this._SetterStrategy.Items.AddRange(new object[] {
            "B",
            "KB",
            "MB",
            "GB"});
            this._SetterStrategy.Location = new System.Drawing.Point(155, 30);
            this._SetterStrategy.Name = "comboBoxMaxUnit";
            this._SetterStrategy.Size = new System.Drawing.Size(41, 21);
            this._SetterStrategy.TabIndex = 11;
            this.m_ProducerStrategy.Enabled = false;
            this.m_ProducerStrategy.Location = new System.Drawing.Point(100, 30);
            this.m_ProducerStrategy.Name = "textBoxMaxValue";
            this.m_ProducerStrategy.Size = new System.Drawing.Size(49, 20);
            this.m_ProducerStrategy.TabIndex = 10;
            // Both number boxes use the same digit-only KeyPress filter.
            this.m_ProducerStrategy.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.VisitAdapter);
            this.m_TestsStrategy.AutoSize = true;
            this.m_TestsStrategy.Location = new System.Drawing.Point(3, 30);
            this.m_TestsStrategy.Name = "checkBoxTo";
            this.m_TestsStrategy.Size = new System.Drawing.Size(91, 17);
            this.m_TestsStrategy.TabIndex = 7;
            this.m_TestsStrategy.Text = "Maximum size";
            this.m_TestsStrategy.UseVisualStyleBackColor = true;
            this.m_TestsStrategy.CheckedChanged += new System.EventHandler(this.StopAdapter);
            this._InitializerStrategy.AutoSize = true;
            this._InitializerStrategy.Location = new System.Drawing.Point(3, 3);
            this._InitializerStrategy.Name = "checkBoxFrom";
            this._InitializerStrategy.Size = new System.Drawing.Size(88, 17);
            this._InitializerStrategy.TabIndex = 6;
            this._InitializerStrategy.Text = "Minimum size";
            this._InitializerStrategy.UseVisualStyleBackColor = true;
            this._InitializerStrategy.CheckedChanged += new System.EventHandler(this.CalculateAdapter);
            this.statusStrategy.Enabled = false;
            this.statusStrategy.Location = new System.Drawing.Point(100, 3);
            this.statusStrategy.Name = "textBoxMinValue";
            this.statusStrategy.Size = new System.Drawing.Size(49, 20);
            this.statusStrategy.TabIndex = 8;
            this.statusStrategy.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.VisitAdapter);
            this.m_AdapterStrategy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_AdapterStrategy.Enabled = false;
            this.m_AdapterStrategy.FormattingEnabled = true;
            // Same unit order as the maximum list, which the exponent in AwakeAdapter depends on.
            this.m_AdapterStrategy.Items.AddRange(new object[] {
            "B",
            "KB",
            "MB",
            "GB"});
            this.m_AdapterStrategy.Location = new System.Drawing.Point(155, 3);
            this.m_AdapterStrategy.Name = "comboBoxMinUnit";
            this.m_AdapterStrategy.Size = new System.Drawing.Size(41, 21);
            this.m_AdapterStrategy.TabIndex = 9;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(226, 118);
            this.Controls.Add(this._MessageStrategy);
            this.Controls.Add(this._WriterStrategy);
            this.Controls.Add(this._ProcessStrategy);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSizeRangeSelect";
            this.ShowInTaskbar = false;
            // Centered on the owner window when the dialog is shown with an owner.
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select file size range";
            this._ProcessStrategy.ResumeLayout(false);
            this._ProcessStrategy.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
        private TableLayoutPanel _ProcessStrategy;
        private CheckBox m_TestsStrategy;
        private CheckBox _InitializerStrategy;
        private Button _MessageStrategy;
        private Button _WriterStrategy;
        private ComboBox _SetterStrategy;
        private TextBox m_ProducerStrategy;
        private TextBox statusStrategy;
        private ComboBox m_AdapterStrategy;
        private System.ComponentModel.IContainer managerStrategy;
    }
}
