/*
 * Asks for a password in a small fixed dialog whose masked text box is read back through Password
 * after the dialog closes. Enter and Escape trigger OK and Cancel, which close it with
 * DialogResult.OK or Cancel. Captions come from Localization2.Localizer, and the window icon is
 * loaded from the form's resources.
 */
using System.Drawing;
using System.Windows.Forms;
using AirExplorer.Core;

namespace AirExplorer
{
    internal class FormGetPassword : Form
    {
        private System.ComponentModel.IContainer components;
        private Label labelInfo1;
        private Button buttonOK;
        private Button buttonCancel;
        private TextBox textBoxPass;

        /// <summary>
        /// Password is read-only, so callers cannot preset it, and it gives an empty string if
        /// nothing was typed.
        /// </summary>
        public string Password
        {
            get
            {
                return textBoxPass.Text;
            }
        }

        public FormGetPassword()
        {
            InitializeComponent();
            ApplyLanguage();
        }

        private void ApplyLanguage()
        {
            Text = Localization2.Localizer.GetInstance().Translate("ENTERPASSWORD");
            labelInfo1.Text = Localization2.Localizer.GetInstance().Translate("PLEASEPASSWORD");
            buttonOK.Text = Localization2.Localizer.GetInstance().Translate("OK");
            buttonCancel.Text = Localization2.Localizer.GetInstance().Translate("CANCEL");
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormGetPassword));
            labelInfo1 = new Label();
            buttonOK = new Button();
            buttonCancel = new Button();
            textBoxPass = new TextBox();
            SuspendLayout();
            labelInfo1.AutoSize = true;
            labelInfo1.Location = new Point(12, 9);
            labelInfo1.Name = "labelInfo1";
            labelInfo1.Size = new Size(229, 13);
            labelInfo1.TabIndex = 0;
            labelInfo1.Text = "Please write the password to unencrypt the file:";
            buttonOK.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new Point(198, 44);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.TabIndex = 6;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(289, 44);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 5;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            textBoxPass.Location = new Point(15, 46);
            textBoxPass.Name = "textBoxPass";
            textBoxPass.Size = new Size(171, 20);
            textBoxPass.TabIndex = 4;
            textBoxPass.UseSystemPasswordChar = true;
            AcceptButton = buttonOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new Size(376, 79);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            Controls.Add(textBoxPass);
            Controls.Add(labelInfo1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = ((Icon)resources.GetObject("$this.Icon"));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormGetPassword";
            Text = "Enter password";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
