/*
 * Builds a fixed-size dialog for zip settings. The constructor first creates the controls in
 * InvokeState. It then localizes their captions and copies the password and compression level of
 * the given ZipOptions into them. The options object sits in one field that MapState replaces and
 * ChangeState returns, so dialog and caller work on the same object. Ticking the encrypt box
 * enables both password boxes through EnableState. Pressing OK runs OrderState, which writes the
 * values back only when the two password boxes agree, and only then sets the OK result.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using AirExplorer.Classes;
using Localization2;

namespace AirExplorer.Services
{
    /// <summary>
    /// Zip settings dialog. It edits the compression level and optional password of a ZipOptions in
    /// place, and the caller reads the result back through ChangeState.
    /// </summary>
    internal class FormZipOptions:Form
    {
        /// <summary>
        /// Read by the constructor and written by OrderState. It holds the object that was passed
        /// in, not a copy, so edits show up in that object directly.
        /// </summary>
        private ZipOptions _ReaderSystem;

        /// <summary>
        /// After OK the object carries the dialog's values. After Cancel it still holds what it
        /// held when it was passed in, because OrderState never ran.
        /// </summary>
        public ZipOptions ChangeState()
        {
            return _ReaderSystem;
        }
        /// <summary>
        /// Called only by the constructor, and always before any control reads from the object.
        /// </summary>
        private void MapState(ZipOptions v)
        {
            _ReaderSystem = v;
        }

        private IContainer m_ConfigSystem;
        /// <summary>
        /// Confirmation password box. OrderState compares it with m_StubSystem but never saves its
        /// own text.
        /// </summary>
        private TextBox m_RegSystem;
        private Label _ComparatorSystem;
        private Label _IndexerSystem;
        /// <summary>
        /// Main password box, whose text becomes ZipOptions.Password when encryption is ticked.
        /// </summary>
        private TextBox m_StubSystem;
        /// <summary>
        /// Encrypt checkbox. Its state decides whether the password boxes are enabled and whether
        /// OrderState saves the typed password or an empty string.
        /// </summary>
        private CheckBox _FilterSystem;
        private Button exporterSystem;
        private Button m_ValSystem;
        private TableLayoutPanel m_PageSystem;
        private Label creatorSystem;
        /// <summary>
        /// Compression level list. Its item order is the index mapping that both the constructor
        /// and OrderState switch on.
        /// </summary>
        private ComboBox _CustomerSystem;


        /// <summary>
        /// A null key is replaced by a new ZipOptions, so ChangeState never returns null after
        /// construction.
        /// </summary>
        public FormZipOptions(ZipOptions key)
        {
            // The controls must exist before the captions below are assigned, so InvokeState runs
            // first. The designer texts it sets are then overwritten by localized ones.
            InvokeState();
            this.Text = Localizer.GetInstance().Translate("ZIPCONFIGURATION");
            creatorSystem.Text = Localizer.GetInstance().Translate("COMPRESSIONLEVEL");
            _FilterSystem.Text = Localizer.GetInstance().Translate("ENCRYPTZIP");
            _ComparatorSystem.Text = Localizer.GetInstance().Translate("TYPEPASSAGAIN");
            _IndexerSystem.Text = Localizer.GetInstance().Translate("PASSWORDLOSTZIP");
            exporterSystem.Text = Localizer.GetInstance().Translate("OK");
            m_ValSystem.Text = Localizer.GetInstance().Translate("CANCEL");

            MapState(key);
            if (ChangeState() == null)
                MapState(new ZipOptions());

            // Items are added as 0 best compression, 1 normal, 2 best speed. The switch below and
            // the one in OrderState rely on these indexes, so a change of order here must be made
            // in both.
            _CustomerSystem.Items.Add(Localizer.GetInstance().Translate("BESTCOMPRESSION"));
            _CustomerSystem.Items.Add(Localizer.GetInstance().Translate("NORMAL"));
            _CustomerSystem.Items.Add(Localizer.GetInstance().Translate("BESTSPEED"));

            // Encryption counts as on exactly when a password is stored; null or empty leaves the
            // box unticked and both password boxes disabled. Both boxes get the same stored value,
            // so they already match and OK succeeds without retyping.
            _FilterSystem.Checked = !string.IsNullOrEmpty(ChangeState().Password);
            m_StubSystem.Enabled = _FilterSystem.Checked;
            m_RegSystem.Enabled = _FilterSystem.Checked;
            m_StubSystem.Text = ChangeState().Password;
            m_RegSystem.Text = ChangeState().Password;

            // A level outside the three cases leaves SelectedIndex at -1. OrderState then matches
            // no case and leaves the stored level unchanged.
            ZipOptions.CompressionLevels value = ChangeState().GetCompressionLevel();
            switch (value)
            {
                case ZipOptions.CompressionLevels.BestCompression:  _CustomerSystem.SelectedIndex = 0;    break;
                case ZipOptions.CompressionLevels.Normal:           _CustomerSystem.SelectedIndex = 1;    break;
                case ZipOptions.CompressionLevels.BestSpeed:        _CustomerSystem.SelectedIndex = 2;    break;
            }
        }

        private void SetupState()
        {
        }

        /// <summary>
        /// CheckedChanged handler that keeps both password boxes editable only while encryption is
        /// ticked. Their text is kept while they are disabled.
        /// </summary>
        private void EnableState(object sender, EventArgs second)
        {
            m_StubSystem.Enabled = _FilterSystem.Checked;
            m_RegSystem.Enabled = _FilterSystem.Checked;
        }

        /// <summary>
        /// OK click handler. The boxes are compared even when encryption is off, so disabled boxes
        /// with differing text still block OK.
        /// </summary>
        private void OrderState(object init, EventArgs reg)
        {
            if (m_StubSystem.Text != m_RegSystem.Text)
            {
                MessageBox.Show(Localizer.GetInstance().Translate("PASSVERIFICATIONFAIL"), AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // The dialog stays open after the warning: OK is set only below, once the boxes match.
                return;
            }
            // Unticked saves an empty string rather than the typed text, so turning encryption off
            // clears a stored password.
            if (_FilterSystem.Checked)
                ChangeState().Password = m_StubSystem.Text;
            else
                ChangeState().Password = "";

            // The inverse of the constructor's switch; for example, index 2 saves BestSpeed.
            switch (_CustomerSystem.SelectedIndex)
            {
                case 0:    ChangeState().SetCompressionLevel(ZipOptions.CompressionLevels.BestCompression);    break;
                case 1:    ChangeState().SetCompressionLevel(ZipOptions.CompressionLevels.Normal);              break;
                case 2:    ChangeState().SetCompressionLevel(ZipOptions.CompressionLevels.BestSpeed);           break;
            }
            // Setting DialogResult on a modal form closes it and makes ShowDialog return OK.
            DialogResult = DialogResult.OK;
        }

        private void ConnectState(object value, EventArgs counter)
        {
            SetupState();
        }

        /// <summary>
        /// The container is disposed only on an explicit Dispose, not from a finalizer. Form then
        /// disposes its child controls.
        /// </summary>
        protected override void Dispose(bool validatekey)
        {
            if (validatekey && (m_ConfigSystem != null))
            {
                m_ConfigSystem.Dispose();
            }
            base.Dispose(validatekey);
        }

        /// <summary>
        /// Creates the controls, places them at fixed pixel positions and wires the checkbox and OK
        /// handlers. Layout stays suspended until every control is added, so it is computed once.
        /// </summary>
        void InvokeState()
        {
            m_RegSystem = new TextBox();
            _ComparatorSystem = new Label();
            _IndexerSystem = new Label();
            m_StubSystem = new TextBox();
            _FilterSystem = new CheckBox();
            exporterSystem = new Button();
            m_ValSystem = new Button();
            m_PageSystem = new TableLayoutPanel();
            creatorSystem = new Label();
            _CustomerSystem = new ComboBox();
            m_PageSystem.SuspendLayout();
            SuspendLayout();
            // 
            // textBoxPass2
            // 
            m_RegSystem.Location = new System.Drawing.Point(12, 134);
            m_RegSystem.Name = "textBoxPass2";
            m_RegSystem.Size = new System.Drawing.Size(171, 20);
            m_RegSystem.TabIndex = 8;
            // Both password boxes mask their input with the system password character.
            m_RegSystem.UseSystemPasswordChar = true;
            // 
            // labelTypeAgain
            // 
            _ComparatorSystem.AutoSize = true;
            _ComparatorSystem.Location = new System.Drawing.Point(12, 115);
            _ComparatorSystem.Name = "labelTypeAgain";
            _ComparatorSystem.Size = new System.Drawing.Size(160, 13);
            _ComparatorSystem.TabIndex = 7;
            _ComparatorSystem.Text = "Please type the password again:";
            // 
            // labelInfo2
            // 
            _IndexerSystem.Location = new System.Drawing.Point(12, 163);
            _IndexerSystem.Name = "labelInfo2";
            _IndexerSystem.Size = new System.Drawing.Size(300, 36);
            _IndexerSystem.TabIndex = 9;
            _IndexerSystem.Text = "If you lost this password you won't be able to unzip the files";
            // 
            // textBoxPass
            // 
            m_StubSystem.Location = new System.Drawing.Point(12, 90);
            m_StubSystem.Name = "textBoxPass";
            m_StubSystem.Size = new System.Drawing.Size(171, 20);
            m_StubSystem.TabIndex = 6;
            m_StubSystem.UseSystemPasswordChar = true;
            // 
            // checkBoxEncrypt
            // 
            _FilterSystem.AutoSize = true;
            _FilterSystem.Location = new System.Drawing.Point(12, 67);
            _FilterSystem.Name = "checkBoxEncrypt";
            _FilterSystem.Size = new System.Drawing.Size(252, 17);
            _FilterSystem.TabIndex = 10;
            _FilterSystem.Text = "Encrypt the zip files with the following password:";
            _FilterSystem.UseVisualStyleBackColor = true;
            // Hooked here, before the constructor sets Checked, so ticking the box during
            // construction also runs EnableState.
            _FilterSystem.CheckedChanged += EnableState;
            // 
            // buttonOK
            // 
            exporterSystem.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            // The button returns no result by itself: OrderState sets OK when the passwords match
            // (Mono closes the dialog on an OK set back to None after the warning).
            exporterSystem.Location = new System.Drawing.Point(146, 208);
            exporterSystem.Name = "buttonOK";
            exporterSystem.Size = new System.Drawing.Size(75, 23);
            exporterSystem.TabIndex = 11;
            exporterSystem.Text = "OK";
            exporterSystem.UseVisualStyleBackColor = true;
            exporterSystem.Click += OrderState;
            // 
            // buttonCancel
            // 
            m_ValSystem.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            // Cancel closes the dialog through its DialogResult with no handler, so the options
            // object is left untouched.
            m_ValSystem.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            m_ValSystem.Location = new System.Drawing.Point(237, 208);
            m_ValSystem.Name = "buttonCancel";
            m_ValSystem.Size = new System.Drawing.Size(75, 23);
            m_ValSystem.TabIndex = 12;
            m_ValSystem.Text = "Cancel";
            m_ValSystem.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            m_PageSystem.ColumnCount = 2;
            m_PageSystem.ColumnStyles.Add(new ColumnStyle());
            m_PageSystem.ColumnStyles.Add(new ColumnStyle());
            m_PageSystem.Controls.Add(creatorSystem, 0, 0);
            m_PageSystem.Controls.Add(_CustomerSystem, 1, 0);
            m_PageSystem.Location = new System.Drawing.Point(12, 13);
            m_PageSystem.Name = "tableLayoutPanel1";
            m_PageSystem.RowCount = 1;
            m_PageSystem.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            m_PageSystem.Size = new System.Drawing.Size(262, 31);
            m_PageSystem.TabIndex = 13;
            // 
            // labelLevel
            // 
            creatorSystem.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left)));
            creatorSystem.AutoSize = true;
            creatorSystem.Location = new System.Drawing.Point(3, 0);
            creatorSystem.Name = "labelLevel";
            creatorSystem.Size = new System.Drawing.Size(96, 31);
            creatorSystem.TabIndex = 0;
            creatorSystem.Text = "Compression Level";
            creatorSystem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBoxLevel
            // 
            _CustomerSystem.DropDownStyle = ComboBoxStyle.DropDownList;
            _CustomerSystem.FormattingEnabled = true;
            _CustomerSystem.Location = new System.Drawing.Point(105, 3);
            _CustomerSystem.Name = "comboBoxLevel";
            _CustomerSystem.Size = new System.Drawing.Size(149, 21);
            _CustomerSystem.TabIndex = 1;
            // 
            // FormZipConfiguration
            // 
            AcceptButton = exporterSystem;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = m_ValSystem;
            ClientSize = new System.Drawing.Size(324, 243);
            Controls.Add(m_PageSystem);
            Controls.Add(exporterSystem);
            Controls.Add(m_ValSystem);
            Controls.Add(_FilterSystem);
            Controls.Add(m_RegSystem);
            Controls.Add(_ComparatorSystem);
            Controls.Add(_IndexerSystem);
            Controls.Add(m_StubSystem);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormZipConfiguration";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Zip Configuration";
            Load += ConnectState;
            m_PageSystem.ResumeLayout(false);
            m_PageSystem.PerformLayout();
            ResumeLayout(false);
            PerformLayout();

        }
    }
}
