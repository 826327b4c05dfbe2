/*
 * Dialog that fetches a share link for one cloud item and lets the user copy it or send it by
 * email. BeginShare stores the item, fills in the name, icon and localized texts, then starts a
 * BackgroundWorker whose DoWork calls GetShareLink off the UI thread. While it runs, panelWait,
 * docked over the whole client area, shows a marquee bar. On success the completion handler hides
 * that panel and puts the link in the read-only text box; on failure it shows a message and closes
 * the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CloudClient.Model;

namespace ShareLinkDialogs
{
    internal class ShareLinkForm : Form
    {
        /// <summary>
        /// Set by BeginShare and read later by the worker and the email handler, so BeginShare must
        /// run before the link is requested.
        /// </summary>
        private ICloudItem _item;
        private IContainer components;
        private Label labelName;
        private PictureBox pictureBoxIcon;
        private TextBox textBoxLink;
        private Label labelInfo;
        private Button buttonCopy;
        private Button buttonClose;
        private Panel panelWait;
        private ProgressBar progressBar1;
        private Label labelGenerating;
        private BackgroundWorker backgroundWorkerGetShareLink;
        private Button buttonSendEmail;

        public ShareLinkForm()
        {
            InitializeComponent();
        }

        public void BeginShare(ICloudItem item)
        {
            // Stored before RunWorkerAsync because DoWork reads _item on the worker thread.
            _item = item;

            this.labelName.Text = item.Name;
            this.pictureBoxIcon.Image = item.CloudProvider.Icon32x32;

            // Uses the name just placed in labelName as the format argument.
            labelGenerating.Text = Localization2.StringResources.Instance().GetFormattedString("GETTINGLINKFOR", new string[] { this.labelName.Text });

            TranslateForm();

            // Calling BeginShare again while the worker is still busy makes RunWorkerAsync throw.
            this.backgroundWorkerGetShareLink.RunWorkerAsync();
        }


        private void TranslateForm()
        {
            labelInfo.Text = Localization2.StringResources.Instance().GetString("SHAREINFO");
            buttonClose.Text = Localization2.StringResources.Instance().GetString("CLOSE");
            buttonCopy.Text = Localization2.StringResources.Instance().GetString("COPYCLIPBOARD");
            buttonSendEmail.Text = Localization2.StringResources.Instance().GetString("SENDBYEMAIL");
			
            Text = Localization2.StringResources.Instance().GetString("SHARELINK");
        }

        private void buttonCopy_Click(object sender, EventArgs e)
        {
            try
            {
                // Clipboard errors, such as an empty link or a clipboard held by another program,
                // are swallowed, so the click then does nothing.
                Clipboard.SetText(this.textBoxLink.Text);
            }
            catch { }
        }

        private void textBoxLink_Enter(object sender, EventArgs e)
        {
            // SelectAll is posted rather than called directly so it runs after the focus change,
            // including one from a mouse click, has been handled and cannot reset the selection.
            this.BeginInvoke(new Action(DelayedSelect));
        }

        private void DelayedSelect()
        {
            this.textBoxLink.SelectAll();
        }
	

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
          

        private void backgroundWorkerGetShareLink_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; an exception here is captured into e.Error for the
            // completion handler.
            string result = _item.GetShareLink();           
            e.Result = result;
        }

        private void backgroundWorkerGetShareLink_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            // A null or empty link counts as failure; an exception in GetShareLink also lands
            // here and is checked first, since reading e.Result would rethrow it.
            if (e.Error == null && e.Result != null && (e.Result as string).Length > 0)
            {
                // Hiding the panel uncovers the link, buttons and labels beneath it.
                this.panelWait.Visible = false;
                this.textBoxLink.Text = (e.Result as string);
            }
            else
            {
                this.progressBar1.Visible = false;
                MessageBox.Show("Shared link could not be created", Localization2.StringResources.Instance().GetString("SHARELINK"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // The form closes only after the user dismisses the modal message box.
                this.Close();
            }
        }

        private void buttonSendEmail_Click(object sender, EventArgs e)
        {
            try
            {
                // Name and link are percent-escaped so spaces, ampersands or other characters
                // cannot break the mailto query; %0D%0A are escaped line breaks in the body.
                string itemName = Uri.EscapeDataString(_item.Name ?? string.Empty);
                string link = Uri.EscapeDataString(this.textBoxLink.Text ?? string.Empty);
                System.Diagnostics.Process.Start(@"mailto:?subject=" + itemName + "&body=" + Localization2.StringResources.Instance().GetString("IHAVESHARED")  + ":%0D%0A" +
                                                 itemName + "%0D%0A%0D%0A" +
                                                 Localization2.StringResources.Instance().GetString("CLICKONLINK") + ":%0D%0A" +
                                                 link + "%0D%0A%0D%0A" +
                                                 Localization2.StringResources.Instance().GetString("SHAREDUSING"));
            }
            catch
            {
                // Reached when Process.Start fails, for example when no mail handler is
                // registered.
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

        /// <summary>
        /// panelWait is added to Controls first, which puts it in front of the other controls until
        /// it is hidden.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ShareLinkForm));
            this.labelName = new Label();
            this.pictureBoxIcon = new PictureBox();
            this.textBoxLink = new TextBox();
            this.labelInfo = new Label();
            this.buttonCopy = new Button();
            this.buttonClose = new Button();
            this.panelWait = new Panel();
            this.progressBar1 = new ProgressBar();
            this.labelGenerating = new Label();
            this.backgroundWorkerGetShareLink = new BackgroundWorker();
            this.buttonSendEmail = new Button();
            ((ISupportInitialize)this.pictureBoxIcon).BeginInit();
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
            // backgroundWorkerGetShareLink
            // 
            this.backgroundWorkerGetShareLink.DoWork += new DoWorkEventHandler(this.backgroundWorkerGetShareLink_DoWork);
            this.backgroundWorkerGetShareLink.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorkerGetShareLink_RunWorkerCompleted);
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
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormShareLink";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Share Link";
            ((ISupportInitialize)this.pictureBoxIcon).EndInit();
            this.panelWait.ResumeLayout(false);
            this.panelWait.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
