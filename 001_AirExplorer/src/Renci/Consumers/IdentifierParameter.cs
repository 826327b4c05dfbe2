/*
 * Connects the application to a Dropbox account through the Dropbox HTTP API v2, covering sign-in,
 * account and quota lookup, file search and folder sharing. Sign-in tries three sources in turn:
 * the stored access token, the stored refresh token, and finally a browser authorization-code flow
 * with PKCE. Tokens, their expiry and the refresh token are written back into the account settings
 * object that RevertMap returns. Each API call except the account and quota lookups goes through
 * AssetComposer. It holds the instance lock, reads the AccessToken property (which renews the
 * token when it is close to expiry) and retries on 401, 429, 500 and timeouts. ChangeBatchCreator
 * rebuilds the list of root folders and the namespace map that RemoveContainer reads, so it must
 * run before either is used.
 */
using AirExplorer.Lists;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Renci.Writers;
using AirExplorer.Classes;
using AirExplorer.Dictionaries;
using AirExplorer.Licensing;
using AirExplorer.Items;
using Renci.Schemes;
using Renci.Instances;
using AirExplorer.Annotations;
using AirExplorer.Roles;
using Renci.Consumers;
using AirExplorer.Composer;
using AirExplorer.Listeners;

namespace Renci.Consumers
{
    class IdentifierParameter : MappingCode
    {
        /// <summary>
        /// OAuth client id, sent as client_id in the authorize URL and in both token requests.
        /// </summary>
        internal static string m_PredicateParameter = "YOUR_DROPBOX_APP_KEY";
        /// <summary>
        /// Redirect URI given to the authorize and code-exchange requests; the two values must
        /// match for the exchange to succeed, and its port equals _TemplateParameter.
        /// </summary>
        internal static string codeParameter = @"http://127.0.0.1:35831/";
        /// <summary>
        /// Port handed to ContainerStrategy.TestStatus together with the authorize URL; it is the
        /// same port that appears in codeParameter.
        /// </summary>
        internal static int _TemplateParameter = 35831;

        /// <summary>
        /// Current access token. It is filled from settings, from a refresh or from a browser
        /// sign-in, and cleared by AssetComposer on a 401.
        /// </summary>
        private string m_ObjectParameter;
        /// <summary>
        /// Looks up the namespace schema that ChangeBatchCreator registered, using "" for a null or
        /// empty id. The Dictionary indexer throws KeyNotFoundException for an id that was never
        /// added.
        /// </summary>
        public CallbackObserverSchema RemoveContainer(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return methodParameter[""];
            }else
            return methodParameter[value];
        }

        /// <summary>
        /// Account display name read by PopBatchCreator; it is used as the account name and as the
        /// name of the single root folder when no team namespace applies.
        /// </summary>
        private string _ParamsParameter;
        /// <summary>
        /// Local time at which m_ObjectParameter expires. MinValue means unknown, and MaxValue is
        /// the default when settings hold no expiry.
        /// </summary>
        internal System.DateTime m_SchemaParameter;
        /// <summary>
        /// Returns a token that stays usable for at least 60 to 204 more seconds. If it is not, the
        /// property re-runs CustomizeBatchCreator with iscust left at true, which can open a
        /// browser sign-in.
        /// </summary>
        internal string AccessToken
        {
            get
            {
                // The same lock is taken by CountContainer and AssetComposer; because the lock is
                // reentrant, AssetComposer can read this property while it already holds the lock.
                lock(this) {
                // check if the token is not expired, keeping a margin of one to a few minutes.
                int c = new Random().Next(145) + 60;// pick random number to minimize the chance for the treads to refresh the token.
                // Example: the token expires in 100 s and c is 150, so 100 - 150 is below zero,
                // the check fails and the token is renewed even though it has not expired yet.
                if (m_ObjectParameter.Length > 0 && m_SchemaParameter != System.DateTime.MinValue && m_SchemaParameter - new TimeSpan(0, 0, c) > System.DateTime.Now)
                    return m_ObjectParameter;

                    // Expired, get a new token
                    CustomizeBatchCreator(RevertMap());
                // Returns whatever CustomizeBatchCreator left in the field, which can still be the
                // old or an empty token if every renewal path failed.
                return m_ObjectParameter;
                }
            }
        }

        /// <summary>
        /// Refresh token read from settings as "DropBox.RefreshToken"; RevertContainer sends it to
        /// the token endpoint.
        /// </summary>
        internal string _StrategyParameter;
        /// <summary>
        /// Maps a namespace id to its schema object. With no team namespace there is one entry
        /// keyed "".
        /// </summary>
        private Dictionary<string, Renci.Schemes.CallbackObserverSchema> methodParameter;

        /// <summary>
        /// Sets the provider name, its icons, a PolicyObserverSchema built from 6 and two seconds,
        /// and both the personal and business cloud types.
        /// </summary>
        public IdentifierParameter()
        {
            this.Name = "DropBox";
            this.TestMap(CloudDropBox.Properties.Resources.favicondropbox);
            this.DeleteMap(CloudDropBox.Properties.Resources._32_Dropbo);
            this.GetMap(CloudDropBox.Properties.Resources.favicon_48_Dropbox);
            this.IncludeComposer(new Renci.Schemes.PolicyObserverSchema(6, TimeSpan.FromSeconds(2)));
            methodParameter = new Dictionary<string, Renci.Schemes.CallbackObserverSchema>();
            this.ComputeMap(CloudTypes.Personal | CloudTypes.Business);

        }

