/*
 * Implements a Google Drive storage provider plugin that calls the Drive REST API through
 * WebClient, using OAuth 2 bearer tokens. Login tries three sources in turn: the stored access
 * token, a refresh-token exchange, and an interactive browser flow with PKCE. Tokens are kept on
 * the Account in protected form. Every API call goes through SendRequestWithRetry, which builds
 * the URL, appends the token from GetAccessToken and retries some HTTP failures with jittered
 * exponential backoff, all under a lock on the instance. Initialize must run RefreshQuota first,
 * because that call fills the user name and My Drive id used to build the list of roots that
 * Search and the lookup helpers read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Drawing;
using System.Web;
using System.Web.Script.Serialization;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;

using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Plugins;
using CloudClient.Platform;

using GoogleDriveFolders;
using GoogleDriveFiles;
using RecycleBins;
using KS;
using CloudGoogleDrive;

namespace CloudClientGoogleDrive
{
    /// <summary>
    /// The plugin name here is the same text as the Provider set on new accounts in AddAccount and
    /// the Name set in the constructor.
    /// </summary>
    [PluginName("GoogleDrive")]
    [PluginDescription("Google Drive plugin")]
    public class CloudProviderGoogleDrive : ICloudProvider
    {
        /// <summary>
        /// Cached bearer token, appended to every request URL; emptied on a 401 response so the
        /// next GetAccessToken goes back through DoLogin.
        /// </summary>
        string access_token;
        /// <summary>
        /// Filled by RefreshQuota from the API response; becomes the account name in AddAccount and
        /// the label of the My Drive root in Initialize.
        /// </summary>
        string userName;
        /// <summary>
        /// Local time at which the token lapses; the token counts as valid only while this is
        /// strictly later than DateTime.Now.
        /// </summary>
        internal DateTime TokenExpiry;
        /// <summary>
        /// Held unprotected in memory; stored on the account only through Utils.ProtectString.
        /// </summary>
        internal string RefreshToken;
        /// <summary>
        /// Static, so shared by every instance; each constructor call re-assigns it with the
        /// URL-encoded scope used in the authorization request.
        /// </summary>
        internal static string EncodedScope;
        internal static string ClientId;
        internal static string ClientSecret;
        /// <summary>
        /// Loopback port for the OAuth redirect; the same number is used to build callbackUri and
        /// is handed to the external login helper.
        /// </summary>
        internal static int CallbackPort;

        /// <summary>
        /// Null until RefreshQuota succeeds; Initialize passes it as the id of the My Drive root.
        /// </summary>
        string myDriveId = null;

        // Missing in the part; written from the folder's calls: a prefix put before the relative
        // paths it passes to SendGet/SendRequestWithRetry (which add the versioned API base), the
        // query its single-item lookup appends, and the id prefix of nodes that are not real folders.
        internal const string BASE_URI = "";
        internal const string FILES_HTTPGET = "?fields=*";
        internal const string SHARED_NODE = "shared:";

        /// <summary>
        /// Returns the cached token while it is non-empty and unexpired; otherwise runs DoLogin,
        /// which may refresh or go interactive, and returns the field as it stands afterwards. The
        /// lock is the same one SendRequestWithRetry holds, and C# monitors are re-entrant, so
        /// calling this from inside a request does not deadlock.
        /// </summary>
        internal string GetAccessToken()
        {
            lock (this)
            {
                if (access_token.Length > 0 && TokenExpiry > DateTime.Now)
                    return access_token;
                else
                    DoLogin(this.LoggedAccount);

                return access_token;
            }
        }

        /// <summary>
        /// JavaScriptSerializer turns JSON arrays inside a Dictionary&lt;string, object&gt; into
        /// ArrayList. A null value casts to null, and any other type throws InvalidCastException.
        /// </summary>
        internal static ArrayList ToArrayList(object value)
        {
            return (ArrayList)value;
        }

        public CloudProviderGoogleDrive()
        {
            this.Name = "GoogleDrive";
            // The three icon sizes come from embedded bitmaps in the plugin's resources.
            this.Icon16x16 = (Image)CloudGoogleDrive.Properties.Resources.GetBitmap2();
            this.Icon32x32 = (Image)CloudGoogleDrive.Properties.Resources.GetBitmap1();
            this.Icon48x48 = (Image)CloudGoogleDrive.Properties.Resources.GetBitmap3();
            // Encoded once so the scope can be concatenated straight into the authorization query
            // string.
            EncodedScope = HttpUtility.UrlEncode(AppStrings.oCQ(5596));
        }

        /// <summary>
        /// Runs once before the type is first used, so the client credentials and port are set
        /// before any login.
        /// </summary>
        static CloudProviderGoogleDrive()
        {
            ClientId = AppStrings.oCQ(8252);
            ClientSecret = AppStrings.oCQ(8400);
            CallbackPort = 35830;
        }

        public override void EditParameters(Account acc)
        {
            // Both options are stored on the account as "True"/"False" text, with False as the
            // default when unset; bool.Parse throws on any other text.
            using (var conf = new FormConfigGoogleDrive(bool.Parse(acc.GetPropertyString("ShowOthersDrives", bool.FalseString)), bool.Parse(acc.GetPropertyString("MoveToTrash", bool.FalseString))))
            {
                // The properties are written back only when the dialog is confirmed with OK;
                // cancelling leaves the account unchanged.
                if (conf.ShowDialog() == DialogResult.OK)
                {
                    acc.SetProperty("ShowOthersDrives", conf.ShowOthersDrives.ToString(), false);
                    acc.SetProperty("MoveToTrash", conf.MoveToTrash.ToString(), false);
                }
            }
        }

        /// <summary>
        /// Builds a fresh account and logs it in; returns null when login fails. The name comes
        /// from userName, which RefreshQuota fills. Its result is not checked, so on failure
        /// userName keeps whatever value it held before.
        /// </summary>
        public override Account AddAccount()
        {
            LoggedAccount = new Account();
            LoggedAccount.Provider = "GoogleDrive";
            if (DoLogin(LoggedAccount))
            {
                RefreshQuota();
                LoggedAccount.Name = userName;
                return LoggedAccount;
            }
            return null;
        }

        /// <summary>
        /// Exchanges the stored refresh token for a new access token at the token endpoint. Any
        /// exception, such as a network error, a missing key or a bad number, yields false, so
        /// DoLogin falls back to the interactive flow.
        /// </summary>
        private bool DoRefreshToken()
        {
            try
            {
                using (var webClient = new WebClient())
                {
                    webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    webClient.Encoding = UTF8Encoding.UTF8;
                    string result = webClient.UploadString("https://www.googleapis.com/oauth2/v3/token", "client_id=" + ClientId + "&client_secret=" + ClientSecret + "&refresh_token=" + HttpUtility.UrlEncode(RefreshToken) + "&grant_type=refresh_token");
                    Dictionary<string, object> loginTokens = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(result);

                    access_token = loginTokens["access_token"].ToString();
                    int expires_in_seconds = int.Parse(loginTokens["expires_in"].ToString());
                    // Example: expires_in of 3600 received at 10:00:00 gives a TokenExpiry of
                    // 11:00:00 local time.
                    TokenExpiry = (DateTime.Now) + (new TimeSpan(0, 0, expires_in_seconds));

                    // GetAccessToken returns the new token at once here, because TokenExpiry was
                    // just moved into the future, so it does not re-enter DoLogin.
                    LoggedAccount.SetProperty("AccessToken", Utils.ProtectString(GetAccessToken()), false);
                    LoggedAccount.SetProperty("Expires_in", TokenExpiry, true);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries three sources in order and stops at the first that works. First, the stored access
        /// token if unexpired. Second, a refresh with the stored refresh token. Third, the
        /// interactive browser login.
        /// </summary>
        public override bool DoLogin(Account acc)
        {
            LoggedAccount = acc;

            access_token = Utils.UnProtectString(acc.GetPropertyString("AccessToken", ""));
            // An unset expiry defaults to DateTime.MinValue, which makes the validity check below
            // fail and moves on to the refresh step.
            TokenExpiry = (DateTime)acc.GetProperty("Expires_in", DateTime.MinValue);
            if (access_token.Length > 0 && TokenExpiry > DateTime.Now)
                return true;

            RefreshToken = Utils.UnProtectString(acc.GetPropertyString("RefreshToken", ""));
            if (RefreshToken.Length > 0 && DoRefreshToken())
                return true;

            var res = true;
            // The interactive flow shows UI, so it is marshalled to the UI thread; res starts true
            // and is overwritten with the interactive result inside the delegate.
            Utils.RunOnUIThread(new MethodInvoker(() => res = DoLoginInteractive()));

            return res;
        }

        /// <summary>
        /// Authorization code flow with PKCE: a random verifier stays local, its SHA-256 challenge
        /// goes in the browser request, and the verifier is sent only in the code exchange. On
        /// success it stores the access token, refresh token and expiry on the logged-in account.
        /// </summary>
        private bool DoLoginInteractive()
        {
            var loginTokens = new Dictionary<String, String>();
            var randomNumberGenerator = RandomNumberGenerator.Create();
            byte[] randomBytes = new byte[32];
            randomNumberGenerator.GetBytes(randomBytes);
            // The verifier is base64url text without padding. 32 random bytes give 44 base64
            // characters ending in one '=', which leaves 43 after trimming.
            var code_verifier = Convert.ToBase64String(randomBytes).TrimEnd(new char[] { '=' }).Replace('+', '-').Replace('/', '_');
            // creates a hash out of code_verifier and returns base64 representation of it as code_challenge
            // this is what is send in the first request and then the service will send code_verifier to check that the same client is sending the authorization_code
            string code_challenge = string.Empty;
            using (var sha256 = SHA256.Create())
            {
                // The challenge is the SHA-256 of the verifier's UTF-8 bytes in the same base64url
                // form, again 43 characters for the 32-byte hash, matching the S256 method named
                // in the URL.
                code_challenge = Convert.ToBase64String(sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(code_verifier))).TrimEnd(new char[] { '=' }).Replace('+', '-').Replace('/', '_');
            }
            // The loopback redirect; the port must be the one the callback listener is started on,
            // which is why CallbackPort is passed alongside.
            var callbackUri = "http://127.0.0.1:" + CallbackPort.ToString();
            // Send to external browser to complete the OAuth interaction.
            PlatformUtils.DoAuthExternalLogin("https://accounts.google.com/o/oauth2/auth?" + "client_id=" + ClientId + "&scope=" + EncodedScope + AppStrings.oCQ(6596) + callbackUri
                + $"&code_challenge_method=S256&code_challenge={code_challenge}",
                CallbackPort, Name, aurl =>
            {
                // Receives each redirected URL from the login helper; returns true only after a
                // URL carrying a code has been exchanged successfully for tokens.
                if (aurl.Contains("code="))
                {
                    Uri url = new Uri(aurl);
                    // Reads the authorization code from the redirect's query string.
                    var param = HttpUtility.ParseQueryString(url.Query)["code"];
                    using (var webClient = new WebClient())
                    {
                        try
                        {
                            webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                            webClient.Encoding = UTF8Encoding.UTF8;
                            // redirect_uri and code_verifier must equal those of the authorization
                            // request; the server checks the verifier against the challenge it
                            // received.
                            string result = webClient.UploadString("https://www.googleapis.com/oauth2/v3/token", "code=" + param + "&client_id=" + ClientId + "&client_secret=" + ClientSecret + "&redirect_uri=" + callbackUri + $"&code_verifier={code_verifier}");
                            Dictionary<string, object> dict = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(result);

                            // Every JSON value is stored as text, so numeric fields such as
                            // expires_in must be parsed again below.
                            foreach (string key in dict.Keys)
                            {
                                loginTokens.Add(key, dict[key].ToString());
                            }
                            return true;
                        }
                        catch { }
                    }
                    return false;
                }
                return false;
            }, false, CloudGoogleDrive.Properties.Resources.GetIcon());

            // loginTokens is created above and never null; the check passes only when the
            // callback's exchange filled it with an access_token entry.
            if (loginTokens != null && loginTokens.ContainsKey("access_token"))
            {
                access_token = loginTokens["access_token"];
                RefreshToken = loginTokens["refresh_token"];
                // Example: an expires_in of "3599" sets TokenExpiry to 3599 seconds after now.
                int expires_in_seconds = int.Parse(loginTokens["expires_in"].Replace("+", ""));
                TokenExpiry = (DateTime.Now) + (new TimeSpan(0, 0, expires_in_seconds));

                LoggedAccount.SetProperty("AccessToken", Utils.ProtectString(access_token), false);
                LoggedAccount.SetProperty("Expires_in", TokenExpiry, false);
                LoggedAccount.SetProperty("RefreshToken", Utils.ProtectString(RefreshToken), false);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Null when the "parents" array is missing or empty, as for an item shared with the user
        /// that has no parent in view.
        /// </summary>
        internal static string GetFirstParentId(Dictionary<string, object> item) { return item.TryGetValue("parents", out object parents) && parents is ArrayList list && list.Count > 0 ? list[0] as string : null; }

        /// <summary>
        /// Lists items, collects the distinct first parent ids in the order first seen, and adds
        /// one root folder per id, labelled "&lt;id&gt; (SHARED)". Items without a parent are
        /// skipped. Any failure is rethrown wrapped as "Unable to load shared drives", which
        /// Initialize's catch turns into a false result with no roots.
        /// </summary>
        private void AddSharedDrives()
        {
            var result = "";
            var sharedDriveIds = new List<string>();
            try
            {
                result = SendGet(AppStrings.oCQ(6812), false, AppStrings.oCQ(872));
                var js = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                foreach (Dictionary<string, object> item in ToArrayList(js.Deserialize<Dictionary<String, Object>>(result)[AppStrings.oCQ(3342)]))
                {
                    var parent = GetFirstParentId(item);
                    if (parent != null && !sharedDriveIds.Contains(parent))
                    {
                        sharedDriveIds.Add(parent);
                    }
                }
                foreach (var sharedDriveId in sharedDriveIds)
                {
                    var driveCache = new GoogleDriveFolder(AppStrings.oCQ(4414) + sharedDriveId, sharedDriveId, this, sharedDriveId + " (SHARED)");
                    _Roots.Add(driveCache);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to load shared drives", ex);
            }
        }

        /// <summary>
        /// Backoff is 2 seconds times 2^(retryNumber - 1), times a random factor in [0.5, 1.5),
        /// rounded up and capped at 45. Retry 1 gives 1 to 3 seconds. Retry 3 gives 8 × factor, so
        /// 4 to 12 seconds. Retry 6 gives 32 to 96 before the cap, so at most 45.
        /// </summary>
        internal static int GetRetryDelaySeconds(int retryNumber)
        {
            TimeSpan delay = TimeSpan.FromSeconds(2);

            // Apply some jitter to help spread out requests that come in at similar times
            double lowestJitterResult = 0.5;
            double highestJitterResult = 1.5;
            double jitterResult = (new Random().NextDouble() * (highestJitterResult - lowestJitterResult)) + lowestJitterResult;
            int timeToSleepSeconds = (int)Math.Ceiling(Math.Pow(2, retryNumber - 1) * delay.TotalSeconds * jitterResult);
            if (timeToSleepSeconds > 45)
                timeToSleepSeconds = 45;

            return timeToSleepSeconds;
        }

        /// <summary>
        /// GET with an empty body; API_Version selects the drive/v&lt;version&gt; base path unless
        /// the URI is already absolute.
        /// </summary>
        internal string SendGet(string URI, bool AlreadyQuoted = false, string API_Version = "2")
        {
            return SendRequestWithRetry(URI, AppStrings.oCQ(742), "", AlreadyQuoted, API_Version);
        }
        /// <summary>
        /// Sends one request and retries certain failures. The whole loop, including the backoff
        /// sleeps, runs under the instance lock, so other calls on this provider wait until it
        /// finishes. Returns the response body; errors that are not retried surface as exceptions.
        /// </summary>
        internal string SendRequestWithRetry(string URI, string method, string dataString, bool AlreadyQuoted = false, string API_Version = "2")
        {
            lock (this)
            {
                bool cont = false;
                int loopCount = 1;
                while (!cont)
                {
                    try
                    {
                        using (var webClient = new GzipWebClient())
                        {
                            webClient.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip,deflate");
                            webClient.Headers.Add(HttpRequestHeader.UserAgent, Utils.ProgramNameShort + " v" + Utils.Version + " (gzip)");
                            webClient.Encoding = UTF8Encoding.UTF8;

                            string connString = AlreadyQuoted ? URI : ("https://www.googleapis.com/drive/v" + API_Version + "/") + URI;
                            // The separator depends on whether the caller's URI already has a
                            // query, so paths that carry parameters get "&" instead.
                            connString += URI.Contains("?") ? "&" : "?";
                            // The token is fetched on each attempt, so a login triggered by a 401
                            // in the previous pass is picked up here.
                            connString = connString + "access_token=" + GetAccessToken();

                            string response;

                            // GET goes through DownloadString; any other verb goes through
                            // UploadString with the given body and a content-type header.
                            if (method == AppStrings.oCQ(742))
                            {
                                response = webClient.DownloadString(connString);
                            }
                            else
                            {
                                webClient.Headers.Add(HttpRequestHeader.ContentType, AppStrings.oCQ(2550));
                                response = webClient.UploadString(connString, method, dataString);
                            }

                            cont = true;
                            return response;
                        }
                    }
                    catch (WebException webEx)
                    {
                        // This was added to catch the timeout that google was throwing every hour or so.  The standard 20 second
                        // timeout would trigger and the sync client wouldn't retry the connection.
                        if (loopCount > 6)
                            throw;

                        // Failures are told apart by the exception message text. A 403 is retried
                        // only when the API error text mentions a daily limit; any other 403 is
                        // thrown with the API details attached.
                        if (webEx.Message.Contains("(403) Forbidden"))
                        {
                            Exception ex = ToApiException(webEx);
                            if (ex.Message.Contains("daily limit"))
                            {
                                Thread.Sleep(GetRetryDelaySeconds(loopCount) * 1000);
                                loopCount++;
                            }
                            else
                                throw ex;
                        }
                        else if (webEx.Message.Contains("(500) Internal Server Error"))
                        {
                            Thread.Sleep(GetRetryDelaySeconds(loopCount) * 1000);
                            loopCount++;
                        }
                        else if (webEx.Message.Contains("(404) Not Found"))
                        {
                            Thread.Sleep(GetRetryDelaySeconds(loopCount) * 1000);
                            loopCount++;
                        }
                        else if (webEx.Message.Contains("(401) Unauthorized"))
                        {
                            // Setting Expires_in to MinValue matters because DoLogin reloads the
                            // token and expiry from the account; without it DoLogin would accept
                            // the stored token again instead of refreshing.
                            Log.Instance.DoLog(Log.LogImportance.Low, "Token expired, start refreshing");
                            // Oauth2 token expired error.
                            access_token = "";
                            LoggedAccount.SetProperty("Expires_in", DateTime.MinValue, false);
                            DoLogin(LoggedAccount);
                            Thread.Sleep(GetRetryDelaySeconds(loopCount) * 1000);
                            loopCount++;
                        }
                        else if (webEx.Status == WebExceptionStatus.Timeout)
                        {
                            Thread.Sleep(GetRetryDelaySeconds(loopCount) * 1000);
                            loopCount++;
                        }
                        else
                        {
                            // Any other failure is not retried and is thrown with the API error
                            // message added where available.
                            throw ToApiException(webEx);
                        }
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Reads the error response body and, if it is JSON with error.message, returns a new
        /// exception whose message adds "Details: &lt;message&gt;", keeping the original as inner
        /// exception. An empty body, unparsable JSON or an "error" value that is not an object
        /// returns the original exception; in that last case content becomes null, and the
        /// NullReferenceException is caught.
        /// </summary>
        static internal Exception ToApiException(WebException error)
        {
            string response = Utils.ReadWebResult(error);
            if (!string.IsNullOrEmpty(response))
            {
                string message = "";
                try
                {
                    Dictionary<string, object> content = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(response);
                    content = content["error"] as Dictionary<string, object>;
                    if (content.ContainsKey("message"))
                        message = content["message"] as string;
                }
                catch
                {
                    return error;
                }

                return new Exception(error.Message + "\nDetails: " + message, error);
            }
            return error;
        }

        /// <summary>
        /// Maps id to name for the items of the query, following nextPageToken until no page is
        /// left. A duplicate id makes Dictionary.Add throw. On the first page that exception
        /// reaches Initialize; on later pages it is swallowed and the items gathered so far are
        /// returned.
        /// </summary>
        private Dictionary<string, string> ListMyDriveRootItems()
        {
            var rootItems = new Dictionary<string, string>();
            string query = AppStrings.oCQ(7374);
            string result = SendGet(query, false, AppStrings.oCQ(7416));
            var js = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
            Dictionary<String, Object> content = js.Deserialize<Dictionary<String, Object>>(result);
            if (content.ContainsKey(AppStrings.oCQ(7422)))
            {
                foreach (Dictionary<string, object> item in ToArrayList(content[AppStrings.oCQ(7422)]))
                {
                    var itemId = item["id"] as string;
                    var itemName = item[AppStrings.oCQ(7438)] as string;
                    rootItems.Add(itemId, itemName);
                }
            }
            try
            {
                while (content.ContainsKey("nextPageToken"))
                {
                    // Pages after the first are requested and read with the same version and list
                    // key that AddSharedDrives and Search use.
                    string pageQuery = query + "&pageToken=" + HttpUtility.UrlEncode(content["nextPageToken"] as string);
                    result = SendGet(pageQuery, false, AppStrings.oCQ(872));
                    content = js.Deserialize<Dictionary<String, Object>>(result);
                    if (content.ContainsKey(AppStrings.oCQ(3342)))
                    {
                        foreach (Dictionary<string, object> item in ToArrayList(content[AppStrings.oCQ(3342)]))
                        {
                            var itemId = item["id"] as string;
                            var itemName = item[AppStrings.oCQ(7438)] as string;
                            rootItems.Add(itemId, itemName);
                        }
                    }
                }
            }
            catch { }
            return rootItems;
        }

        /// <summary>
        /// RefreshQuota runs first because it supplies myDriveId and userName for the My Drive
        /// root. Roots are then added in a fixed order: My Drive, the recycle bin, the root items,
        /// and the shared drives when that option is on. Search relies on My Drive being _Roots[0].
        /// Any exception outside the per-item try leaves _Roots null and returns false.
        /// </summary>
        public override bool Initialize()
        {
            _Roots = new List<ICloudFolder>();

            if (!RefreshQuota())
                return false;

            try
            {
                var myDrive = new GoogleDriveFolder(myDriveId, userName, this, null);
                if (!myDrive.Refresh())
                    return false;

                _Roots.Add(myDrive);
                _Roots.Add(new RecycleBinFolder(this));

                var rootItems = ListMyDriveRootItems();
                // ListMyDriveRootItems returns its dictionary or throws, so this is never null.
                if (rootItems != null)
                {
                    foreach (var item in rootItems)
                    {
                        // Each root item has its own try, so one failing folder is logged and the
                        // rest are still added.
                        try
                        {
                            var driveCache = new GoogleDriveFolder(item.Key, item.Value, this, "Device backup: " + item.Value + "(ROOT ITEM)");
                            _Roots.Add(driveCache);
                        }
                        catch (Exception ex)
                        {
                            Log.Instance.DoLog(Log.LogImportance.Medium, "Error Adding Folder Drive:" + ex.ToString());
                        }
                    }
                }

                if (bool.Parse(LoggedAccount.GetPropertyString("ShowOthersDrives", bool.FalseString)))
                {
                    AddSharedDrives();
                }
            }
            catch
            {
                _Roots = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads total and used storage, the user name and the root folder id from one response.
        /// Example: a total of 16106127360 with 5368709120 used gives Available of 10737418240. Any
        /// failure returns false and leaves the fields from the last success.
        /// </summary>
        public override bool RefreshQuota()
        {
            var result = "";
            try
            {
                result = SendGet(AppStrings.oCQ(7578), false, AppStrings.oCQ(872));
                var js = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                Dictionary<String, Object> content = js.Deserialize<Dictionary<String, Object>>(result);
                Quota = long.Parse(content[AppStrings.oCQ(7722)].ToString());
                long used = long.Parse(content[AppStrings.oCQ(7756)].ToString());
                Available = Quota - used;
                userName = (string)content[AppStrings.oCQ(7438)];
                myDriveId = (string)content["rootFolderId"];
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Linear search of the roots by Id; returns the first match or null.
        /// </summary>
        internal ICloudFolder FindRoot(String id)
        {
            foreach (ICloudFolder folder in _Roots)
            {
                if (folder.Id == id)
                    return folder;
            }
            return null;
        }

        /// <summary>
        /// Checks only the direct files and subfolders of each root, not deeper levels, and returns
        /// the root that holds the id. Returns null when the roots were never built or Initialize
        /// failed.
        /// </summary>
        internal ICloudFolder FindRootContaining(String id)
        {
            if (_Roots == null)
                return null;

            foreach (ICloudFolder folder in _Roots)
            {
                if (folder.Files != null)
                    foreach (ICloudFile file in folder.Files)
                    {
                        if (file.Id == id)
                            return folder;
                    }

                if (folder.SubDirectories != null)
                    foreach (ICloudFolder subDirectory in folder.SubDirectories)
                    {
                        if (subDirectory.Id == id)
                            return folder;
                    }
            }

            return null;
        }

        public override bool SupportsFeature(CloudFeatures feature)
        {
            switch (feature)
            {
                // The program's feature set names only the share link of this list (copy, delete,
                // edit, move and upload have no feature flag there). Features not listed here are
                // unsupported.
                case CloudFeatures.CreateSharedLink: return true;
            }
            return false;
        }

        /// <summary>
        /// A new list is built on each read, so callers can change it without affecting the
        /// provider; MD5 is the only entry.
        /// </summary>
        public override List<HashEnum> SupportedHashes
        {
            get
            {
                List<HashEnum> hashList = new List<HashEnum>();
                hashList.Add(HashEnum.MD5);
                return hashList;
            }
        }

        /// <summary>
        /// Calls ResetContent on each root that is a RecycleBin, leaving other roots alone.
        /// </summary>
        internal void ResetRecycleBinContent()
        {
            foreach (ICloudFolder folder in _Roots)
            {
                if (folder is RecycleBin)
                    folder.ResetContent();
            }
        }

        #region Additional Custom Menus

        /// <summary>
        /// Puts the URL-encoded search text between two fixed query parts and turns each hit into a
        /// folder or file by its mime type. Hits marked as device root objects in appProperties are
        /// skipped. Any exception is swallowed, and whatever was collected so far is still
        /// reported.
        /// </summary>
        public override void Search(SearchHandler search)
        {
            List<ICloudItem> results = new List<ICloudItem>();

            string response = "";
            try
            {
                response = SendGet(AppStrings.oCQ(7834) + HttpUtility.UrlEncode(search.Text) + AppStrings.oCQ(7922), false, AppStrings.oCQ(872));
                Dictionary<String, Object> content = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<String, Object>>(response);

                if (!content.ContainsKey(AppStrings.oCQ(3342)))
                {
                    search.InvokeResultsFound(results, true);
                    return;
                }

                foreach (Dictionary<string, object> item in ToArrayList(content[AppStrings.oCQ(3342)]))
                {
                    // If appProperties exists without a deviceRootObject key, the indexer throws;
                    // the outer catch then ends the loop with the results gathered up to that
                    // point.
                    if (!item.Any(keyValue => keyValue.Key == "appProperties" && (bool)((Dictionary<string, object>)keyValue.Value)["deviceRootObject"]))
                    {
                        if ((string)item["mimeType"] == "application/vnd.google-apps.folder")
                        {
                            // The provider is taken from the first root, the My Drive folder that
                            // Initialize adds first.
                            var folder = new GoogleDriveFolder(item, (CloudProviderGoogleDrive)_Roots[0].CloudProvider);
                            results.Add(folder);
                        }
                        else
                        {
                            var file = new GoogleDriveFile(item, (CloudProviderGoogleDrive)_Roots[0].CloudProvider);
                            results.Add(file);
                        }
                    }
                }

            }
            catch { }

            search.InvokeResultsFound(results, true);
        }

        /// <summary>
        /// Builds a new list on each call: a collaborators entry with a localized caption, followed
        /// by the file-versions entry.
        /// </summary>
        public override List<CloudItemMenu> GetCustomMenus()
        {
            var toolsMenus = new List<CloudItemMenu>();

            toolsMenus.Add(new CloudItemMenuCollaborators { Caption = Utils.GetGlobalizationString("lblDeviceCloudContextPropertiesMenu") + " Collaborators..." });
            toolsMenus.Add(new CloudItemMenuFileVersions());

            return toolsMenus;
        }

        /// <summary>
        /// Fetches the item's permissions and wraps each permission dictionary as a collaborator;
        /// any failure becomes a CloudResultError carrying the exception message.
        /// </summary>
        public override CloudResult GetCollaboratorsFor(ICloudItem item)
        {
            try
            {
                var response = SendGet(@"files/" + item.Id + AppStrings.oCQ(3268), false, AppStrings.oCQ(872));
                var permissions = ToArrayList(new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<String, Object>>(response)[AppStrings.oCQ(3342)]);
                var collaborators = new List<Collaborator>();
                foreach (Dictionary<string, object> permission in permissions)
                {
                    var col = new GoogleDriveCollaborator(permission);
                    collaborators.Add(col);
                }
                return new CloudResultOk() { ResultObject = collaborators };
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        /// <summary>
        /// Sends the new role in a body built by string concatenation with single-quoted keys and
        /// values; success reports only that no exception occurred.
        /// </summary>
        public override CloudResult ChangeCollaboratorRoleForCloudItem(ICloudItem item, Collaborator collab, string newRole)
        {
            try
            {
                var response = SendRequestWithRetry(@"files/" + item.Id + "/permissions/" + collab.Id + AppStrings.oCQ(822), AppStrings.oCQ(8076), "{'" + "role" + "': '" + newRole + "'}", false, AppStrings.oCQ(872));
                return new CloudResultOk();
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        /// <summary>
        /// Sends the role and email address in one concatenated body to the item's permissions
        /// path, using the verb given by the string table.
        /// </summary>
        public override CloudResult AddCollaboratorForCloudItem(ICloudItem item, string newCollaboratorEmail, string role)
        {
            try
            {
                var response = SendRequestWithRetry(@"files/" + item.Id + AppStrings.oCQ(3268), AppStrings.oCQ(2954), "{'role': '" + role + "','emailAddress'" + ": '" + newCollaboratorEmail + "'}", false, AppStrings.oCQ(872));
                return new CloudResultOk();
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        /// <summary>
        /// Uses the "Delete" verb with an empty body; because the verb is not GET, it goes through
        /// the UploadString branch of SendRequestWithRetry.
        /// </summary>
        public override CloudResult RemoveCollaboratorForCloudItem(ICloudItem item, Collaborator collab)
        {
            try
            {
                var response = SendRequestWithRetry(@"files/" + item.Id + "/permissions/" + collab.Id + AppStrings.oCQ(822), "Delete", "", false, AppStrings.oCQ(872));
                return new CloudResultOk();
            }
            catch (Exception ex)
            {
                return new CloudResultError(ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Turns on automatic gzip/deflate decompression so that DownloadString and UploadString
        /// return decoded text, matching the Accept-Encoding header sent with every request.
        /// </summary>
        private class GzipWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                return request;
            }
        }
    }
}
