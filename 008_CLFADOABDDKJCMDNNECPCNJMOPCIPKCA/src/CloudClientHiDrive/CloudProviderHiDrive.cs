// Written from its callers: the part's provider class is missing. The folder, file, uploader and
// downloader call GetAccessToken (the OAuth2 bearer token sent with every request), FromUnixTime,
// ToUnixTime and GetRootFolder on it. An account is used with the bearer token it holds (account
// property "HiDrive_AccessToken", protected like the other parts' tokens); an account without one
// is not signed in. A new account gets its token from the sign-in window (FormLoginHiDrive) and its name
// from the user's alias. The icons are blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Plugins;

namespace CloudClientHiDrive
{
    [PluginName("HiDrive"), PluginDescription("HiDrive plugin")]
    public class CloudProviderHiDrive : ICloudProvider
    {
        internal static string ClientId = "YOUR_CLIENT_ID";
        internal static string ClientSecret = "YOUR_CLIENT_SECRET";
        internal static string RedirectUri = "http://localhost:5454";

        private string _accessToken = "";

        public CloudProviderHiDrive()
        {
            Name = "HiDrive";
            Icon16x16 = new Bitmap(16, 16);
            Icon32x32 = new Bitmap(32, 32);
            Icon48x48 = new Bitmap(48, 48);
        }

        internal string GetAccessToken()
        {
            return _accessToken;
        }

        internal static DateTime FromUnixTime(long time)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(time).ToLocalTime();
        }

        internal static long ToUnixTime(DateTime time)
        {
            return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        internal ICloudFolder GetRootFolder(string id)
        {
            foreach (ICloudFolder root in _Roots)
                if (root.Id == id)
                    return root;
            return null;
        }

        public override Account AddAccount()
        {
            Account account = new Account();
            account.Provider = "HiDrive";
            Dictionary<string, string> tokens = null;
            Utils.RunOnUIThread(new MethodInvoker(delegate
            {
                using (FormLoginHiDrive form = new FormLoginHiDrive())
                {
                    form.ShowDialog();
                    tokens = form.Tokens;
                }
            }));
            if (tokens == null)
                return null;
            account.SetProperty("HiDrive_AccessToken", Utils.ProtectString(tokens["access_token"]));
            if (!DoLogin(account))
                return null;
            try
            {
                account.Name = (string)new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Get("https://api.hidrive.strato.com/2.1/user/me?fields=alias"))["alias"];
            }
            catch (WebException ex)
            {
                LastError = ex.Message;
                return null;
            }
            return account;
        }

        /// <summary>A GET of the API with the account's bearer token.</summary>
        private string Get(string url)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers.Add("Authorization", "Bearer " + _accessToken);
                return client.DownloadString(url);
            }
        }

        public override bool DoLogin(Account account)
        {
            LoggedAccount = account;
            _accessToken = Utils.UnProtectString(account.GetPropertyString("HiDrive_AccessToken", ""));
            return _accessToken.Length > 0;
        }

        public override bool Initialize()
        {
            _Roots = new List<ICloudFolder>();
            // The space is read at sign-in too: the command line's quota reads it after connecting.
            RefreshQuota();
            HiDriveFolder root = new HiDriveFolder("", null, this);
            if (!root.Refresh())
                return false;
            _Roots.Add(root);
            return true;
        }

        /// <summary>The space of the user's zone (the first one) and what is free of it.</summary>
        public override bool RefreshQuota()
        {
            try
            {
                Dictionary<string, object> zone = (Dictionary<string, object>)new JavaScriptSerializer().Deserialize<ArrayList>(Get("https://api.hidrive.strato.com/2.1/zone"))[0];
                Quota = Convert.ToInt64(zone["quota"]);
                Available = Convert.ToInt64(zone["available"]);
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
        }

        public override bool SupportsFeature(CloudFeatures feature)
        {
            return feature == CloudFeatures.CreateSharedLink;
        }
    }
}
