/*
 * Small dialog showing a caption and a progress bar, which any thread can drive through
 * SetProgressValue.
 */
using System.Windows.Forms;

namespace Renci.Instances
{

    public class FormProgress : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label labelTitle;

        public FormProgress(string text)
        {
            this.InitializeComponent();
            this.labelTitle.Text = text;
        }

        /// <summary>
        /// From another thread, Invoke blocks the caller until the UI thread runs the nested call,
        /// which then takes the else branch. A negative value switches the bar to marquee; later
        /// non-negative values set Value but leave the marquee style in place. The bar keeps the
        /// default maximum of 100, and the ProgressBar setter throws for values above it.
        /// </summary>
        public void SetProgressValue(int value)
        {
            if (this.InvokeRequired)
            {

                this.Invoke((System.Action)(() =>
                {
                    this.SetProgressValue(value);
                })
                );
            }
            else
            {
                if (value < 0)
                {
                    this.progressBar1.Style = ProgressBarStyle.Marquee;
                }
                else
                {
                    this.progressBar1.Value = value;
                }
            }
        }

        private void ApplyStyle()
        {
        }

        private void FormProgress_Load(object sender, System.EventArgs e)
        {
            ApplyStyle();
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
            progressBar1 = new System.Windows.Forms.ProgressBar();
            labelTitle = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // progressBar1
            // 
            progressBar1.Location = new System.Drawing.Point(13, 30);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new System.Drawing.Size(276, 23);
            progressBar1.TabIndex = 0;
            // 
            // labelTitle
            // 
            labelTitle.AutoSize = true;
            labelTitle.Location = new System.Drawing.Point(13, 11);
            labelTitle.Name = "labelTitle";
            labelTitle.Size = new System.Drawing.Size(35, 13);
            labelTitle.TabIndex = 1;
            labelTitle.Text = "label1";
            // 
            // FormProgress
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(313, 65);
            Controls.Add(labelTitle);
            Controls.Add(progressBar1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormProgress";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Progress";
            Load += new System.EventHandler(FormProgress_Load);
            ResumeLayout(false);
            PerformLayout();

        }
    }
}
