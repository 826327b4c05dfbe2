/*
 * Downloads an update file and launches it. The constructor stores the URL and arguments, and Load
 * starts an asynchronous WebClient download into an "updates/" folder under the data folder.
 * Progress events refresh the label and the bar, and the Cancel button only requests cancellation.
 * The completion handler deletes the partial file if cancelled, starts the file with the stored
 * arguments on success, or shows the error otherwise, and closes the form in every case.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using AppConfiguration;
using Localization2;
using System.Windows.Forms;

namespace Renci.Consumers
{
    class FormUpdate : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.ProgressBar progressBar1;
        private string m_Url;
        private WebClient m_WebClient;
        private string m_FilePath;
        private string m_Arguments;

        public FormUpdate(string url, string arguments)
        {
            m_Url = url;
            m_Arguments = arguments;
            InitializeComponent();
            button1.Text = Localizer.GetInstance().Translate("CANCEL");
            Text = Localizer.GetInstance().Translate("UPDATING");
        }

        private void ApplyStyle()
        {
        }

        private void FormUpdate_Load(object sender, EventArgs e)
        {
            ApplyStyle();
            StartDownload();
        }

        private void StartDownload()
        {
            Uri uri = new Uri(m_Url);
            // The file name is the last segment of the URL path, with any query excluded: a path
            // ending in /dl/setup.exe?x=1 yields "setup.exe".
            String filename = Path.GetFileName(uri.LocalPath);
            String dir = AppSettings.GetInstance().configStore.GetDataFolder() + "updates/";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            m_FilePath = Path.Combine(dir, filename);
            m_WebClient = new WebClient();
            m_WebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(OnDownloadProgressChanged);
            m_WebClient.DownloadFileCompleted += new AsyncCompletedEventHandler(OnDownloadCompleted);
            // Handlers are attached before the start, so no event is missed. WebClient raises them
            // through the synchronization context captured here, so when started from Load they
            // run on the UI thread and may touch the controls.
            m_WebClient.DownloadFileAsync(new Uri(m_Url), m_FilePath);
        }

        private void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                try
                {
                    // Deleting the partial file is best effort; a failure is ignored.
                    File.Delete(m_FilePath);
                }
                catch
                {
                    //ignore
                }
            }
            else if (e.Error == null)
            {
                // Start new version
                if (!e.Cancelled && e.Error == null)
                {
                    try
                    {
                        // Launch failures are swallowed, and the form closes either way.
                        Process.Start(m_FilePath, m_Arguments);
                    }
                    catch {
                        //ignore
                    }
                }
            }
            else
            {
                MessageBox.Show("Error downloading the newer version: " + e.Error.Message, AppInfo.GetProductName());
            }
            Close();
        }

        /// <summary>
        /// Only requests cancellation; the form closes later, when OnDownloadCompleted sees
        /// Cancelled. Before the download starts the client is null, and a click does nothing.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (m_WebClient != null)
            {
                m_WebClient.CancelAsync();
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
        /// Creates the controls; the Load hook wired here is what starts the download.
        /// </summary>
        private void InitializeComponent()
        {
            button1 = new Button();
            labelInfo = new Label();
            progressBar1 = new ProgressBar();
            SuspendLayout();
            // 
            // button1
            // 
            button1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            button1.Location = new System.Drawing.Point(274, 65);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 2;
            button1.Text = "Cancel";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new System.EventHandler(button1_Click);
            // 
            // labelInfo
            // 
            labelInfo.AutoSize = true;
            labelInfo.Location = new System.Drawing.Point(12, 9);
            labelInfo.Name = "labelInfo";
            labelInfo.Size = new System.Drawing.Size(161, 13);
            labelInfo.TabIndex = 0;
            labelInfo.Text = "Downloading the latest version...";
            // 
            // progressBar1
            // 
            progressBar1.Location = new System.Drawing.Point(15, 35);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new System.Drawing.Size(334, 14);
            progressBar1.Step = 1;
            progressBar1.TabIndex = 1;
            // 
            // FormUpdate
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(361, 100);
            Controls.Add(progressBar1);
            Controls.Add(labelInfo);
            Controls.Add(button1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormUpdate";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Downloading update";
            Load += new System.EventHandler(FormUpdate_Load);
            ResumeLayout(false);
            PerformLayout();

        }



        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs from 0 to 100, matching the bar's default range.
            labelInfo.Text = AppInfo.FormatProgress(e.BytesReceived, e.TotalBytesToReceive);
            progressBar1.Value = e.ProgressPercentage;
        }
    }
}
