/*
 * Shows a cloud file's properties in a dialog and lets the user rename it. The constructor
 * localizes the captions, makes the info boxes read-only and fills the General tab from the file
 * object. A background worker fetches the raw detail dictionary, which is flattened into the
 * Details list when the worker finishes; that tab is removed if nothing comes back. Extra tabs
 * supplied by the item are appended, and an optional page id selects one of them. OK saves each
 * extra page in tab order, stopping at the first failure, then renames the file through its
 * account manager if the name text changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CloudClient;
using CloudClient.Export;
using CloudClient.Model;
using Localization2;


namespace CloudClient.Forms
{
    internal class FormFileProperties : Form
    {
        #region Private members

        /// <summary>
        /// The file being shown; assigned in the constructor before anything reads its name, dates,
        /// size or provider.
        /// </summary>
        private ICloudFile attributeTemplate;
        /// <summary>
        /// Page id of an extra tab to select on open; null or empty leaves the first tab selected.
        /// </summary>
        private String _ExpressionTemplate;

        /// <summary>
        /// Container that owns components created with it, such as the details context menu;
        /// disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer m_ListenerTemplate;
        private System.Windows.Forms.Button errorTemplate;
        private System.Windows.Forms.TabControl dispatcherTemplate;
        private System.Windows.Forms.TabPage _AnnotationTemplate;
        private System.Windows.Forms.TabPage m_BaseTemplate;
        private System.Windows.Forms.FlowLayoutPanel m_InterpreterTemplate;
        private System.Windows.Forms.TableLayoutPanel m_CandidateTemplate;
        private System.Windows.Forms.PictureBox classTemplate;
        private System.Windows.Forms.TextBox valueTemplate;
        private System.Windows.Forms.TableLayoutPanel wrapperTemplate;
        private System.Windows.Forms.Label _DefinitionTemplate;
        private System.Windows.Forms.TextBox m_RoleTemplate;
        private System.Windows.Forms.Label recordTemplate;
        private System.Windows.Forms.TextBox _BridgeTemplate;
        private System.Windows.Forms.TableLayoutPanel ruleTemplate;
        private System.Windows.Forms.Label _InterceptorTemplate;
        private System.Windows.Forms.TextBox parameterTemplate;
        private System.Windows.Forms.Label registryTemplate;
        private System.Windows.Forms.TextBox m_WatcherTemplate;
        private System.Windows.Forms.TableLayoutPanel _InstanceTemplate;
        private System.Windows.Forms.Label _DatabaseTemplate;
        private System.Windows.Forms.TextBox singletonTemplate;
        private System.Windows.Forms.Label m_TokenizerTemplate;
        private System.Windows.Forms.TextBox advisorTemplate;
        private System.Windows.Forms.ListView _IdentifierTemplate;
        private System.Windows.Forms.ColumnHeader objectTemplate;
        private System.Windows.Forms.ColumnHeader _ParamsTemplate;
        /// <summary>
        /// Loads the detail dictionary off the UI thread; ListList does the work and PublishList
        /// handles the result.
        /// </summary>
        private System.ComponentModel.BackgroundWorker refTemplate;
        private System.Windows.Forms.Label _MethodTemplate;
        private System.Windows.Forms.Label m_CollectionTemplate;
        private System.Windows.Forms.Label m_SchemaTemplate;
        private System.Windows.Forms.Button strategyTemplate;
        private System.Windows.Forms.Label m_PredicateTemplate;
        private System.Windows.Forms.Label _CodeTemplate;
        private System.Windows.Forms.TextBox _TemplateTemplate;
        private System.Windows.Forms.TextBox m_SystemTemplate;
        private System.Windows.Forms.Label m_RequestTemplate;
        private System.Windows.Forms.TextBox _ClientTemplate;
        private System.Windows.Forms.ContextMenuStrip m_ImporterTemplate;
        private System.Windows.Forms.ToolStripMenuItem m_ThreadTemplate;


        #endregion

        #region Constructor
        /// <summary>
        /// cfg is an optional PropertiesPage id, compared with each extra tab's PageId at the end
        /// of FlushList.
        /// </summary>
        public FormFileProperties(ICloudFile instance, String cfg = null)
        {
            InitializeComponent();


            _ExpressionTemplate = cfg;

            InvokeList();

            // Must be set before the Icon line and FlushList, which both dereference it;
            // InvokeList above only touches captions.
            attributeTemplate = instance;

            Utils.FormatReadOnlyTextBox(singletonTemplate);

            Utils.FormatReadOnlyTextBox(_BridgeTemplate);

            Utils.FormatReadOnlyTextBox(parameterTemplate);

            Utils.FormatReadOnlyTextBox(advisorTemplate);

            Utils.FormatReadOnlyTextBox(m_WatcherTemplate);

            Utils.FormatReadOnlyTextBox(m_RoleTemplate);

            Utils.FormatReadOnlyTextBox(_TemplateTemplate);

            Utils.FormatReadOnlyTextBox(m_SystemTemplate);

            Utils.FormatReadOnlyTextBox(_ClientTemplate);

            // The small icon is cloned and cast with "as", so a clone that is not an Icon leaves
            // the form with a null Icon.
            Icon = IconProvider.GetInstance().GetIcon(attributeTemplate.Name, IconSize.Small).Clone() as Icon;

            FlushList();
        }

        /// <summary>
        /// Replaces the designer's placeholder captions with translated text; most labels get a
        /// trailing colon.
        /// </summary>
        private void InvokeList()
        {
            errorTemplate.Text = Localizer.GetInstance().Translate("OK");
            m_TokenizerTemplate.Text = Localizer.GetInstance().Translate("CREATED") + ":";
            _DefinitionTemplate.Text = Localizer.GetInstance().Translate("DESCRIPTION") + ":";
            registryTemplate.Text = Localizer.GetInstance().Translate("PATH") + ":";
            _DatabaseTemplate.Text = Localizer.GetInstance().Translate("MODIFIED") + ":";
            _InterceptorTemplate.Text = Localizer.GetInstance().Translate("SIZE") + ":";
            recordTemplate.Text = Localizer.GetInstance().Translate("TYPE") + ":";
            _AnnotationTemplate.Text = Localizer.GetInstance().Translate("GENERAL");
            m_BaseTemplate.Text = Localizer.GetInstance().Translate("DETAILS");
            _IdentifierTemplate.Columns[0].Text = Localizer.GetInstance().Translate("PROPERTY");
            _IdentifierTemplate.Columns[1].Text = Localizer.GetInstance().Translate("VALUE");
            strategyTemplate.Text = Localizer.GetInstance().Translate("CANCEL");
            m_PredicateTemplate.Text = Localizer.GetInstance().Translate("ACCOUNT");
            _CodeTemplate.Text = Localizer.GetInstance().Translate("CLOUD");
        }

        /// <summary>
        /// Turns one detail value into display text: null gives "", an ArrayList joins its non-null
        /// elements recursively with a space after each, and anything else uses ToString. Example:
        /// ArrayList {"a", 3, null} gives "a 3 ", trailing space included.
        /// </summary>
        private String ChangeList(object first)
        {
            if (first == null)
            {
                return "";
            }

            if (first is ArrayList)
            {
                ArrayList list = first as ArrayList;

                String value = "";

                foreach (object next in list)
                {
                    if (next != null)
                    {
                        value += ChangeList(next) + " ";
                    }
                }

                return value;
            }

            return first.ToString();
        }

        /// <summary>
        /// Adds one list row per leaf value. Nested dictionaries get no row of their own; their
        /// keys are prefixed with the parent path and "/". Example: {"image": {"width": 640}} gives
        /// the row "image/width" | "640". Null values are skipped, and a null or empty dictionary
        /// adds nothing.
        /// </summary>
        private void MapList(Dictionary<string, object> instance, String counter = "")
        {
            if (instance != null)
            {
                if (instance.Count > 0)
                {
                    foreach (KeyValuePair<string, object> item in instance)
                    {
                        if (item.Value != null)
                        {
                            if (item.Value is Dictionary<string, object>)
                            {
                                Dictionary<string, object> meta = item.Value as Dictionary<string, object>;

                                MapList(meta, !string.IsNullOrEmpty(counter) ? counter + "/" + item.Key : item.Key);
                            }
                            else
                            {
                                string value = ChangeList(item.Value);

                                // Matches the key alone, so a "duration" at any nesting depth is
                                // converted; values that do not parse as an int are shown
                                // unchanged.
                                if (item.Key == "duration")
                                {
                                    int time = 0;

                                    if (int.TryParse(value, out time))
                                    {
                                        // The number is read as milliseconds: 90500 becomes
                                        // 00:01:30. Because it is printed as a time of day, the
                                        // hours field covers only the part below 24 hours.
                                        TimeSpan timespan = new TimeSpan(0, 0, 0, 0, time);

                                        value = new DateTime(timespan.Ticks).ToString("HH:mm:ss");
                                    }
                                }

                                // Column 0 holds the key path and column 1 the value; DeleteList
                                // copies exactly these two.
                                ListViewItem iteminst = new ListViewItem(new string[] { !string.IsNullOrEmpty(counter) ? counter + "/" + item.Key : item.Key, value });

                                _IdentifierTemplate.Items.Add(iteminst);
                            }
                        }
                    }
                }
            }
        }

        private void FlushList()
        {
            Text = Localizer.GetInstance().Translate("PROPERTIES") + ": " + attributeTemplate.Name;

            errorTemplate.Text = Localizer.GetInstance().Translate("OK");

            valueTemplate.Text = attributeTemplate.Name;

            classTemplate.Image = IconProvider.GetInstance().GetIcon(attributeTemplate.Name, IconSize.Large).ToBitmap();

            // Both dates are converted to local time and shown in the current culture's full
            // date/time pattern ("F").
            singletonTemplate.Text = attributeTemplate.CreatedTime.ToLocalTime().ToString("F");

            _BridgeTemplate.Text = attributeTemplate.Name;

            parameterTemplate.Text = attributeTemplate.FullPath;

            advisorTemplate.Text = attributeTemplate.UpdatedTime.ToLocalTime().ToString("F");

            // Shows the formatted size followed by the exact byte count with group separators,
            // such as "(1,536 bytes)" for 1536 in an English culture.
            m_WatcherTemplate.Text = AppInfo.FormatSize(attributeTemplate.Size) + " (" + attributeTemplate.Size.ToString("N0") + " bytes)";

            m_RoleTemplate.Text = IconProvider.GetInstance().GetAssociatedType(attributeTemplate.Name);

            _TemplateTemplate.Text = attributeTemplate.CloudProvider.Name;

            // May be null; the account box is then left empty below.
            AirExplorer.Core.AccountManager info = AirExplorer.Core.Kernel.Instance.GetManager(attributeTemplate);
            List<HashEnum> hashes = attributeTemplate.CloudProvider.SupportedHashes;

            string hash = "";

            if (hashes.Count > 0)
            {
                // Only the first hash kind the storage service lists is used; if no value comes
                // back for it, the hash row stays hidden.
                hash = attributeTemplate.GetHash(hashes[0])?.Value;
            }

            // The hash may be null here, which leaves the box empty; visibility below hides it in
            // that case.
            _ClientTemplate.Text = hash;

            bool notNull = !String.IsNullOrEmpty(hash);

            m_RequestTemplate.Visible = notNull;
            _ClientTemplate.Visible = notNull;

            if (notNull)
            {
                // The label names the hash kind by its enum name, only when a value was found.
                m_RequestTemplate.Text = "Hash (" + hashes[0].ToString() + "):";
            }

            if (info != null)
            {
                m_SystemTemplate.Text = info.Account.DisplayName;
            }

            // Started once from the constructor; the detail fetch runs while the rest of the form
            // is built, and PublishList fills the Details tab when it completes.
            refTemplate.RunWorkerAsync();

            // Extra tabs go after the two built-in tabs, so the preselection loop below can find
            // them.
            TestList(attributeTemplate);

            if (!String.IsNullOrEmpty(_ExpressionTemplate))
            {
                foreach (TabPage item in dispatcherTemplate.TabPages)
                {
                    if (item.Tag != null && item.Tag is PropertiesPage && (item.Tag as PropertiesPage).PageId == _ExpressionTemplate)
                    {
                        dispatcherTemplate.SelectedTab = item;

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// OK handler, also reached with Enter because this button is the form's AcceptButton.
        /// </summary>
        private void AddList(object i, EventArgs token)
        {
            foreach (TabPage tab in dispatcherTemplate.TabPages)
            {
                // Only the tabs added by TestList carry a Tag; the General and Details tabs are
                // skipped.
                if (tab.Tag != null)
                {
                    CloudResult result = (tab.Tag as PropertiesPage).SavePage();

                    // On a failed save the message shows the result info and the dialog stays
                    // open; pages saved earlier in the loop are not rolled back.
                    if (!(bool)result)
                    {
                        MessageBox.Show("Error saving properties: " + result.ResultInfo, AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                        return;
                    }
                }
            }

            // An empty or unchanged name skips the rename.
            if (valueTemplate.Text.Length > 0 && valueTemplate.Text != attributeTemplate.Name)
            {
                AirExplorer.Core.AccountManager info = AirExplorer.Core.Kernel.Instance.GetManager(attributeTemplate);

                if (info != null)
                {
                    // With no account manager the rename is skipped without a message and the
                    // dialog still closes.
                    info.RenameItem(attributeTemplate, valueTemplate.Text);
                }
            }

            Close();
        }

        /// <summary>
        /// Runs on the worker thread, so it only calls GetDetails and touches no controls. A thrown
        /// exception is logged and the result stays null.
        /// </summary>
        private void ListList(object value, DoWorkEventArgs vis)
        {
            Dictionary<string, object> instname = null;

            try
            {
                instname = attributeTemplate.GetDetails();
            }
            catch (Exception exrol)
            {
                Log.Instance.DoLog(Log.LogImportance.Normal, "Can not get file details " + attributeTemplate.Name + ", error: " + exrol.Message);
            }

            vis.Result = instname;
        }

        /// <summary>
        /// A null or empty dictionary removes the Details tab. A dictionary whose values are all
        /// null or empty nested dictionaries keeps the tab with no rows.
        /// </summary>
        private void PublishList(object res, RunWorkerCompletedEventArgs result)
        {
            Dictionary<string, object> lst = result.Result as Dictionary<string, object>;

            MapList(lst);

            if (lst == null || lst.Count == 0)
            {
                dispatcherTemplate.TabPages.Remove(m_BaseTemplate);
            }
        }

        /// <summary>
        /// Each page's UserControl fills a new tab, and the tab's Tag keeps the page for saving in
        /// AddList and for the preselection in FlushList. A null page list adds no tabs.
        /// </summary>
        private void TestList(ICloudItem item)
        {
            List<PropertiesPage> tabs = item.GetPropertiesPages();

            if (tabs == null)
            {
                return;
            }

            foreach (PropertiesPage tab in tabs)
            {
                TabPage tabPage = new TabPage(tab.PageName)
                {
                    Tag = tab,
                    BackColor = Color.Transparent,
                    UseVisualStyleBackColor = true
                };

                tabPage.Controls.Add(tab.UserControl);

                tab.UserControl.Dock = DockStyle.Fill;

                dispatcherTemplate.TabPages.Add(tabPage);
            }
        }

        /// <summary>
        /// Cancel closes without saving any page or renaming; Escape reaches it through
        /// CancelButton.
        /// </summary>
        private void FillList(object ident, EventArgs pred)
        {
            Close();
        }

        /// <summary>
        /// The context menu is enabled only while at least one row is selected.
        /// </summary>
        private void ViewList(object res, System.ComponentModel.CancelEventArgs col)
        {
            m_ImporterTemplate.Enabled = _IdentifierTemplate.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Copies the selected rows as tab-separated lines joined by Environment.NewLine, with no
        /// trailing newline, such as "image/width\t640". With nothing selected the clipboard is
        /// left unchanged.
        /// </summary>
        private void DeleteList(object last, EventArgs map)
        {
            string text = "";

            bool first = true;

            foreach (object item in _IdentifierTemplate.SelectedItems)
            {
                if (!first)
                {
                    text += Environment.NewLine;
                }

                text += (item as ListViewItem).Text + "\t" + (item as ListViewItem).SubItems[1].Text;

                first = false;
            }

            if (!String.IsNullOrEmpty(text))
            {
                Clipboard.SetText(text);
            }
        }

        /// <summary>
        /// Disposes the component container only on explicit disposal, then lets the base form
        /// dispose its controls.
        /// </summary>
        protected override void Dispose(bool isspec)
        {
            if (isspec && m_ListenerTemplate != null)
            {
                m_ListenerTemplate.Dispose();
            }

            base.Dispose(isspec);
        }
        #endregion

        #region Auto-generated Methods
        /// <summary>
        /// Builds and lays out the controls and wires the button, menu and worker events. The
        /// captions set here are overwritten by InvokeList and FlushList.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_ListenerTemplate = new System.ComponentModel.Container();
            this.errorTemplate = new System.Windows.Forms.Button();
            this.dispatcherTemplate = new System.Windows.Forms.TabControl();
            this._AnnotationTemplate = new System.Windows.Forms.TabPage();
            this.m_InterpreterTemplate = new System.Windows.Forms.FlowLayoutPanel();
            this.m_CandidateTemplate = new System.Windows.Forms.TableLayoutPanel();
            this.classTemplate = new System.Windows.Forms.PictureBox();
            this.valueTemplate = new System.Windows.Forms.TextBox();
            this._MethodTemplate = new System.Windows.Forms.Label();
            this.wrapperTemplate = new System.Windows.Forms.TableLayoutPanel();
            this.m_PredicateTemplate = new System.Windows.Forms.Label();
            this._DefinitionTemplate = new System.Windows.Forms.Label();
            this.m_RoleTemplate = new System.Windows.Forms.TextBox();
            this.recordTemplate = new System.Windows.Forms.Label();
            this._BridgeTemplate = new System.Windows.Forms.TextBox();
            this._CodeTemplate = new System.Windows.Forms.Label();
            this._TemplateTemplate = new System.Windows.Forms.TextBox();
            this.m_SystemTemplate = new System.Windows.Forms.TextBox();
            this.m_CollectionTemplate = new System.Windows.Forms.Label();
            this.ruleTemplate = new System.Windows.Forms.TableLayoutPanel();
            this._InterceptorTemplate = new System.Windows.Forms.Label();
            this.parameterTemplate = new System.Windows.Forms.TextBox();
            this.registryTemplate = new System.Windows.Forms.Label();
            this.m_WatcherTemplate = new System.Windows.Forms.TextBox();
            this.m_SchemaTemplate = new System.Windows.Forms.Label();
            this._InstanceTemplate = new System.Windows.Forms.TableLayoutPanel();
            this.m_RequestTemplate = new System.Windows.Forms.Label();
            this._DatabaseTemplate = new System.Windows.Forms.Label();
            this.singletonTemplate = new System.Windows.Forms.TextBox();
            this.m_TokenizerTemplate = new System.Windows.Forms.Label();
            this.advisorTemplate = new System.Windows.Forms.TextBox();
            this._ClientTemplate = new System.Windows.Forms.TextBox();
            this.m_BaseTemplate = new System.Windows.Forms.TabPage();
            this._IdentifierTemplate = new System.Windows.Forms.ListView();
            this.objectTemplate = new System.Windows.Forms.ColumnHeader();
            this._ParamsTemplate = new System.Windows.Forms.ColumnHeader();
            this.m_ImporterTemplate = new System.Windows.Forms.ContextMenuStrip(this.m_ListenerTemplate);
            this.m_ThreadTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.refTemplate = new System.ComponentModel.BackgroundWorker();
            this.strategyTemplate = new System.Windows.Forms.Button();
            this.dispatcherTemplate.SuspendLayout();
            this._AnnotationTemplate.SuspendLayout();
            this.m_InterpreterTemplate.SuspendLayout();
            this.m_CandidateTemplate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.classTemplate)).BeginInit();
            this.wrapperTemplate.SuspendLayout();
            this.ruleTemplate.SuspendLayout();
            this._InstanceTemplate.SuspendLayout();
            this.m_BaseTemplate.SuspendLayout();
            this.m_ImporterTemplate.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.errorTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.errorTemplate.Location = new System.Drawing.Point(212, 447);
            this.errorTemplate.Name = "buttonOK";
            this.errorTemplate.Size = new System.Drawing.Size(75, 23);
            this.errorTemplate.TabIndex = 1;
            this.errorTemplate.Text = "button1";
            this.errorTemplate.UseVisualStyleBackColor = true;
            this.errorTemplate.Click += new System.EventHandler(this.AddList);
            // 
            // tabControl1
            // 
            this.dispatcherTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dispatcherTemplate.Controls.Add(this._AnnotationTemplate);
            this.dispatcherTemplate.Controls.Add(this.m_BaseTemplate);
            this.dispatcherTemplate.Location = new System.Drawing.Point(4, 4);
            this.dispatcherTemplate.Name = "tabControl1";
            this.dispatcherTemplate.SelectedIndex = 0;
            this.dispatcherTemplate.Size = new System.Drawing.Size(368, 437);
            this.dispatcherTemplate.TabIndex = 0;
            // 
            // tabPage1
            // 
            this._AnnotationTemplate.Controls.Add(this.m_InterpreterTemplate);
            this._AnnotationTemplate.Location = new System.Drawing.Point(4, 22);
            this._AnnotationTemplate.Name = "tabPage1";
            this._AnnotationTemplate.Padding = new System.Windows.Forms.Padding(3);
            this._AnnotationTemplate.Size = new System.Drawing.Size(360, 411);
            this._AnnotationTemplate.TabIndex = 0;
            this._AnnotationTemplate.Text = "General";
            this._AnnotationTemplate.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanel1
            // 
            this.m_InterpreterTemplate.Controls.Add(this.m_CandidateTemplate);
            this.m_InterpreterTemplate.Controls.Add(this._MethodTemplate);
            this.m_InterpreterTemplate.Controls.Add(this.wrapperTemplate);
            this.m_InterpreterTemplate.Controls.Add(this.m_CollectionTemplate);
            this.m_InterpreterTemplate.Controls.Add(this.ruleTemplate);
            this.m_InterpreterTemplate.Controls.Add(this.m_SchemaTemplate);
            this.m_InterpreterTemplate.Controls.Add(this._InstanceTemplate);
            this.m_InterpreterTemplate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_InterpreterTemplate.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.m_InterpreterTemplate.Location = new System.Drawing.Point(3, 3);
            this.m_InterpreterTemplate.Name = "flowLayoutPanel1";
            this.m_InterpreterTemplate.Size = new System.Drawing.Size(354, 405);
            this.m_InterpreterTemplate.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.m_CandidateTemplate.AutoSize = true;
            this.m_CandidateTemplate.ColumnCount = 2;
            this.m_CandidateTemplate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_CandidateTemplate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_CandidateTemplate.Controls.Add(this.classTemplate, 0, 0);
            this.m_CandidateTemplate.Controls.Add(this.valueTemplate, 1, 0);
            this.m_CandidateTemplate.Location = new System.Drawing.Point(3, 3);
            this.m_CandidateTemplate.Name = "tableLayoutPanel1";
            this.m_CandidateTemplate.RowCount = 1;
            this.m_CandidateTemplate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.m_CandidateTemplate.Size = new System.Drawing.Size(348, 54);
            this.m_CandidateTemplate.TabIndex = 0;
            // 
            // pictureBoxIcon
            // 
            this.classTemplate.Location = new System.Drawing.Point(3, 3);
            this.classTemplate.Name = "pictureBoxIcon";
            this.classTemplate.Size = new System.Drawing.Size(48, 48);
            this.classTemplate.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.classTemplate.TabIndex = 0;
            this.classTemplate.TabStop = false;
            // 
            // textBoxFileName
            // 
            this.valueTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.valueTemplate.Location = new System.Drawing.Point(57, 15);
            this.valueTemplate.Margin = new System.Windows.Forms.Padding(3, 15, 3, 3);
            this.valueTemplate.Name = "textBoxFileName";
            this.valueTemplate.Size = new System.Drawing.Size(288, 20);
            this.valueTemplate.TabIndex = 0;
            // 
            // label1
            // 
            this._MethodTemplate.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._MethodTemplate.Location = new System.Drawing.Point(7, 70);
            this._MethodTemplate.Margin = new System.Windows.Forms.Padding(7, 10, 3, 10);
            this._MethodTemplate.Name = "label1";
            this._MethodTemplate.Size = new System.Drawing.Size(343, 1);
            this._MethodTemplate.TabIndex = 1;
            // 
            // tableLayoutPanel2
            // 
            this.wrapperTemplate.AutoSize = true;
            this.wrapperTemplate.ColumnCount = 2;
            this.wrapperTemplate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.wrapperTemplate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.wrapperTemplate.Controls.Add(this.m_PredicateTemplate, 0, 3);
            this.wrapperTemplate.Controls.Add(this._DefinitionTemplate, 0, 1);
            this.wrapperTemplate.Controls.Add(this.m_RoleTemplate, 1, 0);
            this.wrapperTemplate.Controls.Add(this.recordTemplate, 0, 0);
            this.wrapperTemplate.Controls.Add(this._BridgeTemplate, 1, 1);
            this.wrapperTemplate.Controls.Add(this._CodeTemplate, 0, 2);
            this.wrapperTemplate.Controls.Add(this._TemplateTemplate, 1, 2);
            this.wrapperTemplate.Controls.Add(this.m_SystemTemplate, 1, 3);
            this.wrapperTemplate.Location = new System.Drawing.Point(3, 84);
            this.wrapperTemplate.Name = "tableLayoutPanel2";
            this.wrapperTemplate.RowCount = 4;
            this.wrapperTemplate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.wrapperTemplate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.wrapperTemplate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.wrapperTemplate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.wrapperTemplate.Size = new System.Drawing.Size(348, 79);
            this.wrapperTemplate.TabIndex = 2;
            // 
            // labelAccount
            // 
            this.m_PredicateTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.m_PredicateTemplate.AutoSize = true;
            this.m_PredicateTemplate.Location = new System.Drawing.Point(3, 59);
            this.m_PredicateTemplate.Name = "labelAccount";
            this.m_PredicateTemplate.Size = new System.Drawing.Size(50, 20);
            this.m_PredicateTemplate.TabIndex = 6;
            this.m_PredicateTemplate.Text = "Account:";
            this.m_PredicateTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelDescription
            // 
            this._DefinitionTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this._DefinitionTemplate.AutoSize = true;
            this._DefinitionTemplate.Location = new System.Drawing.Point(3, 19);
            this._DefinitionTemplate.Name = "labelDescription";
            this._DefinitionTemplate.Size = new System.Drawing.Size(63, 20);
            this._DefinitionTemplate.TabIndex = 2;
            this._DefinitionTemplate.Text = "Description:";
            this._DefinitionTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxType
            // 
            this.m_RoleTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.m_RoleTemplate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_RoleTemplate.Location = new System.Drawing.Point(72, 3);
            this.m_RoleTemplate.Name = "textBoxType";
            this.m_RoleTemplate.ReadOnly = true;
            this.m_RoleTemplate.Size = new System.Drawing.Size(273, 13);
            this.m_RoleTemplate.TabIndex = 1;
            // 
            // labelType
            // 
            this.recordTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.recordTemplate.AutoSize = true;
            this.recordTemplate.Location = new System.Drawing.Point(3, 0);
            this.recordTemplate.Name = "labelType";
            this.recordTemplate.Size = new System.Drawing.Size(62, 19);
            this.recordTemplate.TabIndex = 0;
            this.recordTemplate.Text = "Type of file:";
            this.recordTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxDescription
            // 
            this._BridgeTemplate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._BridgeTemplate.Location = new System.Drawing.Point(72, 22);
            this._BridgeTemplate.Name = "textBoxDescription";
            this._BridgeTemplate.ReadOnly = true;
            this._BridgeTemplate.Size = new System.Drawing.Size(273, 13);
            this._BridgeTemplate.TabIndex = 3;
            // 
            // labelCloud
            // 
            this._CodeTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this._CodeTemplate.AutoSize = true;
            this._CodeTemplate.Location = new System.Drawing.Point(3, 39);
            this._CodeTemplate.Name = "labelCloud";
            this._CodeTemplate.Size = new System.Drawing.Size(37, 20);
            this._CodeTemplate.TabIndex = 4;
            this._CodeTemplate.Text = "Cloud:";
            this._CodeTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxCloud
            // 
            this._TemplateTemplate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._TemplateTemplate.Location = new System.Drawing.Point(72, 42);
            this._TemplateTemplate.Name = "textBoxCloud";
            this._TemplateTemplate.ReadOnly = true;
            this._TemplateTemplate.Size = new System.Drawing.Size(273, 13);
            this._TemplateTemplate.TabIndex = 5;
            // 
            // textBoxAccount
            // 
            this.m_SystemTemplate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_SystemTemplate.Location = new System.Drawing.Point(72, 62);
            this.m_SystemTemplate.Name = "textBoxAccount";
            this.m_SystemTemplate.ReadOnly = true;
            this.m_SystemTemplate.Size = new System.Drawing.Size(273, 13);
            this.m_SystemTemplate.TabIndex = 7;
            // 
            // label2
            // 
            this.m_CollectionTemplate.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_CollectionTemplate.Location = new System.Drawing.Point(7, 176);
            this.m_CollectionTemplate.Margin = new System.Windows.Forms.Padding(7, 10, 3, 10);
            this.m_CollectionTemplate.Name = "label2";
            this.m_CollectionTemplate.Size = new System.Drawing.Size(343, 1);
            this.m_CollectionTemplate.TabIndex = 3;
            // 
            // tableLayoutPanel3
            // 
            this.ruleTemplate.AutoSize = true;
            this.ruleTemplate.ColumnCount = 2;
            this.ruleTemplate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.ruleTemplate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.ruleTemplate.Controls.Add(this._InterceptorTemplate, 0, 1);
            this.ruleTemplate.Controls.Add(this.parameterTemplate, 1, 0);
            this.ruleTemplate.Controls.Add(this.registryTemplate, 0, 0);
            this.ruleTemplate.Controls.Add(this.m_WatcherTemplate, 1, 1);
            this.ruleTemplate.Location = new System.Drawing.Point(3, 190);
            this.ruleTemplate.Name = "tableLayoutPanel3";
            this.ruleTemplate.RowCount = 2;
            this.ruleTemplate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.ruleTemplate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.ruleTemplate.Size = new System.Drawing.Size(336, 39);
            this.ruleTemplate.TabIndex = 4;
            // 
            // labelSize
            // 
            this._InterceptorTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this._InterceptorTemplate.AutoSize = true;
            this._InterceptorTemplate.Location = new System.Drawing.Point(3, 19);
            this._InterceptorTemplate.Name = "labelSize";
            this._InterceptorTemplate.Size = new System.Drawing.Size(30, 20);
            this._InterceptorTemplate.TabIndex = 2;
            this._InterceptorTemplate.Text = "Size:";
            this._InterceptorTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxLocation
            // 
            this.parameterTemplate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.parameterTemplate.Location = new System.Drawing.Point(60, 3);
            this.parameterTemplate.Name = "textBoxLocation";
            this.parameterTemplate.ReadOnly = true;
            this.parameterTemplate.Size = new System.Drawing.Size(273, 13);
            this.parameterTemplate.TabIndex = 1;
            // 
            // labelLocation
            // 
            this.registryTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.registryTemplate.AutoSize = true;
            this.registryTemplate.Location = new System.Drawing.Point(3, 0);
            this.registryTemplate.Name = "labelLocation";
            this.registryTemplate.Size = new System.Drawing.Size(51, 19);
            this.registryTemplate.TabIndex = 0;
            this.registryTemplate.Text = "Location:";
            this.registryTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxSize
            // 
            this.m_WatcherTemplate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_WatcherTemplate.Location = new System.Drawing.Point(60, 22);
            this.m_WatcherTemplate.Name = "textBoxSize";
            this.m_WatcherTemplate.ReadOnly = true;
            this.m_WatcherTemplate.Size = new System.Drawing.Size(273, 13);
            this.m_WatcherTemplate.TabIndex = 3;
            // 
            // label3
            // 
            this.m_SchemaTemplate.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_SchemaTemplate.Location = new System.Drawing.Point(7, 242);
            this.m_SchemaTemplate.Margin = new System.Windows.Forms.Padding(7, 10, 3, 10);
            this.m_SchemaTemplate.Name = "label3";
            this.m_SchemaTemplate.Size = new System.Drawing.Size(343, 1);
            this.m_SchemaTemplate.TabIndex = 5;
            // 
            // tableLayoutPanel4
            // 
            this._InstanceTemplate.AutoSize = true;
            this._InstanceTemplate.ColumnCount = 2;
            this._InstanceTemplate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this._InstanceTemplate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._InstanceTemplate.Controls.Add(this.m_RequestTemplate, 0, 2);
            this._InstanceTemplate.Controls.Add(this._DatabaseTemplate, 0, 1);
            this._InstanceTemplate.Controls.Add(this.singletonTemplate, 1, 0);
            this._InstanceTemplate.Controls.Add(this.m_TokenizerTemplate, 0, 0);
            this._InstanceTemplate.Controls.Add(this.advisorTemplate, 1, 1);
            this._InstanceTemplate.Controls.Add(this._ClientTemplate, 1, 2);
            this._InstanceTemplate.Location = new System.Drawing.Point(3, 256);
            this._InstanceTemplate.Name = "tableLayoutPanel4";
            this._InstanceTemplate.RowCount = 3;
            this._InstanceTemplate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this._InstanceTemplate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this._InstanceTemplate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this._InstanceTemplate.Size = new System.Drawing.Size(335, 59);
            this._InstanceTemplate.TabIndex = 6;
            // 
            // labelHash
            // 
            this.m_RequestTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.m_RequestTemplate.AutoSize = true;
            this.m_RequestTemplate.Location = new System.Drawing.Point(3, 39);
            this.m_RequestTemplate.Name = "labelHash";
            this.m_RequestTemplate.Size = new System.Drawing.Size(35, 20);
            this.m_RequestTemplate.TabIndex = 4;
            this.m_RequestTemplate.Text = "Hash:";
            this.m_RequestTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelModified
            // 
            this._DatabaseTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this._DatabaseTemplate.AutoSize = true;
            this._DatabaseTemplate.Location = new System.Drawing.Point(3, 19);
            this._DatabaseTemplate.Name = "labelModified";
            this._DatabaseTemplate.Size = new System.Drawing.Size(50, 20);
            this._DatabaseTemplate.TabIndex = 2;
            this._DatabaseTemplate.Text = "Modified:";
            this._DatabaseTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxCreated
            // 
            this.singletonTemplate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.singletonTemplate.Location = new System.Drawing.Point(59, 3);
            this.singletonTemplate.Name = "textBoxCreated";
            this.singletonTemplate.ReadOnly = true;
            this.singletonTemplate.Size = new System.Drawing.Size(273, 13);
            this.singletonTemplate.TabIndex = 1;
            // 
            // labelCreated
            // 
            this.m_TokenizerTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.m_TokenizerTemplate.AutoSize = true;
            this.m_TokenizerTemplate.Location = new System.Drawing.Point(3, 0);
            this.m_TokenizerTemplate.Name = "labelCreated";
            this.m_TokenizerTemplate.Size = new System.Drawing.Size(47, 19);
            this.m_TokenizerTemplate.TabIndex = 0;
            this.m_TokenizerTemplate.Text = "Created:";
            this.m_TokenizerTemplate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxModified
            // 
            this.advisorTemplate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.advisorTemplate.Location = new System.Drawing.Point(59, 22);
            this.advisorTemplate.Name = "textBoxModified";
            this.advisorTemplate.ReadOnly = true;
            this.advisorTemplate.Size = new System.Drawing.Size(273, 13);
            this.advisorTemplate.TabIndex = 3;
            // 
            // textBoxHash
            // 
            this._ClientTemplate.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._ClientTemplate.Location = new System.Drawing.Point(59, 42);
            this._ClientTemplate.Name = "textBoxHash";
            this._ClientTemplate.ReadOnly = true;
            this._ClientTemplate.Size = new System.Drawing.Size(273, 13);
            this._ClientTemplate.TabIndex = 5;
            // 
            // tabPage2
            // 
            this.m_BaseTemplate.Controls.Add(this._IdentifierTemplate);
            this.m_BaseTemplate.Location = new System.Drawing.Point(4, 22);
            this.m_BaseTemplate.Name = "tabPage2";
            this.m_BaseTemplate.Padding = new System.Windows.Forms.Padding(3);
            this.m_BaseTemplate.Size = new System.Drawing.Size(360, 411);
            this.m_BaseTemplate.TabIndex = 1;
            this.m_BaseTemplate.Text = "Details";
            this.m_BaseTemplate.UseVisualStyleBackColor = true;
            // 
            // listView1
            // 
            this._IdentifierTemplate.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.objectTemplate,
            this._ParamsTemplate});
            this._IdentifierTemplate.ContextMenuStrip = this.m_ImporterTemplate;
            this._IdentifierTemplate.FullRowSelect = true;
            this._IdentifierTemplate.Location = new System.Drawing.Point(6, 6);
            this._IdentifierTemplate.Name = "listView1";
            this._IdentifierTemplate.Size = new System.Drawing.Size(348, 399);
            this._IdentifierTemplate.TabIndex = 0;
            this._IdentifierTemplate.UseCompatibleStateImageBehavior = false;
            this._IdentifierTemplate.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.objectTemplate.Text = "Property";
            this.objectTemplate.Width = 105;
            // 
            // columnHeader2
            // 
            this._ParamsTemplate.Text = "Value";
            this._ParamsTemplate.Width = 236;
            // 
            // contextMenuDetailsList
            // 
            this.m_ImporterTemplate.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_ThreadTemplate});
            this.m_ImporterTemplate.Name = "contextMenuDetailsList";
            this.m_ImporterTemplate.Size = new System.Drawing.Size(181, 48);
            this.m_ImporterTemplate.Opening += new System.ComponentModel.CancelEventHandler(this.ViewList);
            // 
            // copyToolStripMenuItem
            // 
            this.m_ThreadTemplate.Name = "copyToolStripMenuItem";
            this.m_ThreadTemplate.Size = new System.Drawing.Size(180, 22);
            this.m_ThreadTemplate.Text = "Copy";
            this.m_ThreadTemplate.Click += new System.EventHandler(this.DeleteList);
            // 
            // backgroundWorkerLoad
            // 
            this.refTemplate.DoWork += new System.ComponentModel.DoWorkEventHandler(this.ListList);
            this.refTemplate.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.PublishList);
            // 
            // buttonCancel
            // 
            this.strategyTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.strategyTemplate.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.strategyTemplate.Location = new System.Drawing.Point(293, 447);
            this.strategyTemplate.Name = "buttonCancel";
            this.strategyTemplate.Size = new System.Drawing.Size(75, 23);
            this.strategyTemplate.TabIndex = 2;
            this.strategyTemplate.Text = "button1";
            this.strategyTemplate.UseVisualStyleBackColor = true;
            this.strategyTemplate.Click += new System.EventHandler(this.FillList);
            // 
            // FormFileProperties
            // 
            this.AcceptButton = this.errorTemplate;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.strategyTemplate;
            this.ClientSize = new System.Drawing.Size(374, 473);
            this.Controls.Add(this.strategyTemplate);
            this.Controls.Add(this.dispatcherTemplate);
            this.Controls.Add(this.errorTemplate);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormFileProperties";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "File Properties";
            this.dispatcherTemplate.ResumeLayout(false);
            this._AnnotationTemplate.ResumeLayout(false);
            this.m_InterpreterTemplate.ResumeLayout(false);
            this.m_InterpreterTemplate.PerformLayout();
            this.m_CandidateTemplate.ResumeLayout(false);
            this.m_CandidateTemplate.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.classTemplate)).EndInit();
            this.wrapperTemplate.ResumeLayout(false);
            this.wrapperTemplate.PerformLayout();
            this.ruleTemplate.ResumeLayout(false);
            this.ruleTemplate.PerformLayout();
            this._InstanceTemplate.ResumeLayout(false);
            this._InstanceTemplate.PerformLayout();
            this.m_BaseTemplate.ResumeLayout(false);
            this.m_ImporterTemplate.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
