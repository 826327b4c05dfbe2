using System;
using System.Windows.Forms;
using BBOOKGPEGMDOOCKGDFEHJHPPLIKHLAPMJGAC;
using Localization2;
using SyncModel;

namespace jvTgeOIspFOJ3YdwsGB
{
    /// <summary>
    /// Dialog listing saved synchronization setups by name; the caller reads the chosen setup
    /// through GetSelectedSync after the dialog returns OK.
    /// </summary>
    internal class LoadSyncDialog : Form
    {
        #region variables
        private SyncEntry _MapperRef;
        #endregion

        #region methods
        [ System.Runtime.CompilerServices.SpecialName ] internal SyncEntry GetSelectedSync()
        {
            return this._MapperRef;
        }

        #endregion

        #region methods
        [ System.Runtime.CompilerServices.SpecialName ] private void StartCustomer(SyncEntry info)
        {
            this._MapperRef = info;
        }
        #endregion

        public LoadSyncDialog()
        {
            this.CalculateCustomer();
            // Designer text is replaced with localized labels, so this must run after
            // CalculateCustomer has created the controls.
            this.containerRef.Text = Localizer.GetInstance().Translate("OK");
            this.mappingRef.Text = Localizer.GetInstance().Translate("CANCEL");
            this.composerRef.Text = Localizer.GetInstance().Translate("REMOVE");
            this.dicRef.Text = Localizer.GetInstance().Translate("SELECTSYNC");
            this.Text = Localizer.GetInstance().Translate("LOADSYNC");
            this.prototypeRef.Text = Localizer.GetInstance().Translate("LEFT");
            this.m_QueueRef.Text = Localizer.GetInstance().Translate("RIGHT");
            this.m_VisitorRef.Text = Localizer.GetInstance().Translate("RENAME");
            // The list is filled last so the selection handler sees controls that are already
            // labelled.
            this.ReflectCustomer();
        }

        /// <summary>
        /// Fills the list from the store in its current order and disables the buttons that need a
        /// selection. Clearing Items raises SelectedIndexChanged, so FindCustomer also runs and
        /// disables the up and down buttons.
        /// </summary>
        private void ReflectCustomer()
        {
            this._IteratorRef.Items.Clear();
            foreach (SyncEntry i in SyncTaskManager.Instance.List)
            {
                this._IteratorRef.Items.Add(i.Name);
            }
            // The path and server labels keep their last text here; only selecting a new item
            // refreshes them.
            this.containerRef.Enabled = false;
            this.composerRef.Enabled = false;
            this.m_VisitorRef.Enabled = false;
        }

        /// <summary>
        /// The Cancel button already has DialogResult.Cancel set in the designer; this handler sets
        /// the same value again.
        /// </summary>
        private void CreateCustomer(object key, EventArgs reg)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Turns the five selection-dependent buttons on or off and shows the selected setup's
        /// paths and servers.
        /// </summary>
        private void FindCustomer(object i, EventArgs cust)
        {
            if (this._IteratorRef.SelectedItems.Count == 0)
            {
                this.containerRef.Enabled = false;
                this.composerRef.Enabled = false;
                this.m_VisitorRef.Enabled = false;
                this.eventRef.Enabled = false;
                this.m_ConfigurationRef.Enabled = false;
                return;
            }
            this.containerRef.Enabled = true;
            this.composerRef.Enabled = true;
            this.m_VisitorRef.Enabled = true;
            this.eventRef.Enabled = true;
            this.m_ConfigurationRef.Enabled = true;
            // The selected list text is the setup's name, so it is looked up again in the store.
            SyncEntry p = SyncTaskManager.Instance.FindByName(this._IteratorRef.SelectedItem as string);
            this.m_PropertyRef.Text = p.LeftPath;
            // The left server line falls back to the account when the alias is null or empty,
            // giving "A - B" with B from whichever is set.
            this.serviceRef.Text = p.LeftProvider + " - " + (string.IsNullOrEmpty(p.LeftAlias) ? p.LeftAccount : p.LeftAlias);
            this.rulesRef.Text = p.RightPath;
            // The right server line prefers the alias and uses the account only when the alias is
            // null or empty.
            this.m_ContextRef.Text = p.RightProvider + " - " + (!string.IsNullOrEmpty(p.RightAlias) ? p.RightAlias : p.RightAccount);
        }

