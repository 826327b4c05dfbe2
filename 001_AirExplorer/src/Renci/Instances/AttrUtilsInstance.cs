/*
 * Hosts the metadata editor: a template combo box, an add button, and a tab control in which each
 * tab holds a ListModelConsumer for one value set. The constructor starts a BackgroundWorker whose
 * DoWork loads the template types and the existing value sets from the PrototypeCode.
 * RunWorkerCompleted then binds the combo box, opens a tab for each value set and hides the
 * loading panel. Each tab's Tag points to its ListModelConsumer, which Save, the add button and
 * the closing handler read back. Save returns the first failed result among the tabs, or a new
 * ParserPredicate when none fail.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using AirExplorer;
using AirExplorer.Annotations;
using AirExplorer.Dictionaries;
using AirExplorer.Filter;
using AirExplorer.Listeners;
using KRBTabControl.Consumers;
using KRBTabControl.Instances;
using Renci.Common;
using Renci.Consumers;

#endregion

namespace Renci.Instances
{
    internal class AttrUtilsInstance : UserControl
    {
        /// <summary>
        /// Source of the template list and the value sets; it is passed to every
        /// CustomerModelConsumer call here.
        /// </summary>
        private PrototypeCode _info;
        /// <summary>
        /// Template types, filled in DoWork before RunWorkerCompleted binds them to the combo box
        /// and tabs are matched against them.
        /// </summary>
        private List<CreatorModelConsumer> _templates;
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Label labelTemplates;
        private ComboBox comboBoxTemplates;
        private Button buttonAddTemplate;
        private AccountStrategyConsumer krbTabControl1;
        private BackgroundWorker backgroundWorkerLoad;
        private Panel panelLoading;
        private ProgressBar progressBar1;

        public AttrUtilsInstance(PrototypeCode info)
        {
            InitializeComponent();

            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;

            _info = info;

            panelLoading.Dock = DockStyle.Fill;
            labelTemplates.Text = AuthenticationInterpreterListener.CheckSetter("TEMPLATES");
            buttonAddTemplate.Text = AuthenticationInterpreterListener.CheckSetter("ADDMETADATA");

            // Started last, after InitializeComponent has wired DoWork and RunWorkerCompleted and
            // after _info is set, since DoWork reads _info.
            backgroundWorkerLoad.RunWorkerAsync();
        }

        private void AddTemplateTab(AdvisorRegistry item)
        {
            // A value set whose key matches no loaded template type gets no tab.
            var type = _templates.Find(t => t.Key == item.PopMock());
            if (type == null)
            {
                return;
            }

            var tabPage = new ClientComposerInstance(type.Name);
            tabPage.Font = new Font(tabPage.Font.FontFamily, 8.25f, tabPage.Font.Style);

            var values = new ListModelConsumer {Location = new Point(0, 0)};
            values.ForgotItem(item, type);
            // The tab's Tag keeps its ListModelConsumer for Save, the duplicate check in the add
            // button handler, and TabPageClosing.
            tabPage.Tag = values;
            tabPage.Controls.Add(values);
            values.Dock = DockStyle.Fill;
            krbTabControl1.OrderFacade().Add(tabPage);
        }

        public ServerModelConsumer Save()
        {
            foreach (TabPage tabPage in krbTabControl1.OrderFacade())
            {
                ServerModelConsumer result = (tabPage.Tag as ListModelConsumer).InterruptItem();
                // The loop stops at the first tab whose result converts to false and returns that
                // result, so later tabs are not collected.
                if (!(bool) result)
                {
                    return result;
                }
            }

            return new ParserPredicate();
        }

        private void buttonAddTemplate_Click(object sender, EventArgs e)
        {
            foreach (TabPage tabPage in krbTabControl1.OrderFacade())
            {
                var modelValues = tabPage.Tag as ListModelConsumer;
                // Only one tab per template key is allowed; a duplicate shows a message and adds
                // nothing.
                if (modelValues.RunItem()
                    .PopMock() == (comboBoxTemplates.SelectedItem as CreatorModelConsumer).Key)
                {
                    ContainerStrategy.ShowMessage(
                        AuthenticationInterpreterListener.ExcludeSetter("METADATAALREADYADDDED",
                            modelValues.RunItem().PopMock()),
                        AuthenticationInterpreterListener.InitProducer(), MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                    return;
                }
            }

            ServerModelConsumer result =
                CustomerModelConsumer.StartConfiguration(comboBoxTemplates.SelectedItem as CreatorModelConsumer,
                    _info);
            if ((bool) result)
            {
                AddTemplateTab(result.StopMock() as AdvisorRegistry);
                // The new tab is the last one, so selecting TabCount - 1 brings it to the front.
                krbTabControl1.SelectedIndex = krbTabControl1.TabCount - 1;
            }
            else
            {
                ContainerStrategy.ShowMessage(
                    "Error adding metadata template: " + result.SetMock(),
                    AuthenticationInterpreterListener.InitProducer(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void krbTabControl1_TabPageClosing(object sender,
            AccountStrategyConsumer.PropertyAuthentication e)
        {
            // Removal goes through ManageConfiguration with the closing tab's value set; on a
            // false result, ListProc(true) is called on the event args and the SetMock text is
            // shown.
            ServerModelConsumer result =
                CustomerModelConsumer.ManageConfiguration(
                    (((TabPage) e.AwakeProc()).Tag as ListModelConsumer).RunItem(), _info);
            if (!(bool) result)
            {
                e.ListProc(true);
                ContainerStrategy.ShowMessage(
                    "Error removing metadata template: " + result.SetMock(),
                    AuthenticationInterpreterListener.InitProducer(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void backgroundWorkerLoad_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread; a null template list is replaced by an empty one, so the
            // insert below and the combo binding always have a list.
            _templates = (_info.SetupMap() as CustomerModelConsumer).CalculateConfiguration();
            if (_templates == null)
            {
                _templates = new List<CreatorModelConsumer>();
            }

            // A new CreatorModelConsumer is placed first, so the combo box always has at least one
            // entry.
            _templates.Insert(0, new CreatorModelConsumer());

            List<AdvisorRegistry> list = CustomerModelConsumer.StopConfiguration(_info);

            e.Result = list;
        }

        private void backgroundWorkerLoad_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            comboBoxTemplates.DataSource = _templates;
            comboBoxTemplates.DisplayMember = "Name";
            comboBoxTemplates.ValueMember = "Key";

            // Result is read only when Error is null, since reading Result after DoWork has thrown
            // raises the stored exception again.
            var result = e.Error == null ? e.Result as List<AdvisorRegistry> : null;
            if (result != null)
            {
                foreach (AdvisorRegistry t in result)
                {
                    AddTemplateTab(t);
                }
            }

            // Hiding the loading panel uncovers the combo box and the tabs beneath it.
            panelLoading.Visible = false;
        }

        protected override void Dispose(bool v)
        {
            if (v && components != null)
            {
                components.Dispose();
            }

            base.Dispose(v);
        }

        /// <summary>
        /// panelLoading is added to Controls first, which puts it at the front of the z-order, over
        /// the tab control and the template row while loading.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            labelTemplates = new Label();
            comboBoxTemplates = new ComboBox();
            buttonAddTemplate = new Button();
            krbTabControl1 = new AccountStrategyConsumer();
            backgroundWorkerLoad = new BackgroundWorker();
            panelLoading = new Panel();
            progressBar1 = new ProgressBar();
            tableLayoutPanel1.SuspendLayout();
            panelLoading.SuspendLayout();
            SuspendLayout();
            //
            // tableLayoutPanel1
            //
            tableLayoutPanel1.ColumnCount = 3;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(labelTemplates, 0, 0);
            tableLayoutPanel1.Controls.Add(comboBoxTemplates, 1, 0);
            tableLayoutPanel1.Controls.Add(buttonAddTemplate, 2, 0);
            tableLayoutPanel1.Location = new Point(4, 4);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            tableLayoutPanel1.Size = new Size(368, 34);
            tableLayoutPanel1.TabIndex = 0;
            //
            // labelTemplates
            //
            labelTemplates.Anchor = AnchorStyles.Left;
            labelTemplates.AutoSize = true;
            labelTemplates.Location = new Point(3, 10);
            labelTemplates.Name = "labelTemplates";
            labelTemplates.Size = new Size(56, 13);
            labelTemplates.TabIndex = 0;
            labelTemplates.Text = "Templates";
            //
            // comboBoxTemplates
            //
            comboBoxTemplates.Anchor = AnchorStyles.Left;
            comboBoxTemplates.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxTemplates.FormattingEnabled = true;
            comboBoxTemplates.Location = new Point(65, 6);
            comboBoxTemplates.Name = "comboBoxTemplates";
            comboBoxTemplates.Size = new Size(177, 21);
            comboBoxTemplates.TabIndex = 1;
            //
            // buttonAddTemplate
            //
            buttonAddTemplate.Anchor = AnchorStyles.Left;
            buttonAddTemplate.AutoSize = true;
            buttonAddTemplate.Location = new Point(248, 5);
            buttonAddTemplate.Name = "buttonAddTemplate";
            buttonAddTemplate.Size = new Size(83, 23);
            buttonAddTemplate.TabIndex = 2;
            buttonAddTemplate.Text = "Add metadata";
            buttonAddTemplate.UseVisualStyleBackColor = true;
            buttonAddTemplate.Click += buttonAddTemplate_Click;
            //
            // krbTabControl1
            //
            krbTabControl1.AllowDrop = true;
            krbTabControl1.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom)
                                      | AnchorStyles.Left)
                                     | AnchorStyles.Right);
            krbTabControl1.CheckProduct().ComputeWorker(HatchStyle.DashedVertical);
            krbTabControl1.RunProduct(false);
            krbTabControl1.FindProduct(true);
            krbTabControl1.PrintProduct(false);
            krbTabControl1.PublishProduct(false);
            krbTabControl1.MapFacade(new Size(0, 26));
            krbTabControl1.Location = new Point(4, 44);
            krbTabControl1.Name = "krbTabControl1";
            krbTabControl1.Size = new Size(372, 450);
            krbTabControl1.NewProduct().PatchWorker(Color.FromArgb(237, 237, 237));
            krbTabControl1.NewProduct().ExcludeWorker(Color.FromArgb(237, 237, 237));
            krbTabControl1.SetupProduct(-2);
            krbTabControl1.TabIndex = 1;
            krbTabControl1.SortProduct(AccountStrategyConsumer.TabStyle.VisualStudio);
            krbTabControl1.CustomizeProduct(AccountStrategyConsumer.UpDown32Style.DotNetCoderClient);
            krbTabControl1.ListFacade(krbTabControl1_TabPageClosing);
            //
            // backgroundWorkerLoad
            //
            backgroundWorkerLoad.DoWork += backgroundWorkerLoad_DoWork;
            backgroundWorkerLoad.RunWorkerCompleted += backgroundWorkerLoad_RunWorkerCompleted;
            //
            // panelLoading
            //
            panelLoading.Controls.Add(progressBar1);
            panelLoading.Dock = DockStyle.Fill;
            panelLoading.Location = new Point(0, 0);
            panelLoading.Name = "panelLoading";
            panelLoading.Size = new Size(379, 497);
            panelLoading.TabIndex = 2;
            //
            // progressBar1
            //
            progressBar1.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            progressBar1.Location = new Point(10, 110);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new Size(362, 23);
            progressBar1.Style = ProgressBarStyle.Marquee;
            progressBar1.TabIndex = 0;
            //
            // MetadataPage
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Transparent;
            Controls.Add(panelLoading);
            Controls.Add(krbTabControl1);
            Controls.Add(tableLayoutPanel1);
            Name = "MetadataPage";
            Size = new Size(379, 497);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            panelLoading.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
