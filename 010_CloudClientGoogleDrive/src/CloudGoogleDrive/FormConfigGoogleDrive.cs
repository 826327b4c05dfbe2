using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using CloudClient.Export;

namespace CloudGoogleDrive {
    public class FormConfigGoogleDrive : Form {
        private IContainer components;

        private Button buttonOk;

        private Button buttonCancel;

        private CheckBox checkBoxShowOthersDrives;
        public bool ShowOthersDrives { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        // The provider passes and saves MoveToTrash too; the form has no control for it, so it keeps the value given.
        public bool MoveToTrash { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FormConfigGoogleDrive(bool showOthersDrives, bool moveToTrash)
        {
            MoveToTrash = moveToTrash;
            InitializeComponent();
            checkBoxShowOthersDrives.Checked = ShowOthersDrives;
            buttonOk.Text = Utils.GetGlobalizationString(AppFeatures.LookupHelper.MMJ(5640));
            buttonCancel.Text = Utils.GetGlobalizationString(AppFeatures.LookupHelper.MMJ(5648));
            checkBoxShowOthersDrives.Text = Utils.GetGlobalizationString(AppFeatures.LookupHelper.MMJ(5664));
            ShowOthersDrives = showOthersDrives;
            checkBoxShowOthersDrives.Checked = ShowOthersDrives;
            this.Text = AppFeatures.LookupHelper.MMJ(5700) + Utils.GetGlobalizationString(AppFeatures.LookupHelper.MMJ(5734));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void buttonOk_Click(object sender, EventArgs e)
        {
            // The setting is read back only on OK. Cancel keeps the value given to the
            // constructor.
            ShowOthersDrives = checkBoxShowOthersDrives.Checked;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            buttonOk = new Button();
            buttonCancel = new Button();
            checkBoxShowOthersDrives = new CheckBox();
            this.SuspendLayout();
            buttonOk.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            buttonOk.DialogResult = DialogResult.OK;
            buttonOk.Location = new System.Drawing.Point(198, 64);
            buttonOk.Name = AppFeatures.LookupHelper.MMJ(5758);
            buttonOk.Size = new System.Drawing.Size(75, 23);
            buttonOk.TabIndex = 13;
            buttonOk.Text = AppFeatures.LookupHelper.MMJ(5640);
            buttonOk.UseVisualStyleBackColor = true;
            buttonOk.Click += new EventHandler(buttonOk_Click);
            buttonCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(279, 64);
            buttonCancel.Name = AppFeatures.LookupHelper.MMJ(5778);
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 12;
            buttonCancel.Text = AppFeatures.LookupHelper.MMJ(5806);
            buttonCancel.UseVisualStyleBackColor = true;
            checkBoxShowOthersDrives.AutoSize = true;
            checkBoxShowOthersDrives.Location = new System.Drawing.Point(12, 12);
            checkBoxShowOthersDrives.Name = AppFeatures.LookupHelper.MMJ(5822);
            checkBoxShowOthersDrives.Size = new System.Drawing.Size(225, 17);
            checkBoxShowOthersDrives.TabIndex = 14;
            checkBoxShowOthersDrives.Text = AppFeatures.LookupHelper.MMJ(5844);
            checkBoxShowOthersDrives.UseVisualStyleBackColor = true;
            this.AcceptButton = buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = buttonCancel;
            this.ClientSize = new System.Drawing.Size(366, 99);
            this.Controls.Add(checkBoxShowOthersDrives);
            this.Controls.Add(buttonOk);
            this.Controls.Add(buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = AppFeatures.LookupHelper.MMJ(5928);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = AppFeatures.LookupHelper.MMJ(5974);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
