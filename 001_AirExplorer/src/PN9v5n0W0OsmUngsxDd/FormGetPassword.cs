/*
 * Shows a small fixed-size dialog that asks for a file password, with its button and label text
 * replaced by localized strings after the controls are built. The caller shows it modally, checks
 * the DialogResult set by OK or Cancel (Enter and Escape map to these too), then reads Password.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Threading;

namespace PN9v5n0W0OsmUngsxDd
{
    /// <summary>
    /// Dialog that asks the user for the password of an encrypted file
    /// </summary>
    internal class FormGetPassword : Form
    {
        #region UI elements
        private System.ComponentModel.IContainer components;
        private Label labelInfo1;
        private Button buttonOK;
        private Button buttonCancel;
        private TextBox textBoxPass;
        #endregion

        public string Password
        {
            get
            {
                // Returns the typed text as is, so closing with Cancel still yields whatever was
                // entered.
                return textBoxPass.Text;
            }
        }

        public FormGetPassword()
        {
            InitializeComponent();

            // Must run after InitializeComponent, because the controls it relabels are created
            // there.
            ApplyTranslations();
        }

        private void ApplyTranslations()
        {
            Text = Localization2.Localizer.GetInstance().Translate("ENTERPASSWORD");
            labelInfo1.Text = Localization2.Localizer.GetInstance().Translate("PLEASEPASSWORD");
            buttonOK.Text = Localization2.Localizer.GetInstance().Translate("OK");
            buttonCancel.Text = Localization2.Localizer.GetInstance().Translate("CANCEL");
        }

        protected override void Dispose(bool e)
        {
            if (e)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(e);
        }

        /// <summary>
        /// Tab indexes put the password box before Cancel and OK, so typing can start at once.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormGetPassword));
            labelInfo1 = new Label();
            buttonOK = new Button();
            buttonCancel = new Button();
            textBoxPass = new TextBox();
            SuspendLayout();
            // 
            // labelInfo1
            // 
            labelInfo1.AutoSize = true;
            labelInfo1.Location = new System.Drawing.Point(12, 9);
            labelInfo1.Name = "labelInfo1";
            labelInfo1.Size = new System.Drawing.Size(229, 13);
            labelInfo1.TabIndex = 0;
            labelInfo1.Text = "Please write the password to unencrypt the file:";
            // 
            // buttonOK
            // 
            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new System.Drawing.Point(198, 44);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 23);
            buttonOK.TabIndex = 6;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(289, 44);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 5;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // textBoxPass
            // 
            textBoxPass.Location = new System.Drawing.Point(15, 46);
            textBoxPass.Name = "textBoxPass";
            textBoxPass.Size = new System.Drawing.Size(171, 20);
            textBoxPass.TabIndex = 4;
            textBoxPass.UseSystemPasswordChar = true;
            // 
            // FormGetPassword
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(376, 79);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            Controls.Add(textBoxPass);
            Controls.Add(labelInfo1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormGetPassword";
            Text = "Enter password";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
