/*
 * Shows the names of the saved sync setups held by SyncTaskManager.Instance in a list, and lets
 * the user inspect, remove, rename, reorder or pick one. Each row holds only the setup's name, so
 * every handler reads the selected text and passes it back to the store as the key. Every change
 * to the store is followed by FillList, which rebuilds the rows in store order and drops the
 * selection. The up and down handlers therefore read the index first and select the new row
 * afterwards. OK looks the entry up once more, keeps it in _selectedSync and closes the dialog.
 */
using System;
using System.Windows.Forms;
using SyncTasks;
using Localization2;
using SyncModel;

namespace AppForms
{
    /// <summary>
    /// Dialog listing saved synchronization setups by name; the caller reads the chosen setup
    /// through GetSelectedSync after the dialog returns OK.
    /// </summary>
    internal class LoadSyncDialog : Form
    {
        #region variables
        /// <summary>
        /// Stays null until buttonOK_Click runs with a row selected, because that is the only place
        /// it is set.
        /// </summary>
        private SyncEntry _selectedSync;
        #endregion

        #region methods
        /// <summary>
        /// Null unless OK was accepted with a row selected; after Cancel the caller should not read
        /// it.
        /// </summary>
        [ System.Runtime.CompilerServices.SpecialName ] internal SyncEntry GetSelectedSync()
        {
            return this._selectedSync;
        }

        #endregion

        #region methods
        [ System.Runtime.CompilerServices.SpecialName ] private void SetSelectedSync(SyncEntry info)
        {
            this._selectedSync = info;
        }
        #endregion

        public LoadSyncDialog()
        {
            this.InitializeComponent();
            // Designer text is replaced with localized labels, so this must run after
            // InitializeComponent has created the controls.
            this.buttonOK.Text = Localizer.GetInstance().Translate("OK");
            this.buttonCancel.Text = Localizer.GetInstance().Translate("CANCEL");
            this.buttonRemove.Text = Localizer.GetInstance().Translate("REMOVE");
            this.labelChoose.Text = Localizer.GetInstance().Translate("SELECTSYNC");
            this.Text = Localizer.GetInstance().Translate("LOADSYNC");
            this.groupBoxLeft.Text = Localizer.GetInstance().Translate("LEFT");
            this.groupBoxRight.Text = Localizer.GetInstance().Translate("RIGHT");
            this.buttonRename.Text = Localizer.GetInstance().Translate("RENAME");
            // Runs last, so the list is built after the labels are set, and the OK, Remove and
            // Rename buttons start disabled.
            this.FillList();
        }

