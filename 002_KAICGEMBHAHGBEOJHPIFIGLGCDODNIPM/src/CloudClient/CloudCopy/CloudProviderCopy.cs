/*
 * Connects a cloud storage account to the program as a named plugin with icons. DoLogin reads two
 * protected tokens from the account's properties. When the web token is empty, it shows a login
 * form on the UI thread and stores the tokens the form returns. Initialize and RefreshQuota send
 * GET requests whose cookie header is built from both tokens, then read the JSON replies into the
 * quota, the display name and a list of root folders. DoLogin or AddAccount must run first,
 * because every request reads the token fields that DoLogin sets.
 */
using AirExplorerSDK;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net;
using CloudClient;
using CloudClient.CloudCopy.CopyApi;
using System.Web.Script.Serialization;
using CloudClient.Model;
using CloudClient.Export;
using CloudClient.Plugins;

namespace CloudClientCloudCopy
{
    [PluginNameAttribute("Copy")]
    [PluginDescriptionAttribute("Copy.com plugin")]
    public class CloudProviderCopy : ICloudProvider
    {
        /// <summary>
        /// Returns the web token if one is set; otherwise it calls DoLogin on the account last
        /// passed to AddAccount or DoLogin and returns whatever token that leaves.
        /// </summary>
        internal string _AToken { get { if (tokenWeb.Length > 0) return (tokenWeb); DoLogin(newAccount); return (tokenWeb); } }
        private string tokenWeb;
        internal string tokenWeap { get { return (tokenWeap0); } }
        private string tokenWeap0;
        internal DateTime NextRequest;
        internal static string ApiMetadata = "/api/1.0/meta/";
        internal static string ApiData = "/api/1.0/data/";
        internal static string ApiAccount = "/api/1.0/account";
        /// <summary>
        /// Static, so each new provider instance replaces the one client that all instances share.
        /// </summary>
        internal static System.Net.WebClient SdkWebClient;
        Account newAccount;
        private string name;

        public CloudProviderCopy()
        {
            Name = "Copy";
            Icon16x16 = global::CloudCopy.Properties.Resources.copy_16x16;
            Icon32x32 = global::CloudCopy.Properties.Resources.copy_32x32;
            Icon48x48 = global::CloudCopy.Properties.Resources.copy_32x32;
            SdkWebClient = new WebClient();
        }

        public override Account AddAccount()
        {
            newAccount = new Account();
            newAccount.Provider = "Copy";
            // The quota is fetched only after a successful login, and that call also fills name,
            // which becomes the account's name.
            if (DoLogin(newAccount))
            {
                RefreshQuota();
                newAccount.Name = name;
                return newAccount;
            }
            return null;
        }

        public override bool DoLogin(Account d)
        {
            newAccount = d;
            LoggedAccount = d;
            // A missing property gives an empty string; a non-empty web token counts as logged in
            // without being checked against the service.
            tokenWeb = Utils.UnProtectString(d.GetPropertyString("web", ""));
            tokenWeap0 = Utils.UnProtectString(d.GetPropertyString("weap", ""));
            if (tokenWeb.Length > 0) return true;
            bool res = true;
            // res starts true and is overwritten with DoLoginApp's result inside the delegate.
            Utils.RunOnUIThread(new System.Windows.Forms.MethodInvoker(delegate { res = DoLoginApp(); }));
            return res;
        }

        private bool DoLoginApp()
        {
            FormLoginCopy f = new FormLoginCopy();
            f.ShowDialog();
            Dictionary<string, string> tokens = f.Tokens;
            // Login succeeds only when the form returned a dictionary holding "code"; both tokens
            // are then stored protected on the account under "web" and "weap".
            if (tokens != null && tokens.ContainsKey("code"))
            {
                tokenWeb = tokens["code"];
                tokenWeap0 = tokens["device_token"];
                newAccount.SetProperty("web", Utils.ProtectString(tokenWeb));
                newAccount.SetProperty("weap", Utils.ProtectString(tokenWeap0));
                return true;
            }
            return false;
        }

