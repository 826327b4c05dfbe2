using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Platform;
using CloudClient.Plugins;
using CloudNaver.Folders;
using WebCookies;

// Missing in the part; written from what its files call on it: the request helper with its two
// argument orders (method + path, or path + form data), the delete, the top folders, the
// thumbnails, the list conversion of the listings, the cookie session, the user id of the
// download links and the space (RefreshQuota, a .nhn route like the others). The sign-in takes the user name and password and keeps the
// session cookies the service sets. The name is the one the program's registry uses for Naver.
namespace CloudNaver
{
    [PluginName("Naver")]
    [PluginDescription("Naver MYBOX plugin")]
    public class CloudProviderNaver : ICloudProvider
    {
        const string Host = "https://mybox.naver.com/";
        const string LoginUrl = "https://nid.naver.com/nidlogin.login";

        readonly object sync = new object();
        CookieWebClient client = new CookieWebClient();
        string user = "";
        string password = "";

        public CloudProviderNaver()
        {
            Name = "Naver";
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
            Account account = new Account { Provider = "Naver", Name = u };
            account.SetProperty("Username", Utils.ProtectString(u));
            account.SetProperty("Password", Utils.ProtectString(p));
            return DoLogin(account) ? account : null;
        }

        public override bool DoLogin(Account account)
        {
            LoggedAccount = account;
            user = Utils.UnProtectString(account.GetPropertyString("Username", ""));
            password = Utils.UnProtectString(account.GetPropertyString("Password", ""));
            return Login();
        }

        /// <summary>
        /// Posts the user name and password; the service answers a good pair with the session
        /// cookies, kept in a fresh cookie container.
        /// </summary>
        bool Login()
        {
            lock (sync)
            {
                client = new CookieWebClient { Encoding = Encoding.UTF8 };
                try
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    client.UploadString(LoginUrl, "id=" + HttpUtility.UrlEncode(user) + "&pw=" + HttpUtility.UrlEncode(password));
                }
                catch (WebException ex)
                {
                    LastError = ex.Message;
                    return false;
                }
                string cookies = client.ResponseHeaders[HttpResponseHeader.SetCookie];
                if (cookies == null || !cookies.Contains("NID_SES="))
                {
                    LastError = "Login failed: wrong user name or password";
                    return false;
                }
                return true;
            }
        }

        public override bool Initialize()
        {
            NaverFolder root = new NaverFolder("/", this);
            _Roots = new List<ICloudFolder> { root };
            RefreshQuota();
            return root.Refresh();
        }

        /// <summary>
        /// Reads the account's space: {"resultcode":"sucess","fileList":{"totalSpace":..,"usedSpace":..}}.
        /// </summary>
        public override bool RefreshQuota()
        {
            try
            {
                Dictionary<string, object> json = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(SendRequest("GET", "APGetDiskSpace.nhn", true, true, false));
                if (json["resultcode"] as string != "sucess")
                    return false;
                Dictionary<string, object> space = (Dictionary<string, object>)json["fileList"];
                Quota = Convert.ToInt64(space["totalSpace"]);
                Available = Quota - Convert.ToInt64(space["usedSpace"]);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool SupportsFeature(CloudFeatures feature)
        {
            return feature == CloudFeatures.CreateSharedLink || feature == CloudFeatures.ContinueDownload;
        }

        /// <summary>
        /// Sends one request and returns the answer's text. Called as (method, path) or as (path,
        /// form data), the latter a POST; paths without a host are the web API's. session sends
        /// the session cookies; relogin signs in again once when the answer is 401; errorBody
        /// returns the text of an error answer instead of throwing.
        /// </summary>
        internal string SendRequest(string first, string second, bool session, bool relogin, bool errorBody)
        {
            bool isMethod = first == "GET" || first == "POST" || first == "PUT";
            string url = isMethod ? second : first.TrimStart('/');
            if (!url.StartsWith("https://"))
                url = Host + url;
            try
            {
                lock (sync)
                {
                    WebClient wc = session ? client : new WebClient { Encoding = Encoding.UTF8 };
                    if (first == "GET")
                    {
                        wc.Headers.Remove(HttpRequestHeader.ContentType);
                        return wc.DownloadString(url);
                    }
                    wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    return wc.UploadString(url, isMethod ? first : "POST", isMethod ? "" : second);
                }
            }
            catch (WebException ex) when (relogin && ex.Response is HttpWebResponse && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Unauthorized && Login())
            {
                return SendRequest(first, second, session, false, errorBody);
            }
            catch (WebException ex) when (errorBody && ex.Response != null)
            {
                return ex.ReadWebResult();
            }
        }

        /// <summary>
        /// Deletes a folder ("a/b/") or a file ("a/b.txt"), given without its leading "/".
        /// </summary>
        internal string DeleteItem(string path)
        {
            if (path.EndsWith("/"))
                return SendRequest("POST", "APDeleteFolder.nhn?folderPath=" + HttpUtility.UrlEncode("/" + path), true, true, false);
            return SendRequest("api/v1/storage/node/delete", "path=" + HttpUtility.UrlEncode("/" + path), true, true, false);
        }

        /// <summary>
        /// The loaded top folder with this id, or null.
        /// </summary>
        internal ICloudFolder FindRoot(string id)
        {
            return _Roots == null ? null : _Roots.Find(f => f.Id == id);
        }

        /// <summary>
        /// A file's thumbnail, by its id path or by a stored preview path; null when there is none.
        /// </summary>
        internal byte[] GetThumbnail(bool byIdPath, string path, string type = "T1")
        {
            try
            {
                string url = Host + "api/v1/storage/thumbnail?" + (byIdPath ? "idPath=" : "path=") + HttpUtility.UrlEncode(path) + "&type=" + type;
                lock (sync)
                {
                    client.Headers.Remove(HttpRequestHeader.ContentType);
                    return client.DownloadData(url);
                }
            }
            catch (WebException)
            {
                return null;
            }
        }

        internal static ArrayList AsArrayList(object list)
        {
            return (ArrayList)list;
        }

        /// <summary>
        /// Sends the session cookies with a request of the uploader or the downloader.
        /// </summary>
        internal void AddSessionCookies(HttpWebRequest request)
        {
            request.CookieContainer = client.Cookies();
        }

        /// <summary>
        /// Renews the session (the download answers 404 once it has lapsed).
        /// </summary>
        internal void RenewSession()
        {
            Login();
        }

        /// <summary>
        /// The signed-in user's id.
        /// </summary>
        internal string GetUserId()
        {
            return user;
        }
    }
}
