/*
 * Connects an account to the Amazon Drive API over OAuth, then exposes its root folder and storage
 * quota. Tokens live in fields and are also saved as account properties. DoLogin first reuses a
 * stored access token that has not expired, then tries the refresh token, and finally shows a
 * browser login dialog on the UI thread. GetAccessToken is called before each request and logs in
 * again once tokenExpiry has passed. EndpointInit must run before any metadata call, because it
 * fetches and caches the base URLs that RefreshQuota and Metadata_FetchRoot append their paths to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using CloudClient.Plugins;
using CloudClient.Model;
using CloudClient.Export;
using System.Net;
using System.Windows.Forms;
using System.Web;
using System.Web.Script.Serialization;
using Folders;

namespace CloudAmazon
{
    /// <summary>
    /// Amazon plugin
    /// </summary>
    [PluginDescription("Amazon plugin")]
    [PluginName("Amazon")]
    public class CloudProviderAmazon : ICloudProvider
    {
        private string _accessToken;
        private string _userName;
        internal DateTime tokenExpiry;
        private string _MetadataUrl;
        private string _ContentUrl;

        /// <summary>
        /// Returns the cached token while tokenExpiry is still in the future. Otherwise it re-runs
        /// DoLogin for _Account, which refills _accessToken from storage, from the refresh grant or
        /// from the dialog. If that login fails, whatever _accessToken then holds is returned.
        /// </summary>
        internal string GetAccessToken()
        {
            if (_accessToken.Length > 0 && tokenExpiry > DateTime.Now)
                return _accessToken;
            else
                DoLogin(_Account);

            return _accessToken;
        }

        public string MetadataUrl
        {
            get { return _MetadataUrl; }
        }

        public string ContentUrl
        {
            get { return _ContentUrl; }
        }

        #region ICloudProvider Members
        public CloudProviderAmazon()
        {
            Name = "Amazon";
            Icon16x16 = CloudAmazon.Properties.Resources._48_16x16;
            Icon32x32 = CloudAmazon.Properties.Resources._48_32x32;
            Icon48x48 = CloudAmazon.Properties.Resources._48_48x48;
            sharedWebClient = new WebClient();
        }


        public override void EditParameters(Account account)
        {
        }

        /// <summary>
        /// Account whose properties receive the tokens. AddAccount and DoLogin set it before any
        /// token is written.
        /// </summary>
        Account _Account;
        /// <summary>
        /// Creates the account and logs in first. Only then does it ask for a display name. It
        /// returns null if the login fails or the prompt is cancelled.
        /// </summary>
        public override Account AddAccount()
        {

            _Account = new Account();
            _Account.Provider = "Amazon";

            if (DoLogin(_Account))
            {
                // The prompt is prefilled with _userName, and the entered text is written back to
                // it through the ref parameter.
                if (InputDialog.PromptTextWithMask("Amazon drive", Utils.GetGlobalizationString("Name:"), ref _userName, false) == DialogResult.Cancel)
                    return null;
                _Account.Name = _userName;
                RefreshQuota();
                return _Account;
            }
            return null;
        }

        internal static string clientId = "YOUR_CLIENT_ID";
        internal static string clientSecret = "YOUR_CLIENT_SECRET";
        internal string refreshToken;

        /// <summary>
        /// Posts a form-encoded refresh_token grant and replaces both the access token and the
        /// refresh token with the ones returned. expires_in is in seconds, so a value of 3600 sets
        /// the expiry one hour from now. Any failure, such as a network error, a missing key or a
        /// parse error, returns false so that DoLogin falls back to the interactive login.
        /// </summary>
        private bool GetTmpCodeWithRefreshToken()
        {

            try
            {
                WebClient res = new WebClient();
                res.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                res.Encoding = Encoding.UTF8;
                string responsereq = res.UploadString("https://api.amazon.com/auth/O2/token", "grant_type=refresh_token&client_id=" + clientId + "&client_secret=" + clientSecret + "&redirect_uri=" + redirectUri + "&refresh_token=" + HttpUtility.UrlEncode(refreshToken));

                JavaScriptSerializer serobj = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };

                Dictionary<string, object> responsedict = serobj.Deserialize<Dictionary<string, object>>(responsereq);


                _accessToken = responsedict["access_token"].ToString();
                refreshToken = responsedict["refresh_token"].ToString();
                int expires = Int32.Parse(responsedict["expires_in"].ToString());
                tokenExpiry = DateTime.Now + new TimeSpan(0, 0, expires);

                // Both tokens are stored protected, but the expiry is stored as a plain DateTime,
                // matching how DoLogin reads it back.
                _Account.SetProperty("Property_Amazon_AccessToken", Utils.ProtectString(this.GetAccessToken()));
                _Account.SetProperty("Property_Amazon_Expiry", tokenExpiry);
                _Account.SetProperty("Property_Amazon_RefreshToken", Utils.ProtectString(refreshToken));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries three sources in order: the stored unexpired token, which needs no network, then
        /// the refresh token, then the login dialog. Each source that succeeds leaves the fields
        /// and the account properties in step.
        /// </summary>
        public override bool DoLogin(Account account)
        {

            _Account = account;
            _accessToken = Utils.UnProtectString(account.GetPropertyString("Property_Amazon_AccessToken", ""));
            tokenExpiry = (DateTime)account.GetProperty("Property_Amazon_Expiry", DateTime.MinValue);


            if (_accessToken.Length > 0 && tokenExpiry > DateTime.Now)
                return true;

            refreshToken = Utils.UnProtectString(account.GetPropertyString("Property_Amazon_RefreshToken", ""));
            if (refreshToken.Length > 0)
            {
                if (GetTmpCodeWithRefreshToken())
                    return true;
            }

            // Starts as true and is overwritten by the dialog's outcome.
            bool res = true;

            Utils.RunOnUIThread(new MethodInvoker(delegate()
            {
                res = DoLoginAmazon();
            }));

            return res;
        }

        /// <summary>
        /// Resolves the endpoints, loads the quota and builds a single root folder from the root
        /// node id. Any exception, or a failed folder refresh, reports failure.
        /// </summary>
        public override bool Initialize()
        {
            try
            {
                EndpointInit();
                this._Roots = new List<ICloudFolder>();
                RefreshQuota();

                AmazonFolder f = new AmazonFolder(Metadata_FetchRoot(), this._userName, this);
                if (!f.Refresh())
                    return false;
                this._Roots.Add(f);
            }
            catch (Exception)
            {
                // A failed initialization leaves no roots at all rather than a partial list.
                _Roots = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Available is the maximum minus the bytes used, clamped at zero. For example, a maximum
        /// of 5,000 with 6,000 used gives 0. Any request or parse error returns false and leaves
        /// the previous values in place.
        /// </summary>
        public override bool RefreshQuota()
        {

            WebClient client = new WebClient();
            string result = "";
            try
            {
                EndpointInit();
                client.Headers.Add("Authorization", "Bearer " + this.GetAccessToken());
                result = client.DownloadString(MetadataUrl + "account/usage");
                JavaScriptSerializer jsobj = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                Dictionary<string, object> pjresult = jsobj.Deserialize<Dictionary<string, object>>(result);

                Quota = long.Parse(pjresult["max_bytes_available"].ToString());
                Available = Quota - long.Parse(pjresult["total_bytes_used"].ToString());
                if (Available < 0)
                    Available = 0;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Linear search over the roots by id; returns null when nothing matches.
        /// </summary>
        internal ICloudFolder FindRootFolder(string rootId)
        {
            foreach (ICloudFolder f in _Roots)
                if (f.Id == rootId)
                    return f;
            return null;
        }

        /// <summary>
        /// Any feature not listed here is reported as unsupported.
        /// </summary>
        public override bool SupportsFeature(CloudFeatures feature)
        {
            switch (feature)
            {
                case CloudFeatures.ContinueDownload:
                    return true;
                case CloudFeatures.ContinueUpload:
                    return false;
                case CloudFeatures.CreateSharedLink:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A new list is built on every read.
        /// </summary>
        public override List<HashEnum> SupportedHashes
        {
            get { return new List<HashEnum>() { HashEnum.SHA1 }; }
        }
        #endregion

        /// <summary>
        /// This must be the same redirect URI that FormLoginAmazon sends in its authorization
        /// request and token exchange.
        /// </summary>
        internal static string redirectUri = "http://localhost";
        internal static WebClient sharedWebClient;

        /// <summary>
        /// Shows the modal login form. A form closed before any code was exchanged has null Tokens,
        /// so this returns false.
        /// </summary>
        private bool DoLoginAmazon()
        {
        
            
            FormLoginAmazon f = new FormLoginAmazon() {};

            f.ShowDialog();

            Dictionary<string, string> tokens = f.Tokens;
            if (tokens == null || !tokens.ContainsKey("access_token"))
                return false;



            _accessToken = tokens["access_token"];
            refreshToken = tokens["refresh_token"];
            // The "s" is stripped so that a value such as "3600s" parses as 3600.
            int expires = Int32.Parse(tokens["expires_in"].Replace("s", ""));
            tokenExpiry = DateTime.Now + new TimeSpan(0, 0, expires);

            _Account.SetProperty("Property_Amazon_AccessToken", Utils.ProtectString(_accessToken));
            _Account.SetProperty("Property_Amazon_Expiry", tokenExpiry);
            _Account.SetProperty("Property_Amazon_RefreshToken", Utils.ProtectString(refreshToken));
            return true;
        }


        /// <summary>
        /// Runs once. When _MetadataUrl is already set, no request is made.
        /// </summary>
        private void EndpointInit()
        {
            if (!String.IsNullOrEmpty(_MetadataUrl))
                return;
            using (WebClient client = new WebClient())
            {
                string endpoint = "";
                client.Headers.Add("Authorization", "Bearer " + this.GetAccessToken());
                endpoint = client.DownloadString("https://drive.amazonaws.com/drive/v1/account/endpoint");
                JavaScriptSerializer jsobj = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                Dictionary<string, object> pjresult = jsobj.Deserialize<Dictionary<string, object>>(endpoint);

                _MetadataUrl = pjresult["metadataUrl"].ToString();
                _ContentUrl = pjresult["contentUrl"].ToString();
            }
        }

        /// <summary>
        /// Asks for the nodes filtered to isRoot:true and returns the id of the first item. It
        /// depends on _MetadataUrl already being set by EndpointInit.
        /// </summary>
        private string Metadata_FetchRoot()
        {
            using (WebClient client = new WebClient())
            {
                string root = "";
                client.Headers.Add("Authorization", "Bearer " + this.GetAccessToken());
                root = client.DownloadString(_MetadataUrl + "nodes?tempLink=true&filters=isRoot%3atrue");
                JavaScriptSerializer jsobj = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                Dictionary<string, object> pjresult = jsobj.Deserialize<Dictionary<string, object>>(root);
                ArrayList da = (ArrayList)pjresult["data"];

                pjresult = da[0] as Dictionary<string, object>;
                return pjresult["id"] as string;
            }
        }
    }
}
