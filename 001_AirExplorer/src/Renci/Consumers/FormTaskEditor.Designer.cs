using AirExplorer.Annotations;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;

namespace Renci.Consumers
{
    partial class FormTaskEditor
    {
        private IContainer components;
        private ScheduledTaskControl schedulledTaskControl1;
        private Button buttonCancel;
        private Button buttonOK;

        protected override void Dispose(bool disposing)
        {

            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormTaskEditor));
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            this.schedulledTaskControl1 = new ScheduledTaskControl();
            SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(604, 555);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "button1";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
            this.buttonOK.Location = new Point(523, 555);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "button1";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.ButtonOK_Click);
            // 
            // schedulledTaskControl1
            // 
            this.schedulledTaskControl1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.schedulledTaskControl1.Location = new Point(12, 11);
            this.schedulledTaskControl1.Name = "schedulledTaskControl1";
            this.schedulledTaskControl1.Size = new Size(668, 534);
            this.schedulledTaskControl1.TabIndex = 0;
            // 
            // FormTaskEditor
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(687, 590);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.schedulledTaskControl1);
            this.Icon = IconProvider.GetInstance().GetIcon("schedule", IconSize.Small);
            this.Name = "FormTaskEditor";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Edit Scheduled Task";
            this.Load += new EventHandler(this.Form_Load);
            ResumeLayout(false);
        }
    }
}
