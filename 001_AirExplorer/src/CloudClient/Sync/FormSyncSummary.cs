/*
 * Shows a finished synchronization report, an HTML string, in an embedded browser and lets the
 * user save that same string to an .html file. The constructor must run InitializeComponent before
 * touching the controls, then it fills the browser and translates the captions. The title passed
 * in feeds both the window caption and the suggested file name.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Localization2;

namespace CloudClient.Sync
{
    public class FormSyncSummary : Form
    {
        private string m_Title;
        private string m_Report;
        private System.ComponentModel.IContainer components = null;
        private WebBrowser webBrowser1;
        private Button buttonSave;
        private Button buttonCancel;

        /// <summary>
        /// report is markup rendered as the page; title is used as is in the caption and is
        /// sanitized only for the file name.
        /// </summary>
        public FormSyncSummary(string report, string title)
        {
            InitializeComponent();
            m_Title = title;
            m_Report = report;
            webBrowser1.DocumentText = report;
            buttonSave.Text = Localizer.GetInstance().Translate("SAVE") + "...";
            buttonCancel.Text = Localizer.GetInstance().Translate("CLOSE");
            Text = Localizer.GetInstance().Translate("SYNCHRONIZATIONREPORT") + ": " + title;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

		private string GetSyncFileName(string file)
		{
			// Splitting on every invalid file-name character and rejoining with underscores
			// replaces each such character with one underscore, so "Docs/Work" becomes "Docs_Work"
			// and two adjacent invalid characters give two underscores.
			return string.Join("_",file.Split(Path.GetInvalidFileNameChars()));
		}

        private void buttonSave_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.FileName = "SynchronizationReport-" + GetSyncFileName(m_Title) + ".html";
                dialog.Filter = "HTML Files (*.html)|*.html";
                dialog.ValidateNames = true;
                dialog.CheckPathExists = true;
                dialog.Title = Localizer.GetInstance().Translate("SAVE");
                // Nothing is written when the dialog is cancelled or returns an empty name.
                if (dialog.ShowDialog() == DialogResult.OK && dialog.FileName.Length > 0)
                {
                    try
                    {
                        // Saves the report the window was given (Mono's browser leaves its
                        // DocumentText empty).
                        File.WriteAllText(dialog.FileName, m_Report);
                    }
                    catch (Exception ex)
                    {
                        // A failed write only shows the message; the form stays open so the user
                        // can pick another path.
                        MessageBox.Show("The report could not be saved, error: " + ex.Message);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.webBrowser1 = new WebBrowser();
            this.buttonSave = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScriptErrorsSuppressed = true;
            this.webBrowser1.Size = new System.Drawing.Size(941, 471);
            this.webBrowser1.TabIndex = 0;
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonSave.Location = new System.Drawing.Point(776, 477);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(75, 23);
            this.buttonSave.TabIndex = 10;
            this.buttonSave.Text = "Save...";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(857, 477);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 11;
            this.buttonCancel.Text = "Close";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // FormSyncSummary
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(944, 508);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.webBrowser1);
            this.Name = "FormSyncSummary";
            this.ShowIcon = false;
            this.Text = "Synchronization Summary";
            this.ResumeLayout(false);
        }
    }
}
