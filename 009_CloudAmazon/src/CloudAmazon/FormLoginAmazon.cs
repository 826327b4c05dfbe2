/*
 * A modal form that runs the OAuth authorization-code login in an embedded WebBrowser and leaves
 * the result in Tokens. The constructor ends the WinINet browser session and suppresses cookie
 * persistence, so an earlier sign-in is not reused. It then creates a random state value and
 * navigates to the authorization page. Both navigation events pass URLs to SomethingNavigated,
 * which checks the state, exchanges the code for tokens and starts a timer that closes the form.
 * The caller reads Tokens after ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace CloudAmazon {
    public class FormLoginAmazon : Form
    {
        /// <summary>
        /// Stays null until the token exchange succeeds; it then holds access_token, expires_in and
        /// refresh_token.
        /// </summary>
        public Dictionary<string, string> Tokens;

        private IContainer components;
        private WebBrowser webBrowserLogin;
        private Timer closeTimer;

        [System.Runtime.InteropServices.DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption,
        IntPtr lpBuffer, int dwBufferLength);
        public FormLoginAmazon() {
            InitializeComponent();
            StartLogin();
        }

        const int INTERNET_OPTION_END_BROWSER_SESSION = 42;
        string _state;
        public void StartLogin()
        {
            InternetSetOption(System.IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, System.IntPtr.Zero, 0);
            const int INTERNET_OPTION_SUPPRESS_BEHAVIOR = 81;
            const int INTERNET_SUPPRESS_COOKIE_PERSIST = 3;
            // The option value is passed by the address of a stack int, with its size given as 4
            // bytes.
            unsafe
            {
                int optionValue = INTERNET_SUPPRESS_COOKIE_PERSIST;
                IntPtr optionPtr = new IntPtr(&optionValue);
                InternetSetOption(System.IntPtr.Zero, INTERNET_OPTION_SUPPRESS_BEHAVIOR, optionPtr, 4);
            }
            // 32 random bytes become a 64-character hex string, because the dashes from
            // BitConverter are removed.
            byte[] stateBytes = new byte[32];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(stateBytes);
            }
            _state = BitConverter.ToString(stateBytes).Replace("-", "");
            
            

            webBrowserLogin.Navigate(new Uri("https://www.amazon.com/ap/oa?client_id=" + CloudProviderAmazon.clientId + "&scope=clouddrive%3Aread_all%20clouddrive%3Awrite&response_type=code&redirect_uri=" + HttpUtility.UrlEncode(CloudProviderAmazon.redirectUri) + "&state=" + HttpUtility.UrlEncode(_state)));
        }

        private void webBrowserLogin_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            SomethingNavigated(e.Url);
        }

        /// <summary>
        /// This is reached from both events, so the same redirect URL can arrive twice. The Tokens
        /// check makes sure the code is exchanged only once.
        /// </summary>
        private void SomethingNavigated(Uri url)
        {
            if (url.ToString().Contains("?code="))
            {
                if (Tokens != null)
                    return;
                string returnedState = HttpUtility.ParseQueryString(url.Query)["state"];
                // A redirect whose state is missing or does not match the one sent is ignored.
                if (String.IsNullOrEmpty(_state) || !String.Equals(returnedState, _state, StringComparison.Ordinal))
                    return;
                // The code is taken from the raw query up to the next '&' and is sent without
                // further encoding.
                string code = System.Text.RegularExpressions.Regex.Match(url.Query, @"code=([^&]*)").Groups[1].Value;

                WebClient res = new WebClient();
                res.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                res.Encoding = Encoding.UTF8;
                string responsereq = res.UploadString("https://api.amazon.com/auth/O2/token", "grant_type=authorization_code&client_id=" + CloudProviderAmazon.clientId + "&client_secret=" + CloudProviderAmazon.clientSecret + "&redirect_uri=" + HttpUtility.UrlEncode(CloudProviderAmazon.redirectUri) + "&code=" + code + "&scope=clouddrive%3Aread_all%20clouddrive%3Awrite");

                JavaScriptSerializer serobj = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };

                Dictionary<string, object> responsedict = serobj.Deserialize<Dictionary<string, object>>(responsereq);

                Tokens = new Dictionary<string, string>();

                Tokens.Add("access_token", responsedict["access_token"].ToString());
                Tokens.Add("expires_in", responsedict["expires_in"].ToString());
                Tokens.Add("refresh_token", responsedict["refresh_token"].ToString());


                // The form closes 2000 ms later through closeTimer_Tick rather than immediately.
                closeTimer.Enabled = true;
            }
        }

        /// <summary>
        /// This checks the page being left, webBrowserLogin.Url, not the navigation target.
        /// </summary>
        private void webBrowserLogin_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (webBrowserLogin.Url != null)
                SomethingNavigated(webBrowserLogin.Url);
        }

        private void closeTimer_Tick(object sender, EventArgs e)
        {
            // Disabling the timer first makes it fire only once.
            closeTimer.Enabled = false;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormLoginAmazon));
            webBrowserLogin = new WebBrowser();
            closeTimer = new Timer(components);
            this.SuspendLayout();
            webBrowserLogin.Dock = DockStyle.Fill;
            webBrowserLogin.Location = new Point(0, 0);
            webBrowserLogin.MinimumSize = new Size(20, 20);
            webBrowserLogin.Name = "webBrowserLogin";
            webBrowserLogin.ScriptErrorsSuppressed = true;
            webBrowserLogin.Size = new Size(941, 534);
            webBrowserLogin.TabIndex = 1;
            webBrowserLogin.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowserLogin_DocumentCompleted);
            webBrowserLogin.Navigating += new WebBrowserNavigatingEventHandler(webBrowserLogin_Navigating);
            closeTimer.Interval = 2000;
            closeTimer.Tick += new EventHandler(closeTimer_Tick);
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(941, 534);
            this.Controls.Add(webBrowserLogin);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "FormLoginAmazon";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Amazon login";
            this.ResumeLayout(false);
        }
    }
}
