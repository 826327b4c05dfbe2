/*
 * A modal dialog that shows a BandwidthControl above OK and Cancel buttons. LoadTables keeps the
 * given BandwidthTables and hands the same object to the control, and GetTables returns that
 * stored reference. Each button sets DialogResult and then closes the form. The constructor swaps
 * the designer's placeholder texts for localized strings.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using CloudClient.Bandwidth;

namespace BandwidthUi
{
    internal class BandwidthForm : Form
    {
        private IContainer components;

        private BandwidthControl bandwidthControl;

        private Button buttonCancel;

        private Button buttonOK;

        private BandwidthTables tables;

        public BandwidthTables GetTables()
        {
            return this.tables;
        }

        private void SetTables(BandwidthTables value)
        {
            this.tables = value;
        }

        public BandwidthForm()
        {
            this.InitializeComponent();
            // The localized texts are set after InitializeComponent because that call creates the
            // buttons and assigns the placeholder "button1" and title texts, which would otherwise
            // overwrite these.
            this.Text = Localizer.GetInstance().GetString("BANDWIDTHSCHEDULER");
            this.buttonOK.Text = Localizer.GetInstance().GetString("OK");
            this.buttonCancel.Text = Localizer.GetInstance().GetString("CANCEL");
        }

        public void LoadTables(BandwidthTables value)
        {
            // The reference is stored before the control loads it, so GetTables returns the same
            // object that the control was given.
            this.SetTables(value);
            this.bandwidthControl.LoadTables(value);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            base.Close();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            base.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(BandwidthForm));
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            this.bandwidthControl = new BandwidthControl();
            base.SuspendLayout();
            this.buttonCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(568, 603);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "button1";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += this.buttonCancel_Click;
            this.buttonOK.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            this.buttonOK.Location = new Point(487, 603);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "button1";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += this.buttonOK_Click;
            this.bandwidthControl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            this.bandwidthControl.Location = new Point(1, 3);
            this.bandwidthControl.Name = "bandwidthControl1";
            this.bandwidthControl.Size = new Size(649, 594);
            this.bandwidthControl.TabIndex = 0;
            base.AcceptButton = this.buttonOK;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.buttonCancel;
            base.ClientSize = new Size(655, 637);
            base.Controls.Add(this.buttonCancel);
            base.Controls.Add(this.buttonOK);
            base.Controls.Add(this.bandwidthControl);
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.Name = "FormBandwidth";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Bandwidth scheduller";
            base.ResumeLayout(false);
        }
    }
}
