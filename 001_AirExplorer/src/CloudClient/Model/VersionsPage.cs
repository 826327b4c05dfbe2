/*
 * Lists a cloud file's versions and lets the user open, download or restore one from a context
 * menu. The constructor translates the column headers, builds the menu and calls RefreshVersions,
 * which asks the file for its versions and adds one row per FileVersion with the version kept in
 * the row's Tag. Each menu handler acts on the Tag of the single selected row. Open and download
 * hand a version downloader to an OpenRemoteForm, and download first asks for a save path; restore
 * calls RestoreVersion and then reloads the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CloudClient.Model;
using Localization2;
using StringUtils;
using RemoteFileOpener;

namespace CloudClient.Model
{
    public class VersionsPage : UserControl
    {
        protected ICloudFile _cloudItem;
        protected ToolStripMenuItem _restoreMenu;

        private System.ComponentModel.IContainer components = null;
        protected System.Windows.Forms.ListView listViewCollaboratos;
        private System.Windows.Forms.ColumnHeader columnHeaderName;
        private System.Windows.Forms.ColumnHeader columnHeaderSize;
        private System.Windows.Forms.ColumnHeader columnHeaderModification;
        private System.Windows.Forms.ColumnHeader columnHeaderUser;

        public VersionsPage(ICloudFile cloudItem,  bool anyVersions = false)
        {
            InitializeComponent();

                this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
                this.BackColor = Color.Transparent;
                
                columnHeaderName.Text = Localizer.GetInstance().Translate("NAME");
                columnHeaderSize.Text = Localizer.GetInstance().Translate("SIZE");
                columnHeaderModification.Text = Localizer.GetInstance().Translate("DATE");
                columnHeaderUser.Text = Localizer.GetInstance().Translate("USER");

                _cloudItem = cloudItem;

                ContextMenuStrip menu = new ContextMenuStrip();
                menu.Items.Add(Localizer.GetInstance().Translate("OPEN"), null, openVersionMenu_Click);
                menu.Items.Add(Localizer.GetInstance().Translate("DOWNLOAD"), IconProvider.GetIconFromName("actualizaciones16x16.png", 16, this, null), downloadVersionMenu_Click);
                _restoreMenu = new ToolStripMenuItem(Localizer.GetInstance().Translate("RESTOREVERSION"), IconProvider.GetIconFromName("revisons16x16.png", 16, this, null), restoreVersionMenu_Click);
                menu.Items.Add(_restoreMenu);

                listViewCollaboratos.ContextMenuStrip = menu;

                // Folds the four columns into Name: with the designer widths 88+85+115+92, Name
                // becomes 380 and the other three become 0.
                if(anyVersions){
                    // Modifica los tamaños de las columnas para pasar a una sola columna
                    this.columnHeaderName.Width = this.columnHeaderName.Width + this.columnHeaderSize.Width + this.columnHeaderModification.Width + this.columnHeaderUser.Width;
                    this.columnHeaderSize.Width = 0;
                    this.columnHeaderModification.Width = 0;
                    this.columnHeaderUser.Width = 0;
                }
                
            RefreshVersions();
        }

        private void restoreVersionMenu_Click(object sender, EventArgs e)
        {
            // MultiSelect is off, so there is at most one row; with none selected nothing happens.
            if (listViewCollaboratos.SelectedItems.Count == 0)
            {
                return;
            }
            FileVersion coll = listViewCollaboratos.SelectedItems[0].Tag as FileVersion;

            // CloudResult is tested as a bool; on failure its ResultInfo is added to the
            // translated message.
            CloudResult r = _cloudItem.RestoreVersion(coll);
            if (!r)
            {
                MessageBox.Show(Localizer.GetInstance().Translate("ERRORRESTORINGVERSION") + " " + r.ResultInfo);
            }

            // Reloads whether or not the restore worked, so the list matches what the file now
            // reports.
            RefreshVersions();
        }

        private void openVersionMenu_Click(object sender, EventArgs e)
        {
            if (listViewCollaboratos.SelectedItems.Count == 0)
            {
                return;
            }

            FileVersion coll = listViewCollaboratos.SelectedItems[0].Tag as FileVersion;
            
            // Open passes a null path to BeginDownload, while download passes the chosen file
            // name.
            IDownloader v = _cloudItem.GetVersionDownloader(coll);
            OpenRemoteForm form = new OpenRemoteForm();
            form.Show();
            form.BeginDownload(v, coll, null);
        }

        private void downloadVersionMenu_Click(object sender, EventArgs e)
        {
            if (listViewCollaboratos.SelectedItems.Count == 0)
            {
                return;
            }

            FileVersion coll = listViewCollaboratos.SelectedItems[0].Tag as FileVersion;

            // The dialog suggests the version's name; closing it without OK starts no download.
            SaveFileDialog fsave = new SaveFileDialog();
            fsave.FileName = coll.Name;
            DialogResult r = fsave.ShowDialog();
            if (r == DialogResult.OK)
            {
                IDownloader v = _cloudItem.GetVersionDownloader(coll);
                OpenRemoteForm form = new OpenRemoteForm();
                form.Show();
                form.BeginDownload(v, coll, fsave.FileName);
            }
        }

        private void RefreshVersions()
        {
            // The list is cleared first, so a failed GetVersions leaves it empty rather than
            // showing old rows.
            listViewCollaboratos.Items.Clear();

            CloudResult cr = _cloudItem.GetVersions();
            if (cr)
            {
                List<FileVersion> coll = cr.ResultObject as List<FileVersion>;
                foreach (FileVersion ver in coll)
                {
                    // Cell order matches the headers: name, formatted size, local-time date, user.
                    ListViewItem item = new ListViewItem(new string[] { ver.Name, AppInfo.FormatSize(ver.Size), ver.Date.ToLocalTime().ToString(), ver.User});
                    item.Tag = ver;
                    listViewCollaboratos.Items.Add(item);

                    // Set once per row, so the last version listed decides whether Restore shows;
                    // with no versions it keeps its earlier state.
                    _restoreMenu.Visible = ver.RestoreSupported;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The list is anchored on all four sides, so it resizes with the control; it uses details
        /// view and full-row, single selection.
        /// </summary>
        private void InitializeComponent()
        {
            this.listViewCollaboratos = new System.Windows.Forms.ListView();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderSize = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderModification = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderUser = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // listViewCollaboratos
            // 
            this.listViewCollaboratos.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewCollaboratos.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listViewCollaboratos.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderName,
            this.columnHeaderSize,
            this.columnHeaderModification,
            this.columnHeaderUser});
            this.listViewCollaboratos.FullRowSelect = true;
            this.listViewCollaboratos.Location = new System.Drawing.Point(3, 3);
            this.listViewCollaboratos.MultiSelect = false;
            this.listViewCollaboratos.Name = "listViewCollaboratos";
            this.listViewCollaboratos.Size = new System.Drawing.Size(367, 385);
            this.listViewCollaboratos.TabIndex = 1;
            this.listViewCollaboratos.UseCompatibleStateImageBehavior = false;
            this.listViewCollaboratos.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Width = 88;
            // 
            // columnHeaderSize
            // 
            this.columnHeaderSize.Width = 85;
            // 
            // columnHeaderModification
            // 
            this.columnHeaderModification.Width = 115;
            // 
            // columnHeaderUser
            // 
            this.columnHeaderUser.Width = 92;
            // 
            // VersionsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listViewCollaboratos);
            this.Name = "VersionsPage";
            this.Size = new System.Drawing.Size(375, 391);
            this.ResumeLayout(false);
        }
    }
}
