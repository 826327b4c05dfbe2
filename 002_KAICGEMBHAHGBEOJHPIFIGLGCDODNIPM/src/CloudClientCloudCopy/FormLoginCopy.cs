/*
 * Runs a sign-in in an embedded browser. The constructor fetches an app id and client token from a
 * registration endpoint, clears the WinINet session and opens a login page for that app id. When a
 * login.html page returns with a code in its query, the code, client token and appId are sent in
 * the User-Agent header to a second endpoint, and its reply fills Tokens. A two-second timer then
 * closes the form, so a caller can read Tokens afterwards; Tokens stays null if no exchange
 * succeeds.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Web;
using System.Threading;

namespace CloudClientCloudCopy
{ 
    public class FormLoginCopy : Form
    {
        /// <summary>
        /// StartLogin sets this and the completed-document handler reads it; it stays empty if
        /// registration fails.
        /// </summary>
        private string clientToken = "";
        public Dictionary<string, string> Tokens;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);

        public FormLoginCopy()
        {
            InitializeComponent();
            StartLogin();
        }

        /// <summary>
        /// Returns false on any exception thrown during registration or navigation. A reply without
        /// the expected keys still returns true, with empty strings. The constructor ignores the
        /// result.
        /// </summary>
        public unsafe bool StartLogin()
        {
            try
            {
                string agent = UserAgent.GetUserAgent();
                
                WebClient webClient = new WebClient();
                webClient.Headers.Add("User-Agent", agent);
                string response = webClient.DownloadString("https://auth.example/apps-download/APP_KEY_PLACEHOLDER/air2_cp_oauth.php?ac=register");
                // Group 1 of a failed match is empty, so a missing key gives an empty string
                // instead of throwing.
                string appId = System.Text.RegularExpressions.Regex.Match(response, "\"appId\": \"(.*?)\"").Groups[1].Value;
                clientToken = System.Text.RegularExpressions.Regex.Match(response, "\"clientToken\": \"(.*?)\"").Groups[1].Value;
                // WinINet option 42 ends the browser session, which drops session cookies left
                // from earlier sign-ins.
                InternetSetOption(IntPtr.Zero, 42, IntPtr.Zero, 0);
                int pdwBuffer = 3;
                int* ptr = &pdwBuffer;
                // Option 81 with value 3 stops cookies from persisting. The buffer must point to a
                // four-byte int, which is why the method is unsafe.
                InternetSetOption(IntPtr.Zero, 81, new IntPtr(ptr), 4);
                WebOAuth.Navigate(new Uri("https://login.example/login.html?appid=" + appId));
            }
            catch
            {
                return false;
            }
            return true;
        }

        private void WebOAuth_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Runs for every completed document whose URL contains login.html and carries a code.
            // Each such run sends a new exchange and replaces Tokens.
            if (e.Url.ToString().Contains("login.html"))
            {
                var queryString = HttpUtility.ParseQueryString(e.Url.Query);
                string code = queryString["code"];
                if (string.IsNullOrEmpty(code))
                {
                    return;
                }
                // This is null when the query has no appId parameter.
                string appId = queryString["appId"];

                WebClient webClient = new WebClient();
                string agent = UserAgent.GetUserAgent(code, clientToken, appId);
                string url = "https://auth.example/apps-download/APP_KEY_PLACEHOLDER/air1_index_secret.php";
                webClient.Headers.Add("User-Agent", agent);
                string response;
                try
                {
                    response = webClient.DownloadString(url);
                }
                catch (WebException)
                {
                    // Only WebException is caught; any other exception goes back to the event
                    // source.
                    return;
                }
                string newAppId = System.Text.RegularExpressions.Regex.Match(response, "\"appId\": \"(.*?)\"").Groups[1].Value;
                string newClientToken = System.Text.RegularExpressions.Regex.Match(response, "\"clientToken\": \"(.*?)\"").Groups[1].Value;
                
                Tokens = new Dictionary<string, string>();
                // The "code" key holds the appId parsed from the reply, and "device_token" holds
                // its clientToken.
                Tokens.Add("code", newAppId);
                Tokens.Add("device_token", newClientToken);
                
                // The form is closed through the timer instead of here, so this handler returns
                // before the form closes.
                TimerClose.Enabled = true;
            }
        }

        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            // The timer is disabled first so it fires only once.
            TimerClose.Enabled = false;
            Close();
        }

//
// Component Designer generated code
//

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.WebBrowser WebOAuth;
        private System.Windows.Forms.Timer TimerClose;
        
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLoginCopy));
            this.WebOAuth = new System.Windows.Forms.WebBrowser();
            this.TimerClose = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // WebOAuth
            // 
            this.WebOAuth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.WebOAuth.Location = new System.Drawing.Point(0, 0);
            this.WebOAuth.MinimumSize = new System.Drawing.Size(20, 20);
            this.WebOAuth.Name = "WebOAuth";
            this.WebOAuth.ScriptErrorsSuppressed = true;
            this.WebOAuth.Size = new System.Drawing.Size(945, 562);
            this.WebOAuth.TabIndex = 2;
            this.WebOAuth.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.WebOAuth_DocumentCompleted);
            // 
            // TimerClose
            // 
            this.TimerClose.Interval = 2000;
            this.TimerClose.Tick += new System.EventHandler(this.CloseTimer_Tick);
            // 
            // FormLoginCopy
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(945, 562);
            this.Controls.Add(this.WebOAuth);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormLoginCopy";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Air Explorer Pro - Cloud Copy";
            this.ResumeLayout(false);
        }
    }
}
