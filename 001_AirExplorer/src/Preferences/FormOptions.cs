/*
 * Shows an options dialog that reads the application's stored settings into its controls, lets the
 * user edit them, and writes them back only when OK is clicked. The constructor builds the
 * controls, replaces their text with translated strings, then loads the language list and the
 * setting values, in that order. The language list comes from the XML files in a "Language" folder
 * beside the executable and is bound to the combo box. Simultaneous transfer counts above 5, the
 * startup password and speed limits are held back unless License.IsPro() returns true, and each
 * refusal opens the purchase dialog.
 */
namespace Preferences
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Windows.Forms;

    internal class FormOptions : Form
    {
        /// <summary>
        /// Data source of the language combo box. It is filled once by LoadLanguages before
        /// binding, because a plain List does not tell the combo box about items added later.
        /// </summary>
        private List<Localization.LanguageItem> languages;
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

        /// <summary>
        /// The order matters: controls must exist before their text is translated, and the settings
        /// load last so stored values overwrite the designer defaults.
        /// </summary>
        public FormOptions()
        {
            Protection.Runtime.Initialize();
            this.languages = new List<Localization.LanguageItem>();
            this.InitializeComponent();
            this.ApplyTranslations();
            this.LoadSettings();
        }

        /// <summary>
        /// Replaces the designer's English captions with strings that Translator looks up by key.
        /// </summary>
        private void ApplyTranslations()
        {
            base.Text = Translator.GetInstance().Translate("OPTIONS");
            this.labelLanguage.Text = Translator.GetInstance().Translate("LANGUAGE");
            this.labelRetries.Text = Translator.GetInstance().Translate("RETRIES");
            this.labelSimultaneousDownloads.Text = Translator.GetInstance().Translate("SIMULTANEOUSDOWNLOADS");
            this.labelSimultaneousUploads.Text = Translator.GetInstance().Translate("SIMULTANEOUSUPLOADS");
            this.buttonCancel.Text = Translator.GetInstance().Translate("CANCEL");
            this.buttonOK.Text = Translator.GetInstance().Translate("OK");
            this.linkLabelGetMoreLanguages.Text = Translator.GetInstance().Translate("GETMORELANGUAGES");
            this.checkBoxProtect.Text = Translator.GetInstance().Translate("REQUESTPASSWORD");
            this.checkBoxHidden.Text = Translator.GetInstance().Translate("SHOWHIDDENFILES");
            this.checkBoxClearCompleted.Text = Translator.GetInstance().Translate("CLEARCOMPLETED");
            this.checkBoxDownloadSpeedLimit.Text = Translator.GetInstance().Translate("LIMITDOWNLOADSPEED");
            this.checkBoxUploadSpeedLimit.Text = Translator.GetInstance().Translate("LIMITUPLOADSPEED");
        }

        /// <summary>
        /// Builds one LanguageItem per language file. If the folder is missing, the user is told
        /// and the list stays empty.
        /// </summary>
        private void LoadLanguages()
        {
            DirectoryInfo languageDirectory = new DirectoryInfo(Path.Combine(Application.StartupPath, "Language"));
            if (!languageDirectory.Exists)
            {
                MessageBox.Show("Language files not found. Please reinstall the application", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // Only files whose names start with the lower-cased application name are considered.
            FileInfo[] files = languageDirectory.GetFiles(Helpers.GetApplicationName().ToLower() + "*.xml");
            int index = 0;
            while (index < files.Length)
            {
                FileSystemInfo file = files[index];
                // Captures the text between the first "_" and ".xml" as the culture name, so a
                // file named "<app>_de-DE.xml" yields "de-DE".
                Regex regex = new Regex(Helpers.GetApplicationName().ToLower() + "_(?<lang>.*)\\.xml", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
                string cultureName = "";
                try
                {
                    // Result throws when the regex did not match, and the CultureInfo constructor
                    // throws for names .NET does not know; both cases land in the catch.
                    cultureName = regex.Match(file.Name).Result("${lang}");
                    this.languages.Add(new Localization.LanguageItem(cultureName, new CultureInfo(cultureName).NativeName));
                }
                catch (Exception)
                {
                    // For unknown cultures, only these three names are added, with fixed display
                    // names. Any other failing file, including one whose name did not match and
                    // left cultureName empty, is skipped.
                    if (cultureName == "bn-IN")
                    {
                        this.languages.Add(new Localization.LanguageItem(cultureName, "Bengali"));
                    }
                    if (cultureName == "ca-VA")
                    {
                        this.languages.Add(new Localization.LanguageItem(cultureName, "Valenciano"));
                    }
                    if (cultureName == "mfe")
                    {
                        this.languages.Add(new Localization.LanguageItem(cultureName, "Mauritian Creole"));
                    }
                }
                index++;
            }
        }

        private void LoadSettings()
        {
            this.LoadLanguages();
            // ValueMember and DisplayMember are LanguageItem property names looked up by
            // reflection, so renaming those properties breaks the binding without a compile error.
            this.comboBoxLanguage.DataSource = this.languages;
            this.comboBoxLanguage.ValueMember = "CultureInfo";
            this.comboBoxLanguage.DisplayMember = "NativeLanguage";
            // Selecting by value picks the item whose CultureInfo property equals the resolved
            // culture name.
            string language = this.GetAvailableLanguage(AppConfig.GetInstance().Settings.GetString("Language"));
            this.comboBoxLanguage.SelectedValue = language;
            // The ValueChanged handlers are already attached, so a stored count above 5 without a
            // Pro license is clamped to 5 and the purchase dialog opens here, during construction.
            this.numericUpDownDownloads.Value = (decimal)AppConfig.GetInstance().Settings.GetInt("SimultaneousDownloads", 5);
            this.numericUpDownUploads.Value = (decimal)AppConfig.GetInstance().Settings.GetInt("SimultaneousUploads", 5);
            this.numericUpDownRetries.Value = (decimal)AppConfig.GetInstance().Settings.GetInt("Retries", 6);
            this.checkBoxProtect.Checked = AppConfig.GetInstance().Settings.GetBool("EnablePassword", false);
            this.checkBoxHidden.Checked = AppConfig.GetInstance().Settings.GetBool("ShowHiddenFiles", false);
            // The stored value is inverted: 1 leaves the box unchecked, and any other value checks
            // it (0, for example).
            this.checkBoxClearCompleted.Checked = AppConfig.GetInstance().Settings.GetInt("ClearCompleted") != 1;
            // Only the stored hash's presence is shown, as a fixed mask; buttonOK_Click treats
            // that mask as "unchanged".
            if (AppConfig.GetInstance().Settings.GetString("StartupPassword", "").Length > 0)
            {
                this.textBoxPassword.Text = "*********";
            }
            this.checkBoxDownloadSpeedLimit.Checked = AppConfig.GetInstance().Settings.GetBool("EnableDownloadSpeedLimit");
            this.checkBoxUploadSpeedLimit.Checked = AppConfig.GetInstance().Settings.GetBool("EnableUploadSpeedLimit");
            this.numericUpDownDownloadSpeed.Value = (decimal)AppConfig.GetInstance().Settings.GetInt("DownloadSpeedLimit");
            this.numericUpDownUploadSpeed.Value = (decimal)AppConfig.GetInstance().Settings.GetInt("UploadSpeedLimit");
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            string language = "";
            try
            {
                // A null SelectedValue, as when no languages loaded, throws here and falls back to
                // "en-US".
                language = this.comboBoxLanguage.SelectedValue.ToString();
            }
            catch
            {
                language = "en-US";
            }
            AppConfig.GetInstance().Settings.SetValue("Language", language);
            AppConfig.GetInstance().Settings.SetValue("SimultaneousDownloads", (int)this.numericUpDownDownloads.Value);
            AppConfig.GetInstance().Settings.SetValue("SimultaneousUploads", (int)this.numericUpDownUploads.Value);
            AppConfig.GetInstance().Settings.SetValue("Retries", (int)this.numericUpDownRetries.Value);
            AppConfig.GetInstance().Settings.SetValue("EnablePassword", this.checkBoxProtect.Checked);
            AppConfig.GetInstance().Settings.SetValue("ShowHiddenFiles", this.checkBoxHidden.Checked);
            // Written back inverted to match LoadSettings: checked stores 0 and unchecked stores
            // 1.
            AppConfig.GetInstance().Settings.SetValue("ClearCompleted", this.checkBoxClearCompleted.Checked ? 0 : 1);
            // A new hash is stored only for real new input. An empty box or the untouched mask
            // keeps the existing password, so clearing the box does not remove it.
            if (this.textBoxPassword.Text.Length > 0 && this.textBoxPassword.Text != "*********")
            {
                AppConfig.GetInstance().Settings.SetValue("StartupPassword", Helpers.HashPassword(this.textBoxPassword.Text));
            }
            AppConfig.GetInstance().Settings.SetValue("DownloadSpeedLimit", (int)this.numericUpDownDownloadSpeed.Value);
            AppConfig.GetInstance().Settings.SetValue("UploadSpeedLimit", (int)this.numericUpDownUploadSpeed.Value);
            AppConfig.GetInstance().Settings.SetValue("EnableDownloadSpeedLimit", this.checkBoxDownloadSpeedLimit.Checked);
            AppConfig.GetInstance().Settings.SetValue("EnableUploadSpeedLimit", this.checkBoxUploadSpeedLimit.Checked);
            // Persists everything set above. The button's DialogResult.OK then closes the form,
            // while Cancel closes it without writing anything.
            AppConfig.GetInstance().Settings.Save();
        }

        /// <summary>
        /// Resolves a culture name to one in the list. For example, "pt-BR", if absent, becomes
        /// "pt-PT" when that is listed, and otherwise "en-US". Matching uses List.Contains, so it
        /// depends on how LanguageItem defines equality.
        /// </summary>
        private string GetAvailableLanguage(string cultureName)
        {
            try
            {
                // A null name throws here and ends in the catch, which returns "en-US".
                if (cultureName.Length == 0)
                {
                    return "en-US";
                }
                if (!this.languages.Contains(new Localization.LanguageItem(cultureName, new CultureInfo(cultureName).NativeName)))
                {
                    string[] parts = null;
                    parts = cultureName.Split("-".ToCharArray());
                    // Builds "xx-XX" from the language part. With no hyphen the whole name is
                    // repeated, as in "mfe" becoming "mfe-MFE".
                    string fallback = parts[0] + "-" + parts[0].ToUpper();
                    if (this.languages.Contains(new Localization.LanguageItem(fallback, new CultureInfo(fallback).NativeName)))
                    {
                        return fallback;
                    }
                    return "en-US";
                }
                return cultureName;
            }
            catch (Exception)
            {
                // Reached when CultureInfo rejects a name. These two names are returned as they
                // are, since LoadLanguages gives them fixed display names; "bn-IN" is not among
                // them, so it resolves to "en-US".
                if (cultureName == "ca-VA")
                {
                    return "ca-VA";
                }
                if (cultureName == "mfe")
                {
                    return "mfe";
                }
                return "en-US";
            }
        }

        private void linkLabelGetMoreLanguages_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Any failure to start the browser is ignored, and the dialog stays open.
            try
            {
                Process.Start("http://www.language-files.example/en/language.php");
            }
            catch
            {
            }
        }

        /// <summary>
        /// A CheckBox changes Checked before raising Click, so resetting it here undoes the user's
        /// tick. An untick also lands here and leaves the box unchecked.
        /// </summary>
        private void checkBoxProtect_Click(object sender, EventArgs e)
        {
            if (!License.IsPro())
            {
                this.checkBoxProtect.Checked = false;
                new Purchase.FormGoPro().ShowDialog();
            }
        }

        private void numericUpDownUploads_ValueChanged(object sender, EventArgs e)
        {
            // Setting the value back to 5 raises ValueChanged again, but 5 fails the test, so the
            // handler does not loop.
            if (this.numericUpDownUploads.Value > new decimal(5) && !License.IsPro())
            {
                this.numericUpDownUploads.Value = new decimal(5);
                Purchase.FormGoPro formGoPro = new Purchase.FormGoPro();
                formGoPro.SetMessage(Translator.GetInstance().Translate("PROSIMLIMITED"));
                formGoPro.ShowDialog();
            }
        }

        private void numericUpDownDownloads_ValueChanged(object sender, EventArgs e)
        {
            if (this.numericUpDownDownloads.Value > new decimal(5) && !License.IsPro())
            {
                this.numericUpDownDownloads.Value = new decimal(5);
                Purchase.FormGoPro formGoPro = new Purchase.FormGoPro();
                formGoPro.SetMessage(Translator.GetInstance().Translate("PROSIMLIMITED"));
                formGoPro.ShowDialog();
            }
        }

        /// <summary>
        /// Same check-then-undo pattern as checkBoxProtect_Click, for the download speed limit.
        /// </summary>
        private void checkBoxDownloadSpeedLimit_Click(object sender, EventArgs e)
        {
            if (!License.IsPro())
            {
                this.checkBoxDownloadSpeedLimit.Checked = false;
                new Purchase.FormGoPro().ShowDialog();
            }
        }

        /// <summary>
        /// Same check-then-undo pattern, for the upload speed limit.
        /// </summary>
        private void checkBoxUploadSpeedLimit_Click(object sender, EventArgs e)
        {
            if (!License.IsPro())
            {
                this.checkBoxUploadSpeedLimit.Checked = false;
                new Purchase.FormGoPro().ShowDialog();
            }
        }

        /// <summary>
        /// Releases the components container, if one was created, before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places every control and wires its handlers. Each decimal built from an
        /// int[4] array holds its value in element 0 (the low 32 bits), so an array whose first
        /// element is 1 yields 1. The transfer counts therefore start at 1 with minimum 1, and the
        /// speed fields start at 100. The retries field keeps the NumericUpDown default range of 0
        /// to 100.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.labelSimultaneousUploads = new Label();
            this.numericUpDownUploads = new NumericUpDown();
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.labelSimultaneousDownloads = new Label();
            this.numericUpDownDownloads = new NumericUpDown();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.labelRetries = new Label();
            this.numericUpDownRetries = new NumericUpDown();
            this.tableLayoutPanel4 = new TableLayoutPanel();
            this.comboBoxLanguage = new ComboBox();
            this.labelLanguage = new Label();
            this.linkLabelGetMoreLanguages = new LinkLabel();
            this.tableLayoutPanel5 = new TableLayoutPanel();
            this.textBoxPassword = new TextBox();
            this.checkBoxProtect = new CheckBox();
            this.tableLayoutPanel6 = new TableLayoutPanel();
            this.checkBoxHidden = new CheckBox();
            this.tableLayoutPanel7 = new TableLayoutPanel();
            this.checkBoxClearCompleted = new CheckBox();
            this.tableLayoutPanel8 = new TableLayoutPanel();
            this.checkBoxDownloadSpeedLimit = new CheckBox();
            this.numericUpDownDownloadSpeed = new NumericUpDown();
            this.label1 = new Label();
            this.tableLayoutPanel9 = new TableLayoutPanel();
            this.label2 = new Label();
            this.numericUpDownUploadSpeed = new NumericUpDown();
            this.checkBoxUploadSpeedLimit = new CheckBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.numericUpDownUploads.BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            this.numericUpDownDownloads.BeginInit();
            this.tableLayoutPanel3.SuspendLayout();
            this.numericUpDownRetries.BeginInit();
            this.tableLayoutPanel4.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            this.tableLayoutPanel6.SuspendLayout();
            this.tableLayoutPanel7.SuspendLayout();
            this.tableLayoutPanel8.SuspendLayout();
            this.numericUpDownDownloadSpeed.BeginInit();
            this.tableLayoutPanel9.SuspendLayout();
            this.numericUpDownUploadSpeed.BeginInit();
            base.SuspendLayout();
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.labelSimultaneousUploads, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.numericUpDownUploads, 1, 0);
            this.tableLayoutPanel1.Location = new Point(8, 62);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel1.Size = new Size(361, 27);
            this.tableLayoutPanel1.TabIndex = 0;
            this.labelSimultaneousUploads.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
            this.labelSimultaneousUploads.AutoSize = true;
            this.labelSimultaneousUploads.Location = new Point(3, 0);
            this.labelSimultaneousUploads.Name = "labelSimultaneousUploads";
            this.labelSimultaneousUploads.Size = new Size(110, 27);
            this.labelSimultaneousUploads.TabIndex = 0;
            this.labelSimultaneousUploads.Text = "Simultaneous uploads";
            this.labelSimultaneousUploads.TextAlign = ContentAlignment.MiddleLeft;
            this.numericUpDownUploads.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Top);
            this.numericUpDownUploads.Location = new Point(119, 3);
            NumericUpDown uploadsMinimumTarget = this.numericUpDownUploads;
            int[] bits = new int[4];
            bits[0] = 1;
            uploadsMinimumTarget.Minimum = new decimal(bits);
            this.numericUpDownUploads.Name = "numericUpDownUploads";
            this.numericUpDownUploads.Size = new Size(53, 20);
            this.numericUpDownUploads.TabIndex = 4;
            NumericUpDown uploadsValueTarget = this.numericUpDownUploads;
            int[] bits1 = new int[4];
            bits1[0] = 1;
            uploadsValueTarget.Value = new decimal(bits1);
            this.numericUpDownUploads.ValueChanged += new EventHandler(this.numericUpDownUploads_ValueChanged);
            this.buttonCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(294, 333);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonOK.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(213, 333);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.labelSimultaneousDownloads, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.numericUpDownDownloads, 1, 0);
            this.tableLayoutPanel2.Location = new Point(8, 95);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel2.Size = new Size(361, 27);
            this.tableLayoutPanel2.TabIndex = 10;
            this.labelSimultaneousDownloads.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
            this.labelSimultaneousDownloads.AutoSize = true;
            this.labelSimultaneousDownloads.Location = new Point(3, 0);
            this.labelSimultaneousDownloads.Name = "labelSimultaneousDownloads";
            this.labelSimultaneousDownloads.Size = new Size(124, 27);
            this.labelSimultaneousDownloads.TabIndex = 0;
            this.labelSimultaneousDownloads.Text = "Simultaneous downloads";
            this.labelSimultaneousDownloads.TextAlign = ContentAlignment.MiddleLeft;
            this.numericUpDownDownloads.Location = new Point(133, 3);
            NumericUpDown downloadsMinimumTarget = this.numericUpDownDownloads;
            int[] bits2 = new int[4];
            bits2[0] = 1;
            downloadsMinimumTarget.Minimum = new decimal(bits2);
            this.numericUpDownDownloads.Name = "numericUpDownDownloads";
            this.numericUpDownDownloads.Size = new Size(53, 20);
            this.numericUpDownDownloads.TabIndex = 4;
            NumericUpDown downloadsValueTarget = this.numericUpDownDownloads;
            int[] bits3 = new int[4];
            bits3[0] = 1;
            downloadsValueTarget.Value = new decimal(bits3);
            this.numericUpDownDownloads.ValueChanged += new EventHandler(this.numericUpDownDownloads_ValueChanged);
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel3.Controls.Add(this.labelRetries, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.numericUpDownRetries, 1, 0);
            this.tableLayoutPanel3.Location = new Point(8, 128);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel3.Size = new Size(361, 27);
            this.tableLayoutPanel3.TabIndex = 11;
            this.labelRetries.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
            this.labelRetries.AutoSize = true;
            this.labelRetries.Location = new Point(3, 0);
            this.labelRetries.Name = "labelRetries";
            this.labelRetries.Size = new Size(40, 27);
            this.labelRetries.TabIndex = 0;
            this.labelRetries.Text = "Retries";
            this.labelRetries.TextAlign = ContentAlignment.MiddleLeft;
            this.numericUpDownRetries.Location = new Point(49, 3);
            this.numericUpDownRetries.Name = "numericUpDownRetries";
            this.numericUpDownRetries.Size = new Size(53, 20);
            this.numericUpDownRetries.TabIndex = 4;
            this.tableLayoutPanel4.ColumnCount = 2;
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel4.Controls.Add(this.comboBoxLanguage, 1, 0);
            this.tableLayoutPanel4.Controls.Add(this.labelLanguage, 0, 0);
            this.tableLayoutPanel4.Location = new Point(8, 12);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 1;
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel4.Size = new Size(361, 27);
            this.tableLayoutPanel4.TabIndex = 12;
            this.comboBoxLanguage.DropDownHeight = 400;
            this.comboBoxLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxLanguage.DropDownWidth = 180;
            this.comboBoxLanguage.FormattingEnabled = true;
            this.comboBoxLanguage.IntegralHeight = false;
            this.comboBoxLanguage.Location = new Point(64, 3);
            this.comboBoxLanguage.MaxDropDownItems = 24;
            this.comboBoxLanguage.Name = "comboBoxLanguage";
            this.comboBoxLanguage.Size = new Size(203, 21);
            this.comboBoxLanguage.TabIndex = 0x2c;
            this.labelLanguage.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
            this.labelLanguage.AutoSize = true;
            this.labelLanguage.Location = new Point(3, 0);
            this.labelLanguage.Name = "labelLanguage";
            this.labelLanguage.Size = new Size(55, 27);
            this.labelLanguage.TabIndex = 0;
            this.labelLanguage.Text = "Language";
            this.labelLanguage.TextAlign = ContentAlignment.MiddleLeft;
            this.linkLabelGetMoreLanguages.AutoSize = true;
            this.linkLabelGetMoreLanguages.Location = new Point(11, 0x2a);
            this.linkLabelGetMoreLanguages.Name = "linkLabelGetMoreLanguages";
            this.linkLabelGetMoreLanguages.Size = new Size(0x70, 13);
            this.linkLabelGetMoreLanguages.TabIndex = 13;
            this.linkLabelGetMoreLanguages.TabStop = true;
            this.linkLabelGetMoreLanguages.Text = "Get More languages...";
            this.linkLabelGetMoreLanguages.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelGetMoreLanguages_LinkClicked);
            this.tableLayoutPanel5.ColumnCount = 2;
            this.tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel5.Controls.Add(this.textBoxPassword, 1, 0);
            this.tableLayoutPanel5.Controls.Add(this.checkBoxProtect, 0, 0);
            this.tableLayoutPanel5.Location = new Point(8, 0xa1);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 1;
            this.tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel5.Size = new Size(361, 27);
            this.tableLayoutPanel5.TabIndex = 14;
            this.textBoxPassword.Location = new Point(0xb0, 3);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new Size(0x5b, 20);
            this.textBoxPassword.TabIndex = 0x11;
            this.checkBoxProtect.AutoSize = true;
            this.checkBoxProtect.Location = new Point(3, 3);
            this.checkBoxProtect.Name = "checkBoxProtect";
            this.checkBoxProtect.Size = new Size(0xa7, 0x11);
            this.checkBoxProtect.TabIndex = 0x10;
            this.checkBoxProtect.Text = "Request password on start up";
            this.checkBoxProtect.UseVisualStyleBackColor = true;
            this.checkBoxProtect.Click += new EventHandler(this.checkBoxProtect_Click);
            this.tableLayoutPanel6.ColumnCount = 2;
            this.tableLayoutPanel6.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel6.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel6.Controls.Add(this.checkBoxHidden, 0, 0);
            this.tableLayoutPanel6.Location = new Point(8, 0xc2);
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            this.tableLayoutPanel6.RowCount = 1;
            this.tableLayoutPanel6.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel6.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel6.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel6.Size = new Size(361, 27);
            this.tableLayoutPanel6.TabIndex = 15;
            this.checkBoxHidden.AutoSize = true;
            this.checkBoxHidden.Location = new Point(3, 3);
            this.checkBoxHidden.Name = "checkBoxHidden";
            this.checkBoxHidden.Size = new Size(0x72, 0x11);
            this.checkBoxHidden.TabIndex = 0x10;
            this.checkBoxHidden.Text = "Show Hidden Files";
            this.checkBoxHidden.UseVisualStyleBackColor = true;
            this.tableLayoutPanel7.ColumnCount = 2;
            this.tableLayoutPanel7.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel7.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel7.Controls.Add(this.checkBoxClearCompleted, 0, 0);
            this.tableLayoutPanel7.Location = new Point(8, 0xe3);
            this.tableLayoutPanel7.Name = "tableLayoutPanel7";
            this.tableLayoutPanel7.RowCount = 1;
            this.tableLayoutPanel7.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel7.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel7.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel7.Size = new Size(361, 27);
            this.tableLayoutPanel7.TabIndex = 0x10;
            this.checkBoxClearCompleted.AutoSize = true;
            this.checkBoxClearCompleted.Location = new Point(3, 3);
            this.checkBoxClearCompleted.Name = "checkBoxClearCompleted";
            this.checkBoxClearCompleted.Size = new Size(0x66, 0x11);
            this.checkBoxClearCompleted.TabIndex = 0x10;
            this.checkBoxClearCompleted.Text = "Clear completed";
            this.checkBoxClearCompleted.UseVisualStyleBackColor = true;
            this.tableLayoutPanel8.ColumnCount = 3;
            this.tableLayoutPanel8.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel8.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel8.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 159f));
            this.tableLayoutPanel8.Controls.Add(this.checkBoxDownloadSpeedLimit, 0, 0);
            this.tableLayoutPanel8.Controls.Add(this.numericUpDownDownloadSpeed, 1, 0);
            this.tableLayoutPanel8.Controls.Add(this.label1, 2, 0);
            this.tableLayoutPanel8.Location = new Point(8, 260);
            this.tableLayoutPanel8.Name = "tableLayoutPanel8";
            this.tableLayoutPanel8.RowCount = 1;
            this.tableLayoutPanel8.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel8.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel8.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel8.Size = new Size(361, 27);
            this.tableLayoutPanel8.TabIndex = 0x11;
            this.checkBoxDownloadSpeedLimit.AutoSize = true;
            this.checkBoxDownloadSpeedLimit.Location = new Point(3, 3);
            this.checkBoxDownloadSpeedLimit.Name = "checkBoxDownloadSpeedLimit";
            this.checkBoxDownloadSpeedLimit.Size = new Size(0x84, 0x11);
            this.checkBoxDownloadSpeedLimit.TabIndex = 0x10;
            this.checkBoxDownloadSpeedLimit.Text = "Limit Download Speed";
            this.checkBoxDownloadSpeedLimit.UseVisualStyleBackColor = true;
            this.checkBoxDownloadSpeedLimit.Click += new EventHandler(this.checkBoxDownloadSpeedLimit_Click);
            this.numericUpDownDownloadSpeed.Location = new Point(0x8d, 3);
            NumericUpDown downloadSpeedMaximumTarget = this.numericUpDownDownloadSpeed;
            int[] bits4 = new int[4];
            bits4[0] = 0xf4240;
            downloadSpeedMaximumTarget.Maximum = new decimal(bits4);
            NumericUpDown downloadSpeedMinimumTarget = this.numericUpDownDownloadSpeed;
            int[] bits5 = new int[4];
            bits5[0] = 1;
            downloadSpeedMinimumTarget.Minimum = new decimal(bits5);
            this.numericUpDownDownloadSpeed.Name = "numericUpDownDownloadSpeed";
            this.numericUpDownDownloadSpeed.Size = new Size(0x3a, 20);
            this.numericUpDownDownloadSpeed.TabIndex = 0x11;
            NumericUpDown downloadSpeedValueTarget = this.numericUpDownDownloadSpeed;
            int[] bits6 = new int[4];
            bits6[0] = 100;
            downloadSpeedValueTarget.Value = new decimal(bits6);
            this.label1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
            this.label1.AutoSize = true;
            this.label1.Location = new Point(0xcd, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x99, 27);
            this.label1.TabIndex = 0x12;
            this.label1.Text = "KB/s";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            this.tableLayoutPanel9.ColumnCount = 3;
            this.tableLayoutPanel9.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel9.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel9.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 173f));
            this.tableLayoutPanel9.Controls.Add(this.label2, 0, 0);
            this.tableLayoutPanel9.Controls.Add(this.numericUpDownUploadSpeed, 0, 0);
            this.tableLayoutPanel9.Controls.Add(this.checkBoxUploadSpeedLimit, 0, 0);
            this.tableLayoutPanel9.Location = new Point(7, 0x125);
            this.tableLayoutPanel9.Name = "tableLayoutPanel9";
            this.tableLayoutPanel9.RowCount = 1;
            this.tableLayoutPanel9.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel9.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel9.RowStyles.Add(new RowStyle(SizeType.Absolute, 27f));
            this.tableLayoutPanel9.Size = new Size(361, 27);
            this.tableLayoutPanel9.TabIndex = 0x12;
            this.label2.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
            this.label2.AutoSize = true;
            this.label2.Location = new Point(0xbf, 0);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0xa7, 27);
            this.label2.TabIndex = 0x13;
            this.label2.Text = "KB/s";
            this.label2.TextAlign = ContentAlignment.MiddleLeft;
            this.numericUpDownUploadSpeed.Location = new Point(0x7f, 3);
            NumericUpDown uploadSpeedMaximumTarget = this.numericUpDownUploadSpeed;
            int[] bits7 = new int[4];
            bits7[0] = 0xf4240;
            uploadSpeedMaximumTarget.Maximum = new decimal(bits7);
            NumericUpDown uploadSpeedMinimumTarget = this.numericUpDownUploadSpeed;
            int[] bits8 = new int[4];
            bits8[0] = 1;
            uploadSpeedMinimumTarget.Minimum = new decimal(bits8);
            this.numericUpDownUploadSpeed.Name = "numericUpDownUploadSpeed";
            this.numericUpDownUploadSpeed.Size = new Size(0x3a, 20);
            this.numericUpDownUploadSpeed.TabIndex = 0x12;
            NumericUpDown uploadSpeedValueTarget = this.numericUpDownUploadSpeed;
            int[] bits9 = new int[4];
            bits9[0] = 100;
            uploadSpeedValueTarget.Value = new decimal(bits9);
            this.checkBoxUploadSpeedLimit.AutoSize = true;
            this.checkBoxUploadSpeedLimit.Location = new Point(3, 3);
            this.checkBoxUploadSpeedLimit.Name = "checkBoxUploadSpeedLimit";
            this.checkBoxUploadSpeedLimit.Size = new Size(0x76, 0x11);
            this.checkBoxUploadSpeedLimit.TabIndex = 0x10;
            this.checkBoxUploadSpeedLimit.Text = "Limit Upload Speed";
            this.checkBoxUploadSpeedLimit.UseVisualStyleBackColor = true;
            this.checkBoxUploadSpeedLimit.Click += new EventHandler(this.checkBoxUploadSpeedLimit_Click);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x176, 0x169);
            base.Controls.Add(this.tableLayoutPanel9);
            base.Controls.Add(this.tableLayoutPanel8);
            base.Controls.Add(this.tableLayoutPanel7);
            base.Controls.Add(this.tableLayoutPanel6);
            base.Controls.Add(this.tableLayoutPanel5);
            base.Controls.Add(this.linkLabelGetMoreLanguages);
            base.Controls.Add(this.tableLayoutPanel4);
            base.Controls.Add(this.tableLayoutPanel3);
            base.Controls.Add(this.tableLayoutPanel2);
            base.Controls.Add(this.buttonOK);
            base.Controls.Add(this.buttonCancel);
            base.Controls.Add(this.tableLayoutPanel1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FormOptions";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Options";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.numericUpDownUploads.EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.numericUpDownDownloads.EndInit();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.numericUpDownRetries.EndInit();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel5.PerformLayout();
            this.tableLayoutPanel6.ResumeLayout(false);
            this.tableLayoutPanel6.PerformLayout();
            this.tableLayoutPanel7.ResumeLayout(false);
            this.tableLayoutPanel7.PerformLayout();
            this.tableLayoutPanel8.ResumeLayout(false);
            this.tableLayoutPanel8.PerformLayout();
            this.numericUpDownDownloadSpeed.EndInit();
            this.tableLayoutPanel9.ResumeLayout(false);
            this.tableLayoutPanel9.PerformLayout();
            this.numericUpDownUploadSpeed.EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

    }
}