        /// <summary>
        /// Fills the list from the store in its current order and disables the buttons that need a
        /// selection. Clearing Items raises SelectedIndexChanged, so listBox1_SelectedIndexChanged also runs and
        /// disables the up and down buttons.
        /// </summary>
        private void FillList()
        {
            this.listBox1.Items.Clear();
            // Rows follow the store's order, so a row index is the setup's position in List; the
            // up and down handlers rely on this.
            foreach (SyncEntry i in SyncTaskManager.Instance.List)
            {
                this.listBox1.Items.Add(i.Name);
            }
            this.buttonOK.Enabled = false;
            this.buttonRemove.Enabled = false;
            this.buttonRename.Enabled = false;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // The designer also gives this button DialogResult.Cancel and makes it the
            // CancelButton, so Escape closes the dialog the same way.
            this.DialogResult = DialogResult.Cancel;
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Also reached with no selection when FillList clears the items.
            if (this.listBox1.SelectedItems.Count == 0)
            {
                this.buttonOK.Enabled = false;
                this.buttonRemove.Enabled = false;
                this.buttonRename.Enabled = false;
                this.buttonUp.Enabled = false;
                this.buttonDown.Enabled = false;
                return;
            }
            // Up and Down are enabled even on the first or last row; their handlers check the
            // index before reselecting.
            this.buttonOK.Enabled = true;
            this.buttonRemove.Enabled = true;
            this.buttonRename.Enabled = true;
            this.buttonUp.Enabled = true;
            this.buttonDown.Enabled = true;
            // The selected list text is the setup's name, so it is looked up again in the store.
            SyncEntry p = SyncTaskManager.Instance.FindByName(this.listBox1.SelectedItem as string);
            this.labelPathLeft.Text = p.LeftPath;
            // The left server line falls back to the account when the alias is null or empty,
            // giving "A - B" with B from whichever is set.
            this.labelServerLeft.Text = p.LeftProvider + " - " + (string.IsNullOrEmpty(p.LeftAlias) ? p.LeftAccount : p.LeftAlias);
            this.labelPathRight.Text = p.RightPath;
            // The right server line prefers the alias and uses the account only when the alias is
            // null or empty.
            this.labelServerRight.Text = p.RightProvider + " - " + (!string.IsNullOrEmpty(p.RightAlias) ? p.RightAlias : p.RightAccount);
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            if (this.listBox1.SelectedItems.Count > 0)
            {
                // The empty-selection branch that follows FillList does not touch the path and
                // server labels, so they keep the removed setup's text.
                SyncTaskManager.Instance.Remove(this.listBox1.SelectedItem as string);
                this.FillList();
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // With nothing selected the dialog closes as Cancel, and _selectedSync keeps its
            // earlier value.
            if (this.listBox1.SelectedItems.Count <= 0)
            {
                DialogResult = DialogResult.Cancel;
                return;
            }
            // The entry is looked up by name again at this point, so the caller gets the store's
            // entry as it is when OK is pressed.
            this.SetSelectedSync(SyncTaskManager.Instance.FindByName(this.listBox1.SelectedItem as string));
            this.DialogResult = DialogResult.OK;
        }

        private void buttonRename_Click(object sender, EventArgs e)
        {
            if (this.listBox1.SelectedItems.Count > 0)
            {
                string current = this.listBox1.SelectedItem as string;
                string text = current;
                // Conditions short-circuit: Rename is called only when the input box returns OK
                // with a changed, non-empty name. Renaming "Backup" to "Backup" calls nothing. The
                // list is refilled only if Rename returns true.
                if (AirExplorer.Utils.InputBox.Show(AppInfo.GetProductName(), Localizer.GetInstance().Translate("RENAME"), ref text) == DialogResult.OK && text != current && text.Length > 0 && SyncTaskManager.Instance.Rename(current, text))
                {
                    this.FillList();
                }
            }
        }

        private void buttonUp_Click(object sender, EventArgs e)
        {
            if (this.listBox1.SelectedItems.Count == 0)
            {
                return;
            }
            // Index and name are read before the move because FillList clears the list and
            // loses the selection.
            int val = this.listBox1.SelectedIndices[0];
            // Uses a direct cast rather than as, because every row was added as a string in
            // FillList.
            string k = (string)this.listBox1.SelectedItems[0];
            // Move with true moves the setup one place up; the selection then follows it to index
            // val - 1.
            SyncTaskManager.Instance.Move(k, true);
            this.FillList();
            // At val = 0 the move is still requested, but no row is reselected. At val = 3, row 2
            // is selected, which raises SelectedIndexChanged again and refreshes the labels and
            // buttons.
            if (val > 0)
            {
                this.listBox1.SelectedIndices.Add(val - 1);
            }
        }

        private void buttonDown_Click(object sender, EventArgs args)
        {
            if (this.listBox1.SelectedItems.Count == 0)
            {
                return;
            }
            int p = this.listBox1.SelectedIndices[0];
            string e = (string)this.listBox1.SelectedItems[0];
            // Move with false moves the setup one place down, and the selection follows it to
            // p + 1.
            SyncTaskManager.Instance.Move(e, false);
            this.FillList();
            // Uses the refilled count. With 5 rows, p = 4 selects nothing, while p = 1 selects row
            // 2.
            if (p < this.listBox1.Items.Count - 1)
            {
                this.listBox1.SelectedIndices.Add(p + 1);
            }
        }

        private void listBox1_DoubleClick(object sender, EventArgs e)
        {
            if (this.listBox1.SelectedItems.Count == 0)
            {
                return;
            }
            // Double-click reuses the OK path, passing buttonOK as the sender.
            this.buttonOK_Click(this.buttonOK, e);
        }

        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it stays null and only the base
            // dispose runs.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region variables
        private System.ComponentModel.IContainer components;
        private ListBox listBox1;
        private Label labelChoose;
        private GroupBox groupBoxLeft;
        private Label labelServerLeft;
        private Label labelPathLeft;
        private GroupBox groupBoxRight;
        private Label labelServerRight;
        private Label labelPathRight;
        private Button buttonCancel;
        private Button buttonOK;
        private Button buttonRemove;
        private Button buttonRename;
        private Button buttonDown;
        private Button buttonUp;
        #endregion

        #region methods
        // Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.labelChoose = new System.Windows.Forms.Label();
            this.groupBoxLeft = new System.Windows.Forms.GroupBox();
            this.labelServerLeft = new System.Windows.Forms.Label();
            this.labelPathLeft = new System.Windows.Forms.Label();
            this.groupBoxRight = new System.Windows.Forms.GroupBox();
            this.labelServerRight = new System.Windows.Forms.Label();
            this.labelPathRight = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.buttonRename = new System.Windows.Forms.Button();
            this.buttonDown = new System.Windows.Forms.Button();
            this.buttonUp = new System.Windows.Forms.Button();
            this.groupBoxLeft.SuspendLayout();
            this.groupBoxRight.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(12, 34);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(358, 173);
            this.listBox1.TabIndex = 1;
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            this.listBox1.DoubleClick += new System.EventHandler(this.listBox1_DoubleClick);
            // 
            // labelChoose
            // 
            this.labelChoose.AutoSize = true;
            this.labelChoose.Location = new System.Drawing.Point(12, 9);
            this.labelChoose.Name = "labelChoose";
            this.labelChoose.Size = new System.Drawing.Size(215, 13);
            this.labelChoose.TabIndex = 0;
            this.labelChoose.Text = "Choose saved synchronization configuration";
            // 
            // groupBoxLeft
            // 
            this.groupBoxLeft.Controls.Add(this.labelServerLeft);
            this.groupBoxLeft.Controls.Add(this.labelPathLeft);
            this.groupBoxLeft.Location = new System.Drawing.Point(12, 213);
            this.groupBoxLeft.Name = "groupBoxLeft";
            this.groupBoxLeft.Size = new System.Drawing.Size(394, 67);
            this.groupBoxLeft.TabIndex = 4;
            this.groupBoxLeft.TabStop = false;
            this.groupBoxLeft.Text = "Left";
            // 
            // labelServerLeft
            // 
            this.labelServerLeft.AutoSize = true;
            this.labelServerLeft.Location = new System.Drawing.Point(7, 42);
            this.labelServerLeft.Name = "labelServerLeft";
            this.labelServerLeft.Size = new System.Drawing.Size(0, 13);
            this.labelServerLeft.TabIndex = 1;
            // 
            // labelPathLeft
            // 
            this.labelPathLeft.AutoSize = true;
            this.labelPathLeft.Location = new System.Drawing.Point(7, 20);
            this.labelPathLeft.Name = "labelPathLeft";
            this.labelPathLeft.Size = new System.Drawing.Size(0, 13);
            this.labelPathLeft.TabIndex = 0;
            // 
            // groupBoxRight
            // 
            this.groupBoxRight.Controls.Add(this.labelServerRight);
            this.groupBoxRight.Controls.Add(this.labelPathRight);
            this.groupBoxRight.Location = new System.Drawing.Point(12, 286);
            this.groupBoxRight.Name = "groupBoxRight";
            this.groupBoxRight.Size = new System.Drawing.Size(394, 67);
            this.groupBoxRight.TabIndex = 5;
            this.groupBoxRight.TabStop = false;
            this.groupBoxRight.Text = "Right";
            // 
            // labelServerRight
            // 
            this.labelServerRight.AutoSize = true;
            this.labelServerRight.Location = new System.Drawing.Point(7, 42);
            this.labelServerRight.Name = "labelServerRight";
            this.labelServerRight.Size = new System.Drawing.Size(0, 13);
            this.labelServerRight.TabIndex = 1;
            // 
            // labelPathRight
            // 
            this.labelPathRight.AutoSize = true;
            this.labelPathRight.Location = new System.Drawing.Point(7, 20);
            this.labelPathRight.Name = "labelPathRight";
            this.labelPathRight.Size = new System.Drawing.Size(0, 13);
            this.labelPathRight.TabIndex = 0;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(331, 365);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 9;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(250, 365);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 8;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Enabled = false;
            this.buttonRemove.Location = new System.Drawing.Point(12, 365);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(75, 23);
            this.buttonRemove.TabIndex = 6;
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // buttonRename
            // 
            this.buttonRename.Enabled = false;
            this.buttonRename.Location = new System.Drawing.Point(93, 365);
            this.buttonRename.Name = "buttonRename";
            this.buttonRename.Size = new System.Drawing.Size(124, 23);
            this.buttonRename.TabIndex = 7;
            this.buttonRename.Text = "Rename";
            this.buttonRename.UseVisualStyleBackColor = true;
            this.buttonRename.Click += new System.EventHandler(this.buttonRename_Click);
            // 
            // buttonDown
            // 
            this.buttonDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDown.Enabled = false;
            this.buttonDown.Image = global::CloudClient.Properties.Resources.GetArrowDown();
            this.buttonDown.Location = new System.Drawing.Point(376, 116);
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.Size = new System.Drawing.Size(27, 28);
            this.buttonDown.TabIndex = 3;
            this.buttonDown.UseVisualStyleBackColor = true;
            this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
            // 
            // buttonUp
            // 
            this.buttonUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonUp.Enabled = false;
            this.buttonUp.Image = global::CloudClient.Properties.Resources.GetArrowUp();
            this.buttonUp.Location = new System.Drawing.Point(376, 82);
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.Size = new System.Drawing.Size(27, 28);
            this.buttonUp.TabIndex = 2;
            this.buttonUp.UseVisualStyleBackColor = true;
            this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
            // 
            // FormLoadSync
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(415, 400);
            this.Controls.Add(this.buttonDown);
            this.Controls.Add(this.buttonUp);
            this.Controls.Add(this.buttonRename);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.groupBoxRight);
            this.Controls.Add(this.groupBoxLeft);
            this.Controls.Add(this.labelChoose);
            this.Controls.Add(this.listBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLoadSync";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Load synchronization";
            this.groupBoxLeft.ResumeLayout(false);
            this.groupBoxLeft.PerformLayout();
            this.groupBoxRight.ResumeLayout(false);
            this.groupBoxRight.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
