/*
 * A dialog for editing the SMTP email settings, saved in the application settings store. The
 * constructor builds the controls, swaps their text for localized strings, then loads the saved
 * values. The test button checks the required fields and both addresses, then sends one message
 * synchronously using the current unsaved values. OK writes every field back under the same keys
 * that loading reads, passing the user name and password through Utils.ProtectString, which
 * loading reverses with UnProtectString. Cancel saves nothing.
 */
using System;
using System.Windows.Forms;
using System.Net.Mail;
using KRBTabControl;
using System.Drawing;
using System.ComponentModel;
using CloudClient.Export;

namespace CloudClient.Forms
{
    /// <summary>
    /// eMail Settings Class
    /// </summary>
    public class FormEmailSettings : Form
    {
        /// <summary>
        /// Container released in Dispose when it is not null.
        /// </summary>
        private IContainer components;
        private Label labelInfo;
        private TextBox textBoxPrefix;
        private Label labelDestinationAddress;
        private Label labelPort;
        private CheckBox checkBoxEnableSSL;
        private Label labelUser;
        private Label labelPassword;
        private TextBox textBoxServer;
        private TextBox textBoxUser;
        private TextBox textBoxPassword;
        /// <summary>
        /// A fixed drop-down list of ports 25, 465 and 587, so its Text is one of these values or
        /// empty.
        /// </summary>
        private ComboBox comboBoxPort;
        private Label labelFromAddress;
        private TextBox textBoxFrom;
        private Label labelFromName;
        private CheckBox checkBoxPrefix;
        private TextBox textBoxFromName;
        private TextBox textBoxDestination;
        private Button buttonTest;
        private Button buttonOK;
        private Button buttonCancel;
        private TableLayoutPanel tableLayoutPanel2;
        private GroupBox groupBoxFrom;
        private TableLayoutPanel tableLayoutPanel3;
        private Label labelServer;
        private GroupBox groupBoxServer;
        private TableLayoutPanel tableLayoutPanel4;
        private GroupBox groupBoxEmail;
        private TableLayoutPanel tableLayoutPanel5;

        /// <summary>
        /// The order is required: both Initialize helpers write to controls that exist only after
        /// InitializeComponent. InitializeText must also run after it, or the designer's English
        /// text would remain.
        /// </summary>
        public FormEmailSettings()
        {
            InitializeComponent();
            InitializeText();
            InitializeValues();
        }

