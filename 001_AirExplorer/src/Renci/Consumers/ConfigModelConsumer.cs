/*
 * Connects the application to the storage service through OAuth 2. It keeps an access token with a
 * local expiry time, renews it from a stored refresh token, and falls back to an interactive
 * authorization-code login whose callback is handled by the nested AuthCodeHandler. Tokens and
 * expiry are read from, and written back to, the object RevertMap returns, under the HiDrive.*
 * keys. Values pass through ResolveSetter before storing and through CountSetter after reading.
 * CustomizeBatchCreator is the login chain, and the AccessToken getter runs it when the cached
 * token is empty or expired. PopBatchCreator, DisableBatchCreator and ChangeBatchCreator then use
 * that token to read the account alias, home id and quota.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Renci.Common;
using Renci.Schemes;
using System.Collections;
using AirExplorer.Roles;
using AirExplorer.Lists;
using AirExplorer.Items;
using Renci.Instances;
using AirExplorer.Listeners;
using System.Net;

namespace Renci.Consumers
{
    class ConfigModelConsumer : MappingCode
    {

        /// <summary>
        /// Sent as client_id in the authorize URL and in both token requests, the refresh grant and
        /// the code exchange.
        /// </summary>
        internal static string _AnnotationRule = "YOUR_CLIENT_ID";
        /// <summary>
        /// Sent as client_secret in both token requests.
        /// </summary>
        internal static string _BaseRule = "YOUR_CLIENT_SECRET";
        /// <summary>
        /// Redirect URI of the authorize request, URL-encoded there; its port 5454 is the same
        /// number as _CandidateRule, which is handed to TestStatus with the URL.
        /// </summary>
        internal static string m_InterpreterRule = "http://localhost:5454";
        internal static int _CandidateRule = 5454;


        /// <summary>
        /// Current access token; together with _DispatcherRule it decides whether a login is needed
        /// before a request.
        /// </summary>
        string expressionRule;

        /// <summary>
        /// Account alias from the user/me reply; it becomes the connection's Name in
        /// DisableBatchCreator and is passed to the ModelRule built in ChangeBatchCreator.
        /// </summary>
        string _ListenerRule;
        /// <summary>
        /// home_id from the same user/me reply.
        /// </summary>
        string _ErrorRule;

        /// <summary>
        /// Local time after which expressionRule is no longer used; DateTime.MinValue when nothing
        /// is stored, so the comparison with DateTime.Now fails and a login follows.
        /// </summary>
        internal DateTime _DispatcherRule;


        /// <summary>
        /// Sets the service name and passes three icon resources to TestMap, DeleteMap and GetMap.
        /// </summary>
        public ConfigModelConsumer()
        {
            this.Name = "HiDrive";
            TestMap(CloudHiDrive.Properties.Resources.favicon_hidrive);
            DeleteMap(CloudHiDrive.Properties.Resources.favicon_32_hidrive);
            GetMap(CloudHiDrive.Properties.Resources.favicon_48_hidrive);
        }

        internal string AccessToken
        {
            get
            {
                // The lock on this instance stops concurrent callers from running the reload or
                // the login chain at the same time, since each of them writes expressionRule and
                // _DispatcherRule.
                lock (this)
                {
                    // When RevertServer reports true, RateMock(false) is called and the stored
                    // token and expiry replace the cached pair before the expiry check.
                    if (RevertMap() != null && RevertMap().RevertServer())
                    {
                        RevertMap().RateMock(false);
                        expressionRule = AuthenticationInterpreterListener.CountSetter(RevertMap().FillServer("HiDrive.AccessToken", ""));
                        _DispatcherRule = (DateTime)RevertMap().TestServer("HiDrive.ExpireTime", DateTime.MinValue);
                    }

                    if (expressionRule.Length > 0 && _DispatcherRule > DateTime.Now)
                        return expressionRule;

                    // Token empty or expired: run the full login chain and return whatever token
                    // it leaves, which is the old value if every step failed.
                    CustomizeBatchCreator(RevertMap());
                    return expressionRule;
                }
            }
        }

        static internal System.Collections.ArrayList DeleteService(System.Collections.ArrayList def)
        {
            return (System.Collections.ArrayList)def;
        }

        override public void InitBatchCreator(SerializerPredicate setup)
        {
        }

        /// <summary>
        /// Creates a new connection: a fresh SerializerPredicate goes to RateList, the provider tag
        /// is set, and the login chain runs with the browser allowed. On success the account alias
        /// becomes the connection's Name; null means the login failed.
        /// </summary>
        override public SerializerPredicate DisableBatchCreator()
        {
            RateList(new SerializerPredicate());
            RevertMap().Provider = "HiDrive";
            if (CustomizeBatchCreator(RevertMap()))
            {
                PopBatchCreator();
                RevertMap().Name = _ListenerRule;

                return RevertMap();
            }

            return null;
        }



        /// <summary>
        /// Refresh-token grant. On success it replaces expressionRule and sets the expiry from
        /// expires_in (3600 gives now plus one hour). It then stores the access token, the expiry
        /// and the refresh token from the reply, overwriting the old one. Any exception, including
        /// a reply without one of the three keys, returns false.
        /// </summary>
        bool MoveService(string init)
        {
            try
            {
                using (System.Net.WebClient wc = new System.Net.WebClient())
                {
                    AirExplorer.Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(AirExplorer.Licensing.BridgeTokenLicense.LogImportance.Detailed, Name + ", Login with refresh token");

                    wc.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    wc.Encoding = System.Text.Encoding.UTF8;

                    string jsonString = wc.UploadString("https://www.hidrive.strato.com/oauth2/token", "grant_type=refresh_token&refresh_token=" + init + "&client_id=" + _AnnotationRule + "&client_secret=" + _BaseRule);

                    System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer();
                    jss.MaxJsonLength = Int32.MaxValue;
                    Dictionary<string, object> jsonResult = jss.Deserialize<Dictionary<string, object>>(jsonString);

                    expressionRule = jsonResult["access_token"].ToString();
                    string refreshToken = jsonResult["refresh_token"].ToString();

                    int expires_in = int.Parse(jsonResult["expires_in"].ToString());
                    _DispatcherRule = DateTime.Now + new TimeSpan(0, 0, expires_in);
                    RevertMap().PublishServer("HiDrive.AccessToken", AuthenticationInterpreterListener.ResolveSetter(AccessToken), false);
                    RevertMap().PublishServer("HiDrive.ExpireTime", _DispatcherRule, false);
                    RevertMap().PublishServer("HiDrive.RefreshToken", AuthenticationInterpreterListener.ResolveSetter(refreshToken), true);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Login chain: use the stored token if it is unexpired, else the refresh token. When
        /// deletereg is false it stops there with a SessionExpiredError result instead of opening the
        /// browser.
        /// </summary>
        override public ServerModelConsumer CustomizeBatchCreator(SerializerPredicate spec, bool deletereg = true)
        {
            RateList(spec);
            expressionRule = AuthenticationInterpreterListener.CountSetter(spec.FillServer("HiDrive.AccessToken", ""));
            _DispatcherRule = (DateTime)spec.TestServer("HiDrive.ExpireTime", DateTime.MinValue);

            // First step: the stored token is still valid by the local clock, so no request is
            // made.
            if (expressionRule.Length > 0 && _DispatcherRule > DateTime.Now)
                return true;


            // Second step: an empty stored refresh token skips the network call entirely.
            string refreshtoken = AuthenticationInterpreterListener.CountSetter(spec.FillServer("HiDrive.RefreshToken", ""));
            if (refreshtoken.Length > 0 && MoveService(refreshtoken))
                return true;

            if (!deletereg)
                return new SessionExpiredError();

            // Last step: the interactive authorization-code login.
            return SortService();
        }

        /// <summary>
        /// Sends the user to the authorize URL with scope admin,rw and a random state.
        /// AuthCodeHandler.ExcludeAccount checks callback URLs and exchanges the code. The
        /// dictionary is read only after TestStatus returns, so success depends on ExcludeAccount
        /// having stored the tokens during that call.
        /// </summary>
        private bool SortService()
        {
            AuthCodeHandler authHandler = new AuthCodeHandler();
            authHandler.errorSerializer = new Dictionary<string, string>();

            // Title for the login window: the service name, plus " - " and the display name when
            // one is set.
            string connectionName = this.Name + (string.IsNullOrEmpty(RevertMap().DisplayName) ? "" : " - " + RevertMap().DisplayName);

            // Four random bytes become the state value; & Int32.MaxValue clears the sign bit so
            // the string never starts with a minus, e.g. bytes reading as -5 give 2147483643.
            byte[] stateBytes = new byte[4];
            using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
                rng.GetBytes(stateBytes);
            int randomp3Left = BitConverter.ToInt32(stateBytes, 0) & Int32.MaxValue;
            string randomState = randomp3Left.ToString();
            authHandler.expectedState = randomState;

            Renci.Instances.ContainerStrategy.TestStatus("https://www.hidrive.strato.com/oauth2/authorize?scope=admin,rw&client_id=" + _AnnotationRule + "&state=" + randomState + "&response_type=code&redirect_uri=" + System.Web.HttpUtility.UrlEncode(m_InterpreterRule), _CandidateRule, connectionName, authHandler.ExcludeAccount, false, CloudHiDrive.Properties.Resources.faviconhidrive);

            if (authHandler.errorSerializer != null && authHandler.errorSerializer.ContainsKey("access_token"))
            {
                expressionRule = authHandler.errorSerializer["access_token"];
                string refreshToken = authHandler.errorSerializer["refresh_token"];

                // Replace strips an "expires_in=" prefix if one is present; a plain "3600" parses
                // unchanged and sets the expiry one hour ahead.
                int expires_in = int.Parse(authHandler.errorSerializer["expires_in"].Replace("expires_in=", ""));
                _DispatcherRule = DateTime.Now + new TimeSpan(0, 0, expires_in);
                RevertMap().PublishServer("HiDrive.AccessToken", AuthenticationInterpreterListener.ResolveSetter(expressionRule), false);
                RevertMap().PublishServer("HiDrive.ExpireTime", _DispatcherRule, false);
                RevertMap().PublishServer("HiDrive.RefreshToken", AuthenticationInterpreterListener.ResolveSetter(refreshToken), false);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the account list with a single entry for the alias that PopBatchCreator reads.
        /// On any exception the list is set to null, and GetService can then no longer iterate it.
        /// </summary>
        override public bool ChangeBatchCreator()
        {
            try
            {
                _ConsumerCode = new List<AccountTokenList>();

                PopBatchCreator();

                Renci.Schemes.ModelRule temp = new Renci.Schemes.ModelRule("", _ListenerRule, this);
                if (!temp.Refresh())
                    return false;

                _ConsumerCode.Add(temp);
                return true;
            }
            catch
            {
                _ConsumerCode = null;
                return false;
            }

        }


        /// <summary>
        /// Reads account data with two bearer requests: user/me for alias and home_id, then the
        /// first element of the zone array for quota and available bytes. Reading AccessToken may
        /// itself trigger a login. Any failure returns false, and fields set before the failing
        /// request keep their new values.
        /// </summary>
        override public bool PopBatchCreator()
        {
            string jsonString = "";
            try
            {
                using (System.Net.WebClient webclient = new System.Net.WebClient())
                {
                    webclient.Headers.Add("Authorization", "Bearer " + AccessToken);
                    jsonString = webclient.DownloadString("https://api.hidrive.strato.com/2.1/user/me?fields=account,alias,home,home_id");

                    System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer();
                    jss.MaxJsonLength = Int32.MaxValue;
                    Dictionary<string, object> jsonResult = jss.Deserialize<Dictionary<string, object>>(jsonString);

                    _ListenerRule = (string)jsonResult["alias"];
                    _ErrorRule = (string)jsonResult["home_id"];
                }

                using (System.Net.WebClient webclient = new System.Net.WebClient())
                {
                    webclient.Headers.Add("Authorization", "Bearer " + AccessToken);
                    jsonString = webclient.DownloadString("https://api.hidrive.strato.com/2.1/zone");

                    System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer();
                    jss.MaxJsonLength = Int32.MaxValue;
                    System.Web.Script.Serialization.JavaScriptSerializer jss2 = new System.Web.Script.Serialization.JavaScriptSerializer();
                    jss2.MaxJsonLength = Int32.MaxValue;
                    Dictionary<string, object> jsonResult = jss2.Deserialize<System.Collections.ArrayList>(jsonString)[0] as Dictionary<string, object>;

                    Quota = long.Parse(jsonResult["quota"].ToString());
                    Available = long.Parse(jsonResult["available"].ToString());
                }

            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Linear search by Id; returns null when no entry matches. _ConsumerCode must not be null
        /// here.
        /// </summary>
        internal AccountTokenList GetService(string res)
        {
            foreach (AccountTokenList BufferDir in _ConsumerCode)
            {
                if (BufferDir.Id == res)
                    return BufferDir;
            }

            return null;
        }

        /// <summary>
        /// Only these four features are reported as supported; every other value returns false.
        /// </summary>
        override public bool TestBatchCreator(CloudClient.Model.CloudFeatures init)
        {
            switch (init)
            {

                case CloudClient.Model.CloudFeatures.PlayVideo:
                case CloudClient.Model.CloudFeatures.ContinueDownload:
                case CloudClient.Model.CloudFeatures.ShowSizeInFolders:
                case CloudClient.Model.CloudFeatures.CreateSharedLink:
                    return true;

                default:
                    return false;

            }
        }



        /// <summary>
        /// Unix seconds to local time: 86400 gives one day after the epoch in UTC, then shifted to
        /// the machine's time zone.
        /// </summary>
        static internal DateTime ForgotService(long spec)
        {
            DateTime start = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            start = start.AddSeconds(spec).ToLocalTime();
            return start;
        }

        /// <summary>
        /// Inverse of ForgotService: the value is converted to UTC first and fractional seconds are
        /// truncated, so 1.9 seconds after the epoch gives 1.
        /// </summary>
        static internal long InterruptService(DateTime instance)
        {
            var start = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            return Convert.ToInt64(Math.Truncate((instance.ToUniversalTime() - start).TotalSeconds));
        }

        /// <summary>
        /// Handles redirect URLs during the interactive login. errorSerializer collects the token
        /// reply, and expectedState holds the state sent in the authorize URL.
        /// </summary>
        private sealed class AuthCodeHandler
        {
            public Dictionary<string, string> errorSerializer;
            public string expectedState;

            /// <summary>
            /// Returns true only when the URL has a code, its state equals expectedState exactly,
            /// and the code exchange succeeds. URLs without code= are rejected before parsing, and
            /// an empty expectedState rejects everything. A second success on the same dictionary
            /// would throw on Add, which the catch turns into false.
            /// </summary>
            internal bool ExcludeAccount(string e)
            {
                try
                {
                    if (!e.Contains("code="))
                        return false;

                    Uri completeUrl = new Uri(e);
                    System.Collections.Specialized.NameValueCollection callbackQuery = System.Web.HttpUtility.ParseQueryString(completeUrl.Query);
                    if (string.IsNullOrEmpty(expectedState) || !string.Equals(callbackQuery["state"], expectedState, StringComparison.Ordinal))
                        return false;

                    string code1 = callbackQuery["code"];

                    using (System.Net.WebClient wc = new System.Net.WebClient())
                    {
                        wc.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                        wc.Encoding = System.Text.Encoding.UTF8;

                        string jsonString = wc.UploadString("https://www.hidrive.strato.com/oauth2/token", "client_id=" + _AnnotationRule + "&client_secret=" + _BaseRule + "&code=" + code1 + "&grant_type=authorization_code");

                        System.Web.Script.Serialization.JavaScriptSerializer jss = new System.Web.Script.Serialization.JavaScriptSerializer();
                        jss.MaxJsonLength = Int32.MaxValue;
                        Dictionary<string, object> jsonResult = jss.Deserialize<Dictionary<string, object>>(jsonString);

                        errorSerializer.Add("access_token", jsonResult["access_token"].ToString());
                        errorSerializer.Add("expires_in", jsonResult["expires_in"].ToString());
                        errorSerializer.Add("refresh_token", jsonResult["refresh_token"].ToString());
                    }

                    return true;
                }
                catch
                {
                    return false;
                }
            }

        }

    }

}
