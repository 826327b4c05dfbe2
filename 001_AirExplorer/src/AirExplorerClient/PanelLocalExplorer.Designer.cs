#pragma warning disable 1591

namespace AirExplorerClient
{
    partial class PanelLocalExplorer
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PanelLocalExplorer));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonShowTree = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonNewFolder = new System.Windows.Forms.ToolStripButton();
            this.toolStripSplitButtonSizes = new System.Windows.Forms.ToolStripSplitButton();
            this.veryBigIconsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bigIconsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mediumIconsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.listToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.detailsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabelLeft = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelSize = new System.Windows.Forms.ToolStripStatusLabel();
            this.localFolderTreeView1 = new AirExplorerClient.LocalFolderTreeView();
            this.localFileListView1 = new AirExplorerClient.LocalFileListView();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(3, 35);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.localFolderTreeView1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.localFileListView1);
            this.splitContainer1.Size = new System.Drawing.Size(452, 249);
            this.splitContainer1.SplitterDistance = 150;
            this.splitContainer1.TabIndex = 0;
            // 
            // elementHost1
            // 
            this.elementHost1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.elementHost1.AutoSize = true;
            this.elementHost1.Location = new System.Drawing.Point(3, 3);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(452, 1);
            this.elementHost1.TabIndex = 2;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = null;
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonShowTree,
            this.toolStripButtonNewFolder,
            this.toolStripSplitButtonSizes});
            this.toolStrip1.Location = new System.Drawing.Point(0, 7);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(3, 0, 1, 0);
            this.toolStrip1.Size = new System.Drawing.Size(458, 25);
            this.toolStrip1.TabIndex = 3;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButtonShowTree
            // 
            this.toolStripButtonShowTree.Checked = true;
            this.toolStripButtonShowTree.CheckOnClick = true;
            this.toolStripButtonShowTree.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolStripButtonShowTree.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonShowTree.Image = global::CloudClient.Properties.Resources.tree;
            this.toolStripButtonShowTree.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonShowTree.Name = "toolStripButtonShowTree";
            this.toolStripButtonShowTree.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonShowTree.Text = "Show / hide Tree";
            this.toolStripButtonShowTree.Click += new System.EventHandler(this.toolStripButtonShowTree_Click);
            // 
            // toolStripButtonNewFolder
            // 
            this.toolStripButtonNewFolder.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonNewFolder.Image = global::CloudClient.Properties.Resources.folder_plus;
            this.toolStripButtonNewFolder.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonNewFolder.Name = "toolStripButtonNewFolder";
            this.toolStripButtonNewFolder.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonNewFolder.Text = "New folder...";
            this.toolStripButtonNewFolder.Click += new System.EventHandler(this.toolStripButtonNewFolder_Click);
            // 
            // toolStripSplitButtonSizes
            // 
            this.toolStripSplitButtonSizes.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripSplitButtonSizes.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripSplitButtonSizes.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.veryBigIconsToolStripMenuItem,
            this.bigIconsToolStripMenuItem,
            this.mediumIconsToolStripMenuItem,
            this.toolStripMenuItem1,
            this.listToolStripMenuItem,
            this.detailsToolStripMenuItem});
            this.toolStripSplitButtonSizes.Image = ((System.Drawing.Image)(resources.GetObject("toolStripSplitButtonSizes.Image")));
            this.toolStripSplitButtonSizes.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripSplitButtonSizes.Name = "toolStripSplitButtonSizes";
            this.toolStripSplitButtonSizes.Size = new System.Drawing.Size(32, 22);
            this.toolStripSplitButtonSizes.Text = "toolStripSplitButton1";
            this.toolStripSplitButtonSizes.ButtonClick += new System.EventHandler(this.toolStripSplitButtonSizes_ButtonClick);
            // 
            // veryBigIconsToolStripMenuItem
            // 
            this.veryBigIconsToolStripMenuItem.Image = global::CloudClient.Properties.Resources.icon_verybig;
            this.veryBigIconsToolStripMenuItem.Name = "veryBigIconsToolStripMenuItem";
            this.veryBigIconsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.veryBigIconsToolStripMenuItem.Text = "Very Large Icons";
            this.veryBigIconsToolStripMenuItem.Click += new System.EventHandler(this.veryBigIconsToolStripMenuItem_Click);
            // 
            // bigIconsToolStripMenuItem
            // 
            this.bigIconsToolStripMenuItem.Image = global::CloudClient.Properties.Resources.icon_big;
            this.bigIconsToolStripMenuItem.Name = "bigIconsToolStripMenuItem";
            this.bigIconsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.bigIconsToolStripMenuItem.Text = "Large Icons";
            this.bigIconsToolStripMenuItem.Click += new System.EventHandler(this.bigIconsToolStripMenuItem_Click);
            // 
            // mediumIconsToolStripMenuItem
            // 
            this.mediumIconsToolStripMenuItem.Image = global::CloudClient.Properties.Resources.icon_medium;
            this.mediumIconsToolStripMenuItem.Name = "mediumIconsToolStripMenuItem";
            this.mediumIconsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.mediumIconsToolStripMenuItem.Text = "Medium Icons";
            this.mediumIconsToolStripMenuItem.Click += new System.EventHandler(this.mediumIconsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(156, 6);
            // 
            // listToolStripMenuItem
            // 
            this.listToolStripMenuItem.Image = global::CloudClient.Properties.Resources.icon_list;
            this.listToolStripMenuItem.Name = "listToolStripMenuItem";
            this.listToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.listToolStripMenuItem.Text = "List";
            this.listToolStripMenuItem.Click += new System.EventHandler(this.listToolStripMenuItem_Click);
            // 
            // detailsToolStripMenuItem
            // 
            this.detailsToolStripMenuItem.Image = global::CloudClient.Properties.Resources.icon_details;
            this.detailsToolStripMenuItem.Name = "detailsToolStripMenuItem";
            this.detailsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.detailsToolStripMenuItem.Text = "Details";
            this.detailsToolStripMenuItem.Click += new System.EventHandler(this.detailsToolStripMenuItem_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.statusStrip1, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.toolStrip1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.elementHost1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 0, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(458, 308);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.statusStrip1.AutoSize = false;
            this.statusStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelLeft,
            this.toolStripStatusLabelSize});
            this.statusStrip1.Location = new System.Drawing.Point(0, 287);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.statusStrip1.ShowItemToolTips = true;
            this.statusStrip1.Size = new System.Drawing.Size(458, 21);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 4;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabelLeft
            // 
            this.toolStripStatusLabelLeft.Name = "toolStripStatusLabelLeft";
            this.toolStripStatusLabelLeft.Size = new System.Drawing.Size(443, 16);
            this.toolStripStatusLabelLeft.Spring = true;
            this.toolStripStatusLabelLeft.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripStatusLabelSize
            // 
            this.toolStripStatusLabelSize.IsLink = true;
            this.toolStripStatusLabelSize.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.toolStripStatusLabelSize.Name = "toolStripStatusLabelSize";
            this.toolStripStatusLabelSize.Size = new System.Drawing.Size(0, 16);
            this.toolStripStatusLabelSize.ToolTipText = "Click to refresh";
            this.toolStripStatusLabelSize.VisitedLinkColor = System.Drawing.Color.Blue;
            // 
            // localFolderTreeView1
            // 
            this.localFolderTreeView1.AllowDrop = true;
            this.localFolderTreeView1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.localFolderTreeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.localFolderTreeView1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.localFolderTreeView1.FullRowSelect = true;
            this.localFolderTreeView1.HideSelection = false;
            this.localFolderTreeView1.ImageIndex = 0;
            this.localFolderTreeView1.ItemHeight = 20;
            this.localFolderTreeView1.LabelEdit = true;
            this.localFolderTreeView1.Location = new System.Drawing.Point(0, 0);
            this.localFolderTreeView1.Name = "localFolderTreeView1";
            this.localFolderTreeView1.SelectedImageIndex = 0;
            this.localFolderTreeView1.ShowLines = false;
            this.localFolderTreeView1.Size = new System.Drawing.Size(150, 249);
            this.localFolderTreeView1.Sorted = true;
            this.localFolderTreeView1.TabIndex = 0;
            this.localFolderTreeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.localFolderTreeView1_AfterSelect);
            // 
            // localFileListView1
            // 
            this.localFileListView1.AllowDrop = true;
            this.localFileListView1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.localFileListView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.localFileListView1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.localFileListView1.FullRowSelect = true;
            this.localFileListView1.HideSelection = false;
            this.localFileListView1.LabelEdit = true;
            this.localFileListView1.Location = new System.Drawing.Point(0, 0);
            this.localFileListView1.Name = "localFileListView1";
            this.localFileListView1.Size = new System.Drawing.Size(298, 249);
            this.localFileListView1.TabIndex = 0;
            this.localFileListView1.UseCompatibleStateImageBehavior = false;
            this.localFileListView1.View = System.Windows.Forms.View.Details;
            this.localFileListView1.VirtualMode = true;
            this.localFileListView1.SelectedIndexChanged += new System.EventHandler(this.localFileListView1_SelectedIndexChanged);
            this.localFileListView1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.localFileListView1_MouseDoubleClick);
            // 
            // PanelLocalExplorer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "PanelLocalExplorer";
            this.Size = new System.Drawing.Size(458, 308);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer1;
        private LocalFolderTreeView localFolderTreeView1;
        private LocalFileListView localFileListView1;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonShowTree;
        private System.Windows.Forms.ToolStripButton toolStripButtonNewFolder;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButtonSizes;
        private System.Windows.Forms.ToolStripMenuItem veryBigIconsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem bigIconsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mediumIconsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem listToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem detailsToolStripMenuItem;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelLeft;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelSize;
    }
}
#pragma warning restore 1591
