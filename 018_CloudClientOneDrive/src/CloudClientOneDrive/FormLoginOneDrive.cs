/*
 * Shows an embedded browser that opens a sign-in URL built from the provider's client id, scope
 * and redirect URI, after resetting WinINet's cookie state. When a loaded page's URL contains a
 * marker text, the rest of its query is posted with the client id and secret. Three fields of the
 * JSON reply are then copied into Tokens, and the designer's timer closes the form about two
 * seconds later. On a web error or a missing field, Tokens is set to null and the form stays open.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace CloudClientOneDrive
{
    public partial class FormLoginOneDrive : System.Windows.Forms.Form
    {
        #region Auth

        #region DllImport
        // P/Invoke constants
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;
        private const int INTERNET_OPTION_SUPPRESS_BEHAVIOR = 81;
        private const int INTERNET_SUPPRESS_COOKIE_PERSIST = 3;

        // P/Invoke declarations
        [DllImport("wininet.dll", EntryPoint = "InternetSetOption", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);
        #endregion

        /// <summary>
        /// Stays null until an exchange succeeds, and is set back to null when one fails.
        /// </summary>
        public Dictionary<string, string> Tokens;

        public FormLoginOneDrive()
        {
            Vw.Bc.pOKe4z();
            InitializeComponent();
            // Navigation starts from the constructor, so InitializeComponent must run first to
            // create the browser.
            StartLogin();            
        }

        public void StartLogin()
        {
            if(nH.U4.gWF(48)) { return; }
            // end the current browser session
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);

            // suppress cookie persistence
            int option = INTERNET_SUPPRESS_COOKIE_PERSIST;
            // Both calls pass a null handle, so the options apply to the whole process and earlier
            // sign-in cookies are not reused. Taking &option needs an unsafe context, and the
            // pointer to the local is only used during the call.
            unsafe
            {
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SUPPRESS_BEHAVIOR, new IntPtr(&option), sizeof(int));
            }
            this.webBrowser.Navigate(new Uri(nH.U4.qWy(4904) + CloudProviderOneDrive.ClientId + nH.U4.qWy(5018) + CloudProviderOneDrive.Scope + nH.U4.qWy(5036) + CloudProviderOneDrive.RedirectUri));
        }

        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if(nH.U4.gWF(52)) { return; }
            if (e.Url.ToString().Contains(nH.U4.qWy(5106)))
            {
                // Whatever remains of the query after removing that text is sent as the code.
                string code = e.Url.Query.ToString().Replace(nH.U4.qWy(5120), "");
                try
                {
                using (var wb = new WebClient())
                {
                    wb.Headers[HttpRequestHeader.ContentType] = nH.U4.qWy(3294);
                    wb.Encoding = Encoding.UTF8;
                    // UploadString blocks the UI thread and throws WebException on a failed
                    // response, which is caught below.
                    var data = wb.UploadString(nH.U4.qWy(3364), nH.U4.qWy(3448) + CloudProviderOneDrive.ClientId + nH.U4.qWy(3472) + CloudProviderOneDrive.ClientSecret + nH.U4.qWy(3506) + HttpUtility.UrlEncode(CloudProviderOneDrive.RedirectUri) + nH.U4.qWy(5136) + code + nH.U4.qWy(5152));

                    // Raised to the maximum so a large reply does not hit the serializer's default
                    // length limit.
                    var serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                    var dict = serializer.Deserialize<Dictionary<string, object>>(data);

                    Tokens = new Dictionary<string, string>();
                    // The indexer throws KeyNotFoundException if a field is missing, and
                    // Tokens is then reset to null below.
                    Tokens.Add(nH.U4.qWy(3622), dict[nH.U4.qWy(3622)].ToString());
                    Tokens.Add(nH.U4.qWy(3680), dict[nH.U4.qWy(3680)].ToString());
                    Tokens.Add(nH.U4.qWy(3650), dict[nH.U4.qWy(3650)].ToString());

                    // Closing waits for the timer's 2000 ms tick instead of happening inside this
                    // browser event.
                    timer.Enabled = true;
                }
                }
                catch (Exception ex) when (ex is WebException || ex is KeyNotFoundException)
                {
                    Tokens = null;
                }
            }
        }

        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Disabled first so a later tick cannot call Close again.
            timer.Enabled = false;
            this.Close();
        }
        #endregion

    }
}
