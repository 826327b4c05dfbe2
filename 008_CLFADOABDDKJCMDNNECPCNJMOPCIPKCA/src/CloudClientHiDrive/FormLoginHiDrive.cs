/*
 * Runs a browser-based OAuth authorization-code sign-in. The constructor navigates to the
 * authorize page with a random state value. Each completed page load is checked for "#code/" in
 * its URL. When it is found, the code is posted to the token endpoint, three reply fields are
 * copied into Tokens, and a 2-second timer closes the window. Tokens stays null when no exchange
 * succeeds, so a caller can tell whether the window closed without a sign-in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace CloudClientHiDrive
{
    /// <summary>
    /// Sign-in window that loads the service's authorization page and exchanges the returned code
    /// for the tokens held in Tokens.
    /// </summary>
    public class FormLoginHiDrive : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds the keys access_token, expires_in and refresh_token, all as strings; it stays null
        /// until an exchange succeeds.
        /// </summary>
        public Dictionary<string,string> Tokens;
        private string state;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.Windows.Forms.Timer timer1;
        public FormLoginHiDrive()
        {
            // The controls must exist before NavigateToAuthorizePage navigates the browser.
            InitializeComponent();

            NavigateToAuthorizePage();
        }

        public void NavigateToAuthorizePage()
        {
            byte[] stateBytes = new byte[4];
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(stateBytes);
            }
            // The mask clears the top bit, so the state is a decimal between 0 and 2147483647;
            // bytes giving 0xFFFFFFFF yield "2147483647".
            state = (BitConverter.ToUInt32(stateBytes, 0) & int.MaxValue).ToString();

            webBrowser1.Navigate(new Uri("https://www.hidrive.strato.com/oauth2/authorize?scope=admin,rw&client_id=" + CloudProviderHiDrive.ClientId + "&state=" + state + "&response_type=code&redirect_uri=" + HttpUtility.UrlEncode(CloudProviderHiDrive.RedirectUri)));
        }

        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // DocumentCompleted fires for every page and frame load, so only a load whose URL
            // carries the code is acted on.
            if (e.Url.ToString().Contains("#code/"))
            {
                string code = "";
                try
                {
                    // Result throws when the match fails, and the catch turns that into a silent
                    // return; for "...#code/ab12&x", \w+ stops at "&" and yields "ab12".
                    code = Regex.Match(e.Url.ToString(), "#code/(\\w+)").Result("${1}");
                }
                catch
                {
                    return;
                }

                try
                {
                    using (WebClient wc = new WebClient())
                    {
                        wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                        wc.Encoding = System.Text.Encoding.UTF8;
                        string result = wc.UploadString("https://www.hidrive.strato.com/oauth2/token", "client_id=" + CloudProviderHiDrive.ClientId + "&client_secret=" + CloudProviderHiDrive.ClientSecret + "&code=" + code + "&grant_type=authorization_code");
                        var dic = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(result);

                        Tokens = new Dictionary<string, string>();
                        // A missing key throws here and is caught below, so Tokens ends up null
                        // rather than half filled.
                        Tokens.Add("access_token", dic["access_token"].ToString());
                        Tokens.Add("expires_in", dic["expires_in"].ToString());
                        Tokens.Add("refresh_token", dic["refresh_token"].ToString());

                        // The timer closes the form 2000 ms later rather than inside this handler.
                        timer1.Enabled = true;
                    }
                }
                catch
                {
                    // A failed or incomplete token reply stores nothing and leaves the window open,
                    // as a code that can't be extracted does.
                    Tokens = null;
                }
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Disabled first so the tick fires only once.
            timer1.Enabled = false;

            this.Close();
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
        /// Creates the full-window browser and the 2000 ms timer and hooks their handlers; the
        /// timer is added to components, which Dispose frees.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLoginHiDrive));
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScriptErrorsSuppressed = true;
            this.webBrowser1.Size = new System.Drawing.Size(483, 597);
            this.webBrowser1.TabIndex = 1;
            this.webBrowser1.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser1_DocumentCompleted);
            // 
            // timer1
            // 
            this.timer1.Interval = 2000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // FormLoginHiDrive
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(483, 597);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormLoginHiDrive";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "HiDrive Login";
            this.ResumeLayout(false);
        }                                  
    }
}
