/*
 * Shows a modal dialog that takes an activation code, sends it to an activation web service on a
 * BackgroundWorker thread, and turns the reply into either a saved license file or a message for
 * the user. Clicking OK shows a full-size progress overlay and starts the worker with the text box
 * contents. DoWork builds the request from the machine's hardware id, the code and an MD5
 * validation value, maps short status replies to messages, and otherwise treats the reply as a
 * license to check and store. Its message string travels through the worker's Result to
 * RunWorkerCompleted, which runs back on the UI thread. That handler hides the overlay, then
 * either closes with DialogResult.OK when the string is exactly "OK" or shows the message and
 * leaves the dialog open for another try.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.Security.Cryptography;
namespace CloudClient
{
    /// <summary>
    /// Activation dialog; the caller reads DialogResult to learn whether activation succeeded (OK)
    /// or was abandoned (Cancel).
    /// </summary>
    class ActivationForm : Form
    {
        /// <summary>
        /// Container for designer components, released in Dispose when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelPlease;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        /// <summary>
        /// Runs the network call and license check off the UI thread so the dialog stays responsive
        /// while the marquee animates.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        /// <summary>
        /// Overlay shown while the worker runs; it hides the input controls so the code cannot be
        /// edited or resubmitted mid-request.
        /// </summary>
        private System.Windows.Forms.Panel panelActivating;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label labelActivating;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.Label labelEmail;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.TextBox textBoxEmail;
        public ActivationForm()
        {
            // Must run first: it creates the controls and sets English defaults, which the
            // localized strings below then overwrite.
            InitializeComponent ();
            Text = Localization2.Localizer.GetInstance ().Translate ("ACTIVATEPRO");
            labelActivating.Text = Localization2.Localizer.GetInstance ().Translate ("ACTIVATING");
            buttonCancel.Text = Localization2.Localizer.GetInstance ().Translate ("CANCEL");
            buttonOK.Text = Localization2.Localizer.GetInstance ().Translate ("OK");
            labelPlease.Text = Localization2.Localizer.GetInstance ().Translate ("PLEASEAACTIVATE");
            linkLabel1.Text = Localization2.Localizer.GetInstance ().Translate ("GETPROVERSION");
        }
        void buttonCancel_Click (object e, System.EventArgs f)
        {
            DialogResult = DialogResult.Cancel;
            Close ();
        }
        void buttonOK_Click (object e, System.EventArgs f)
        {
            // Setting DialogResult to None keeps the modal dialog open while activation is in
            // progress.
            DialogResult = DialogResult.None;
            panelActivating.Visible = true;
            progressBar1.Style = ProgressBarStyle.Marquee;
            // The code is read here on the UI thread and passed in as the argument, because DoWork
            // runs on another thread and should not touch the controls.
            backgroundWorker1.RunWorkerAsync ((string) textBox1.Text);
        }
        void backgroundWorker1_DoWork (object e, System.ComponentModel.DoWorkEventArgs f)
        {
            string message = "";
            // The hardware id ties the activation request to this machine.
            string hardwareId = HardwareId.GetId ();
            string activationCode = (string) f.Argument;
            // MD5 of hardware id, code and a fixed suffix, sent as the val parameter alongside the
            // other two values.
            string validation = AppInfo.ComputeMd5Hash (hardwareId + activationCode + "{YOUR-ACTIVATION-SALT}");
            WebClient client = new WebClient ();
            try	
            {
        	    string content = client.DownloadString ("http://www.vendor.example/store/activate.php?hd=" + hardwareId + "&act=" + activationCode + "&val=" + validation);
                // A status reply maps to a message: for example a reply of exactly "3" yields the
                // translated ALREADYACTIVATED text, and any reply beginning with "err" gets the
                // generic retry message. A reply matching none of these is treated as license
                // content.
                if (content == "2") message = "Activation Code is invalid, please check it or contact support@vendor.example";
                else if (content == "3") message = Localization2.Localizer.GetInstance ().Translate ("ALREADYACTIVATED");
                else if (content == "4") message = Localization2.Localizer.GetInstance ().Translate ("WRONGACTIVATION");
                else if (content == "5") message = "Internal error while activating the license, contact support@vendor.example";
                else if (content == "6") message = "There was an error activating the license contact support@vendor.example or try it again later";
                else if (content.StartsWith ("err")) message = "There was an error activating the license contact support@vendor.example or try it again later";
                else
                {
                    // Encoded key passed to the signature check below.
                    string key = "MIIBKjCB4wYHKoZIzj0CATCB1wIBATAsBgcqhkjOPQEBAiEA/////wAAAAEAAAAAAAAAAAAAAAD///////////////8wWwQg/////wAAAAEAAAAAAAAAAAAAAAD///////////////wEIFrGNdiqOpPns+u9VXaYhrxlHQawzFOw9jvOPD4n0mBLAxUAxJ02CIbnBJNqZnjhE50mt4GffpAEIQNrF9Hy4SxCR/i85uVjpEDydwN9gS3rM6D0oTlF2JjClgIhAP////8AAAAA//////////+85vqtpxeehPO5ysL8YyVRAgEBA0IABN57je36nCXXbQJsj/oNMqLU0wVnhw2prFtEImm8btBfmUZUbJDflR7Hul/V5oeJBqP27UAG91VnsDIjrp0LJKc=";
                    // The raw reply is parsed as a license; a parse failure is caught below and
                    // reported with the exception text.
                    License license = License.Load (content);
                    // Validate, ExpirationDate, And and Signature (with the key) are chained, and
                    // AssertValidLicense yields the issues found; an empty sequence leaves message
                    // empty.
                    IEnumerable <ValidationIssue> failures = LicenseCrypto.Signature (LicenseCrypto.ExpirationDate (LicenseCrypto.Validate (license)).And (), key).AssertValidLicense ();
                    foreach (ValidationIssue myResult in failures)
                    {
                        // An expiry issue reports the license's expiration as a short date; any
                        // other issue gives the generic invalid-license text. Each issue
                        // overwrites message, so with several issues the last one's text is the
                        // one shown.
                        if (myResult is ExpiredIssue) message = Localization2.Localizer.GetInstance ().TranslateFormat ("LICENSEEXPIRED", new object[] { license.Expiration.ToShortDateString () });
                        else message = Localization2.Localizer.GetInstance ().Translate ("INVALIDLICENSE");
                    }
                    // An empty message means the reply was not a status code and passed every
                    // check.
                    if (message.Length == 0)
                    {
                        // The license XML is written to the data folder, replacing any existing
                        // file, before CheckLicenseState runs.
                        File.WriteAllText (Path.Combine(AppConfiguration.AppSettings.GetInstance ().configStore.GetDataFolder (),"license.xml"),content);
                        LicenseChecker.CheckLicenseState ();
                        if (LicenseChecker.IsLicensed ()) message = "OK";
                        else message = "OK";
                    }
                }
            }
	        catch (Exception exc)
	        {
                // Any exception from the download, parsing, checks or file write lands here, so
                // the worker still produces a message and the dialog gets an answer.
                message = "There was an error activating the license contact support@vendor.example or try it again later: " + exc.ToString();
            }
            // Result is the single hand-off to RunWorkerCompleted; it carries either "OK" or text
            // to show the user.
            f.Result = message;
    	}
        void backgroundWorker1_RunWorkerCompleted (object e, System.ComponentModel.RunWorkerCompletedEventArgs f)
        {
            // Runs on the UI thread, so the controls can be changed here directly.
            string result = (string) f.Result;
            panelActivating.Visible = false;
            // Success is the exact string "OK"; every other value is shown to the user as it
            // stands.
            if (result == "OK")
            {
                MessageBox.Show (Localization2.Localizer.GetInstance ().Translate ("ACTIVATESUCCESS"),AppInfo.GetProductName (), MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.OK;
                Close ();
            }
            else
            {
                // The dialog stays open with the overlay hidden, so the user can correct the code
                // and press OK again.
                MessageBox.Show (result,AppInfo.GetProductName (), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        void linkLabel1_LinkClicked (object e, LinkLabelLinkClickedEventArgs f)
        {
           try	
           {
        		// Opens the pricing address with the system's default handler.
        		System.Diagnostics.Process.Start (AppInfo.GetPricingUrl ());
    	   }
		   catch 
		   {
		   }
        }
        protected override void Dispose (bool e)
        {
            // The designer components are released only on explicit disposal (e true), not during
            // finalization.
            if (e && components != null) components.Dispose ();
            base.Dispose (e);
        }
        void InitializeComponent ()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (ActivationForm));
            labelPlease = new System.Windows.Forms.Label ();
            pictureBox1 = new System.Windows.Forms.PictureBox ();
            textBox1 = new System.Windows.Forms.TextBox ();
            buttonOK = new System.Windows.Forms.Button ();
            buttonCancel = new System.Windows.Forms.Button ();
            backgroundWorker1 = new System.ComponentModel.BackgroundWorker ();
            panelActivating = new System.Windows.Forms.Panel ();
            progressBar1 = new System.Windows.Forms.ProgressBar ();
            labelActivating = new System.Windows.Forms.Label ();
            linkLabel1 = new System.Windows.Forms.LinkLabel ();
            labelName = new System.Windows.Forms.Label ();
            labelEmail = new System.Windows.Forms.Label ();
            textBoxName = new System.Windows.Forms.TextBox ();
            textBoxEmail = new System.Windows.Forms.TextBox ();
            ((System.ComponentModel.ISupportInitialize) pictureBox1).BeginInit ();
            panelActivating.SuspendLayout ();
            this.SuspendLayout ();
            // 
            // labelPlease
            // 
            labelPlease.Location = new System.Drawing.Point (50, 9);
            labelPlease.Name = "labelPlease";
            labelPlease.Size = new System.Drawing.Size (354, 40);
            labelPlease.TabIndex = 0;
            labelPlease.Text = "Please enter the Activation Code you received when you bought Ari Explorer Pro";
            // 
            // pictureBox1
            // 
            pictureBox1.Image = ((System.Drawing.Image) (CloudClient.Properties.Resources.GetActivationImage ()));
            pictureBox1.Location = new System.Drawing.Point (12, 9);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size (32, 32);
            pictureBox1.TabIndex = 2;
            pictureBox1.TabStop = false;
            // 
            // textBox1
            // 
            textBox1.Location = new System.Drawing.Point (12, 47);
            textBox1.Name = "textBox1";
            textBox1.Size = new System.Drawing.Size (392, 20);
            textBox1.TabIndex = 3;
            // 
            // buttonOK
            // 
            buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            buttonOK.Location = new System.Drawing.Point (249, 73);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size (75, 23);
            buttonOK.TabIndex = 11;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += new System.EventHandler (buttonOK_Click);
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            // Clicking Cancel on the modal dialog closes it with DialogResult.Cancel through this
            // property as well as through the click handler.
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point (330, 73);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size (75, 23);
            buttonCancel.TabIndex = 10;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += new System.EventHandler (buttonCancel_Click);
            // 
            // backgroundWorker1
            // 
            backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler (backgroundWorker1_DoWork);
            backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler (backgroundWorker1_RunWorkerCompleted);
            // 
            // panelActivating
            // 
            panelActivating.Controls.Add (progressBar1);
            panelActivating.Controls.Add (labelActivating);
            // Docked to fill the whole client area and hidden at start; buttonOK_Click makes it
            // visible.
            panelActivating.Dock = System.Windows.Forms.DockStyle.Fill;
            panelActivating.Location = new System.Drawing.Point (0, 0);
            panelActivating.Name = "panelActivating";
            panelActivating.Size = new System.Drawing.Size (417, 107);
            panelActivating.TabIndex = 12;
            // Remains hidden until OK is clicked; RunWorkerCompleted hides it again.
            panelActivating.Visible = false;
            // 
            // progressBar1
            // 
            progressBar1.Location = new System.Drawing.Point (15, 52);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new System.Drawing.Size (389, 23);
            progressBar1.TabIndex = 1;
            // 
            // labelActivating
            // 
            labelActivating.AutoSize = true;
            labelActivating.Location = new System.Drawing.Point (12, 19);
            labelActivating.Name = "labelActivating";
            labelActivating.Size = new System.Drawing.Size (169, 13);
            labelActivating.TabIndex = 0;
            labelActivating.Text = "Activating License. Please Wait ...";
            // 
            // linkLabel1
            // 
            linkLabel1.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            linkLabel1.Location = new System.Drawing.Point (9, 78);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new System.Drawing.Size (194, 16);
            linkLabel1.TabIndex = 13;
            linkLabel1.TabStop = true;
            linkLabel1.Text = "Buy the Pro version";
            linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler (linkLabel1_LinkClicked);
            // 
            // labelName
            // 
            labelName.AutoSize = true;
            labelName.Location = new System.Drawing.Point (13, 74);
            labelName.Name = "labelName";
            labelName.Size = new System.Drawing.Size (38, 13);
            labelName.TabIndex = 14;
            labelName.Text = "Name:";
            labelName.Visible = false;
            // 
            // labelEmail
            // 
            labelEmail.AutoSize = true;
            labelEmail.Location = new System.Drawing.Point (13, 97);
            labelEmail.Name = "labelEmail";
            labelEmail.Size = new System.Drawing.Size (34, 13);
            labelEmail.TabIndex = 15;
            labelEmail.Text = "email:";
            labelEmail.Visible = false;
            // 
            // textBoxName
            // 
            textBoxName.Location = new System.Drawing.Point (67, 71);
            textBoxName.Name = "textBoxName";
            textBoxName.Size = new System.Drawing.Size (178, 20);
            textBoxName.TabIndex = 16;
            textBoxName.Visible = false;
            // 
            // textBoxEmail
            // 
            textBoxEmail.Location = new System.Drawing.Point (67, 94);
            textBoxEmail.Name = "textBoxEmail";
            textBoxEmail.Size = new System.Drawing.Size (178, 20);
            textBoxEmail.TabIndex = 17;
            textBoxEmail.Visible = false;
            // 
            // FormActivation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size (417, 107);
            // Added first, so the overlay sits at the front of the z-order and covers every other
            // control whenever it is visible.
            this.Controls.Add (panelActivating);
            this.Controls.Add (linkLabel1);
            this.Controls.Add (buttonOK);
            this.Controls.Add (buttonCancel);
            this.Controls.Add (textBox1);
            this.Controls.Add (pictureBox1);
            this.Controls.Add (labelPlease);
            this.Controls.Add (textBoxEmail);
            this.Controls.Add (textBoxName);
            this.Controls.Add (labelEmail);
            this.Controls.Add (labelName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            // The window icon is loaded from the form's embedded resources.
            this.Icon = ((System.Drawing.Icon) (resources.GetObject ("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormActivation";
            // Centered over the owner window when it is shown as a dialog.
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Activate Pro Version";
            ((System.ComponentModel.ISupportInitialize) pictureBox1).EndInit ();
            panelActivating.ResumeLayout (false);
            panelActivating.PerformLayout ();
            this.ResumeLayout (false);
            this.PerformLayout ();
        }
    }
}
