/*
 * Previews and applies a batch rename of cloud items in a dialog. InitState adds one checked row
 * per item with an empty preview column. Each edit of the search or replacement box, and each
 * toggle of the three option boxes, runs InsertState, which recomputes every row's preview either
 * as a regular expression (NewState) or as literal text (CloneState with its three helpers). The
 * OK handler saves the three options to the config store, queues a thread-pool rename for each
 * checked row with a non-empty preview, and closes the dialog. The constructor must build the
 * controls before localizing them or restoring options, since both touch the fields.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace AirExplorer.Resolver
{
    class FormMultiRename : Form
    {
        /// <summary>
        /// Container released in Dispose; PopState creates it empty.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox _AlgoSystem;
        private System.Windows.Forms.TableLayoutPanel m_FieldSystem;
        /// <summary>
        /// Replacement text box; its text is passed as the replacement to every preview helper, and
        /// its TextChanged reruns the preview.
        /// </summary>
        private System.Windows.Forms.TextBox _SerializerSystem;
        private System.Windows.Forms.Label _ParamSystem;
        private System.Windows.Forms.Label m_HelperSystem;
        /// <summary>
        /// Search text box; an empty value gives every row a blank preview in either mode.
        /// </summary>
        private System.Windows.Forms.TextBox m_ProcessorSystem;
        /// <summary>
        /// Row list: the row text holds the current name, SubItems[1] the preview, Tag the
        /// ICloudItem, and the row check box decides whether OK renames it.
        /// </summary>
        private ListView descriptorSystem;
        private System.Windows.Forms.ColumnHeader m_MapperSystem;
        private System.Windows.Forms.ColumnHeader m_GlobalSystem;
        private System.Windows.Forms.Button _IteratorSystem;
        private System.Windows.Forms.Button m_DicSystem;
        /// <summary>
        /// When checked, every match is replaced; otherwise only the first.
        /// </summary>
        private System.Windows.Forms.CheckBox prototypeSystem;
        /// <summary>
        /// When checked, matching ignores case in both regex and literal mode.
        /// </summary>
        private System.Windows.Forms.CheckBox _ServiceSystem;
        /// <summary>
        /// When checked, the search text is read as a regular expression; otherwise it is matched
        /// literally.
        /// </summary>
        private CheckBox _PropertySystem;

        public FormMultiRename()
        {
            // PopState creates every control; PrintState and the option restore below would hit
            // null fields if they ran first.
            this.PopState();
            this.PrintState();

            // Saved options replace the designer defaults, and missing keys fall back to false.
            // This box already has its handler from PopState, but the list is still empty here, so
            // the recompute it may trigger changes nothing.
            prototypeSystem.Checked = AppConfiguration.AppSettings.GetInstance().configStore.GetBool("RenameAllOccurences", false);
            _PropertySystem.Checked = AppConfiguration.AppSettings.GetInstance().configStore.GetBool("RenameRegularExpressions", false);
            _ServiceSystem.Checked = AppConfiguration.AppSettings.GetInstance().configStore.GetBool("RenameCaseInsensitive", false);
            // The other two boxes get their handlers only after their restored values are set, so
            // restoring them does not trigger a recompute.
            prototypeSystem.CheckedChanged += new System.EventHandler(this.InsertState);
            _PropertySystem.CheckedChanged += new System.EventHandler(this.InsertState);
                        _ServiceSystem.CheckedChanged += new System.EventHandler(this.InsertState);
        }

        /// <summary>
        /// Replaces the designer captions with localized ones, including the form title, both
        /// buttons and both column headers.
        /// </summary>
        private void PrintState()
        {
            Text = Localization2.Localizer.GetInstance().Translate("RENAME");
            _AlgoSystem.Text = Localization2.Localizer.GetInstance().Translate("RENAMECRITERIA");
            _ParamSystem.Text = Localization2.Localizer.GetInstance().Translate("SEARCHFOR");
            m_HelperSystem.Text = Localization2.Localizer.GetInstance().Translate("REPLACEWITH");
            _IteratorSystem.Text = Localization2.Localizer.GetInstance().Translate("OK");
            m_MapperSystem.Text = Localization2.Localizer.GetInstance().Translate("NAME");
            m_GlobalSystem.Text = Localization2.Localizer.GetInstance().Translate("NEWNAME");
            m_DicSystem.Text = Localization2.Localizer.GetInstance().Translate("CANCEL");
            prototypeSystem.Text = Localization2.Localizer.GetInstance().Translate("REPLACEALL");
            _ServiceSystem.Text = Localization2.Localizer.GetInstance().Translate("CASEINSENSITIVE");
            _PropertySystem.Text = Localization2.Localizer.GetInstance().Translate("USEREGULAREXPRESSIONS");
        }

        /// <summary>
        /// Adds one row per item in list order, checked by default, with an empty preview. Previews
        /// are filled only by the next InsertState run, so rows added after text is entered stay
        /// blank until an edit or toggle. Duplicate items give duplicate rows.
        /// </summary>
        public void InitState(List<CloudClient.Model.ICloudItem> config)
        {
            foreach (CloudClient.Model.ICloudItem  res in config)
            {
                System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem(res.Name);
                item.SubItems.Add("");
                item.Tag = res;
                item.Checked = true;
                descriptorSystem.Items.Add(item);
            }
        }

        /// <summary>
        /// Regex-mode preview for one row; every failure ends in a blank preview.
        /// </summary>
        private void NewState(ListViewItem value)
        {
            try
            {
                // The pattern is built before the length check. A pattern that does not parse,
                // such as an unclosed "(" while the user is still typing, throws here, and the
                // catch below blanks the preview.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(m_ProcessorSystem.Text, _ServiceSystem.Checked ? System.Text.RegularExpressions.RegexOptions.IgnoreCase : System.Text.RegularExpressions.RegexOptions.None);
                // An empty pattern matches at every position, so without the length check "ab"
                // with replacement "x" would preview as "xaxbx".
                if (m_ProcessorSystem.Text.Length > 0 && regex.IsMatch(value.Text))
                {
                    if (prototypeSystem.Checked)
                    {
                        // The replacement uses .NET substitution syntax, so search "(\w+)\.txt"
                        // with replacement "$1.bak" turns "a.txt" into "a.bak".
                        value.SubItems[1].Text = regex.Replace(value.Text, _SerializerSystem.Text);
                    }
                    else
                    {
                        // A count of 1 replaces only the leftmost match: pattern "b" with "x"
                        // turns "abb" into "axb".
                        value.SubItems[1].Text = regex.Replace(value.Text, _SerializerSystem.Text, 1);
                    }
                }
                else
                {
                    // SearchState treats a blank preview as "do not rename".
                    value.SubItems[1].Text = "";
                }
            }
            catch
            {
                value.SubItems[1].Text = "";
            }
        }

        /// <summary>
        /// Containment test for literal mode: ordinal Contains when the ignore-case box is clear,
        /// otherwise an invariant-culture, case-ignoring IndexOf. For example, "Report.TXT"
        /// contains ".txt" only when the box is checked.
        /// </summary>
        private bool RegisterState(string res, string cont)
        {
            return !_ServiceSystem.Checked ? res.Contains(cont) : res.IndexOf(cont, System.StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Replaces every literal occurrence. In ignore-case mode the search text is escaped so
        /// characters like "." or "(" match themselves, and each "$" in the replacement is doubled
        /// so "$1" is inserted as written, not read as a group. Otherwise string.Replace does the
        /// work: "a.b.c" with "." and "-" gives "a-b-c".
        /// </summary>
        private string SelectState(string config, string b, string role)
        {
            return _ServiceSystem.Checked ? System.Text.RegularExpressions.Regex.Replace(config, System.Text.RegularExpressions.Regex.Escape(b), role.Replace("$", "$$"), System.Text.RegularExpressions.RegexOptions.IgnoreCase) : config.Replace(b, role);
        }

        /// <summary>
        /// Replaces only the first literal occurrence, using the same escaping as SelectState in
        /// ignore-case mode.
        /// </summary>
        private string DefineState(string asset, string visitor, string temp)
        {
            if (_ServiceSystem.Checked)
            {
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape(visitor), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                return regex.Replace(asset, temp.Replace("$", "$$"), 1);
            }
            else
            {
                // Splices around the first hit: asset "a-b-b", visitor "b", temp "x" gives i = 2
                // and "a-" + "x" + "-b" = "a-x-b". If there is no hit, the name comes back
                // unchanged.
                int i;
                return (i = asset.IndexOf(visitor)) < 0 ? asset : asset.Substring(0, i) + temp + asset.Substring(i + visitor.Length);
            }
        }



        /// <summary>
        /// Literal-mode preview for one row. The replacement helpers run only after RegisterState
        /// confirms a match, so a non-matching name gets a blank preview instead of an unchanged
        /// one.
        /// </summary>
        private void CloneState(ListViewItem value)
        {
            if (m_ProcessorSystem.Text.Length > 0 && this.RegisterState(value.Text, m_ProcessorSystem.Text))
            {
                if (prototypeSystem.Checked)
                {
                    value.SubItems[1].Text = this.SelectState(value.Text, m_ProcessorSystem.Text, _SerializerSystem.Text);
                }
                else
                {
                    value.SubItems[1].Text = this.DefineState(value.Text, m_ProcessorSystem.Text, _SerializerSystem.Text);
                }
            }
            else
            {
                value.SubItems[1].Text = "";
            }
        }

        /// <summary>
        /// Shared handler for both text boxes and all three option boxes. It rebuilds the preview
        /// of every row, checked or not, in whichever mode the regex box selects at that moment.
        /// </summary>
        private void InsertState(object init, System.EventArgs second)
        {
            foreach (System.Windows.Forms.ListViewItem item in descriptorSystem.Items)
            {
                if (!_PropertySystem.Checked)
                {
                    CloneState(item);
                }
                else
                {
                    NewState(item);
                }
            }
        }

        /// <summary>
        /// OK handler, also reached with Enter through AcceptButton.
        /// </summary>
        private void SearchState(object reference, System.EventArgs vis)
        {
            // Options are saved before any rename, so they persist even when no row qualifies.
            AppConfiguration.AppSettings.GetInstance().configStore.SetValue("RenameAllOccurences", prototypeSystem.Checked);
            AppConfiguration.AppSettings.GetInstance().configStore.SetValue("RenameRegularExpressions", _PropertySystem.Checked);
            AppConfiguration.AppSettings.GetInstance().configStore.SetValue("RenameCaseInsensitive", _ServiceSystem.Checked);
            foreach (System.Windows.Forms.ListViewItem item in descriptorSystem.Items)
            {
                // Unchecked rows and rows with a blank preview are skipped.
                if (item.Checked && item.SubItems[1].Text.Length > 0)
                {
                    CloudClient.Model.ICloudItem m_MessageMapper = (CloudClient.Model.ICloudItem)item.Tag;
                    string m_WriterMapper = item.SubItems[1].Text;
                    // Items for which no manager is found are skipped without notice.
                    var managerMapper = AirExplorer.Core.Kernel.Instance.GetManager(m_MessageMapper);
                    if (managerMapper != null)
                    {
                        // The encoded names of the encrypted listing (Roles.ReaderParams.SetupPage) are not in the build: the name goes as shown.
                        //Rename
                        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback((obj) =>
                        {
                            // The item and new name are locals declared inside the loop body, so
                            // each queued callback captures its own pair. Renames run on pool
                            // threads with no wait, so the dialog closes before they finish, and
                            // no result or failure comes back here.
                            managerMapper.RenameItem(m_MessageMapper, m_WriterMapper);
                        }));
                    }
                }
            }
            //success
            Close();
        }

        private void UpdateState()
        {
            // The colour theme (Renci.Instances.DicUtilsInstance) is not in the build: nothing to apply.
        }

        /// <summary>
        /// Load handler; it only calls UpdateState, whose body is empty.
        /// </summary>
        private void PatchState(object sender, System.EventArgs second)
        {
            UpdateState();
        }

        /// <summary>
        /// Disposes the container when called from Dispose(); child controls are disposed by the
        /// base Form through its Controls collection.
        /// </summary>
        protected override void Dispose(bool countkey)
        {
            if (countkey && components != null)
            {
                components.Dispose();
            }
            base.Dispose(countkey);
        }

        /// <summary>
        /// Creates, positions and wires every control. Layout is suspended during setup and resumed
        /// at the end, so positions are computed once.
        /// </summary>
        private void PopState()
        {
            components = new System.ComponentModel.Container();
            _AlgoSystem = new System.Windows.Forms.GroupBox();
            prototypeSystem = new System.Windows.Forms.CheckBox();
            m_FieldSystem = new System.Windows.Forms.TableLayoutPanel();
            _SerializerSystem = new System.Windows.Forms.TextBox();
            _ParamSystem = new System.Windows.Forms.Label();
            m_HelperSystem = new System.Windows.Forms.Label();
            m_ProcessorSystem = new System.Windows.Forms.TextBox();
            _IteratorSystem = new System.Windows.Forms.Button();
            m_DicSystem = new System.Windows.Forms.Button();
            descriptorSystem = new ListView();
            m_MapperSystem = new System.Windows.Forms.ColumnHeader();
            m_GlobalSystem = new System.Windows.Forms.ColumnHeader();
            _PropertySystem = new CheckBox();
            _ServiceSystem = new CheckBox();
            _AlgoSystem.SuspendLayout();
            m_FieldSystem.SuspendLayout();
            SuspendLayout();
            // 
            // groupBox1
            // 
            _AlgoSystem.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
            _AlgoSystem.Controls.Add(_ServiceSystem);
            _AlgoSystem.Controls.Add(_PropertySystem);
            _AlgoSystem.Controls.Add(prototypeSystem);
            _AlgoSystem.Controls.Add(m_FieldSystem);
            _AlgoSystem.Location = new System.Drawing.Point(13, 13);
            _AlgoSystem.Name = "groupBox1";
            _AlgoSystem.Size = new System.Drawing.Size(455, 167);
            _AlgoSystem.TabIndex = 0;
            _AlgoSystem.TabStop = false;
            _AlgoSystem.Text = "Enter the criteria below to rename the items";
            // 
            // checkBoxAllOccurences
            // 
            prototypeSystem.AutoSize = true;
            prototypeSystem.Location = new System.Drawing.Point(7, 94);
            prototypeSystem.Name = "checkBoxAllOccurences";
            prototypeSystem.Size = new System.Drawing.Size(138, 17);
            prototypeSystem.TabIndex = 1;
            prototypeSystem.Text = "Replace all occurences";
            prototypeSystem.UseVisualStyleBackColor = true;
            // Toggling replace-all recomputes every preview.
            prototypeSystem.CheckedChanged += new System.EventHandler(InsertState);
            // 
            // tableLayoutPanel1
            // 
            m_FieldSystem.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
            m_FieldSystem.ColumnCount = 2;
            m_FieldSystem.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            m_FieldSystem.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            // Grid: search label at column 0 row 0, search box at column 1 row 0, replace label at
            // column 0 row 1, replacement box at column 1 row 1.
            m_FieldSystem.Controls.Add(_SerializerSystem, 1, 1);
            m_FieldSystem.Controls.Add(_ParamSystem, 0, 0);
            m_FieldSystem.Controls.Add(m_HelperSystem, 0, 1);
            m_FieldSystem.Controls.Add(m_ProcessorSystem, 1, 0);
            m_FieldSystem.Location = new System.Drawing.Point(7, 29);
            m_FieldSystem.Name = "tableLayoutPanel1";
            m_FieldSystem.RowCount = 2;
            m_FieldSystem.RowStyles.Add(new System.Windows.Forms.RowStyle());
            m_FieldSystem.RowStyles.Add(new System.Windows.Forms.RowStyle());
            m_FieldSystem.Size = new System.Drawing.Size(442, 56);
            m_FieldSystem.TabIndex = 0;
            // 
            // textBox2
            // 
            _SerializerSystem.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            _SerializerSystem.Location = new System.Drawing.Point(81, 29);
            _SerializerSystem.Name = "textBox2";
            _SerializerSystem.Size = new System.Drawing.Size(346, 20);
            _SerializerSystem.TabIndex = 3;
            // Typing in either text box recomputes every preview at once.
            _SerializerSystem.TextChanged += new System.EventHandler(InsertState);
            // 
            // labelSearch
            // 
            _ParamSystem.AutoSize = true;
            _ParamSystem.Location = new System.Drawing.Point(3, 0);
            _ParamSystem.Name = "labelSearch";
            _ParamSystem.Size = new System.Drawing.Size(59, 13);
            _ParamSystem.TabIndex = 0;
            _ParamSystem.Text = "Search for:";
            _ParamSystem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelReplace
            // 
            m_HelperSystem.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            m_HelperSystem.AutoSize = true;
            m_HelperSystem.Location = new System.Drawing.Point(3, 26);
            m_HelperSystem.Name = "labelReplace";
            m_HelperSystem.Size = new System.Drawing.Size(72, 30);
            m_HelperSystem.TabIndex = 1;
            m_HelperSystem.Text = "Replace with:";
            m_HelperSystem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBox1
            // 
            m_ProcessorSystem.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            m_ProcessorSystem.Location = new System.Drawing.Point(81, 3);
            m_ProcessorSystem.Name = "textBox1";
            m_ProcessorSystem.Size = new System.Drawing.Size(346, 20);
            m_ProcessorSystem.TabIndex = 2;
            m_ProcessorSystem.TextChanged += new System.EventHandler(InsertState);
            // 
            // buttonOK
            // 
            _IteratorSystem.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            _IteratorSystem.Location = new System.Drawing.Point(312, 454);
            _IteratorSystem.Name = "buttonOK";
            _IteratorSystem.Size = new System.Drawing.Size(75, 23);
            _IteratorSystem.TabIndex = 11;
            _IteratorSystem.Text = "OK";
            _IteratorSystem.UseVisualStyleBackColor = true;
            // OK runs SearchState, which closes the form itself.
            _IteratorSystem.Click += new System.EventHandler(SearchState);
            // 
            // buttonCancel
            // 
            m_DicSystem.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            // With CancelButton set below, this button and Escape close the dialog with
            // DialogResult.Cancel and rename nothing.
            m_DicSystem.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            m_DicSystem.Location = new System.Drawing.Point(393, 454);
            m_DicSystem.Name = "buttonCancel";
            m_DicSystem.Size = new System.Drawing.Size(75, 23);
            m_DicSystem.TabIndex = 12;
            m_DicSystem.Text = "Cancel";
            m_DicSystem.UseVisualStyleBackColor = true;
            // 
            // listView1
            // 
            descriptorSystem.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            // SearchState reads the row check boxes to choose which items to rename.
            descriptorSystem.CheckBoxes = true;
            descriptorSystem.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            m_MapperSystem,
            m_GlobalSystem});
            descriptorSystem.HideSelection = false;
            descriptorSystem.Location = new System.Drawing.Point(12, 186);
            descriptorSystem.Name = "listView1";
            descriptorSystem.Size = new System.Drawing.Size(456, 258);
            descriptorSystem.TabIndex = 1;
            descriptorSystem.UseCompatibleStateImageBehavior = false;
            descriptorSystem.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            m_MapperSystem.Text = "Original";
            m_MapperSystem.Width = 219;
            // 
            // columnHeader2
            // 
            m_GlobalSystem.Text = "Renamed";
            m_GlobalSystem.Width = 227;
            // 
            // checkBoxRegularExpressions
            // 
            _PropertySystem.AutoSize = true;
            // Designer default; the constructor replaces it with the saved option.
            _PropertySystem.Checked = true;
            _PropertySystem.CheckState = CheckState.Checked;
            _PropertySystem.Location = new System.Drawing.Point(7, 117);
            _PropertySystem.Name = "checkBoxRegularExpressions";
            _PropertySystem.Size = new System.Drawing.Size(138, 17);
            _PropertySystem.TabIndex = 2;
            _PropertySystem.Text = "Use regular expressions";
            _PropertySystem.UseVisualStyleBackColor = true;
            // 
            // checkBoxCaseSensitive
            // 
            _ServiceSystem.AutoSize = true;
            _ServiceSystem.Checked = true;
            _ServiceSystem.CheckState = CheckState.Checked;
            _ServiceSystem.Location = new System.Drawing.Point(7, 140);
            _ServiceSystem.Name = "checkBoxCaseSensitive";
            _ServiceSystem.Size = new System.Drawing.Size(96, 17);
            _ServiceSystem.TabIndex = 3;
            _ServiceSystem.Text = "Case Sensitive";
            _ServiceSystem.UseVisualStyleBackColor = true;
            // 
            // FormPowerRename
            // 
            AcceptButton = _IteratorSystem;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = m_DicSystem;
            ClientSize = new System.Drawing.Size(480, 489);
            Controls.Add(_IteratorSystem);
            Controls.Add(m_DicSystem);
            Controls.Add(descriptorSystem);
            Controls.Add(_AlgoSystem);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Name = "FormPowerRename";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Rename";
            // Load runs PatchState when the form is first shown.
            Load += new System.EventHandler(PatchState);
            _AlgoSystem.ResumeLayout(false);
            _AlgoSystem.PerformLayout();
            m_FieldSystem.ResumeLayout(false);
            m_FieldSystem.PerformLayout();
            ResumeLayout(false);

        }


    }
}
