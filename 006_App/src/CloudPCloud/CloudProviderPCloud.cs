using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using App.Folders;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Platform;
using CloudClient.Plugins;
using RecycleBinRoots;

// Missing in the part; written from what its files call on it: the method calls of the service's
// API (GetMethodResult) with the account's auth token (GetAuthString, GetAuthQuery), the
// thumbnail host (Host), the list conversion of
// the replies (ConvertList) and the trash reset after a delete (ResetRecycleBin). The sign-in takes the
// e-mail and password, and the account keeps the auth token the service gives for them. The name
// is the one the program's accounts use for this service.
namespace CloudPCloud
{
    [PluginName("pCloud")]
    [PluginDescription("pCloud plugin")]
    public class CloudProviderPCloud : ICloudProvider
    {
        private const string ApiBase = "https://api.pcloud.com/";

        private string auth = "";
        private RootRecycleBin recycleBin;

        public CloudProviderPCloud()
        {
            Name = "pCloud";
            // The part holds no icons: blank placeholders.
            Icon16x16 = new System.Drawing.Bitmap(16, 16);
            Icon32x32 = new System.Drawing.Bitmap(32, 32);
            Icon48x48 = new System.Drawing.Bitmap(48, 48);
        }

        internal string GetAuthString() { return auth; }

        /// <summary>The API host, for the calls the files build themselves (thumbnails).</summary>
        internal string Host { get { return new Uri(ApiBase).Host; } }

        /// <summary>The account's token as a query parameter.</summary>
        internal string GetAuthQuery() { return "auth=" + Uri.EscapeDataString(auth); }

        internal static ArrayList ConvertList(object list) { return (ArrayList)list; }

        /// <summary>
        /// Calls one method of the API with the account's token and returns the JSON reply; a reply
        /// whose result is not 0 throws with the service's error text.
        /// </summary>
        internal string GetMethodResult(string method, string parameters)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                string reply = client.DownloadString(ApiBase + method + "?" + (auth.Length > 0 ? GetAuthQuery() + (parameters.Length > 0 ? "&" : "") : "") + parameters);
                Dictionary<string, object> json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(reply);
                if (Convert.ToInt32(json["result"]) != 0)
                {
                    throw new Exception(json.ContainsKey("error") ? (string)json["error"] : "pCloud error " + json["result"]);
                }
                return reply;
            }
        }

        /// <summary>A deleted item lands in the trash, so its listing is loaded again when next shown.</summary>
        internal void ResetRecycleBin()
        {
            if (recycleBin != null) recycleBin.ResetContent();
        }

        public override Account AddAccount()
        {
            string u, p;
            if (!PlatformUtils.GetUserAndPassword(out u, out p, null, Name + ": Login..."))
                return null;
            Account account = new Account { Provider = "pCloud", Name = u };
            try
            {
                auth = "";
                Dictionary<string, object> json = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(GetMethodResult("userinfo", "getauth=1&username=" + Uri.EscapeDataString(u) + "&password=" + Uri.EscapeDataString(p)));
                account.SetProperty("auth", Utils.ProtectString((string)json["auth"]));
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return null;
            }
            return DoLogin(account) ? account : null;
        }

        public override bool DoLogin(Account account)
        {
            LoggedAccount = account;
            auth = Utils.UnProtectString(account.GetPropertyString("auth", ""));
            return auth.Length > 0;
        }

        public override bool Initialize()
        {
            recycleBin = new RootRecycleBin(this);
            // The account's top folder has the id 0 and no parent; its listing gives its name.
            CloudFolder root = new CloudFolder("0", null, this);
            _Roots = new List<ICloudFolder> { root, recycleBin };
            // The space is read at sign-in too: the command line's quota reads it after connecting.
            RefreshQuota();
            return root.Refresh();
        }

        /// <summary>The account's space and what its files take, from userinfo.</summary>
        public override bool RefreshQuota()
        {
            try
            {
                Dictionary<string, object> json = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(GetMethodResult("userinfo", ""));
                Quota = Convert.ToInt64(json["quota"]);
                Available = Quota - Convert.ToInt64(json["usedquota"]);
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
            // The share links that the files and folders make (getfilepublink, getfolderpublink).
            return feature == CloudFeatures.CreateSharedLink;
        }
    }
}
