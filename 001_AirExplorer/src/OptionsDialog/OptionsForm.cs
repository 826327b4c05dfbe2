/*
 * Shows a modal settings dialog that loads the stored configuration into its controls, lets the
 * user edit it, and writes it back when OK is pressed. Construction builds the controls, applies
 * translated captions, then scans the Language folder for translation files and binds them to the
 * language list before loading the other settings. ButtonOKClick checks the command-line password,
 * writes each control's value to the shared configuration store and saves it, while Cancel closes
 * without writing anything. Several click and value handlers ask LicenseChecker and, when it
 * reports no license, reset the control and open an upgrade dialog. Stored passwords are not
 * loaded into the text boxes; a fixed row of asterisks is shown instead and is recognised on save,
 * so an unchanged field keeps its stored hash.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections.Generic;
using Localization;
using Localization2;
using AppConfiguration;

namespace OptionsDialog {
    class OptionsForm : Form {
        
        /// <summary>
        /// Filled by LoadLanguages and used as the combo box DataSource and by ValidateLanguage; it
        /// must be created before InitializeGlobals runs.
        /// </summary>
        private System.Collections.Generic.List<LanguageInfo> languages;
        /// <summary>
        /// Disposed in Dispose when not null; InitializeComponent never assigns it, so it stays
        /// null in the code shown.
        /// </summary>
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Label labelSimultaneousUploads;
        private NumericUpDown numericUpDownUploads;
        private Button buttonCancel;
        private Button buttonOK;
        private TableLayoutPanel tableLayoutPanel2;
        private Label labelSimultaneousDownloads;
        private NumericUpDown numericUpDownDownloads;
        private TableLayoutPanel tableLayoutPanel3;
        private Label labelRetries;
        private NumericUpDown numericUpDownRetries;
        private TableLayoutPanel tableLayoutPanel4;
        private Label labelLanguage;
        private ComboBox comboBoxLanguage;
        private LinkLabel linkLabelGetMoreLanguages;
        private TableLayoutPanel tableLayoutPanel5;
        private CheckBox checkBoxProtect;
        private TextBox textBoxPassword;
        private TableLayoutPanel tableLayoutPanel6;
        private CheckBox checkBoxHidden;
        private TableLayoutPanel tableLayoutPanel7;
        private CheckBox checkBoxClearCompleted;
        private TableLayoutPanel tableLayoutPanel8;
        private CheckBox checkBoxDownloadSpeedLimit;
        private NumericUpDown numericUpDownDownloadSpeed;
        private Label label1;
        private TableLayoutPanel tableLayoutPanel9;
        private Label label2;
        private NumericUpDown numericUpDownUploadSpeed;
        private CheckBox checkBoxUploadSpeedLimit;
        private TableLayoutPanel tableLayoutPanel10;
        private CheckBox checkBoxLogLevel;
        private TableLayoutPanel tableLayoutPanel11;
        private CheckBox checkBoxLogToFile;
        private TextBox textBoxLogPath;
        private Button buttonBrowseLog;
        private GroupBox groupBoxConnection;
        private Button buttonProxy;
        private Label labelProxy;
        private TableLayoutPanel tableLayoutPanel12;
        private CheckBox checkBoxCommandLine;
        private TableLayoutPanel tableLayoutPanel13;
        private Label labelCommandLine;
        private TextBox textBoxCommandLine;
        
        /// <summary>
        /// The order matters: InitializeLanguage sets captions on controls that InitializeComponent
        /// creates, and InitializeGlobals fills and reads the languages list created on the first
        /// line.
        /// </summary>
        public OptionsForm() {
            languages = new List<LanguageInfo>();
            InitializeComponent();
            InitializeLanguage();
            InitializeGlobals();
        }
        
        /// <summary>
        /// Overwrites the designer's default captions with strings looked up by key through the
        /// localizer singleton. The proxy button gets a trailing ellipsis because it opens another
        /// window.
        /// </summary>
        private void InitializeLanguage() {
            this.Text = Localizer.GetInstance().Translate("OPTIONS");
            labelLanguage.Text = Localizer.GetInstance().Translate("LANGUAGE");
            labelRetries.Text = Localizer.GetInstance().Translate("RETRIES");
            labelSimultaneousDownloads.Text = Localizer.GetInstance().Translate("SIMULTANEOUSDOWNLOADS");
            labelSimultaneousUploads.Text = Localizer.GetInstance().Translate("SIMULTANEOUSUPLOADS");
            buttonCancel.Text = Localizer.GetInstance().Translate("CANCEL");
            buttonOK.Text = Localizer.GetInstance().Translate("OK");
            linkLabelGetMoreLanguages.Text = Localizer.GetInstance().Translate("GETMORELANGUAGES");
            checkBoxProtect.Text = Localizer.GetInstance().Translate("REQUESTPASSWORD");            
            checkBoxHidden.Text = Localizer.GetInstance().Translate("SHOWHIDDENFILES");
            checkBoxClearCompleted.Text = Localizer.GetInstance().Translate("CLEARCOMPLETED");
            checkBoxDownloadSpeedLimit.Text = Localizer.GetInstance().Translate("LIMITDOWNLOADSPEED");
            checkBoxUploadSpeedLimit.Text = Localizer.GetInstance().Translate("LIMITUPLOADSPEED");
            checkBoxLogLevel.Text = Localizer.GetInstance().Translate("DETAILEDLOG");
            checkBoxLogToFile.Text = Localizer.GetInstance().Translate("LOGTOFILE");
            buttonBrowseLog.Text = Localizer.GetInstance().Translate("BROWSE");
            groupBoxConnection.Text = Localizer.GetInstance().Translate("NETWORK");
            labelProxy.Text = Localizer.GetInstance().Translate("PROXYLABEL");
            buttonProxy.Text = Localizer.GetInstance().Translate("CHANGEPROXY") + "...";
            checkBoxCommandLine.Text = Localizer.GetInstance().Translate("ENABLECOMMANDLINE");
            labelCommandLine.Text = Localizer.GetInstance().Translate("COMMANDLINEPASSWORD");            
        }
        
        /// <summary>
        /// Builds the language list from file names of the form &lt;app folder name in lower
        /// case&gt;_&lt;culture&gt;.xml, for example "x_de-DE.xml" gives the code "de-DE" with its
        /// native name from CultureInfo. If the folder is missing, the user is told to reinstall
        /// and the list stays empty, which leaves the combo box without entries.
        /// </summary>
        private void LoadLanguages() {
            DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(Application.StartupPath, "Language"));
            if(!directoryInfo.Exists) {
                MessageBox.Show("Language files not found. Please reinstall the application", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand); 
                return;
            }
            
            // List all file languages
            foreach(FileSystemInfo fileSystemInfo in directoryInfo.GetFiles(AppInfo.GetAppFolderName().ToLower() + "*.xml")){
                // Get culture lang of file
                Regex regex = new Regex(
                    AppInfo.GetAppFolderName().ToLower() + @"_(?<lang>.*)\.xml",
                    RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.Multiline);
                // Starts empty so the catch block below sees "" when the regex match itself fails;
                // that value matches none of the special codes, so the file is skipped.
                string value = "";
                
                // Result throws when the file name does not match the pattern, and the CultureInfo
                // constructor throws for codes the runtime does not know. In the second case, the
                // three codes below are still listed under fixed display names, and any other
                // unknown code is dropped.
                try {
                    value = regex.Match(fileSystemInfo.Name).Result("${lang}");
                    languages.Add(new LanguageInfo(value, new CultureInfo(value).NativeName));
                } catch(Exception) {
                    if(value == "bn-IN") {
                        languages.Add(new LanguageInfo(value, "Bengali"));
                    }
                    if(value == "ca-VA") {
                        languages.Add(new LanguageInfo(value, "Valenciano"));
                    }
                    if(value == "mfe") {
                        languages.Add(new LanguageInfo(value, "Mauritian Creole"));
                    }
                }
            }
        }
        
        /// <summary>
        /// Binds the language list, then copies each stored setting into its control, using the
        /// defaults 5 and 6 where the store has no value. Setting a NumericUpDown.Value outside the
        /// control's Minimum..Maximum throws, so stored counts and speeds must fit the ranges set
        /// in InitializeComponent. Assigning the download and upload counts also raises their
        /// ValueChanged handlers, so an unlicensed value above 5 is cut to 5 and the upgrade dialog
        /// opens while the form is still being built.
        /// </summary>
        private void InitializeGlobals() {
            LoadLanguages();
            
            // ValueMember and DisplayMember name properties of LanguageInfo. SelectedValue is
            // compared against the CultureInfo member, which is why the validated culture code is
            // assigned to it.
            comboBoxLanguage.DataSource = languages;
            comboBoxLanguage.ValueMember = "CultureInfo";
            comboBoxLanguage.DisplayMember = "NativeLanguage";
            string language = ValidateLanguage(AppSettings.GetInstance().configStore.GetString("Language"));
            
            comboBoxLanguage.SelectedValue = language;
            numericUpDownDownloads.Value = AppSettings.GetInstance().configStore.GetInt("SimultaneousDownloads", 5);
            numericUpDownUploads.Value = AppSettings.GetInstance().configStore.GetInt("SimultaneousUploads");
            numericUpDownRetries.Value = AppSettings.GetInstance().configStore.GetInt("Retries", 6);

            checkBoxProtect.Checked = AppSettings.GetInstance().configStore.GetBool("EnablePassword", false);

            checkBoxHidden.Checked = AppSettings.GetInstance().configStore.GetBool("ShowHiddenFiles", false);
            // The stored value works the opposite way to the checkbox: a stored 1 leaves the box
            // unchecked, and any other value, including the default, checks it. ButtonOKClick
            // writes 0 for checked and 1 for unchecked to match.
            checkBoxClearCompleted.Checked = !(AppSettings.GetInstance().configStore.GetInt("ClearCompleted") == 1);

            // Only the length of the stored hash is checked. A fixed row of nine asterisks tells
            // the user that a password exists without loading it, and ButtonOKClick treats that
            // exact text as "unchanged".
            if(AppSettings.GetInstance().configStore.GetString("StartupPassword", "").Length > 0) {
                textBoxPassword.Text = "*********";
            }

            checkBoxDownloadSpeedLimit.Checked = AppSettings.GetInstance().configStore.GetBool("EnableDownloadSpeedLimit");
            checkBoxUploadSpeedLimit.Checked = AppSettings.GetInstance().configStore.GetBool("EnableUploadSpeedLimit");

            numericUpDownDownloadSpeed.Value = AppSettings.GetInstance().configStore.GetInt("DownloadSpeedLimit");
            numericUpDownUploadSpeed.Value = AppSettings.GetInstance().configStore.GetInt("UploadSpeedLimit");

            checkBoxLogLevel.Checked = AppSettings.GetInstance().configStore.GetBool("DetailedLog");
            checkBoxLogToFile.Checked = AppSettings.GetInstance().configStore.GetBool("SaveLogs");
            textBoxLogPath.Text = AppSettings.GetInstance().configStore.GetString("LogFolder");

            checkBoxCommandLine.Checked = AppSettings.GetInstance().configStore.GetBool("EnableCommandLine");
            if(AppSettings.GetInstance().configStore.GetString("CommandLinePassword").Length > 0) {
                textBoxCommandLine.Text = "*********";
            }
            
            // Keeps the password box usable only while command-line support is on, matching what
            // CheckBoxCommandLineClick does later.
            textBoxCommandLine.Enabled = checkBoxCommandLine.Checked;
        }
        
        /// <summary>
        /// buttonOK has DialogResult.OK, so the form closes after this handler unless it sets
        /// DialogResult to None. That is how the missing-password check keeps the dialog open with
        /// nothing saved.
        /// </summary>
        void ButtonOKClick(object sender, EventArgs e) {
            // Validate and save config entries to the conf file
            if(checkBoxCommandLine.Checked && textBoxCommandLine.Text.Length == 0) {
                // Shown when command-line support is enabled but the password box is empty,
                // including after the user clears a masked password.
                MessageBox.Show(Localizer.GetInstance().Translate("COMMANDLINEPASSWORDMSG"), Localizer.GetInstance().Translate("OPTIONS"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DialogResult = DialogResult.None;
                return;
            }

            string language = "";
            // SelectedValue is null when nothing is selected, for example when the language list
            // is empty, and calling ToString on it throws. The catch then saves "en-US".
            try {
                language = comboBoxLanguage.SelectedValue.ToString();
            }catch {
                language = "en-US";
            }
            AppSettings.GetInstance().configStore.SetValue("Language", language);
            AppSettings.GetInstance().configStore.SetValue("SimultaneousDownloads", (int) numericUpDownDownloads.Value);
            AppSettings.GetInstance().configStore.SetValue("SimultaneousUploads", (int) numericUpDownUploads.Value);
            AppSettings.GetInstance().configStore.SetValue("Retries", (int) numericUpDownRetries.Value);
            AppSettings.GetInstance().configStore.SetValue("EnablePassword", checkBoxProtect.Checked);
            AppSettings.GetInstance().configStore.SetValue("ShowHiddenFiles", checkBoxHidden.Checked);
            AppSettings.GetInstance().configStore.SetValue("ClearCompleted", checkBoxClearCompleted.Checked ? 0 : 1);
            
            // A new password is hashed and stored only when the box holds text other than the
            // mask. An empty box or the untouched mask leaves the stored hash as it was, so
            // clearing the box does not remove a password.
            if(textBoxPassword.Text.Length > 0 && textBoxPassword.Text != "*********") {
                AppSettings.GetInstance().configStore.SetValue("StartupPassword", AppInfo.ComputeMd5Hash(textBoxPassword.Text));
            }

            AppSettings.GetInstance().configStore.SetValue("DownloadSpeedLimit", (int) numericUpDownDownloadSpeed.Value);
            AppSettings.GetInstance().configStore.SetValue("UploadSpeedLimit", (int) numericUpDownUploadSpeed.Value);
            AppSettings.GetInstance().configStore.SetValue("EnableDownloadSpeedLimit", checkBoxDownloadSpeedLimit.Checked);
            AppSettings.GetInstance().configStore.SetValue("EnableUploadSpeedLimit", checkBoxUploadSpeedLimit.Checked);
            
            AppSettings.GetInstance().configStore.SetValue("DetailedLog", checkBoxLogLevel.Checked);
            AppSettings.GetInstance().configStore.SetValue("SaveLogs", checkBoxLogToFile.Checked);
            AppSettings.GetInstance().configStore.SetValue("LogFolder", textBoxLogPath.Text);

            AppSettings.GetInstance().configStore.SetValue("EnableCommandLine", checkBoxCommandLine.Checked);
            if(textBoxCommandLine.Text.Length > 0 && textBoxCommandLine.Text != "*********") {
                AppSettings.GetInstance().configStore.SetValue("CommandLinePassword", AppInfo.ComputeMd5Hash(textBoxCommandLine.Text));
            }
            // Every value above is only set in the store; nothing is written until this call, so
            // an exception thrown earlier leaves the saved configuration unchanged.
            AppSettings.GetInstance().configStore.Save();
        }
        
        /// <summary>
        /// Maps a stored culture code to one that exists in the language list, falling back to
        /// "en-US". For example, "de-AT" is not listed, so it tries "de-DE" and returns it if that
        /// file exists. Otherwise it returns "en-US". Contains depends on how LanguageInfo defines
        /// equality for a value built from the same code and native name.
        /// </summary>
        private string ValidateLanguage(string language) {
            try {
                if(language.Length == 0)
                    return "en-US";
                
                if(!languages.Contains(new LanguageInfo(language, new CultureInfo(language).NativeName))) {
                    string[] parts = null;
                    
                    parts = language.Split("-".ToCharArray());
                    // Builds the code from the first part only: "pt-BR" becomes "pt-PT", and a
                    // code without a dash such as "fr" becomes "fr-FR".
                    string lang = parts[0] + "-" + parts[0].ToUpper();
                    
                    if(languages.Contains(new LanguageInfo(lang, new CultureInfo(lang).NativeName))) {
                        return lang;
                    }
                    return "en-US";
                } else {
                    return language;
                }
            }catch(Exception){
                if(language == "ca-VA") {
                    return "ca-VA";
                }
                if(language == "mfe") {
                    return "mfe";
                }
                
                return "en-US";
            }
        }
        
        /// <summary>
        /// Opens the address in the default handler; any failure to start it is ignored, so
        /// clicking simply does nothing.
        /// </summary>
        private void LinkLabelGetMoreLanguagesLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            try {
                System.Diagnostics.Process.Start("http://www.cloudapp.example/en/language.php");
            } catch {}
        }
        
        /// <summary>
        /// Click is raised after the checkbox has already toggled, so an unlicensed user sees it
        /// forced back to unchecked and the upgrade dialog opens on every click. The speed-limit,
        /// log-to-file and command-line handlers below follow the same pattern.
        /// </summary>
        void CheckBoxProtectClick(object sender, EventArgs e) {
            if(!LicenseChecker.IsLicensed()){
                checkBoxProtect.Checked = false;
                Renci.Schemes.ServiceRequest formUpgrade = new Renci.Schemes.ServiceRequest();
                formUpgrade.ShowDialog();
            }
        }
        
        /// <summary>
        /// Values up to 5 are allowed without a license. Setting Value to 5 raises ValueChanged
        /// again, but 5 is not greater than 5, so the handler does not loop. The dialog is given a
        /// translated message explaining the limit.
        /// </summary>
        void NumericUpDownUploadsValueChanged(object sender, EventArgs e) {
            if(numericUpDownUploads.Value > 5 && !LicenseChecker.IsLicensed()){
                numericUpDownUploads.Value = 5;
                Renci.Schemes.ServiceRequest formUpgrade = new Renci.Schemes.ServiceRequest();
                formUpgrade.OrderSpecification(Localizer.GetInstance().Translate("PROSIMLIMITED"));
                formUpgrade.ShowDialog();
            }
        }
        
        void NumericUpDownDownloadsValueChanged(object sender, EventArgs e) {
            if(numericUpDownDownloads.Value > 5 && !LicenseChecker.IsLicensed()){
                numericUpDownDownloads.Value = 5;
                Renci.Schemes.ServiceRequest formUpgrade = new Renci.Schemes.ServiceRequest();
                formUpgrade.OrderSpecification(Localizer.GetInstance().Translate("PROSIMLIMITED"));
                formUpgrade.ShowDialog();
            }
        }
        
        void CheckBoxDownloadSpeedLimitClick(object sender, EventArgs e) {
            if(!LicenseChecker.IsLicensed()){
                checkBoxDownloadSpeedLimit.Checked = false;
                Renci.Schemes.ServiceRequest formUpgrade = new Renci.Schemes.ServiceRequest();
                formUpgrade.ShowDialog();
            }
        }
        
        void CheckBoxUploadSpeedLimitClick(object sender, EventArgs e) {
            if(!LicenseChecker.IsLicensed()){
                checkBoxUploadSpeedLimit.Checked = false;
                Renci.Schemes.ServiceRequest formUpgrade = new Renci.Schemes.ServiceRequest();
                formUpgrade.ShowDialog();
            }
        }
        
        /// <summary>
        /// Opens the folder picker at the current log path and accepts only a confirmed, non-empty
        /// choice. The log path box is read-only, so this is the only way to change it in the form.
        /// </summary>
        void ButtonBrowseLogClick(object sender, EventArgs e) {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.ShowNewFolderButton = true;
            folderBrowserDialog.SelectedPath = textBoxLogPath.Text;
            DialogResult dialogResult = folderBrowserDialog.ShowDialog();
            if(dialogResult == DialogResult.OK && !string.IsNullOrEmpty(folderBrowserDialog.SelectedPath)) {
                textBoxLogPath.Text = folderBrowserDialog.SelectedPath;
            }
            folderBrowserDialog.Dispose();
        }
        
        void CheckBoxLogToFileClick(object sender, EventArgs e) {
            if(!LicenseChecker.IsLicensed()){
                checkBoxLogToFile.Checked = false;
                Renci.Schemes.ServiceRequest formUpgrade = new Renci.Schemes.ServiceRequest();
                formUpgrade.ShowDialog();
            }
        }
        
        /// <summary>
        /// Opens the system Internet Options applet with the argument shown. If the process cannot
        /// start, the user gets a fixed English message instead.
        /// </summary>
        void ButtonProxyClick(object sender, EventArgs e) {
            try {
                System.Diagnostics.Process.Start("inetcpl.cpl", ",4");
            } catch {
                MessageBox.Show("Can not open proxy settings, please open proxy settings from Internet Explore or Google Chrome");
            }
        }
        
        /// <summary>
        /// The Enabled update runs after the license check so that a checkbox forced back to
        /// unchecked also disables the password box.
        /// </summary>
        void CheckBoxCommandLineClick(object sender, EventArgs e) {
            if(!LicenseChecker.IsLicensed()){
                checkBoxCommandLine.Checked = false;
                Renci.Schemes.ServiceRequest formUpgrade = new Renci.Schemes.ServiceRequest();
                formUpgrade.ShowDialog();
            }
            textBoxCommandLine.Enabled = checkBoxCommandLine.Checked;
        }
        
        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Designer layout: each option row is a small TableLayoutPanel placed at a fixed position.
        /// Counts have a minimum of 1, speeds range from 1 to 1,000,000 with a default of 100, and
        /// the event handlers above are attached here. The SuspendLayout/BeginInit calls at the
        /// start are paired with EndInit/ResumeLayout at the end, so layout and value checks wait
        /// until every property has been set.
        /// </summary>
        private void InitializeComponent() {
            tableLayoutPanel1 = new TableLayoutPanel();
            labelSimultaneousUploads = new Label();
            numericUpDownUploads = new NumericUpDown();
            buttonCancel = new Button();
            buttonOK = new Button();
            tableLayoutPanel2 = new TableLayoutPanel();
            labelSimultaneousDownloads = new Label();
            numericUpDownDownloads = new NumericUpDown();
            tableLayoutPanel3 = new TableLayoutPanel();
            labelRetries = new Label();
            numericUpDownRetries = new NumericUpDown();
            tableLayoutPanel4 = new TableLayoutPanel();
            comboBoxLanguage = new ComboBox();
            labelLanguage = new Label();
            linkLabelGetMoreLanguages = new LinkLabel();
            tableLayoutPanel5 = new TableLayoutPanel();
            textBoxPassword = new TextBox();
            checkBoxProtect = new CheckBox();
            tableLayoutPanel6 = new TableLayoutPanel();
            checkBoxHidden = new CheckBox();
            tableLayoutPanel7 = new TableLayoutPanel();
            checkBoxClearCompleted = new CheckBox();
            tableLayoutPanel8 = new TableLayoutPanel();
            checkBoxDownloadSpeedLimit = new CheckBox();
            numericUpDownDownloadSpeed = new NumericUpDown();
            label1 = new Label();
            tableLayoutPanel9 = new TableLayoutPanel();
            label2 = new Label();
            numericUpDownUploadSpeed = new NumericUpDown();
            checkBoxUploadSpeedLimit = new CheckBox();
            tableLayoutPanel10 = new TableLayoutPanel();
            checkBoxLogLevel = new CheckBox();
            tableLayoutPanel11 = new TableLayoutPanel();
            checkBoxLogToFile = new CheckBox();
            textBoxLogPath = new TextBox();
            buttonBrowseLog = new Button();
            groupBoxConnection = new GroupBox();
            buttonProxy = new Button();
            labelProxy = new Label();
            tableLayoutPanel12 = new TableLayoutPanel();
            checkBoxCommandLine = new CheckBox();
            tableLayoutPanel13 = new TableLayoutPanel();
            labelCommandLine = new Label();
            textBoxCommandLine = new TextBox();
            tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)numericUpDownUploads).BeginInit();
            tableLayoutPanel2.SuspendLayout();
            ((ISupportInitialize)numericUpDownDownloads).BeginInit();
            tableLayoutPanel3.SuspendLayout();
            ((ISupportInitialize)numericUpDownRetries).BeginInit();
            tableLayoutPanel4.SuspendLayout();
            tableLayoutPanel5.SuspendLayout();
            tableLayoutPanel6.SuspendLayout();
            tableLayoutPanel7.SuspendLayout();
            tableLayoutPanel8.SuspendLayout();
            ((ISupportInitialize)numericUpDownDownloadSpeed).BeginInit();
            tableLayoutPanel9.SuspendLayout();
            ((ISupportInitialize)numericUpDownUploadSpeed).BeginInit();
            tableLayoutPanel10.SuspendLayout();
            tableLayoutPanel11.SuspendLayout();
            groupBoxConnection.SuspendLayout();
            tableLayoutPanel12.SuspendLayout();
            tableLayoutPanel13.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(labelSimultaneousUploads, 0, 0);
            tableLayoutPanel1.Controls.Add(numericUpDownUploads, 1, 0);
            tableLayoutPanel1.Location = new Point(8, 62);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel1.Size = new Size(361, 27);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // labelSimultaneousUploads
            // 
            labelSimultaneousUploads.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            labelSimultaneousUploads.AutoSize = true;
            labelSimultaneousUploads.Location = new Point(3, 0);
            labelSimultaneousUploads.Name = "labelSimultaneousUploads";
            labelSimultaneousUploads.Size = new Size(110, 27);
            labelSimultaneousUploads.TabIndex = 0;
            labelSimultaneousUploads.Text = "Simultaneous uploads";
            labelSimultaneousUploads.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // numericUpDownUploads
            // 
            numericUpDownUploads.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            numericUpDownUploads.Location = new Point(119, 3);
            numericUpDownUploads.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDownUploads.Name = "numericUpDownUploads";
            numericUpDownUploads.Size = new Size(53, 20);
            numericUpDownUploads.TabIndex = 4;
            numericUpDownUploads.Value = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDownUploads.ValueChanged += new EventHandler(NumericUpDownUploadsValueChanged);
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(294, 544);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 1;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new Point(213, 544);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.TabIndex = 2;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += new EventHandler(ButtonOKClick);
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.ColumnCount = 2;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.Controls.Add(labelSimultaneousDownloads, 0, 0);
            tableLayoutPanel2.Controls.Add(numericUpDownDownloads, 1, 0);
            tableLayoutPanel2.Location = new Point(8, 95);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 1;
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel2.Size = new Size(361, 27);
            tableLayoutPanel2.TabIndex = 10;
            // 
            // labelSimultaneousDownloads
            // 
            labelSimultaneousDownloads.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            labelSimultaneousDownloads.AutoSize = true;
            labelSimultaneousDownloads.Location = new Point(3, 0);
            labelSimultaneousDownloads.Name = "labelSimultaneousDownloads";
            labelSimultaneousDownloads.Size = new Size(124, 27);
            labelSimultaneousDownloads.TabIndex = 0;
            labelSimultaneousDownloads.Text = "Simultaneous downloads";
            labelSimultaneousDownloads.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // numericUpDownDownloads
            // 
            numericUpDownDownloads.Location = new Point(133, 3);
            numericUpDownDownloads.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDownDownloads.Name = "numericUpDownDownloads";
            numericUpDownDownloads.Size = new Size(53, 20);
            numericUpDownDownloads.TabIndex = 4;
            numericUpDownDownloads.Value = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDownDownloads.ValueChanged += new EventHandler(NumericUpDownDownloadsValueChanged);
            // 
            // tableLayoutPanel3
            // 
            tableLayoutPanel3.ColumnCount = 2;
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel3.Controls.Add(labelRetries, 0, 0);
            tableLayoutPanel3.Controls.Add(numericUpDownRetries, 1, 0);
            tableLayoutPanel3.Location = new Point(8, 128);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 1;
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel3.Size = new Size(361, 27);
            tableLayoutPanel3.TabIndex = 11;
            // 
            // labelRetries
            // 
            labelRetries.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            labelRetries.AutoSize = true;
            labelRetries.Location = new Point(3, 0);
            labelRetries.Name = "labelRetries";
            labelRetries.Size = new Size(40, 27);
            labelRetries.TabIndex = 0;
            labelRetries.Text = "Retries";
            labelRetries.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // numericUpDownRetries
            // 
            numericUpDownRetries.Location = new Point(49, 3);
            numericUpDownRetries.Name = "numericUpDownRetries";
            numericUpDownRetries.Size = new Size(53, 20);
            numericUpDownRetries.TabIndex = 4;
            // 
            // tableLayoutPanel4
            // 
            tableLayoutPanel4.ColumnCount = 2;
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel4.Controls.Add(comboBoxLanguage, 1, 0);
            tableLayoutPanel4.Controls.Add(labelLanguage, 0, 0);
            tableLayoutPanel4.Location = new Point(8, 12);
            tableLayoutPanel4.Name = "tableLayoutPanel4";
            tableLayoutPanel4.RowCount = 1;
            tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel4.Size = new Size(361, 27);
            tableLayoutPanel4.TabIndex = 12;
            // 
            // comboBoxLanguage
            // 
            comboBoxLanguage.DropDownHeight = 400;
            comboBoxLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxLanguage.DropDownWidth = 180;
            comboBoxLanguage.FormattingEnabled = true;
            comboBoxLanguage.IntegralHeight = false;
            comboBoxLanguage.Location = new Point(64, 3);
            comboBoxLanguage.MaxDropDownItems = 24;
            comboBoxLanguage.Name = "comboBoxLanguage";
            comboBoxLanguage.Size = new Size(203, 21);
            comboBoxLanguage.TabIndex = 44;
            // 
            // labelLanguage
            // 
            labelLanguage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            labelLanguage.AutoSize = true;
            labelLanguage.Location = new Point(3, 0);
            labelLanguage.Name = "labelLanguage";
            labelLanguage.Size = new Size(55, 27);
            labelLanguage.TabIndex = 0;
            labelLanguage.Text = "Language";
            labelLanguage.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // linkLabelGetMoreLanguages
            // 
            linkLabelGetMoreLanguages.AutoSize = true;
            linkLabelGetMoreLanguages.Location = new Point(11, 42);
            linkLabelGetMoreLanguages.Name = "linkLabelGetMoreLanguages";
            linkLabelGetMoreLanguages.Size = new Size(112, 13);
            linkLabelGetMoreLanguages.TabIndex = 13;
            linkLabelGetMoreLanguages.TabStop = true;
            linkLabelGetMoreLanguages.Text = "Get More languages...";
            linkLabelGetMoreLanguages.LinkClicked += new LinkLabelLinkClickedEventHandler(LinkLabelGetMoreLanguagesLinkClicked);
            // 
            // tableLayoutPanel5
            // 
            tableLayoutPanel5.ColumnCount = 2;
            tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel5.Controls.Add(textBoxPassword, 1, 0);
            tableLayoutPanel5.Controls.Add(checkBoxProtect, 0, 0);
            tableLayoutPanel5.Location = new Point(8, 161);
            tableLayoutPanel5.Name = "tableLayoutPanel5";
            tableLayoutPanel5.RowCount = 1;
            tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel5.Size = new Size(361, 27);
            tableLayoutPanel5.TabIndex = 14;
            // 
            // textBoxPassword
            // 
            textBoxPassword.Location = new Point(176, 3);
            textBoxPassword.Name = "textBoxPassword";
            textBoxPassword.PasswordChar = '*';
            textBoxPassword.Size = new Size(91, 20);
            textBoxPassword.TabIndex = 17;
            // 
            // checkBoxProtect
            // 
            checkBoxProtect.AutoSize = true;
            checkBoxProtect.Location = new Point(3, 3);
            checkBoxProtect.Name = "checkBoxProtect";
            checkBoxProtect.Size = new Size(167, 17);
            checkBoxProtect.TabIndex = 16;
            checkBoxProtect.Text = "Request password on start up";
            checkBoxProtect.UseVisualStyleBackColor = true;
            checkBoxProtect.Click += new EventHandler(CheckBoxProtectClick);
            // 
            // tableLayoutPanel6
            // 
            tableLayoutPanel6.ColumnCount = 2;
            tableLayoutPanel6.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel6.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel6.Controls.Add(checkBoxHidden, 0, 0);
            tableLayoutPanel6.Location = new Point(8, 194);
            tableLayoutPanel6.Name = "tableLayoutPanel6";
            tableLayoutPanel6.RowCount = 1;
            tableLayoutPanel6.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel6.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel6.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel6.Size = new Size(361, 27);
            tableLayoutPanel6.TabIndex = 15;
            // 
            // checkBoxHidden
            // 
            checkBoxHidden.AutoSize = true;
            checkBoxHidden.Location = new Point(3, 3);
            checkBoxHidden.Name = "checkBoxHidden";
            checkBoxHidden.Size = new Size(114, 17);
            checkBoxHidden.TabIndex = 16;
            checkBoxHidden.Text = "Show Hidden Files";
            checkBoxHidden.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel7
            // 
            tableLayoutPanel7.ColumnCount = 2;
            tableLayoutPanel7.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel7.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel7.Controls.Add(checkBoxClearCompleted, 0, 0);
            tableLayoutPanel7.Location = new Point(8, 227);
            tableLayoutPanel7.Name = "tableLayoutPanel7";
            tableLayoutPanel7.RowCount = 1;
            tableLayoutPanel7.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel7.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel7.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel7.Size = new Size(361, 27);
            tableLayoutPanel7.TabIndex = 16;
            // 
            // checkBoxClearCompleted
            // 
            checkBoxClearCompleted.AutoSize = true;
            checkBoxClearCompleted.Location = new Point(3, 3);
            checkBoxClearCompleted.Name = "checkBoxClearCompleted";
            checkBoxClearCompleted.Size = new Size(102, 17);
            checkBoxClearCompleted.TabIndex = 16;
            checkBoxClearCompleted.Text = "Clear completed";
            checkBoxClearCompleted.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel8
            // 
            tableLayoutPanel8.ColumnCount = 3;
            tableLayoutPanel8.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel8.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel8.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 159F));
            tableLayoutPanel8.Controls.Add(checkBoxDownloadSpeedLimit, 0, 0);
            tableLayoutPanel8.Controls.Add(numericUpDownDownloadSpeed, 1, 0);
            tableLayoutPanel8.Controls.Add(label1, 2, 0);
            tableLayoutPanel8.Location = new Point(8, 260);
            tableLayoutPanel8.Name = "tableLayoutPanel8";
            tableLayoutPanel8.RowCount = 1;
            tableLayoutPanel8.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel8.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel8.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel8.Size = new Size(361, 27);
            tableLayoutPanel8.TabIndex = 17;
            // 
            // checkBoxDownloadSpeedLimit
            // 
            checkBoxDownloadSpeedLimit.AutoSize = true;
            checkBoxDownloadSpeedLimit.Location = new Point(3, 3);
            checkBoxDownloadSpeedLimit.Name = "checkBoxDownloadSpeedLimit";
            checkBoxDownloadSpeedLimit.Size = new Size(132, 17);
            checkBoxDownloadSpeedLimit.TabIndex = 16;
            checkBoxDownloadSpeedLimit.Text = "Limit Download Speed";
            checkBoxDownloadSpeedLimit.UseVisualStyleBackColor = true;
            checkBoxDownloadSpeedLimit.Click += new EventHandler(CheckBoxDownloadSpeedLimitClick);
            // 
            // numericUpDownDownloadSpeed
            // 
            numericUpDownDownloadSpeed.Location = new Point(141, 3);
            numericUpDownDownloadSpeed.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            numericUpDownDownloadSpeed.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDownDownloadSpeed.Name = "numericUpDownDownloadSpeed";
            numericUpDownDownloadSpeed.Size = new Size(58, 20);
            numericUpDownDownloadSpeed.TabIndex = 17;
            numericUpDownDownloadSpeed.Value = new decimal(new int[] { 100, 0, 0, 0 });
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label1.AutoSize = true;
            label1.Location = new Point(205, 0);
            label1.Name = "label1";
            label1.Size = new Size(153, 27);
            label1.TabIndex = 18;
            label1.Text = "KB/s";
            label1.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // tableLayoutPanel9
            // 
            tableLayoutPanel9.ColumnCount = 3;
            tableLayoutPanel9.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel9.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel9.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 173F));
            tableLayoutPanel9.Controls.Add(label2, 0, 0);
            tableLayoutPanel9.Controls.Add(numericUpDownUploadSpeed, 0, 0);
            tableLayoutPanel9.Controls.Add(checkBoxUploadSpeedLimit, 0, 0);
            tableLayoutPanel9.Location = new Point(7, 293);
            tableLayoutPanel9.Name = "tableLayoutPanel9";
            tableLayoutPanel9.RowCount = 1;
            tableLayoutPanel9.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel9.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel9.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel9.Size = new Size(361, 27);
            tableLayoutPanel9.TabIndex = 18;
            // 
            // label2
            // 
            label2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label2.AutoSize = true;
            label2.Location = new Point(191, 0);
            label2.Name = "label2";
            label2.Size = new Size(167, 27);
            label2.TabIndex = 19;
            label2.Text = "KB/s";
            label2.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // numericUpDownUploadSpeed
            // 
            numericUpDownUploadSpeed.Location = new Point(127, 3);
            numericUpDownUploadSpeed.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            numericUpDownUploadSpeed.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numericUpDownUploadSpeed.Name = "numericUpDownUploadSpeed";
            numericUpDownUploadSpeed.Size = new Size(58, 20);
            numericUpDownUploadSpeed.TabIndex = 18;
            numericUpDownUploadSpeed.Value = new decimal(new int[] { 100, 0, 0, 0 });
            // 
            // checkBoxUploadSpeedLimit
            // 
            checkBoxUploadSpeedLimit.AutoSize = true;
            checkBoxUploadSpeedLimit.Location = new Point(3, 3);
            checkBoxUploadSpeedLimit.Name = "checkBoxUploadSpeedLimit";
            checkBoxUploadSpeedLimit.Size = new Size(118, 17);
            checkBoxUploadSpeedLimit.TabIndex = 16;
            checkBoxUploadSpeedLimit.Text = "Limit Upload Speed";
            checkBoxUploadSpeedLimit.UseVisualStyleBackColor = true;
            checkBoxUploadSpeedLimit.Click += new EventHandler(CheckBoxUploadSpeedLimitClick);
            // 
            // tableLayoutPanel10
            // 
            tableLayoutPanel10.ColumnCount = 2;
            tableLayoutPanel10.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel10.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel10.Controls.Add(checkBoxLogLevel, 0, 0);
            tableLayoutPanel10.Location = new Point(7, 323);
            tableLayoutPanel10.Name = "tableLayoutPanel10";
            tableLayoutPanel10.RowCount = 1;
            tableLayoutPanel10.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel10.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel10.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel10.Size = new Size(361, 27);
            tableLayoutPanel10.TabIndex = 19;
            // 
            // checkBoxLogLevel
            // 
            checkBoxLogLevel.AutoSize = true;
            checkBoxLogLevel.Location = new Point(3, 3);
            checkBoxLogLevel.Name = "checkBoxLogLevel";
            checkBoxLogLevel.Size = new Size(111, 17);
            checkBoxLogLevel.TabIndex = 16;
            checkBoxLogLevel.Text = "Detailed Log level";
            checkBoxLogLevel.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel11
            // 
            tableLayoutPanel11.ColumnCount = 3;
            tableLayoutPanel11.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel11.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel11.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel11.Controls.Add(checkBoxLogToFile, 0, 0);
            tableLayoutPanel11.Controls.Add(textBoxLogPath, 1, 0);
            tableLayoutPanel11.Controls.Add(buttonBrowseLog, 2, 0);
            tableLayoutPanel11.Location = new Point(7, 356);
            tableLayoutPanel11.Name = "tableLayoutPanel11";
            tableLayoutPanel11.RowCount = 1;
            tableLayoutPanel11.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel11.Size = new Size(361, 27);
            tableLayoutPanel11.TabIndex = 20;
            // 
            // checkBoxLogToFile
            // 
            checkBoxLogToFile.AutoSize = true;
            checkBoxLogToFile.Location = new Point(3, 3);
            checkBoxLogToFile.Name = "checkBoxLogToFile";
            checkBoxLogToFile.Size = new Size(72, 17);
            checkBoxLogToFile.TabIndex = 16;
            checkBoxLogToFile.Text = "Log to file";
            checkBoxLogToFile.UseVisualStyleBackColor = true;
            checkBoxLogToFile.Click += new EventHandler(CheckBoxLogToFileClick);
            // 
            // textBoxLogPath
            // 
            textBoxLogPath.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            textBoxLogPath.Location = new Point(127, 3);
            textBoxLogPath.Name = "textBoxLogPath";
            textBoxLogPath.ReadOnly = true;
            textBoxLogPath.Size = new Size(150, 20);
            textBoxLogPath.TabIndex = 17;
            // 
            // buttonBrowseLog
            // 
            buttonBrowseLog.Location = new Point(283, 3);
            buttonBrowseLog.Name = "buttonBrowseLog";
            buttonBrowseLog.Size = new Size(75, 21);
            buttonBrowseLog.TabIndex = 18;
            buttonBrowseLog.Text = "Browse...";
            buttonBrowseLog.UseVisualStyleBackColor = true;
            buttonBrowseLog.Click += new EventHandler(ButtonBrowseLogClick);
            // 
            // groupBoxConnection
            // 
            groupBoxConnection.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            groupBoxConnection.Controls.Add(buttonProxy);
            groupBoxConnection.Controls.Add(labelProxy);
            groupBoxConnection.Location = new Point(7, 447);
            groupBoxConnection.Name = "groupBoxConnection";
            groupBoxConnection.Size = new Size(362, 91);
            groupBoxConnection.TabIndex = 21;
            groupBoxConnection.TabStop = false;
            groupBoxConnection.Text = "Connection";
            // 
            // buttonProxy
            // 
            buttonProxy.AutoSize = true;
            buttonProxy.Location = new Point(12, 54);
            buttonProxy.Name = "buttonProxy";
            buttonProxy.Size = new Size(159, 23);
            buttonProxy.TabIndex = 1;
            buttonProxy.Text = "Change proxy settings";
            buttonProxy.UseVisualStyleBackColor = true;
            buttonProxy.Click += new EventHandler(ButtonProxyClick);
            // 
            // labelProxy
            // 
            labelProxy.Location = new Point(9, 16);
            labelProxy.Name = "labelProxy";
            labelProxy.Size = new Size(346, 34);
            labelProxy.TabIndex = 0;
            labelProxy.Text = "EvteVan uses your computer proxy configuration to connect to the network";
            // 
            // tableLayoutPanel12
            // 
            tableLayoutPanel12.ColumnCount = 2;
            tableLayoutPanel12.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel12.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel12.Controls.Add(checkBoxCommandLine, 0, 0);
            tableLayoutPanel12.Location = new Point(7, 386);
            tableLayoutPanel12.Name = "tableLayoutPanel12";
            tableLayoutPanel12.RowCount = 1;
            tableLayoutPanel12.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel12.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel12.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel12.Size = new Size(361, 27);
            tableLayoutPanel12.TabIndex = 22;
            // 
            // checkBoxCommandLine
            // 
            checkBoxCommandLine.AutoSize = true;
            checkBoxCommandLine.Location = new Point(3, 3);
            checkBoxCommandLine.Name = "checkBoxCommandLine";
            checkBoxCommandLine.Size = new Size(172, 17);
            checkBoxCommandLine.TabIndex = 16;
            checkBoxCommandLine.Text = "Enable Command Line Support";
            checkBoxCommandLine.UseVisualStyleBackColor = true;
            checkBoxCommandLine.Click += new EventHandler(CheckBoxCommandLineClick);
            // 
            // tableLayoutPanel13
            // 
            tableLayoutPanel13.ColumnCount = 2;
            tableLayoutPanel13.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel13.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel13.Controls.Add(labelCommandLine, 0, 0);
            tableLayoutPanel13.Controls.Add(textBoxCommandLine, 1, 0);
            tableLayoutPanel13.Location = new Point(7, 415);
            tableLayoutPanel13.Name = "tableLayoutPanel13";
            tableLayoutPanel13.RowCount = 1;
            tableLayoutPanel13.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel13.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel13.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            tableLayoutPanel13.Size = new Size(361, 27);
            tableLayoutPanel13.TabIndex = 23;
            // 
            // labelCommandLine
            // 
            labelCommandLine.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            labelCommandLine.AutoSize = true;
            labelCommandLine.Location = new Point(3, 0);
            labelCommandLine.Name = "labelCommandLine";
            labelCommandLine.Size = new Size(129, 27);
            labelCommandLine.TabIndex = 18;
            labelCommandLine.Text = "Command Line Password:";
            labelCommandLine.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // textBoxCommandLine
            // 
            textBoxCommandLine.Location = new Point(138, 3);
            textBoxCommandLine.Name = "textBoxCommandLine";
            textBoxCommandLine.PasswordChar = '*';
            textBoxCommandLine.Size = new Size(91, 20);
            textBoxCommandLine.TabIndex = 17;
            // 
            // OptionsForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(374, 572);
            this.Controls.Add(tableLayoutPanel13);
            this.Controls.Add(tableLayoutPanel12);
            this.Controls.Add(groupBoxConnection);
            this.Controls.Add(tableLayoutPanel11);
            this.Controls.Add(tableLayoutPanel10);
            this.Controls.Add(tableLayoutPanel9);
            this.Controls.Add(tableLayoutPanel8);
            this.Controls.Add(tableLayoutPanel7);
            this.Controls.Add(tableLayoutPanel6);
            this.Controls.Add(tableLayoutPanel5);
            this.Controls.Add(linkLabelGetMoreLanguages);
            this.Controls.Add(tableLayoutPanel4);
            this.Controls.Add(tableLayoutPanel3);
            this.Controls.Add(tableLayoutPanel2);
            this.Controls.Add(buttonOK);
            this.Controls.Add(buttonCancel);
            this.Controls.Add(tableLayoutPanel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormOptions";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Options";
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ((ISupportInitialize)numericUpDownUploads).EndInit();
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            ((ISupportInitialize)numericUpDownDownloads).EndInit();
            tableLayoutPanel3.ResumeLayout(false);
            tableLayoutPanel3.PerformLayout();
            ((ISupportInitialize)numericUpDownRetries).EndInit();
            tableLayoutPanel4.ResumeLayout(false);
            tableLayoutPanel4.PerformLayout();
            tableLayoutPanel5.ResumeLayout(false);
            tableLayoutPanel5.PerformLayout();
            tableLayoutPanel6.ResumeLayout(false);
            tableLayoutPanel6.PerformLayout();
            tableLayoutPanel7.ResumeLayout(false);
            tableLayoutPanel7.PerformLayout();
            tableLayoutPanel8.ResumeLayout(false);
            tableLayoutPanel8.PerformLayout();
            ((ISupportInitialize)numericUpDownDownloadSpeed).EndInit();
            tableLayoutPanel9.ResumeLayout(false);
            tableLayoutPanel9.PerformLayout();
            ((ISupportInitialize)numericUpDownUploadSpeed).EndInit();
            tableLayoutPanel10.ResumeLayout(false);
            tableLayoutPanel10.PerformLayout();
            tableLayoutPanel11.ResumeLayout(false);
            tableLayoutPanel11.PerformLayout();
            groupBoxConnection.ResumeLayout(false);
            groupBoxConnection.PerformLayout();
            tableLayoutPanel12.ResumeLayout(false);
            tableLayoutPanel12.PerformLayout();
            tableLayoutPanel13.ResumeLayout(false);
            tableLayoutPanel13.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
