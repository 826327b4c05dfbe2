/*
 * Shows one web page in an embedded WebBrowser and hands any link the user follows to the system's
 * default handler instead of navigating inside the form.
 */
namespace AppForms
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows.Forms;
    public class FormInfo : Form
    {
        private Uri m_Url;
        private IContainer components;
        private WebBrowser webBrowser1;

        public FormInfo(Uri url)
        {
            InitializeComponent();
            // Overrides the false value set in InitializeComponent.
            this.ShowInTaskbar = true;
            this.Text = AppInfo.GetProductName();
            m_Url = url;                   
            webBrowser1.Url = m_Url;
            webBrowser1.Navigating += webBrowser1_Navigating;
        }

        /// <summary>
        /// Only the starting URL loads inside the form, compared as strings. Every other navigation
        /// is cancelled; http, https and mailto links are opened externally, other schemes are
        /// dropped, and launch errors are ignored.
        /// </summary>
        private void webBrowser1_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (e.Url.ToString() == m_Url.ToString())
            {
                return;
            }

            e.Cancel = true;

            try
            {
                string scheme = e.Url.Scheme;
                if (scheme != Uri.UriSchemeHttp && scheme != Uri.UriSchemeHttps && scheme != Uri.UriSchemeMailto)
                {
                    return;
                }
                Process.Start(e.Url.ToString());
            }
            catch
            {
            }
        }

        private void PushException(object info, System.ComponentModel.CancelEventArgs col)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Turns off the browser's context menu and shortcuts and suppresses script error dialogs.
        /// </summary>
        private void InitializeComponent()
        {
            webBrowser1 = new WebBrowser();
            this.SuspendLayout();
            webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            webBrowser1.IsWebBrowserContextMenuEnabled = false;
            webBrowser1.Location = new System.Drawing.Point(0, 0);
            webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            webBrowser1.Name = "webBrowser1";
            webBrowser1.ScriptErrorsSuppressed = true;
            webBrowser1.Size = new System.Drawing.Size(544, 311);
            webBrowser1.TabIndex = 0;
            webBrowser1.WebBrowserShortcutsEnabled = false;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(544, 311);
            this.Controls.Add(this.webBrowser1);
            this.Name = "FormInfo";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FormInfo";
            this.ResumeLayout(false);
        }
    }
}
