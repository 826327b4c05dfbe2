using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Plugins;
using CloudClientOneDriveForBusiness.Properties;
using OneDriveBusiness;

namespace CloudClientOneDriveForBusiness
{
    /// <summary>
    /// OneDrive for Business provider (Microsoft Graph): signs in with the login form, keeps and
    /// refreshes the token, and sends the requests of its folders, files and uploaders. Written
    /// from what those classes and CloudProviderSharePoint call on it; the request, error and
    /// refresh handling follow the renamed copy of this provider in the program.
    /// </summary>
    [PluginName("OneDrive For Business")]
    [PluginDescription("OneDrive for Business plugin")]
    public class CloudProviderOneDriveForBusiness : ICloudProvider
    {
        internal static string E4 = "YOUR_LEGACY_CLIENT_ID";
        internal static string cL = "http://localhost/CloudDrives/Auth/OneDriveForBusiness";
        protected string scope_v2 = "files.readwrite.all%20offline_access%20user.read";
        protected string scope_sharepoint = "files.readwrite.all%20offline_access%20user.read%20sites.read.all";
        protected string tenant;
        protected string HostId;
        protected bool SupportsFolderSyncMode;
        /// <summary>Base address of relative paths; absolute URLs are sent as they are.</summary>
        internal string ApiBaseUrl = "https://graph.microsoft.com/v1.0/";
        /// <summary>Prefix of the resource paths of folders and files, which are absolute URLs.</summary>
        internal string RouteBase = "";
        private string _accessToken = "";
        private DateTime _expire = DateTime.MinValue;
        private readonly object _lock = new object();

        public CloudProviderOneDriveForBusiness()
        {
            Name = "OneDrive For Business";
            Icon16x16 = Resources.SharePoint16x16;
            Icon32x32 = Resources.SharePoint32x32;
            Icon48x48 = Resources.SharePoint48x48;
            CloudType = CloudTypes.Business;
        }

        /// <summary>
        /// The cached token while it is valid; otherwise the refresh token is exchanged first.
        /// </summary>
        internal string GetAccessToken()
        {
            lock (_lock)
            {
                if (_accessToken.Length == 0 || _expire <= DateTime.Now)
                {
                    DoLogin(LoggedAccount);
                }
                return _accessToken;
            }
        }

        public override Account AddAccount()
        {
            Account account = new Account();
            account.Provider = Name;
            using (FormLoginOneDriveForBusiness form = new FormLoginOneDriveForBusiness())
            {
                form.ShowDialog();
                if (form.Tokens == null)
                {
                    return null;
                }
                // expires_on is in seconds since 1970 (UTC).
                SaveTokens(account, form.Tokens["access_token"], form.Tokens["refresh_token"], new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(long.Parse(form.Tokens["expires_on"])).ToLocalTime());
            }
            Dictionary<string, object> me = GetJson("me", "");
            account.Name = (me["userPrincipalName"] ?? me["displayName"]) as string;
            return account;
        }

        /// <summary>
        /// A stored token that has not expired is used as it is; otherwise the stored refresh
        /// token is exchanged for new tokens.
        /// </summary>
        public override bool DoLogin(Account account)
        {
            LoggedAccount = account;
            _accessToken = Utils.UnProtectString(account.GetPropertyString("OneDriveForBusiness.AccessToken", ""));
            _expire = (DateTime)account.GetProperty("OneDriveForBusiness.ExpireTime", DateTime.MinValue);
            if (_accessToken.Length > 0 && _expire > DateTime.Now)
            {
                return true;
            }
            string refreshToken = Utils.UnProtectString(account.GetPropertyString("OneDriveForBusiness.RefreshToken", ""));
            return refreshToken.Length > 0 && RefreshToken(refreshToken);
        }

