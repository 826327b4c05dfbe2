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
        private List<KeyValuePair<int, string>> m_BroadcasterRequest = new List<KeyValuePair<int, string>>();

        private System.Windows.Forms.Button m_ReponseRequest;

        private System.Windows.Forms.Button m_RepositoryRequest;

        private System.Windows.Forms.TableLayoutPanel connectionRequest;

        private System.Windows.Forms.Label _PoolRequest;

        private System.Windows.Forms.ComboBox accountRequest;

        private System.Windows.Forms.CheckBox m_PublisherRequest;
        /// <summary>
        /// Download-block choice, set only when OK is clicked. It stays false otherwise.
        /// </summary>
        private bool m_SpecificationRequest;
        /// <summary>
        /// Returns the disable-download choice saved when OK was clicked.
        /// </summary>
        public bool OrderItem()
        {
            return m_SpecificationRequest;
        }
        private void ConnectItem ( bool containsvalue ) 
{
m_SpecificationRequest = containsvalue;
}
        /// <summary>
        /// Duration in minutes saved when OK was clicked. It stays 0 when the dialog is cancelled.
        /// No list entry has the value 0, so 0 shows that no choice was made.
        /// </summary>
        private int m_ItemRequest;
        /// <summary>
        /// Returns the chosen duration in minutes: -1 for unlimited, or a positive count such as
        /// 1440 for one day.
        /// </summary>
        public int ChangeItem()
        {
            return m_ItemRequest;
        }
        private void MapItem ( int item_Position ) 
{
m_ItemRequest = item_Position;
}



        public FormLock()
        {
            // Must run first, because it creates the controls that the following lines use.
            EnableItem();

            _PoolRequest.Text = Localization2.Localizer.GetInstance().Translate("LOCKDURATION");
            m_PublisherRequest.Text = Localization2.Localizer.GetInstance().Translate("DISABLEDOWNLOAD");
            Text = Localization2.Localizer.GetInstance().Translate("LOCK");
            m_ReponseRequest.Text = Localization2.Localizer.GetInstance().Translate("OK");
            m_RepositoryRequest.Text = Localization2.Localizer.GetInstance().Translate("CANCEL");

            // The order of the list sets the display order, and the first entry is selected when
            // binding happens. Unlimited therefore shows as the default.
            m_BroadcasterRequest.Add(new KeyValuePair<int, string>(-1, Localization2.Localizer.GetInstance().Translate("UNLIMITED")));
            m_BroadcasterRequest.Add(new KeyValuePair<int, string>(5, "5" + " " + Localization2.Localizer.GetInstance().Translate("MINUTES")));
            m_BroadcasterRequest.Add(new KeyValuePair<int, string>(15, "15" + " " + Localization2.Localizer.GetInstance().Translate("MINUTES")));
            m_BroadcasterRequest.Add(new KeyValuePair<int, string>(30, "30" + " " + Localization2.Localizer.GetInstance().Translate("MINUTES")));
            m_BroadcasterRequest.Add(new KeyValuePair<int, string>(60, "1" + " " + Localization2.Localizer.GetInstance().Translate("HOUR")));
            m_BroadcasterRequest.Add(new KeyValuePair<int, string>(60 * 2, "2" + " " + Localization2.Localizer.GetInstance().Translate("HOURS")));
            // The keys are in minutes: 60 * 24 = 1440 is one day, and 60 * 24 * 7 = 10080 is seven
            // days.
            m_BroadcasterRequest.Add(new KeyValuePair<int, string>(60 * 24, "1" + " " + Localization2.Localizer.GetInstance().Translate("DAY")));
            m_BroadcasterRequest.Add(new KeyValuePair<int, string>(60 * 24 * 2, "2" + " " + Localization2.Localizer.GetInstance().Translate("DAYS")));
            m_BroadcasterRequest.Add(new KeyValuePair<int, string>(60 * 24 * 7, "7" + " " + Localization2.Localizer.GetInstance().Translate("DAYS")));
            m_BroadcasterRequest.Add(new KeyValuePair<int, string>(60 * 24 * 15, "15" + " " + Localization2.Localizer.GetInstance().Translate("DAYS")));
            // A month counts as 30 days: 60 * 24 * 30 = 43200 minutes, and two months is 86400.
            m_BroadcasterRequest.Add(new KeyValuePair<int, string>(60 * 24 * 30, "1" + " " + Localization2.Localizer.GetInstance().Translate("MONTHS")));
            m_BroadcasterRequest.Add(new KeyValuePair<int, string>(60 * 24 * 60, "2" + " " + Localization2.Localizer.GetInstance().Translate("MONTHS")));

            // DataSource is set before ValueMember and DisplayMember, so binding starts with the
            // list's default display. The members then point the combo box at the Key and Value
            // properties of KeyValuePair.
            accountRequest.DataSource = m_BroadcasterRequest;
            // With ValueMember set to "Key", SelectedValue returns the boxed int key that
            // SetupItem casts back.
            accountRequest.ValueMember = "Key";
            accountRequest.DisplayMember = "Value";
        }

        /// <summary>
        /// OK click handler. It stores both choices before the button's DialogResult closes the
        /// dialog.
        /// </summary>
        private void SetupItem ( object spec , EventArgs ivk ) 
{
ConnectItem(m_PublisherRequest.Checked);
// The unboxing cast works because the bound list is not empty and the DropDownList style always
// keeps an item selected. An empty list would make SelectedValue null and the cast would throw.
MapItem((int)accountRequest.SelectedValue);
}

        /// <summary>
        /// Releases the components container when it exists. Controls are disposed by the base
        /// Form.
        /// </summary>
        protected override void Dispose(bool isconfig)
        {
            if (isconfig && m_IssuerRequest != null)
            {
                m_IssuerRequest.Dispose();
            }
            base.Dispose(isconfig);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void EnableItem()
        {
            this.m_ReponseRequest = new System.Windows.Forms.Button();
            this.m_RepositoryRequest = new System.Windows.Forms.Button();
            this.connectionRequest = new System.Windows.Forms.TableLayoutPanel();
            this._PoolRequest = new System.Windows.Forms.Label();
            this.accountRequest = new System.Windows.Forms.ComboBox();
            this.m_PublisherRequest = new System.Windows.Forms.CheckBox();
            this.connectionRequest.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.m_ReponseRequest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            // DialogResult.OK closes the dialog after SetupItem has run.
            this.m_ReponseRequest.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_ReponseRequest.Location = new System.Drawing.Point(163, 82);
            this.m_ReponseRequest.Name = "buttonOK";
            this.m_ReponseRequest.Size = new System.Drawing.Size(75, 23);
            this.m_ReponseRequest.TabIndex = 8;
            this.m_ReponseRequest.Text = "OK";
            this.m_ReponseRequest.UseVisualStyleBackColor = true;
            this.m_ReponseRequest.Click += new System.EventHandler(this.SetupItem);
            // 
            // buttonCancel
            // 
            this.m_RepositoryRequest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_RepositoryRequest.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_RepositoryRequest.Location = new System.Drawing.Point(254, 82);
            this.m_RepositoryRequest.Name = "buttonCancel";
            this.m_RepositoryRequest.Size = new System.Drawing.Size(75, 23);
            this.m_RepositoryRequest.TabIndex = 9;
            this.m_RepositoryRequest.Text = "Cancel";
            this.m_RepositoryRequest.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            this.connectionRequest.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.connectionRequest.ColumnCount = 2;
            this.connectionRequest.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.connectionRequest.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.connectionRequest.Controls.Add(this._PoolRequest, 0, 0);
            this.connectionRequest.Controls.Add(this.accountRequest, 1, 0);
            this.connectionRequest.Controls.Add(this.m_PublisherRequest, 0, 1);
            this.connectionRequest.Location = new System.Drawing.Point(13, 13);
            this.connectionRequest.Name = "tableLayoutPanel1";
            this.connectionRequest.RowCount = 2;
            this.connectionRequest.RowStyles.Add(new System.Windows.Forms.RowStyle());
            // The second row takes the remaining height, in percent, for the checkbox.
            this.connectionRequest.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.connectionRequest.Size = new System.Drawing.Size(316, 58);
            this.connectionRequest.TabIndex = 10;
            // 
            // labelDuration
            // 
            this._PoolRequest.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this._PoolRequest.AutoSize = true;
            this._PoolRequest.Location = new System.Drawing.Point(3, 0);
            this._PoolRequest.Name = "labelDuration";
            this._PoolRequest.Size = new System.Drawing.Size(75, 27);
            this._PoolRequest.TabIndex = 0;
            this._PoolRequest.Text = "Lock duration:";
            this._PoolRequest.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBoxDuration
            // 
            this.accountRequest.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.accountRequest.FormattingEnabled = true;
            this.accountRequest.Location = new System.Drawing.Point(119, 3);
            this.accountRequest.Name = "comboBoxDuration";
            this.accountRequest.Size = new System.Drawing.Size(165, 21);
            this.accountRequest.TabIndex = 1;
            // 
            // checkBoxDisableDownload
            // 
            this.m_PublisherRequest.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.m_PublisherRequest.AutoSize = true;
            this.m_PublisherRequest.Location = new System.Drawing.Point(3, 30);
            this.m_PublisherRequest.Name = "checkBoxDisableDownload";
            this.m_PublisherRequest.Size = new System.Drawing.Size(110, 25);
            this.m_PublisherRequest.TabIndex = 2;
            this.m_PublisherRequest.Text = "Disable download";
            this.m_PublisherRequest.UseVisualStyleBackColor = true;
            // 
            // FormLock
            // 
            this.AcceptButton = this.m_ReponseRequest;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_RepositoryRequest;
            this.ClientSize = new System.Drawing.Size(341, 117);
            this.Controls.Add(this.connectionRequest);
            this.Controls.Add(this.m_ReponseRequest);
            this.Controls.Add(this.m_RepositoryRequest);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLock";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Lock";
            this.connectionRequest.ResumeLayout(false);
            this.connectionRequest.PerformLayout();
            this.ResumeLayout(false);

        }
        private System.ComponentModel.IContainer m_IssuerRequest;
        #endregion
    }
}
