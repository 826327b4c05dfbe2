/*
 * Runs a sign-in inside an embedded browser. The constructor builds the browser and timer, then
 * navigates to an authorize URL carrying the client id, a random state and the redirect URI. Each
 * completed page is checked: a fragment holding the token is split into Tokens, the returned state
 * is compared, and the form closes two seconds later. A fragment with a different marker closes
 * the form at once.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using System.Collections.Generic;

namespace CloudClient.Baidu
{
    /// <summary>
    /// Sign-in window. Tokens stays null until a page whose URL fragment carries the token has been
    /// read, and is null again when that page returns a state other than the one sent.
    /// </summary>
    public class FormLoginBaidu : Form
    {
        public Dictionary<string, string> Tokens;
        private string state;
        private IContainer components;
        private WebBrowser webBrowser;
        private System.Windows.Forms.Timer closeTimer;

        public FormLoginBaidu()
        {
            RuntimeInit.Default.Run();
            this.InitializeComponent();
            this.StartLogin();
        }

        public void StartLogin()
        {
            // Four bytes from a cryptographic generator give up to 31 bits of state.
            byte[] randomBytes = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomBytes);
            }
            // Masking with int.MaxValue clears the sign bit, so the state is a non-negative
            // decimal; for example, bytes that read as -5 give 2147483643.
            this.state = (BitConverter.ToInt32(randomBytes, 0) & int.MaxValue).ToString();
            this.webBrowser.Navigate(new Uri(StringTable.Default.Get(3606) + CloudProviderBaidu.ClientId + StringTable.Default.Get(3722) + this.state + StringTable.Default.Get(3740) + HttpUtility.UrlEncode(CloudProviderBaidu.RedirectUri)));
        }

        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // When Check(24) returns true, the page is ignored.
            if (StringTable.Default.Check(24))
            {
            }
            else
            {
                if (e.Url.Fragment.Contains(StringTable.Default.Get(1566)))
                {
                    // Remove(0, 1) drops the leading '#' that Uri.Fragment includes before
                    // splitting into pairs.
                    string[] array = Regex.Split(e.Url.Fragment.Remove(0, 1), StringTable.Default.Get(3908));
                    this.Tokens = new Dictionary<string, string>();
                    for (int i = 0; i < array.Count<string>(); i++)
                    {
                        string[] array2 = Regex.Split(array[i], StringTable.Default.Get(3914));
                        // Add throws on a repeated key, and a pair with no separator throws
                        // IndexOutOfRangeException.
                        this.Tokens.Add(array2[0], array2[1]);
                    }
                    string returnedState;
                    // A missing or different state discards every parsed value, so callers see
                    // null.
                    if (!this.Tokens.TryGetValue("state", out returnedState) || returnedState != this.state)
                    {
                        this.Tokens = null;
                    }
                    // Closing is delayed by the 2000 ms timer instead of happening at once.
                    this.closeTimer.Enabled = true;
                    return;
                }
                if (e.Url.Fragment.Contains(StringTable.Default.Get(3920)))
                {
                    this.Close();
                }
            }
        }

        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
        }

        private void closeTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so it cannot tick again while the form closes.
            this.closeTimer.Enabled = false;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the browser and timer, wires the DocumentCompleted, Navigating and Tick
        /// handlers, and sets the 2000 ms timer interval.
        /// </summary>
        private void InitializeComponent()
        {
            if (StringTable.Default.Check(28))
            {
                this.components = new Container();
                System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(FormLoginBaidu));
                this.webBrowser = new WebBrowser();
                this.closeTimer = new System.Windows.Forms.Timer(this.components);
                base.SuspendLayout();
                this.webBrowser.Dock = DockStyle.Fill;
                this.webBrowser.Location = new System.Drawing.Point(0, 0);
                this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
                this.webBrowser.Name = StringTable.Default.Get(3938);
                this.webBrowser.Size = new System.Drawing.Size(941, 534);
                this.webBrowser.TabIndex = 1;
                this.webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
                this.webBrowser.Navigating += new WebBrowserNavigatingEventHandler(this.webBrowser_Navigating);
                this.closeTimer.Interval = 2000;
                this.closeTimer.Tick += new EventHandler(this.closeTimer_Tick);
                base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
                base.AutoScaleMode = AutoScaleMode.Font;
                base.ClientSize = new System.Drawing.Size(941, 534);
                base.Controls.Add(this.webBrowser);
                base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject(StringTable.Default.Get(3964));
                base.Name = StringTable.Default.Get(3988);
                base.StartPosition = FormStartPosition.CenterScreen;
                this.Text = StringTable.Default.Get(4020);
                base.ResumeLayout(false);
            }
        }
    }
}
