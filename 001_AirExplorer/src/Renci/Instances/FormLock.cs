using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Renci.Instances
{
    /// <summary>
    /// Dialog for choosing a lock duration and whether downloads are blocked. The caller reads the
    /// two getters after OK.
    /// </summary>
    public class FormLock : Form
    {
        /// <summary>
        /// Duration choices as pairs of minutes and label, bound to the combo box. The key -1 means
        /// unlimited. Every other key is a number of minutes.
        /// </summary>
        private List<KeyValuePair<int, string>> m_Durations = new List<KeyValuePair<int, string>>();

        private System.Windows.Forms.Button buttonOK;

        private System.Windows.Forms.Button buttonCancel;

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

        private System.Windows.Forms.Label labelDuration;

        private System.Windows.Forms.ComboBox comboBoxDuration;

        private System.Windows.Forms.CheckBox checkBoxDisableDownload;
        /// <summary>
        /// Download-block choice, set only when OK is clicked. It stays false otherwise.
        /// </summary>
        private bool m_DisableDownload;
        /// <summary>
        /// Returns the disable-download choice saved when OK was clicked.
        /// </summary>
        public bool GetDisableDownload()
        {
            return m_DisableDownload;
        }
        private void SetDisableDownload ( bool value ) 
{
m_DisableDownload = value;
}
        /// <summary>
        /// Duration in minutes saved when OK was clicked. It stays 0 when the dialog is cancelled.
        /// No list entry has the value 0, so 0 shows that no choice was made.
        /// </summary>
        private int m_Duration;
        /// <summary>
        /// Returns the chosen duration in minutes: -1 for unlimited, or a positive count such as
        /// 1440 for one day.
        /// </summary>
        public int GetDuration()
        {
            return m_Duration;
        }
        private void SetDuration ( int value ) 
{
m_Duration = value;
}



        public FormLock()
        {
            // Must run first, because it creates the controls that the following lines use.
            InitializeComponent();

            labelDuration.Text = Localization2.Localizer.GetInstance().Translate("LOCKDURATION");
            checkBoxDisableDownload.Text = Localization2.Localizer.GetInstance().Translate("DISABLEDOWNLOAD");
            Text = Localization2.Localizer.GetInstance().Translate("LOCK");
            buttonOK.Text = Localization2.Localizer.GetInstance().Translate("OK");
            buttonCancel.Text = Localization2.Localizer.GetInstance().Translate("CANCEL");

            // The order of the list sets the display order, and the first entry is selected when
            // binding happens. Unlimited therefore shows as the default.
            m_Durations.Add(new KeyValuePair<int, string>(-1, Localization2.Localizer.GetInstance().Translate("UNLIMITED")));
            m_Durations.Add(new KeyValuePair<int, string>(5, "5" + " " + Localization2.Localizer.GetInstance().Translate("MINUTES")));
            m_Durations.Add(new KeyValuePair<int, string>(15, "15" + " " + Localization2.Localizer.GetInstance().Translate("MINUTES")));
            m_Durations.Add(new KeyValuePair<int, string>(30, "30" + " " + Localization2.Localizer.GetInstance().Translate("MINUTES")));
            m_Durations.Add(new KeyValuePair<int, string>(60, "1" + " " + Localization2.Localizer.GetInstance().Translate("HOUR")));
            m_Durations.Add(new KeyValuePair<int, string>(60 * 2, "2" + " " + Localization2.Localizer.GetInstance().Translate("HOURS")));
            // The keys are in minutes: 60 * 24 = 1440 is one day, and 60 * 24 * 7 = 10080 is seven
            // days.
            m_Durations.Add(new KeyValuePair<int, string>(60 * 24, "1" + " " + Localization2.Localizer.GetInstance().Translate("DAY")));
            m_Durations.Add(new KeyValuePair<int, string>(60 * 24 * 2, "2" + " " + Localization2.Localizer.GetInstance().Translate("DAYS")));
            m_Durations.Add(new KeyValuePair<int, string>(60 * 24 * 7, "7" + " " + Localization2.Localizer.GetInstance().Translate("DAYS")));
            m_Durations.Add(new KeyValuePair<int, string>(60 * 24 * 15, "15" + " " + Localization2.Localizer.GetInstance().Translate("DAYS")));
            // A month counts as 30 days: 60 * 24 * 30 = 43200 minutes, and two months is 86400.
            m_Durations.Add(new KeyValuePair<int, string>(60 * 24 * 30, "1" + " " + Localization2.Localizer.GetInstance().Translate("MONTHS")));
            m_Durations.Add(new KeyValuePair<int, string>(60 * 24 * 60, "2" + " " + Localization2.Localizer.GetInstance().Translate("MONTHS")));

            // DataSource is set before ValueMember and DisplayMember, so binding starts with the
            // list's default display. The members then point the combo box at the Key and Value
            // properties of KeyValuePair.
            comboBoxDuration.DataSource = m_Durations;
            // With ValueMember set to "Key", SelectedValue returns the boxed int key that
            // buttonOK_Click casts back.
            comboBoxDuration.ValueMember = "Key";
            comboBoxDuration.DisplayMember = "Value";
        }

        /// <summary>
        /// OK click handler. It stores both choices before the button's DialogResult closes the
        /// dialog.
        /// </summary>
        private void buttonOK_Click ( object sender , EventArgs e ) 
{
SetDisableDownload(checkBoxDisableDownload.Checked);
// The unboxing cast works because the bound list is not empty and the DropDownList style always
// keeps an item selected. An empty list would make SelectedValue null and the cast would throw.
SetDuration((int)comboBoxDuration.SelectedValue);
}

        /// <summary>
        /// Releases the components container when it exists. Controls are disposed by the base
        /// Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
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
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelDuration = new System.Windows.Forms.Label();
            this.comboBoxDuration = new System.Windows.Forms.ComboBox();
            this.checkBoxDisableDownload = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            // DialogResult.OK closes the dialog after buttonOK_Click has run.
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(163, 82);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 8;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(254, 82);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 9;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.labelDuration, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.comboBoxDuration, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxDisableDownload, 0, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(13, 13);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            // The second row takes the remaining height, in percent, for the checkbox.
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(316, 58);
            this.tableLayoutPanel1.TabIndex = 10;
            // 
            // labelDuration
            // 
            this.labelDuration.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.labelDuration.AutoSize = true;
            this.labelDuration.Location = new System.Drawing.Point(3, 0);
            this.labelDuration.Name = "labelDuration";
            this.labelDuration.Size = new System.Drawing.Size(75, 27);
            this.labelDuration.TabIndex = 0;
            this.labelDuration.Text = "Lock duration:";
            this.labelDuration.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBoxDuration
            // 
            this.comboBoxDuration.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDuration.FormattingEnabled = true;
            this.comboBoxDuration.Location = new System.Drawing.Point(119, 3);
            this.comboBoxDuration.Name = "comboBoxDuration";
            this.comboBoxDuration.Size = new System.Drawing.Size(165, 21);
            this.comboBoxDuration.TabIndex = 1;
            // 
            // checkBoxDisableDownload
            // 
            this.checkBoxDisableDownload.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxDisableDownload.AutoSize = true;
            this.checkBoxDisableDownload.Location = new System.Drawing.Point(3, 30);
            this.checkBoxDisableDownload.Name = "checkBoxDisableDownload";
            this.checkBoxDisableDownload.Size = new System.Drawing.Size(110, 25);
            this.checkBoxDisableDownload.TabIndex = 2;
            this.checkBoxDisableDownload.Text = "Disable download";
            this.checkBoxDisableDownload.UseVisualStyleBackColor = true;
            // 
            // FormLock
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(341, 117);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLock";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Lock";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }
        private System.ComponentModel.IContainer components;
        #endregion
    }
}
