/*
 * Runs a Dropbox OAuth2 token login inside an embedded browser and hands the returned parameters
 * to the caller. The constructor builds the controls and starts the login straight away. Cookies
 * are reset, a random state value is made, and the browser opens the authorize page. Each
 * navigation and each finished page is checked for a fragment carrying an access token. When its
 * state matches, the parameters go into Tokens and a two-second timer closes the form; an error
 * fragment closes it at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Web;
using CloudClient.CloudDropBox;

namespace CloudClientCloudDropBox
{
    public class FormLoginDropBox : Form
    {
        // Code for this form always runs in the main thread.

        // "public" so that calling code can get tokens.
        public Dictionary<string, string> Tokens;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(
          IntPtr hInternet,
          int dwOption,
          IntPtr lpBuffer,
          int lpdwBufferLength);

        /// <summary>
        /// The state sent with the authorize request; a returned fragment is accepted only if its
        /// state equals this string ordinally.
        /// </summary>
        private string _code;

        public FormLoginDropBox()
        {
            InitializeComponent();

            StartLogin();
        }

        public void StartLogin()
        {
            // Required to clear cookies
            InternetSetOption(IntPtr.Zero, 42, IntPtr.Zero, 0);
            // Required to suppress persistent cookies.
            const int INTERNET_OPTION_SUPPRESS_BEHAVIOR = 81;
            const int INTERNET_SUPPRESS_COOKIE_PERSIST = 3;
            int optionValue = INTERNET_SUPPRESS_COOKIE_PERSIST;
            // Taking the address of a local needs an unsafe block, and the project must allow
            // unsafe code.
            unsafe
            {
                int* optionPtr = &optionValue;
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SUPPRESS_BEHAVIOR, new IntPtr(optionPtr), sizeof(int));
            }

            byte[] randomBytes = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomBytes);
            }
            // Masking with int.MaxValue clears the sign bit, so the state is never negative: a raw
            // value of -5 becomes 2147483643.
            _code = (BitConverter.ToInt32(randomBytes, 0) & int.MaxValue).ToString();
            // response_type=token makes the service return the token in the callback URL's
            // fragment; the callback URL is encoded because it is itself a query value.
            webBrowserDrop.Navigate(new Uri(
                "https://www.dropbox.com/1/oauth2/authorize?response_type=token&client_id=" +
                CloudProviderDropBox.APP_KEY +
                "&state=" +
                _code +
                "&redirect_uri=" +
                HttpUtility.UrlEncode(CloudProviderDropBox.CALLBACK_URL)
                ));
        }

        void webBrowserDrop_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            CheckTokenOrCode(e.Url);
        }

        private void CheckTokenOrCode(Uri url)
        {
            const string stateMatch = "#access_token=";
            string uriFragment = url.Fragment;
            // Fragment includes the leading '#', so this matches only when access_token is the
            // first parameter.
            if (uriFragment.Contains(stateMatch))
            {
                string fragmentWithoutPound = uriFragment.Remove(0, 1);
                string[] parameters = System.Text.RegularExpressions.Regex.Split(fragmentWithoutPound, "&");
                Dictionary<string, string> received = new Dictionary<string, string>();
                for (int i = 0; i < parameters.Count(); i++)
                {
                    // Only the text between the first and second '=' becomes the value.
                    string[] keyValue = System.Text.RegularExpressions.Regex.Split(parameters[i], "=");
                    received.Add(keyValue[0], keyValue[1]); // access_token, state
                }
                string returnedState;
                if (_code != null
                    && received.TryGetValue("state", out returnedState)
                    && string.Equals(returnedState, _code, StringComparison.Ordinal))
                {
                    Tokens = received;
                    // The delay leaves the final page visible briefly before close_Tick closes the
                    // form.
                    displayTimer.Enabled = true;
                }
            }
            else if (uriFragment.Contains("#error="))
            {
                // Tokens stays null here, which is how the caller can tell the login failed.
                Close();
            }
        }
        private void webBrowserDrop_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // Uses the browser's current Url, the page being left, not the target; the target is
            // checked when its DocumentCompleted fires.
            CheckTokenOrCode(webBrowserDrop.Url);
        }

        private void close_Tick(object sender, EventArgs e)
        {
            // Disabled first so the timer cannot tick again during closing.
            displayTimer.Enabled = false;
            Close();
        }

        #region Código gerado com o Windows Forms Designer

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLoginDropBox));
            this.webBrowserDrop = new System.Windows.Forms.WebBrowser();
            this.displayTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // webBrowserDrop
            // 
            this.webBrowserDrop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowserDrop.Location = new System.Drawing.Point(0, 0);
            this.webBrowserDrop.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowserDrop.Name = "webBrowserDrop";
            this.webBrowserDrop.ScriptErrorsSuppressed = true;
            this.webBrowserDrop.Size = new System.Drawing.Size(941, 534);
            this.webBrowserDrop.TabIndex = 1;
            this.webBrowserDrop.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowserDrop_DocumentCompleted);
            this.webBrowserDrop.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.webBrowserDrop_Navigating);
            // 
            // displayTimer
            // 
            this.displayTimer.Interval = 2000;
            this.displayTimer.Tick += new System.EventHandler(this.close_Tick);
            // 
            // FormLoginDropBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(941, 534);
            this.Controls.Add(this.webBrowserDrop);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormLoginDropBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DropBox";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Timer displayTimer;
        private IContainer components;
        private WebBrowser webBrowserDrop;
     #endregion
    }
}
