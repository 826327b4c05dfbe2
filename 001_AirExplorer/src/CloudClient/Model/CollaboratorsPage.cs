/*
 * An abstract WinForms control that lists the collaborators of one cloud item and lets the user
 * add or remove them or change their role through the item's cloud provider. A subclass must fill
 * _roles and then call _initialize, which builds the controls, binds the role combo box and a
 * per-role context menu to _roles, and loads the list. The subclass's _addCollaboratorsToList
 * turns collaborators into list rows whose Tag is the Collaborator. Each action calls the
 * provider, shows a message box on failure, and reloads the whole list from the provider.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using CloudClient.Export;

namespace CloudClient.Model
{
    public abstract class CollaboratorsPage : UserControl
    {
        /// <summary>
        /// Set by _initialize. Every handler and _fillList reach the provider through it, so none
        /// may run before _initialize.
        /// </summary>
        protected ICloudItem _cloudItem;

        /// <summary>
        /// Key is the role id sent to the provider, and Value is the text shown. The list is only
        /// read once, in _initialize, so roles added afterwards never reach the combo box or the
        /// menu.
        /// </summary>
        protected List<KeyValuePair<string, string>> _roles;

        private IContainer components = null;
        protected ListView listViewCollaboratos;
        private ColumnHeader columnHeaderUserName;
        private ColumnHeader columnHeaderEmail;
        private ColumnHeader columnHeaderPermissions;
        private ColumnHeader columnHeaderStatus;
        private Button buttonAdd;
        private Button buttonRemove;
        private GroupBox groupBoxAdd;
        private TableLayoutPanel tableLayoutPanel1;
        private Label labelRole;
        private Label labelEmail;
        private TextBox textBoxEmail;
        private ComboBox comboBoxRoles;

        protected CollaboratorsPage()
        {
            _roles = new List<KeyValuePair<string, string>>();
        }

        protected abstract void _addCollaboratorsToList(List<Collaborator> collaboratorList);

        protected void _initialize(ICloudItem cloudItem)
        {
            // Controls are created here rather than in the constructor, so they do not exist until
            // a subclass calls _initialize.
            InitializeComponent();

            columnHeaderUserName.Text = Localization2.Localizer.GetInstance().Translate("NAME");
            columnHeaderEmail.Text = Localization2.Localizer.GetInstance().Translate("EMAIL");
            columnHeaderPermissions.Text = Localization2.Localizer.GetInstance().Translate("PERMISSIONS");
            columnHeaderStatus.Text = Localization2.Localizer.GetInstance().Translate("STATUS");
            buttonRemove.Text = Localization2.Localizer.GetInstance().Translate("REMOVE");
            buttonAdd.Text = Localization2.Localizer.GetInstance().Translate("ADD");
            labelEmail.Text = Localization2.Localizer.GetInstance().Translate("EMAIL");
            labelRole.Text = Localization2.Localizer.GetInstance().Translate("PERMISSIONS");
            groupBoxAdd.Text = Localization2.Localizer.GetInstance().Translate("ADDCOLLABORATOR");

            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);  

            this.BackColor = System.Drawing.Color.Transparent;  

            _cloudItem = cloudItem;

            // With DisplayMember "Value" and ValueMember "Key", SelectedValue returns the role key
            // that buttonAdd_Click passes to the provider.
            comboBoxRoles.DataSource = _roles;
            comboBoxRoles.DisplayMember = "Value";
            comboBoxRoles.ValueMember = "Key";

            ContextMenuStrip collaboratorMenu = new ContextMenuStrip();

            // Each role becomes a menu entry whose Tag holds the role key, which Menuitem_Click
            // reads back.
            foreach (KeyValuePair<string, string> role in _roles)
            {
                ToolStripMenuItem item = new ToolStripMenuItem()
                {
                    Text = role.Value,
                    Tag = role.Key
                };
                item.Click += new EventHandler(Menuitem_Click);
                collaboratorMenu.Items.Add(item);
            }
            collaboratorMenu.Items.Add(new ToolStripSeparator());
            ToolStripMenuItem item1 = new ToolStripMenuItem()
            {
                Text = Utils.GetGlobalizationString("REMOVE")
            };
            
            // The menu's Remove entry reuses the button handler, so both act on the same selected
            // row.
            item1.Click+=new EventHandler(delegate(Object o, EventArgs a){buttonRemove_Click(o,a);});

            collaboratorMenu.Items.Add(item1);

            listViewCollaboratos.ContextMenuStrip = collaboratorMenu;
            _fillList();
        }



        protected virtual void Menuitem_Click(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one row is selected. Rows whose Tag is null have no
            // Collaborator attached and are ignored.
            string roleKey = (sender as ToolStripMenuItem).Tag as string;
            if(listViewCollaboratos.SelectedItems.Count==0)
            {
                return;
            }
            ListViewItem item = listViewCollaboratos.SelectedItems[0];
            if (item.Tag == null)
            {
                return;
            }
            Collaborator col=(Collaborator)item.Tag;
            CloudResult result=_cloudItem.CloudProvider.ChangeCollaboratorRoleForCloudItem(_cloudItem, col, roleKey);
            if(!(bool)result)
            {
                MessageBox.Show("Could not change collaborator role, error: "+result.ResultInfo, Utils.ProgramNameShort, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // The list is reloaded even after a failure, so the rows always reflect what the
            // provider reports.
            _fillList();
        }


        protected void _fillList()
        {
            // The list is cleared before the query. If ResultObject is not a List<Collaborator>,
            // for example on an error result, the view stays empty instead of throwing.
            listViewCollaboratos.Items.Clear();

            List<Collaborator> list = _cloudItem.CloudProvider.GetCollaboratorsFor(_cloudItem).ResultObject as List<Collaborator>;
            if (list != null)
            {
                _addCollaboratorsToList(list);
            } 
        }

        protected virtual void buttonAdd_Click(object sender, EventArgs e)
        {
            // Only empty text is rejected, so whitespace still reaches the provider. If _roles is
            // empty, roleKey is null.
            if (textBoxEmail.Text.Length == 0)
            {
                return;
            }
            string roleKey = comboBoxRoles.SelectedValue as string;
            CloudResult result=_cloudItem.CloudProvider.AddCollaboratorForCloudItem(_cloudItem, textBoxEmail.Text, roleKey);
            if (!(bool)result)
            {
                MessageBox.Show("Could not add collaborator, error: " + result.ResultInfo, Utils.ProgramNameShort, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            _fillList();
        }

        protected virtual void buttonRemove_Click(object sender, EventArgs e)
        {
            if (listViewCollaboratos.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem item = listViewCollaboratos.SelectedItems[0];
            if (item.Tag == null)
            {
                return;
            }
            Collaborator col = (Collaborator)item.Tag;
            CloudResult result=_cloudItem.CloudProvider.RemoveCollaboratorForCloudItem(_cloudItem, col);
            if (!(bool)result)
            {
                MessageBox.Show("Could not remove collaborator, error: " + result.ResultInfo, Utils.ProgramNameShort, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            _fillList();
        }

        /// <summary>
        /// Disposes the designer container only when called from Dispose(), not from a finalizer.
        /// </summary>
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
            this.listViewCollaboratos = new ListView();
            this.columnHeaderUserName = new ColumnHeader();
            this.columnHeaderEmail = new ColumnHeader();
            this.columnHeaderPermissions = new ColumnHeader();
            this.columnHeaderStatus = new ColumnHeader();
            this.buttonAdd = new Button();
            this.buttonRemove = new Button();
            this.groupBoxAdd = new GroupBox();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.labelRole = new Label();
            this.labelEmail = new Label();
            this.textBoxEmail = new TextBox();
            this.comboBoxRoles = new ComboBox();
            this.groupBoxAdd.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listViewCollaboratos
            // 
            this.listViewCollaboratos.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listViewCollaboratos.BorderStyle = BorderStyle.FixedSingle;
            this.listViewCollaboratos.Columns.AddRange(new ColumnHeader[] {
                this.columnHeaderUserName,
                this.columnHeaderEmail,
                this.columnHeaderPermissions,
                this.columnHeaderStatus});
            this.listViewCollaboratos.FullRowSelect = true;
            this.listViewCollaboratos.Location = new System.Drawing.Point(4, 4);
            this.listViewCollaboratos.MultiSelect = false;
            this.listViewCollaboratos.Name = "listViewCollaboratos";
            this.listViewCollaboratos.Size = new System.Drawing.Size(389, 264);
            this.listViewCollaboratos.TabIndex = 0;
            this.listViewCollaboratos.UseCompatibleStateImageBehavior = false;
            this.listViewCollaboratos.View = View.Details;
            // 
            // columnHeaderUserName
            // 
            this.columnHeaderUserName.Width = 88;
            // 
            // columnHeaderEmail
            // 
            this.columnHeaderEmail.Width = 100;
            // 
            // columnHeaderPermissions
            // 
            this.columnHeaderPermissions.Width = 102;
            // 
            // columnHeaderStatus
            // 
            this.columnHeaderStatus.Width = 92;
            // 
            // buttonAdd
            // 
            this.buttonAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonAdd.Location = new System.Drawing.Point(6, 87);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonAdd.TabIndex = 1;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.buttonRemove.Location = new System.Drawing.Point(4, 274);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(75, 23);
            this.buttonRemove.TabIndex = 2;
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);
            // 
            // groupBoxAdd
            // 
            this.groupBoxAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBoxAdd.Controls.Add(this.tableLayoutPanel1);
            this.groupBoxAdd.Controls.Add(this.buttonAdd);
            this.groupBoxAdd.Location = new System.Drawing.Point(4, 318);
            this.groupBoxAdd.Name = "groupBoxAdd";
            this.groupBoxAdd.Size = new System.Drawing.Size(389, 116);
            this.groupBoxAdd.TabIndex = 3;
            this.groupBoxAdd.TabStop = false;
            this.groupBoxAdd.Text = "Add collaborator";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.labelRole, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelEmail, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.textBoxEmail, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.comboBoxRoles, 1, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(7, 20);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(376, 61);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // labelRole
            // 
            this.labelRole.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelRole.AutoSize = true;
            this.labelRole.Location = new System.Drawing.Point(3, 26);
            this.labelRole.Name = "labelRole";
            this.labelRole.Size = new System.Drawing.Size(29, 27);
            this.labelRole.TabIndex = 2;
            this.labelRole.Text = "Role";
            this.labelRole.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelEmail
            // 
            this.labelEmail.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelEmail.AutoSize = true;
            this.labelEmail.Location = new System.Drawing.Point(3, 0);
            this.labelEmail.Name = "labelEmail";
            this.labelEmail.Size = new System.Drawing.Size(32, 26);
            this.labelEmail.TabIndex = 0;
            this.labelEmail.Text = "Email";
            this.labelEmail.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxEmail
            // 
            this.textBoxEmail.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.textBoxEmail.Location = new System.Drawing.Point(41, 3);
            this.textBoxEmail.Name = "textBoxEmail";
            this.textBoxEmail.Size = new System.Drawing.Size(245, 20);
            this.textBoxEmail.TabIndex = 1;
            // 
            // comboBoxRoles
            // 
            this.comboBoxRoles.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxRoles.FormattingEnabled = true;
            this.comboBoxRoles.Location = new System.Drawing.Point(41, 29);
            this.comboBoxRoles.Name = "comboBoxRoles";
            this.comboBoxRoles.Size = new System.Drawing.Size(245, 21);
            this.comboBoxRoles.TabIndex = 3;
            // 
            // CollaboratorsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxAdd);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.listViewCollaboratos);
            this.Name = "CollaboratorsPage";
            this.Size = new System.Drawing.Size(396, 437);
            this.groupBoxAdd.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
