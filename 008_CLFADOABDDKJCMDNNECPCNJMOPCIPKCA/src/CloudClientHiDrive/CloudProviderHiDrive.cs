// Written from its callers: the part's provider class is missing. The folder, file, uploader and
// downloader call GetAccessToken (the OAuth2 bearer token sent with every request), FromUnixTime,
// ToUnixTime and GetRootFolder on it. The part holds no sign-in code, so an account is used with
// the bearer token it already holds (account property "HiDrive_AccessToken", protected like the
// other parts' tokens); an account without one is not signed in. The icons are blank placeholders.
using System;
using System.Collections.Generic;
using System.Drawing;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Plugins;
using CLFADOABDDKJCMDNNECPCNJMOPCIPKCAMGMA;

namespace CloudClientHiDrive
{
    [PluginName("HiDrive"), PluginDescription("HiDrive plugin")]
    public class CloudProviderHiDrive : ICloudProvider
    {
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
            return DoLogin(account) ? account : null;
        }

        public override bool DoLogin(Account account)
        {
            _accessToken = Utils.UnProtectString(account.GetPropertyString("HiDrive_AccessToken", ""));
            return _accessToken.Length > 0;
        }

        public override bool Initialize()
        {
            _Roots = new List<ICloudFolder>();
            HiDriveFolder root = new HiDriveFolder("", null, this);
            if (!root.Refresh())
                return false;
            _Roots.Add(root);
            return true;
        }

        public override bool RefreshQuota()
        {
            return false;
        }

        public override bool SupportsFeature(CloudFeatures feature)
        {
            return feature == CloudFeatures.CreateSharedLink;
        }
    }
}
