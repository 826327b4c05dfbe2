/*
 * Shows a dialog that takes a password twice, plus options to encrypt file names, encrypt folder
 * names and save the password. The constructor seeds both password boxes and the check boxes, then
 * picks the wording for normal mode or set-password mode. Pressing OK or Enter runs
 * CompareMerchant, which closes the dialog with OK only when the two boxes match. In set-password
 * mode, two CheckedChanged handlers keep the rule that encrypting folder names implies encrypting
 * file names. The caller reads Password, EncryptFileNames, EncryptFolderNames and GetSavePassword
 * after the dialog closes.
 */
using System;
using System.Windows.Forms;
using Localization2;

namespace AirExplorer.Lists
{
    internal class FormEncryptionSettings : Form
    {
        // True when the form is used to set a password: the save option is hidden and an empty password is accepted
        private bool m_SetPasswordMode;

        public string Password {
            get { return serializerDatabase.Text; }
            // Fills both the entry box and the confirmation box, so a preset password already
            // matches itself; null becomes an empty string.
            set { serializerDatabase.Text = (value == null ? "" : value); m_GlobalDatabase.Text = (value == null ? "" : value); }
        }

        public bool EncryptFileNames {
            get { return _IteratorDatabase.Checked; }
            set { _IteratorDatabase.Checked = value; }
        }

        public bool EncryptFolderNames {
            get { return _DicDatabase.Checked; }
            set { _DicDatabase.Checked = value; }
        }

        /// <summary>
        /// In set-password mode this check box is hidden, so the result is the value that was
        /// passed to the constructor.
        /// </summary>
        public bool GetSavePassword() {
            return _PrototypeDatabase.Checked;
        }

        public void SetSavePassword(bool isfirst) {
            _PrototypeDatabase.Checked = isfirst;
        }

        /// <summary>
        /// InitializeComponent must run first, because the properties below write to the controls it
        /// creates. m_SetPasswordMode is assigned only after the check boxes are set, so the
        /// file/folder binding is not applied to the initial values.
        /// </summary>
        public FormEncryptionSettings(string v, bool issecond, bool includestate, bool forcespec2, bool skipinstance3 = false) {
            InitializeComponent();
            Password = v;
            EncryptFileNames = issecond;
            EncryptFolderNames = includestate;
            SetSavePassword(forcespec2);
            m_SetPasswordMode = skipinstance3;

            // Hiding the save option does not clear it; GetSavePassword still reports the value
            // that was passed in.
            if (skipinstance3) {
                _PrototypeDatabase.Visible = false;
                m_ParamDatabase.Text = Localizer.GetInstance().Translate("SETPASS");
            } else {
                m_ParamDatabase.Text = Localizer.GetInstance().Translate("ENCRYPTALL");
            }
            // SetTexts replaces the designer's default wording but does not touch m_ParamDatabase,
            // so the mode-specific text set just above stays.
            SetTexts();
        }

        private void SetTexts() {
            this.Text = Localizer.GetInstance().Translate("ENCRYPTUPLOADS");
            m_DescriptorDatabase.Text = Localizer.GetInstance().Translate("PASSWORDLOST");
            helperDatabase.Text = Localizer.GetInstance().Translate("CANCEL");
            _ProcessorDatabase.Text = Localizer.GetInstance().Translate("OK");
            mapperDatabase.Text = Localizer.GetInstance().Translate("TYPEPASSAGAIN");
            _IteratorDatabase.Text = Localizer.GetInstance().Translate("ENCRYPTFILENAMES");
            _DicDatabase.Text = Localizer.GetInstance().Translate("ENCRYPTFOLDERNAMES");
            _PrototypeDatabase.Text = Localizer.GetInstance().Translate("SAVEPASSWORD");
        }