        private bool RefreshToken(string refreshToken)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    Log.Instance.DoLog(Log.LogImportance.Detailed, Name + ", Login with refresh token...");
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    client.Encoding = Encoding.UTF8;
                    string json = client.UploadString("https://login.microsoftonline.com/common/oauth2/token", "client_id=" + E4 + "&redirect_uri=" + HttpUtility.UrlEncode(cL) + "&grant_type=refresh_token&refresh_token=" + HttpUtility.UrlEncode(refreshToken) + "&resource=" + HttpUtility.UrlEncode("https://graph.microsoft.com/"));
                    Dictionary<string, object> response = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(json);
                    SaveTokens(LoggedAccount, response["access_token"].ToString(), response["refresh_token"].ToString(), DateTime.Now + new TimeSpan(0, 0, int.Parse(response["expires_in"].ToString())));
                }
                return true;
            }
            catch (WebException ex)
            {
                LastError = GetWebError(ex).Message;
                Log.Instance.DoLog(Log.LogImportance.Normal, "Error refreshing OneDrive for Business token: " + LastError);
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                Log.Instance.DoLog(Log.LogImportance.Normal, "Error refreshing OneDrive for Business token: " + ex.Message);
            }
            return false;
        }

        private void SaveTokens(Account account, string accessToken, string refreshToken, DateTime expire)
        {
            LoggedAccount = account;
            _accessToken = accessToken;
            _expire = expire;
            account.SetProperty("OneDriveForBusiness.AccessToken", Utils.ProtectString(accessToken));
            account.SetProperty("OneDriveForBusiness.ExpireTime", expire);
            account.SetProperty("OneDriveForBusiness.RefreshToken", Utils.ProtectString(refreshToken));
        }

        /// <summary>
        /// The user's own drive as the one root; its first level is loaded now.
        /// </summary>
        public override bool Initialize()
        {
            try
            {
                Dictionary<string, object> drive = GetJson("me/drive", "");
                OneDriveFolder root = new OneDriveFolder("root", drive["name"] as string, this, drive["id"] as string);
                _Roots = new List<ICloudFolder> { root };
                return root.Refresh() && RefreshQuota();
            }
            catch
            {
                _Roots = null;
                return false;
            }
        }

        public override bool RefreshQuota()
        {
            try
            {
                Dictionary<string, object> quota = (Dictionary<string, object>)GetJson("me/drive", "")["quota"];
                Quota = long.Parse(quota["total"].ToString());
                Available = long.Parse(quota["remaining"].ToString());
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool SupportsFeature(CloudFeatures feature)
        {
            switch (feature)
            {
                case CloudFeatures.OpenFileInBrowser:
                case CloudFeatures.PlayVideo:
                case CloudFeatures.ContinueDownload:
                case CloudFeatures.ContinueUpload:
                case CloudFeatures.CreateSharedLink:
                    return true;
            }
            return false;
        }

        internal virtual ICloudFolder GetRootWithID(string id)
        {
            return _Roots == null || _Roots.Count == 0 ? null : _Roots[0];
        }

        /// <summary>
        /// Sends one request and returns the response text. path is relative to ApiBaseUrl or an
        /// absolute URL; for GET, args is the query, for other verbs the JSON body.
        /// </summary>
        internal string SendJson(string path, string args, string method)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers.Add("Authorization", "Bearer " + GetAccessToken());
                string url = path.StartsWith("http") ? path : ApiBaseUrl + path.TrimStart('/');
                try
                {
                    if (method == "GET")
                    {
                        return client.DownloadString(url + (string.IsNullOrEmpty(args) ? "" : (args.StartsWith("?") ? args : "?" + args)));
                    }
                    client.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=utf-8");
                    return client.UploadString(url, method, args);
                }
                catch (WebException ex)
                {
                    throw GetWebError(ex);
                }
            }
        }

        internal string GetJsonString(string path, string query)
        {
            return SendJson(path, query, "GET");
        }

        internal Dictionary<string, object> GetJson(string path, string query)
        {
            return RequestJson(path, query, "GET");
        }

        internal Dictionary<string, object> RequestJson(string path, string args, string method)
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(SendJson(path, args, method));
        }

        internal static ArrayList JsonList(object value)
        {
            return value as ArrayList ?? new ArrayList((ICollection)value);
        }

        /// <summary>
        /// The exception with the service's error "message" and "code" added; the original one
        /// when the response holds no such error.
        /// </summary>
        internal static Exception GetWebError(WebException ex)
        {
            try
            {
                string text = ex.ReadWebResult();
                Dictionary<string, object> error = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(text)["error"] as Dictionary<string, object>;
                return new WebException(ex.Message + ". " + error["message"] + ". " + error["code"], ex, ex.Status, ex.Response);
            }
            catch
            {
                return ex;
            }
        }
    }
}
