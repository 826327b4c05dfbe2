/*
 * A dialog that fetches a share link for one cloud item on a BackgroundWorker, then lets the user
 * copy or email it. Show(item) stores the item, fills the name, icon and translated labels, and
 * starts the worker. DoWork reads the stored item, so the item must be set before the worker runs.
 * Until the worker completes, panelWait hides the other controls; it is docked to fill and added
 * first, so it sits on top. On completion, a non-empty link hides the panel and fills the
 * read-only text box; otherwise a message box appears and the dialog closes.
 */
using System;
using System.Windows.Forms;
using CloudClient;
using CloudClient.Model;
using System.Drawing;

namespace CloudShareDialogs
{
    class ShareLinkForm : Form
    {
        ICloudItem source;

        private System.ComponentModel.IContainer components;
        private Label labelName;
        private PictureBox pictureBoxIcon;
        private TextBox textBoxLink;
        private Label labelInfo;
        private Button buttonCopy;
        private Button buttonClose;
        private Panel panelWait;
        private ProgressBar progressBar1;
        private Label labelGenerating;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private Button buttonSendEmail;

        public ShareLinkForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This does not call Form.Show or ShowDialog, so the caller still has to display the form.
        /// </summary>
        public void Show(ICloudItem item)
        {
            this.source = item;

            this.labelName.Text = item.Name;
            this.pictureBoxIcon.Image = item.CloudProvider.Icon32x32;
            this.labelGenerating.Text = Localization2.Localizer.GetInstance().TranslateFormat("GETTINGLINKFOR", labelName.Text);
            SetLanguageLabels();
            this.backgroundWorker1.RunWorkerAsync();
        }

        void SetLanguageLabels()
        {
            labelInfo.Text = Localization2.Localizer.GetInstance().Translate("SHAREINFO");
            buttonClose.Text = Localization2.Localizer.GetInstance().Translate("CLOSE");
            buttonCopy.Text = Localization2.Localizer.GetInstance().Translate("COPYCLIPBOARD");
            buttonSendEmail.Text = Localization2.Localizer.GetInstance().Translate("SENDBYEMAIL");
            this.Text = Localization2.Localizer.GetInstance().Translate("SHARELINK");
        }

        void buttonCopy_Click(object sender, EventArgs e)
        {
            try
            {
                // Clipboard exceptions are swallowed, so a failed copy gives the user no feedback.
                Clipboard.SetText(this.textBoxLink.Text);				
            }
            catch
            {
            }
        }

		void textBoxLink_Enter(object sender, EventArgs e)
		{
			// BeginInvoke defers SelectAll until the Enter event and the click that caused it have
			// been processed.
			this.BeginInvoke(new Action(SelectText));		
		}

		void buttonClose_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			string link = this.source.GetShareLink();
			e.Result = link;
		}