        private void VerifyCustomer(object setup, EventArgs counter)
        {
            if (this._IteratorRef.SelectedItems.Count > 0)
            {
                // Removal is by name, then the list is rebuilt from the store rather than edited
                // in place.
                SyncTaskManager.Instance.Remove(this._IteratorRef.SelectedItem as string);
                this.ReflectCustomer();
            }
        }

        /// <summary>
        /// OK with nothing selected acts as Cancel; otherwise the chosen setup is stored before
        /// DialogResult is set, because setting it closes a modal dialog.
        /// </summary>
        private void DestroyCustomer(object task, EventArgs ivk)
        {
            if (this._IteratorRef.SelectedItems.Count <= 0)
            {
                DialogResult = DialogResult.Cancel;
                return;
            }
            // The setup is fetched from the store by name, so the caller gets the store's own
            // entry, not the list text.
            this.StartCustomer(SyncTaskManager.Instance.FindByName(this._IteratorRef.SelectedItem as string));
            this.DialogResult = DialogResult.OK;
        }

        private void DisableCustomer(object key, EventArgs ord)
        {
            if (this._IteratorRef.SelectedItems.Count > 0)
            {
                string current = this._IteratorRef.SelectedItem as string;
                string text = current;
                // Rename is applied only when the prompt returns OK, the text changed and is not
                // empty, and the store accepts it; a false return from Rename leaves the list as
                // it was.
                if (AirExplorer.Utils.InputBox.Show(AppInfo.GetProductName(), Localizer.GetInstance().Translate("RENAME"), ref text) == DialogResult.OK && text != current && text.Length > 0 && SyncTaskManager.Instance.Rename(current, text))
                {
                    // Rebuilding the list clears the selection, so OK, Remove and Rename go back
                    // to disabled.
                    this.ReflectCustomer();
                }
            }
        }

        private void SetCustomer(object item, EventArgs vis)
        {
            if (this._IteratorRef.SelectedItems.Count == 0)
            {
                return;
            }
            // Index and name are read before the move because ReflectCustomer clears the list and
            // loses the selection.
            int val = this._IteratorRef.SelectedIndices[0];
            string k = (string)this._IteratorRef.SelectedItems[0];
            // Move with true moves the setup one place up; the selection then follows it to index
            // val - 1.
            SyncTaskManager.Instance.Move(k, true);
            this.ReflectCustomer();
            // The first item has no place above it, so after the rebuild nothing is selected.
            if (val > 0)
            {
                this._IteratorRef.SelectedIndices.Add(val - 1);
            }
        }

        private void ValidateCustomer(object res, EventArgs caller)
        {
            if (this._IteratorRef.SelectedItems.Count == 0)
            {
                return;
            }
            int p = this._IteratorRef.SelectedIndices[0];
            string e = (string)this._IteratorRef.SelectedItems[0];
            // Move with false moves the setup one place down, and the selection follows it to
            // p + 1.
            SyncTaskManager.Instance.Move(e, false);
            this.ReflectCustomer();
            // The last item cannot move further down, so no index is selected after the rebuild.
            if (p < this._IteratorRef.Items.Count - 1)
            {
                this._IteratorRef.SelectedIndices.Add(p + 1);
            }
        }

        private void CustomizeCustomer(object instance, EventArgs cust)
        {
            if (this._IteratorRef.SelectedItems.Count == 0)
            {
                return;
            }
            // A double-click acts like OK, choosing the selected setup and closing the dialog.
            this.DestroyCustomer(this.containerRef, cust);
        }

        /// <summary>
        /// Disposes the designer component container along with the form when disposing is true.
        /// </summary>
        protected override void Dispose(bool insertspec)
        {
            if (insertspec && this._GlobalRef != null)
            {
                this._GlobalRef.Dispose();
            }
            base.Dispose(insertspec);
        }

        #region variables
        private System.ComponentModel.IContainer _GlobalRef;
        private ListBox _IteratorRef;
        private Label dicRef;
        private GroupBox prototypeRef;
        private Label serviceRef;
        private Label m_PropertyRef;
        private GroupBox m_QueueRef;
        private Label m_ContextRef;
        private Label rulesRef;
        private Button mappingRef;
        private Button containerRef;
        private Button composerRef;
        private Button m_VisitorRef;
        private Button m_ConfigurationRef;
        private Button eventRef;
        #endregion

        #region methods
        // Windows Form Designer generated code

