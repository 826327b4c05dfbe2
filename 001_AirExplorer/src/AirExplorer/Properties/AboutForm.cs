/*
 * Shows an about dialog whose labels are filled once at construction from the license checker and
 * the localizer. The designer layout is built first, then the version, license holder, expiry and
 * activation code overwrite the placeholder texts. Clicking the background panel closes the form.
 * The two link handlers open the site or a link clicked in the rich text box, and ignore any
 * failure to launch it.
 */
using System;
using System.Windows.Forms;
using Renci.Writers;
using Renci.Consumers;
using AirExplorer.Composer;
using Localization2;

namespace AirExplorer.Properties
{
    internal class AboutForm : Form
    {
        private System.ComponentModel.IContainer components;
        private TranslucentPanel translucentPanel1;
        private RichTextBoxTransparent richTextBoxTransparent1;
        private LinkLabel linkLabel1;
        private Label labelValidUntil;
        private Label labelLicense;
        private Label labelVersion;
        public AboutForm()
        {
            this.LoadInfo();
        }
        private void LoadInfo()
        {
            // This must run before any label is assigned, because it creates the controls; the
            // sample texts it sets are replaced or cleared below.
            this.InitializeComponent();
            this.Text = Localizer.GetInstance().Translate("ABOUT");
            this.labelVersion.Text = Localizer.GetInstance().Translate("VERSION") + " " + AppInfo.GetVersion();
            if (LicenseChecker.IsLicensed())
            {
                this.labelVersion.Text += " Pro";
                this.labelLicense.Text = LicenseChecker.LicensedTo;
                // An expiry more than 5000 days away is shown as unlimited. For example, a date
                // 6000 days ahead gives UNLIMITEDTIMEPRO, while one 365 days ahead gives PROUNTIL
                // with the short date.
                if (LicenseChecker.ExpirationDate - DateTime.Now > new TimeSpan(5000, 0, 0, 0))
                {
                    this.labelValidUntil.Text = Localizer.GetInstance().Translate("UNLIMITEDTIMEPRO");
                }
                else
                {
                    this.labelValidUntil.Text = Localizer.GetInstance().TranslateFormat("PROUNTIL", new object[]
					{
						LicenseChecker.ExpirationDate.ToShortDateString()
					});
                }
                Label label = this.labelValidUntil;
                label.Text = label.Text + Environment.NewLine + "Activation Code: " + LicenseChecker.ActivationCode;
                // Returning here stops the unlicensed branch from clearing the labels just filled.
                return;
            }
            // When unlicensed, the designer sample texts are cleared so only the version line
            // stays visible.
            this.labelLicense.Text = "";
            this.labelValidUntil.Text = "";
        }
        private void translucentPanel1_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.filehub.example/");
            }
            catch
            {
            }
        }
        private void richTextBoxTransparent1_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(e.LinkText);
            }
            catch
            {
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            this.translucentPanel1 = new TranslucentPanel();
            this.linkLabel1 = new LinkLabel();
            this.labelValidUntil = new Label();
            this.labelLicense = new Label();
            this.labelVersion = new Label();
            this.richTextBoxTransparent1 = new RichTextBoxTransparent();
            this.translucentPanel1.SuspendLayout();
            base.SuspendLayout();
            this.translucentPanel1.BackColor = System.Drawing.Color.Transparent;
            this.translucentPanel1.BackgroundImage = CloudClient.Properties.Resources.airexplorer_acercade;
            this.translucentPanel1.BackgroundImageLayout = ImageLayout.Stretch;
            this.translucentPanel1.Controls.Add(this.linkLabel1);
            this.translucentPanel1.Controls.Add(this.labelValidUntil);
            this.translucentPanel1.Controls.Add(this.labelLicense);
            this.translucentPanel1.Controls.Add(this.labelVersion);
            this.translucentPanel1.Controls.Add(this.richTextBoxTransparent1);
            this.translucentPanel1.Dock = DockStyle.Fill;
            this.translucentPanel1.Location = new System.Drawing.Point(0, 0);
            this.translucentPanel1.Name = "translucentPanel1";
            this.translucentPanel1.Size = new System.Drawing.Size(500, 301);
            this.translucentPanel1.TabIndex = 0;
            this.translucentPanel1.Click += new EventHandler(this.translucentPanel1_Click);
            this.linkLabel1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.BackColor = System.Drawing.Color.Transparent;
            this.linkLabel1.ForeColor = System.Drawing.Color.White;
            this.linkLabel1.LinkColor = System.Drawing.Color.White;
            this.linkLabel1.Location = new System.Drawing.Point(180, 279);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(100, 13);
            this.linkLabel1.TabIndex = 4;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "www.filehub.example";
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            this.labelValidUntil.Location = new System.Drawing.Point(25, 109);
            this.labelValidUntil.Name = "labelValidUntil";
            this.labelValidUntil.Size = new System.Drawing.Size(451, 29);
            this.labelValidUntil.TabIndex = 2;
            this.labelValidUntil.Text = "Pro version valid until 12/12/2015";
            this.labelLicense.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.labelLicense.Location = new System.Drawing.Point(25, 79);
            this.labelLicense.Name = "labelLicense";
            this.labelLicense.Size = new System.Drawing.Size(263, 30);
            this.labelLicense.TabIndex = 1;
            this.labelLicense.Text = "Licensed to Sample User (user@mail.example)";
            this.labelVersion.AutoSize = true;
            this.labelVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.labelVersion.Location = new System.Drawing.Point(25, 64);
            this.labelVersion.Name = "label1";
            this.labelVersion.Size = new System.Drawing.Size(78, 15);
            this.labelVersion.TabIndex = 0;
            this.labelVersion.Text = "Version 5.4.3";
            this.richTextBoxTransparent1.BorderStyle = BorderStyle.None;
            this.richTextBoxTransparent1.Location = new System.Drawing.Point(28, 141);
            this.richTextBoxTransparent1.Name = "richTextBoxTransparent1";
            this.richTextBoxTransparent1.ReadOnly = true;
            this.richTextBoxTransparent1.ScrollBars = RichTextBoxScrollBars.ForcedVertical;
            this.richTextBoxTransparent1.Size = new System.Drawing.Size(448, 117);
            this.richTextBoxTransparent1.TabIndex = 3;
            this.richTextBoxTransparent1.Text = resources.GetString("richTextBoxTransparent1.Text");
            this.richTextBoxTransparent1.LinkClicked += new LinkClickedEventHandler(this.richTextBoxTransparent1_LinkClicked);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(500, 301);
            base.Controls.Add(this.translucentPanel1);
            base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FormAbout";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About";
            this.translucentPanel1.ResumeLayout(false);
            this.translucentPanel1.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
