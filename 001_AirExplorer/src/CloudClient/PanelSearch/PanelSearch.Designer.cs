using CloudClient.Controls;

namespace CloudClient.PanelSearch
{
    partial class SearchPanel
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabelFolder = new System.Windows.Forms.ToolStripLabel();
            this.toolStripDropDownButtonSearch = new System.Windows.Forms.ToolStripDropDownButton();
            this.buttonSearch = new System.Windows.Forms.ToolStripButton();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripButtonCancelSearch = new System.Windows.Forms.ToolStripButton();
            this.listViewSearch1 = new SearchListView(this.components);
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.toolStrip1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabelFolder,
            this.toolStripDropDownButtonSearch,
            this.buttonSearch,
            this.toolStripProgressBar1,
            this.toolStripButtonCancelSearch});
            this.toolStrip1.Location = new System.Drawing.Point(0, 2);
            this.toolStrip1.Margin = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(10, 0, 1, 0);
            this.toolStrip1.Size = new System.Drawing.Size(860, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabelFolder
            // 
            this.toolStripLabelFolder.Image = global::CloudClient.Properties.Resources.folder16;
            this.toolStripLabelFolder.Name = "toolStripLabelFolder";
            this.toolStripLabelFolder.Size = new System.Drawing.Size(56, 22);
            this.toolStripLabelFolder.Text = "Folder";
            this.toolStripLabelFolder.Visible = false;
            // 
            // toolStripDropDownButtonSearch
            // 
            this.toolStripDropDownButtonSearch.AutoToolTip = false;
            this.toolStripDropDownButtonSearch.Image = global::CloudClient.Properties.Resources.all16;
            this.toolStripDropDownButtonSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripDropDownButtonSearch.Name = "toolStripDropDownButtonSearch";
            this.toolStripDropDownButtonSearch.Size = new System.Drawing.Size(50, 22);
            this.toolStripDropDownButtonSearch.Text = "All";
            this.toolStripDropDownButtonSearch.DropDownOpening += new System.EventHandler(this.dropDownBtn_DropDownOpening);
            // 
            // buttonSearch
            // 
            this.buttonSearch.Image = global::CloudClient.Properties.Resources.lupa16;
            this.buttonSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonSearch.Margin = new System.Windows.Forms.Padding(10, 1, 0, 2);
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.Size = new System.Drawing.Size(62, 22);
            this.buttonSearch.Text = "Search";
            this.buttonSearch.Click += new System.EventHandler(this.search_Click);
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(100, 22);
            this.toolStripProgressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.toolStripProgressBar1.Visible = false;
            // 
            // toolStripButtonCancelSearch
            // 
            this.toolStripButtonCancelSearch.Image = global::CloudClient.Properties.Resources.cancel16;
            this.toolStripButtonCancelSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonCancelSearch.Name = "toolStripButtonCancelSearch";
            this.toolStripButtonCancelSearch.Size = new System.Drawing.Size(63, 22);
            this.toolStripButtonCancelSearch.Text = "Cancel";
            this.toolStripButtonCancelSearch.Visible = false;
            this.toolStripButtonCancelSearch.Click += new System.EventHandler(this.toolStripButtonCancelSearch_Click);
            // 
            // listViewSearch1
            // 
            this.listViewSearch1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewSearch1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listViewSearch1.FullRowSelect = true;
            this.listViewSearch1.HideSelection = false;
            this.listViewSearch1.Location = new System.Drawing.Point(3, 30);
            this.listViewSearch1.Name = "listViewSearch1";
            this.listViewSearch1.ShowItemToolTips = true;
            this.listViewSearch1.Size = new System.Drawing.Size(854, 443);
            this.listViewSearch1.TabIndex = 3;
            this.listViewSearch1.UseCompatibleStateImageBehavior = false;
            this.listViewSearch1.View = System.Windows.Forms.View.Details;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.listViewSearch1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.toolStrip1, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(860, 476);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // PanelSearch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PanelSearch";
            this.Size = new System.Drawing.Size(860, 476);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButtonSearch;
        private System.Windows.Forms.ToolStripButton buttonSearch;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.ToolStripButton toolStripButtonCancelSearch;
        private SearchListView listViewSearch1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ToolStripLabel toolStripLabelFolder;
    }
}
