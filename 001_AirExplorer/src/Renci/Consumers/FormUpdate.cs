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
        private System.Windows.Forms.Button _ConsumerSystem;
        private System.Windows.Forms.Label printerSystem;
        private System.Windows.Forms.ProgressBar attrSystem;
        private string _ContainerSystem;
        private WebClient _ComposerSystem;
        private string _VisitorSystem;
        private string m_ConfigurationSystem;

        public FormUpdate(string value, string second)
        {
            _ContainerSystem = value;
            m_ConfigurationSystem = second;
            CustomizeState();
            _ConsumerSystem.Text = Localizer.GetInstance().Translate("CANCEL");
            Text = Localizer.GetInstance().Translate("UPDATING");
        }

        private void VerifyState()
        {
        }

        private void DestroyState(object task, EventArgs vis)
        {
            VerifyState();
            DisableState();
        }

        private void DisableState()
        {
            Uri uri = new Uri(_ContainerSystem);
            String filename = Path.GetFileName(uri.LocalPath);
            String dir = AppSettings.GetInstance().configStore.GetDataFolder() + "updates/";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            _VisitorSystem = Path.Combine(dir, filename);
            _ComposerSystem = new WebClient();
            _ComposerSystem.DownloadProgressChanged += new DownloadProgressChangedEventHandler(VisitState);
            _ComposerSystem.DownloadFileCompleted += new AsyncCompletedEventHandler(SetState);
            _ComposerSystem.DownloadFileAsync(new Uri(_ContainerSystem), _VisitorSystem);
        }

        private void SetState(object reference, AsyncCompletedEventArgs ivk)
        {
            if (ivk.Cancelled)
            {
                try
                {
                    File.Delete(_VisitorSystem);
                }
                catch
                {
                    //ignore
                }
            }
            else if (ivk.Error == null)
            {
                // Start new version
                if (!ivk.Cancelled && ivk.Error == null)
                {
                    try
                    {
                        Process.Start(_VisitorSystem, m_ConfigurationSystem);
                    }
                    catch {
                        //ignore
                    }
                }
            }
            else
            {
                MessageBox.Show("Error downloading the newer version: " + ivk.Error.Message, AppInfo.GetProductName());
            }
            Close();
        }

        private void ValidateState(object def, EventArgs map)
        {
            if (_ComposerSystem != null)
            {
                _ComposerSystem.CancelAsync();
            }
        }

        protected override void Dispose(bool wantres)
        {
            if (wantres && components != null)
            {
                components.Dispose();
            }
            base.Dispose(wantres);
        }

        private void CustomizeState()
        {
            _ConsumerSystem = new Button();
            printerSystem = new Label();
            attrSystem = new ProgressBar();
            SuspendLayout();
            // 
            // button1
            // 
            _ConsumerSystem.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            _ConsumerSystem.Location = new System.Drawing.Point(274, 65);
            _ConsumerSystem.Name = "button1";
            _ConsumerSystem.Size = new System.Drawing.Size(75, 23);
            _ConsumerSystem.TabIndex = 2;
            _ConsumerSystem.Text = "Cancel";
            _ConsumerSystem.UseVisualStyleBackColor = true;
            _ConsumerSystem.Click += new System.EventHandler(ValidateState);
            // 
            // labelInfo
            // 
            printerSystem.AutoSize = true;
            printerSystem.Location = new System.Drawing.Point(12, 9);
            printerSystem.Name = "labelInfo";
            printerSystem.Size = new System.Drawing.Size(161, 13);
            printerSystem.TabIndex = 0;
            printerSystem.Text = "Downloading the latest version...";
            // 
            // progressBar1
            // 
            attrSystem.Location = new System.Drawing.Point(15, 35);
            attrSystem.Name = "progressBar1";
            attrSystem.Size = new System.Drawing.Size(334, 14);
            attrSystem.Step = 1;
            attrSystem.TabIndex = 1;
            // 
            // FormUpdate
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(361, 100);
            Controls.Add(attrSystem);
            Controls.Add(printerSystem);
            Controls.Add(_ConsumerSystem);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormUpdate";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Downloading update";
            Load += new System.EventHandler(DestroyState);
            ResumeLayout(false);
            PerformLayout();

        }



        private void VisitState(object instance, DownloadProgressChangedEventArgs cont)
        {
            printerSystem.Text = AppInfo.FormatProgress(cont.BytesReceived, cont.TotalBytesToReceive);
            attrSystem.Value = cont.ProgressPercentage;
        }
    }
}