        private void CalculateCustomer()
        {
            this._IteratorRef = new System.Windows.Forms.ListBox();
            this.dicRef = new System.Windows.Forms.Label();
            this.prototypeRef = new System.Windows.Forms.GroupBox();
            this.serviceRef = new System.Windows.Forms.Label();
            this.m_PropertyRef = new System.Windows.Forms.Label();
            this.m_QueueRef = new System.Windows.Forms.GroupBox();
            this.m_ContextRef = new System.Windows.Forms.Label();
            this.rulesRef = new System.Windows.Forms.Label();
            this.mappingRef = new System.Windows.Forms.Button();
            this.containerRef = new System.Windows.Forms.Button();
            this.composerRef = new System.Windows.Forms.Button();
            this.m_VisitorRef = new System.Windows.Forms.Button();
            this.m_ConfigurationRef = new System.Windows.Forms.Button();
            this.eventRef = new System.Windows.Forms.Button();
            this.prototypeRef.SuspendLayout();
            this.m_QueueRef.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBox1
            // 
            this._IteratorRef.FormattingEnabled = true;
            this._IteratorRef.Location = new System.Drawing.Point(12, 34);
            this._IteratorRef.Name = "listBox1";
            this._IteratorRef.Size = new System.Drawing.Size(358, 173);
            this._IteratorRef.TabIndex = 1;
            this._IteratorRef.SelectedIndexChanged += new System.EventHandler(this.FindCustomer);
            this._IteratorRef.DoubleClick += new System.EventHandler(this.CustomizeCustomer);
            // 
            // labelChoose
            // 
            this.dicRef.AutoSize = true;
            this.dicRef.Location = new System.Drawing.Point(12, 9);
            this.dicRef.Name = "labelChoose";
            this.dicRef.Size = new System.Drawing.Size(215, 13);
            this.dicRef.TabIndex = 0;
            this.dicRef.Text = "Choose saved synchronization configuration";
            // 
            // groupBoxLeft
            // 
            this.prototypeRef.Controls.Add(this.serviceRef);
            this.prototypeRef.Controls.Add(this.m_PropertyRef);
            this.prototypeRef.Location = new System.Drawing.Point(12, 213);
            this.prototypeRef.Name = "groupBoxLeft";
            this.prototypeRef.Size = new System.Drawing.Size(394, 67);
            this.prototypeRef.TabIndex = 4;
            this.prototypeRef.TabStop = false;
            this.prototypeRef.Text = "Left";
            // 
            // labelServerLeft
            // 
            this.serviceRef.AutoSize = true;
            this.serviceRef.Location = new System.Drawing.Point(7, 42);
            this.serviceRef.Name = "labelServerLeft";
            this.serviceRef.Size = new System.Drawing.Size(0, 13);
            this.serviceRef.TabIndex = 1;
            // 
            // labelPathLeft
            // 
            this.m_PropertyRef.AutoSize = true;
            this.m_PropertyRef.Location = new System.Drawing.Point(7, 20);
            this.m_PropertyRef.Name = "labelPathLeft";
            this.m_PropertyRef.Size = new System.Drawing.Size(0, 13);
            this.m_PropertyRef.TabIndex = 0;
            // 
            // groupBoxRight
            // 
            this.m_QueueRef.Controls.Add(this.m_ContextRef);
            this.m_QueueRef.Controls.Add(this.rulesRef);
            this.m_QueueRef.Location = new System.Drawing.Point(12, 286);
            this.m_QueueRef.Name = "groupBoxRight";
            this.m_QueueRef.Size = new System.Drawing.Size(394, 67);
            this.m_QueueRef.TabIndex = 5;
            this.m_QueueRef.TabStop = false;
            this.m_QueueRef.Text = "Right";
            // 
            // labelServerRight
            // 
            this.m_ContextRef.AutoSize = true;
            this.m_ContextRef.Location = new System.Drawing.Point(7, 42);
            this.m_ContextRef.Name = "labelServerRight";
            this.m_ContextRef.Size = new System.Drawing.Size(0, 13);
            this.m_ContextRef.TabIndex = 1;
            // 
            // labelPathRight
            // 
            this.rulesRef.AutoSize = true;
            this.rulesRef.Location = new System.Drawing.Point(7, 20);
            this.rulesRef.Name = "labelPathRight";
            this.rulesRef.Size = new System.Drawing.Size(0, 13);
            this.rulesRef.TabIndex = 0;
            // 
            // buttonCancel
            // 
            this.mappingRef.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            // With this value and CancelButton set, Escape and the Cancel button both end the
            // dialog with Cancel.
            this.mappingRef.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mappingRef.Location = new System.Drawing.Point(331, 365);
            this.mappingRef.Name = "buttonCancel";
            this.mappingRef.Size = new System.Drawing.Size(75, 23);
            this.mappingRef.TabIndex = 9;
            this.mappingRef.Text = "Cancel";
            this.mappingRef.UseVisualStyleBackColor = true;
            this.mappingRef.Click += new System.EventHandler(this.CreateCustomer);
            // 
            // buttonOK
            // 
            this.containerRef.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            // OK starts disabled and becomes usable only after a setup is selected.
            this.containerRef.Enabled = false;
            this.containerRef.Location = new System.Drawing.Point(250, 365);
            this.containerRef.Name = "buttonOK";
            this.containerRef.Size = new System.Drawing.Size(75, 23);
            this.containerRef.TabIndex = 8;
            this.containerRef.Text = "OK";
            this.containerRef.UseVisualStyleBackColor = true;
            this.containerRef.Click += new System.EventHandler(this.DestroyCustomer);
            // 
            // buttonRemove
            // 
            this.composerRef.Enabled = false;
            this.composerRef.Location = new System.Drawing.Point(12, 365);
            this.composerRef.Name = "buttonRemove";
            this.composerRef.Size = new System.Drawing.Size(75, 23);
            this.composerRef.TabIndex = 6;
            this.composerRef.Text = "Remove";
            this.composerRef.UseVisualStyleBackColor = true;
            this.composerRef.Click += new System.EventHandler(this.VerifyCustomer);
            // 
            // buttonRename
            // 
            this.m_VisitorRef.Enabled = false;
            this.m_VisitorRef.Location = new System.Drawing.Point(93, 365);
            this.m_VisitorRef.Name = "buttonRename";
            this.m_VisitorRef.Size = new System.Drawing.Size(124, 23);
            this.m_VisitorRef.TabIndex = 7;
            this.m_VisitorRef.Text = "Rename";
            this.m_VisitorRef.UseVisualStyleBackColor = true;
            this.m_VisitorRef.Click += new System.EventHandler(this.DisableCustomer);
            // 
            // buttonDown
            // 
            this.m_ConfigurationRef.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ConfigurationRef.Enabled = false;
            this.m_ConfigurationRef.Image = global::CloudClient.Properties.Resources.GetArrowDown();
            this.m_ConfigurationRef.Location = new System.Drawing.Point(376, 116);
            this.m_ConfigurationRef.Name = "buttonDown";
            this.m_ConfigurationRef.Size = new System.Drawing.Size(27, 28);
            this.m_ConfigurationRef.TabIndex = 3;
            this.m_ConfigurationRef.UseVisualStyleBackColor = true;
            this.m_ConfigurationRef.Click += new System.EventHandler(this.ValidateCustomer);
            // 
            // buttonUp
            // 
            this.eventRef.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.eventRef.Enabled = false;
            this.eventRef.Image = global::CloudClient.Properties.Resources.GetArrowUp();
            this.eventRef.Location = new System.Drawing.Point(376, 82);
            this.eventRef.Name = "buttonUp";
            this.eventRef.Size = new System.Drawing.Size(27, 28);
            this.eventRef.TabIndex = 2;
            this.eventRef.UseVisualStyleBackColor = true;
            this.eventRef.Click += new System.EventHandler(this.SetCustomer);
            // 
            // FormLoadSync
            // 
            this.AcceptButton = this.containerRef;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.mappingRef;
            this.ClientSize = new System.Drawing.Size(415, 400);
            this.Controls.Add(this.m_ConfigurationRef);
            this.Controls.Add(this.eventRef);
            this.Controls.Add(this.m_VisitorRef);
            this.Controls.Add(this.composerRef);
            this.Controls.Add(this.containerRef);
            this.Controls.Add(this.mappingRef);
            this.Controls.Add(this.m_QueueRef);
            this.Controls.Add(this.prototypeRef);
            this.Controls.Add(this.dicRef);
            this.Controls.Add(this._IteratorRef);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLoadSync";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Load synchronization";
            this.prototypeRef.ResumeLayout(false);
            this.prototypeRef.PerformLayout();
            this.m_QueueRef.ResumeLayout(false);
            this.m_QueueRef.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
