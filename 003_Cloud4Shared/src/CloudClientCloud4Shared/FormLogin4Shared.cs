/*
 * Signs in to 4shared through an embedded browser and collects session tokens. The constructor
 * runs StartLogin, which can reset the WinINet session, POSTs to the login endpoint, scrapes a
 * redirect path and a challenge, and points the browser at that path. When a page whose URL has
 * login.jsp and t= finishes loading, the handler POSTs again with a user agent built from t and
 * the challenge, scrapes two values into Tokens, and starts a timer that closes the form. m_chal
 * is the state carried between the two steps.
 */
namespace CloudClientCloud4Shared
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Drawing;
	using System.Net;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Text.RegularExpressions;
	using System.Web;
	using System.Windows.Forms;
	public class FormLogin4Shared : Form
	{
        /// <summary>
        /// Stays null unless the completed-page handler reaches login.jsp with t, so a null after
        /// the form closes means no tokens were collected.
        /// </summary>
        public Dictionary<string, string> Tokens;
        /// <summary>
        /// Empty when the challenge regex finds nothing, because Groups[1].Value of a failed match
        /// is an empty string.
        /// </summary>
        private string m_chal = "";
        private IContainer components;
        private WebBrowser browser;
        private Timer timer;
        /// <summary>
        /// Called by StartLogin with a null handle, which applies the option to the whole process
        /// rather than one connection.
        /// </summary>
        [DllImport("wininet.dll", SetLastError=true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FormLogin4Shared(bool shared)
        {
            // The browser and timer must exist before StartLogin navigates and DocumentCompleted
            // can fire.
            InitializeComponent();
            // The bool result is ignored; on failure StartLogin has already called Close.
            StartLogin(shared);
        }

        // These constants can be found in the wininet.h header file
        private const int INTERNET_OPTION_SUPPRESS_BEHAVIOR = 81;
        private const int INTERNET_SUPPRESS_RESET_ALL = 0x00000003;
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public unsafe bool StartLogin(bool shared)
        {
            if (shared)
            {
                // Ending the browser session discards session cookies, so the login starts without
                // a prior session.
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
                int optionValue = INTERNET_SUPPRESS_RESET_ALL;
                // Points at a stack local, so the pointer is valid only for the call below, which
                // reads 4 bytes.
                int* ptr = &optionValue;
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SUPPRESS_BEHAVIOR, (IntPtr)ptr, 4);
            }
            try
            {
                WebHelper.ClearBrowserCache();
                // First POST URL retrieves the challenge string required
                // for later authentication.
                string ua  = WebHelper.GetUserAgent();
                WebClient wc = new WebClient();
                wc.Headers.Add("User-Agent", ua);
                string sPage = wc.UploadString("https://www.4shared.com/web/login", "");
                // If the pattern fails, this is empty and the browser loads the site root.
                string m_redirected = Regex.Match(sPage, "Document\\.location\\.replace\\(\"(.*)\"\\)").Groups[1].Value;
                m_chal = Regex.Match(sPage, "var challenge = '(.*)';").Groups[1].Value;
                // Navigation is asynchronous; its result arrives in webBrowser_DocumentCompleted.
                this.browser.Navigate(new Uri("https://www.4shared.com" + m_redirected));
            }
            catch (System.Net.WebException)
            {
                this.Close();
                return false;
            }
            catch { this.Close(); return false; }
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (e.Url.ToString().Contains("login.jsp") && e.Url.ToString().Contains("t="))
            {
                NameValueCollection queryString = HttpUtility.ParseQueryString(e.Url.Query);
                string t = queryString["t"];

                WebClient wc = new WebClient();
                string ua  = WebHelper.GetLoginUserAgent(t, m_chal, "");
                wc.Headers.Add("User-Agent", ua);
                string sPage2;
                try
                {
                    sPage2 = wc.UploadString("https://www.4shared.com/web/login", "");
                }
                catch (System.Net.WebException)
                {
                    this.Close();
                    return;
                }
                // Uses the same two patterns as StartLogin: the redirect target is stored under
                // "t" and the challenge text under "PHPSESSID".
                string secureKey = Regex.Match(sPage2, "Document\\.location\\.replace\\(\"(.*)\"\\)").Groups[1].Value;
                string phpSessId = Regex.Match(sPage2, "var challenge = '(.*)';").Groups[1].Value;
                // A fresh dictionary each time, so a repeat match replaces earlier tokens and Add
                // never meets a duplicate key.
                Tokens = new Dictionary<string, string>();
                Tokens.Add("t", secureKey);
                Tokens.Add("PHPSESSID", phpSessId);
                Tokens.Add("User-Agent", "Shared4/");
                // Closing is deferred by the 2000 ms interval rather than done here.
                this.timer.Enabled = true;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void timer_Tick(object sender, EventArgs e)
        {
            // Disabled first so no second Tick arrives while the form closes.
            this.timer.Enabled = false;
            this.Close();
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // components owns the timer, so disposing it also disposes the timer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormLogin4Shared));
            this.browser = new WebBrowser();
            this.timer = new Timer(this.components);
            this.SuspendLayout();
            // 
            // browser
            // 
            this.browser.Dock = DockStyle.Fill;
            this.browser.Location = new System.Drawing.Point(0, 0);
            this.browser.MinimumSize = new System.Drawing.Size(20, 20);
            this.browser.Name = "browser";
            this.browser.ScriptErrorsSuppressed = true;
            this.browser.Size = new System.Drawing.Size(945, 562);
            this.browser.TabIndex = 2;
            this.browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
            // 
            // timer
            // 
            this.timer.Interval = 2000;
            this.timer.Tick += new EventHandler(this.timer_Tick);
            // 
            // FormLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(945, 562);
            this.Controls.Add(this.browser);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormLogin";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Login";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
