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
using CloudClient.Platform;
using CloudClient.Plugins;
using CloudMailRu.Items;

// Missing in the part; written from what its files call on it: the API address (ApiUrl), the
// access token and the mail domain sent with every request (AccessToken, GetDomain), the cookie
// session (Cookies) with its GET and POST (HttpGet, HttpPost), the upload/download hosts
// (GetDispatcher), the loaded top folders (FindFolder) and the space (RefreshQuota). The sign-in takes the mail address and
// password, keeps the session cookies and asks the API for the access token. The name is the one
// the program's registry uses for Mail.ru.
namespace CloudMailRu
{
    [PluginName("Mail.ru")]
    [PluginDescription("Cloud Mail.Ru plugin")]
    public class CloudProviderMailRu : ICloudProvider
    {
        public static string ApiUrl = "https://cloud.mail.ru";
        const string AuthUrl = "https://auth.mail.ru/cgi-bin/auth";

        string user = "";
        string password = "";

        internal string AccessToken { get; private set; }

        internal CookieContainer Cookies { get; private set; }

        public CloudProviderMailRu()
        {
            Name = "Mail.ru";
            // The part holds no icons: blank placeholders.
            Icon16x16 = new System.Drawing.Bitmap(16, 16);
            Icon32x32 = new System.Drawing.Bitmap(32, 32);
            Icon48x48 = new System.Drawing.Bitmap(48, 48);
        }

        public override Account AddAccount()
        {
            string u, p;
            if (!PlatformUtils.GetUserAndPassword(out u, out p, null, Name + ": Login..."))
                return null;
            Account account = new Account { Provider = "Mail.ru", Name = u };
            account.SetProperty("Username", Utils.ProtectString(u));
            account.SetProperty("Password", Utils.ProtectString(p));
            return DoLogin(account) ? account : null;
        }

        /// <summary>
        /// Posts the mail address and password; a good pair gets the session cookies, with which
        /// the API hands out the access token.
        /// </summary>
        public override bool DoLogin(Account account)
        {
            LoggedAccount = account;
            user = Utils.UnProtectString(account.GetPropertyString("Username", ""));
            password = Utils.UnProtectString(account.GetPropertyString("Password", ""));
            Cookies = new CookieContainer();
            try
            {
                string login = user.Contains("@") ? user.Substring(0, user.IndexOf('@')) : user;
                HttpPost(AuthUrl, "Login=" + HttpUtility.UrlEncode(login) + "&Domain=" + HttpUtility.UrlEncode(GetDomain()) + "&Password=" + HttpUtility.UrlEncode(password), "");
                if (Cookies.Count == 0)
                {
                    LastError = "Login failed: wrong mail address or password";
                    return false;
                }
                Dictionary<string, object> answer = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(HttpPost(ApiUrl + "/api/m1/tokens", "", ""));
                AccessToken = (string)((Dictionary<string, object>)answer["body"])["token"];
                return true;
            }
            catch (WebException ex)
            {
                LastError = ex.Message;
                return false;
            }
        }

        public override bool Initialize()
        {
            MailRuFolder root = new MailRuFolder("", LoggedAccount.Name, this);
            _Roots = new List<ICloudFolder> { root };
            RefreshQuota();
            return root.Refresh();
        }

        /// <summary>
        /// Reads the account's space: {"status":200,"body":{"bytes_total":..,"bytes_used":..}}.
        /// </summary>
        public override bool RefreshQuota()
        {
            try
            {
                Dictionary<string, object> answer = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(HttpGet(ApiUrl + "/api/m1/user/space?access_token=" + AccessToken));
                Dictionary<string, object> body = (Dictionary<string, object>)answer["body"];
                Quota = Convert.ToInt64(body["bytes_total"]);
                Available = Quota - Convert.ToInt64(body["bytes_used"]);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool SupportsFeature(CloudFeatures feature)
        {
            return feature == CloudFeatures.CreateSharedLink || feature == CloudFeatures.OpenFileInBrowser;
        }

        /// <summary>
        /// The mail domain of the account ("mail.ru" for user@mail.ru), sent as external_domain.
        /// </summary>
        internal string GetDomain()
        {
            return user.Contains("@") ? user.Substring(user.IndexOf('@') + 1) : "mail.ru";
        }

        internal ICloudFolder FindFolder(string id)
        {
            return _Roots == null ? null : _Roots.Find(f => f.Id == id);
        }

        internal string HttpGet(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = Cookies;
            return Read(request);
        }

        /// <summary>
        /// Posts form data with the session cookies; referer, when given, is sent as the Referer.
        /// </summary>
        internal string HttpPost(string url, string data, string referer)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = Cookies;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            if (referer.Length > 0)
                request.Referer = referer;
            byte[] body = Encoding.UTF8.GetBytes(data);
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            return Read(request);
        }

        static string Read(HttpWebRequest request)
        {
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// The address of the service's host for one kind of transfer (the dispatcher's answer).
        /// </summary>
        internal string GetDispatcher(string kind)
        {
            string answer = HttpGet(ApiUrl + "/api/m1/dispatcher?access_token=" + AccessToken);
            Dictionary<string, object> body = (Dictionary<string, object>)new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(answer)["body"];
            return (string)((Dictionary<string, object>)((ArrayList)body[kind])[0])["url"];
        }
    }
}
