/*
 * A modal dialog for choosing how two sides of a sync are reconciled: a preset mode or custom
 * per-case actions, plus a file filter and an optional content-hash comparison. The caller calls
 * LoadOptions before showing the form, then reads currentOptions once it closes. The mode buttons,
 * the four action lists, the filter label and the hash checkbox all reflect the single options
 * object held in currentOptions. RefreshOptions is the shared step that pushes that object into
 * the controls after loading, after a mode switch, and in part after a filter edit. The OK handler
 * writes the custom actions and the hash flag back.
 */
namespace FileSync.UI
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using SyncSettings;
    using AirExplorer.Synchronization;
    using CloudClient.Sync;
    using FolderSync;
    using Localization2;

    internal class SyncConfigForm : Form
    {
        /// <summary>
        /// The object being edited. A mode switch replaces it with a new instance, so the caller
        /// must read this field after the dialog closes rather than keep the reference it passed to
        /// LoadOptions.
        /// </summary>
        internal SyncConfig currentOptions;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label labelDescription;
        private ComboBox comboBoxRightNewer;
        private Label labelRightNewer;
        private ComboBox comboBoxLeftNewer;
        private Label labelLeftNewer;
        private ComboBox comboBoxOnlyRight;
        private Label labelOnlyRight;
        private ComboBox comboBoxOnlyLeft;
        private Label labelOnlyLeft;
        private RadioButton radioButtonMirror;
        private RadioButton radioButtonMirrorUpdate;
        private RadioButton radioButtonUpdate;
        private RadioButton radioButtonBidirectional;
        private RadioButton radioButtonCustomized;
        private Button buttonOK;
        private CheckBox checkBoxCompare;
        private LinkLabel linkLabelHelpHash;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button buttonFilter;
        private Label labelFilter;
        public SyncConfigForm()
        {
            // Runs before any control is created by InitializeComponent.
            AppBootstrap.Loader
            .Initialize();

            InitializeComponent();
            // Must follow InitializeComponent, because it overwrites the designer's placeholder
            // texts on controls that exist only after that call.
            ApplyTranslations();
        }
        /// <summary>
        /// Estimates the height of a wrapping checkbox from its text: the wrapped line count is the
        /// text width divided by the box width, rounded up, times the line height, plus 4. For
        /// example, text 700 wide in a box 388 wide gives ceil(1.80) = 2 lines; at a line height of
        /// 13 the result is 26 + 4 = 30. Empty text gives 4. The designer's MaximumSize of 388 by
        /// 40 still caps the result.
        /// </summary>
        private static int MeasureCheckBoxHeight(CheckBox checkBox)
        {
            using (Graphics graphics = checkBox.CreateGraphics())
            {
                SizeF size = graphics.MeasureString(checkBox.Text, checkBox.Font);
                return (int)((int)Math.Ceiling((double)size.Width / checkBox.Width) * size.Height) + 4;
            }
        }
        private void ApplyTranslations()
        {
            this.Text = Localizer
              .GetInstance()
              .Translate("SYNCHRONIZE")
              + " - " + Localizer
              .GetInstance()
              .Translate("OPTIONS");

            buttonCancel.Text = Localizer
              .GetInstance()
              .Translate("CANCEL");

            buttonOK.Text = Localizer
              .GetInstance()
              .Translate("OK");

            labelOnlyLeft.Text = Localizer
              .GetInstance()
              .Translate("ONLYLEFT");

            labelOnlyRight.Text = Localizer
              .GetInstance()
              .Translate("ONLYRIGHT");

            labelLeftNewer.Text = Localizer
              .GetInstance()
              .Translate("LEFTNEWER");

            labelRightNewer.Text = Localizer
              .GetInstance()
              .Translate("RIGHTNEWER");

            radioButtonMirror.Text = Localizer
              .GetInstance()
              .Translate("MIRROR");

            radioButtonMirrorUpdate.Text = Localizer
              .GetInstance()
              .Translate("MIRRORUPDATE");

            radioButtonUpdate.Text = Localizer
              .GetInstance()
              .Translate("UPDATE");

            radioButtonBidirectional.Text = Localizer
              .GetInstance()
              .Translate("BIDIRECTIONAL");

            radioButtonCustomized.Text = Localizer
              .GetInstance()
              .Translate("CUSTOM");

            checkBoxCompare.Text = Localizer  
              .GetInstance()
              .Translate("HASHCOMPAREOPTION");

            buttonFilter.Text = Localizer
              .GetInstance()
              .Translate("FILTER");

            linkLabelHelpHash.Text = Localizer
              .GetInstance()
              .Translate("HELP");

            // Measured only after the translated text is set, since the translation's length
            // decides how many lines wrap.
            checkBoxCompare.Height = MeasureCheckBoxHeight(checkBoxCompare);

            
        }
        /// <summary>
        /// A null options object becomes DefaultSyncOptions, which SelectModeButton maps to the
        /// Mirror button.
        /// </summary>
        internal void LoadOptions(SyncConfig options, bool hashComparisonAvailable)
        {
            if (options == null)
            {
                options = new DefaultSyncOptions();
            }
            currentOptions = options;
            // RefreshOptions selects list entries by their display string, so the lists must be
            // filled before it runs.
            FillComboBoxes();
            SelectModeButton();
            RefreshOptions();

            // This runs after RefreshOptions, so an unavailable hash comparison overrides the
            // stored CompareHash. While disabled, the box stays unchecked.
            checkBoxCompare.Enabled = hashComparisonAvailable;
            if (!hashComparisonAvailable)
            {
                checkBoxCompare.Checked = false;
            }

            // Filter lines are shown joined by "; ". For example, "*.tmp" and "*.bak" on two lines
            // display as "*.tmp; *.bak".
            labelFilter.Text = options.Filter.Replace(Environment.NewLine, "; ");
        }
        /// <summary>
        /// Checks the button matching the runtime type of currentOptions, testing the types in this
        /// order. If no type matches, no button is checked. Which button is checked later decides
        /// whether the OK handler reads the action lists.
        /// </summary>
        private void SelectModeButton()
        {
            if (currentOptions is DefaultSyncOptions)
            {
                radioButtonMirror.Checked = true;
                return;
            }

            if (currentOptions is MirrorUpdateSyncConfig)
            {
                radioButtonMirrorUpdate.Checked = true;
                return;
            }

            if (currentOptions is UpdateSyncConfig)
            {
                radioButtonUpdate.Checked = true;
                return;
            }

            if (currentOptions is BidirectionalSyncConfig)
            {
                radioButtonBidirectional.Checked = true;
                return;
            }

            if (currentOptions is CustomSyncConfig)
            {
                radioButtonCustomized.Checked = true;
                return;
            }
            
        }
        /// <summary>
        /// Each list offers three actions. Both newer-file lists offer copying either way or
        /// nothing. A file found only on one side can be copied to the other side, left alone, or
        /// deleted on its own side. These display strings are what ActionFromName parses back when
        /// OK is clicked.
        /// </summary>
        private void FillComboBoxes()
        {
            comboBoxLeftNewer.Items.Add(
              SyncText.ActionName(SyncAction.CopyToRight));

            comboBoxLeftNewer.Items.Add(
              SyncText.ActionName(SyncAction.NoAction));

            comboBoxLeftNewer.Items.Add(
              SyncText.ActionName(SyncAction.CopyToLeft));

            comboBoxRightNewer.Items.Add(
              SyncText.ActionName(SyncAction.CopyToRight));

            comboBoxRightNewer.Items.Add(
              SyncText.ActionName(SyncAction.NoAction));

            comboBoxRightNewer.Items.Add(
              SyncText.ActionName(SyncAction.CopyToLeft));

            comboBoxOnlyLeft.Items.Add(
              SyncText.ActionName(SyncAction.CopyToRight));

            comboBoxOnlyLeft.Items.Add(
              SyncText.ActionName(SyncAction.NoAction));

            comboBoxOnlyLeft.Items.Add(
              SyncText.ActionName(SyncAction.DeleteLeft));

            comboBoxOnlyRight.Items.Add(
              SyncText.ActionName(SyncAction.CopyToLeft));

            comboBoxOnlyRight.Items.Add(
              SyncText.ActionName(SyncAction.NoAction));

            comboBoxOnlyRight.Items.Add(
              SyncText.ActionName(SyncAction.DeleteRight));
            

           
        }
        /// <summary>
        /// Only the custom mode lets the user edit the four actions. Preset modes show their fixed
        /// actions in disabled lists. If a stored action is not among a list's three entries, the
        /// SelectedItem assignment finds no match and nothing is selected.
        /// </summary>
        private void RefreshOptions()
        {
            labelDescription.Text = currentOptions.Note;
            if (currentOptions is CustomSyncConfig)
            {
                comboBoxLeftNewer.Enabled = true;
                comboBoxRightNewer.Enabled = true;
                comboBoxOnlyLeft.Enabled = true;
                comboBoxOnlyRight.Enabled = true;
            }
            else
            {
                comboBoxLeftNewer.Enabled = false;
                comboBoxRightNewer.Enabled = false;
                comboBoxOnlyLeft.Enabled = false;
                comboBoxOnlyRight.Enabled = false;
            }
            comboBoxLeftNewer.SelectedItem = SyncText.ActionName(currentOptions.LeftIsNewer);  
            comboBoxRightNewer.SelectedItem = SyncText.ActionName(currentOptions.RightIsNewer);    
            comboBoxOnlyLeft.SelectedItem = SyncText.ActionName(currentOptions.OnlyExistsOnLeft);     
            comboBoxOnlyRight.SelectedItem = SyncText.ActionName(currentOptions.OnlyExistsOnRight);

            labelFilter.Text = currentOptions.Filter.Replace(Environment.NewLine, "; ");

            // Skipped while hash comparison is unavailable, so a stored true cannot check a
            // disabled box.
            if (checkBoxCompare.Enabled)
            {
                checkBoxCompare.Checked = currentOptions.CompareHash;
            }
        }
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Switching modes creates a fresh options object. The filter and the state of the hash
        /// checkbox are saved first and copied across so the user's choices survive the switch.
        /// The Tag values "0" to "4" set in the designer must match these cases. A tag with no
        /// case keeps the current object.
        /// </summary>
        private void radioButtonMode_Click(object sender, EventArgs e)
        {
            var radioButton = (RadioButton)sender;
            // Read before the switch below replaces the object, which would otherwise lose them.
            string filter = currentOptions.Filter;
            bool hashCompare = checkBoxCompare.Checked;
            switch ((string)radioButton.Tag)
            {
                case "0":
                    currentOptions = new DefaultSyncOptions();
                    break;
                case "1":
                    currentOptions = new MirrorUpdateSyncConfig();
                    break;
                case "2":
                    currentOptions = new UpdateSyncConfig();
                    break;
                case "3":
                    currentOptions = new BidirectionalSyncConfig();
                    break;
                case "4":
                    currentOptions = new CustomSyncConfig();
                    break;
            }
            currentOptions.Filter = filter;
            currentOptions.CompareHash = hashCompare;
            // This reloads the checkbox from the CompareHash just copied, so the check survives
            // the switch. Action choices made in the lists before switching are not carried over.
            RefreshOptions();
        }
        /// <summary>
        /// The designer sets this button's DialogResult to OK and Cancel's to Cancel. Cancel leaves
        /// currentOptions as it is, including any mode switch or filter already applied, so the
        /// caller tells the outcomes apart by the result.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Preset modes keep their own action values, so the lists are parsed back only in
            // custom mode. Parsing works because each list's text is an ActionName string.
            if (radioButtonCustomized.Checked)
            {
                currentOptions.LeftIsNewer = SyncText.ActionFromName(comboBoxLeftNewer.Text);
                currentOptions.RightIsNewer = SyncText.ActionFromName(comboBoxRightNewer.Text);
                currentOptions.OnlyExistsOnLeft = SyncText.ActionFromName(comboBoxOnlyLeft.Text); 
                currentOptions.OnlyExistsOnRight = SyncText.ActionFromName(comboBoxOnlyRight.Text);
            }
            // Stored even when the box is disabled; LoadOptions leaves it unchecked in that case,
            // so the saved value is false.
            currentOptions.CompareHash = checkBoxCompare.Checked;
            Close();
        }
        private void linkLabelHelpHash_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the help page with the system's default handler. Any launch failure is
            // swallowed so the dialog stays open.
            try { System.Diagnostics.Process.Start("http://www.syncapp.example/helphash.php"); } catch { };
        }
        private void buttonFilter_Click(object sender, EventArgs e)
        {
            // The filter is replaced only when the filter dialog returns OK; any other result
            // keeps the current filter.
            using (FilterDialog dialog = new FilterDialog(currentOptions.Filter))
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    currentOptions.Filter = dialog.Filter;
                    labelFilter.Text = currentOptions.Filter.Replace(Environment.NewLine, "; ");
                }
            }
        }
        /// <summary>
        /// The mode handlers are attached only once the form is shown. This way nothing that
        /// happens to the buttons before the first display, such as SelectModeButton checking one,
        /// can replace the loaded options object.
        /// </summary>
        private void SyncConfigForm_Shown(object sender, EventArgs e)
        {
            radioButtonMirror.Click += radioButtonMode_Click;
            radioButtonMirrorUpdate.Click += radioButtonMode_Click;
            radioButtonUpdate.Click += radioButtonMode_Click;
            radioButtonBidirectional.Click += radioButtonMode_Click;
            radioButtonCustomized.Click += radioButtonMode_Click;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
               

        #region Código gerado pelo Windows Form Designer

        ///<summary>
        ///Método necessário para suporte do Designer - não modifique 
        ///o conteúdo deste método com o editor de código.
        ///</summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SyncConfigForm));
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.comboBoxRightNewer = new System.Windows.Forms.ComboBox();
            this.labelRightNewer = new System.Windows.Forms.Label();
            this.comboBoxLeftNewer = new System.Windows.Forms.ComboBox();
            this.labelLeftNewer = new System.Windows.Forms.Label();
            this.comboBoxOnlyRight = new System.Windows.Forms.ComboBox();
            this.labelOnlyRight = new System.Windows.Forms.Label();
            this.comboBoxOnlyLeft = new System.Windows.Forms.ComboBox();
            this.labelOnlyLeft = new System.Windows.Forms.Label();
            this.radioButtonMirror = new System.Windows.Forms.RadioButton();
            this.radioButtonMirrorUpdate = new System.Windows.Forms.RadioButton();
            this.radioButtonUpdate = new System.Windows.Forms.RadioButton();
            this.radioButtonBidirectional = new System.Windows.Forms.RadioButton();
            this.radioButtonCustomized = new System.Windows.Forms.RadioButton();
            this.buttonOK = new System.Windows.Forms.Button();
            this.checkBoxCompare = new System.Windows.Forms.CheckBox();
            this.linkLabelHelpHash = new System.Windows.Forms.LinkLabel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonFilter = new System.Windows.Forms.Button();
            this.labelFilter = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(485, 325);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 10;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.labelDescription);
            this.groupBox1.Controls.Add(this.comboBoxRightNewer);
            this.groupBox1.Controls.Add(this.labelRightNewer);
            this.groupBox1.Controls.Add(this.comboBoxLeftNewer);
            this.groupBox1.Controls.Add(this.labelLeftNewer);
            this.groupBox1.Controls.Add(this.comboBoxOnlyRight);
            this.groupBox1.Controls.Add(this.labelOnlyRight);
            this.groupBox1.Controls.Add(this.comboBoxOnlyLeft);
            this.groupBox1.Controls.Add(this.labelOnlyLeft);
            this.groupBox1.Location = new System.Drawing.Point(172, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(388, 198);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            // 
            // labelDescription
            // 
            this.labelDescription.Location = new System.Drawing.Point(6, 16);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(375, 33);
            this.labelDescription.TabIndex = 0;
            this.labelDescription.Text = "Description";
            // 
            // comboBoxRightNewer
            // 
            this.comboBoxRightNewer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRightNewer.FormattingEnabled = true;
            this.comboBoxRightNewer.Location = new System.Drawing.Point(235, 153);
            this.comboBoxRightNewer.Name = "comboBoxRightNewer";
            this.comboBoxRightNewer.Size = new System.Drawing.Size(146, 21);
            this.comboBoxRightNewer.TabIndex = 8;
            // 
            // labelRightNewer
            // 
            this.labelRightNewer.Location = new System.Drawing.Point(6, 156);
            this.labelRightNewer.Name = "labelRightNewer";
            this.labelRightNewer.Size = new System.Drawing.Size(223, 13);
            this.labelRightNewer.TabIndex = 7;
            this.labelRightNewer.Text = "The right side file is newer";
            this.labelRightNewer.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // comboBoxLeftNewer
            // 
            this.comboBoxLeftNewer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLeftNewer.FormattingEnabled = true;
            this.comboBoxLeftNewer.Location = new System.Drawing.Point(235, 122);
            this.comboBoxLeftNewer.Name = "comboBoxLeftNewer";
            this.comboBoxLeftNewer.Size = new System.Drawing.Size(146, 21);
            this.comboBoxLeftNewer.TabIndex = 6;
            // 
            // labelLeftNewer
            // 
            this.labelLeftNewer.Location = new System.Drawing.Point(6, 125);
            this.labelLeftNewer.Name = "labelLeftNewer";
            this.labelLeftNewer.Size = new System.Drawing.Size(223, 13);
            this.labelLeftNewer.TabIndex = 5;
            this.labelLeftNewer.Text = "The left side file is newer";
            this.labelLeftNewer.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // comboBoxOnlyRight
            // 
            this.comboBoxOnlyRight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxOnlyRight.FormattingEnabled = true;
            this.comboBoxOnlyRight.Location = new System.Drawing.Point(235, 88);
            this.comboBoxOnlyRight.Name = "comboBoxOnlyRight";
            this.comboBoxOnlyRight.Size = new System.Drawing.Size(146, 21);
            this.comboBoxOnlyRight.TabIndex = 4;
            // 
            // labelOnlyRight
            // 
            this.labelOnlyRight.Location = new System.Drawing.Point(6, 91);
            this.labelOnlyRight.Name = "labelOnlyRight";
            this.labelOnlyRight.Size = new System.Drawing.Size(223, 13);
            this.labelOnlyRight.TabIndex = 3;
            this.labelOnlyRight.Text = "The element only exists on the right side:";
            this.labelOnlyRight.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // comboBoxOnlyLeft
            // 
            this.comboBoxOnlyLeft.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxOnlyLeft.FormattingEnabled = true;
            this.comboBoxOnlyLeft.Location = new System.Drawing.Point(235, 54);
            this.comboBoxOnlyLeft.Name = "comboBoxOnlyLeft";
            this.comboBoxOnlyLeft.Size = new System.Drawing.Size(146, 21);
            this.comboBoxOnlyLeft.TabIndex = 2;
            // 
            // labelOnlyLeft
            // 
            this.labelOnlyLeft.Location = new System.Drawing.Point(6, 57);
            this.labelOnlyLeft.Name = "labelOnlyLeft";
            this.labelOnlyLeft.Size = new System.Drawing.Size(223, 13);
            this.labelOnlyLeft.TabIndex = 1;
            this.labelOnlyLeft.Text = "The element only exists on the left side:";
            this.labelOnlyLeft.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // radioButtonMirror
            // 
            this.radioButtonMirror.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButtonMirror.Location = new System.Drawing.Point(12, 12);
            this.radioButtonMirror.Name = "radioButtonMirror";
            this.radioButtonMirror.Size = new System.Drawing.Size(154, 30);
            this.radioButtonMirror.TabIndex = 0;
            this.radioButtonMirror.TabStop = true;
            this.radioButtonMirror.Tag = "0";
            this.radioButtonMirror.Text = "Mirror";
            this.radioButtonMirror.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioButtonMirror.UseVisualStyleBackColor = true;
            // 
            // radioButtonMirrorUpdate
            // 
            this.radioButtonMirrorUpdate.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButtonMirrorUpdate.Location = new System.Drawing.Point(12, 48);
            this.radioButtonMirrorUpdate.Name = "radioButtonMirrorUpdate";
            this.radioButtonMirrorUpdate.Size = new System.Drawing.Size(154, 30);
            this.radioButtonMirrorUpdate.TabIndex = 1;
            this.radioButtonMirrorUpdate.TabStop = true;
            this.radioButtonMirrorUpdate.Tag = "1";
            this.radioButtonMirrorUpdate.Text = "Mirror update";
            this.radioButtonMirrorUpdate.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioButtonMirrorUpdate.UseVisualStyleBackColor = true;
            // 
            // radioButtonUpdate
            // 
            this.radioButtonUpdate.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButtonUpdate.Location = new System.Drawing.Point(12, 84);
            this.radioButtonUpdate.Name = "radioButtonUpdate";
            this.radioButtonUpdate.Size = new System.Drawing.Size(154, 30);
            this.radioButtonUpdate.TabIndex = 2;
            this.radioButtonUpdate.TabStop = true;
            this.radioButtonUpdate.Tag = "2";
            this.radioButtonUpdate.Text = "Update";
            this.radioButtonUpdate.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioButtonUpdate.UseVisualStyleBackColor = true;
            // 
            // radioButtonBidirectional
            // 
            this.radioButtonBidirectional.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButtonBidirectional.Location = new System.Drawing.Point(12, 120);
            this.radioButtonBidirectional.Name = "radioButtonBidirectional";
            this.radioButtonBidirectional.Size = new System.Drawing.Size(154, 30);
            this.radioButtonBidirectional.TabIndex = 3;
            this.radioButtonBidirectional.TabStop = true;
            this.radioButtonBidirectional.Tag = "3";
            this.radioButtonBidirectional.Text = "Bidirectional";
            this.radioButtonBidirectional.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioButtonBidirectional.UseVisualStyleBackColor = true;
            // 
            // radioButtonCustomized
            // 
            this.radioButtonCustomized.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioButtonCustomized.Location = new System.Drawing.Point(12, 156);
            this.radioButtonCustomized.Name = "radioButtonCustomized";
            this.radioButtonCustomized.Size = new System.Drawing.Size(154, 30);
            this.radioButtonCustomized.TabIndex = 4;
            this.radioButtonCustomized.TabStop = true;
            this.radioButtonCustomized.Tag = "4";
            this.radioButtonCustomized.Text = "Customized";
            this.radioButtonCustomized.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioButtonCustomized.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(407, 325);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 9;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // checkBoxCompare
            // 
            this.checkBoxCompare.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.checkBoxCompare.Location = new System.Drawing.Point(3, 3);
            this.checkBoxCompare.MaximumSize = new System.Drawing.Size(388, 40);
            this.checkBoxCompare.Name = "checkBoxCompare";
            this.checkBoxCompare.Size = new System.Drawing.Size(388, 40);
            this.checkBoxCompare.TabIndex = 0;
            this.checkBoxCompare.Text = "Compare the files content to check if the files are equal when it is possible (H" +
    "ash comparison)";
            this.checkBoxCompare.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.checkBoxCompare.UseVisualStyleBackColor = true;
            // 
            // linkLabelHelpHash
            // 
            this.linkLabelHelpHash.AutoSize = true;
            this.linkLabelHelpHash.Location = new System.Drawing.Point(18, 46);
            this.linkLabelHelpHash.Margin = new System.Windows.Forms.Padding(18, 0, 3, 0);
            this.linkLabelHelpHash.Name = "linkLabelHelpHash";
            this.linkLabelHelpHash.Size = new System.Drawing.Size(29, 13);
            this.linkLabelHelpHash.TabIndex = 1;
            this.linkLabelHelpHash.TabStop = true;
            this.linkLabelHelpHash.Text = "Help";
            this.linkLabelHelpHash.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelHelpHash_LinkClicked);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.checkBoxCompare);
            this.flowLayoutPanel1.Controls.Add(this.linkLabelHelpHash);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(172, 249);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(388, 65);
            this.flowLayoutPanel1.TabIndex = 8;
            // 
            // buttonFilter
            // 
            this.buttonFilter.Location = new System.Drawing.Point(175, 217);
            this.buttonFilter.Name = "buttonFilter";
            this.buttonFilter.Size = new System.Drawing.Size(75, 23);
            this.buttonFilter.TabIndex = 6;
            this.buttonFilter.Text = "button1";
            this.buttonFilter.UseVisualStyleBackColor = true;
            this.buttonFilter.Click += new EventHandler(this.buttonFilter_Click);
            // 
            // labelFilter
            // 
            this.labelFilter.Location = new System.Drawing.Point(256, 222);
            this.labelFilter.Name = "labelFilter";
            this.labelFilter.Size = new System.Drawing.Size(304, 18);
            this.labelFilter.TabIndex = 7;
            // 
            // FormSyncConfig
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(572, 360);
            this.Controls.Add(this.labelFilter);
            this.Controls.Add(this.buttonFilter);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.radioButtonCustomized);
            this.Controls.Add(this.radioButtonBidirectional);
            this.Controls.Add(this.radioButtonUpdate);
            this.Controls.Add(this.radioButtonMirrorUpdate);
            this.Controls.Add(this.radioButtonMirror);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));         
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSyncConfig";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configurate";
            this.Shown += new EventHandler(this.SyncConfigForm_Shown);
            this.groupBox1.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
