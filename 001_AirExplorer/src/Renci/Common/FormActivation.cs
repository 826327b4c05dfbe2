/*
 * Collects an activation code, checks it against a remote service on a background worker and, on
 * success, raises the stored simultaneous download and upload limits. OK builds a request from a
 * hardware identifier, the trimmed code and a hash of both plus a salt, then hands it to the
 * worker. The completion handler runs on the UI thread, hides the progress panel and reads the
 * response text. Only the exact text "OK" counts as success. Any other text, including an
 * exception message, is shown as a warning and the dialog stays open for another try.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;
using Renci.Instances;
using AirExplorer.Filter;
using AirExplorer.Listeners;
using AirExplorer.Properties;

namespace Renci.Common
{
    internal class FormActivation : Form
    {
        private System.ComponentModel.IContainer components;
        private Label labelPlease;
        private PictureBox pictureBox1;
        private TextBox textBoxCode;
        private Button buttonOK;
        private Button buttonCancel;
        private BackgroundWorker backgroundWorker1;
        private Panel panelActivating;
        private ProgressBar progressBar1;
        private Label labelActivating;
        private LinkLabel linkLabelBuy;
        private Label labelName;
        private Label labelEmail;
        private TextBox textBoxName;
        private TextBox textBoxEmail;
        public FormActivation()
        {
            this.InitializeComponent();
            this.Text = RuleListenerFilter.MoveTest().InterruptTest("ACTIVATEPRO");
            this.labelActivating.Text = RuleListenerFilter.MoveTest().InterruptTest("ACTIVATING");
            this.buttonCancel.Text = RuleListenerFilter.MoveTest().InterruptTest("CANCEL");
            this.buttonOK.Text = RuleListenerFilter.MoveTest().InterruptTest("OK");
            this.labelPlease.Text = RuleListenerFilter.MoveTest().InterruptTest("PLEASEAACTIVATE");
            this.linkLabelBuy.Text = RuleListenerFilter.MoveTest().InterruptTest("GETPROVERSION");
        }
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Resetting to None keeps the dialog open while the request runs; it becomes OK only
            // after a successful reply.
            base.DialogResult = DialogResult.None;
            this.panelActivating.Visible = true;
            this.progressBar1.Style = ProgressBarStyle.Marquee;
            string hardwareId = BridgeListenerFilter.Value();
            string code = this.textBoxCode.Text.Trim();
            // The hash input is the hardware id, then the code, then the salt, joined in that
            // order.
            string hash = FacadeIdentifier.AssetStub(hardwareId + code + "{ACTIVATION-SALT-PLACEHOLDER}");
            string url = "https://www.filehub.example/store/activate.php?hd=" + hardwareId + "&act=" + code + "&val=" + hash;
            this.backgroundWorker1.RunWorkerAsync(url);
        }
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            string address = (string)e.Argument;
            WebClient webClient = new WebClient();
            // This runs off the UI thread. A network exception here is not caught but reaches the
            // completion handler through e.Error.
            e.Result = webClient.DownloadString(address);
        }
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failure message is handled like any non-OK response and is displayed in the
            // warning box below.
            string response = e.Error != null ? e.Error.Message : (string)e.Result;
            this.panelActivating.Visible = false;
            if (response == "OK")
            {
                MessageBox.Show(RuleListenerFilter.MoveTest().InterruptTest("ACTIVATESUCCESS"), FacadeIdentifier.CalcStub(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                base.DialogResult = DialogResult.OK;
                // The limits are only ever raised. A stored value of 2 or less becomes 5, while a
                // higher value such as 3 is left alone.
                if (StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("SimultaneousDownloads", 2) <= 2)
                {
                    StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("SimultaneousDownloads", 5);
                }
                if (StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("SimultaneousUploads", 2) <= 2)
                {
                    StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.InitInvocation("SimultaneousUploads", 5);
                }
                // This is called after both limit checks, whether or not either value changed.
                StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.FillAuthentication();
                this.Close();
                return;
            }
            MessageBox.Show(response, FacadeIdentifier.CalcStub(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
        private void linkLabelBuy_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Any failure to open the purchase target is ignored, so the dialog stays usable.
                AuthenticationInterpreterListener.CompareProducer(FacadeIdentifier.DisableStub());
            }
            catch {}
        }
        private void ApplyStyle()
        {
            DicUtilsInstance.SearchIndexer().CalcIndexer().OrderException(this, true);
        }
        /// <summary>
        /// The style is applied on Load rather than in the constructor, once the form and its
        /// controls exist.
        /// </summary>
        private void FormActivation_Load(object sender, EventArgs e)
        {
            this.ApplyStyle();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormActivation));
            this.labelPlease = new Label();
            this.pictureBox1 = new PictureBox();
            this.textBoxCode = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.backgroundWorker1 = new BackgroundWorker();
            this.panelActivating = new Panel();
            this.progressBar1 = new ProgressBar();
            this.labelActivating = new Label();
            this.linkLabelBuy = new LinkLabel();
            this.labelName = new Label();
            this.labelEmail = new Label();
            this.textBoxName = new TextBox();
            this.textBoxEmail = new TextBox();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.panelActivating.SuspendLayout();
            base.SuspendLayout();
            this.labelPlease.Location = new System.Drawing.Point(50, 9);
            this.labelPlease.Name = "labelPlease";
            this.labelPlease.Size = new System.Drawing.Size(354, 40);
            this.labelPlease.TabIndex = 1;
            this.labelPlease.Text = "Please enter the Activation Code you received when you bought Ari Explorer Pro";
            this.pictureBox1.Image = CloudClient.Properties.Resources.pro32x32;
            this.pictureBox1.Location = new System.Drawing.Point(12, 9);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            this.textBoxCode.Location = new System.Drawing.Point(12, 47);
            this.textBoxCode.Name = "textBox1";
            this.textBoxCode.Size = new System.Drawing.Size(392, 20);
            this.textBoxCode.TabIndex = 2;
            this.buttonOK.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            this.buttonOK.Location = new System.Drawing.Point(249, 73);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 6;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(330, 73);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 7;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            this.backgroundWorker1.DoWork += new DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            this.panelActivating.Controls.Add(this.progressBar1);
            this.panelActivating.Controls.Add(this.labelActivating);
            this.panelActivating.Dock = DockStyle.Fill;
            this.panelActivating.Location = new System.Drawing.Point(0, 0);
            this.panelActivating.Name = "panelActivating";
            this.panelActivating.Size = new System.Drawing.Size(417, 107);
            this.panelActivating.TabIndex = 0;
            this.panelActivating.Visible = false;
            this.progressBar1.Location = new System.Drawing.Point(15, 52);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(389, 23);
            this.progressBar1.TabIndex = 1;
            this.labelActivating.AutoSize = true;
            this.labelActivating.Location = new System.Drawing.Point(12, 19);
            this.labelActivating.Name = "labelActivating";
            this.labelActivating.Size = new System.Drawing.Size(169, 13);
            this.labelActivating.TabIndex = 0;
            this.labelActivating.Text = "Activating License. Please Wait ...";
            this.linkLabelBuy.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
            this.linkLabelBuy.Location = new System.Drawing.Point(9, 78);
            this.linkLabelBuy.Name = "linkLabel1";
            this.linkLabelBuy.Size = new System.Drawing.Size(194, 16);
            this.linkLabelBuy.TabIndex = 4;
            this.linkLabelBuy.TabStop = true;
            this.linkLabelBuy.Text = "Buy the Pro version";
            this.linkLabelBuy.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelBuy_LinkClicked);
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(13, 74);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(38, 13);
            this.labelName.TabIndex = 3;
            this.labelName.Text = "Name:";
            this.labelName.Visible = false;
            this.labelEmail.AutoSize = true;
            this.labelEmail.Location = new System.Drawing.Point(13, 97);
            this.labelEmail.Name = "labelEmail";
            this.labelEmail.Size = new System.Drawing.Size(34, 13);
            this.labelEmail.TabIndex = 8;
            this.labelEmail.Text = "email:";
            this.labelEmail.Visible = false;
            this.textBoxName.Location = new System.Drawing.Point(67, 71);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(178, 20);
            this.textBoxName.TabIndex = 5;
            this.textBoxName.Visible = false;
            this.textBoxEmail.Location = new System.Drawing.Point(67, 94);
            this.textBoxEmail.Name = "textBoxEmail";
            this.textBoxEmail.Size = new System.Drawing.Size(178, 20);
            this.textBoxEmail.TabIndex = 9;
            this.textBoxEmail.Visible = false;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(417, 107);
            base.Controls.Add(this.panelActivating);
            base.Controls.Add(this.linkLabelBuy);
            base.Controls.Add(this.buttonOK);
            base.Controls.Add(this.buttonCancel);
            base.Controls.Add(this.textBoxCode);
            base.Controls.Add(this.pictureBox1);
            base.Controls.Add(this.labelPlease);
            base.Controls.Add(this.textBoxEmail);
            base.Controls.Add(this.textBoxName);
            base.Controls.Add(this.labelEmail);
            base.Controls.Add(this.labelName);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FormActivation";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Activate Pro Version";
            base.Load += new EventHandler(this.FormActivation_Load);
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.panelActivating.ResumeLayout(false);
            this.panelActivating.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
