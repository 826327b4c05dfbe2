namespace AirExplorer.Roles
{
    partial class ReaderParams
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer m_SetterParams = null;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void FillPage()
        {
            this.m_SetterParams = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReaderParams));
            this._ProducerParams = new System.Windows.Forms.ContextMenuStrip(this.m_SetterParams);
            this.m_ReponseParams = new System.Windows.Forms.ToolStripMenuItem();
            this._RepositoryParams = new System.Windows.Forms.ToolStripSeparator();
            this.adapterParams = new System.Windows.Forms.ToolStripMenuItem();
            this._ResolverParams = new System.Windows.Forms.ToolStripMenuItem();
            this._ServerParams = new System.Windows.Forms.ToolStripMenuItem();
            this.m_MockParams = new System.Windows.Forms.ToolStripSeparator();
            this.callbackParams = new System.Windows.Forms.ToolStripMenuItem();
            this._StatusParams = new System.Windows.Forms.ToolStripMenuItem();
            this.taskParams = new System.Windows.Forms.ToolStripSeparator();
            this._IssuerParams = new System.Windows.Forms.ToolStripMenuItem();
            this.specificationParams = new System.Windows.Forms.ToolStripMenuItem();
            this.broadcasterParams = new System.Windows.Forms.ToolStripMenuItem();
            this._ItemParams = new System.Windows.Forms.ToolStripSeparator();
            this._StateParams = new System.Windows.Forms.ToolStripMenuItem();
            this.m_AccountParams = new System.Windows.Forms.ToolStripSeparator();
            this.publisherParams = new System.Windows.Forms.ToolStripMenuItem();
            this.m_ConnectionParams = new System.Windows.Forms.ToolStripSeparator();
            this._PoolParams = new System.Windows.Forms.ToolStripMenuItem();
            this.infoParams = new System.Windows.Forms.ToolStripMenuItem();
            this.proxyParams = new System.Windows.Forms.ToolStripMenuItem();
            this._PolicyParams = new System.Windows.Forms.ToolStripMenuItem();
            this._ProducerParams.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuListItem
            // 
            this._ProducerParams.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_ReponseParams,
            this._PolicyParams,
            this._RepositoryParams,
            this.adapterParams,
            this._ResolverParams,
            this._ServerParams,
            this.m_MockParams,
            this.callbackParams,
            this._StatusParams,
            this.taskParams,
            this._IssuerParams,
            this.specificationParams,
            this.broadcasterParams,
            this._ItemParams,
            this._StateParams,
            this.m_AccountParams,
            this.publisherParams,
            this.m_ConnectionParams,
            this._PoolParams,
            this.infoParams,
            this.proxyParams});
            this._ProducerParams.Name = "contextMenuListItem";
            this._ProducerParams.Size = new System.Drawing.Size(202, 370);
            this._ProducerParams.Opening += new System.ComponentModel.CancelEventHandler(this.ConnectPage);
            // 
            // toolStripMenuItemOpen
            // 
            this.m_ReponseParams.Name = "toolStripMenuItemOpen";
            this.m_ReponseParams.Size = new System.Drawing.Size(201, 22);
            this.m_ReponseParams.Text = "Open";
            // 
            // toolStripSeparator3
            // 
            this._RepositoryParams.Name = "toolStripSeparator3";
            this._RepositoryParams.Size = new System.Drawing.Size(198, 6);
            // 
            // toolStripMenuItemCut
            // 
            this.adapterParams.Image = global::CloudClient.Properties.Resources.cortar16x16;
            this.adapterParams.Name = "toolStripMenuItemCut";
            this.adapterParams.Size = new System.Drawing.Size(201, 22);
            this.adapterParams.Text = "Cut";
            // 
            // toolStripMenuItemCopy
            // 
            this._ResolverParams.Image = global::CloudClient.Properties.Resources.copiar16x16;
            this._ResolverParams.Name = "toolStripMenuItemCopy";
            this._ResolverParams.Size = new System.Drawing.Size(201, 22);
            this._ResolverParams.Text = "Copy";
            // 
            // toolStripMenuItemPaste
            // 
            this._ServerParams.Image = global::CloudClient.Properties.Resources.paste16x16;
            this._ServerParams.Name = "toolStripMenuItemPaste";
            this._ServerParams.Size = new System.Drawing.Size(201, 22);
            this._ServerParams.Text = "Paste";
            // 
            // toolStripSeparator1
            // 
            this.m_MockParams.Name = "toolStripSeparator1";
            this.m_MockParams.Size = new System.Drawing.Size(198, 6);
            // 
            // toolStripMenuItemRename
            // 
            this.callbackParams.Image = global::CloudClient.Properties.Resources.rename16x16;
            this.callbackParams.Name = "toolStripMenuItemRename";
            this.callbackParams.Size = new System.Drawing.Size(201, 22);
            this.callbackParams.Text = "Rename";
            // 
            // toolStripMenuItemDelete
            // 
            this._StatusParams.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItemDelete.Image")));
            this._StatusParams.Name = "toolStripMenuItemDelete";
            this._StatusParams.Size = new System.Drawing.Size(201, 22);
            this._StatusParams.Text = "Delete";
            // 
            // toolStripSeparator2
            // 
            this.taskParams.Name = "toolStripSeparator2";
            this.taskParams.Size = new System.Drawing.Size(198, 6);
            // 
            // toolStripMenuItemShareLink
            // 
            this._IssuerParams.Image = global::CloudClient.Properties.Resources.compartir16x16;
            this._IssuerParams.Name = "toolStripMenuItemShareLink";
            this._IssuerParams.Size = new System.Drawing.Size(201, 22);
            this._IssuerParams.Text = "Share Link ...";
            // 
            // toolStripMenuItemOpenWebBrowser
            // 
            this.specificationParams.Image = global::CloudClient.Properties.Resources.openinbrowser_;
            this.specificationParams.Name = "toolStripMenuItemOpenWebBrowser";
            this.specificationParams.Size = new System.Drawing.Size(201, 22);
            this.specificationParams.Text = "Open with Web Browser";
            // 
            // toolStripMenuItemPlay
            // 
            this.broadcasterParams.Enabled = false;
            this.broadcasterParams.Image = global::CloudClient.Properties.Resources.play16x16;
            this.broadcasterParams.Name = "toolStripMenuItemPlay";
            this.broadcasterParams.Size = new System.Drawing.Size(201, 22);
            this.broadcasterParams.Text = "Play";
            this.broadcasterParams.Visible = false;
            // 
            // toolStripSeparatorOptional
            // 
            this._ItemParams.Name = "toolStripSeparatorOptional";
            this._ItemParams.Size = new System.Drawing.Size(198, 6);
            // 
            // toolStripMenuItemNewFolder
            // 
            this._StateParams.Image = global::CloudClient.Properties.Resources.crearcarpeta16x16;
            this._StateParams.Name = "toolStripMenuItemNewFolder";
            this._StateParams.Size = new System.Drawing.Size(201, 22);
            this._StateParams.Text = "New Folder...";
            // 
            // toolStripSeparatorSearch
            // 
            this.m_AccountParams.Name = "toolStripSeparatorSearch";
            this.m_AccountParams.Size = new System.Drawing.Size(198, 6);
            this.m_AccountParams.Visible = false;
            // 
            // toolStripMenuItemSearch
            // 
            this.publisherParams.Name = "toolStripMenuItemSearch";
            this.publisherParams.Size = new System.Drawing.Size(201, 22);
            this.publisherParams.Text = "Search";
            this.publisherParams.Visible = false;
            // 
            // toolStripSeparatorProperties
            // 
            this.m_ConnectionParams.Name = "toolStripSeparatorProperties";
            this.m_ConnectionParams.Size = new System.Drawing.Size(198, 6);
            // 
            // toolStripMenuItemProperties
            // 
            this._PoolParams.Image = global::CloudClient.Properties.Resources.propierties16x16;
            this._PoolParams.Name = "toolStripMenuItemProperties";
            this._PoolParams.Size = new System.Drawing.Size(201, 22);
            this._PoolParams.Text = "Properties";
            // 
            // toolStripMenuItemRestore
            // 
            this.infoParams.Name = "toolStripMenuItemRestore";
            this.infoParams.Size = new System.Drawing.Size(201, 22);
            this.infoParams.Text = "Restore";
            this.infoParams.Visible = false;
            // 
            // toolStripMenuItemEmptyTrash
            // 
            this.proxyParams.Name = "toolStripMenuItemEmptyTrash";
            this.proxyParams.Size = new System.Drawing.Size(201, 22);
            this.proxyParams.Text = "Empty Recycle Bin";
            this.proxyParams.Visible = false;
            // 
            // toolStripMenuItemOpenWith
            // 
            this._PolicyParams.Name = "toolStripMenuItemOpenWith";
            this._PolicyParams.Size = new System.Drawing.Size(201, 22);
            this._PolicyParams.Text = "Open With...";
            // 
            // MyExplorer
            // 
            this._ProducerParams.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.ContextMenuStrip _ProducerParams;
        private System.Windows.Forms.ToolStripMenuItem _StatusParams;
        private System.Windows.Forms.ToolStripMenuItem adapterParams;
        private System.Windows.Forms.ToolStripMenuItem _ResolverParams;
        private System.Windows.Forms.ToolStripMenuItem _ServerParams;
        private System.Windows.Forms.ToolStripSeparator m_MockParams;
        private System.Windows.Forms.ToolStripMenuItem callbackParams;
        private System.Windows.Forms.ToolStripSeparator taskParams;
        private System.Windows.Forms.ToolStripMenuItem _StateParams;
        private System.Windows.Forms.ToolStripMenuItem specificationParams;
        private System.Windows.Forms.ToolStripSeparator _ItemParams;
        private System.Windows.Forms.ToolStripMenuItem broadcasterParams;
        private System.Windows.Forms.ToolStripMenuItem _IssuerParams;
        private System.Windows.Forms.ToolStripMenuItem m_ReponseParams;
        private System.Windows.Forms.ToolStripSeparator _RepositoryParams;
        private System.Windows.Forms.ToolStripSeparator m_ConnectionParams;
        private System.Windows.Forms.ToolStripMenuItem _PoolParams;
        private System.Windows.Forms.ToolStripSeparator m_AccountParams;
        private System.Windows.Forms.ToolStripMenuItem publisherParams;
        private System.Windows.Forms.ToolStripMenuItem infoParams;
        private System.Windows.Forms.ToolStripMenuItem proxyParams;
        private System.Windows.Forms.ToolStripMenuItem _PolicyParams;
    }
}
