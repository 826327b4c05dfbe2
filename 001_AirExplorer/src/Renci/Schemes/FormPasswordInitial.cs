using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AppConfiguration;
using Localization2;

namespace Renci.Schemes
{
    // Password dialog shown at startup when the application is locked with a password.
    // Cancelling the dialog ends the application's main loop.
    internal class FormPasswordInitial : Form
    {
        private IContainer components = null;
        private Label label;
        private TextBox passwordTextBox;
        private Button okBtn;
        private Button cancelBtn;

        // Initialize the dialog and set localized strings for UI controls
        public FormPasswordInitial()
        {
            // Apply language strings
            InitializeComponent();
            // Each caption goes through the shared language lookup, so a key missing from the
            // current language falls back to English and then to the key text itself.
            cancelBtn.Text = Localizer.GetInstance().Translate("CANCEL");
            okBtn.Text = Localizer.GetInstance().Translate("OK");
            label.Text = Localizer.GetInstance().Translate("PASSPROTECTED");
            Text = AppInfo.GetProductName() + @" - " + Localizer.GetInstance().Translate("PASSWORD");
        }

        // Handle Cancel button click
        private void cancelBtn_Click(object sender, EventArgs e)
        {
            // Setting Cancel before Close lets the FormClosing handler tell a cancel apart from a
            // successful unlock.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        // Handle OK button click and compare the hashed input with the stored startup password
        private void okBtn_Click(object sender, EventArgs e)
        {
            // The typed text is hashed before the comparison, so the stored "StartupPassword"
            // setting must hold the hash and not the plain password.
            if (AppInfo.ComputeMd5Hash(passwordTextBox.Text) ==
                AppSettings.GetInstance().configStore.GetString("StartupPassword", ""))
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                MessageBox.Show(Localizer.GetInstance().Translate("WRONGPASSWORD"),
                                AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Clearing the box makes the user type the whole password again after a wrong
                // attempt.
                passwordTextBox.Text = "";
            }
        }

        // Form closing event: if the user cancels, exit the app main loop
        private void FormPasswordInitial_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A cancelled password prompt ends the message loop, so the application never gets
            // past the lock.
            if (DialogResult == DialogResult.Cancel)
            {
                Application.ExitThread();
            }
        }

        private void SetLang()
        {
        }

        private void FormPasswordInitial_Load(object sender, EventArgs e)
        {
            SetLang();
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormPasswordInitial));
            label = new Label();
            passwordTextBox = new TextBox();
            okBtn = new Button();
            cancelBtn = new Button();
            SuspendLayout();
            // label
            label.Location = new Point(12, 9);
            label.Name = "label1";
            label.Size = new Size(275, 30);
            label.TabIndex = 0;
            label.Text = "The software is locked with password, please enter the password to continue:";
            // passwordTextBox
            passwordTextBox.Location = new Point(15, 42);
            passwordTextBox.Name = "textBox1";
            passwordTextBox.PasswordChar = '*';
            passwordTextBox.Size = new Size(252, 20);
            passwordTextBox.TabIndex = 1;
            // okBtn
            okBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okBtn.Location = new Point(131, 72);
            okBtn.Name = "buttonOK";
            okBtn.Size = new Size(75, 23);
            okBtn.TabIndex = 2;
            okBtn.Text = "OK";
            okBtn.UseVisualStyleBackColor = true;
            okBtn.Click += new EventHandler(okBtn_Click);
            // cancelBtn
            cancelBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancelBtn.DialogResult = DialogResult.Cancel;
            cancelBtn.Location = new Point(212, 72);
            cancelBtn.Name = "buttonCancel";
            cancelBtn.Size = new Size(75, 23);
            cancelBtn.TabIndex = 3;
            cancelBtn.Text = "Cancel";
            cancelBtn.UseVisualStyleBackColor = true;
            cancelBtn.Click += new EventHandler(cancelBtn_Click);
            // FormPasswordInitial
            AcceptButton = okBtn;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelBtn;
            ClientSize = new Size(299, 107);
            Controls.Add(okBtn);
            Controls.Add(cancelBtn);
            Controls.Add(passwordTextBox);
            Controls.Add(label);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormPasswordInitial";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Software - Password";
            FormClosing += new FormClosingEventHandler(FormPasswordInitial_FormClosing);
            Load += new EventHandler(FormPasswordInitial_Load);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