        /// <summary>
        /// Shows the batch-upload options dialog with the current "DropBox.EnableBatchUploads"
        /// value (default "True"). The value is written back only when the dialog returns OK.
        /// </summary>
        public override void InitBatchCreator(SerializerPredicate last)
        {
            using (WatcherObserverWriter cs = new WatcherObserverWriter(bool.Parse(last.FillServer("DropBox.EnableBatchUploads", "True"))))
            {
                if (cs.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    last.PublishServer("DropBox.EnableBatchUploads", cs.SetBroadcaster().ToString(), false);
                }
            }
        }

        /// <summary>
        /// Exposes the same batch-upload setting as a single Boolean parameter named
        /// ENABLEBATCHUPLOADS with default "True".
        /// </summary>
        internal override List<ResolverModelConsumer> PostBatchCreator(SerializerPredicate instance)
        {
            return new List<ResolverModelConsumer>
			{
				new ResolverModelConsumer(ResolverModelConsumer.ParameterKind.Boolean, "ENABLEBATCHUPLOADS", "DropBox.EnableBatchUploads", "True", instance, null)
			};
        }

        /// <summary>
        /// Policy object created in the constructor and returned by CallComposer.
        /// </summary>
        private Renci.Schemes.PolicyObserverSchema collectionParameter;

