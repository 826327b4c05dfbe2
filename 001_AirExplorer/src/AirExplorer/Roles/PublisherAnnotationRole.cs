/*
 * Connects the file browser to OneDrive for Business accounts. It covers sign-in, token refresh,
 * rate-limited REST calls, drive listing, search and sharing permissions. Sign-in state is kept in
 * the access token, expiry, base URL and resource fields. CustomizeBatchCreator and the token
 * methods load these fields from the account's SerializerPredicate settings and save them back.
 * m_DecoratorRole picks one of two flows: true uses the v2.0 token endpoint with the
 * OneDriveForBusinessV2 keys, and false uses the legacy token endpoint with a discovered endpoint
 * and the OneDriveForBusiness keys. Graph requests other than Search's follow-up pages go through
 * SelectOrder, which takes the instance lock, waits on the limiter, reads AccessToken (refreshing
 * it when expired) and retries throttled or failed calls. ChangeBatchCreator runs after sign-in
 * and builds the drive list that CountBatchDescriptor and DestroyOrder read.
 */
using AirExplorer.Annotations;
using AirExplorer.Classes;
using AirExplorer.Composer;
using AirExplorer.Dictionaries;
using AirExplorer.Items;
using AirExplorer.Licensing;
using AirExplorer.Lists;
using AirExplorer.Listeners;
using CloudClient.Model;
using CloudClientOneDriveForBusiness.Properties;
using Renci.Common;
using Renci.Consumers;
using Renci.Instances;
using Renci.Schemes;
using Renci.Writers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace AirExplorer.Roles
{
    /// <summary>
    /// A MappingCode subclass whose overrides supply the login, settings dialog, drive list,
    /// search, feature flags and sharing operations for this account type.
    /// </summary>
    internal class PublisherAnnotationRole : MappingCode
    {
        /// <summary>
        /// Current bearer token sent by SelectOrder. CustomizeBatchCreator loads it from settings
        /// and the refresh and login methods overwrite it; the AccessToken getter returns it as is
        /// only while it is non-empty and messageRole lies in the future.
        /// </summary>
        internal string _CreatorRole;

        /// <summary>
        /// Account display name. PopBatchCreator fills it from the drive owner or from /me, with
        /// "OneDrive" as the last fallback; it names the settings and the root drive entry.
        /// </summary>
        internal string _CustomerRole;

        /// <summary>
        /// Flow selector. True means the v2.0 token endpoint, the OneDriveForBusinessV2 settings
        /// keys and a fixed Graph base URL; false means the legacy token endpoint with a discovered
        /// endpoint and resource id. CustomizeBatchCreator sets it to false only when a legacy
        /// access token is stored.
        /// </summary>
        internal bool m_DecoratorRole;

        /// <summary>
        /// Rate limiter that SelectOrder waits on before every attempt. The constructor and
        /// ChangeBatchCreator replace it through SetOrder, and InitBatchCreator adjusts it in place
        /// through CancelSetter.
        /// </summary>
        private PolicyObserverSchema _ManagerRole;

        /// <summary>
        /// Local-time expiry of _CreatorRole, computed as DateTime.Now plus the expires_in seconds
        /// of a token reply. It is DateTime.MinValue when nothing is stored, which makes the stored
        /// token count as expired.
        /// </summary>
        internal DateTime messageRole;

        internal static long serverRole = 104857600L;

        /// <summary>
        /// Base service URL that SelectOrder joins with relative paths. In the legacy flow it is
        /// the discovered MyFiles endpoint; in the v2.0 flow it is _CallbackRole plus "/v1.0". When
        /// it is empty, CustomizeBatchCreator will not reuse a stored token.
        /// </summary>
        internal string _WriterRole;

        /// <summary>
        /// Scope list that is already URL-encoded, with spaces written as %20. ReflectOrder puts it
        /// unchanged into the v2.0 authorize URL.
        /// </summary>
        protected string m_InitializerRole = "files.readwrite.all%20offline_access%20user.read";

        protected string setterRole = "files.readwrite.all%20offline_access%20user.read%20sites.read.all";

        /// <summary>
        /// Client id for the legacy authorize and token requests, always paired with _StatusRole as
        /// redirect URI.
        /// </summary>
        protected string m_ProducerRole = "YOUR_LEGACY_CLIENT_ID";

        protected string _StatusRole = "http://www.cloudapp.example/thanks/";

        /// <summary>
        /// Client id for the v2.0 authorize and token requests, always paired with resolverRole as
        /// redirect URI.
        /// </summary>
        protected string m_AdapterRole = "YOUR_CLIENT_ID";

        protected string resolverRole = "https://login.microsoftonline.com/common/oauth2/nativeclient";

        /// <summary>
        /// Authority host; the token and authorize paths of both flows are appended to it.
        /// </summary>
        protected string mockRole = "https://login.microsoftonline.com";

        /// <summary>
        /// Graph host; the v2.0 flow builds its base URL from it by adding /v1.0.
        /// </summary>
        protected string _CallbackRole = "https://graph.microsoft.com";

        /// <summary>
        /// Lock object that serialises SelectOrder calls on this instance. StartOrder hands it out
        /// so that other code can hold the same lock.
        /// </summary>
        private object taskRole = new object();

        /// <summary>
        /// Resource id used in legacy refresh requests. CreateOrder takes it from the discovery
        /// reply, and it is persisted as OneDriveForBusiness.serviceResourceId.
        /// </summary>
        internal string processRole;

        /// <summary>
        /// Backing field of UserID, the owner's id from /me/drive or /me.
        /// </summary>
        private string testsRole;

        public PolicyObserverSchema DisableOrder()
        {
            return _ManagerRole;
        }

        protected void SetOrder(PolicyObserverSchema instance)
        {
            _ManagerRole = instance;
        }

        /// <summary>
        /// Reports the active flow; see m_DecoratorRole.
        /// </summary>
        internal bool CustomizeOrder()
        {
            return m_DecoratorRole;
        }

        /// <summary>
        /// Token used by every authorised request. It returns the cached value while that value is
        /// non-empty and unexpired.
        /// </summary>
        internal string AccessToken
        {
            get
            {
                if (_CreatorRole.Length > 0 && messageRole > DateTime.Now)
                {
                    return _CreatorRole;
                }
                // Expired or empty: reload from settings with interactive login allowed, so
                // reading this property inside any request can open a login window. If refresh and
                // login both fail, the previously loaded, possibly expired, value is returned.
                CustomizeBatchCreator(RevertMap(), true);
                return _CreatorRole;
            }
        }

        /// <summary>
        /// Owner's user id; PopBatchCreator sets it from the drive owner or from /me.
        /// </summary>
        internal string UserID
        {
            get
            {
                return testsRole;
            }
            set
            {
                testsRole = value;
            }
        }

        /// <summary>
        /// Identity helper that returns the same list it receives; CreateOrder enumerates the
        /// discovery results through it.
        /// </summary>
        internal static ArrayList PrintOrder(ArrayList def)
        {
            return def;
        }

        /// <summary>
        /// Always false here. SortBatchDescriptor offers two sharing entries while this is false
        /// and only one when an override returns true.
        /// </summary>
        public virtual bool CallBatchDescriptor()
        {
            return false;
        }

        public PublisherAnnotationRole()
        {
            // Sets the provider name and three icons, starts in the v2.0 flow, installs a default
            // limiter and marks the account as the Business cloud type.
            Name = "OneDrive For Business";
            TestMap(Resources.favicon__sky_drive_16x16);
            DeleteMap(Resources._32_onedrive);
            GetMap(Resources.favicon_48_onedrive);
            m_DecoratorRole = true;
            // The initial limiter uses 10, the same number as the default of the
            // OneDriveForBusiness.Rate setting. ChangeBatchCreator later rebuilds it from the
            // stored setting.
            SetOrder(new PolicyObserverSchema(10, TimeSpan.FromSeconds(2.0)));
            ComputeMap(MappingCode.CloudTypes.Business);
        }

        /// <summary>
        /// Builds the User-Agent that SelectOrder sends only for RulesRole instances. The format is
        /// "ISV|", InitProducer's value, "|", the same value again, "/" and Version; for a value X
        /// and version 1.0 that gives "ISV|X|X/1.0".
        /// </summary>
        internal static string InitOrder()
        {
            return "ISV|" + AuthenticationInterpreterListener.InitProducer() + "|" + AuthenticationInterpreterListener.InitProducer() + "/" + AuthenticationInterpreterListener.Version;
        }

        /// <summary>
        /// GET shortcut. item is a path under _WriterRole, or an absolute URL when cneeded is true;
        /// ivk becomes the query string.
        /// </summary>
        internal string NewOrder(string item, string ivk, bool cneeded = false)
        {
            return SelectOrder(item, ivk, "GET", false, cneeded);
        }

        public object StartOrder()
        {
            return taskRole;
        }

        /// <summary>
        /// Backoff in whole seconds for throttled attempt number infolength: 2^(infolength-1) × 2 s
        /// × a random factor in [0.5, 1.5), rounded up and capped at 65. Example: infolength 3
        /// gives 4 × 2 = 8 s, scaled to somewhere from 4 to 12. Infolength 6 gives 64 s, scaled to
        /// 32 to 96, so anything above 65 becomes 65.
        /// </summary>
        internal static int RegisterOrder(int infolength)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(2.0);
            double num = 0.5;
            double num2 = new Random().NextDouble() * 1f + num;
            int num3;
            if ((num3 = (int)Math.Ceiling(Math.Pow(2.0, (double)(infolength - 1)) * timeSpan.TotalSeconds * num2)) > 65)
            {
                num3 = 65;
            }
            return num3;
        }

        /// <summary>
        /// Sends one REST request and returns the response body as a string. key is a path appended
        /// to _WriterRole, or an absolute URL when requiressecond3 is true. caller is the query
        /// string for GET and the JSON body for any other method named in helper. loadcfg2 asks for
        /// asynchronous processing, whose monitor URL is then polled. Throttling, 500/503, timeouts
        /// and 504 are retried with sleeps; other WebExceptions are rethrown through DefineOrder.
        /// </summary>
        internal string SelectOrder(string key, string caller, string helper = "GET", bool loadcfg2 = false, bool requiressecond3 = false)
        {
            string result = "";
            // The whole request runs under the instance lock, including retries and sleeps that
            // can last minutes. Concurrent callers on the same account therefore queue behind a
            // throttled request.
            lock (taskRole)
            {
                bool flag = false;
                // Attempt counter, starting at 1. It feeds the backoff formulas, and retrying
                // stops when an attempt fails with num above 15, that is after 16 attempts.
                int num = 1;
                while (!flag)
                {
                    try
                    {
                        // The limiter is consulted on every attempt, retries included, before the
                        // token is read.
                        DisableOrder().RunSetter();
                        using (WebClient webClient = new WebClient())
                        {
                            webClient.Encoding = Encoding.UTF8;
                            // Reading AccessToken on each attempt means a retry after a long sleep
                            // picks up a refreshed token if the old one expired meanwhile.
                            webClient.Headers.Add("Authorization", "Bearer " + AccessToken);
                            if (this is RulesRole)
                            {
                                webClient.Headers.Add("User-Agent", InitOrder());
                            }
                            Uri uri;
                            if (requiressecond3)
                            {
                                uri = new Uri(key);
                            }
                            else
                            {
                                Uri uri2 = new Uri(_WriterRole);
                                UriBuilder uriBuilder = new UriBuilder(uri2.Scheme + "://" + uri2.Host);
                                uriBuilder.Path = uri2.AbsolutePath + key;
                                // The query is set only for GET; for other methods caller travels
                                // as the body instead.
                                if (helper == "GET" && !string.IsNullOrEmpty(caller))
                                {
                                    uriBuilder.Query = caller;
                                }
                                uri = uriBuilder.Uri;
                            }
                            if (loadcfg2)
                            {
                                webClient.Headers.Add("Prefer", "respond-async");
                            }
                            string text;
                            // Every method other than GET is sent with UploadString as UTF-8 JSON.
                            // POST, PATCH and DELETE all carry caller as the body, even when it is
                            // an empty string.
                            if (helper != "GET")
                            {
                                webClient.Encoding = Encoding.UTF8;
                                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=utf-8");
                                text = webClient.UploadString(uri, helper, caller);
                            }
                            else
                            {
                                text = webClient.DownloadString(uri);
                            }
                            // An empty body together with a Location header means the service
                            // accepted an asynchronous operation. The monitor URL is then polled
                            // instead of returning the empty response.
                            if (text.Length == 0 && webClient.ResponseHeaders["Location"] != null)
                            {
                                string address = webClient.ResponseHeaders["Location"];
                                // Up to 1200 polls, two seconds apart (about 40 minutes). If the
                                // status never reads completed, the last status body becomes the
                                // result.
                                int num2 = 1200;
                                // Polling requests carry no Authorization header and go outside
                                // the limiter.
                                using (WebClient webClient2 = new WebClient())
                                {
                                    string text2;
                                    do
                                    {
                                        Thread.Sleep(2000);
                                        text2 = webClient2.DownloadString(address);
                                        num2--;
                                        // The status document is checked by substring. A failed
                                        // status is turned into a plain Exception built from
                                        // error.message and error.code. Because it is not a
                                        // WebException, it skips the retry handlers and reaches
                                        // the caller directly.
                                        if (text2.Contains("status\":\"failed"))
                                        {
                                            string text3 = "";
                                            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer
                                            {
                                                MaxJsonLength = 2147483647
                                            };
                                            Dictionary<string, object> dictionary = javaScriptSerializer.Deserialize<Dictionary<string, object>>(text2);
                                            dictionary = (dictionary["error"] as Dictionary<string, object>);
                                            if (dictionary.ContainsKey("message"))
                                            {
                                                text3 = (dictionary["message"] as string);
                                            }
                                            if (dictionary.ContainsKey("code"))
                                            {
                                                string text4 = text3;
                                                string str = ". ";
                                                object obj = dictionary["code"];
                                                text3 = text4 + str + ((obj != null) ? obj.ToString() : null);
                                            }
                                            throw new Exception(text3);
                                        }
                                    }
                                    while (!text2.Contains("status\":\"completed") && num2 > 0);
                                    // Short pause after a completed status before the final status
                                    // body is returned as the result.
                                    Thread.Sleep(1500);
                                    result = text2;
                                }
                            }
                            else
                            {
                                result = text;
                            }
                        }
                        // Leaving the loop here is the only way to succeed; every failure either
                        // sleeps and tries again or throws.
                        break;
                    }
                    catch (WebException ex)
                    {
                        // Rethrows the original WebException when the sixteenth attempt fails,
                        // whatever its kind.
                        if (num > 15)
                        {
                            throw;
                        }
                        // Status codes are recognised by searching the exception's message text,
                        // not by reading the response status.
                        if (ex.Message.Contains("429"))
                        {
                            int num3 = PublisherAnnotationRole.RegisterOrder(num) * 1000;
                            // A Retry-After header, read as whole seconds, replaces the computed
                            // delay and gets 3 seconds of margin. Retry-After 10, for example,
                            // sleeps 13 000 ms.
                            if (ex.Response.Headers["Retry-After"] != null)
                            {
                                int num4 = int.Parse(ex.Response.Headers["Retry-After"]) + 3;
                                num3 = num4 * 1000;
                            }
                            Thread.Sleep(num3);
                            num++;
                        }
                        else
                        {
                            if (ex.Message.Contains("500") || ex.Message.Contains("503"))
                            {
                                // Linear backoff for server errors: 40 s times the attempt number,
                                // so 40 s, 80 s, 120 s and so on, unless Retry-After says
                                // otherwise.
                                int num5 = 40 * num * 1000;
                                if (ex.Response.Headers["Retry-After"] != null)
                                {
                                    int num6 = int.Parse(ex.Response.Headers["Retry-After"]) + 3;
                                    num5 = num6 * 1000;
                                }
                                Thread.Sleep(num5);
                                num++;
                            }
                            else
                            {
                                // Anything that is neither a timeout nor a 504 is not retried.
                                // DefineOrder attaches the service's error text to it.
                                if (ex.Status != WebExceptionStatus.Timeout && !ex.Message.Contains("504"))
                                {
                                    throw DefineOrder(ex);
                                }
                                int num7 = 40 * num * 1000;
                                // A timeout can arrive without a response, so Response is checked
                                // for null here before its headers are read.
                                if (ex.Response != null && ex.Response.Headers["Retry-After"] != null)
                                {
                                    int num8 = int.Parse(ex.Response.Headers["Retry-After"]) + 3;
                                    num7 = num8 * 1000 + 3;
                                }
                                Thread.Sleep(num7);
                                num++;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a more readable exception from a failed call. The text that
        /// AuthenticationInterpreterListener.ConcatProducer returns for the exception is parsed as
        /// JSON, and error.message and error.code are appended to the original message. The
        /// WebException is kept as InnerException. Example:
        /// {"error":{"code":"itemNotFound","message":"Item not found"}} gives "&lt;original
        /// message&gt;. Item not found. itemNotFound". Empty text, or text that fails to parse,
        /// returns the original exception unchanged.
        /// </summary>
        internal static Exception DefineOrder(WebException param)
        {
            string text = AuthenticationInterpreterListener.ConcatProducer(param);
            if (string.IsNullOrEmpty(text))
            {
                return param;
            }
            string text2 = "";
            Dictionary<string, object> dictionary;
            try
            {
                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer
                {
                    MaxJsonLength = 2147483647
                };
                dictionary = javaScriptSerializer.Deserialize<Dictionary<string, object>>(text);
                dictionary = (dictionary["error"] as Dictionary<string, object>);
                if (dictionary.ContainsKey("message"))
                {
                    text2 = (dictionary["message"] as string);
                }
                if (dictionary.ContainsKey("code"))
                {
                    text2 = text2 + ". " + dictionary["code"]?.ToString();
                }
            }
            catch
            {
                return param;
            }
            return new Exception(param.Message + ". " + text2, param);
        }

        /// <summary>
        /// Write counterpart of NewOrder. template is the HTTP method (POST by default), ord is the
        /// JSON body and acceptvar12 requests asynchronous handling. v is always a path relative to
        /// _WriterRole.
        /// </summary>
        internal string CloneOrder(string v, string ord, string template = "POST", bool acceptvar12 = false)
        {
            return SelectOrder(v, ord, template, acceptvar12, false);
        }

        /// <summary>
        /// GET followed by JSON parsing. JavaScriptSerializer returns nested objects as
        /// Dictionary&lt;string, object&gt; and arrays as ArrayList, which is why callers cast to
        /// those types. MaxJsonLength is raised to int.MaxValue so that large listings are not
        /// rejected.
        /// </summary>
        internal Dictionary<string, object> InsertOrder(string value, string cfg, bool readdic = false)
        {
            string value2 = NewOrder(value, cfg, readdic);
            return new JavaScriptSerializer
            {
                MaxJsonLength = 2147483647
            }.Deserialize<Dictionary<string, object>>(value2);
        }

        /// <summary>
        /// Same as InsertOrder, but for write requests sent through CloneOrder.
        /// </summary>
        internal Dictionary<string, object> SearchOrder(string instance, string result, string rule = "POST", bool extractfirst2 = false)
        {
            string value = CloneOrder(instance, result, rule, extractfirst2);
            return new JavaScriptSerializer
            {
                MaxJsonLength = 2147483647
            }.Deserialize<Dictionary<string, object>>(value);
        }

        /// <summary>
        /// Shows the options dialog seeded from the stored settings and writes all four values back
        /// only when the dialog ends with OK.
        /// </summary>
        public override void InitBatchCreator(SerializerPredicate key)
        {
            // Flags are stored as strings; the defaults "True" and "False" match what
            // bool.ToString writes back below.
            bool showothersdrives = bool.Parse(key.FillServer("OneDriveForBusiness.ShowOthersDrives", "True"));
            bool showrootdrives = bool.Parse(key.FillServer("OneDriveForBusiness.ShowOthersRoots", "False"));
            string[] emails = (string[])key.TestServer("OneDriveForBusiness.DrivesEmails", new string[0]);
            int num = (int)key.TestServer("OneDriveForBusiness.Rate", 10);
            using (RuleClient cloudDialogRateOptions = new RuleClient(showothersdrives, showrootdrives, emails, num))
            {
                if (cloudDialogRateOptions.ShowDialog() == DialogResult.OK)
                {
                    key.PublishServer("OneDriveForBusiness.ShowOthersDrives", cloudDialogRateOptions.PushBroadcaster().ToString());
                    key.PublishServer("OneDriveForBusiness.ShowOthersRoots", cloudDialogRateOptions.QueryBroadcaster().ToString());
                    key.PublishServer("OneDriveForBusiness.DrivesEmails", cloudDialogRateOptions.LogoutBroadcaster());
                    key.PublishServer("OneDriveForBusiness.Rate", cloudDialogRateOptions.CallBroadcaster());
                    // A changed rate is applied at once to the live limiter, keeping the 2-second
                    // span, without any restart.
                    if (num != cloudDialogRateOptions.CallBroadcaster())
                    {
                        DisableOrder().CancelSetter(cloudDialogRateOptions.CallBroadcaster(), TimeSpan.FromSeconds(2.0));
                    }
                    // The drive-visibility options and the email list are read only when
                    // ChangeBatchCreator builds the drive list, so a change only triggers the
                    // restart notice. SequenceEqual compares the email lists in order.
                    if (cloudDialogRateOptions.PushBroadcaster() != showothersdrives || cloudDialogRateOptions.QueryBroadcaster() != showrootdrives || !cloudDialogRateOptions.LogoutBroadcaster().SequenceEqual(emails))
                    {
                        ContainerStrategy.ShowMessage(AuthenticationInterpreterListener.CheckSetter("RESTARTSETTINGS"), "OneDrive for Business", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
        }

        /// <summary>
        /// Describes the same settings as editable parameters with the same keys and defaults as
        /// InitBatchCreator. The Label entry reuses the USERSLISTSHARING text with an empty setting
        /// key, and the rate caption is formatted with the argument 2.
        /// </summary>
        internal override List<ResolverModelConsumer> PostBatchCreator(SerializerPredicate spec)
        {
            return new List<ResolverModelConsumer>
            {
                new ResolverModelConsumer(ResolverModelConsumer.ParameterKind.Boolean, "SHOWOTHERSDRIVES", "OneDriveForBusiness.ShowOthersDrives", "True", spec, null),
                new ResolverModelConsumer(ResolverModelConsumer.ParameterKind.Boolean, "SHOWROOTDRIVES", "OneDriveForBusiness.ShowOthersRoots", "False", spec, null),
                new ResolverModelConsumer(ResolverModelConsumer.ParameterKind.MultilineText, "USERSLISTSHARING", "OneDriveForBusiness.DrivesEmails", new string[0], spec, null),
                new ResolverModelConsumer(ResolverModelConsumer.ParameterKind.Label, "USERSLISTSHARING", "", "", spec, null),
                new ResolverModelConsumer(ResolverModelConsumer.ParameterKind.Numeric, AuthenticationInterpreterListener.ExcludeSetter("RATELIMIT", new object[]
                {
                    2
                }), "OneDriveForBusiness.Rate", 10, spec, null)
            };
        }

        /// <summary>
        /// Adds a new account. It starts from empty settings, so CustomizeBatchCreator finds no
        /// tokens and goes straight to the interactive login. On success it loads the owner through
        /// PopBatchCreator, names the settings after that owner and returns them; otherwise it
        /// returns null.
        /// </summary>
        public override SerializerPredicate DisableBatchCreator()
        {
            RateList(new SerializerPredicate());
            RevertMap().Provider = Name;
            if (CustomizeBatchCreator(RevertMap(), true))
            {
                PopBatchCreator();
                RevertMap().Name = _CustomerRole;
                return RevertMap();
            }
            return null;
        }

        /// <summary>
        /// Refreshes through the endpoint that matches the flow CustomizeBatchCreator selected:
        /// v2.0 when m_DecoratorRole is true, legacy otherwise.
        /// </summary>
        private bool UpdateOrder(string def)
        {
            if (m_DecoratorRole)
            {
                return PopOrder(def);
            }
            return PatchOrder(def);
        }

        /// <summary>
        /// Legacy refresh. It posts the refresh token, client id, redirect URI and stored resource
        /// id to the legacy token endpoint, then stores the new access token, expiry, rotated
        /// refresh token, endpoint and resource id under the OneDriveForBusiness keys. Any failure,
        /// including a field missing from the reply, returns false without logging.
        /// </summary>
        private bool PatchOrder(string instance)
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, Name + ", Login with refresh token...");
                    webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    webClient.Encoding = Encoding.UTF8;
                    string value = webClient.UploadString(mockRole + "/common/oauth2/token", string.Concat(new string[]
                    {
                        "client_id=",
                        m_ProducerRole,
                        "&redirect_uri=",
                        _StatusRole,
                        "&grant_type=refresh_token&refresh_token=",
                        HttpUtility.UrlEncode(instance),
                        "&resource=",
                        HttpUtility.UrlEncode(processRole)
                    }));
                    Dictionary<string, object> dictionary = new JavaScriptSerializer
                    {
                        MaxJsonLength = 2147483647
                    }.Deserialize<Dictionary<string, object>>(value);
                    _CreatorRole = dictionary["access_token"].ToString();
                    string text = dictionary["refresh_token"].ToString();
                    // expires_in is in seconds; a reply of 3600, for example, puts the expiry one
                    // hour from now.
                    int seconds = int.Parse(dictionary["expires_in"].ToString());
                    messageRole = DateTime.Now + new TimeSpan(0, 0, seconds);
                    // messageRole is set before AccessToken is read, so the getter returns the new
                    // token instead of starting another refresh round. Tokens are stored in the
                    // form ResolveSetter produces, and CustomizeBatchCreator reads them back
                    // through CountSetter.
                    RevertMap().PublishServer("OneDriveForBusiness.AccessToken", AuthenticationInterpreterListener.ResolveSetter(AccessToken));
                    RevertMap().PublishServer("OneDriveForBusiness.ExpireTime", messageRole);
                    RevertMap().PublishServer("OneDriveForBusiness.RefreshToken", AuthenticationInterpreterListener.ResolveSetter(text));
                    RevertMap().PublishServer("OneDriveForBusiness.serviceEndpointUri", _WriterRole);
                    RevertMap().PublishServer("OneDriveForBusiness.serviceResourceId", processRole, true);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// v2.0 refresh. It makes the same exchange against the v2.0 endpoint without a resource
        /// parameter and stores the results under the OneDriveForBusinessV2 keys. No endpoint is
        /// stored because the v2.0 branches of CustomizeBatchCreator and ReflectOrder set it from
        /// _CallbackRole. Failures are logged, with the service's error text for WebExceptions, and
        /// return false.
        /// </summary>
        private bool PopOrder(string setup)
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, Name + ", Login with refresh token...");
                    webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    webClient.Encoding = Encoding.UTF8;
                    string value = webClient.UploadString(mockRole + "/common/oauth2/v2.0/token", string.Concat(new string[]
                    {
                        "client_id=",
                        m_AdapterRole,
                        "&redirect_uri=",
                        resolverRole,
                        "&grant_type=refresh_token&refresh_token=",
                        HttpUtility.UrlEncode(setup)
                    }));
                    Dictionary<string, object> dictionary = new JavaScriptSerializer
                    {
                        MaxJsonLength = 2147483647
                    }.Deserialize<Dictionary<string, object>>(value);
                    _CreatorRole = dictionary["access_token"].ToString();
                    string str = dictionary["refresh_token"].ToString();
                    int seconds = int.Parse(dictionary["expires_in"].ToString());
                    messageRole = DateTime.Now + new TimeSpan(0, 0, seconds);
                    RevertMap().PublishServer("OneDriveForBusinessV2.AccessToken", AuthenticationInterpreterListener.ResolveSetter(AccessToken));
                    RevertMap().PublishServer("OneDriveForBusinessV2.ExpireTime", messageRole);
                    RevertMap().PublishServer("OneDriveForBusinessV2.RefreshToken", AuthenticationInterpreterListener.ResolveSetter(str), true);
                }
                return true;
            }
            catch (WebException cloudException)
            {
                Exception ex = PublisherAnnotationRole.DefineOrder(cloudException);
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Error refreshing OneDrive token: " + ex.Message);
            }
            catch (Exception ex2)
            {
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Error refreshing OneDrive token: " + ex2.Message);
            }
            return false;
        }

        /// <summary>
        /// Loads tokens from settings, preferring the older-flow keys, and returns at once if the
        /// token is still valid. Otherwise it tries the refresh token, and then, only when iscfg is
        /// true, the interactive login. When iscfg is false and nothing works, a SessionExpiredError
        /// is returned instead of opening a window.
        /// </summary>
        public override ServerModelConsumer CustomizeBatchCreator(SerializerPredicate last, bool iscfg = true)
        {
            RateList(last);
            _CreatorRole = AuthenticationInterpreterListener.CountSetter(last.FillServer("OneDriveForBusiness.AccessToken", ""));
            messageRole = (DateTime)last.TestServer("OneDriveForBusiness.ExpireTime", DateTime.MinValue);
            _WriterRole = last.FillServer("OneDriveForBusiness.serviceEndpointUri", "");
            processRole = last.FillServer("OneDriveForBusiness.serviceResourceId", "");
            string text = AuthenticationInterpreterListener.CountSetter(last.FillServer("OneDriveForBusiness.RefreshToken", ""));
            // Start in the v2.0 flow; it switches to legacy only when a legacy access token was
            // found above.
            m_DecoratorRole = true;
            // No legacy token: load the V2 keys instead and use the fixed Graph v1.0 base URL,
            // which is never stored.
            if (_CreatorRole.Length == 0)
            {
                _CreatorRole = AuthenticationInterpreterListener.CountSetter(last.FillServer("OneDriveForBusinessV2.AccessToken", ""));
                messageRole = (DateTime)last.TestServer("OneDriveForBusinessV2.ExpireTime", DateTime.MinValue);
                text = AuthenticationInterpreterListener.CountSetter(last.FillServer("OneDriveForBusinessV2.RefreshToken", ""));
                _WriterRole = _CallbackRole + "/v1.0";
            }
            else
            {
                m_DecoratorRole = false;
            }
            // A non-empty, unexpired token with a known base URL is reused without any network
            // call.
            if (_CreatorRole.Length > 0 && messageRole > DateTime.Now && !string.IsNullOrEmpty(_WriterRole))
            {
                return true;
            }
            // UpdateOrder uses the m_DecoratorRole value just chosen. A failed refresh falls
            // through instead of throwing.
            if (text.Length > 0 && UpdateOrder(text))
            {
                return true;
            }
            if (!iscfg)
            {
                return new SessionExpiredError();
            }
            // Interactive login for whichever flow m_DecoratorRole now selects.
            return CalcOrder();
        }

        /// <summary>
        /// Opens the interactive login that matches the flow: the legacy discovery login when
        /// m_DecoratorRole is false, the v2.0 login otherwise.
        /// </summary>
        protected bool CalcOrder()
        {
            if (!m_DecoratorRole)
            {
                return CreateOrder();
            }
            return ReflectOrder();
        }

        /// <summary>
        /// v2.0 interactive login. ContainerStrategy.PublishStatus shows the authorize page, and
        /// each URL passed to the callback is checked. A URL with code= is redeemed at once at the
        /// v2.0 token endpoint, and its tokens are copied into the captured dic. The tokens are
        /// applied only after PublishStatus returns, and only if dic holds them.
        /// </summary>
        private bool ReflectOrder()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Window title: the provider name, plus " - " and the settings' display name when one
            // is set.
            string str = Name + ((!string.IsNullOrEmpty(RevertMap().DisplayName)) ? (" - " + RevertMap().DisplayName) : "");
            Func<string, bool> onNavigate = delegate (string url)
            {
                try
                {
                    Uri uri = new Uri(url);
                    if (uri.ToString().Contains("code="))
                    {
                        string code = HttpUtility.ParseQueryString(uri.Query)["code"];
                        using (WebClient webClient = new WebClient())
                        {
                            webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                            webClient.Encoding = Encoding.UTF8;
                            string value = webClient.UploadString(mockRole + "/common/oauth2/v2.0/token", "client_id=" + m_AdapterRole + "&code=" + code + "&redirect_uri=" + resolverRole + "&grant_type=authorization_code");
                            Dictionary<string, object> dictionary = new JavaScriptSerializer
                            {
                                MaxJsonLength = 2147483647
                            }.Deserialize<Dictionary<string, object>>(value);
                            dic.Add("access_token", dictionary["access_token"].ToString());
                            dic.Add("expires_in", dictionary["expires_in"].ToString());
                            dic.Add("refresh_token", dictionary["refresh_token"].ToString());
                        }
                        return true;
                    }
                    // An error redirect shows the service's description to the user when one is
                    // present; the callback still returns false.
                    if (uri.ToString().Contains("error_description="))
                    {
                        string text = HttpUtility.ParseQueryString(uri.Query)["error_description"];
                        if (!string.IsNullOrEmpty(text))
                        {
                            ContainerStrategy.ShowMessage("Error adding account: " + text, AuthenticationInterpreterListener.InitProducer(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        return false;
                    }
                    return false;
                }
                catch (WebException ex)
                {
                    // A failed code exchange logs the response body, and dic stays without tokens,
                    // so the login reports failure.
                    if (ex.Response != null)
                    {
                        using (Stream stream = ex.Response.GetResponseStream())
                        {
                            using (StreamReader streamReader = new StreamReader(stream))
                            {
                                string text2 = streamReader.ReadToEnd();
                                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Error adding account: " + text2);
                                Console.WriteLine(text2);
                            }
                        }
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            };
            // prompt=login makes the service ask for credentials even when a browser session
            // exists. The scopes come from m_InitializerRole.
            ContainerStrategy.PublishStatus(mockRole + "/common/oauth2/v2.0/authorize?client_id=" + m_AdapterRole + "&scope=" + m_InitializerRole + "&response_type=code&prompt=login&redirect_uri=" + resolverRole, str, 661, 780, onNavigate, false, Resources.favicononedrive);
            if (dic != null && dic.ContainsKey("access_token") && dic.ContainsKey("refresh_token"))
            {
                _CreatorRole = dic["access_token"];
                string value = dic["refresh_token"];
                // Replace strips a literal "expires_in=" prefix, if present, before the seconds
                // are parsed.
                int seconds = int.Parse(dic["expires_in"].Replace("expires_in=", ""));
                messageRole = DateTime.Now + new TimeSpan(0, 0, seconds);
                RevertMap().PublishServer("OneDriveForBusinessV2.AccessToken", AuthenticationInterpreterListener.ResolveSetter(_CreatorRole));
                RevertMap().PublishServer("OneDriveForBusinessV2.ExpireTime", messageRole);
                RevertMap().PublishServer("OneDriveForBusinessV2.RefreshToken", AuthenticationInterpreterListener.ResolveSetter(value));
                // The v2.0 base URL is fixed rather than discovered.
                _WriterRole = _CallbackRole + "/v1.0";
                return true;
            }
            return false;
        }

        /// <summary>
        /// Legacy interactive login with three network steps inside the callback. It first redeems
        /// the code for a token scoped to the discovery service. It then lists the user's services
        /// and keeps the endpoint and resource id of the v2.0 MyFiles entry. Finally it redeems the
        /// refresh token for that resource to get a token the endpoint accepts.
        /// </summary>
        private bool CreateOrder()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            Func<string, bool> onNavigate = delegate (string url)
            {
                try
                {
                    Uri uri = new Uri(url);
                    if (uri.ToString().Contains("code="))
                    {
                        string code = uri.Query.ToString().Replace("?code=", "");
                        using (WebClient webClient = new WebClient())
                        {
                            webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                            webClient.Encoding = Encoding.UTF8;
                            string value = webClient.UploadString(mockRole + "/common/oauth2/token", string.Concat(new string[]
                            {
                                "client_id=",
                                m_ProducerRole,
                                "&redirect_uri=",
                                HttpUtility.UrlEncode(_StatusRole),
                                "&code=",
                                code,
                                "&grant_type=authorization_code&resource=",
                                HttpUtility.UrlEncode("https://api.office.com/discovery/")
                            }));
                            Dictionary<string, object> dictionary = new JavaScriptSerializer
                            {
                                MaxJsonLength = 2147483647
                            }.Deserialize<Dictionary<string, object>>(value);
                            dic.Add("access_token", dictionary["access_token"].ToString());
                            dic.Add("expires_in", dictionary["expires_in"].ToString());
                            dic.Add("refresh_token", dictionary["refresh_token"].ToString());
                        }
                        using (WebClient webClient2 = new WebClient())
                        {
                            webClient2.Headers.Add("Authorization", "Bearer " + dic["access_token"]);
                            string text = webClient2.DownloadString("https://api.office.com/discovery/v2.0/me/services");
                            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer
                            {
                                MaxJsonLength = 2147483647
                            };
                            Dictionary<string, object> dictionary2 = javaScriptSerializer.Deserialize<Dictionary<string, object>>(text);
                            foreach (Dictionary<string, object> service in PublisherAnnotationRole.PrintOrder((ArrayList)dictionary2["value"]))
                            {
                                // Only a service with API version v2.0 and capability MyFiles
                                // supplies the endpoint. If none matches, the dic lookup below
                                // throws and the callback returns false.
                                if (service.ContainsKey("serviceApiVersion") && service["serviceApiVersion"].ToString() == "v2.0" && service.ContainsKey("capability") && service["capability"].ToString() == "MyFiles")
                                {
                                    dic.Add("serviceEndpointUri", service["serviceEndpointUri"].ToString());
                                    dic.Add("serviceResourceId", service["serviceResourceId"].ToString());
                                }
                            }
                            webClient2.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                            // Second exchange: the same refresh token, now requested for the
                            // discovered resource. Its tokens replace the discovery-scoped ones in
                            // dic.
                            text = webClient2.UploadString(mockRole + "/common/oauth2/token", string.Concat(new string[]
                            {
                                "client_id=",
                                m_ProducerRole,
                                "&redirect_uri=",
                                HttpUtility.UrlEncode(_StatusRole),
                                "&refresh_token=",
                                dic["refresh_token"],
                                "&grant_type=refresh_token&resource=",
                                HttpUtility.UrlEncode(dic["serviceResourceId"])
                            }));
                            dictionary2 = javaScriptSerializer.Deserialize<Dictionary<string, object>>(text);
                            dic["access_token"] = dictionary2["access_token"].ToString();
                            dic["expires_in"] = dictionary2["expires_in"].ToString();
                            dic["refresh_token"] = dictionary2["refresh_token"].ToString();
                        }
                        return true;
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            };
            ContainerStrategy.PublishStatus(string.Concat(new string[]
            {
                mockRole,
                "/common/oauth2/authorize?response_type=code&client_id=",
                m_ProducerRole,
                "&prompt=login&redirect_uri=",
                _StatusRole
            }), Name, 661, 599, onNavigate, false, Resources.favicononedrive);
            // All four values are required. A login that stopped after the first exchange leaves
            // the endpoint keys missing and fails here.
            if (dic != null && dic.ContainsKey("access_token") && dic.ContainsKey("refresh_token") && dic.ContainsKey("serviceEndpointUri") && dic.ContainsKey("serviceResourceId"))
            {
                _CreatorRole = dic["access_token"];
                string value = dic["refresh_token"];
                _WriterRole = dic["serviceEndpointUri"];
                processRole = dic["serviceResourceId"];
                int seconds = int.Parse(dic["expires_in"].Replace("expires_in=", ""));
                messageRole = DateTime.Now + new TimeSpan(0, 0, seconds);
                RevertMap().PublishServer("OneDriveForBusiness.AccessToken", AuthenticationInterpreterListener.ResolveSetter(_CreatorRole));
                RevertMap().PublishServer("OneDriveForBusiness.ExpireTime", messageRole);
                RevertMap().PublishServer("OneDriveForBusiness.RefreshToken", AuthenticationInterpreterListener.ResolveSetter(value));
                RevertMap().PublishServer("OneDriveForBusiness.serviceEndpointUri", _WriterRole);
                RevertMap().PublishServer("OneDriveForBusiness.serviceResourceId", processRole, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resolves each configured email to the drives listed under /users/{email}/drives, mapping
        /// each drive id to the owner's display name, or to the email when no owner name is given.
        /// Empty entries are skipped. An empty drive list, or any error for one address, is logged
        /// and the loop moves on to the next address.
        /// </summary>
        private Dictionary<string, string> FindOrder(List<string> reference)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            using (List<string>.Enumerator enumerator = reference.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string current = enumerator.Current;
                    try
                    {
                        if (!string.IsNullOrEmpty(current))
                        {
                            Dictionary<string, object> dictionary2 = InsertOrder("/users/" + current + "/drives", "", false);
                            if (dictionary2.Count != 0 && dictionary2.ContainsKey("value"))
                            {
                                ArrayList arrayList = (ArrayList)dictionary2["value"];
                                if (arrayList.Count == 0)
                                {
                                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, RevertMap().Name + " can not access " + current + " drive");
                                }
                                else
                                {
                                    IEnumerator enumerator2 = arrayList.GetEnumerator();
                                    {
                                        while (enumerator2.MoveNext())
                                        {
                                            Dictionary<string, object> dictionary3 = (Dictionary<string, object>)enumerator2.Current;
                                            string text = (string)dictionary3["id"];
                                            string text2 = current;
                                            if (dictionary3.ContainsKey("owner"))
                                            {
                                                Dictionary<string, object> dictionary4 = (Dictionary<string, object>)dictionary3["owner"];
                                                if (dictionary4.ContainsKey("user"))
                                                {
                                                    dictionary4 = (Dictionary<string, object>)dictionary4["user"];
                                                    if (dictionary4.ContainsKey("displayName"))
                                                    {
                                                        text2 = (string)dictionary4["displayName"];
                                                    }
                                                }
                                            }
                                            dictionary.Add(text, text2);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, RevertMap().Name + " can not access " + current + " drive");
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Collects the drives that hold items shared with the current user. For each sharedWithMe
        /// entry it takes the remote item's drive id and the display name from shared.owner, or
        /// from shared.sharedBy when no owner is present. Only the first entry per drive id is
        /// kept, and entries missing any of these fields are skipped. It returns null when the
        /// reply is empty or lacks value, and an empty dictionary when the request throws.
        /// </summary>
        private Dictionary<string, string> VerifyOrder()
        {
            Dictionary<string, string> result;
            Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
            try
            {
                Dictionary<string, object> dictionary = InsertOrder("/me/drive/sharedWithMe", "", false);
                if (dictionary.Count == 0 || !dictionary.ContainsKey("value"))
                {
                    result = null;
                }
                else
                {
                    IEnumerator enumerator = ((ArrayList)dictionary["value"]).GetEnumerator();
                    {
                        while (enumerator.MoveNext())
                        {
                            Dictionary<string, object> dictionary3 = (Dictionary<string, object>)enumerator.Current;
                            try
                            {
                                Dictionary<string, object> dictionary4 = (Dictionary<string, object>)dictionary3["remoteItem"];
                                string text = (string)((Dictionary<string, object>)dictionary4["parentReference"])["driveId"];
                                dictionary4 = (Dictionary<string, object>)dictionary4["shared"];
                                if (dictionary4.ContainsKey("owner"))
                                {
                                    dictionary4 = (Dictionary<string, object>)dictionary4["owner"];
                                }
                                else
                                {
                                    dictionary4 = (Dictionary<string, object>)dictionary4["sharedBy"];
                                }
                                dictionary4 = (Dictionary<string, object>)dictionary4["user"];
                                string text2 = (string)dictionary4["displayName"];
                                string text3 = (string)dictionary3["id"];
                                if (text2.Length > 0 && text.Length > 0 && !dictionary2.ContainsKey(text))
                                {
                                    dictionary2.Add(text, text2);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    result = dictionary2;
                }
            }
            catch
            {
                result = dictionary2;
            }
            return result;
        }

        /// <summary>
        /// Rebuilds the account's drive list in _ConsumerCode. The user's own root comes first;
        /// then, depending on settings, one entry per drive shared with the user and one root per
        /// drive of the configured users. If the own root does not refresh, it returns false and
        /// leaves an empty list. Any exception sets _ConsumerCode to null.
        /// </summary>
        public override bool ChangeBatchCreator()
        {
            bool result;
            try
            {
                // The limiter is recreated from the stored rate first, so every request made below
                // is paced by it.
                int num = (int)RevertMap().TestServer("OneDriveForBusiness.Rate", 10);
                SetOrder(new PolicyObserverSchema(num, TimeSpan.FromSeconds(2.0)));
                _ConsumerCode = new List<AccountTokenList>();
                // Updates quota and _CustomerRole so that the root entry below is named after the
                // account owner; its result is ignored.
                PopBatchCreator();
                ComparatorRole comparatorRole = new ComparatorRole("root", _CustomerRole, this, null, null);
                if (comparatorRole.Refresh())
                {
                    _ConsumerCode.Add(comparatorRole);
                    if (bool.Parse(RevertMap().FillServer("OneDriveForBusiness.ShowOthersDrives", "True")))
                    {
                        Dictionary<string, string> dictionary = VerifyOrder();
                        if (dictionary != null)
                        {
                            foreach (KeyValuePair<string, string> keyValuePair in dictionary)
                            {
                                // Shared drives are addressed by a /drives/{id} path and named
                                // after their owner. They are added even if their own Refresh
                                // fails.
                                ComparatorRole comparatorRole2 = new ComparatorRole("/drives/" + keyValuePair.Key, keyValuePair.Value, this, null, null);
                                comparatorRole2.Refresh();
                                _ConsumerCode.Add(comparatorRole2);
                            }
                        }
                    }
                    if (bool.Parse(RevertMap().FillServer("OneDriveForBusiness.ShowOthersRoots", "False")))
                    {
                        string[] emails = (string[])RevertMap().TestServer("OneDriveForBusiness.DrivesEmails", new string[0]);
                        foreach (KeyValuePair<string, string> keyValuePair2 in FindOrder(new List<string>(emails)))
                        {
                            // Other users' drives use the root path with the drive id passed
                            // separately and are added without a refresh.
                            ComparatorRole item = new ComparatorRole("root", keyValuePair2.Value, this, keyValuePair2.Key, null);
                            _ConsumerCode.Add(item);
                        }
                    }
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                _ConsumerCode = null;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Reads /me/drive for the quota's total and remaining bytes and for the owner's name and
        /// id. When the drive has no owner name it falls back to /me. It returns false on any error
        /// and keeps whatever fields were already set.
        /// </summary>
        public override bool PopBatchCreator()
        {
            bool result;
            try
            {
                Dictionary<string, object> dictionary = InsertOrder("/me/drive", "", false);
                Dictionary<string, object> dictionary2 = (Dictionary<string, object>)dictionary["quota"];
                Quota = long.Parse(dictionary2["total"].ToString());
                Available = long.Parse(dictionary2["remaining"].ToString());
                if (dictionary.ContainsKey("owner"))
                {
                    Dictionary<string, object> dictionary3 = (Dictionary<string, object>)dictionary["owner"];
                    if (dictionary3.ContainsKey("user"))
                    {
                        dictionary3 = (Dictionary<string, object>)dictionary3["user"];
                        if (dictionary3.ContainsKey("displayName"))
                        {
                            _CustomerRole = (string)dictionary3["displayName"];
                        }
                        if (dictionary3.ContainsKey("id"))
                        {
                            UserID = (string)dictionary3["id"];
                        }
                    }
                }
                if (string.IsNullOrEmpty(_CustomerRole))
                {
                    // Set before the /me call so that the name is not left empty if that call
                    // throws.
                    _CustomerRole = "OneDrive";
                    Dictionary<string, object> dictionary4 = InsertOrder("/me", "", false);
                    _CustomerRole = (string)dictionary4["displayName"];
                    UserID = (string)dictionary4["id"];
                }
                // /me can return no display name, so the default is applied again.
                if (string.IsNullOrEmpty(_CustomerRole))
                {
                    _CustomerRole = "OneDrive";
                }
            }
            catch (Exception)
            {
                return false;
            }
            result = true;
            return result;
        }

        /// <summary>
        /// Linear lookup of a drive entry by Id in the list ChangeBatchCreator built; returns null
        /// when none matches.
        /// </summary>
        internal virtual AccountTokenList CountBatchDescriptor(string v)
        {
            foreach (AccountTokenList accountTokenList in _ConsumerCode)
            {
                if (accountTokenList.Id == v)
                {
                    return accountTokenList;
                }
            }
            return null;
        }

        /// <summary>
        /// True when the list is empty or key is the first entry, which ChangeBatchCreator fills
        /// with the user's own root.
        /// </summary>
        internal bool DestroyOrder(AccountTokenList key)
        {
            return _ConsumerCode.Count == 0 || _ConsumerCode[0] == key;
        }

        /// <summary>
        /// Folder sizes are reported as off, the six listed features as on, and every other feature
        /// as unsupported.
        /// </summary>
        public override bool TestBatchCreator(CloudFeatures key)
        {
            switch (key)
            {
                case CloudFeatures.ShowSizeInFolders:
                    return false;
                case CloudFeatures.OpenFileInBrowser:
                case CloudFeatures.PlayVideo:
                case CloudFeatures.ContinueDownload:
                case CloudFeatures.ContinueUpload:
                case CloudFeatures.CreateSharedLink:
                case CloudFeatures.EditParameters:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs a Graph drive search and passes matching entries to s. It follows nextLink pages
        /// until no link remains or more than 300 accepted items are collected. Entries with a
        /// folder facet become ComparatorRole and all others become AuthenticationRole, and
        /// s.FillCallback decides which are kept. Any error ends the search quietly, and the items
        /// gathered so far are still delivered.
        /// </summary>
        public override void Search(TagObserverSchema s)
        {
            List<PrototypeCode> list = new List<PrototypeCode>();
            try
            {
                string text = "";
                Dictionary<string, object> dictionary;
                do
                {
                    if (text.Length == 0)
                    {
                        // Single quotes are doubled to escape them inside the OData string
                        // literal, and the text is then URL-encoded; a null search text becomes an
                        // empty one. O'Neil, for example, becomes O''Neil before encoding.
                        dictionary = InsertOrder("/me/drive/root/search(q='" + HttpUtility.UrlEncode((s.Text ?? "").Replace("'", "''")) + "')", "", false);
                    }
                    else
                    {
                        // Follow-up pages use the absolute nextLink directly, outside SelectOrder,
                        // so they get no limiter, lock or retries.
                        using (WebClient webClient = new WebClient())
                        {
                            webClient.Encoding = Encoding.UTF8;
                            webClient.Headers.Add("Authorization", "Bearer " + AccessToken);
                            string value = webClient.DownloadString(text);
                            dictionary = new JavaScriptSerializer
                            {
                                MaxJsonLength = 2147483647
                            }.Deserialize<Dictionary<string, object>>(value);
                        }
                    }
                    foreach (object obj in ((ArrayList)dictionary["value"]))
                    {
                        Dictionary<string, object> dictionary2 = (Dictionary<string, object>)obj;
                        if (dictionary2.ContainsKey("folder"))
                        {
                            ComparatorRole comparatorRole = new ComparatorRole(dictionary2, this);
                            if (s.FillCallback(comparatorRole, true))
                            {
                                list.Add(comparatorRole);
                            }
                        }
                        else
                        {
                            AuthenticationRole authenticationRole = new AuthenticationRole(dictionary2, this);
                            if (s.FillCallback(authenticationRole, true))
                            {
                                list.Add(authenticationRole);
                            }
                        }
                    }
                    // Once more than 300 items are accepted, the next link is not read and the
                    // loop condition ends paging.
                    if (list.Count <= 300)
                    {
                        text = "";
                        if (dictionary.ContainsKey("children@odata.nextLink") || dictionary.ContainsKey("@odata.nextLink"))
                        {
                            if (dictionary.ContainsKey("children@odata.nextLink"))
                            {
                                text = (dictionary["children@odata.nextLink"] as string);
                            }
                            else
                            {
                                text = (dictionary["@odata.nextLink"] as string);
                            }
                        }
                    }
                }
                while (!string.IsNullOrEmpty(text) && list.Count <= 300);
            }
            catch
            {
            }
            s.ViewCallback(list, true);
        }

        /// <summary>
        /// The menu always includes the "SHARE" entry and adds a ContainerUtilsInstance unless
        /// CallBatchDescriptor returns true.
        /// </summary>
        public override List<ParameterObserverWriter> SortBatchDescriptor()
        {
            if (this.CallBatchDescriptor())
            {
                StrategyAnnotationClass strategyAnnotationClass = new StrategyAnnotationClass();
                strategyAnnotationClass.CallMock(AuthenticationInterpreterListener.CheckSetter("SHARE") + "...");
                return new List<ParameterObserverWriter>
                {
                    strategyAnnotationClass
                };
            }
            StrategyAnnotationClass strategyAnnotationClass2 = new StrategyAnnotationClass();
            strategyAnnotationClass2.CallMock(AuthenticationInterpreterListener.CheckSetter("SHARE") + "...");
            return new List<ParameterObserverWriter>
            {
                strategyAnnotationClass2,
                new ContainerUtilsInstance()
            };
        }

        /// <summary>
        /// Lists a folder's permissions with a GET on its path plus /permissions. Each entry is
        /// wrapped in InfoAnnotationRole, and entries without an Id are dropped. Errors, including
        /// ident not being a ComparatorRole, are returned as a SerializerWrapperItem carrying the
        /// message instead of being thrown.
        /// </summary>
        public override ServerModelConsumer UpdateBatchDescriptor(PrototypeCode ident)
        {
            try
            {
                string text = NewOrder((ident as ComparatorRole).ExcludeGlobal() + "/permissions", "", false);
                ArrayList arrayList = (ArrayList)new JavaScriptSerializer
                {
                    MaxJsonLength = 2147483647
                }.Deserialize<Dictionary<string, object>>(text)["value"];
                List<GetterPredicate> list = new List<GetterPredicate>();
                foreach (object obj in arrayList)
                {
                    InfoAnnotationRole infoAnnotationRole = new InfoAnnotationRole((Dictionary<string, object>)obj);
                    if (infoAnnotationRole.Id != null)
                    {
                        list.Add(infoAnnotationRole);
                    }
                }
                ParserPredicate parserPredicate = new ParserPredicate();
                parserPredicate.StartMock(list);
                return parserPredicate;
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Changes one permission's role by sending a PATCH with {"roles": [comp]} to the item's
        /// permissions/{id} path. Success returns an empty ParserPredicate.
        /// </summary>
        public override ServerModelConsumer AddBatchDescriptor(PrototypeCode spec, GetterPredicate pred, string comp)
        {
            try
            {
                CloneOrder((spec as ComparatorRole).ExcludeGlobal() + "/permissions/" + pred.Id, "{\"roles\": [\"" + comp + "\"]}", "PATCH", false);
                return new ParserPredicate();
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Invites one email address with role state through a POST to the item's invite path. The
        /// request requires sign-in, sends an invitation and has an empty message.
        /// </summary>
        public override ServerModelConsumer FlushBatchDescriptor(PrototypeCode last, string col, string state)
        {
            try
            {
                string cfg = string.Concat(new string[]
                {
                    "{\"recipients\": [ { \"email\": \"",
                    col,
                    "\" }], \"message\": \"\", \"requireSignIn\": true, \"sendInvitation\": true, \"roles\": [ \"",
                    state,
                    "\" ] }"
                });
                CloneOrder((last as ComparatorRole).ExcludeGlobal() + "/invite", cfg, "POST", false);
                return new ParserPredicate();
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }

        /// <summary>
        /// Removes one permission with DELETE. The empty string goes out as the request body,
        /// because SelectOrder uploads a body for every method other than GET.
        /// </summary>
        public override ServerModelConsumer AssetBatchDescriptor(PrototypeCode task, GetterPredicate second)
        {
            try
            {
                CloneOrder((task as ComparatorRole).ExcludeGlobal() + "/permissions/" + second.Id, "", "DELETE", false);
                return new ParserPredicate();
            }
            catch (Exception ex)
            {
                return new SerializerWrapperItem(ex.Message);
            }
        }
    }
}
