/*
 * Talks to the Box REST API with WebClient: authorization, account and quota lookup, search,
 * metadata, and collaborations. Each call sets a Bearer header from AccessToken and sends its
 * request through CreateConfiguration. That method throttles through _ImporterRegistry, retries by
 * HTTP status, and turns Box error bodies into readable exceptions. Responses are parsed with
 * JavaScriptSerializer into dictionaries. Token state lives in requestRegistry and m_AlgoRegistry,
 * shared with BoxWrapper.Management.cs. CustomizeBatchCreator first tries the stored token, then
 * the refresh token, then the interactive code flow. DisableBatchCreator authorizes first and only
 * then calls PopBatchCreator, whose user name becomes the account and root-folder name.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using AirExplorer.Lists;
using Renci.Common;
using AirExplorer.Composer;
using AirExplorer.Containers;
using AirExplorer.Dictionaries;
using AirExplorer.Listeners;
using System.Collections;
using AirExplorer.Annotations;
using AirExplorer.Items;
using AirExplorer.Classes;
using AirExplorer.Expressions;
using AirExplorer.Licensing;
using AirExplorer.Multipart;
using AirExplorer.Resolver;
using AirExplorer.Roles;
using AirExplorer.Traits;
using Renci.SshNet;
using Renci.Instances;
using Renci.Common;
using Renci.Consumers;
using Renci.Info;
using Renci.Resolver;
using Renci.Schemes;
using Renci.Singletons;
using Renci.Writers;
using CloudClient.Model;
using System.Threading;
using System.IO;
using System.Text;




namespace Renci.Consumers
{
	/// <summary>
	/// Provides Box.com API methods using their REST API. To be used with Airexplorer
	/// </summary>
    internal partial  class CustomerModelConsumer :  MappingCode
    {
        /// <summary>
        /// Lock around the request throttle and the 429 back-off sleep. While one thread sleeps
        /// after a 429, other threads block here before sending.
        /// </summary>
        object helperRegistry = new object();
        /// <summary>
        /// Lock guarding m_DescriptorRegistry in AwakeConfiguration.
        /// </summary>
        object processorRegistry = new object();

        /// <summary>
        /// Account name from users/me with "/" replaced by "-". Used as the settings Name and as
        /// the root folder's name.
        /// </summary>
        private string clientRegistry;
        /// <summary>
        /// RunSetter is called on it, under helperRegistry, before every attempt in
        /// CreateConfiguration.
        /// </summary>
        private PolicyObserverSchema _ImporterRegistry;
        private string _ThreadRegistry;

        public string UserId
        {
            get
            {
                return _ThreadRegistry;
            }
            private set
            {
                _ThreadRegistry = value;
            }
        }

        #region Provider Interface

        public CustomerModelConsumer()
        {
            Name = "Box";
            TestMap(CloudClient.CloudBoxcom.Properties.Resources.faviconboxcom);
            DeleteMap(CloudClient.CloudBoxcom.Properties.Resources._32_box);
            GetMap(CloudClient.CloudBoxcom.Properties.Resources.favicon_48_box);
            ComputeMap(MappingCode.CloudTypes.Personal | CloudTypes.Business);

            _ImporterRegistry = new PolicyObserverSchema(136, TimeSpan.FromSeconds(8)); //avoid Too many Requests error
        }
       
        /// <summary>
        /// Opens the settings dialog pre-filled with the stored values, or with the defaults True,
        /// 5 and 2. The values are written back only when the dialog returns OK. Only the
        /// colored-folders write passes true as its last argument.
        /// </summary>
        public override void InitBatchCreator(SerializerPredicate init)
        {
            using (FormConfigBox fConfig = new FormConfigBox(bool.Parse(init.FillServer("Box.EnableChunkedUploads", "True")), (int)init.TestServer("Box.ParallelChunks", 5), (int)init.TestServer("Box.ChunkRetries", 2), PostConfiguration(init)))
            {
                if (fConfig.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    init.PublishServer("Box.EnableChunkedUploads", fConfig.GetEnableChunkedUploads().ToString(), false);
                    init.PublishServer("Box.ParallelChunks", fConfig.GetParallelChunks(), false);
                    init.PublishServer("Box.ChunkRetries", fConfig.GetChunkRetries(), false);
                    init.PublishServer("Box.ShowColoredFolders", fConfig.GetShowColoredFolders(), true);
                }
            }
        }

        /// <summary>
        /// Same keys and defaults as InitBatchCreator, so a change to either must be made in both.
        /// </summary>
        internal override List<ResolverModelConsumer> PostBatchCreator(SerializerPredicate ident)
        {
            return new List<ResolverModelConsumer>
            {
                new ResolverModelConsumer(ResolverModelConsumer.ParameterKind.Boolean, "ENABLECHUNKEDUPLOADS", "Box.EnableChunkedUploads", "True", ident),
                new ResolverModelConsumer(ResolverModelConsumer.ParameterKind.Numeric, "PARALLELCHUNKS", "Box.ParallelChunks", 5, ident),
                new ResolverModelConsumer(ResolverModelConsumer.ParameterKind.Numeric, "CHUNKRETRIES", "Box.ChunkRetries", 2, ident)
            };
           
        }

        /// <summary>
        /// bool.Parse throws FormatException unless the stored text is "True" or "False", in any
        /// letter case.
        /// </summary>
        internal bool PatchConfiguration()
        {
            return bool.Parse(RevertMap().FillServer("Box.EnableChunkedUploads", "True"));
        }

        internal int PopConfiguration()
        {
            return (int)RevertMap().TestServer("Box.ParallelChunks", 5);
        }

        /// <summary>
        /// The new SerializerPredicate must be installed through RateList before
        /// CustomizeBatchCreator, which reads and writes it through RevertMap(). The result of
        /// PopBatchCreator is not checked, so Name receives whatever clientRegistry holds
        /// afterwards.
        /// </summary>
        public override SerializerPredicate DisableBatchCreator()
        {
            RateList(new SerializerPredicate());
            RevertMap().Provider = "Box";
            bool result = (bool)CustomizeBatchCreator(RevertMap());
            // Returns null when no token could be obtained, including a cancelled or rejected
            // interactive login.
            if (!result)
                return null;
            
            PopBatchCreator();
            RevertMap().Name = clientRegistry;

            return RevertMap();
        }

        /// <summary>
        /// Exponential back-off: 2^(n-1) × 2 s × a random factor in [0.5, 1.5), rounded up and
        /// capped at 45 seconds. For n = 0 it gives 1 or 2 s. For n = 3 it gives 8 × factor, so 4
        /// to 12 s. For n = 6, 64 × factor is at least 32 and is often capped at 45.
        /// </summary>
        internal static int CalcConfiguration(int row_ident)
        {
            var seed = TimeSpan.FromSeconds(2d);
            var scale = 0.5d;
            double backoff_random = (new Random().NextDouble() * 1d) + scale;
            int delay;
            if ((delay = (int)Math.Ceiling(Math.Pow(2, row_ident - 1) * seed.TotalSeconds * backoff_random)) > 45)
                delay = 45;
            return delay;
        }

        /// <summary>
        /// Sends a GET through the same throttle and retry loop as every other request.
        /// </summary>
        internal string ReflectConfiguration(WebClient client, string token)
        {
            return CreateConfiguration(client, token, "GET", "");
        }

        /// <summary>
        /// Sends a request with up to five counted attempts and returns the response body. GET uses
        /// DownloadString; any other method (POST, PUT, DELETE) uses UploadString with v2 as the
        /// body. Status is found by searching the exception message text for the code. 429 waits
        /// and retries without using an attempt. 401 retries and, from the second attempt on,
        /// renews the token. The listed 4xx codes throw at once. 5xx, timeouts and other errors
        /// wait count seconds and retry.
        /// </summary>
        internal string CreateConfiguration(WebClient first, string cfg, string util, string v2)
        {
            int count = 0;
            while (count < 5)
            {
                try
                {
                    // Counted before sending, so the first attempt is 1 and the fifth failure is
                    // the last.
                    count++;
                    lock (helperRegistry)
                    {
                        _ImporterRegistry.RunSetter();
                    }
                    string response;
                    if (util == "GET")
                    {
                        response = first.DownloadString(cfg);
                    }
                    else
                    {
                        response = first.UploadString(cfg, util, v2);
                    }
                    return response;
                }
                catch (WebException webEx)
                {
                    // The 1 to 2 s sleep happens inside helperRegistry, so every thread waiting at
                    // the throttle pauses too. Resetting count to 0 means 429 responses never use
                    // up the five attempts.
                    if (webEx.Message.Contains("429"))
                    {
                        lock (helperRegistry)
                        {
                            count = 0;
                            Thread.Sleep(CalcConfiguration(0) * 1000);
                            BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Box: Too many requests retry");

                        }
                        continue;
                        
                    }
                    else if (webEx.Message.Contains("401"))
                    {
                        // On the first attempt the same token is retried after 2 s. From the
                        // second on, the token is renewed before retrying.
                        if (count >= 2)
                        {
                            BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Box: not authorized, trying to get a new token, expire time: " + m_AlgoRegistry.ToString());
                            // Emptying requestRegistry and storing DateTime.MinValue as the expiry
                            // makes the AccessToken getter treat the stored token as invalid. It
                            // then goes through CustomizeBatchCreator to the refresh-token path.
                            requestRegistry = "";
                            if (RevertMap() != null)
                                RevertMap().RateMock(false);
                            
                            RevertMap().PublishServer("Box.ExpireTime", DateTime.MinValue, false);
                            // WebHeaderCollection.Add appends to an existing header of the same
                            // name, so the old value is removed first to avoid sending two Bearer
                            // values.
                            first.Headers.Remove("Authorization");
                            first.Headers.Add("Authorization", "Bearer " + AccessToken);
                            Thread.Sleep(3000);
                        }
                        else
                        {
                            BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Box: not authorized, trying again with current token, expire time: " + m_AlgoRegistry.ToString());
                            Thread.Sleep(2000);
                            continue;
                        }

                        // A 401 on the fifth attempt rethrows the original WebException.
                        if (count < 5)
                            continue;
                        else
                            throw;
                    }
                    else if (webEx.Message.Contains("400")
                        || webEx.Message.Contains("403")
                        || webEx.Message.Contains("404")
                        || webEx.Message.Contains("405")
                        || webEx.Message.Contains("409")
                        || webEx.Message.Contains("412")
                        || webEx.Message.Contains("415"))
                    {
                        // These client errors are not retried. The exception gains Box's error
                        // details when the body has any.
                        throw VerifyConfiguration(webEx);
                    }
                    else if (webEx.Message.Contains("502")
                        || webEx.Message.Contains("500")
                        || webEx.Message.Contains("503"))
                    {

                        BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Box: " + webEx.Message + ", retrying ...");
                        // Linear wait of 1, 2, 3, 4 and then 5 seconds. The fifth wait still
                        // happens before the rethrow, so the worst case waits 15 s in total.
                        Thread.Sleep(1000 * count);
                        if (count >= 5)
                            throw;
                        continue;

                    }
                    else if (webEx.Status == WebExceptionStatus.Timeout)
                    {
                        //this will try for example moving an half uploaded file and generate timeout
                        BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Box: TimeOut error, retrying ...");
                        Thread.Sleep(1000 * count);
                        if (count >= 5)
                            throw;
                        continue;

                    }
                    else
                    {
                        // The inner exception's message is appended because connection-level
                        // failures often carry the useful text there.
                        var err = webEx.Message;
                        if (webEx.InnerException != null)
                            err += " " + webEx.InnerException.Message;
                        BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Box: " + err + ", retrying ...");
                        Thread.Sleep(1000 * count);
                        if (count >= 5)
                            throw;
                        continue;
                        
                    }
                }
            }
            throw new Exception("Box generic error");
        }

        /// <summary>
        /// Joins the parts of a Box error body with ". ": first "message", then the first
        /// context_info.errors entry's message (or context_info itself when it isn't an object),
        /// then error_description. Example: {"message":"Bad
        /// request","context_info":{"errors":[{"message":"name invalid"}]}} gives "Bad request.
        /// name invalid". A body with only error_description gives ". " followed by it. Empty input
        /// or any parse error gives "".
        /// </summary>
        internal static string FindConfiguration(string json)
        {
            if (string.IsNullOrEmpty(json))
                return "";

            string res = "";
            try
            {
                var dict = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(json);
                if (dict.ContainsKey("message"))
                    res = dict["message"] as string;

                if (dict.ContainsKey("context_info"))
                {
                    if(dict["context_info"] is Dictionary<string, object>)
                    {
                        var dict_c = dict["context_info"] as Dictionary<string, object>;
                        if (dict_c.ContainsKey("errors"))
                        {
                            var err = (ArrayList)dict_c["errors"];
                            if (err.Count > 0)
                            {
                                dict_c = err[0] as Dictionary<string, object>;
                                if (dict_c.ContainsKey("message"))
                                    res += (". " + dict_c["message"]);
                            }
                        }
                    }
                    else
                        res += ". " + dict["context_info"];
                    
                }
                if (dict.ContainsKey("error_description"))
                    res += (". " + dict["error_description"].ToString());
                
            }
            catch { return ""; }
            return res;
        }

        /// <summary>
        /// Returns a new Exception whose message is the original message plus ". " plus the parsed
        /// details, with the original as inner exception. Without extractable details it returns
        /// the original exception itself. Callers throw the result.
        /// </summary>
        internal static Exception VerifyConfiguration(WebException item)
        {
            var response = AuthenticationInterpreterListener.ConcatProducer(item);
            if (!string.IsNullOrEmpty(response))
            {
                var err = FindConfiguration(response);
                if (!string.IsNullOrEmpty(err))
                    return new Exception(item.Message + ". " + err, item);
                else
                    return item;
            }
            return item;
        }

        /// <summary>
        /// Local time at which the access token expires. DateTime.MinValue means unknown, and is
        /// never accepted as valid.
        /// </summary>
        internal DateTime m_AlgoRegistry;

        /// <summary>
        /// Runs the refresh_token grant and stores the new access token, its expiry, the issue time
        /// and the refresh token from the response. Returns false, after logging, on any failure. A
        /// refresh token shorter than six characters makes Substring throw, and that also ends in
        /// false.
        /// </summary>
        private bool DestroyConfiguration(string param)
        {
            using (WebClient var = new WebClient())
            {
                try
                {
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, Name + " " + RevertMap().Name + ", Login with refresh token " + param.Substring(0, 6) + "...");
                    var.Headers[HttpRequestHeader.ContentType] = ("application/x-www-form-urlencoded");
                    var.Encoding = System.Text.Encoding.UTF8;
                    // Goes through CreateConfiguration, so 429, 5xx and timeout retries apply to
                    // the refresh request as well.
                    string response = CreateConfiguration(var, "https://api.box.com/oauth2/token", "POST", "grant_type=refresh_token&refresh_token=" + param + "&client_id=" + _FieldRegistry + "&client_secret=" + serializerRegistry);
                    var dict = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(response);
                    requestRegistry = dict["access_token"].ToString();
                    string refresh_token = dict["refresh_token"].ToString();
                    var seconds = int.Parse(dict["expires_in"].ToString());
                    // expires_in is in seconds, so 3600 sets the expiry one hour from now.
                    m_AlgoRegistry = DateTime.Now + new TimeSpan(0, 0, seconds);

                    RevertMap().PublishServer("Box.AccessToken", AuthenticationInterpreterListener.ResolveSetter(requestRegistry), false);
                    RevertMap().PublishServer("Box.ExpireTime", m_AlgoRegistry, false);
                    var time = DateTime.Now;
                    // Removes the sub-second part. A time with 30.742 seconds becomes 30.000,
                    // because Ticks % TicksPerSecond is exactly the fractional part in ticks.
                    time = time.AddTicks(-(time.Ticks % TimeSpan.TicksPerSecond));
                    RevertMap().PublishServer("Box.TokenTime", time, false);

                    // The refresh token from this response replaces the stored one. This is the
                    // only write in this method that passes true as its last argument.
                    RevertMap().PublishServer("Box.RefreshToken", AuthenticationInterpreterListener.ResolveSetter(refresh_token), true);
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, Name + " " + RevertMap().Name + ", got new token " + refresh_token.Substring(0, 6) + "... Expire time: " + m_AlgoRegistry.ToString());

                    return true;

                }
                catch (WebException webEx)
                {
                    // Logs the error body when there is one. If reading it fails, for example when
                    // Response is null after a connection failure, only the message is logged.
                    try
                    {
                        using (var sr_error = new System.IO.StreamReader(webEx.Response.GetResponseStream()))
                        {
                            var txt_error = sr_error.ReadToEnd();
                            BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Box, Error login with refresh token: " + webEx.Message.ToString());
                            BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Box error: " + txt_error);


                        }
                    }
                    catch
                    {
                        BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Box, Error login with refresh token: " + webEx.Message.ToString());
                    }

                    return false;
                }
                catch (Exception ex)
                {
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Box, Error login with refresh token: " + ex.Message.ToString());
                    return false;
                }
            }
        }
        
        /// <summary>
        /// Authorization entry point, also called by the AccessToken getter. The stored token is
        /// accepted while it is outside the same random 60 to 204 s margin. Otherwise the stored
        /// refresh token is tried. If both fail, setcaller decides between returning
        /// SessionExpiredError and starting the interactive login.
        /// </summary>
        public override ServerModelConsumer CustomizeBatchCreator(SerializerPredicate init, bool setcaller = true)
        {
            // Installs init as the settings object first, since the refresh and login steps write
            // through RevertMap().
            RateList(init);
            requestRegistry = AuthenticationInterpreterListener.CountSetter(init.FillServer("Box.AccessToken", ""));
            m_AlgoRegistry = (DateTime)(init.TestServer("Box.ExpireTime", DateTime.MinValue));
            var response_time = new Random().Next(145) + 60;
            if (requestRegistry.Length > 0 && m_AlgoRegistry != DateTime.MinValue && m_AlgoRegistry - new TimeSpan(0, 0, response_time) > DateTime.Now)
            {
                //Not expired
                return true;
            }
            else
            {
                if (requestRegistry.Length > 0)
                {
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Box access token expired on " + m_AlgoRegistry.ToString());
                }
            }
            //we cannot use token time for box
            var refresh = AuthenticationInterpreterListener.CountSetter(init.FillServer("Box.RefreshToken", ""));
            if (refresh.Length > 0)
            {


                if (DestroyConfiguration(refresh))
                    return true;
            }
            else
            {
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Box Refresh Token is not defined, requesting user and password");
            }

            // Lets callers fail without showing a login window.
            if(!setcaller)
                return new SessionExpiredError();

            return DisableConfiguration();
        }

        /// <summary>
        /// Interactive authorization-code flow. ContainerStrategy.PublishStatus is given the
        /// authorize URL and a callback. The callback accepts only a string holding both code= and
        /// state= with a matching state. It exchanges the code and fills the local dictionary.
        /// After PublishStatus returns, the tokens found there are stored and true is returned;
        /// otherwise the result is false.
        /// </summary>
        private bool DisableConfiguration()
        {
            var tests = new Dictionary<string, string>();
            string name = Name + (!string.IsNullOrEmpty(RevertMap().DisplayName) ? " - " + RevertMap().DisplayName : "");
            var stateBytes = new byte[16];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                rng.GetBytes(stateBytes);
            // 16 random bytes give 32 uppercase hex characters, because BitConverter.ToString
            // writes "0A-1B-…" and the dashes are removed.
            var state = BitConverter.ToString(stateBytes).Replace("-", "");
            ContainerStrategy.PublishStatus(@"https://account.box.com/api/oauth2/authorize?client_id=" + _FieldRegistry + @"&state=" + state + @"&response_type=code&redirect_uri=" + HttpUtility.UrlEncode(_ParamRegistry), name, 452, 686,
                (e) =>
                {
                    try
                    {
                        if (e.Contains("code=") && e.Contains("state="))
                        {

                            var returnUri = new Uri(e);
                            var queryDictionary = HttpUtility.ParseQueryString(returnUri.Query);
                            var code = queryDictionary["code"];
                            var responseState = queryDictionary["state"];
                            // Rejects a redirect whose state differs from the value generated for
                            // this request, as OAuth's state parameter requires.
                            if (responseState != state)
                                return false;
                            
                            using (var client = new WebClient())
                            {
                                client.Headers[HttpRequestHeader.ContentType] = ("application/x-www-form-urlencoded");
                                client.Encoding = System.Text.Encoding.UTF8;
                                // Sent directly rather than through CreateConfiguration, so there
                                // is no throttle or retry. Any failure lands in the catch below
                                // and returns false.
                                string response = client.UploadString("https://api.box.com/oauth2/token", "client_id=" + _FieldRegistry + "&client_secret=" + serializerRegistry + "&redirect_uri=" + HttpUtility.UrlEncode(_ParamRegistry) + "&code=" + code + "&grant_type=authorization_code");
                                var jsonRoot = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(response);
                                tests.Add("access_token", jsonRoot["access_token"].ToString());
                                tests.Add("expires_in", jsonRoot["expires_in"].ToString());
                                tests.Add("refresh_token", jsonRoot["refresh_token"].ToString());
                            }
                            return true;
                        }
                        else
                            return false;
                    }
                    catch
                    {
                        return false;
                    }
                }, false, CloudClient.CloudBoxcom.Properties.Resources.faviconbox);
                
            if (tests != null && tests.ContainsKey("access_token"))
            {
                requestRegistry = tests["access_token"];
                var refresh = tests["refresh_token"];
                // The Replace strips an "expires_in=" prefix when present; a bare number such as
                // "3600" passes unchanged.
                var seconds = int.Parse(tests["expires_in"].Replace("expires_in=", ""));
                m_AlgoRegistry = DateTime.Now + new TimeSpan(0, 0, seconds);
                RevertMap().PublishServer("Box.AccessToken", AuthenticationInterpreterListener.ResolveSetter(requestRegistry), false);
                RevertMap().PublishServer("Box.ExpireTime", m_AlgoRegistry, false);
                RevertMap().PublishServer("Box.RefreshToken", AuthenticationInterpreterListener.ResolveSetter(refresh), false);

                return true;
            }
            return false;
        }
        
        internal static ArrayList UpdateConfiguration(ArrayList res)
        {
            return (ArrayList)res;
        }

        /// <summary>
        /// Parses a size that may include sign, thousands separators, a decimal point or an
        /// exponent. For example, "1.073741824E+10" becomes 10737418240. The decimal-to-long cast
        /// drops any fraction, so "12.7" becomes 12. Values beyond long throw OverflowException.
        /// </summary>
        private long SetConfiguration(string spec)
        {
            return (long)(decimal.Parse(spec, System.Globalization.NumberStyles.AllowLeadingWhite
                        | System.Globalization.NumberStyles.AllowTrailingWhite
                        | System.Globalization.NumberStyles.AllowLeadingSign
                        | System.Globalization.NumberStyles.AllowTrailingSign
                        | System.Globalization.NumberStyles.AllowDecimalPoint
                        | System.Globalization.NumberStyles.AllowThousands
                        | System.Globalization.NumberStyles.AllowExponent));
        }

        /// <summary>
        /// Reads users/me and sets UserId, clientRegistry, Quota and Available. Available is
        /// space_amount minus space_used, so 10737418240 and 2147483648 give 8589934592. The login,
        /// when present, is written under "UserID". Any failure is logged, together with the
        /// response body if one arrived, and the method returns false.
        /// </summary>
        public override bool PopBatchCreator()
        {
            using (WebClient var = new WebClient())
            {
                string response = "";
                try
                {
                    var.Headers.Add("Authorization", "Bearer " + AccessToken);
                    response = ReflectConfiguration(var, "https://api.box.com/2.0/users/me");

                    var dict = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(response);
                    UserId = (string)dict["id"];
                    clientRegistry = ((string)dict["name"]).Replace("/", "-");
                    Quota = SetConfiguration(dict["space_amount"].ToString());
                    long cache = SetConfiguration(dict["space_used"].ToString());
                    Available = Quota - cache;
                    if (dict.ContainsKey("login"))
                    {
                        RevertMap().PublishServer("UserID", (string)dict["login"], false);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Box error getting user name and quota: " + ex.Message);
                    if (response.Length > 0)
                        BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Box error details: " + response);
                    return false;
                }
            }
        }
        /// <summary>
        /// Strict comparison: a quota of exactly 53687091200 returns false.
        /// </summary>
        internal bool ValidateConfiguration()
        {
            return Quota < 53687091200;
        }
       
        /// <summary>
        /// Linear search for the first entry whose Id equals last; returns null when none matches.
        /// Throws NullReferenceException if _ConsumerCode was set to null by a failed
        /// ChangeBatchCreator.
        /// </summary>
        internal AccountTokenList CustomizeConfiguration(string last)
        {
            foreach (var b in _ConsumerCode)
            {
                if (b.Id == last)
                    return b;
            }
            return null;
        }

        /// <summary>
        /// Resumed downloads and uploads are reported as unsupported. The features listed
        /// explicitly return true, and any other feature returns false.
        /// </summary>
        public override bool TestBatchCreator(CloudFeatures param)
        {
            switch (param)
            {
                case CloudFeatures.ContinueDownload:
                case CloudFeatures.ContinueUpload:
                    {
                        return false;
                    }
                case CloudFeatures.OpenFileInBrowser:
                case CloudFeatures.PlayVideo:
                case CloudFeatures.ShowSizeInFolders:
                case CloudFeatures.CreateSharedLink:
                case CloudFeatures.CaseInsensitive:
                    {
                        return true;
                    }
                case CloudFeatures.EditParameters:
                    {
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// SHA1 is the only hash offered.
        /// </summary>
        public override List<HashEnum> NewBatchCreator()
        {
            return new List<HashEnum> { HashEnum.SHA1 };
        }
        
        internal void VisitConfiguration()
        {
            foreach (var t in _ConsumerCode) 
            {
                if (t is ParamWrapperItem)
                    t.SelectMap();
            }
        }

        /// <summary>
        /// Rebuilds the top-level list as the root folder (Box id "0", named from clientRegistry)
        /// followed by the trash entry. If root.Refresh() fails, the list is left empty and the
        /// method returns false. An exception sets the list to null.
        /// </summary>
        public override bool ChangeBatchCreator()
        {
            try
            {
                _ConsumerCode = new List<AccountTokenList>();
                // Refreshes clientRegistry and the quota figures; the result isn't checked, so the
                // root name may be stale or null.
                PopBatchCreator();
                BaseRegistry root = new BaseRegistry("0", clientRegistry, this);
                if (root.Refresh())
                {
                    _ConsumerCode.Add(root);
                    AlgoWrapperItem trash = new AlgoWrapperItem(this);
                    _ConsumerCode.Add(trash);
                    return true;
                }
                else
                    return false;
            }
            catch
            {
                _ConsumerCode = null;
                return false;
            }
        }
        /// <summary>
        /// Pages through Box search 200 entries at a time using offset. Folders and files that
        /// s.FillCallback accepts are collected; other entry types are skipped. The loop stops once
        /// at least 200 matches have been collected, when a page comes back short, or when
        /// s.Cancelled is set. Errors are logged rather than thrown.
        /// </summary>
        public override void Search(TagObserverSchema s)
        {
            var children = new List<PrototypeCode>();
            string response = "";
            try
            {
                string add = "";
                if ((int)s.GetCallback() != 0)
                {
                    // Produces "&size_range=min,max" with either end left empty when unbounded.
                    // Minimum 0 and maximum 1000 give "&size_range=,1000".
                    add += ("&size_range=" + (s.ExcludeCallback() > 0 ? s.ExcludeCallback().ToString() : "") + ",");
                    add += (s.RemoveCallback() != Int64.MaxValue ? s.RemoveCallback().ToString() : "");
                }
                if ((int)s.ComputeCallback() != 0)
                {
                    if (s.ComputeCallback() == TagObserverSchema.TypeRanges.Folder)
                
                        add += ("&type=folder");
                    
                    else                        
                        add += ("&file_extensions=" + s.TestCallback().Replace(".", ",").Substring(1)); 
                }
                int limit = 200;
                int offset = 0;
                bool hasMore = false;
                do
                {
                    using (WebClient var = new WebClient())
                    {
                        string uri = "https://api.box.com/2.0/search?query=" + HttpUtility.UrlEncode(s.Text) + "&limit=" + limit + "&offset=" + offset;
                        if (!string.IsNullOrEmpty(add))
                        {
                            uri += add;
                        }

                        var.Headers.Add("Authorization", "Bearer " + AccessToken);
                        response = ReflectConfiguration(var, uri);

                        var dict = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(response);
                        var results = (ArrayList)dict["entries"];
                        // A full page means more results may exist. A last page that happens to be
                        // exactly full costs one extra request that returns fewer entries.
                        hasMore = results.Count == limit;
                        foreach (Dictionary<string, object> entry in results)
                        {
                            if ((string)entry["type"] == "folder")
                            {
                                var new_root = new BaseRegistry(entry, this);
                                if (s.FillCallback(new_root, true))
                                    children.Add(new_root);
                            }
                            else if ((string)entry["type"] == "file")
                            {
                                var new_file = new TokenRegistry(entry, this);
                                if (s.FillCallback(new_file, true))
                                    children.Add(new_file);
                            }
                        }

                        offset += results.Count;
                        if (s.Cancelled)
                            break;
                    }
                }
                while (children.Count < limit && hasMore == true) ;
            }
            catch (WebException webEx)
            {
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Box search error: " + VerifyConfiguration(webEx).Message);

            }
            catch (Exception ex)
            {
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Box search error: " + ex.Message);

            }

            // Always reached, so after an error the caller still gets whatever was collected
            // before it.
            s.ViewCallback(children, true); //no more children
        }


        /// <summary>
        /// Waits on the second throttle, m_DescriptorRegistry, which is separate from the one used
        /// by CreateConfiguration.
        /// </summary>
        internal void AwakeConfiguration()
        {
            lock (processorRegistry)
            {
                m_DescriptorRegistry.RunSetter();
            }
        }

        /// <summary>
        /// Returns the enterprise metadata templates from a single request capped at 1000 entries.
        /// The result is an empty list when there are none and null on any failure.
        /// </summary>
        internal List<CreatorModelConsumer> CalculateConfiguration()
        {
            using (WebClient var = new WebClient())
            {
                string response = "";
                List<CreatorModelConsumer> tags = new List<CreatorModelConsumer>();
                try
                {
                    var.Headers.Add("Authorization", "Bearer " + AccessToken);
                    response = ReflectConfiguration(var, "https://api.box.com/2.0/metadata_templates/enterprise?limit=1000");
                    var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                    var dict = serializer.Deserialize<Dictionary<string, object>>(response);
                    ArrayList temps = (ArrayList)dict["entries"];
                    foreach (var temp in temps)
                    {
                        tags.Add(new CreatorModelConsumer(temp as Dictionary<string, object>));
                    }
                    return tags;
                }
                catch (Exception ex)
                {
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Box error getting metadata templates:  " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Static, so the token and request go through the consumer that SetupMap() returns for the
        /// item. MapperCode items use the files path and all others the folders path. Returns null
        /// on any failure, including a SetupMap() result that isn't a CustomerModelConsumer.
        /// </summary>
        internal static List<AdvisorRegistry> StopConfiguration(PrototypeCode reference)
        {
            using (WebClient var = new WebClient())
            {
                try
                {
                    string ident = (reference is MapperCode) ? "files" : "folders";
                    var.Headers.Add("Authorization", "Bearer " + (((reference.SetupMap()) as CustomerModelConsumer).AccessToken));
                    var response = ((reference.SetupMap()) as CustomerModelConsumer).ReflectConfiguration(var, "https://api.box.com/2.0/" + ident + "/" + reference.Id + "/metadata");
                    var dict = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(response);
                    List<AdvisorRegistry> prop = new List<AdvisorRegistry>();
                    foreach (Dictionary<string, object> meta in (ArrayList)dict["entries"])
                    {
                        prop.Add(new AdvisorRegistry(meta, reference));

                    }
                    return prop;
                }
                catch (Exception ex)
                {
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Error getting Box metadata values: " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// POSTs an empty JSON object to create a metadata instance, at a path built from
        /// reference.CountVisitor() and reference.Key. On success the new AdvisorRegistry is
        /// wrapped in a ParserPredicate through StartMock. On failure a SerializerWrapperItem
        /// carries the message.
        /// </summary>
        internal static ServerModelConsumer StartConfiguration(CreatorModelConsumer reference, PrototypeCode attr)
        {
            using (WebClient var = new WebClient())
            {
                try
                {


                    string ident = (attr is MapperCode) ? "files" : "folders";
                    string bodies = "{}";
                    var.Headers.Add("Authorization", "Bearer " + (((attr.SetupMap()) as CustomerModelConsumer).AccessToken));
                    var.Headers[HttpRequestHeader.ContentType] = ("application/json");
                    var response = ((attr.SetupMap()) as CustomerModelConsumer).CreateConfiguration(var, "https://api.box.com/2.0/" + ident + "/" + attr.Id + "/metadata/" + reference.CountVisitor() + "/" + reference.Key, "POST", bodies);
                    AdvisorRegistry prop = new AdvisorRegistry(new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(response),attr);
                    ParserPredicate result = new ParserPredicate();
                    result.StartMock(prop);
                    return result;
                }
                catch (Exception ex)
                {
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Error getting Box metadata values: " + ex.Message);
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        /// <summary>
        /// DELETEs the metadata instance named by ident's two path segments. The response body is
        /// discarded and success is an empty ParserPredicate.
        /// </summary>
        internal static ServerModelConsumer ManageConfiguration(AdvisorRegistry ident, PrototypeCode connection)
        {
            using (WebClient var = new WebClient())
            {
                try
                {


                    string prop = (connection is MapperCode) ? "files" : "folders";
                    string result = "";
                    var.Headers.Add("Authorization", "Bearer " + (((connection.SetupMap()) as CustomerModelConsumer).AccessToken));
                    var.Headers[HttpRequestHeader.ContentType] = ("application/json");
                    ((connection.SetupMap()) as CustomerModelConsumer).CreateConfiguration(var, "https://api.box.com/2.0/" + prop + "/" + connection.Id + "/metadata/" + ident.QueryConfiguration() + "/" + ident.PopMock(), "DELETE", result);
                    return new ParserPredicate();
                }
                catch (Exception ex)
                {
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Error getting Box metadata values: " + ex.Message);
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }


        /// <summary>
        /// Lists the item's collaborations. Each entry becomes an IteratorExpressionContainer, cast
        /// to GetterPredicate, and the list is returned inside a ParserPredicate.
        /// </summary>
        public override ServerModelConsumer UpdateBatchDescriptor(PrototypeCode item)
        {
            using (WebClient var = new WebClient())
            {

                try
                {
                    string ident = (item is MapperCode) ? "files" : "folders";
                    var.Headers.Add("Authorization", "Bearer " + (((item.SetupMap()) as CustomerModelConsumer).AccessToken));
                    var.Headers[HttpRequestHeader.ContentType] = ("application/json");
                    var response = ((item.SetupMap()) as CustomerModelConsumer).ReflectConfiguration(var, "https://api.box.com/2.0/" + ident + "/" + item.Id + "/collaborations");
                    ArrayList roots = (ArrayList)new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(response)["entries"];
                    List<GetterPredicate> pers = new List<GetterPredicate>();
                    foreach (object root in roots)
                    {
                        IteratorExpressionContainer per = new IteratorExpressionContainer((Dictionary<string, object>)root);
                        pers.Add((GetterPredicate)per);
                    }
                    ParserPredicate result = new ParserPredicate();
                    result.StartMock(pers);
                    return result;
                }
                catch (Exception ex)
                {
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Error getting Box metadata values: " + ex.Message);
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }
        /// <summary>
        /// Adds a collaborator by login (cfg) with role filter. The item type here is singular
        /// ("file"/"folder"), unlike the plural path segments elsewhere. cfg and filter are
        /// inserted without JSON escaping, so they must not contain quote or backslash characters.
        /// </summary>
        public override ServerModelConsumer FlushBatchDescriptor(PrototypeCode last, string cfg, string filter)
        {
            using (WebClient var = new WebClient())
            {

                try
                {
                    string ident = (last is MapperCode) ? "file" : "folder";
                    string bodies = "{\"item\": { \"id\": \"" + last.Id + "\", \"type\": \"" + ident + "\"}, \"accessible_by\": { \"login\": \"" + cfg + "\", \"type\": \"user\" }, \"role\": \"" + filter + "\"}";
                    var.Headers.Add("Authorization", "Bearer " + (((last.SetupMap()) as CustomerModelConsumer).AccessToken));
                    var.Headers[HttpRequestHeader.ContentType] = ("application/json");
                    var response = ((last.SetupMap()) as CustomerModelConsumer).CreateConfiguration(var, "https://api.box.com/2.0/collaborations", "POST", bodies);
                    var per = new IteratorExpressionContainer(new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(response));
                    ParserPredicate result = new ParserPredicate();
                    result.StartMock(per);
                    return result;
                }
                catch (Exception ex)
                {
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Error adding collaborator: " + ex.Message);
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }
        /// <summary>
        /// Uses this instance's AccessToken rather than the item's owner, so it must be called on
        /// the consumer that owns the collaboration.
        /// </summary>
        public override ServerModelConsumer AssetBatchDescriptor(PrototypeCode def, GetterPredicate ivk)
        {
            using (WebClient var = new WebClient())
            {

                try
                {
                    var.Headers.Add("Authorization", "Bearer " + (AccessToken));
                    var.Headers[HttpRequestHeader.ContentType] = ("application/json");
                    var response = CreateConfiguration(var, "https://api.box.com/2.0/collaborations/" + ivk.Id, "DELETE", "");
                    return new ParserPredicate();
                }
                catch (Exception ex)
                {
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Error deleting collaborator: " + ex.Message);
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }

        /// <summary>
        /// PUTs only the new role, e.g. {"role": "editor"}, to the collaboration's Id.
        /// </summary>
        public override ServerModelConsumer AddBatchDescriptor(PrototypeCode def, GetterPredicate col, string dir)
        {
            using (WebClient var = new WebClient())
            {
                try
                {
                    string bodies = "{\"role\": \"" + dir + "\"}";
                    var.Headers.Add("Authorization", "Bearer " + (AccessToken));
                    var.Headers[HttpRequestHeader.ContentType] = ("application/json");
                    var response = CreateConfiguration(var, "https://api.box.com/2.0/collaborations/" + col.Id, "PUT", bodies);
                    return new ParserPredicate();
                }
                catch (Exception ex)
                {
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Error changing collaborator role: " + ex.Message);
                    return new SerializerWrapperItem(ex.Message);
                }
            }
        }
        public override List<ParameterObserverWriter> SortBatchDescriptor()
        {
            return new List<ParameterObserverWriter>
            {
                new RuleRegistry(),

                new PageModelConsumer(),

                new StrategyAnnotationClass(),
                new ContainerUtilsInstance(),

                new WriterBaseExpression()

                
            };
        }

        /// <summary>
        /// Returns false whenever paramsTokenizer is set, whatever the stored setting says.
        /// Otherwise it reads "Box.ShowColoredFolders" from the given settings or from RevertMap(),
        /// defaulting to true.
        /// </summary>
        public bool PostConfiguration(SerializerPredicate last = null)
        {
            bool defaultValue = true;
            if (AirExplorer.Properties.StrategyCandidateProperty.AddAuthentication().paramsTokenizer)
                return false;
            if (last == null)
                last = RevertMap();
            return last.ViewServer("Box.ShowColoredFolders", defaultValue);
        }
        
        #endregion
        
        /// <summary>
        /// Initialized before the constructor body runs; used only by AwakeConfiguration.
        /// </summary>
        private PolicyObserverSchema m_DescriptorRegistry = new PolicyObserverSchema(20, TimeSpan.FromSeconds(5));
        
        
        
    }
}