        /// <summary>
        /// Each visible caption is replaced by the translation looked up under a fixed key,
        /// overwriting the text the designer set.
        /// </summary>
        void InitializeText()
        {
            Text = Localization2.Localizer.GetInstance().Translate("EMAILSETTINGS");
            labelInfo.Text = Localization2.Localizer.GetInstance().Translate("MAILINFO");
            groupBoxFrom.Text = Localization2.Localizer.GetInstance().Translate("EMAILADDRESS");
            labelFromAddress.Text = Localization2.Localizer.GetInstance().Translate("EMAIL");
            labelFromName.Text = Localization2.Localizer.GetInstance().Translate("NAME");
            groupBoxServer.Text = Localization2.Localizer.GetInstance().Translate("SMTPSERVER");
            groupBoxFrom.Text = Localization2.Localizer.GetInstance().Translate("EMAILADDRESS");
            labelServer.Text = Localization2.Localizer.GetInstance().Translate("SERVER");
            labelPort.Text = Localization2.Localizer.GetInstance().Translate("PORT");
            checkBoxEnableSSL.Text = Localization2.Localizer.GetInstance().Translate("ENABLESSL");
            labelUser.Text = Localization2.Localizer.GetInstance().Translate("USER");
            labelPassword.Text = Localization2.Localizer.GetInstance().Translate("PASSWORD");
            groupBoxEmail.Text = Localization2.Localizer.GetInstance().Translate("EMAIL");
            labelDestinationAddress.Text = Localization2.Localizer.GetInstance().Translate("DESTINATIONADDRESS");
            checkBoxPrefix.Text = Localization2.Localizer.GetInstance().Translate("ADDPREFIXTOSUBJECT");
            buttonTest.Text = Localization2.Localizer.GetInstance().Translate("SENDTESTEMAIL");
            buttonOK.Text = Localization2.Localizer.GetInstance().Translate("OK");
            buttonCancel.Text = Localization2.Localizer.GetInstance().Translate("CANCEL");
        }

        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The check stops at the first failure and shows one error box. The order is empty
        /// required fields, then the sender address, then the destination address. User, password
        /// and port are not checked here.
        /// </summary>
        private bool FieldsFilled()
        {
            if (this.textBoxServer.Text.Length > 0 &&
                this.textBoxFrom.Text.Length > 0 &&
                this.textBoxDestination.Text.Length > 0 &&
                this.textBoxFromName.Text.Length > 0)
            {
                if (!IsValidEmail(this.textBoxFrom.Text))
                {
                    MessageBox.Show(Localization2.Localizer.GetInstance().TranslateFormat("NOTVALIDEMAIL", this.textBoxFrom.Text), StringUtils.SizeFormatter.ProgramNameLong, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (!IsValidEmail(this.textBoxDestination.Text))
                {
                    MessageBox.Show(Localization2.Localizer.GetInstance().TranslateFormat("NOTVALIDEMAIL", this.textBoxDestination.Text), StringUtils.SizeFormatter.ProgramNameLong, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                return true;
            }
            else
            {
                MessageBox.Show(Localization2.Localizer.GetInstance().Translate("ENTERREQUIRED"), StringUtils.SizeFormatter.ProgramNameLong, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// The test uses the values currently in the form, not the saved ones, so a setup can be
        /// tried before pressing OK.
        /// </summary>
        private void buttonTest_Click(object sender, EventArgs e)
        {
            if (!FieldsFilled())
            {
                return;
            }
            try
            {
                MailMessage myMail = new MailMessage();
                SmtpClient myMailClient = new SmtpClient(this.textBoxServer.Text);
                myMail.From = new MailAddress(this.textBoxFrom.Text, this.textBoxFromName.Text);
                myMail.To.Add(this.textBoxDestination.Text);
                // With the default prefix "[Title] ", the subject becomes "[Title] Test eMail".
                // When the box is unchecked, the subject is just "Test eMail".
                myMail.Subject = ((this.checkBoxPrefix.Checked) ? textBoxPrefix.Text : "") + "Test eMail";
                myMail.Body = "This a test email sent from " + StringUtils.SizeFormatter.ProgramNameLong;
                myMail.IsBodyHtml = false;
                // If no port item is selected, Text is empty and Int32.Parse throws; the catch
                // below reports that as a send failure.
                myMailClient.Port = Int32.Parse(this.comboBoxPort.Text);
                // This must come before Credentials is assigned, because setting
                // UseDefaultCredentials resets Credentials and would discard the user name and
                // password.
                myMailClient.UseDefaultCredentials = false;
                myMailClient.EnableSsl = checkBoxEnableSSL.Checked;
                myMailClient.Credentials = new System.Net.NetworkCredential(this.textBoxUser.Text, this.textBoxPassword.Text);
                // Send blocks the UI thread until the server answers or fails, so the wait cursor
                // is the only sign of progress.
                this.Cursor = Cursors.WaitCursor;
                myMailClient.Send(myMail);
                MessageBox.Show(Localization2.Localizer.GetInstance().TranslateFormat("EMAILSENT", this.textBoxDestination.Text), StringUtils.SizeFormatter.ProgramNameLong, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // The cursor is reset before the error box so the dialog does not show a wait
                // cursor while the user reads the message.
                this.Cursor = Cursors.Default;
                MessageBox.Show(Localization2.Localizer.GetInstance().Translate("EMAILNOTSENT") + ": " + ex.Message, StringUtils.SizeFormatter.ProgramNameLong, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Reached after success or after the catch, so the cursor is always restored.
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Saves the fields exactly as entered, without the FieldsFilled check. Each key here must
        /// match the one read in InitializeValues, or the value is lost on the next open.
        /// </summary>
        void buttonOK_Click(object sender, EventArgs e)
        {
            AppServices.AppContext.GetInstance().Settings.SetValue("email.server", this.textBoxServer.Text);
            AppServices.AppContext.GetInstance().Settings.SetValue("email.from", this.textBoxFrom.Text);
            AppServices.AppContext.GetInstance().Settings.SetValue("email.fromname", this.textBoxFromName.Text);
            AppServices.AppContext.GetInstance().Settings.SetValue("email.destination", this.textBoxDestination.Text);
            AppServices.AppContext.GetInstance().Settings.SetValue("email.prefixenable", (object)this.checkBoxPrefix.Checked);
            AppServices.AppContext.GetInstance().Settings.SetValue("email.prefix", this.textBoxPrefix.Text);
            AppServices.AppContext.GetInstance().Settings.SetValue("email.port", this.comboBoxPort.Text);
            // User name and password are stored only in protected form. InitializeValues applies
            // UnProtectString to read them back, so the two calls must stay paired.
            AppServices.AppContext.GetInstance().Settings.SetValue("email.user", Utils.ProtectString(this.textBoxUser.Text));
            AppServices.AppContext.GetInstance().Settings.SetValue("email.password", Utils.ProtectString(this.textBoxPassword.Text));
            AppServices.AppContext.GetInstance().Settings.SetValue("email.enablessl", (object)this.checkBoxEnableSSL.Checked);
            this.Close();
        }

        /// <summary>
        /// The defaults apply only when a key is absent: prefix and SSL on, port 587, and a prefix
        /// of the assembly title in brackets followed by a space.
        /// </summary>
        void InitializeValues()
        {
            this.textBoxServer.Text = AppServices.AppContext.GetInstance().Settings.GetString("email.server", "");
            this.textBoxFrom.Text = AppServices.AppContext.GetInstance().Settings.GetString("email.from", "");
            this.textBoxFromName.Text = AppServices.AppContext.GetInstance().Settings.GetString("email.fromname", "");
            this.textBoxDestination.Text = AppServices.AppContext.GetInstance().Settings.GetString("email.destination", "");
            this.checkBoxPrefix.Checked = AppServices.AppContext.GetInstance().Settings.GetBool("email.prefixenable", true);
            this.textBoxPrefix.Text = AppServices.AppContext.GetInstance().Settings.GetString("email.prefix", "[" + StringUtils.SizeFormatter.ProgramNameLong + "] ");
            // Because the port combo is a drop-down list, a stored port other than 25, 465 or 587
            // does not show as selected.
            this.comboBoxPort.Text = AppServices.AppContext.GetInstance().Settings.GetString("email.port", "587");
            this.textBoxUser.Text = Utils.UnProtectString(AppServices.AppContext.GetInstance().Settings.GetString("email.user", ""));
            this.textBoxPassword.Text = Utils.UnProtectString(AppServices.AppContext.GetInstance().Settings.GetString("email.password", ""));
            this.checkBoxEnableSSL.Checked = AppServices.AppContext.GetInstance().Settings.GetBool("email.enablessl", true);
        }

        /// <summary>
        /// Disposes the components container when present, then lets the base form dispose its
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style layout. Every container is suspended before children are added and
        /// resumed at the end, so layout is computed once. The captions set here are overwritten by
        /// InitializeText. AcceptButton makes Enter trigger OK, which saves, and CancelButton makes
        /// Escape trigger Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelInfo = new Label();
            this.labelDestinationAddress = new Label();
            this.labelPort = new Label();
            this.checkBoxEnableSSL = new CheckBox();
            this.labelUser = new Label();
            this.labelPassword = new Label();
            this.textBoxServer = new TextBox();
            this.textBoxUser = new TextBox();
            this.textBoxPassword = new TextBox();
            this.comboBoxPort = new ComboBox();
            this.labelFromAddress = new Label();
            this.textBoxFrom = new TextBox();
            this.labelFromName = new Label();
            this.textBoxFromName = new TextBox();
            this.textBoxDestination = new TextBox();
            this.textBoxPrefix = new TextBox();
            this.checkBoxPrefix = new CheckBox();
            this.buttonTest = new Button();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.groupBoxFrom = new GroupBox();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.labelServer = new Label();
            this.groupBoxServer = new GroupBox();
            this.tableLayoutPanel4 = new TableLayoutPanel();
            this.groupBoxEmail = new GroupBox();
            this.tableLayoutPanel5 = new TableLayoutPanel();
            this.tableLayoutPanel2.SuspendLayout();
            this.groupBoxFrom.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.groupBoxServer.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.groupBoxEmail.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            this.SuspendLayout();

            this.labelInfo.Location = new Point(13, 13);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new Size(395, 30);
            this.labelInfo.TabIndex = 0;
            this.labelInfo.Text = "Air Explorer can send emails on certain events. Enter your email configuration here.";

            this.labelDestinationAddress.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelDestinationAddress.AutoSize = true;
            this.labelDestinationAddress.Location = new Point(3, 0);
            this.labelDestinationAddress.Name = "labelDestinationAddress";
            this.labelDestinationAddress.Size = new Size(130, 30);
            this.labelDestinationAddress.TabIndex = 0;
            this.labelDestinationAddress.Text = "Destination email address:";
            this.labelDestinationAddress.TextAlign = ContentAlignment.MiddleLeft;

            this.labelPort.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelPort.AutoSize = true;
            this.labelPort.Location = new Point(252, 0);
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new Size(29, 27);
            this.labelPort.TabIndex = 2;
            this.labelPort.Text = "Port:";
            this.labelPort.TextAlign = ContentAlignment.MiddleLeft;

            this.checkBoxEnableSSL.AutoSize = true;
            this.checkBoxEnableSSL.Location = new Point(3, 82);
            this.checkBoxEnableSSL.Name = "checkBoxEnableSSL";
            this.checkBoxEnableSSL.Size = new Size(82, 17);
            this.checkBoxEnableSSL.TabIndex = 8;
            this.checkBoxEnableSSL.Text = "Enable SSL";
            this.checkBoxEnableSSL.UseVisualStyleBackColor = true;

            this.labelUser.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelUser.AutoSize = true;
            this.labelUser.Location = new Point(3, 27);
            this.labelUser.Name = "labelUser";
            this.labelUser.Size = new Size(32, 26);
            this.labelUser.TabIndex = 4;
            this.labelUser.Text = "User:";
            this.labelUser.TextAlign = ContentAlignment.MiddleLeft;

            this.labelPassword.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new Point(3, 53);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new Size(56, 26);
            this.labelPassword.TabIndex = 6;
            this.labelPassword.Text = "Password:";
            this.labelPassword.TextAlign = ContentAlignment.MiddleLeft;

            this.textBoxServer.Location = new Point(91, 3);
            this.textBoxServer.Name = "textBoxServer";
            this.textBoxServer.Size = new Size(141, 20);
            this.textBoxServer.TabIndex = 1;

            this.textBoxUser.Location = new Point(91, 30);
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxUser.Size = new Size(141, 20);
            this.textBoxUser.TabIndex = 5;

            this.textBoxPassword.Location = new Point(91, 56);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new Size(141, 20);
            this.textBoxPassword.TabIndex = 7;
            this.textBoxPassword.UseSystemPasswordChar = true;

            this.comboBoxPort.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxPort.FormattingEnabled = true;
            this.comboBoxPort.Items.AddRange(new object[] { "25", "465", "587" });
            this.comboBoxPort.Location = new Point(287, 3);
            this.comboBoxPort.Name = "comboBoxPort";
            this.comboBoxPort.Size = new Size(87, 21);
            this.comboBoxPort.TabIndex = 3;

            this.labelFromAddress.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelFromAddress.AutoSize = true;
            this.labelFromAddress.Location = new Point(3, 32);
            this.labelFromAddress.Name = "labelFromAddress";
            this.labelFromAddress.Size = new Size(60, 33);
            this.labelFromAddress.TabIndex = 2;
            this.labelFromAddress.Text = "From email:";
            this.labelFromAddress.TextAlign = ContentAlignment.MiddleLeft;

            this.textBoxFrom.Location = new Point(73, 35);
            this.textBoxFrom.Name = "textBoxFrom";
            this.textBoxFrom.Size = new Size(141, 20);
            this.textBoxFrom.TabIndex = 3;

            this.labelFromName.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelFromName.AutoSize = true;
            this.labelFromName.Location = new Point(3, 0);
            this.labelFromName.Name = "labelFromName";
            this.labelFromName.Size = new Size(64, 32);
            this.labelFromName.TabIndex = 0;
            this.labelFromName.Text = "From Name:";
            this.labelFromName.TextAlign = ContentAlignment.MiddleLeft;

            this.textBoxFromName.Location = new Point(73, 3);
            this.textBoxFromName.Name = "textBoxFromName";
            this.textBoxFromName.Size = new Size(141, 20);
            this.textBoxFromName.TabIndex = 1;

            this.textBoxDestination.Location = new Point(139, 3);
            this.textBoxDestination.Name = "textBoxDestination";
            this.textBoxDestination.Size = new Size(141, 20);
            this.textBoxDestination.TabIndex = 1;

            this.textBoxPrefix.Location = new Point(158, 3);
            this.textBoxPrefix.Name = "textBoxPrefix";
            this.textBoxPrefix.Size = new Size(141, 20);
            this.textBoxPrefix.TabIndex = 1;

            this.checkBoxPrefix.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.checkBoxPrefix.AutoSize = true;
            this.checkBoxPrefix.Location = new Point(3, 3);
            this.checkBoxPrefix.Name = "checkBoxPrefix";
            this.checkBoxPrefix.Size = new Size(149, 21);
            this.checkBoxPrefix.TabIndex = 0;
            this.checkBoxPrefix.Text = "Add a prefix to the subject";
            this.checkBoxPrefix.UseVisualStyleBackColor = true;

            this.buttonTest.AutoSize = true;
            this.buttonTest.Location = new Point(15, 392);
            this.buttonTest.Name = "buttonTest";
            this.buttonTest.Size = new Size(90, 23);
            this.buttonTest.TabIndex = 4;
            this.buttonTest.Text = "Sent Test email";
            this.buttonTest.UseVisualStyleBackColor = true;
            this.buttonTest.Click += new EventHandler(this.buttonTest_Click);

            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.Location = new Point(252, 422);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);

            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(333, 422);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;

            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.textBoxPrefix, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.checkBoxPrefix, 0, 0);
            this.tableLayoutPanel2.Location = new Point(9, 55);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new Size(377, 27);
            this.tableLayoutPanel2.TabIndex = 1;

            this.groupBoxFrom.Controls.Add(this.tableLayoutPanel3);
            this.groupBoxFrom.Location = new Point(15, 46);
            this.groupBoxFrom.Name = "groupBoxFrom";
            this.groupBoxFrom.Size = new Size(389, 97);
            this.groupBoxFrom.TabIndex = 1;
            this.groupBoxFrom.TabStop = false;
            this.groupBoxFrom.Text = "Email Address";

            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.Controls.Add(this.textBoxFrom, 1, 1);
            this.tableLayoutPanel3.Controls.Add(this.labelFromAddress, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.labelFromName, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.textBoxFromName, 1, 0);
            this.tableLayoutPanel3.Location = new Point(6, 21);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel3.Size = new Size(377, 65);
            this.tableLayoutPanel3.TabIndex = 0;

            this.labelServer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelServer.AutoSize = true;
            this.labelServer.Location = new Point(3, 0);
            this.labelServer.Name = "labelServer";
            this.labelServer.Size = new Size(41, 27);
            this.labelServer.TabIndex = 0;
            this.labelServer.Text = "Server:";
            this.labelServer.TextAlign = ContentAlignment.MiddleLeft;

            this.groupBoxServer.Controls.Add(this.tableLayoutPanel4);
            this.groupBoxServer.Location = new Point(16, 150);
            this.groupBoxServer.Name = "groupBoxServer";
            this.groupBoxServer.Size = new Size(388, 136);
            this.groupBoxServer.TabIndex = 2;
            this.groupBoxServer.TabStop = false;
            this.groupBoxServer.Text = "SMTP Server";

            this.tableLayoutPanel4.ColumnCount = 4;
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel4.Controls.Add(this.labelServer, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.checkBoxEnableSSL, 0, 3);
            this.tableLayoutPanel4.Controls.Add(this.labelUser, 0, 1);
            this.tableLayoutPanel4.Controls.Add(this.textBoxPassword, 1, 2);
            this.tableLayoutPanel4.Controls.Add(this.labelPassword, 0, 2);
            this.tableLayoutPanel4.Controls.Add(this.textBoxUser, 1, 1);
            this.tableLayoutPanel4.Controls.Add(this.textBoxServer, 1, 0);
            this.tableLayoutPanel4.Controls.Add(this.comboBoxPort, 3, 0);
            this.tableLayoutPanel4.Controls.Add(this.labelPort, 2, 0);
            this.tableLayoutPanel4.Location = new Point(5, 19);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 4;
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel4.Size = new Size(377, 104);
            this.tableLayoutPanel4.TabIndex = 1;

            this.groupBoxEmail.Controls.Add(this.tableLayoutPanel5);
            this.groupBoxEmail.Controls.Add(this.tableLayoutPanel2);
            this.groupBoxEmail.Location = new Point(15, 293);
            this.groupBoxEmail.Name = "groupBoxEmail";
            this.groupBoxEmail.Size = new Size(389, 93);
            this.groupBoxEmail.TabIndex = 3;
            this.groupBoxEmail.TabStop = false;
            this.groupBoxEmail.Text = "eMail";

            this.tableLayoutPanel5.ColumnCount = 2;
            this.tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel5.Controls.Add(this.textBoxDestination, 1, 0);
            this.tableLayoutPanel5.Controls.Add(this.labelDestinationAddress, 0, 0);
            this.tableLayoutPanel5.Location = new Point(9, 19);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 1;
            this.tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel5.Size = new Size(377, 30);
            this.tableLayoutPanel5.TabIndex = 0;

            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(420, 457);
            this.Controls.Add(this.groupBoxEmail);
            this.Controls.Add(this.groupBoxServer);
            this.Controls.Add(this.groupBoxFrom);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonTest);
            this.Controls.Add(this.labelInfo);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormEmailSettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Email Settings";
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.groupBoxFrom.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.groupBoxServer.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.groupBoxEmail.ResumeLayout(false);
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel5.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
