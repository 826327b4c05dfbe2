/*
 * Plugin entry point that signs an account into the cloud service with OAuth, keeps the access
 * token current and gives the client the service's endpoints, quota and root folder. DoLogin
 * tries, in order, the stored token while it is unexpired, a refresh with the stored refresh
 * token, and an interactive login through PlatformUtils.DoAuthLogin; the refresh and interactive
 * paths write the new tokens back onto the Account in protected form. Folder and provider requests
 * get their token from GetAccessToken, which re-runs DoLogin once the token is empty or expired.
 * Initialize resolves the endpoint URLs, reads the quota, then builds and refreshes one root
 * AmazonFolder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using System.Collections;
using System.Windows.Forms;
using AmazonFolders;
using CloudClient.Platform;
using CloudClient.Model;
using CloudClient.Plugins;
using CloudClient.Export;

namespace CloudAmazon
{
    [PluginName("Amazon")]
    [PluginDescription("Amazon plugin")]
    public class CloudProviderAmazon : ICloudProvider
    {
        /// <summary>
        /// Token and expiry held in memory and mirrored into the Account's properties; an expiry in
        /// the past makes the next GetAccessToken log in again.
        /// </summary>
        string access_token;
        string accountName;
        internal DateTime tokenExpiry;

        /// <summary>
        /// Endpoint bases found by GetUrlMetadata; they stay null until it has run, and folder
        /// requests are built on MetadataUrl.
        /// </summary>
        string metadataUrl;
        string contentUrl;

        public string MetadataUrl
        {
            get { return metadataUrl; }
        }

        public string ContentUrl
        {
            get { return contentUrl; }
        }

        /// <summary>
        /// Locked on the provider so concurrent callers do not log in side by side. If the Account
        /// was reloaded elsewhere, its stored token and expiry replace the in-memory ones and the
        /// flag is cleared. A token whose expiry is still ahead of DateTime.Now is returned as is;
        /// otherwise DoLogin runs and whatever token it leaves behind is returned, whether or not
        /// that login succeeded.
        /// </summary>
        internal string GetAccessToken()
        {
            lock (this)
            {
                // make sure account tokens are synced
                if (LoggedAccount != null && LoggedAccount.Reloaded)
                {
                    LoggedAccount.Reloaded = false;
                    access_token = Utils.UnProtectString(LoggedAccount.GetPropertyString(Globalization.GetString(1154), ""));
                    tokenExpiry = (DateTime)(LoggedAccount.GetProperty(Globalization.GetString(1194), DateTime.MinValue));
                }

                if (access_token.Length > 0 && tokenExpiry > DateTime.Now)
                {
                    return access_token;
                }

                DoLogin(LoggedAccount);

                return access_token;
            }
        }

        /// <summary>
        /// Casts a deserialized JSON array, which JavaScriptSerializer produces as ArrayList inside
        /// object-typed dictionaries; any other value throws InvalidCastException.
        /// </summary>
        internal static ArrayList AsArrayList(object o)
        {
            return (ArrayList)o;
        }

        /// <summary>
        /// Sets only the display name and icons; no account or network access happens here.
        /// </summary>
        public CloudProviderAmazon()
        {
            Name = Globalization.GetString(1232);
            Icon16x16 = Properties.Resources.LoadBitmapC();
            Icon32x32 = Properties.Resources.LoadBitmapA();
            Icon48x48 = Properties.Resources.LoadBitmapB();
        }

        public override void EditParameters(Account account)
        {
        }

        /// <summary>
        /// Creates a fresh Account and logs it in; with no stored properties this goes straight to
        /// the interactive login. The user is then asked for a display name, and cancelling
        /// discards the account even though login worked. The name stays in accountName, which
        /// Initialize later uses for the root folder.
        /// </summary>
        public override Account AddAccount()
        {
            LoggedAccount = new Account();
            LoggedAccount.Provider = Globalization.GetString(1232);

            if (DoLogin(LoggedAccount))
            {
                if (InputDialog.PromptTextWithMask(Globalization.GetString(1248), CloudClient.Export.Utils.GetGlobalizationString(Globalization.GetString(1276)), ref accountName, false) == DialogResult.Cancel)
                {
                    return null;
                }
                LoggedAccount.Name = accountName;
                RefreshQuota();

                return LoggedAccount;
            }
            return null;
        }

        /// <summary>
        /// OAuth client values shared by every provider instance and filled by the static
        /// constructor.
        /// </summary>
        internal static string clientId;
        internal static string clientSecret;
        internal static string redirectUri;

        /// <summary>
        /// Exchanges the stored refresh token for a new access token with a form-encoded POST. The
        /// expiry is the reply's lifetime in seconds added to now: 3600 at 10:00 gives 11:00. The
        /// returned refresh token replaces the old one, and only this last write passes true as its
        /// third argument. Any failure, including a missing reply field, returns false so DoLogin
        /// moves on to the interactive login.
        /// </summary>
        private bool RefreshAccessToken(string expiredOauthToken)
        {
            try
            {
                using (var client = new WebClient())
                {
                    CloudClient.Export.Log.Instance.DoLog(CloudClient.Export.Log.LogImportance.None, Name + Globalization.GetString(1302) + Globalization.GetString(1360));

                    client.Headers[HttpRequestHeader.ContentType] = Globalization.GetString(1370);
                    client.Encoding = Encoding.UTF8;

                    var resultString = client.UploadString(Globalization.GetString(1440), Globalization.GetString(1516) + clientId + Globalization.GetString(1540) + clientSecret + Globalization.GetString(1574) + redirectUri + Globalization.GetString(1606) + HttpUtility.UrlEncode(expiredOauthToken));
                    var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                    var result = serializer.Deserialize<Dictionary<string, object>>(resultString);
                    access_token = result[Globalization.GetString(1690)].ToString();
                    var newexpired_oauthtoken = result[Globalization.GetString(1718)].ToString();
                    var _expires_in = int.Parse(result[Globalization.GetString(1748)].ToString());
                    tokenExpiry = DateTime.Now + new TimeSpan(0, 0, _expires_in);
                    LoggedAccount.SetProperty(Globalization.GetString(1154), Utils.ProtectString(GetAccessToken()), false);
                    LoggedAccount.SetProperty(Globalization.GetString(1194), tokenExpiry, false);
                    LoggedAccount.SetProperty(Globalization.GetString(1772), Utils.ProtectString(newexpired_oauthtoken), true);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The account becomes LoggedAccount first, so every later step writes its tokens onto it.
        /// A stored token that is still valid returns true without a request; otherwise a stored
        /// refresh token is tried, and if it is empty or the refresh fails, the interactive login
        /// decides the result.
        /// </summary>
        public override bool DoLogin(Account account)
        {
            LoggedAccount = account;

            access_token = Utils.UnProtectString(account.GetPropertyString(Globalization.GetString(1154), ""));

            tokenExpiry = (DateTime)(account.GetProperty(Globalization.GetString(1194), DateTime.MinValue));

            if (access_token.Length > 0 && tokenExpiry > DateTime.Now)
                return true;


            var expired_oauthtoken = Utils.UnProtectString(account.GetPropertyString(Globalization.GetString(1772), ""));

            if (expired_oauthtoken.Length > 0)
            {
                if (RefreshAccessToken(expired_oauthtoken))
                {
                    return true;
                }
            }

            return DoLogin_Official();
        }

        /// <summary>
        /// Runs the interactive authorization and inspects each address passed to the callback;
        /// once one contains the expected substring, the code from its query is exchanged for
        /// tokens and the callback returns true. The tokens leave the callback only through
        /// loginTokens, so a dictionary without the access token afterwards means login did not
        /// complete and false is returned.
        /// </summary>
        private bool DoLogin_Official()
        {
            var loginTokens = new Dictionary<string, string>();

            PlatformUtils.DoAuthLogin(Globalization.GetString(1814) + clientId + Globalization.GetString(1896) + HttpUtility.UrlEncode(redirectUri), Name, 957, 573,
                e =>
                {
                    try
                    {
                        if (e.Contains(Globalization.GetString(3684)))
                        {
                            var redirect = new Uri(e);

                            // Group 1 of the match is used as the code; with no match it is an
                            // empty string and the exchange is still attempted.
                            var code = Regex.Match(redirect.Query, Globalization.GetString(3698)).Groups[1].Value;

                            using (var client = new WebClient())
                            {
                                client.Headers[HttpRequestHeader.ContentType] = Globalization.GetString(1370);
                                client.Encoding = Encoding.UTF8;

                                var resultString2 = client.UploadString(Globalization.GetString(1440), Globalization.GetString(1516) + clientId + Globalization.GetString(1540) + clientSecret + Globalization.GetString(1574) + HttpUtility.UrlEncode(redirectUri) + Globalization.GetString(3726) + code + Globalization.GetString(3742));
                                var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                                var result2 = serializer.Deserialize<Dictionary<string, object>>(resultString2);
                                // A reply missing a field throws inside the callback, which the
                                // catch turns into false.
                                loginTokens.Add(Globalization.GetString(1690), result2[Globalization.GetString(1690)].ToString());
                                loginTokens.Add(Globalization.GetString(1748), result2[Globalization.GetString(1748)].ToString());
                                loginTokens.Add(Globalization.GetString(1718), result2[Globalization.GetString(1718)].ToString());
                            }

                            return true;
                        }
                        return false;
                    }
                    catch
                    {
                        return false;
                    }
                }, false, Properties.Resources.LoadIcon());
            if (loginTokens != null)
                if (loginTokens.ContainsKey(Globalization.GetString(1690)))
                {
                    access_token = loginTokens[Globalization.GetString(1690)];
                    string _expires_in = loginTokens[Globalization.GetString(1748)];
                    string expired_oauthtoken = loginTokens[Globalization.GetString(1718)];
                    // A substring is removed from the lifetime text before parsing, then the
                    // seconds become an absolute expiry: 3600 at 10:00 gives 11:00. All three
                    // writes here pass false as their third argument.
                    tokenExpiry = DateTime.Now + new TimeSpan(0, 0, int.Parse(_expires_in.Replace(Globalization.GetString(2064), "")));
                    LoggedAccount.SetProperty(Globalization.GetString(1154), Utils.ProtectString(access_token), false);
                    LoggedAccount.SetProperty(Globalization.GetString(1194), tokenExpiry, false);
                    LoggedAccount.SetProperty(Globalization.GetString(1772), Utils.ProtectString(expired_oauthtoken), false);
                    return true;
                }

            return false;
        }
        /// <summary>
        /// Discovers the metadata and content base URLs once per provider; after the first success
        /// the empty check skips the request. Errors are not caught here and reach the caller's
        /// handler.
        /// </summary>
        private void GetUrlMetadata()
        {
            if (string.IsNullOrEmpty(metadataUrl))
            {
                using (var client = new WebClient())
                {
                    string resultString = "";

                    client.Headers.Add(Globalization.GetString(36), Globalization.GetString(66) + GetAccessToken());
                    resultString = client.DownloadString(Globalization.GetString(2090));
                    var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                    var result = serializer.Deserialize<Dictionary<string, object>>(resultString);
                    metadataUrl = result[Globalization.GetString(2200)].ToString();
                    contentUrl = result[Globalization.GetString(2226)].ToString();
                }
            }
        }

        /// <summary>
        /// Lists the root-level nodes and returns the id of the first entry; an empty list throws,
        /// which Initialize turns into false.
        /// </summary>
        private string getFirstRootFolder()
        {
            using (var client = new WebClient())
            {
                string resultString = "";

                client.Headers.Add(Globalization.GetString(36), Globalization.GetString(66) + GetAccessToken());
                resultString = client.DownloadString(metadataUrl + Globalization.GetString(2250));
                var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                var result = serializer.Deserialize<Dictionary<string, object>>(resultString);
                return (CloudProviderAmazon.AsArrayList(result[Globalization.GetString(872)])[0] as Dictionary<string, object>)[Globalization.GetString(232)] as string;
            }
        }
        /// <summary>
        /// URLs come first, since the quota and root queries are built on metadataUrl. If the
        /// root's Refresh fails, false is returned with _Roots left as an empty list; on an
        /// exception _Roots is set to null instead.
        /// </summary>
        public override bool Initialize()
        {
            try
            {
                GetUrlMetadata();

                _Roots = new List<ICloudFolder>();
                RefreshQuota();

                ICloudFolder RootFolder = new AmazonFolder(getFirstRootFolder(), accountName, this);

                if (!RootFolder.Refresh())
                    return false;

                _Roots.Add(RootFolder);

                return true;
            }
            catch (Exception e)
            {
                _Roots = null;
                return false;
            }
        }

        /// <summary>
        /// Reads total and available space, clamping a negative available figure to 0. Any failure,
        /// including URL discovery, returns false instead of throwing.
        /// </summary>
        public override bool RefreshQuota()
        {

            using (var client = new WebClient())
            {
                string resultString = "";

                try
                {
                    GetUrlMetadata();

                    client.Headers.Add(Globalization.GetString(36), Globalization.GetString(66) + GetAccessToken());
                    resultString = client.DownloadString(metadataUrl + Globalization.GetString(2336));
                    var serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                    var result = serializer.Deserialize<Dictionary<string, object>>(resultString);

                    Quota = long.Parse(result[Globalization.GetString(2368)].ToString());
                    Available = long.Parse(result[Globalization.GetString(2382)].ToString());
                    if (Available < 0)
                        Available = 0;
                }
                catch (Exception e)
                {
                    return false;
                }
            }
            return true;

        }

        /// <summary>
        /// Linear search that compares each root's Id with the argument and returns null when none
        /// matches; a null _Roots makes the loop throw.
        /// </summary>
        internal ICloudFolder FindRootFolder(String accountName)
        {
            foreach (ICloudFolder folder in _Roots)
            {
                if (folder.Id == accountName)
                    return folder;
            }
            return null;
        }

        /// <summary>
        /// Only the three listed features are reported as supported; all others fall through to
        /// false.
        /// </summary>
        public override bool SupportsFeature(CloudFeatures feature)
        {
            switch (feature)
            {
                case CloudFeatures.FolderSharing:
                case CloudFeatures.SSL:
                case CloudFeatures.Hashing:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A new list on each read, so changes a caller makes do not carry over to later reads.
        /// </summary>
        public override List<HashEnum> SupportedHashes
        {
            get
            {
                return new List<HashEnum> { HashEnum.MD5 };
            }
        }

        /// <summary>
        /// Runs once before the type is first used, so the OAuth values are set before any login
        /// builds its requests.
        /// </summary>
        static CloudProviderAmazon()
        {
            clientId = Globalization.GetString(2404);
            clientSecret = Globalization.GetString(2530);
            redirectUri = Globalization.GetString(2662);
        }
    }
}