		void backgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{			
			// A null or empty link counts as failure. An exception in DoWork also lands here and
			// counts as failure; e.Result is only read when there is no error.
			if (e.Error == null && e.Result != null && (e.Result as string).Length > 0)
			{
                // Hiding the covering panel reveals the link box and the buttons underneath it.
                this.panelWait.Visible = false;
				this.textBoxLink.Text = e.Result as string;
			}
			else
			{
				this.progressBar1.Visible = false;
				MessageBox.Show("Shared link could not be created", Localization2.Localizer.GetInstance().Translate("SHARELINK"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			    this.Close();
			}
		}

		void buttonSendEmail_Click(object sender, EventArgs e)
		{
		    try
		    {
                // The name and link are percent-encoded, so "a b.txt" becomes "a%20b.txt". %0D%0A
                // is an encoded line break, and the translated strings are inserted without
                // encoding.
                string name = Uri.EscapeDataString(this.source.Name ?? "");
                string link = Uri.EscapeDataString(this.textBoxLink.Text ?? "");
                System.Diagnostics.Process.Start("mailto:?subject=" + name + "&body=" + 
			                                      Localization2.Localizer.GetInstance().Translate("IHAVESHARED") + ":%0D%0A" + name + "%0D%0A%0D%0A" +
			                                      Localization2.Localizer.GetInstance().Translate("CLICKONLINK") + ":%0D%0A" + link + "%0D%0A%0D%0A" +
			                                      Localization2.Localizer.GetInstance().Translate("SHAREDUSING"));
		    }
		    catch
		    {
		        MessageBox.Show("Email could not be sent");
		    }
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShareLinkForm));
            this.labelName = new Label();
            this.pictureBoxIcon = new PictureBox();
            this.textBoxLink = new TextBox();
            this.labelInfo = new Label();
            this.buttonCopy = new Button();
            this.buttonClose = new Button();
            this.panelWait = new Panel();
            this.progressBar1 = new ProgressBar();
            this.labelGenerating = new Label();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.buttonSendEmail = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).BeginInit();
            this.panelWait.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new Point(50, 21);
            this.labelName.Name = "labelName";
            this.labelName.Size = new Size(35, 13);
            this.labelName.TabIndex = 1;
            this.labelName.Text = "Name";
            // 
            // pictureBoxIcon
            // 
            this.pictureBoxIcon.Location = new Point(12, 12);
            this.pictureBoxIcon.Name = "pictureBoxIcon";
            this.pictureBoxIcon.Size = new Size(32, 32);
            this.pictureBoxIcon.TabIndex = 1;
            this.pictureBoxIcon.TabStop = false;
            // 
            // textBoxLink
            // 
            this.textBoxLink.Location = new Point(12, 50);
            this.textBoxLink.Name = "textBoxLink";
            this.textBoxLink.ReadOnly = true;
            this.textBoxLink.Size = new Size(500, 20);
            this.textBoxLink.TabIndex = 2;
            this.textBoxLink.Enter += new EventHandler(this.textBoxLink_Enter);
            // 
            // labelInfo
            // 
            this.labelInfo.Location = new Point(12, 111);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new Size(496, 41);
            this.labelInfo.TabIndex = 4;
            this.labelInfo.Text = "Share this link  with other people. Anyone with this link will be able to download the file.";
            // 
            // buttonCopy
            // 
            this.buttonCopy.Location = new Point(12, 76);
            this.buttonCopy.Name = "buttonCopy";
            this.buttonCopy.Size = new Size(158, 23);
            this.buttonCopy.TabIndex = 4;
            this.buttonCopy.Text = "Copy to Clipboard";
            this.buttonCopy.UseVisualStyleBackColor = true;
            this.buttonCopy.Click += new EventHandler(this.buttonCopy_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonClose.DialogResult = DialogResult.OK;
            this.buttonClose.Location = new Point(433, 155);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.TabIndex = 5;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            // 
            // panelWait
            // 
            this.panelWait.Controls.Add(this.progressBar1);
            this.panelWait.Controls.Add(this.labelGenerating);
            this.panelWait.Dock = DockStyle.Fill;
            this.panelWait.Location = new Point(0, 0);
            this.panelWait.Name = "panelWait";
            this.panelWait.Size = new Size(520, 190);
            this.panelWait.TabIndex = 0;
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBar1.Location = new Point(15, 76);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(493, 23);
            this.progressBar1.Style = ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 0;
            // 
            // labelGenerating
            // 
            this.labelGenerating.AutoSize = true;
            this.labelGenerating.Location = new Point(12, 12);
            this.labelGenerating.Name = "labelGenerating";
            this.labelGenerating.Size = new Size(109, 13);
            this.labelGenerating.TabIndex = 0;
            this.labelGenerating.Text = "Getting public link for ";
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // buttonSendEmail
            // 
            this.buttonSendEmail.Location = new Point(178, 75);
            this.buttonSendEmail.Name = "buttonSendEmail";
            this.buttonSendEmail.Size = new Size(158, 24);
            this.buttonSendEmail.TabIndex = 3;
            this.buttonSendEmail.Text = "Send by email";
            this.buttonSendEmail.UseVisualStyleBackColor = true;
            this.buttonSendEmail.Click += new EventHandler(this.buttonSendEmail_Click);
            // 
            // ShareLinkForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(520, 190);
            this.Controls.Add(this.panelWait);
            this.Controls.Add(this.buttonSendEmail);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonCopy);
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.textBoxLink);
            this.Controls.Add(this.pictureBoxIcon);
            this.Controls.Add(this.labelName);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)(resources.GetObject("$this.Icon"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormShareLink";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Share Link";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).EndInit();
            this.panelWait.ResumeLayout(false);
            this.panelWait.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// This is the target of the BeginInvoke call in textBoxLink_Enter.
        /// </summary>
        void SelectText()
        {
            this.textBoxLink.SelectAll();
        }
    }
}