        [System.Runtime.CompilerServices.SpecialName]
        internal Renci.Schemes.PolicyObserverSchema CallComposer()
        {
            return this.collectionParameter;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void IncludeComposer(Renci.Schemes.PolicyObserverSchema def)
        {
            this.collectionParameter = def;
        }

        /// <summary>
        /// Decides whether the caller should hold back: it returns true only when batch uploads are
        /// enabled and the call is part of a burst. A call joins a burst when it comes less than 4
        /// s after the previous call. Trace with calls one second apart: the 1st resets the counter
        /// to 1 and returns false, the 2nd to 4th return false while the counter climbs to 4, and
        /// the 5th returns true.
        /// </summary>
        internal bool CountContainer()
        {
            lock (this)
            {
                // The setting is read again on every call, so a change made through
                // InitBatchCreator takes effect at once.
                var x = bool.Parse(RevertMap().FillServer("DropBox.EnableBatchUploads", "True"));
                if (x)
                {
                    bool v;
                    // we need to slow down our requests as dropbox can't handle it as they have low request limits: https://dropbox.tech/developers/increasing-api-limits
                    if (System.DateTime.Now - m_RequestParameter < new TimeSpan(0, 0, 4))
                    {
                        if (systemParameter > 3)
                        {
                            v = true;
                        }
                        else
                        {
                            v = false;
                        }

                        systemParameter++;
                    }
                    else
                    {
                        systemParameter = 1;
                        v = false;
                    }
                    // The gap is measured from the previous call, not from the start of the burst,
                    // so steady calls under 4 s apart keep the counter growing.
                    m_RequestParameter = System.DateTime.Now;
                    return v;
                }
                else
                {
                    return false;
                }
            }

        }


        /// <summary>
        /// Returns the list it is given, unchanged.
        /// </summary>
        internal static ArrayList ResolveContainer(ArrayList init)
        {
            return init;
        }

        /// <summary>
        /// Time of the previous CountContainer call; MinValue makes the first call start a new
        /// burst.
        /// </summary>
        private System.DateTime m_RequestParameter = System.DateTime.MinValue;
        /// <summary>
        /// Number of calls in the current burst, as counted by CountContainer.
        /// </summary>
        private long systemParameter;
        /// <summary>
        /// Creates a new account: it signs in interactively, then loads the account details. It
        /// returns the settings object named after the display name, or null when sign-in fails.
        /// </summary>
        public override SerializerPredicate DisableBatchCreator()
        {
            SerializerPredicate f = new SerializerPredicate(); this.RateList(f);

            this.RevertMap().Provider = "DropBox";
            // The ServerModelConsumer result is used directly as a condition here, so a failed
            // sign-in sends this method to the null return.
            if (this.CustomizeBatchCreator(this.RevertMap()))
            {
                // Its bool result is not checked, so the name below can be null if the account
                // request failed.
                this.PopBatchCreator();

                this.RevertMap().Name = _ParamsParameter;

                return this.RevertMap();
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Exchanges the refresh token for a new access token and stores the token, its expiry and
        /// the refresh token in settings. Any failure, including a missing JSON key, returns false.
        /// </summary>
        private bool RevertContainer()
        {
            try
            {
                // get the access token
                using (WebClient cs = new WebClient())
                {
                    cs.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    cs.Encoding = Encoding.UTF8;
                    // The client id goes into the body unencoded while the refresh token is
                    // URL-encoded.
                    string h = cs.UploadString("https://api.dropboxapi.com/oauth2/token", "client_id=" + m_PredicateParameter + "&refresh_token=" + HttpUtility.UrlEncode(_StrategyParameter) + "&grant_type=refresh_token");

                    JavaScriptSerializer ret = new JavaScriptSerializer();
                    ret.MaxJsonLength = System.Int32.MaxValue;
                    Dictionary<string, object> t = ret.Deserialize<Dictionary<string, object>>(h);
                    m_ObjectParameter = t["access_token"].ToString();
                    // Keeps the current refresh token unless the response includes a new one, so
                    // the stored value is never lost on a refresh.
                    string q = _StrategyParameter;
                    if (t.ContainsKey("refresh_token"))
                        q = t["refresh_token"].ToString();
                    int def = int.Parse(t["expires_in"].ToString());
                    // expires_in is in seconds; for example 14400 gives an expiry four hours from
                    // now.
                    m_SchemaParameter = System.DateTime.Now + new TimeSpan(0, 0, def);

                    this.RevertMap().PublishServer("DropBox.AccessTokenEnc", AuthenticationInterpreterListener.ResolveSetter(m_ObjectParameter), false);
                    this.RevertMap().PublishServer("DropBox.ExpireTime", m_SchemaParameter, false);

                    this.RevertMap().PublishServer("DropBox.RefreshToken", AuthenticationInterpreterListener.ResolveSetter(q), true);

                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tokens are tried in order: the stored access token, then the refresh token, then an
        /// interactive browser sign-in. The browser step runs only when iscust is true. Otherwise a
        /// SessionExpiredError is returned without prompting.
        /// </summary>
        public override ServerModelConsumer CustomizeBatchCreator(SerializerPredicate first, bool iscust = true)
        {
            bool e = true;
            this.RateList(first);

            m_ObjectParameter = AuthenticationInterpreterListener.CountSetter(first.FillServer("DropBox.AccessTokenEnc", ""));
            // When no expiry is stored, the default MaxValue makes any non-empty stored token
            // count as valid.
            m_SchemaParameter = (System.DateTime)first.TestServer("DropBox.ExpireTime", System.DateTime.MaxValue);
            // use the stored token while it is valid
            if (m_ObjectParameter.Length > 0 && m_SchemaParameter > System.DateTime.Now)
            {
                return true;
            }

            // use refresh token if available
            _StrategyParameter = AuthenticationInterpreterListener.CountSetter(first.FillServer("DropBox.RefreshToken", ""));
            if (_StrategyParameter.Length > 0)
            {
                try
                {
                    if (this.RevertContainer())
                        return true;
                }
                catch { /* ignore and try to reauthenticate */ }
            }

            // When iscust is false, the method never prompts and reports an expired session
            // instead.
            if (iscust)
            {
                // new token
                MethodInvoker d = delegate
                {
                    e = this.RateComposer();

                };
                AuthenticationInterpreterListener.RemoveSetter(d);

                return e;
            }
            else
            {
                return new SessionExpiredError();
            }
        }

        /// <summary>
        /// Helper for the auth process for local client
        /// </summary>
        /// <returns></returns>
        private bool RateComposer()
        {
            string redirectUri = codeParameter;

            // Generates state and PKCE values.
            var randomNumberGenerator = RandomNumberGenerator.Create();
            // 32 random bytes give a 44-character Base64 string with one '='. Trimming that and
            // switching to the URL-safe alphabet leaves a 43-character code verifier.
            var codeVerifierBytes = new byte[32];
            randomNumberGenerator.GetBytes(codeVerifierBytes);

            string c1 = Convert.ToBase64String(codeVerifierBytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var codeChallengeHash = Encoding.UTF8.GetBytes(c1);
            string c2;
            using (SHA256 computeHash = SHA256.Create())
            {
                // The S256 challenge is the Base64url SHA-256 of the verifier's ASCII bytes, with
                // padding trimmed. The server checks it against c1, which is sent during the code
                // exchange.
                c2 = Convert.ToBase64String(computeHash.ComputeHash(codeChallengeHash)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
            Dictionary<string, string> getterParameter = new Dictionary<string, string>();
            var stateBytes = new byte[16];
            randomNumberGenerator.GetBytes(stateBytes);
                // 16 random bytes give a 22-character state value once the "==" padding is
                // trimmed. fx rejects any callback whose state differs from it.
                string f = Convert.ToBase64String(stateBytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

            // Returns true only when the URL holds both code and state, the state matches f, and
            // the token exchange succeeds; any exception is turned into false. Its result goes
            // back to TestStatus.
            Func<string, bool> fx = delegate (string e)
            {

                try
                {
                    if (e.Contains("code=") && e.Contains("state="))
                    {
                        Uri uri1 = new Uri(e);
                        NameValueCollection ht = HttpUtility.ParseQueryString(uri1.Query);
                        string cpc = ht["code"];
                        if (ht["state"] != f)
                        {
                            return false;
                        }

                        // get the access token
                        using (WebClient cs = new WebClient())
                        {
                            cs.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                            cs.Encoding = Encoding.UTF8;
                            string ty = cs.UploadString("https://api.dropboxapi.com/oauth2/token", "code=" + cpc + "&client_id=" + m_PredicateParameter + "&redirect_uri=" + HttpUtility.UrlEncode(codeParameter) + "&grant_type=authorization_code&code_verifier=" + c1);

                            JavaScriptSerializer d = new JavaScriptSerializer();
                            d.MaxJsonLength = System.Int32.MaxValue;
                            Dictionary<string, object> sf = d.Deserialize<Dictionary<string, object>>(ty);
                            getterParameter.Add("access_token", sf["access_token"].ToString());
                            getterParameter.Add("expires_in", sf["expires_in"].ToString());
                            // refresh_token is required here; if it is missing an exception is
                            // thrown, fx returns false and nothing after the first Add is used.
                            getterParameter.Add("refresh_token", sf["refresh_token"].ToString());
                        }

                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
                catch { return false; }
            };
            // The title is the provider name, plus " - " and the account's display name when one
            // is set.
            string appName = this.Name + (!string.IsNullOrEmpty(RevertMap().DisplayName) ? " - " + RevertMap().DisplayName : "");
            ContainerStrategy.TestStatus("https://www.dropbox.com/oauth2/authorize?client_id=" + m_PredicateParameter + "&state=" + f + "&response_type=code&force_reauthentication=true&redirect_uri=" + HttpUtility.UrlEncode(redirectUri) + "&token_access_type=offline&code_challenge_method=S256&code_challenge=" + c2, _TemplateParameter, appName, fx, false, CloudDropBox.Properties.Resources.favicondropbox1);

            if (getterParameter != null && getterParameter.ContainsKey("access_token"))
            {
                m_ObjectParameter = getterParameter["access_token"];
                string t1 = getterParameter["refresh_token"];
                // Any "expires_in=" prefix is removed before the value is parsed; the value is
                // then a number of seconds.
                int ee = int.Parse(getterParameter["expires_in"].Replace("expires_in=", ""));
                m_SchemaParameter = System.DateTime.Now + new TimeSpan(0, 0, ee);

                this.RevertMap().PublishServer("DropBox.AccessTokenEnc", AuthenticationInterpreterListener.ResolveSetter(m_ObjectParameter), false);
                this.RevertMap().PublishServer("DropBox.ExpireTime", m_SchemaParameter, false);
                this.RevertMap().PublishServer("DropBox.RefreshToken", AuthenticationInterpreterListener.ResolveSetter(t1), false);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// The root_info object from get_current_account. It is cached once by PopBatchCreator and
        /// read by ConcatComposer and ChangeBatchCreator.
        /// </summary>
        private Dictionary<string, object> _RefParameter;
        /// <summary>
        /// Returns true when the account's root namespace differs from its home namespace, which
        /// ChangeBatchCreator treats as a team space to list next to the home space.
        /// </summary>
        private bool ConcatComposer()
        {
            if (!_RefParameter.ContainsKey("root_namespace_id") || !_RefParameter.ContainsKey("home_path"))
                return false;

            var homeNS = _RefParameter["home_namespace_id"] as string;
            var rootNS = _RefParameter["root_namespace_id"] as string;

            // if rootNS == homeNS, this team isn't on a enterprise admin mode where it can act on another ns 
            // https://www.dropboxforum.com/t5/Using-the-API/Listing-files-the-dream-and-the-shattered-reality/m-p/246768#M6183
            return homeNS != rootNS;
        }

        /// <summary>
        /// Asks for the team_shared_dropbox and distinct_member_home feature values. It returns
        /// true only when team_shared_dropbox is reported and disabled, and false when it is
        /// enabled or absent.
        /// </summary>
        private bool PushComposer()
        {
            string io = "{\"features\":[{\".tag\":\"team_shared_dropbox\"},{\".tag\":\"distinct_member_home\"}]}";
            string a = AssetComposer("users/features/get_values", "POST", io, "");
            JavaScriptSerializer cs = new JavaScriptSerializer();
            cs.MaxJsonLength = System.Int32.MaxValue;
            Dictionary<string, object> ok = cs.Deserialize<Dictionary<string, object>>(a);
            ArrayList up = (ArrayList)ok["values"];
            foreach (Dictionary<string, object> values in up)
            {
                string type = values[".tag"] as string;
                if (type == "team_shared_dropbox")
                {
                    Dictionary<string, object> dic = values["team_shared_dropbox"] as Dictionary<string, object>;
                    bool enabled = (bool)dic["enabled"];

                    if (enabled)
                        return false;
                    else
                        return true;
                }
            }

            return false;
        }

        //"""Update Configuration section of the app when an account is changed"""
        public override bool ChangeBatchCreator()
        {
            // Rebuilds _ConsumerCode and methodParameter from scratch. Afterwards,
            // PrepareComposer, Search and RemoveContainer see only the new roots.
            try
            {
                _ConsumerCode = new List<AccountTokenList>();
                methodParameter.Clear();
                // Refreshes the display name and root_info before the namespaces are read.
                this.PopBatchCreator();

                var asNS = this.ConcatComposer();

                var asteamNamespace = false;
                // In admin mode both the home space and the team space are listed.
                if (_RefParameter != null && _RefParameter.ContainsKey("root_namespace_id") && asNS)
                {
                    var homePath = (_RefParameter["home_path"] as string).Replace("/", "");
                    var homeNS = _RefParameter["home_namespace_id"] as string;
                    var rootNS = _RefParameter["root_namespace_id"] as string;

                    // In team mode there are two roots. The home root is named after home_path
                    // with every "/" removed and uses the home namespace; the second root is named
                    // "team" and uses the root namespace.
                    ImporterUtilsInstance team = new ImporterUtilsInstance("", homePath, this, homeNS);
                    ImporterUtilsInstance myDropbox = new ImporterUtilsInstance("", "team", this, rootNS);
                    team.Refresh();

                    myDropbox.Refresh();


                    _ConsumerCode.Add(team);


                    _ConsumerCode.Add(myDropbox);

                    // Both namespace ids become keys, so the two ids must differ, and
                    // ConcatComposer ensures that.
                    methodParameter.Add(homeNS, new CallbackObserverSchema(this, homeNS));
                    methodParameter.Add(rootNS, new CallbackObserverSchema(this, rootNS));
                    asteamNamespace = true;
                }
                // need refresh to get the ns info.
                if (!asteamNamespace)
                {
                    // Without a team namespace there is one root, named after the display name,
                    // with no namespace header. If it fails to refresh, the method returns false
                    // and leaves the lists empty.
                    ImporterUtilsInstance root = new ImporterUtilsInstance("", _ParamsParameter, this, null);
                    if (!root.Refresh())
                        return false;
                    _ConsumerCode.Add(root);
                    methodParameter.Add("", new CallbackObserverSchema(this, ""));
                }

                return true;
            }
            catch (Exception k)
            {
                // On any exception the root list becomes null, so later callers that loop over it
                // will fail until a rebuild succeeds.
                _ConsumerCode = null;
                return false;
            }
        }

        /// <summary>
        /// Loads the account's email, display name and storage figures with two calls that use the
        /// current access token. Any failure returns false, which can leave some values updated and
        /// others not.
        /// </summary>
        public override bool PopBatchCreator()
        {
            using (WebClient sf = new WebClient())
            {
                string c = "";

                try
                {
                    sf.Headers.Add("Authorization", "Bearer " + AccessToken);
                    // Get user Email
                    c = sf.UploadString("https://api.dropbox.com/2/users/get_current_account", "");
                    JavaScriptSerializer cs = new JavaScriptSerializer();
                    cs.MaxJsonLength = System.Int32.MaxValue;
                    Dictionary<string, object> pk = cs.Deserialize<Dictionary<string, object>>(c);

                    // root_info is stored only the first time, so later calls keep the namespaces
                    // that were first seen.
                    if (_RefParameter == null && pk.ContainsKey("root_info"))
                        _RefParameter = pk["root_info"] as Dictionary<string, object>;

                    if (pk.ContainsKey("email"))
                        RevertMap().PublishServer("UserID", (string)pk["email"], false);

                    // Get Display name
                    pk = pk["name"] as Dictionary<string, object>;
                    _ParamsParameter = (string)pk["display_name"];

                    // get disk space
                    sf.Headers.Clear();
                    // The headers are cleared and the token is fetched again, since AccessToken
                    // may have renewed it between the two calls.
                    sf.Headers.Add("Authorization", "Bearer " + AccessToken);

                    c = sf.UploadString("https://api.dropboxapi.com/2/users/get_space_usage", "");
                    Dictionary<string, object> e = cs.Deserialize<Dictionary<string, object>>(c);
                    long d = long.Parse(e["used"].ToString());
                    e = e["allocation"] as Dictionary<string, object>;
                    Quota = long.Parse(e["allocated"].ToString());
                    // Example: allocated 2,000,000 and used 1,500,000 give Available 500,000; if
                    // used is larger than allocated, Available is set to 0.
                    Available = Quota - d;
                    if (Available < 0)
                        Available = 0;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Finds the root whose Id equals init and whose namespace (WriteContainer) equals map, or
        /// returns null.
        /// </summary>
        internal AccountTokenList PrepareComposer(string init, string map)
        {
            foreach (AccountTokenList cs in this._ConsumerCode)
            {
                if (cs.Id == init && (cs as ImporterUtilsInstance).WriteContainer() == map)
                {
                    return cs;
                }
            }
            return null;
        }

        /// <summary>
        /// The only content hash type this provider reports.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public override List<CloudClient.Model.HashEnum> NewBatchCreator()
        {
            return new List<CloudClient.Model.HashEnum> { CloudClient.Model.HashEnum.SHADROPBOX };
        }

        /// <summary>
        /// Reports the optional features this provider supports: playback, resumed transfers,
        /// shared links and editing parameters are on, and opening in a browser, folder sizes and
        /// any unlisted feature are off.
        /// </summary>
        public override bool TestBatchCreator(CloudClient.Model.CloudFeatures key)
        {
            switch (key)
            {
                case CloudClient.Model.CloudFeatures.OpenFileInBrowser:
                case CloudClient.Model.CloudFeatures.ShowSizeInFolders:
                    return false;
                case CloudClient.Model.CloudFeatures.PlayVideo:
                case CloudClient.Model.CloudFeatures.ContinueDownload:
                case CloudClient.Model.CloudFeatures.ContinueUpload:
                case CloudClient.Model.CloudFeatures.CreateSharedLink:
                case CloudClient.Model.CloudFeatures.EditParameters:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Runs one filename search per root in that root's namespace, following result cursors,
        /// and passes all matches to s.ViewCallback once at the end. An error in one root skips
        /// that root only.
        /// </summary>
        public override void Search(TagObserverSchema s)
        {
            // we can't use custom search as it will only search files within the passed folder
            // https://www.dropboxforum.com/t5/Dropbox-API-Support-Feedback/properly-list-directory-tree-similar-to-find-command-for-Dropbox/m-p/166411#M4374
            // https://www.dropboxforum.com/t5/Dropbox-API-Support-Feedback/Search-API-v2-only-returns-initial-directory-resources/m-p/557216#M19977
            List<PrototypeCode> Prototypes = new List<PrototypeCode>();
            // _ConsumerCode must already be built by ChangeBatchCreator.
            foreach (AccountTokenList ct in _ConsumerCode)
            {
                var d = (ct as ImporterUtilsInstance).WriteContainer();

                try
                {
                    string p = "";
                    string ext = "";
                    if (s.ComputeCallback() != TagObserverSchema.TypeRanges.All && s.ComputeCallback() != TagObserverSchema.TypeRanges.Folder)
                    {
                        // Example: ".jpg.png" loses its first character to become "jpg.png", and
                        // the dots turn into separators, giving file_extensions ["jpg", "png"].
                        ext = s.TestCallback().Substring(1);
                        ext = ",\"file_extensions\": [\"" + ext.Replace(".", "\", \"") + "\"]";
                    }

                    // Files per page https://www.dropboxforum.com/t5/Dropbox-API-Support-Feedback/Paginated-results-from-list-folder-v2/m-p/232554#M3713
                    // it appears that 1000 is the max value and dropbox sometimes provides a wrong value for the has_more property
                    var po = "{\r\n    \"query\": " + QueryComposer(s.Text) + ",\r\n    \"options\": {\r\n        \"max_results\": 1000,\r\n        \"file_status\": \"active\",\r\n        \"filename_only\": true" + ext + "}}";
                    string rs = "files/search_v2";

                    // Check if we need to get the next result as we are limited at 1000 files
                    while (true)
                    {
                        string json = AssetComposer(rs, "POST", po, d);
                        JavaScriptSerializer cs = new JavaScriptSerializer();
                        cs.MaxJsonLength = System.Int32.MaxValue;
                        Dictionary<string, object> pk = cs.Deserialize<Dictionary<string, object>>(json);

                        ArrayList entriesArray = (ArrayList)pk["matches"];

                        try
                        {
                            foreach (Dictionary<string, object> match in entriesArray)
                            {
                                var entriItem = match["metadata"] as Dictionary<string, object>;
                                // Each match nests the item under metadata.metadata; the inner
                                // object's ".tag" tells a folder from a file.
                                entriItem = entriItem["metadata"] as Dictionary<string, object>;

                                string type = (string)entriItem[".tag"];
                                if (type == "folder")
                                {
                                    ImporterUtilsInstance folder = new ImporterUtilsInstance(entriItem, this, d);
                                    // s.FillCallback filters each item, so only the entries it
                                    // accepts are collected.
                                    if (s.FillCallback(folder, true))
                                        Prototypes.Add(folder);
                                }
                                else
                                {
                                    TaskTokenList file = new TaskTokenList(entriItem, this, d);
                                    if (s.FillCallback(file, true))
                                        Prototypes.Add(file);
                                }
                            }
                        }
                        catch { }

                        bool hasMore = pk.ContainsKey("has_more") ? (bool)pk["has_more"] : false;
                        if (hasMore && pk.ContainsKey("cursor")) p = pk["cursor"] as string; else p = "";
                        // The count covers every root searched so far, so once it passes 990 each
                        // later root makes just one request.
                        if (Prototypes.Count > 990) break;
                        if (p.Length <= 0) break;
                        // Later pages send only the cursor, to the continue endpoint.
                        po = "{\"cursor\": \"" + p + "\"}";
                        rs = "files/search/continue_v2";
                    }
                }
                catch { }
            }
            s.ViewCallback(Prototypes, true);
        }

        /// <summary>
        /// Joins two path parts with exactly one "/" between them. Examples: ("/a", "b") gives
        /// "/a/b", ("/a/", "/b") gives "/a/b", and ("", "special:sent") gives "/special:sent"; an
        /// empty connection returns spec unchanged.
        /// </summary>
        internal static string LoginComposer(string spec, string connection)
        {
            if (connection.Length == 0)
                return spec;

            if (spec.Length == 0)
            {
                // special path like "special:sent"
                if (!connection.StartsWith("/"))
                    return "/" + connection;
                else
                    return connection;
            }

            char ch = spec[spec.Length - 1];
            char ch2 = connection[0];

            // "fix" the typical problem - duplicate "/" and also, when sate is "/", apply the path
            if (ch == '/' && ch2 == '/')
                return spec + connection.Substring(1);

            if (ch != '/' && ch2 != '/')
                return spec + '/' + connection;

            return spec + connection;
        }

        // escapes the text as a JSON string literal
        public static string QueryComposer(string asset)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\"");
            foreach (char c in asset)
            {
                switch (c)
                {
                    case '\t':
                        sb.Append("\\t");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '"':
                        sb.Append("\\\"");
                        break;
                    default:
                        if (c >= ' ' && c <= 127)
                            sb.Append(c);
                        else
                            sb.AppendFormat(@"\u{0:X04}", (int)c);
                        break;
                }
            }
            sb.Append("\"");

            return sb.ToString();
        }

        /// <summary>
        /// Adds the Dropbox-API-Path-Root header that points a request at a namespace; nothing is
        /// added for a null or empty id.
        /// </summary>
        internal static void RestartComposer(WebClient last, string visitor)
        {
            if (!string.IsNullOrEmpty(visitor))
                last.Headers.Add("Dropbox-API-Path-Root", "{\".tag\": \"namespace_id\", \"namespace_id\": \"" + visitor + "\"}");
        }

        /// <summary>
        /// Sends one API v2 request and returns the response body. var1 is the endpoint path, vis
        /// is "GET" or another method, helper is the JSON body, and cust2 is an optional namespace
        /// id.
        /// </summary>
        internal string AssetComposer(string var1, string vis, string helper, string cust2)
        {
            // The whole call, including any sleeps between retries, runs under the instance lock,
            // so requests from one account run one at a time.
            lock(this) {
            bool flag = false;
            // pause goes up by one for each retried failure, and any failure that comes once pause
            // is above 6 is rethrown. That gives at most 7 attempts: the 7th failure arrives with
            // pause at 7.
            int pause = 1;

            // DropBox's TokenBucket allows 30 (seems like the size of thetoken bucket) https://blogs.dropbox.com/tech/2015/09/open-sourcing-our-rate-limiter/
            while (!flag)
            {
                try
                {
                    using (WebClient cs = new WebClient())
                    {
                        // The token is read on each attempt, so a token renewed after a 401 is
                        // used on the retry.
                        cs.Headers.Add("Authorization", "Bearer " + AccessToken);
                        if (!string.IsNullOrEmpty(cust2))
                            cs.Headers.Add("Dropbox-API-Path-Root", "{\".tag\": \"namespace_id\", \"namespace_id\": \"" + cust2 + "\"}");
                        cs.Encoding = Encoding.UTF8;

                        var apiPoint = "https://api.dropbox.com/2/" + var1;

                        // Use DownloadString for get and UploadString for "Post"
                        string g;
                        if (vis == "GET")
                        {
                            g = cs.DownloadString(apiPoint);
                        }
                        else
                        {
                            cs.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                            // UploadString sends the JSON body using the given method verb,
                            // normally POST.
                            g = cs.UploadString(apiPoint, vis, helper);
                        }

                        flag = true;
                        return g;
                    }
                }
                catch (WebException e)
                {
                    // This check runs before the status is classified, so on the last attempt even
                    // a 429 or 500 is rethrown as the raw WebException.
                    if (pause > 6)
                        throw;
                    else if (e.Message.Contains("400"))
                    {
                        throw new Exception(AuthenticationInterpreterListener.ConcatProducer(e));
                    }
                    else if (e.Message.Contains("401"))
                    {
                        BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Dropbox: not authorized, trying to get a new token...");
                        m_ObjectParameter = "";
                        // Writing MinValue to the stored expiry makes CustomizeBatchCreator skip
                        // the stored token and go straight to the refresh token, then to the
                        // browser.
                        this.RevertMap().PublishServer("DropBox.ExpireTime", System.DateTime.MinValue, false);
                        this.CustomizeBatchCreator(RevertMap());
                        // The wait grows with pause: 3 s after the first 401, then 6 s, and so on.
                        System.Threading.Thread.Sleep(3000 * pause);
                        pause++;
                    }
                    else if (e.Message.Contains("403"))
                    {
                        throw new Exception("The account doesn't have permission to access the resource");
                    }
                    else if (e.Message.Contains("409"))
                    {
                        throw LogoutComposer(e);
                    }
                    else if (e.Message.Contains("429"))
                    {
                        int timeout = 300 * pause;
                        if (e.Response.Headers["Retry-After"] != null)
                            timeout = (int.Parse(e.Response.Headers["Retry-After"])) * 1000;

                        System.Threading.Thread.Sleep(timeout);
                        pause++;// slow down on each pause
                    }
                    else if (e.Message.Contains("500"))//internal server error
                    {
                        System.Threading.Thread.Sleep(300 * pause);
                        pause++;// slow down on each pause
                    }
                    else if (e.Status == WebExceptionStatus.Timeout)
                    {
                        System.Threading.Thread.Sleep(300 * pause);
                        pause++;// slow down on each pause
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            return "";
            }
        }

        /// <summary>
        /// Wraps a WebException in a new exception whose message adds the body's user_message, or
        /// else its error_summary. It returns the original exception when the body is empty or not
        /// JSON.
        /// </summary>
        internal static Exception LogoutComposer(WebException res)
        {
            string test = AuthenticationInterpreterListener.ConcatProducer(res);
            if (!String.IsNullOrEmpty(test))
            {
                string exso = "";
                try
                {
                    JavaScriptSerializer cs = new JavaScriptSerializer();
                    cs.MaxJsonLength = System.Int32.MaxValue;
                    Dictionary<string, object> pk = cs.Deserialize<Dictionary<string, object>>(test);
                    if (pk.ContainsKey("user_message"))
                        exso = pk["user_message"] as string;
                    else if (pk.ContainsKey("error_summary"))
                        exso = pk["error_summary"] as string;
                }
                catch { return res; }

                return new Exception(res.Message + ". " + exso, res);
            }
            else
                return res;
        }

        /// <summary>
        /// One share menu entry whose text is CheckSetter("SHARE") followed by "...".
        /// </summary>
        public override List<ParameterObserverWriter> SortBatchDescriptor()
        {
            StrategyAnnotationClass share = new StrategyAnnotationClass();
            share.CallMock(AuthenticationInterpreterListener.CheckSetter("SHARE") + "...");
            return new List<ParameterObserverWriter>
			{
                share
			};
        }

        /// <summary>
        /// Returns the namespace id to send with requests about an item: a folder's WriteContainer,
        /// a file's PublishContainer, or null for other types.
        /// </summary>
        private string InstantiateComposer(PrototypeCode param)
        {
            if (param is ImporterUtilsInstance)
                return (param as ImporterUtilsInstance).WriteContainer();
            else if (param is TaskTokenList)
                return (param as TaskTokenList).PublishContainer();
            else
                return null;
        }

        /// <summary>
        /// Lists up to 1000 members and invitees of a shared folder. It returns true without a
        /// request when TestBatchDescriptor is false, and a SerializerWrapperItem with the message
        /// on failure.
        /// </summary>
        public override ServerModelConsumer UpdateBatchDescriptor(PrototypeCode asset)
        {
            try
            {
                if (!(asset as ImporterUtilsInstance).TestBatchDescriptor())
                    return true;
                string p = "{\"shared_folder_id\": \"" + (asset as ImporterUtilsInstance).CancelContainer() + "\",\"actions\": [],\"limit\": 1000}";
                string json = AssetComposer("sharing/list_folder_members", "POST", p, InstantiateComposer(asset));

                JavaScriptSerializer d = new JavaScriptSerializer();
                d.MaxJsonLength = System.Int32.MaxValue;
                Dictionary<string, object> pk = d.Deserialize<Dictionary<string, object>>(json);

                List<GetterPredicate> list = new List<GetterPredicate>();
                try
                {
                    if (pk.ContainsKey("users"))
                    {
                        foreach (Dictionary<string, object> item in (ArrayList)pk["users"])
                        {
                            DecoratorErrorDic mi = new DecoratorErrorDic(item);
                            list.Add(mi);
                        }
                    }

                    if (pk.ContainsKey("invitees"))
                    {
                        foreach (Dictionary<string, object> item in (ArrayList)pk["invitees"])
                        {
                            DecoratorErrorDic mi = new DecoratorErrorDic(item);
                            list.Add(mi);
                        }
                    }
                }
                catch { }

                ParserPredicate mm = new ParserPredicate();
                mm.StartMock(list);
                return mm;
            }
            catch (Exception exc)
            {
                return new SerializerWrapperItem(exc.Message);
            }
        }

        /// <summary>
        /// Changes the access level of one member, given by email, to role; it returns true on
        /// success or a SerializerWrapperItem holding the error.
        /// </summary>
        public override ServerModelConsumer AddBatchDescriptor(PrototypeCode asset, GetterPredicate counter, string role)
        {
            ServerModelConsumer result;
            try
            {
                if (!(asset as ImporterUtilsInstance).TestBatchDescriptor())
                    return true;
                string helper = "{\"shared_folder_id\": \"" + (asset as ImporterUtilsInstance).CancelContainer() + "\",\"member\": {\".tag\": \"email\",\"email\": \"" + counter.Email + "\"},\"access_level\": \"" + role + "\"}";
                this.AssetComposer("sharing/update_folder_member", "POST", helper, InstantiateComposer(asset));
                result = true;
            }
            catch (Exception arg)
            {
                result = new SerializerWrapperItem(arg.Message);
            }
            return result;
        }

        /// <summary>
        /// Adds ivk by email with access level helper. When the folder has no shared folder id yet,
        /// it first shares the folder and refreshes it so that CancelContainer returns the new id.
        /// </summary>
        public override ServerModelConsumer FlushBatchDescriptor(PrototypeCode setup, string ivk, string helper)
        {
            try
            {
                if (string.IsNullOrEmpty((setup as ImporterUtilsInstance).CancelContainer()))
                {
                    string os = "{\"path\": \"" + setup.Id + "\",\"acl_update_policy\": \"editors\",\"force_async\": false,\"member_policy\": \"anyone\",\"shared_link_policy\": \"anyone\"}";
                    string json = AssetComposer("sharing/share_folder", "POST", os, InstantiateComposer(setup));

                    JavaScriptSerializer d = new JavaScriptSerializer();
                    d.MaxJsonLength = System.Int32.MaxValue;
                    Dictionary<string, object> pk = d.Deserialize<Dictionary<string, object>>(json);
                    string lf = pk["shared_folder_id"].ToString();

                    (setup as ImporterUtilsInstance).Refresh();
                }

                // quiet is false in this request.
                string dl = "{\"shared_folder_id\": \"" + (setup as ImporterUtilsInstance).CancelContainer() + "\", \"members\": [{\"member\": {\".tag\": \"email\",\"email\": \"" + ivk + "\"},\"access_level\": \"" + helper + "\"}],\"quiet\": false}";
                AssetComposer("sharing/add_folder_member", "POST", dl, InstantiateComposer(setup));
                return true;
            }
            catch (Exception v)
            {
                return new SerializerWrapperItem(v.Message);
            }
        }

        /// <summary>
        /// Removes one member, given by email, from the shared folder, without leaving them a copy.
        /// </summary>
        public override ServerModelConsumer AssetBatchDescriptor(PrototypeCode first, GetterPredicate reg)
        {
            ServerModelConsumer result;
            try
            {
                if (!(first as ImporterUtilsInstance).TestBatchDescriptor())
                    return true;
                string var = "{\"shared_folder_id\": \"" + (first as ImporterUtilsInstance).CancelContainer() + "\",\"member\": {\".tag\": \"email\",\"email\": \"" + reg.Email + "\"},\"leave_a_copy\": false}";
                AssetComposer("sharing/remove_folder_member", "POST", var, InstantiateComposer(first));
                result = true;
            }
            catch (Exception ex)
            {
                result = new SerializerWrapperItem(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Stops sharing the folder for everyone, without leaving copies; it returns true without a
        /// request when TestBatchDescriptor is false.
        /// </summary>
        public ServerModelConsumer CompareComposer(PrototypeCode init)
        {
            ServerModelConsumer result;
            try
            {
                if (!(init as ImporterUtilsInstance).TestBatchDescriptor())
                    return true;

                string p = "{\"shared_folder_id\": \"" + (init as ImporterUtilsInstance).CancelContainer() + "\",\"leave_a_copy\": false}";
                AssetComposer("sharing/unshare_folder", "POST", p, InstantiateComposer(init));
                result = true;
            }
            catch (Exception ex)
            {
                result = new SerializerWrapperItem(ex.Message);
            }
            return result;
        }


        /// <summary>
        /// Returns its argument unchanged.
        /// </summary>
        internal static object ManageReflectiveError(ArrayList a)
        {
            return a;
        }
    }
}
