/*
 * Connects the application to a cloud drive web API: it authenticates the account, keeps the
 * access token fresh, signs a device session and sends JSON requests with retries. Login first
 * reuses the token saved in the settings object, then tries the saved refresh token, and only then
 * opens an interactive browser login. Every state-changing path writes the tokens, expiry and
 * identifiers back to the settings object so later instances can reload them. Each request goes
 * through a single locked path that renews the device session, attaches the bearer token and the
 * ECDSA device signature, and retries transient HTTP failures. The session key pair, the nonce
 * counter and the current signature are instance state shared by the signing, session and request
 * methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using CloudClient.Model;
using AirExplorer.Lists;
using AirExplorer.Roles;
using CloudClient.Properties;
using Renci.Consumers;
using AirExplorer.Items;
using AirExplorer.Licensing;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Security;
using Renci.Instances;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using AirExplorer.Listeners;
using System.Threading;
using System.Web;

namespace AirExplorer.Resolver
{
    /// <summary>
    /// Cloud provider for one account; most members are overrides called by the base class, and all
    /// network traffic funnels through SetPrinter.
    /// </summary>
    class RepositoryListenerResolver : MappingCode
    {
        /// <summary>
        /// Current bearer access token; an empty string means there is no usable token.
        /// </summary>
        private string _DescriptorWatcher;
        /// <summary>
        /// Base URL that SetPrinter prepends to every relative API path.
        /// </summary>
        private string m_PropertyWatcher = "https://api.aliyundrive.com";
        /// <summary>
        /// Local time at which the access token expires; DateTime.MinValue means unknown or forced
        /// expired.
        /// </summary>
        internal DateTime _MapperWatcher;
        /// <summary>
        /// Account user name, copied into the settings object's Name after login.
        /// </summary>
        private string _GlobalWatcher;
        /// <summary>
        /// Account user id; it is part of the signed device message and the source of the device id
        /// hash.
        /// </summary>
        private string m_IteratorWatcher;
        /// <summary>
        /// Latest hex signature from CalcPrinter, sent as the x-signature header once it is
        /// non-empty.
        /// </summary>
        private string m_DicWatcher;
        /// <summary>
        /// Time of the last session create or renew; FindPrinter skips renewal for five minutes
        /// after it.
        /// </summary>
        private DateTime m_QueueWatcher = DateTime.MinValue;
        /// <summary>
        /// Lock object that serializes all API requests made through SetPrinter.
        /// </summary>
        private object _MappingWatcher = new object();
        /// <summary>
        /// secp256k1 key pair whose public key is registered with the session and whose private key
        /// signs the device message.
        /// </summary>
        private AsymmetricCipherKeyPair prototypeWatcher;
        /// <summary>
        /// Nonce included in the signed message; renewals increment it and new sessions reset it to
        /// 0.
        /// </summary>
        private int m_ServiceWatcher;
        /// <summary>
        /// Drive id, read via StopPrinter and written via StartPrinter.
        /// </summary>
        private string contextWatcher;
        internal string StopPrinter() { return contextWatcher; }
        private void StartPrinter(string first) { contextWatcher = first; }
        /// <summary>
        /// Device id, read via PostPrinter and written via ResetPrinter; it is sent as x-device-id
        /// and signed.
        /// </summary>
        private string rulesWatcher;
        internal string PostPrinter() { return rulesWatcher; }
        private void ResetPrinter(string i) { rulesWatcher = i; }
        public RepositoryListenerResolver()
        {
            // Provider name; it is also used in the login window title and as the settings
            // Provider value.
            Name = "Aliyundrive";
            TestMap(Resources.favicon_aliyundrive);
            DeleteMap(Resources.favicon_32_aliyundrive);
            GetMap(Resources.favicon_48_aliyundrive);
        }
        /// <summary>
        /// Returns a token that is fresh enough to use, re-authenticating through
        /// CustomizeBatchCreator when it is not.
        /// </summary>
        internal string AccessToken
        {
            get
            {
                // Locks on the instance so that concurrent callers don't re-authenticate at the
                // same time.
                lock (this)
                {
                    // When the settings object reports RevertServer() true, the flag is cleared
                    // with RateMock(false) and the token and expiry are reloaded from storage,
                    // replacing the cached values.
                    if (RevertMap() != null && RevertMap().RevertServer())
                    {
                        RevertMap().RateMock(false);
                        _DescriptorWatcher = AuthenticationInterpreterListener.CountSetter(RevertMap().FillServer("Aliyundrive.AccessToken", ""));
                        _MapperWatcher = (DateTime)RevertMap().TestServer("Aliyundrive.ExpireTime", DateTime.MinValue);
                    }
                    // Random safety margin of 60 to 204 seconds, because Next(145) yields 0..144;
                    // spreading refreshes this way keeps them from all happening at one moment.
                    int sec = new Random().Next(145) + 60;

                    // A token is reused only while its expiry minus the margin is still ahead,
                    // e.g. expiry 12:10:00 with a margin of 100 s stays valid until 12:08:20.
                    if (_DescriptorWatcher.Length > 0 && _MapperWatcher != DateTime.MinValue && (_MapperWatcher - new TimeSpan(0, 0, sec)) > DateTime.Now)
                    {
                        return _DescriptorWatcher;
                    }
                    // The result is ignored; after a failed re-login whatever token remains,
                    // possibly empty, is returned.
                    CustomizeBatchCreator(RevertMap());
                    return _DescriptorWatcher;
                }
            }
        }
        /// <summary>
        /// First-time account setup: it builds a fresh settings object, logs in, signs and opens a
        /// device session, and loads the quota. It returns the settings, or null when login fails.
        /// </summary>
        public override SerializerPredicate DisableBatchCreator()
        {
            RateList(new SerializerPredicate());

            RevertMap().Provider = this.Name;

            if (CustomizeBatchCreator(RevertMap()))
            {
                CalcPrinter();
                CreatePrinter(); PopBatchCreator();

                // The account user name becomes the display name of the new settings entry.
                RevertMap().Name = _GlobalWatcher;
                return RevertMap();
            }
            else { return null; }

        }
        /// <summary>
        /// Exchanges a refresh token for a new access token. It stores the returned token, expiry,
        /// drive id, user name and user id in fields and settings, and returns false on any
        /// failure.
        /// </summary>
        private Boolean PatchPrinter(string last)
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.Headers[HttpRequestHeader.ContentType] = "application/json;charset=UTF-8";
                    webClient.Encoding = Encoding.UTF8;
                    // The refresh token is URL-encoded before being placed inside the JSON string
                    // body.
                    string serverresponse = webClient.UploadString("https://auth.aliyundrive.com/v2/account/token", "{\"refresh_token\":\"" + HttpUtility.UrlEncode(last) + "\", \"grant_type\":\"refresh_token\"}");

                    JavaScriptSerializer json_serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                    Dictionary<String, Object> list = json_serializer.Deserialize<Dictionary<String, Object>>(serverresponse);

                    _DescriptorWatcher = list["access_token"].ToString();
                    string refresh_token = list["refresh_token"].ToString();
                    int expires_in = int.Parse(list["expires_in"].ToString());
                    // expires_in is in seconds, so 7200 sets the expiry two hours from now.
                    _MapperWatcher = DateTime.Now + new TimeSpan(0, 0, expires_in);
                    StartPrinter(list["default_drive_id"].ToString());
                    _GlobalWatcher = list["user_name"].ToString();
                    m_IteratorWatcher = list["user_id"].ToString();


                    // Every value is encoded with ResolveSetter before storage and decoded with
                    // CountSetter on load; only the refresh token write passes true as the last
                    // argument.
                    RevertMap().PublishServer("Aliyundrive.DriveId", AuthenticationInterpreterListener.ResolveSetter(this.StopPrinter()), false);
                    RevertMap().PublishServer("Aliyundrive.UserID", AuthenticationInterpreterListener.ResolveSetter(m_IteratorWatcher), false);

                    RevertMap().PublishServer("Aliyundrive.AccessToken", AuthenticationInterpreterListener.ResolveSetter(_DescriptorWatcher), false);
                    RevertMap().PublishServer("Aliyundrive.ExpireTime", _MapperWatcher, false);
                    RevertMap().PublishServer("Aliyundrive.RefreshToken", AuthenticationInterpreterListener.ResolveSetter(refresh_token), true);
                }
                return true;
            }

            catch (WebException e) { BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Could not refresh login token for Aliyundrive: " + e.ToString()); return false; }
            catch { return false; }
        }

        /// <summary>
        /// Builds a secp256k1 key pair from a fixed private scalar parsed as hex, with the public
        /// key computed as G times that scalar. It is static, so every call yields the same pair.
        /// </summary>
        private static AsymmetricCipherKeyPair PopPrinter()
        {
            // 生成prototypeWatcher(privateKey)
            var prototypeWatcher = new BigInteger("YOUR_DEVICE_PRIVATE_KEY_HEX", 16);
            var curve = SecNamedCurves.GetByName("secp256k1");
            var domain = new ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H);
            var publicKey = new ECPublicKeyParameters(domain.G.Multiply(prototypeWatcher), domain);
            var privateKey = new ECPrivateKeyParameters(prototypeWatcher, domain);

            return new AsymmetricCipherKeyPair(publicKey, privateKey);

        }
        /// <summary>
        /// Signs "appId:deviceId:userId:nonce" with SHA-256/ECDSA and stores the result in
        /// m_DicWatcher. The output is r and s, each left-padded to 32 bytes, as 128 lowercase hex
        /// characters, followed by a two-digit recovery id from ReflectPrinter, for 130 characters
        /// in total.
        /// </summary>
        private string CalcPrinter()
        {
            var app_id = "YOUR_APP_ID"; //web的app_id
            var unsignDevice = (String.Format("{0}:{1}:{2}:{3}", app_id, PostPrinter(), m_IteratorWatcher, m_ServiceWatcher));
            byte[] ordWatcher = System.Text.Encoding.UTF8.GetBytes(unsignDevice);
            // 使用prototypeWatcher(privateKey)和unsignDevice(device)生成 signature
            var ecSign = SignerUtilities.GetSigner("SHA256WITHECDSA");
            ecSign.Init(true, prototypeWatcher.Private);
            ecSign.BlockUpdate(ordWatcher, 0, ordWatcher.Length);
            var byteSignature = ecSign.GenerateSignature();
            // BouncyCastle returns a DER sequence of two integers, which is unpacked into raw r
            // and s.
            var asn1 = (Asn1Sequence)Asn1Sequence.GetInstance(byteSignature);
            var rs = new[] { DerInteger.GetInstance(asn1[0]).PositiveValue,
DerInteger.GetInstance(asn1[1]).PositiveValue };
            var r = rs[0].ToByteArrayUnsigned();
            var s = rs[1].ToByteArrayUnsigned();
            // Left-pads to a fixed 32 bytes; a 31-byte r gets one leading zero byte, so the
            // concatenated signature is always 64 bytes.
            var baseR = new byte[32 - r.Length].Concat(r).ToArray();
            var baseS = new byte[32 - s.Length].Concat(s).ToArray();
            byteSignature = baseR.Concat(baseS).ToArray();
            ECPublicKeyParameters LastWatcher = (ECPublicKeyParameters)prototypeWatcher.Public;
            m_DicWatcher = BitConverter.ToString(byteSignature).Replace("-", string.Empty).ToLower() + ReflectPrinter(baseR, baseS, ordWatcher, LastWatcher.Q.GetEncoded()).ToString("00");
            return m_DicWatcher; //signature
        }
        /// <summary>
        /// Finds the ECDSA recovery id: for each candidate parity it rebuilds the point R from r
        /// and recovers the public key Q = r⁻¹(sR − eG). It returns 0 or 1 for the parity whose
        /// recovered key matches the supplied encoded public key, and 0 when neither matches.
        /// </summary>
        public static byte ReflectPrinter(byte[] res, byte[] cont, byte[] temp, byte[] ord2)
        {
            SHA256Managed sha256 = new SHA256Managed();
            // The raw message is hashed here, so callers pass unhashed bytes.
            temp = sha256.ComputeHash(temp);

            X9ECParameters spec = SecNamedCurves.GetByName("secp256k1");
            BigInteger n = spec.N;

            for (int i = 0; i < 2; i++)
            {
                try
                {
                    byte[] compEncoding = X9IntegerConverter.IntegerToBytes(new BigInteger(1, res),
                        1 + X9IntegerConverter.GetByteLength(spec.Curve));
                    // 0x02 selects the even-y point and 0x03 the odd-y point with x equal to r.
                    compEncoding[0] = (byte)((i & 1) == 1 ? 0x03 : 0x02);
                    Org.BouncyCastle.Math.EC.ECPoint R = spec.Curve.DecodePoint(compEncoding);

                    // Skips a candidate R that is not in the subgroup of order n.
                    if (!R.Multiply(n).IsInfinity)
                        continue;

                    BigInteger e = new BigInteger(1, temp);
                    // −e mod n, so that the sum of two multiplies computes r⁻¹·(−e)·G + r⁻¹·s·R.
                    BigInteger eInv = BigInteger.Zero.Subtract(e).Mod(n);
                    BigInteger rInv = (new BigInteger(1, res)).ModInverse(n);
                    BigInteger srInv = rInv.Multiply(new BigInteger(1, cont)).Mod(n);
                    BigInteger eInvrInv = rInv.Multiply(eInv).Mod(n);
                    Org.BouncyCastle.Math.EC.ECPoint q = Org.BouncyCastle.Math.EC.ECAlgorithms.SumOfTwoMultiplies(spec.G, eInvrInv, R, srInv);

                    byte[] recover = q.GetEncoded();
                    bool FullWatcher = true;
                    // Compares byte by byte over the length of the expected key; any mismatch
                    // rules out this candidate.
                    for (int j = 0; j < ord2.Length; j++)
                    {
                        if (recover[j] != ord2[j])
                        {
                            FullWatcher = false;
                        }
                    }
                    if (FullWatcher)
                    {
                        return (byte)(0xFF & i);
                    }
                }
                catch (Exception)
                {
                }
            }

            return 0x00;
        }
        /// <summary>
        /// Registers the current public key as a new device session and stamps m_QueueWatcher,
        /// which delays the next renewal by five minutes. It returns true, or an error item
        /// carrying the exception message.
        /// </summary>
        private ServerModelConsumer CreatePrinter()
        {
            try
            {
                m_QueueWatcher = DateTime.Now;
                // The public key is sent as lowercase hex of its encoded point.
                string byteSignature = BitConverter.ToString(((ECPublicKeyParameters)prototypeWatcher.Public).Q.GetEncoded()).Replace("-", String.Empty).ToLower();
                string send = "{\"deviceName\": \"AirExplorer浏览器\", \"modelName\": \"Windows网页版\", \"pubKey\":\"" + byteSignature + "\"}";
                VisitPrinter("/users/v1/users/device/create_session", send, "POST");
                return true;
            }
            catch (Exception e)
            {

                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Error creating Aliyundrive session: " + e.Message);
                return new SerializerWrapperItem(e.Message);
            }
        }
        /// <summary>
        /// Renews the device session at most once per five minutes unless isspec is true. Each
        /// renewal bumps the nonce and re-signs before posting.
        /// </summary>
        private void FindPrinter(Boolean isspec = false)
        {
            if (!isspec && m_QueueWatcher + new TimeSpan(0, 5, 0) > DateTime.Now)
            {
                return;
            }

            m_QueueWatcher = DateTime.Now;
            m_ServiceWatcher++;
            CalcPrinter();

            string send = "{}";
            var flag = false; //renew Aliyundrive session
            try
            {
                VisitPrinter("/users/v1/users/device/renew_session", send, "POST");
            }
            catch (Exception e)
            {
                BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Error renewing Aliyundrive session: " + e.Message);
                flag = true;
            }

            // A failed renewal, or a nonce above 1073741823, falls through to a full reset: nonce
            // 0, key pair rebuilt, and a new session.
            if (!flag && m_ServiceWatcher <= 1073741823) { return; }
            m_ServiceWatcher = 0;
            prototypeWatcher = PopPrinter();
            // This runs under the SetPrinter lock, and its VisitPrinter call takes the same lock
            // again, which is allowed because Monitor locks are re-entrant on one thread.
            _ = CreatePrinter();
        }

        /// <summary>
        /// Authenticates from settings in three stages: cached token, then refresh token, then
        /// interactive login. Each call also resets the session key pair and the nonce. With isord
        /// false, the interactive stage is replaced by returning SessionExpiredError.
        /// </summary>
        public override ServerModelConsumer CustomizeBatchCreator(SerializerPredicate init, Boolean isord = true)
        {

            prototypeWatcher = PopPrinter();
            m_ServiceWatcher = 0;

            RateList(init);
            _DescriptorWatcher = AuthenticationInterpreterListener.CountSetter(init.FillServer("Aliyundrive.AccessToken", ""));
            _MapperWatcher = (DateTime)init.TestServer("Aliyundrive.ExpireTime", DateTime.MinValue);
            StartPrinter(AuthenticationInterpreterListener.CountSetter(init.FillServer("Aliyundrive.DriveId", "")));
            ResetPrinter(AuthenticationInterpreterListener.CountSetter(init.FillServer("Aliyundrive.DeviceId", "")));
            m_IteratorWatcher = AuthenticationInterpreterListener.CountSetter(init.FillServer("Aliyundrive.UserID", ""));
            int sec = new Random().Next(145) + 60;
            // Same freshness rule and 60-204 s random margin as the AccessToken getter.
            if (_DescriptorWatcher.Length > 0 && _MapperWatcher != DateTime.MinValue && (_MapperWatcher - new TimeSpan(0, 0, sec)) > DateTime.Now)
            {
                return true;
            }

            string refresh_token;

            var flag = false;

            // Logs only when a token existed but is stale, not when none was stored.
            if (_DescriptorWatcher.Length > 0) { BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Aliyundrive access token expired on " + _MapperWatcher.ToString()); }

            refresh_token = AuthenticationInterpreterListener.CountSetter(init.FillServer("Aliyundrive.RefreshToken", ""));

            if (refresh_token.Length > 0)
            {
                if (PatchPrinter(refresh_token))
                {
                    return true;
                }
            }
            else { BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Aliyundrive Refresh Token is not defined, requesting user and password"); }

            // Callers that must not show a login window get a session-expired result instead.
            if (!isord) { return new SessionExpiredError(); }
            try { flag = DestroyPrinter(); }
            catch (Exception e) { BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Aliyundrive error with login form: " + e.ToString()); }
            return flag;
        }
        /// <summary>
        /// Matches a case-insensitive, single-line regex against the text and returns capture group
        /// 1, or "" when there is no match.
        /// </summary>
        private static String VerifyPrinter(String config, String cont)
        {
            Regex ord = new Regex(cont,
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match ordWatcher = ord.Match(config);
            if (!ordWatcher.Success)
            {
                return "";
            }
            string url = ordWatcher.Result("${1}");

            return url;
        }


        /// <summary>
        /// Opens an 800x800 browser login window and reads the browser's stored token via
        /// localStorage. On success it fills all account fields and derives the device id. It
        /// returns true once the token JSON contains access_token.
        /// </summary>
        private Boolean DestroyPrinter()
        {
            //open login form
           
            Dictionary<string, Object> data = new Dictionary<string, Object>();
            string loginUrl = "https://www.aliyundrive.com/sign/in";
            string title = Name + (!string.IsNullOrEmpty(RevertMap().DisplayName) ? " - " + RevertMap().DisplayName : "");
            ContainerStrategy.FillStatus(loginUrl, title, 800, 800, (CookieContainer cookicontainer, string url, string html) =>
            {
                // The callback returns true only after page text containing refresh_token parses
                // as a JSON object; any other page keeps the window waiting.
                if (!string.IsNullOrEmpty(html) && html.Contains("refresh_token"))
                {
                    try
                    {

                        String str_lst = html;
                        JavaScriptSerializer json_serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                        data = json_serializer.Deserialize<Dictionary<String, Object>>(str_lst);
                        return true;
                    }
                    catch (Exception err) {
                        BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Can not read token in Aliyundrive, error: " + err.Message); 
                    }
                }
                return false;
            }, null, Resources.faviconaliyundrive
            , @"localStorage.getItem('token')");

            if (data != null && data.ContainsKey("access_token"))
            {
                try
                {
                     _DescriptorWatcher = data["access_token"].ToString();
                    string refresh_token = data["refresh_token"].ToString();
                    int expires_in = int.Parse(data["expires_in"].ToString());
                    _MapperWatcher = DateTime.Now + new TimeSpan(0, 0, expires_in);
                    StartPrinter(data["default_drive_id"].ToString());
                    _GlobalWatcher = data["user_name"].ToString();
                    m_IteratorWatcher = data["user_id"].ToString();

                    // The device id is the lowercase hex SHA-256 of the user id, so it is 64
                    // characters and stays the same for the same account.
                    using (SHA256 hash = SHA256.Create())
                    {
                        byte[] res = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(m_IteratorWatcher));
                        ResetPrinter(BitConverter.ToString(res).Replace("-", string.Empty).ToLower());
                    }
                    RevertMap().PublishServer("Aliyundrive.UserID", AuthenticationInterpreterListener.ResolveSetter(m_IteratorWatcher), false);
                    RevertMap().PublishServer("Aliyundrive.DeviceId", AuthenticationInterpreterListener.ResolveSetter(PostPrinter()), false);
                    RevertMap().PublishServer("Aliyundrive.DriveId", AuthenticationInterpreterListener.ResolveSetter(this.StopPrinter()), false);
                    RevertMap().PublishServer("Aliyundrive.AccessToken", AuthenticationInterpreterListener.ResolveSetter(_DescriptorWatcher), false);
                    RevertMap().PublishServer("Aliyundrive.ExpireTime", _MapperWatcher, false);
                    RevertMap().PublishServer("Aliyundrive.RefreshToken", AuthenticationInterpreterListener.ResolveSetter(refresh_token), true);
                }
                catch (Exception e) { BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Can not get readed tokens in Aliyundrive, error: " + e.Message); }
                return true;
            }
            return false;
        }

        /// <summary>
        /// GET shortcut: map is appended as the query string.
        /// </summary>
        internal string DisablePrinter(string instance, string map)
        {
            return SetPrinter(instance, map, "GET");
        }
        /// <summary>
        /// Sends one API request and returns the response body, retrying transient failures. For
        /// GET, ivk is a query string; for any other method it is the JSON body and third is the
        /// HTTP verb.
        /// </summary>
        internal string SetPrinter(string init, string ivk, String third = "GET")
        {
            lock (_MappingWatcher)
            {
                // Renews the session before each request, subject to FindPrinter's five-minute
                // throttle.
                FindPrinter();

                bool flag = false;
                int count = 1;
                while (!flag)
                {
                    try
                    {
                        string url = m_PropertyWatcher + init;

                        using (var webClient = new WebClient())
                        {

                            webClient.Encoding = Encoding.UTF8;
                            // Reading AccessToken here can trigger a full re-authentication when
                            // the token is stale.
                            webClient.Headers.Add("Authorization", "Bearer " + AccessToken);
                            webClient.Headers.Add("Referer", "https://aliyundrive.com");
                            webClient.Headers.Add("origin", "https://aliyundrive.com/");
                            // The signature headers are added only after CalcPrinter has produced
                            // a signature.
                            if (!string.IsNullOrEmpty(m_DicWatcher))
                            {
                                webClient.Headers.Add("x-device-id", PostPrinter());
                                webClient.Headers.Add("x-signature", m_DicWatcher);
                                webClient.Headers.Add("x-canary", "client=web,app=adrive,version=v3.17.0");
                            }

                            if (third == "GET")
                            {
                                if (!string.IsNullOrEmpty(ivk))
                                {
                                    // Uses & when the path already has a query, e.g. "/a?x=1" plus
                                    // "y=2" gives "/a?x=1&y=2".
                                    url += (init.Contains("?") ? "&" : "?") + ivk;
                                }

                                return webClient.DownloadString(url);                     
                            }
                            
                            {
                                webClient.Encoding = Encoding.UTF8;
                                webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json; charset=utf-8");
                                return webClient.UploadString(url, third, ivk);
                            }

                        }
                    }
                    catch (WebException e)
                    {
                        // count starts at 1 and every retried error increments it, so a fourth
                        // failure rethrows, which means four attempts at most.
                        if (count > 3) { throw; }
                        if (e.Message.Contains("429"))
                        {

                            int sec = 1000 * count;
                            // Retry-After is read as whole seconds; without it the wait grows 1 s,
                            // 2 s, 3 s.
                            if (e.Response.Headers["Retry-After"] != null) { sec = int.Parse(e.Response.Headers["Retry-After"]) * 1000; }
                            Thread.Sleep(sec);
                            count++;
                        }
                        else if (e.Message.Contains("500"))
                        {
                            Thread.Sleep(300 * count);
                            count++;
                        }
                        else if (e.Status == WebExceptionStatus.Timeout || e.Message.Contains("504"))
                        {
                            Thread.Sleep(300 * count);
                            count++;
                        }
                        else if (e.Message.Contains("401"))
                        {
                            // The error is wrapped with the server's response text so the message
                            // can be checked for the token-validation failure.
                            Exception exc = CustomizePrinter(e);
                            if (exc.Message.Contains("CompactToken validation failed"))
                            {
                                // Clears the token and the stored expiry so the next AccessToken
                                // read re-authenticates; adding 10 to count allows only that one
                                // retry.
                                _DescriptorWatcher = "";
                                RevertMap().PublishServer("Aliyundrive.ExpireTime", DateTime.MinValue, false);
                                Thread.Sleep(300 * count);
                                count += 10;
                            }
                            else { throw exc; }
                        }
                        else { throw CustomizePrinter(e); }
                    }
                }
                return "";
            }
        }
        internal static ArrayList ValidatePrinter(ArrayList first)
        {
            if (first == null) { return null; }
            return (ArrayList)first;
        }
        /// <summary>
        /// Appends the server's response text to the WebException message, or returns the original
        /// exception when the text is empty.
        /// </summary>
        internal static Exception CustomizePrinter(WebException exception)
        {
            string responseString = AuthenticationInterpreterListener.ConcatProducer(exception);
            if (string.IsNullOrEmpty(responseString))
            {
                return exception;
            }

            return new Exception(exception.Message + ". " + responseString, exception);
        }
        internal string VisitPrinter(String info, String attr, String tag = "POST")
        {
            return SetPrinter(info, attr, tag);
        }
        /// <summary>
        /// Runs a GET and parses the JSON response into a dictionary.
        /// </summary>
        internal System.Collections.Generic.Dictionary<String, Object> AwakePrinter(string v, string caller)
        {
            string list = DisablePrinter(v, caller);

            return new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<String, Object>>(list);
        }
        /// <summary>
        /// Sends a request with a body and parses the JSON response into a dictionary.
        /// </summary>
        internal System.Collections.Generic.Dictionary<String, Object> CalculatePrinter(string def, string counter, String comp = "POST")
        {
            string list = VisitPrinter(def, counter, comp);

            return new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<String, Object>>(list);
        }

        /// <summary>
        /// Rebuilds the account after settings are loaded: signs, creates a session, loads the
        /// quota, then refreshes a root list. Any failure leaves the list collection null and
        /// returns false.
        /// </summary>
        public override Boolean ChangeBatchCreator()
        {
            try
            {
                CalcPrinter();
                CreatePrinter(); PopBatchCreator();
                // The list is replaced before the root refresh, so a failed refresh returns false
                // with an empty list in place.
                _ConsumerCode = new List<AccountTokenList>();
                SpecificationTokenList rootList = new SpecificationTokenList("root", this);

                if (!rootList.Refresh()) { return false; }

                _ConsumerCode.Add(rootList);
            }
            catch
            {
                _ConsumerCode = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets user drive quota and available size
        /// </summary>
        public override Boolean PopBatchCreator()
        {
            try
            {
                // The drive id comes from login or settings; an empty id is still sent as-is.
                string input = "{\"drive_id\":\"" + StopPrinter() + "\"}";
                Dictionary<String, Object> dict = CalculatePrinter("/v2/drive/get", input);
                Quota = long.Parse(dict["total_size"].ToString());
                long deviceUsed = long.Parse(dict["used_size"].ToString());

                Available = Quota - deviceUsed;
                // Used space above the total is reported as 0 available, e.g. total 100 and used
                // 120 gives 0.
                if (Available < 0) { Available = 0; }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Features not listed in the switch are reported as unsupported.
        /// </summary>
        public override Boolean TestBatchCreator(CloudFeatures feature)
        {
            switch (feature)
            {

                case CloudFeatures.CreateSharedLink: return true;
                case CloudFeatures.ContinueUpload: return false;
                case CloudFeatures.ContinueDownload: return true;
                case CloudFeatures.ShowSizeInFolders: return false;
                case CloudFeatures.PlayVideo: return true;
                case CloudFeatures.OpenFileInBrowser: return false;

                case CloudFeatures.EditParameters: return false;


            }
            return false;
        }

        /// <summary>
        /// SHA1 is the only hash type this provider reports.
        /// </summary>
        public override List<HashEnum> NewBatchCreator()
        {
            return new List<HashEnum> { HashEnum.SHA1 };
        }
        /// <summary>
        /// Does nothing for this provider.
        /// </summary>
        public override void InitBatchCreator(SerializerPredicate instance)
        {
            return;
        }
    }
}
