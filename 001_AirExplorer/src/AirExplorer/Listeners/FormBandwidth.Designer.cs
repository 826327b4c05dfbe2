using System.ComponentModel;
using System.Windows.Forms;

namespace AirExplorer.Listeners
{
    internal partial class FormBandwidth
    {
        #region Methods

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="isinfo">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool isinfo)
        {
            if (isinfo && _StateClient != null)
            {
                _StateClient.Dispose();
            }

            base.Dispose(isinfo);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(FormBandwidth));
            _ItemClient = new Button();
            m_BroadcasterClient = new Button();
            issuerClient = new TableLayoutPanel();
            specificationClient = new AirExplorer.Licensing.ParameterTokenLicense();
            m_ReponseClient = new TableLayoutPanel();
            repositoryClient = new Label();
            m_ConnectionClient = new TextBox();
            poolClient = new Button();
            issuerClient.SuspendLayout();
            m_ReponseClient.SuspendLayout();
            SuspendLayout();
            // 
            // _ItemClient
            // 
            _ItemClient.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _ItemClient.DialogResult = DialogResult.Cancel;
            _ItemClient.Location = new System.Drawing.Point(568, 603);
            _ItemClient.Name = "buttonCancel";
            _ItemClient.Size = new System.Drawing.Size(75, 23);
            _ItemClient.TabIndex = 4;
            _ItemClient.Text = "button1";
            _ItemClient.UseVisualStyleBackColor = true;
            _ItemClient.Click += DestroyIssuer;
            // 
            // m_BroadcasterClient
            // 
            m_BroadcasterClient.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_BroadcasterClient.Location = new System.Drawing.Point(487, 603);
            m_BroadcasterClient.Name = "buttonOK";
            m_BroadcasterClient.Size = new System.Drawing.Size(75, 23);
            m_BroadcasterClient.TabIndex = 3;
            m_BroadcasterClient.Text = "button1";
            m_BroadcasterClient.UseVisualStyleBackColor = true;
            m_BroadcasterClient.Click += DisableIssuer;
            // 
            // tableLayoutPanel1
            // 
            issuerClient.ColumnCount = 1;
            issuerClient.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            issuerClient.Controls.Add(specificationClient, 0, 1);
            issuerClient.Controls.Add(m_ReponseClient, 0, 0);
            issuerClient.Location = new System.Drawing.Point(1, 2);
            issuerClient.Name = "tableLayoutPanel1";
            issuerClient.RowCount = 2;
            issuerClient.RowStyles.Add(new RowStyle());
            issuerClient.RowStyles.Add(new RowStyle());
            issuerClient.Size = new System.Drawing.Size(651, 595);
            issuerClient.TabIndex = 5;
            // 
            // bandwidthControl1
            // 
            specificationClient.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right;
            specificationClient.Location = new System.Drawing.Point(4, 50);
            specificationClient.Margin = new Padding(4);
            specificationClient.Name = "bandwidthControl1";
            specificationClient.Size = new System.Drawing.Size(643, 541);
            specificationClient.TabIndex = 0;
            // 
            // tableLayoutPanel2
            // 
            m_ReponseClient.ColumnCount = 3;
            m_ReponseClient.ColumnStyles.Add(new ColumnStyle());
            m_ReponseClient.ColumnStyles.Add(new ColumnStyle());
            m_ReponseClient.ColumnStyles.Add(new ColumnStyle());
            m_ReponseClient.Controls.Add(repositoryClient, 0, 0);
            m_ReponseClient.Controls.Add(m_ConnectionClient, 1, 0);
            m_ReponseClient.Controls.Add(poolClient, 2, 0);
            m_ReponseClient.Location = new System.Drawing.Point(3, 10);
            m_ReponseClient.Margin = new Padding(3, 10, 3, 10);
            m_ReponseClient.Name = "tableLayoutPanel2";
            m_ReponseClient.RowCount = 1;
            m_ReponseClient.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            m_ReponseClient.Size = new System.Drawing.Size(645, 26);
            m_ReponseClient.TabIndex = 1;
            m_ReponseClient.Visible = false;
            // 
            // labelConfigFile
            // 
            repositoryClient.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left);
            repositoryClient.AutoSize = true;
            repositoryClient.Location = new System.Drawing.Point(3, 0);
            repositoryClient.Name = "labelConfigFile";
            repositoryClient.Size = new System.Drawing.Size(105, 26);
            repositoryClient.TabIndex = 0;
            repositoryClient.Text = "Bandwidth config file";
            repositoryClient.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxFile
            // 
            m_ConnectionClient.Location = new System.Drawing.Point(114, 3);
            m_ConnectionClient.Name = "textBoxFile";
            m_ConnectionClient.ReadOnly = true;
            m_ConnectionClient.Size = new System.Drawing.Size(375, 20);
            m_ConnectionClient.TabIndex = 1;
            // 
            // buttonBrowse
            // 
            poolClient.Location = new System.Drawing.Point(495, 3);
            poolClient.Name = "buttonBrowse";
            poolClient.Size = new System.Drawing.Size(75, 20);
            poolClient.TabIndex = 2;
            poolClient.Text = "Browse...";
            poolClient.UseVisualStyleBackColor = true;
            poolClient.Click += CustomizeIssuer;
            // 
            // FormBandwidth
            // 
            AcceptButton = m_BroadcasterClient;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = _ItemClient;
            ClientSize = new System.Drawing.Size(655, 637);
            Controls.Add(issuerClient);
            Controls.Add(_ItemClient);
            Controls.Add(m_BroadcasterClient);
            Icon = (System.Drawing.Icon) resources.GetObject("$this.Icon");
            Name = "FormBandwidth";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Bandwidth scheduller";
            issuerClient.ResumeLayout(false);
            m_ReponseClient.ResumeLayout(false);
            m_ReponseClient.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        #region Fields - Instance

        private bool taskClient;
        private IContainer _StateClient;
        private Licensing.ParameterTokenLicense specificationClient;
        private Button _ItemClient;
        private Button m_BroadcasterClient;
        private TableLayoutPanel issuerClient;
        private TableLayoutPanel m_ReponseClient;
        private Label repositoryClient;
        private TextBox m_ConnectionClient;
        private Button poolClient;
        private Properties.BandwidthTables m_CallbackClient;

        #endregion
    }
}
