/*
 * Connects the app to a OneDrive account. It logs in, keeps an OAuth access token fresh, and
 * answers account-level requests such as quota, user name, search and the list of root folders.
 * Login tries a stored unexpired token first, then a refresh-token exchange, then an interactive
 * form on the UI thread, and each success saves the tokens back into the Account as protected
 * strings. Every request here reads the AccessToken property, which calls DoLogin again once the
 * token has expired, so the methods here do not handle renewal themselves. Initialize fills
 * _Roots, which GetRootByDriveId searches, and SendRequest with the helpers after it adds the
 * bearer token and turns service errors into exceptions that carry the service's message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Collections;
using AirExplorer;
using CloudClient.Model;
using CloudClient.Export;
using CloudClient.Plugins;
using Folders;
using OneDriveItems;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace CloudClientOneDrive
{
    /// <summary>
    /// Plugin Cloud per server basati su OneDrive
    /// 
    /// </summary>
    /// 

    [PluginName("OneDrive")]
    [PluginDescription("OneDrive plugin")]
    public class CloudProviderOneDrive : ICloudProvider
    {
#region Private Variables
        /// <summary>
        /// These values are read from StringTable once, when the type loads, so every provider
        /// instance shares the same endpoint, client credentials and redirect address.
        /// </summary>
        internal static string LoginUrl = StringTable.Get(2118);
        internal static string ClientId = StringTable.Get(2268);
        internal static string RedirectUri = StringTable.Get(2304);
        internal static string ClientSecret = StringTable.Get(2372);
        /// <summary>
        /// 104857600 bytes is 100 × 1024 × 1024, that is 100 MiB.
        /// </summary>
        internal static long ChunkSize = 104857600;

        /// <summary>
        /// Holds the live token that every request URL or header appends; it is valid only while
        /// _expire is in the future.
        /// </summary>
        private string _accessToken;
        private string _userName;
        /// <summary>
        /// Set to the current time plus the expires-in seconds returned by the token service; for
        /// example, 3600 seconds gives a token that is valid for one hour.
        /// </summary>
        internal DateTime _expire;
        internal string _refreshToken;
        /// <summary>
        /// The field is static, so each new provider replaces the instance that all providers
        /// share.
        /// </summary>
        internal static WebClient _client;
        /// <summary>
        /// The account whose properties receive the saved tokens; DoLogin and AddAccount replace
        /// it.
        /// </summary>
        private Account _account = null;
#endregion

#region Constructor

        public CloudProviderOneDrive()
        {
            base.Name = "OneDrive";

            // Images
            base.Icon16x16 = CloudOneDrive.Properties.Resources.icon16x16;
            base.Icon32x32 = CloudOneDrive.Properties.Resources.icon32x32;

            // Assigning here replaces the static client for every existing instance as well.
            _client = new WebClient();

            
        }

#endregion

#region ICloudProvider methods

        /// <summary>
        /// Returns the cached token while it is non-empty and unexpired; otherwise it reruns
        /// DoLogin on the current account and returns whatever token that left behind, because
        /// DoLogin's result is not checked.
        /// </summary>
        internal string AccessToken
        {
            get
            {
                // From local preferences we get the access token
                if (_accessToken.Length > 0 && _expire > DateTime.Now)
                    return _accessToken;
                // We are expired!, get a new one
                DoLogin(_account);
                return _accessToken;
            }
        }

        /// <summary>
        /// Adds the account through the Login form
        /// </summary>
        /// <returns></returns>
        /// 
        public override Account AddAccount()
        {
            // The account is stored in _account before login, so that IsAccAlive and LoginWithForm
            // can save the new tokens into it.
            _account = new Account();
            _account.Provider = Name;
            if (DoLogin(_account))
            {
                // If the user-name request fails, LoadUserName swallows the error and _userName
                // keeps its previous value, so the account may get that name.
                LoadUserName();
                _account.Name = _userName;
                return _account;
            }
            // Null tells the caller that the login failed, for example because the form was closed
            // without tokens.
            return null;
        }

        /// <summary>
        /// Exchanges the stored refresh token for a new token pair. On success it updates both
        /// tokens and the expiry in memory and in the account; any failure, whether network, parse
        /// or missing field, returns false so that DoLogin falls back to the login form.
        /// </summary>
        private bool IsAccAlive()
        {
            try
            {
                WebClient client = new WebClient();
                client.Headers[HttpRequestHeader.ContentType] = StringTable.Get(988);
                client.Encoding = Encoding.UTF8;
                // The body is form-encoded: the client id, redirect address, secret and the
                // URL-encoded refresh token are joined with StringTable separators.
                string loginPost = client.UploadString(StringTable.Get(1058), StringTable.Get(1142) + ClientId + StringTable.Get(1166) + RedirectUri + StringTable.Get(1200) + ClientSecret + StringTable.Get(1232) + HttpUtility.UrlEncode(_refreshToken));
                JavaScriptSerializer deserializer = new JavaScriptSerializer();
                Dictionary<string, object> info = deserializer.Deserialize<Dictionary<string, object>>(loginPost);
                _accessToken = info[StringTable.Get(1316)].ToString();
                // The response also carries a new refresh token, which replaces the old one and is
                // saved below.
                _refreshToken = info[StringTable.Get(1344)].ToString();
                int exp = int.Parse(info[StringTable.Get(1374)].ToString());
                _expire = DateTime.Now + new TimeSpan(0, 0, exp);

                // Save access token, refresh token, and expiring time
                _account.SetProperty(StringTable.Get(1398), Utils.ProtectString(AccessToken));
                _account.SetProperty(StringTable.Get(1442), _expire);
                _account.SetProperty(StringTable.Get(1484), Utils.ProtectString(_refreshToken));

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Login with the saved tokens, refresh them or get new ones, and save them so they can be used in future
        /// </summary>
        /// <param name="accountInfo"></param>
        /// <returns></returns>
        /// 
        public override bool DoLogin(Account accountInfo)
        {
            // Both fields are set first, so the refresh and form paths write their tokens into
            // this same account.
            _account = accountInfo;
            LoggedAccount = accountInfo;

            // Unprotects the stored token; a missing property defaults to "" and a missing expiry
            // to DateTime.MinValue, which forces the refresh path.
            _accessToken = Utils.UnProtectString(accountInfo.GetPropertyString(StringTable.Get(1398), "")); ;
            _expire = (DateTime)accountInfo.GetProperty(StringTable.Get(1442), DateTime.MinValue);

            // From local preferences we get the access token
            if (_accessToken.Length > 0 && _expire > DateTime.Now)
                return true;

            _refreshToken = Utils.UnProtectString(accountInfo.GetPropertyString(StringTable.Get(1484), ""));

            // The network exchange is attempted only when a refresh token was saved earlier.
            if (_refreshToken.Length > 0)
                if (IsAccAlive()) return true;


            bool res = true;

            // The form must be shown on the UI thread; res is captured by the delegate and carries
            // LoginWithForm's result back.
            Utils.RunOnUIThread(new MethodInvoker(delegate() { res = LoginWithForm(); }));

            return res;
        }

        /// <summary>
        /// Shows the login form modally and takes the tokens it collected. Null tokens, or tokens
        /// without the access-token key, return false and save nothing.
        /// </summary>
        private bool LoginWithForm()
        {
            Dictionary<string, string> tokens;
            // Get tokens in a oAuth window
            var form = new FormLoginOneDrive();
            
            form.ShowDialog();
            tokens = form.Tokens;

            if (tokens != null && tokens.ContainsKey(StringTable.Get(1316)))
            {
                _accessToken = tokens[StringTable.Get(1316)];
                _refreshToken = tokens[StringTable.Get(1344)];
            }
            else
                return false;
            // A StringTable substring is removed from the expiry text before parsing; int.Parse
            // throws if what remains is not an integer.
            int exp = int.Parse((tokens[StringTable.Get(1374)]).Replace(StringTable.Get(1530), string.Empty));
            _expire = DateTime.Now + new TimeSpan(0, 0, exp);
            
            // Save access token, refresh token, and expiring time
            _account.SetProperty(StringTable.Get(1398), Utils.ProtectString(_accessToken)); ;
            _account.SetProperty(StringTable.Get(1442), _expire);
            _account.SetProperty(StringTable.Get(1484), Utils.ProtectString(_refreshToken));

            // All right!
            return true;
        }

        /// <summary>
        /// Get the shared folders (id, name)
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetSharedFolders()
        {
            // Lists the items shared with the user and maps each one's id to its name. It returns
            // null when the reply is empty or lacks the list key; on any later exception it
            // returns the entries gathered before the failure.
            WebClient client = new WebClient();
            Dictionary<string, string> dic = new Dictionary<string, string>();
            string loginPost = "";
            try
            {
                loginPost = client.DownloadString(StringTable.Get(1556) + AccessToken);
                JavaScriptSerializer deserializer = new JavaScriptSerializer();
                Dictionary<string, object> info = deserializer.Deserialize<Dictionary<string, object>>(loginPost);
                if (info.Count == 0 || !info.ContainsKey(StringTable.Get(752))) return null;
                ArrayList foldersArr = (ArrayList)info[StringTable.Get(752)]; 

                foreach (Dictionary<string, object> item in foldersArr)
                {
                    // Id and name are read from a nested object inside each list entry, not from
                    // the entry itself.
                    Dictionary<string, object> obj = (Dictionary<string, object>)item[StringTable.Get(1680)];
                    string name = (string)obj[StringTable.Get(122)];
                    string id = (string)obj[StringTable.Get(134)]; 
                    // Only include if it not exist already
                    if ((name.Length > 0 && id.Length > 0) && (!dic.ContainsKey(id)))
                    {
                        dic.Add(id, name);
                    }
                }
            }
            catch { }

            return dic;

        }

#region Public methods
        
        /// <summary>
        /// Initializing all accounts
        /// </summary>
        /// <returns></returns>
        /// 
        public override bool Initialize()
        {
            try
            {
                // Roots are rebuilt from scratch on each call; a failure after this point leaves
                // either an empty list (root refresh failed) or null (exception).
                _Roots = new List<ICloudFolder>();
                RefreshQuota();
                LoadUserName();
                // Create Main root folder
                OneDriveFolder rootFolder = new OneDriveFolder(StringTable.Get(1692), _userName, this);
                // Only the main root decides success; shared roots below are added even when their
                // Refresh fails.
                if (!rootFolder.Refresh())
                    return false;
                _Roots.Add(rootFolder);

                
                // Add shared folders as root folders
                Dictionary<string, string> foldersShared = GetSharedFolders();
                //New Folders
                OneDriveFolder newRootFolder;
                if (foldersShared != null)
                {
                    foreach (var item in foldersShared)
                    {
                        // Shared roots get their id plus a StringTable suffix, which distinguishes
                        // them from items with the plain id.
                        newRootFolder = new OneDriveFolder(item.Key + StringTable.Get(1718), item.Value, this);
                        newRootFolder.Refresh();
                        _Roots.Add(newRootFolder);
                    }
                }
                return true;
            }
            catch
            {
                _Roots = null;
                return false;
            }
        }

        /// <summary>
        /// Reads the display name from the profile reply; any failure is swallowed and leaves
        /// _userName unchanged.
        /// </summary>
        private void LoadUserName()
        {
            try
            {
                WebClient client = new WebClient();
                string loginPost = "";
                loginPost = client.DownloadString(StringTable.Get(1740) + AccessToken);
                JavaScriptSerializer deserializer = new JavaScriptSerializer();
                Dictionary<string, object> info = deserializer.Deserialize<Dictionary<string, object>>(loginPost);
                _userName = (string)info[StringTable.Get(122)];
            }
            catch { }
        }

        /// <summary>
        /// Reads both values from one reply; any failure returns false, and Quota is kept set if
        /// only Available fails.
        /// </summary>
        public override bool RefreshQuota()
        {
            WebClient client = new WebClient();
            string loginPost = "";
            try
            {
                loginPost = client.DownloadString(StringTable.Get(1830) + AccessToken);
                JavaScriptSerializer deserializer = new JavaScriptSerializer();
                Dictionary<string, object> info = deserializer.Deserialize<Dictionary<string, object>>(loginPost);
                Quota = Convert.ToInt64(info[StringTable.Get(1950)]);
                Available = Convert.ToInt64(info[StringTable.Get(1964)]);
            }
            catch (Exception) { return false; }

            return true;
        }


        /// <summary>
        /// Returns a root folder from its specific drive Id
        /// </summary>
        /// <param name="idDrive"></param>
        /// <returns></returns>
        /// 
        internal ICloudFolder GetRootByDriveId(string idDrive)
        {
            foreach (ICloudFolder item in _Roots)
            {
                if (item.Id == idDrive) return item;
            }
            return null;

        }

        /// <summary>
        /// Only copy, delete, move, rename and search are reported as supported; every other
        /// feature returns false.
        /// </summary>
        public override bool SupportsFeature(CloudFeatures feature)
        {
            switch (feature)
            {
                case CloudFeatures.COPY: return true;
                case CloudFeatures.DELETE: return true;
                case CloudFeatures.MOVE: return true;
                case CloudFeatures.RENAME: return true;
                case CloudFeatures.SEARCH: return true;
                default: return false;

            }
        }

        /// <summary>
        /// Search for files and folders with part of its name
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        /// 
        public override List<ICloudItem> Search(string query)
        {
            List<ICloudItem> res = new List<ICloudItem>();
            WebClient client = new WebClient();
            string loginPost = "";
            try
            {
                // The query is URL-encoded so that spaces and symbols in the name cannot break the
                // request URL.
                loginPost = client.DownloadString(StringTable.Get(1986) + HttpUtility.UrlEncode(query) + StringTable.Get(2086) + AccessToken);
                
                JavaScriptSerializer deserializer = new JavaScriptSerializer();
                Dictionary<string, object> info = deserializer.Deserialize<Dictionary<string, object>>(loginPost);
                ArrayList foldersArr = (ArrayList)info[StringTable.Get(752)];
                OneDriveFolder newFolder;
                OneDriveFile newFile;
                foreach (object item in foldersArr)
                {
                    Dictionary<string, object> obj = (Dictionary<string, object>)item;
                    if ((string)obj[StringTable.Get(656)] == StringTable.Get(668) ||
                        (string)obj[StringTable.Get(656)] == StringTable.Get(684)){ 
                        newFolder = new OneDriveFolder(obj, this);
                        res.Add(newFolder);
                    }
                    else if(
                        (string)obj[StringTable.Get(656)] == StringTable.Get(698) ||
                        (string)obj[StringTable.Get(656)] == StringTable.Get(710))
                     {
                         newFile = new OneDriveFile(obj, this);
                        res.Add(newFile);
                    }

                }
            
            }
            catch { }
            return res;
        }

        #endregion
#endregion

#region Members its folders, files, uploaders and login form call (written from those callers)

        /// <summary>
        /// Scope asked for in the login form's authorize URL.
        /// </summary>
        internal static string Scope = "files.readwrite.all%20offline_access";

        /// <summary>
        /// Base address of the item paths ("items/{id}") of the folders, files and uploaders
        /// (Microsoft Graph, the signed-in user's drive).
        /// </summary>
        internal string RootUri = "https://graph.microsoft.com/v1.0/me/drive/";

        internal string GetToken()
        {
            return AccessToken;
        }

        /// <summary>
        /// Prefix of the action names (copy, createLink, sharedWithMe); Graph has none.
        /// </summary>
        internal string GetPrefix()
        {
            return "";
        }

        /// <summary>
        /// Casts without conversion; a value that is not an ArrayList throws InvalidCastException,
        /// and null passes through as null.
        /// </summary>
        internal static ArrayList AsArrayList(object value)
        {
            return (ArrayList)value;
        }

        /// <summary>
        /// Sends one request with the token and returns the response text. Paths of the user
        /// ("me/...") are relative to the Graph root, item paths to RootUri; for GET, args is the
        /// query, for other verbs the JSON body.
        /// </summary>
        internal string SendRequest(string path, string args, string method)
        {
            // Sends one request. A path starting with "me/" is resolved against the service's
            // version root and any other path against RootUri; for example, "items/abc" becomes
            // RootUri + "items/abc".
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                // Each call reads GetToken, so a token that expired between two requests is
                // renewed before this one is sent.
                client.Headers.Add("Authorization", "Bearer " + GetToken());
                string url = (path.StartsWith("me/") ? "https://graph.microsoft.com/v1.0/" : RootUri) + path;
                try
                {
                    if (method == "GET")
                        return client.DownloadString(url + (string.IsNullOrEmpty(args) ? "" : "?" + args.TrimStart('?')));
                    // Other verbs send args as a JSON body using the given method, such as POST or
                    // PATCH.
                    client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    return client.UploadString(url, method, args);
                }
                catch (WebException ex)
                {
                    // Rethrows the service failure with the server's error message attached, when
                    // the response holds one.
                    throw GetWebError(ex);
                }
            }
        }

        internal Dictionary<string, object> GetPropertiesApiQuery(string path, string query)
        {
            return GetPropertiesStringApiQuery(path, query, "GET");
        }

        internal Dictionary<string, object> GetPropertiesStringApiQuery(string path, string args, string method)
        {
            // MaxJsonLength is raised from the serializer's default limit, so large replies such
            // as long folder listings still deserialize.
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(SendRequest(path, args, method));
        }

        /// <summary>
        /// The item's own properties, read again (a root folder takes its name from them).
        /// </summary>
        internal IFileSystemItem GetOtherDetails(string id)
        {
            // Reads the item's properties again and keeps only its "name"; a reply without that
            // field throws KeyNotFoundException.
            return new ItemDetails((string)GetPropertiesApiQuery("items/" + id, "")["name"]);
        }

        /// <summary>
        /// A minimal item that carries only a name; its FullPath is that name.
        /// </summary>
        private class ItemDetails : IFileSystemItem
        {
            public ItemDetails(string name)
            {
                Name = name;
            }

            public override string FullPath
            {
                get { return Name; }
            }
        }

        /// <summary>
        /// The exception with the service's error "message" added; the original one when the
        /// response holds no such error.
        /// </summary>
        internal static Exception GetWebError(WebException ex)
        {
            try
            {
                // If the body does not parse, lacks "error", holds a non-object "error" (the
                // as-cast gives null) or lacks "message", the catch returns the original
                // exception.
                var error = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(ex.ReadWebResult())["error"] as Dictionary<string, object>;
                // The new exception keeps the original as its inner exception and copies its
                // status and response, so callers can still inspect them.
                return new WebException(ex.Message + ". " + error["message"], ex, ex.Status, ex.Response);
            }
            catch
            {
                return ex;
            }
        }

#endregion

    }

}