        public override bool Initialize()
        {

            // The roots are rebuilt on every call, and RefreshQuota's result is ignored, so a
            // failed quota read does not stop initialization.
            _Roots = new List<ICloudFolder>();
            RefreshQuota();

            //get root folders
            try
            {
                WebClient wc = new WebClient();
                string sc = "";
                try
                {
                    string url = "https://copy.example/roots";
                    // The cookie string is built from both tokens, the URL and the method, so it
                    // must match the request sent below.
                    string postParams = CopyRequest.RequestWeapCookies(tokenWeb, tokenWeap, url, "GET");
                    wc.Encoding = Encoding.UTF8;
                    wc.Headers.Add("Content-Type", "application/json");
                    wc.Headers.Add("x-client-version", "613");
                    wc.Headers.Add("Cookie", postParams);
                    sc = wc.DownloadString(url);
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    Dictionary<string, object> json = js.Deserialize<Dictionary<string, object>>(sc);
                    // The "satisfies" array holds one object per root, and each root is refreshed
                    // before it is added. Any failure here ends in the outer catch, which leaves
                    // _Roots null and returns false.
                    ArrayList satField = (ArrayList)json["satisfies"];
                    foreach (Dictionary<string, object> jsonroot in satField)
                    {
                        RootCopyFolder root = new RootCopyFolder(jsonroot, this);
                        root.Refresh();
                        _Roots.Add(root);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch
            {
                _Roots = null;
                return false;
            }

            return true;
        }

        public override bool RefreshQuota()
        {
            WebClient wc = new WebClient();
            string sc = "";
            try
            {
                string url = "https://copy.example/account";
                string postParams = CopyRequest.RequestWeapCookies(tokenWeb, tokenWeap, url, "GET");
                wc.Encoding = Encoding.UTF8;
                wc.Headers.Add("Content-Type", "application/json");
                wc.Headers.Add("x-client-version", "613");
                wc.Headers.Add("Cookie", postParams);
                sc = wc.DownloadString(url);
                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> json = js.Deserialize<Dictionary<string, object>>(sc);
                Dictionary<string, object> quota = (Dictionary<string, object>)json["quota"];
                // Example: max_bytes 10000 and size_bytes 2500 give Quota 10000 and Available
                // 7500. Parsing through ToString accepts whichever numeric type the deserializer
                // produced.
                Quota = long.Parse(quota["max_bytes"].ToString());
                long used = long.Parse(quota["size_bytes"].ToString());
                Available = Quota - used;
                // First and last name are joined by one space; AddAccount copies the result into
                // the account.
                name = (string)(json["first_name"]) + " " + (string)json["last_name"];
            }
            catch (Exception)
            {
                // Any network, parse or missing-key failure returns false, and fields assigned
                // before the failure keep their new values.
                return false;
            }
            return true;
        }

        // The key that only the request-token step sends, the consumer key that every signed step
        // sends and the consumer secret that signs them; the files hold no value for them.
        internal static string RequestTokenConsumerKey;
        internal static string ConsumerKey;
        internal static string ConsumerSecret;

        /// <summary>
        /// Reading _AToken here can start a login if no web token is held yet.
        /// </summary>
        internal string GetAccessToken() { return _AToken; }

        /// <summary>
        /// Unlike GetAccessToken, this never triggers a login and may return an empty or null
        /// token.
        /// </summary>
        internal string GetAccessTokenSecret() { return tokenWeap; }

        internal ICloudFolder GetRootFolder(string foldId)
        {
            // A linear search by id over the roots that Initialize filled; it returns null when no
            // root matches.
            foreach (ICloudFolder f in _Roots)
            {
                if (f.Id == foldId) return f;
            }
            return null;
        }

        public override bool SupportsFeature(CloudFeatures feature)
        {
            // Every path returns false, so no feature is reported as supported.
            switch (feature)
            {
                // Of this list the program's feature set names only opening in the browser; the
                // quota, special folders, download, chunk size and parallelism have no flag there.
                case CloudFeatures.OpenFileInBrowser:
                    return false;

                default:
                    return false;
            }
        }

        public override List<ICloudItem> Search(string searchText)
        {
            // The search always returns an empty list.
            List<ICloudItem> res = new List<ICloudItem>();

            return res;
        }

        internal static DateTime DecodeDate(double timestamp)
        {
            // The timestamp is milliseconds since the Unix epoch in UTC; for example, 86400000
            // gives 1970-01-02 00:00 UTC, which is then converted to local time.
            DateTime m = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            m = m.AddSeconds(timestamp / 1000).ToLocalTime();
            return m;
        }

    }
}
