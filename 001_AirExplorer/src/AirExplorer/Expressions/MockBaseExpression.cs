/*
 * An abstract user control that lists the collaborators of a PrototypeCode object and lets the
 * user add one by email and role, change the selected one's role, or remove it. ListMock must be
 * called first: it creates the child controls, fills their captions by key lookup, stores the
 * instance, binds the role choices from _RegPredicate, builds the list's context menu and loads
 * the rows. Every action goes through m_ConfigPredicate.SetupMap() and shows a message box when
 * the result is false. It then reloads the rows through TestMock, which leaves drawing each row to
 * the subclass's FillBatchDescriptor.
 */
using AirExplorer.Annotations;
using AirExplorer.Composer;
using AirExplorer.Filter;
using AirExplorer.Listeners;
using AirExplorer.Serialization;
using Renci.Consumers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AirExplorer.Expressions
{
    abstract class MockBaseExpression : UserControl
    {
        #region Fields

        /// <summary>
        /// The object whose collaborators are shown. It is only set in ListMock, and every handler
        /// passes it to SetupMap() and to the service call, so the handlers rely on ListMock having
        /// run.
        /// </summary>
        protected PrototypeCode m_ConfigPredicate;

        /// <summary>
        /// Role choices: Key is the role value sent to the service, and Value is the caption shown.
        /// The list starts empty, and ListMock reads it once to bind the combo box and to build one
        /// menu item per entry, so a subclass must fill it before calling ListMock or those items
        /// will be missing.
        /// </summary>
        protected List<KeyValuePair<string, string>> _RegPredicate = new List<KeyValuePair<string, string>>();

        #endregion

        #region Methods

        /// <summary>
        /// The order of steps matters: FillMock creates the controls that every later line touches,
        /// and TestMock needs m_ConfigPredicate to be set.
        /// </summary>
        protected void ListMock(PrototypeCode instance)
        {
            FillMock();
            // Captions come from a lookup by key and replace the design-time text from FillMock.
            // "EMAIL" and "PERMISSIONS" are each used twice, once for a list column header and
            // once for a label in the add group.
            m_StubPredicate.Text = RuleListenerFilter.MoveTest().InterruptTest("NAME");
            filterPredicate.Text = RuleListenerFilter.MoveTest().InterruptTest("EMAIL");
            _ExporterPredicate.Text = RuleListenerFilter.MoveTest().InterruptTest("PERMISSIONS");
            m_ValPredicate.Text = RuleListenerFilter.MoveTest().InterruptTest("STATUS");
            m_CreatorPredicate.Text = RuleListenerFilter.MoveTest().InterruptTest("REMOVE");
            _PagePredicate.Text = RuleListenerFilter.MoveTest().InterruptTest("ADD");
            messagePredicate.Text = RuleListenerFilter.MoveTest().InterruptTest("EMAIL");
            _ManagerPredicate.Text = RuleListenerFilter.MoveTest().InterruptTest("PERMISSIONS");
            customerPredicate.Text = RuleListenerFilter.MoveTest().InterruptTest("ADDCOLLABORATOR");
            // The style must be turned on before the transparent BackColor is assigned, because
            // WinForms rejects a transparent back color on a control that does not support it.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            m_ConfigPredicate = instance;
            // The combo box shows each pair's Value, and its SelectedValue yields the Key, which
            // FillBatchProxy sends as the role.
            processPredicate.DataSource = _RegPredicate;
            processPredicate.DisplayMember = "Value";
            processPredicate.ValueMember = "Key";
            // Context menu layout: one item per role, a separator, then a Remove item; for
            // example, two roles give four items.
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (KeyValuePair<string, string> kvp in _RegPredicate)
            {
                // The role key travels in Tag so AssetBatchProxy can read it back from the clicked
                // item.
                ToolStripMenuItem item = new ToolStripMenuItem() { Text = kvp.Value, Tag = kvp.Key };
                item.Click += AssetBatchProxy;
                menu.Items.Add(item);
            }

            menu.Items.Add(new ToolStripSeparator());

            {
                // This caption comes from CheckSetter rather than the lookup used above; clicking
                // it runs remove, which forwards to CalcBatchInfo.
                ToolStripMenuItem item = new ToolStripMenuItem() { Text = AuthenticationInterpreterListener.CheckSetter("REMOVE") };
                item.Click += remove;
                menu.Items.Add(item);
            }

            // The menu is attached to the list, so its role and remove items act on whichever row
            // is selected when they are clicked.
            indexerPredicate.ContextMenuStrip = menu;

            // Show collaborators
            TestMock();
        }

        /// <summary>
        /// Forwards to CalcBatchInfo, so the context-menu Remove and the Remove button share one
        /// removal path.
        /// </summary>
        void remove(object ident, EventArgs pol)
        {
            CalcBatchInfo(ident, pol);
        }

        /// <summary>
        /// Sets the selected collaborator's role to the key in the clicked item's Tag. With no
        /// selected row, or a row whose Tag is null, it returns without calling the service or
        /// reloading.
        /// </summary>
        protected virtual void AssetBatchProxy(object instance, EventArgs pol)
        {
            // The sender must be a ToolStripMenuItem or this cast throws; a Tag that is not a
            // string gives a null role.
            string role = ((ToolStripMenuItem)instance).Tag as string;

            if (indexerPredicate.SelectedItems.Count == 0)
            {
                return;
            }

            ServerModelConsumer result;
            // MultiSelect is off, so index 0 is the only selected row.
            ListViewItem item = indexerPredicate.SelectedItems[0];

            if (item.Tag != null)
            {
                // Any Tag that is not a GetterPredicate makes this cast throw, so
                // FillBatchDescriptor must tag rows with GetterPredicate objects or leave Tag
                // null.
                GetterPredicate collaborator = (GetterPredicate)item.Tag;
                result = m_ConfigPredicate.SetupMap().AddBatchDescriptor(m_ConfigPredicate, collaborator, role);

                // The result is tested as a boolean; on false its Error is shown in a modal box.
                // The rows are reloaded in both cases, so the list is read again from the service.
                if (!result)
                {
                    MessageBox.Show("Could not change collaborator role, error: " + result.Error, AuthenticationInterpreterListener.InitProducer(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                TestMock();
            }
        }

        /// <summary>
        /// Clears every row, asks the service for the instance's collaborators and passes them to
        /// FillBatchDescriptor. When Reference is not a List&lt;GetterPredicate&gt;, including when
        /// it is null, the list is left empty and nothing is reported.
        /// </summary>
        protected void TestMock()
        {
            indexerPredicate.Items.Clear();
            List<GetterPredicate> collaborators = m_ConfigPredicate.SetupMap().UpdateBatchDescriptor(m_ConfigPredicate).Reference as List<GetterPredicate>;
            if (collaborators != null)
            {
                FillBatchDescriptor(collaborators);
            }
        }

        /// <summary>
        /// Subclasses add the rows here; row Tags must be GetterPredicate objects for the
        /// role-change and remove handlers to act on them.
        /// </summary>
        protected abstract void FillBatchDescriptor(List<GetterPredicate> init);

        /// <summary>
        /// Add-button handler. An empty email box returns before any call or reload. Otherwise the
        /// typed text and the chosen role key go to FlushBatchDescriptor. The role is null when no
        /// role is selected, and the email box is not cleared afterwards.
        /// </summary>
        protected virtual void FillBatchProxy(object item, EventArgs vis)
        {
            if (m_WriterPredicate.Text.Length == 0)
            {
                return;
            }

            string role = processPredicate.SelectedValue as string;

            ServerModelConsumer result = m_ConfigPredicate.SetupMap().FlushBatchDescriptor(m_ConfigPredicate, m_WriterPredicate.Text, role);

            // As in the other handlers, a false result shows its Error, and the list is reloaded
            // whether or not the add succeeded.
            if (!result)
            {
                MessageBox.Show("Could not add collaborator, error: " + result.Error, AuthenticationInterpreterListener.InitProducer(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            TestMock();
        }

        /// <summary>
        /// Removes the selected collaborator via AssetBatchDescriptor; it is reached from the
        /// Remove button and, through remove, from the context menu. With no selection or a null
        /// Tag it does nothing, not even a reload.
        /// </summary>
        protected virtual void CalcBatchInfo(object sender, EventArgs pol)
        {
            if (indexerPredicate.SelectedItems.Count == 0)
            {
                return;
            }

            ListViewItem item = indexerPredicate.SelectedItems[0];

            if (item.Tag != null)
            {
                GetterPredicate collaborator = (GetterPredicate)item.Tag;
                ServerModelConsumer result = m_ConfigPredicate.SetupMap().AssetBatchDescriptor(m_ConfigPredicate, collaborator);
                if (!result)
                {
                    MessageBox.Show("Could not remove collaborator, error: " + result.Error, AuthenticationInterpreterListener.InitProducer(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                TestMock();
            }
        }

        /// <summary>
        /// Disposes the components container when disposing managed resources. components is never
        /// assigned in this class, so only base.Dispose does work.
        /// </summary>
        protected override void Dispose(bool isasset)
        {
            if (isasset && components != null)
            {
                components.Dispose();
            }

            base.Dispose(isasset);
        }

        /// <summary>
        /// Creates and lays out the child controls: the collaborator list on top, the Remove button
        /// under it and the add group at the bottom. The Text values set here are replaced by
        /// ListMock right after this returns.
        /// </summary>
        void FillMock()
        {
            this.indexerPredicate = new System.Windows.Forms.ListView();
            this.m_StubPredicate = new System.Windows.Forms.ColumnHeader();
            this.filterPredicate = new System.Windows.Forms.ColumnHeader();
            this._ExporterPredicate = new System.Windows.Forms.ColumnHeader();
            this.m_ValPredicate = new System.Windows.Forms.ColumnHeader();
            this._PagePredicate = new System.Windows.Forms.Button();
            this.m_CreatorPredicate = new System.Windows.Forms.Button();
            this.customerPredicate = new System.Windows.Forms.GroupBox();
            this.m_DecoratorPredicate = new System.Windows.Forms.TableLayoutPanel();
            this._ManagerPredicate = new System.Windows.Forms.Label();
            this.messagePredicate = new System.Windows.Forms.Label();
            this.m_WriterPredicate = new System.Windows.Forms.TextBox();
            this.processPredicate = new System.Windows.Forms.ComboBox();
            // Layout is suspended while children are added and resumed at the end, so sizes and
            // anchors are applied in one pass.
            this.customerPredicate.SuspendLayout();
            this.m_DecoratorPredicate.SuspendLayout();
            this.SuspendLayout();
            // 
            // listViewCollaboratos
            // 
            this.indexerPredicate.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.indexerPredicate.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.indexerPredicate.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_StubPredicate,
            this.filterPredicate,
            this._ExporterPredicate,
            this.m_ValPredicate});
            this.indexerPredicate.FullRowSelect = true;
            this.indexerPredicate.Location = new System.Drawing.Point(4, 4);
            this.indexerPredicate.MultiSelect = false;
            this.indexerPredicate.Name = "listViewCollaboratos";
            this.indexerPredicate.Size = new System.Drawing.Size(389, 264);
            this.indexerPredicate.TabIndex = 0;
            this.indexerPredicate.UseCompatibleStateImageBehavior = false;
            // Details view is needed for the four column headers and their widths to show.
            this.indexerPredicate.View = System.Windows.Forms.View.Details;
            this.m_StubPredicate.Width = 88;
            this.filterPredicate.Width = 100;
            this._ExporterPredicate.Width = 102;
            this.m_ValPredicate.Width = 92;
            // 
            // buttonAdd
            // 
            this._PagePredicate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._PagePredicate.Location = new System.Drawing.Point(6, 87);
            this._PagePredicate.Name = "buttonAdd";
            this._PagePredicate.Size = new System.Drawing.Size(75, 23);
            this._PagePredicate.TabIndex = 1;
            this._PagePredicate.Text = "Add";
            this._PagePredicate.UseVisualStyleBackColor = true;
            this._PagePredicate.Click += new System.EventHandler(this.FillBatchProxy);
            // 
            // buttonRemove
            // 
            this.m_CreatorPredicate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_CreatorPredicate.Location = new System.Drawing.Point(4, 274);
            this.m_CreatorPredicate.Name = "buttonRemove";
            this.m_CreatorPredicate.Size = new System.Drawing.Size(75, 23);
            this.m_CreatorPredicate.TabIndex = 2;
            this.m_CreatorPredicate.Text = "Remove";
            this.m_CreatorPredicate.UseVisualStyleBackColor = true;
            this.m_CreatorPredicate.Click += new System.EventHandler(this.CalcBatchInfo);
            // 
            // groupBoxAdd
            // 
            this.customerPredicate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.customerPredicate.Controls.Add(this.m_DecoratorPredicate);
            this.customerPredicate.Controls.Add(this._PagePredicate);
            this.customerPredicate.Location = new System.Drawing.Point(4, 318);
            this.customerPredicate.Name = "groupBoxAdd";
            this.customerPredicate.Size = new System.Drawing.Size(389, 116);
            this.customerPredicate.TabIndex = 3;
            this.customerPredicate.TabStop = false;
            this.customerPredicate.Text = "Add collaborator";
            // 
            // tableLayoutPanel1
            // 
            this.m_DecoratorPredicate.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_DecoratorPredicate.ColumnCount = 2;
            this.m_DecoratorPredicate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_DecoratorPredicate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            // Grid cells are (column, row): the email label and text box fill row 0, the role
            // label and combo box fill row 1, and row 2 is left empty at a fixed 20 pixels.
            this.m_DecoratorPredicate.Controls.Add(this._ManagerPredicate, 0, 1);
            this.m_DecoratorPredicate.Controls.Add(this.messagePredicate, 0, 0);
            this.m_DecoratorPredicate.Controls.Add(this.m_WriterPredicate, 1, 0);
            this.m_DecoratorPredicate.Controls.Add(this.processPredicate, 1, 1);
            this.m_DecoratorPredicate.Location = new System.Drawing.Point(7, 20);
            this.m_DecoratorPredicate.Name = "tableLayoutPanel1";
            this.m_DecoratorPredicate.RowCount = 3;
            this.m_DecoratorPredicate.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_DecoratorPredicate.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_DecoratorPredicate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_DecoratorPredicate.Size = new System.Drawing.Size(376, 61);
            this.m_DecoratorPredicate.TabIndex = 2;
            // 
            // labelRole
            // 
            this._ManagerPredicate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this._ManagerPredicate.AutoSize = true;
            this._ManagerPredicate.Location = new System.Drawing.Point(3, 26);
            this._ManagerPredicate.Name = "labelRole";
            this._ManagerPredicate.Size = new System.Drawing.Size(29, 27);
            this._ManagerPredicate.TabIndex = 2;
            this._ManagerPredicate.Text = "Role";
            this._ManagerPredicate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelEmail
            // 
            this.messagePredicate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.messagePredicate.AutoSize = true;
            this.messagePredicate.Location = new System.Drawing.Point(3, 0);
            this.messagePredicate.Name = "labelEmail";
            this.messagePredicate.Size = new System.Drawing.Size(32, 26);
            this.messagePredicate.TabIndex = 0;
            this.messagePredicate.Text = "Email";
            this.messagePredicate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxEmail
            // 
            this.m_WriterPredicate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.m_WriterPredicate.Location = new System.Drawing.Point(41, 3);
            this.m_WriterPredicate.Name = "textBoxEmail";
            this.m_WriterPredicate.Size = new System.Drawing.Size(245, 20);
            this.m_WriterPredicate.TabIndex = 1;
            // 
            // comboBoxRoles
            // 
            this.processPredicate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.processPredicate.FormattingEnabled = true;
            this.processPredicate.Location = new System.Drawing.Point(41, 29);
            this.processPredicate.Name = "comboBoxRoles";
            this.processPredicate.Size = new System.Drawing.Size(245, 21);
            this.processPredicate.TabIndex = 3;
            // 
            // CollaboratorsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.customerPredicate);
            this.Controls.Add(this.m_CreatorPredicate);
            this.Controls.Add(this.indexerPredicate);
            this.Name = "CollaboratorsPage";
            this.Size = new System.Drawing.Size(396, 437);
            this.customerPredicate.ResumeLayout(false);
            this.m_DecoratorPredicate.ResumeLayout(false);
            this.m_DecoratorPredicate.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Protected so subclasses can add rows to it in FillBatchDescriptor.
        /// </summary>
        protected System.Windows.Forms.ListView indexerPredicate;
        System.ComponentModel.IContainer components = null;
        System.Windows.Forms.ColumnHeader m_StubPredicate;
        System.Windows.Forms.ColumnHeader filterPredicate;
        System.Windows.Forms.ColumnHeader _ExporterPredicate;
        System.Windows.Forms.ColumnHeader m_ValPredicate;
        System.Windows.Forms.Button _PagePredicate;
        System.Windows.Forms.Button m_CreatorPredicate;
        System.Windows.Forms.GroupBox customerPredicate;
        System.Windows.Forms.TableLayoutPanel m_DecoratorPredicate;
        System.Windows.Forms.Label _ManagerPredicate;
        System.Windows.Forms.Label messagePredicate;
        System.Windows.Forms.TextBox m_WriterPredicate;
        System.Windows.Forms.ComboBox processPredicate;

        #endregion
    }
}