        /// <summary>
        /// Runs on OK and on Enter, and closes the dialog with DialogResult.OK only when the
        /// check passes. An empty password is refused silently, except in setting mode, where two
        /// empty boxes match and close the dialog.
        /// </summary>
        private void CompareMerchant(object last, System.EventArgs b) {
            if (serializerDatabase.Text.Length == 0 && !m_SetPasswordMode) {
                return;
            }

            // An ordinal, case-sensitive comparison. On a mismatch the warning is shown and the
            // dialog stays open so the user can retype.
            if (serializerDatabase.Text != m_GlobalDatabase.Text) {
                MessageBox.Show(Localizer.GetInstance().Translate("PASSVERIFICATIONFAIL"), AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            DialogResult = DialogResult.OK;
        }

        private void CallMerchant() {
        }

        /// <summary>
        /// Load handler, wired in InitializeComponent.
        /// </summary>
        private void IncludeMerchant(object v, System.EventArgs reg) {
            CallMerchant();
        }

        /// <summary>
        /// CheckedChanged handler of the folder-names box. In set-password mode, checking folder
        /// names also checks file names.
        /// </summary>
        private void PrintMerchant(object item, System.EventArgs vis) {
            if (m_SetPasswordMode) {
                // Bind check boxes
                if (_DicDatabase.Checked) {
                    _IteratorDatabase.Checked = true;
                }
            }
        }

        private void InitMerchant(object setup, System.EventArgs cont) {
            // The reverse link: unchecking file names clears folder names. When PrintMerchant
            // checks file names this handler fires, but it changes nothing because the box is now
            // checked, so the two handlers never loop.
            if (m_SetPasswordMode && !_IteratorDatabase.Checked) {
                _DicDatabase.Checked = false;
            }
        }

        // Required designer variable.
        private System.ComponentModel.IContainer fieldDatabase = null;

        // Clean up any resources being used.
        protected override void Dispose(bool isparam) {
            // Only the designer container is disposed here; the controls themselves are released
            // by base.Dispose.
            if (isparam && fieldDatabase != null) {
                fieldDatabase.Dispose();
            }

            base.Dispose(isparam);
        }        

        // Windows designer generated code
        // DO NOT MODIFY THE METHOD BELOW !!!

        #region Windows Form Designer generated code

        #region Fields

        private System.Windows.Forms.TextBox serializerDatabase;    // Store password
        private System.Windows.Forms.Label m_ParamDatabase;       // Describe password action
        private System.Windows.Forms.Button helperDatabase;      // Cancel button
        private System.Windows.Forms.Button _ProcessorDatabase;        // Ok button
        private System.Windows.Forms.Label m_DescriptorDatabase;     // Warning
        private System.Windows.Forms.Label mapperDatabase;     // Retype password
        private System.Windows.Forms.TextBox m_GlobalDatabase; // Store verification password
        private System.Windows.Forms.CheckBox _IteratorDatabase; // Encrypt file names
        private System.Windows.Forms.CheckBox _DicDatabase; // Encrypt folder names
        private System.Windows.Forms.CheckBox _PrototypeDatabase; // Save password

        #endregion

        // Initialize component
        private void InitializeComponent() {
            this.serializerDatabase = new System.Windows.Forms.TextBox();
            this.m_ParamDatabase = new System.Windows.Forms.Label();
            this.helperDatabase = new System.Windows.Forms.Button();
            this._ProcessorDatabase = new System.Windows.Forms.Button();
            this.m_DescriptorDatabase = new System.Windows.Forms.Label();
            this.mapperDatabase = new System.Windows.Forms.Label();
            this.m_GlobalDatabase = new System.Windows.Forms.TextBox();
            this._IteratorDatabase = new System.Windows.Forms.CheckBox();
            this._DicDatabase = new System.Windows.Forms.CheckBox();
            this._PrototypeDatabase = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // textBoxPass
            // 
            this.serializerDatabase.Location = new System.Drawing.Point(16, 53);
            this.serializerDatabase.Name = "textBoxPass";
            this.serializerDatabase.Size = new System.Drawing.Size(171, 20);
            this.serializerDatabase.TabIndex = 1;
            this.serializerDatabase.UseSystemPasswordChar = true;
            // 
            // labelInfo
            // 
            this.m_ParamDatabase.Location = new System.Drawing.Point(13, 13);
            this.m_ParamDatabase.Name = "labelInfo";
            this.m_ParamDatabase.Size = new System.Drawing.Size(343, 37);
            this.m_ParamDatabase.TabIndex = 0;
            this.m_ParamDatabase.Text = "Encrypt all uploads to your account in this session with the following password:";
            // 
            // buttonCancel
            // 
            this.helperDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.helperDatabase.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.helperDatabase.Location = new System.Drawing.Point(281, 269);
            this.helperDatabase.Name = "buttonCancel";
            this.helperDatabase.Size = new System.Drawing.Size(75, 23);
            this.helperDatabase.TabIndex = 7;
            this.helperDatabase.Text = "Cancel";
            this.helperDatabase.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this._ProcessorDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            // No DialogResult: CompareMerchant sets OK when the check passes (under Mono an OK set
            // back to None after the warning still closed the dialog).
            this._ProcessorDatabase.Location = new System.Drawing.Point(190, 269);
            this._ProcessorDatabase.Name = "buttonOK";
            this._ProcessorDatabase.Size = new System.Drawing.Size(75, 23);
            this._ProcessorDatabase.TabIndex = 6;
            this._ProcessorDatabase.Text = "OK";
            this._ProcessorDatabase.UseVisualStyleBackColor = true;
            this._ProcessorDatabase.Click += new System.EventHandler(this.CompareMerchant);
            // 
            // labelInfo2
            // 
            this.m_DescriptorDatabase.Location = new System.Drawing.Point(16, 154);
            this.m_DescriptorDatabase.Name = "labelInfo2";
            this.m_DescriptorDatabase.Size = new System.Drawing.Size(340, 36);
            this.m_DescriptorDatabase.TabIndex = 4;
            this.m_DescriptorDatabase.Text = "If you lost this password you won't be able to unencrypt the files";
            // 
            // labelTypeAgain
            // 
            this.mapperDatabase.AutoSize = true;
            this.mapperDatabase.Location = new System.Drawing.Point(16, 90);
            this.mapperDatabase.Name = "labelTypeAgain";
            this.mapperDatabase.Size = new System.Drawing.Size(160, 13);
            this.mapperDatabase.TabIndex = 2;
            this.mapperDatabase.Text = "Please type the password again:";
            // 
            // textBoxPass2
            // 
            this.m_GlobalDatabase.Location = new System.Drawing.Point(16, 116);
            this.m_GlobalDatabase.Name = "textBoxPass2";
            this.m_GlobalDatabase.Size = new System.Drawing.Size(171, 20);
            this.m_GlobalDatabase.TabIndex = 3;
            this.m_GlobalDatabase.UseSystemPasswordChar = true;
            // 
            // checkBoxEncryptFileNames
            // 
            this._IteratorDatabase.AutoSize = true;
            this._IteratorDatabase.Location = new System.Drawing.Point(16, 194);
            this._IteratorDatabase.Name = "checkBoxEncryptFileNames";
            this._IteratorDatabase.Size = new System.Drawing.Size(112, 17);
            this._IteratorDatabase.TabIndex = 5;
            this._IteratorDatabase.Text = "Encrypt file names";
            this._IteratorDatabase.UseVisualStyleBackColor = true;
            this._IteratorDatabase.CheckedChanged += new System.EventHandler(this.InitMerchant);
            // 
            // checkBoxEncryptFolder
            // 
            this._DicDatabase.AutoSize = true;
            this._DicDatabase.Location = new System.Drawing.Point(16, 217);
            this._DicDatabase.Name = "checkBoxEncryptFolder";
            this._DicDatabase.Size = new System.Drawing.Size(125, 17);
            this._DicDatabase.TabIndex = 8;
            this._DicDatabase.Text = "Encrypt folder names";
            this._DicDatabase.UseVisualStyleBackColor = true;
            this._DicDatabase.CheckedChanged += new System.EventHandler(this.PrintMerchant);
            // 
            // checkBoxSavePassword
            // 
            this._PrototypeDatabase.AutoSize = true;
            this._PrototypeDatabase.Location = new System.Drawing.Point(16, 240);
            this._PrototypeDatabase.Name = "checkBoxSavePassword";
            this._PrototypeDatabase.Size = new System.Drawing.Size(194, 17);
            this._PrototypeDatabase.TabIndex = 9;
            this._PrototypeDatabase.Text = "Save Password (not recommended)";
            this._PrototypeDatabase.UseVisualStyleBackColor = true;
            // 
            // FormActivateCipher
            // 
            this.AcceptButton = this._ProcessorDatabase;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.helperDatabase;
            this.ClientSize = new System.Drawing.Size(368, 304);
            this.Controls.Add(this._PrototypeDatabase);
            this.Controls.Add(this._DicDatabase);
            this.Controls.Add(this._IteratorDatabase);
            this.Controls.Add(this.m_GlobalDatabase);
            this.Controls.Add(this.mapperDatabase);
            this.Controls.Add(this.m_DescriptorDatabase);
            this.Controls.Add(this._ProcessorDatabase);
            this.Controls.Add(this.helperDatabase);
            this.Controls.Add(this.m_ParamDatabase);
            this.Controls.Add(this.serializerDatabase);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormActivateCipher";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Encrypt uploads";
            this.Load += new System.EventHandler(this.IncludeMerchant);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
