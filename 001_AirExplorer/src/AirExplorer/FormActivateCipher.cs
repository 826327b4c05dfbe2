/*
 * Shows a fixed-size dialog that collects a password, masked with the system password character.
 * Its OK and Cancel buttons close it with the matching DialogResult. The caller reads or presets
 * the text through Password, while the constructor builds the controls and then replaces their
 * built-in English captions with localized strings.
 */
using System.Drawing;
using System.Windows.Forms;
using AirExplorer.Core;

namespace AirExplorer
{
    internal class FormActivateCipher : Form
    {
        private System.ComponentModel.IContainer components;
        private TextBox textBoxPass;
        private Label labelInfo;
        private Button buttonCancel;
        private Button buttonOK;
        private Label labelInfo2;

        public string Password
        {
            get
            {
                return textBoxPass.Text;
            }
            set
            {
                textBoxPass.Text = value;
            }
        }

        public FormActivateCipher()
        {
            AppRuntime.EnsureInitialized();
            InitializeComponent();
            // This call must come after InitializeComponent, because the controls are null until
            // it creates them and its designer texts would otherwise overwrite the localized ones.
            ApplyLanguage();
        }

        private void ApplyLanguage()
        {
            Text = LanguageManager.GetInstance().GetString("ENCRYPTUPLOADS");

            labelInfo.Text = LanguageManager.GetInstance().GetString("ENCRYPTALL");
            labelInfo2.Text = LanguageManager.GetInstance().GetString("PASSWORDLOST");
            buttonCancel.Text = LanguageManager.GetInstance().GetString("CANCEL");
            buttonOK.Text = LanguageManager.GetInstance().GetString("OK");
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
            textBoxPass = new TextBox();
            labelInfo = new Label();
            buttonCancel = new Button();
            buttonOK = new Button();
            labelInfo2 = new Label();
            SuspendLayout();
            textBoxPass.Location = new Point(16, 53);
            textBoxPass.Name = "textBoxPass";
            textBoxPass.Size = new Size(171, 20);
            textBoxPass.TabIndex = 0;
            textBoxPass.UseSystemPasswordChar = true;
            labelInfo.Location = new Point(13, 13);
            labelInfo.Name = "labelInfo";
            labelInfo.Size = new Size(282, 37);
            labelInfo.TabIndex = 1;
            labelInfo.Text = "Encrypt all uploads to your account in this session with the following password:";
            buttonCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(212, 119);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 2;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonOK.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new Point(121, 119);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.TabIndex = 3;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            labelInfo2.Location = new Point(16, 80);
            labelInfo2.Name = "labelInfo2";
            labelInfo2.Size = new Size(271, 36);
            labelInfo2.TabIndex = 4;
            labelInfo2.Text = "If you lost this password you won't be able to unencrypt the files";
            AcceptButton = buttonOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new Size(299, 154);
            Controls.Add(labelInfo2);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            Controls.Add(labelInfo);
            Controls.Add(textBoxPass);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormActivateCipher";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Encrypt uploads";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
