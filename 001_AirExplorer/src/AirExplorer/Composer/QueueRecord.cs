/*
 * Connects a cloud storage account to the explorer and lists its contents. CustomizeBatchCreator
 * reads the stored login, password, session and master key from the settings object, and
 * CollectIterator logs in. To log in, it asks the server for the account's salt, derives a
 * password key and hash (the legacy way or with PBKDF2-SHA512), then decrypts the returned master
 * key, private key and session id. Every API call goes through CancelIterator. CancelIterator
 * posts a JSON array with a rising sequence id and the session id, retries timeouts, HTTP 500 and
 * some negative result codes, and logs in again once on -15. ChangeBatchCreator then fetches all
 * nodes, records share keys and builds root and trash folders that Search walks, so login has to
 * succeed first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using AirExplorer.Items;
using System.Net;
using AirExplorer.Filter;
using AirExplorer.Properties;
using AirExplorer.Roles;
using Renci.Writers;
using AirExplorer.Listeners;
using AirExplorer.Services;
using AirExplorer.Lists;
using AirExplorer.Annotations;
using Renci.Common;

using Renci.Consumers;
using Renci.Instances;
using Renci.Schemes;

namespace AirExplorer.Composer {
    /// <summary>
    /// Mega cloud provider implementatiopn
    /// </summary>
    internal class QueueRecord : MappingCode {
        #region Separtor

        #region constructors & members

        /// <summary>
        /// Session id, appended as sid to every request when non-empty. It is loaded from the
        /// "Mega.Ses" setting, replaced after a successful login, and cleared when a stored session
        /// no longer works.
        /// </summary>
        private string m_ContextRecord;
        /// <summary>
        /// Master key, either decrypted during login or restored from the base64 "Mega.Mkey"
        /// setting. Login uses it to decrypt the private key, and a stored session is only reused
        /// when it is set.
        /// </summary>
        private byte[] _RulesRecord;
        /// <summary>
        /// Request sequence id, seeded randomly in the constructor and incremented once per
        /// CancelIterator call.
        /// </summary>
        private int _MappingRecord;
        /// <summary>
        /// Set to the login e-mail on success and used as the owner name of the root and trash
        /// folders.
        /// </summary>
        private string _ContainerRecord; // current session user
        /// <summary>
        /// Remembers the code that triggered a re-login, so a second -15 is returned instead of
        /// looping into another login.
        /// </summary>
        private int _lastLoginError;
        /// <summary>
        /// Share keys by node handle, filled from the "ok" array of the node listing; the first key
        /// seen for a handle is kept.
        /// </summary>
        private Dictionary<string, string> _shareKeys;
        /// <summary>
        /// Trash folder object created in ChangeBatchCreator alongside the root.
        /// </summary>
        private AccountTokenList _trashFolder;

        internal byte[] PrepareDic() {
            return _RulesRecord;
        }

        private void SetMasterKey(byte[] masterKey) {
            _RulesRecord = masterKey;
        }

        public Dictionary<string, string> RestartDic() {
            return _shareKeys;
        }

        private void SetShareKeys(Dictionary<string, string> shareKeys) {
            _shareKeys = shareKeys;
        }

        internal AccountTokenList InstantiateDic() {
            return _trashFolder;
        }

        private void SetTrashFolder(AccountTokenList trashFolder) {
            _trashFolder = trashFolder;
        }

        /// <summary>
        /// Returns the session id, and if it is empty, first logs in again using the current
        /// settings object.
        /// </summary>
        internal string IncludeDic() {
            if (m_ContextRecord.Length > 0) {
                return m_ContextRecord;
            }

            CustomizeBatchCreator(RevertMap());
            return m_ContextRecord;
        }

        /// <summary>
        /// Shows the settings dialog with the stored values (defaults True and 5) and writes them
        /// back only when the user confirms with OK.
        /// </summary>
        public override void InitBatchCreator(SerializerPredicate parameters) {
            using (var dialog = new CustomerAttributeService(bool.Parse(parameters.FillServer("Mega.DeleteToThrash", "True")),
                                                             (int) parameters.TestServer("Mega.Timeout", 5))) {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    parameters.PublishServer("Mega.DeleteToThrash", dialog.ViewDic().ToString(), false);
                    parameters.PublishServer("Mega.Timeout", dialog.SortDic(), false);
                }
            }
        }

        /// <summary>
        /// Describes the same two settings as parameter entries, using the same keys and defaults
        /// as the dialog.
        /// </summary>
        internal override List<ResolverModelConsumer> PostBatchCreator(SerializerPredicate parameters) {
            return new List<ResolverModelConsumer>
                       {
                           new ResolverModelConsumer(ResolverModelConsumer.ParameterKind.Boolean, "MOVETOTRASH", "Mega.DeleteToThrash", "True", parameters, null),
                           new ResolverModelConsumer(ResolverModelConsumer.ParameterKind.Numeric, "CONNECTIONTIMEOUT", "Mega.Timeout", 5, parameters, null)
                       };
        }

        /// <summary>
        /// The random start id keeps request ids from different instances apart, and the empty
        /// share-key dictionary lets CountIterator add to it directly.
        /// </summary>
        public QueueRecord() {
            Name = "Mega";
            TestMap(CloudMega.Properties.Resources.faviconmega);
            DeleteMap(CloudMega.Properties.Resources._32_mega);
            GetMap(CloudMega.Properties.Resources.favicon_48_mega);

            var r = new Random();
            _MappingRecord = r.Next();
            SetShareKeys(new Dictionary<string, string>());
        }
        #endregion

        #region public methods

        /// <summary>
        /// Implementation of low-level requests to Mega API
        /// returns the response or the error code as string,
        /// timeouts, server errors and temporary errors are retried
        /// all actions are performed on behalf of the current user
        /// </summary>     
        /// <returns></returns>
        /// <exception cref="Exception"></exception>        
        public string CancelIterator(string request, int timeout = 30) {
            const int MAX_RETRIES_HTTP = 10; // max retries on timeout or http 500
            const int MAX_RETRIES_ERROR = 13; // retries for results -3, -6 and -18 - could be reached limit the frequency of requests

            try {
                // Incremented before the loop, so all retries of one request reuse the same id.
                _MappingRecord++;
                var tries = 0;
                while (true) {
                    // wait before a retry
                    if (tries > 0) {
                        // Backoff grows per try: tries 1 gives 2*500 = 1000 ms, 2 gives 2000 ms, 3
                        // gives 4000 ms, 4 gives 8000 ms, and from 5 on min(32,20)*500 caps the
                        // wait at 10000 ms.
                        Thread.Sleep(Math.Min((int) Math.Pow(2, tries), 20) * 500);
                    }

                    var result = "";
                    var retry = false;
                    // A new client is made per attempt so that a doubled timeout takes effect on
                    // the retry.
                    using (var wc = new ConsumerRecord(timeout)) {
                        try {
                            wc.Headers.Add(HttpRequestHeader.UserAgent,
                                           $"{AuthenticationInterpreterListener.InitProducer()} {AuthenticationInterpreterListener.Version}");
                            result = wc.UploadString(
                                $"https://g.api.mega.co.nz/cs?id={_MappingRecord}" +
                                (!string.IsNullOrEmpty(m_ContextRecord)
                                     ? $"&sid={m_ContextRecord}"
                                     : ""),
                                request);
                        }
                        catch (WebException we) {
                            if (we.Status == WebExceptionStatus.Timeout) {
                                tries++;
                                // increase timeout value
                                if (timeout < 600) {
                                    // Starting at 30 s, the timeout goes 60, 120, 240, 480, then
                                    // 960; it stops growing once it reaches 600 or more.
                                    timeout *= 2;
                                }
                                // After the tenth timeout retry becomes false. result is still
                                // empty, so the error check below finds no code and the empty
                                // string is returned.
                                retry = tries < MAX_RETRIES_HTTP;
                            }
                            // server internal error?
                            else if (((HttpWebResponse) we.Response).StatusCode == HttpStatusCode.InternalServerError) {
                                retry = ++tries < MAX_RETRIES_HTTP;
                            }
                        }
                    }

                    if (retry) {
                        continue;
                    }

                    // error analysis
                    var regexMatch = new Regex(@"(^|\[)(\-\d+)", RegexOptions.Singleline).Match(result);
                    // no error
                    if (regexMatch == null || !regexMatch.Success) {
                        return result;
                    }

                    // Group 2 holds the signed number, so res is, for example, -18.
                    int res = int.Parse(regexMatch.Result("$2"));
                    switch (res) {
                    // retry codes
                    case -3:
                    case -6:
                    case -18:
                        // These codes share the tries counter with the HTTP retries and use the
                        // same backoff. Once the counter reaches 13, the raw response is returned
                        // rather than the bare code.
                        if (++tries >= MAX_RETRIES_ERROR) {
                            return result;
                        }
                        continue;
                    // try login one time
                    case -15:
                        // A -15 is answered by one login with the stored settings. A failed login
                        // throws, and a successful one repeats the request with the new sid.
                        if (_lastLoginError != res) {
                            _lastLoginError = res;
                            if (!(bool) CustomizeBatchCreator(RevertMap())) {
                                throw new Exception("Login error");
                            }
                            continue;
                        }
                        // Codes come back as strings such as "-15", which is why callers test
                        // StartsWith("-").
                        return res.ToString();
                    // not retry
                    default:
                        return res.ToString();
                    }
                }
            }
            catch (Exception) {
                throw;
            }
        }

        /// <summary>
        /// Starts from a fresh settings object marked with the provider and logs in, showing the
        /// dialog when needed. It returns the filled settings, or null on failure.
        /// </summary>
        public override SerializerPredicate DisableBatchCreator() {
            RateList(new SerializerPredicate());

            RevertMap().Provider = "Mega";

            return (bool) CustomizeBatchCreator(RevertMap()) ? RevertMap() : null;
        }

        /// <summary>
        /// Convert a string to an array of uint32 values as big endian bytes
        /// for key derivation
        /// </summary>
        /// <param name="text"></param>
        /// <returns>byte array, a multiple of 4 bytes long</returns>
        public byte[] RunIterator(string text) {
            uint[] aInt;
            int i;

            // Rounds up to whole uint values: 5 characters need (5+3)>>2 = 2 entries, and an empty
            // string gives an empty array.
            aInt = new uint[(text.Length + 3) >> 2];
            for (i = 0; i < text.Length; i++) {
                // Packs four characters per uint, the first in the top byte. For "abcde" the first
                // entry gets 'a'<<24, 'b'<<16, 'c'<<8 and 'd', and the second gets only 'e'<<24.
                aInt[i >> 2] |= (uint) (text[i] << 24 - (i & 3) * 8);
            }

            return aInt.SelectMany(x => {
                var arr = BitConverter.GetBytes(x);
                // Reversing on little-endian hosts makes each uint big-endian, so "abcde" yields
                // bytes 61 62 63 64 65 00 00 00.
                if (BitConverter.IsLittleEndian) {
                    Array.Reverse(arr);
                }

                return arr;
            }).ToArray();
        }

        /// <summary>
        /// password key and user hash for accounts without salt
        /// </summary>
        /// <param name="email">account e-mail</param>
        /// <param name="password">account password</param>
        /// <param name="passwordKey">derived password key</param>
        /// <returns>user hash</returns>
        private string WriteIterator(string email, string password, out byte[] passwordKey) {
            var passwordBytes = RunIterator(password);
            passwordKey = ProducerObserverSchema.ValidateDic(passwordBytes); // key

            // The e-mail is lowercased before hashing, so the hash does not depend on how the user
            // typed it.
            var lowerEmail = email.ToLowerInvariant();

            var hash = ProducerObserverSchema.CustomizeDic(lowerEmail, passwordKey);

            return hash;
        }

        private string CheckIterator(string email, string password, string salt, out byte[] passwordKey) {
            var saltBytes = RefCandidateProperty.ChangeDic(salt);

            var passwordBytes = RunIterator(password);

            // Derives 32 bytes with 100000 iterations of PBKDF2-SHA512 from the packed password
            // and the decoded salt.
            var derived = Pbkdf2Sha512.DeriveKey(32, passwordBytes, saltBytes, 100000);

            var authKey = new byte[derived.Length / 2];
            // The second half of the derived bytes becomes the auth key that is sent as the user
            // hash.
            Buffer.BlockCopy(derived, derived.Length / 2, authKey, 0, authKey.Length);

            var key = new byte[derived.Length / 2];
            // The first half becomes the password key that later decrypts the master key.
            Buffer.BlockCopy(derived, 0, key, 0, key.Length);

            passwordKey = key;

            var hash = RefCandidateProperty.OrderDic(authKey);

            return hash;
        }

        private void ExcludeIterator(string email, out string salt) {
            salt = null;
            try {
                // Pre-login query for the account; only its version and salt are used.
                var result = CancelIterator("[{\"a\":\"us0\",\"user\":\"" + email + "\"}]");

                var deserializer = new JavaScriptSerializer {MaxJsonLength = int.MaxValue};
                var data = ((object[]) deserializer.DeserializeObject(result))[0] as Dictionary<string, object>;

                // Only version "2" carries a salt. Any other version, or any failure caught below,
                // leaves salt null so the legacy derivation is chosen.
                if (data["v"].ToString() == "2") // account version with salt
                {
                    salt = data["s"] as string;
                }
            }
            catch {
            }
        }

        private ServerModelConsumer CollectIterator(string email, string password, string mfaCode) {
            try {
                // context exists?
                if (!string.IsNullOrEmpty(m_ContextRecord) && PrepareDic() != null) {
                    // A stored session is reused only if a quota request succeeds with it; then no
                    // password hashing or login request is made.
                    if (PopBatchCreator()) {
                        _ContainerRecord = email;
                        return (ServerModelConsumer) true;
                    }
                    // reset invalid context
                    m_ContextRecord = "";
                }

                string salt;
                ExcludeIterator(email, out salt);

                byte[] passwordKey;
                string pwdHash;
                // account without salt
                if (string.IsNullOrEmpty(salt)) {
                    pwdHash = WriteIterator(email, password, out passwordKey);
                }
                else {
                    // stronger alg
                    pwdHash = CheckIterator(email, password, salt, out passwordKey);
                }

                var request = "[{\"a\":\"us\",\"user\":\"" + email + "\",\"uh\":\"" + pwdHash + "\"";
                // mfa token
                if (!string.IsNullOrEmpty(mfaCode)) {
                    request += ",\"mfa\":\"" + mfaCode + "\"";
                }
                request += "}]";

                // Login gets a 180-second timeout instead of the default 30.
                var result = CancelIterator(request, 180);
                // no error
                if (!result.StartsWith("-")) {
                    var deserializer = new JavaScriptSerializer {MaxJsonLength = int.MaxValue};
                    var data = ((object[]) deserializer.DeserializeObject(result))[0] as Dictionary<string, object>;

                    var cyphPrivk = RefCandidateProperty.ChangeDic((string) data["k"]);
                    // master key decryption
                    SetMasterKey(ProducerObserverSchema.PatchDic(cyphPrivk, passwordKey));

                    // private key decryption
                    var cyphPrivkRsa = RefCandidateProperty.ChangeDic((string) data["privk"]);
                    // The encrypted private key is decrypted with the master key just set, so the
                    // order of these two steps matters.
                    var privk = ProducerObserverSchema.DisableDic(cyphPrivkRsa, PrepareDic());

                    // calulate SID
                    var s = RefCandidateProperty.MapDic(RefCandidateProperty.ChangeDic((string) data["csid"]));

                    // The decrypted private-key parts privk[0] to privk[2] turn the encrypted csid
                    // into the raw session id.
                    var csid = ProducerObserverSchema.SetDic(s, privk[0], privk[1], privk[2]);

                    //truncate a 43 bytes sesion id
                    m_ContextRecord = RefCandidateProperty.OrderDic(RefCandidateProperty.EnableDic<byte>(csid, 43, 0));

                    // Credentials and session data are written through ResolveSetter;
                    // CustomizeBatchCreator reads them back through CountSetter.
                    RevertMap().PublishServer("Mega.Login", AuthenticationInterpreterListener.ResolveSetter(email), false); // e-mail
                    RevertMap().PublishServer("Mega.Password", AuthenticationInterpreterListener.ResolveSetter(password), false); // encrypted password
                    RevertMap().PublishServer("Mega.Ses", AuthenticationInterpreterListener.ResolveSetter(m_ContextRecord), false);
                    RevertMap().PublishServer("Mega.Mkey", AuthenticationInterpreterListener.ResolveSetter(Convert.ToBase64String(PrepareDic())), true);

                    // The e-mail becomes both the account name in the settings and the current
                    // user.
                    _ContainerRecord = RevertMap().Name = email;

                    return (ServerModelConsumer) true;
                }

                // The server's error text is logged and login reports false.
                Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(Licensing.BridgeTokenLicense.LogImportance.Normal, "Mega login error: " + result);
                return (ServerModelConsumer) false;
            }
            catch (Exception ex) {
                // Exceptions are turned into a SerializerWrapperItem carrying the message, rather
                // than being thrown.
                return new SerializerWrapperItem(ex.Message);
            }
        }

        public override ServerModelConsumer CustomizeBatchCreator(SerializerPredicate value, bool showLogin = true) {
            // The settings object is registered first, so RevertMap inside the login steps refers
            // to this value.
            RateList(value);

            var login = AuthenticationInterpreterListener.CountSetter(value.FillServer("Mega.Login", ""));
            var password = AuthenticationInterpreterListener.CountSetter(value.FillServer("Mega.Password", ""));
            // The stored session is loaded before login so that CollectIterator can try to reuse
            // it.
            m_ContextRecord = AuthenticationInterpreterListener.CountSetter(value.FillServer("Mega.Ses", ""));
            var mKeyStored = AuthenticationInterpreterListener.CountSetter(value.FillServer("Mega.Mkey", ""));

            // An empty stored master key leaves the current one unchanged.
            if (!string.IsNullOrEmpty(mKeyStored)) {
                _RulesRecord = Convert.FromBase64String(mKeyStored);
            }

            ServerModelConsumer result = (ServerModelConsumer) false;
            // Without both login and password no request is made, and the result stays false.
            if (login.Length > 0 && password.Length > 0) {
                result = CollectIterator(login, password, null);
            }

            // On failure shows the login dialog when allowed; without a dialog a SessionExpiredError
            // is returned instead of plain false.
            return !(bool) result ? showLogin ? RemoveIterator(login, password) : new SessionExpiredError() : (ServerModelConsumer) true;
        }

        private ServerModelConsumer RemoveIterator(string email, string password) {
            var mfaCode = "";

            // The dialog can change the e-mail, password and MFA code by ref. Cancelling returns
            // false; otherwise login runs with the MFA code included.
            return ContainerStrategy.FlushStatus(ref email, ref password, ref mfaCode, CloudMega.Properties.Resources.faviconmega1, Name + " Login") ? CollectIterator(email, password, mfaCode) : (ServerModelConsumer) false;
        }

        public override bool ChangeBatchCreator() {
            try {
                // The folder list is rebuilt from scratch. The quota call also refreshes Quota and
                // Available before listing.
                _ConsumerCode = new List<AccountTokenList>();

                PopBatchCreator();

                var data = "[{\"a\":\"f\",\"c\":1,\"r\":1}]";
                // The setting is in minutes: the default 5 gives a 300-second timeout for the full
                // node listing.
                var timeout = 60 * (int) RevertMap().TestServer("Mega.Timeout", 5);
                var result = CancelIterator(data, timeout);

                var deserializer = new JavaScriptSerializer();
                deserializer.MaxJsonLength = int.MaxValue;
                deserializer.MaxJsonLength = int.MaxValue;

                var dic = ((object[]) deserializer.DeserializeObject(result))[0] as Dictionary<string, object>;
                CountIterator(dic);
                // groups[0] groups nodes by handle "h" and groups[1] by parent "p"; the root and
                // trash folders share both lookups.
                var groups = ResolveIterator((object[]) dic["f"]);
                var parent = new TemplateRecord("", _ContainerRecord, this, groups);
                _ConsumerCode.Add(parent);
                // The trash folder uses the id "trash", which RevertIterator can find; the root
                // uses "".
                SetTrashFolder(new TemplateRecord("trash", _ContainerRecord, this, groups));
                _ConsumerCode.Add(InstantiateDic());
            }
            catch (InvalidProgramException) {
                throw;
            }
            catch {
                _ConsumerCode = null;
                return false;
            }

            return true;
        }

        internal static List<ILookup<string, object>> ResolveIterator(object[] nodes) {
            // ToLookup tolerates repeated keys, so all children of one parent stay together under
            // its handle.
            var r = nodes.ToLookup(itemProperties => (string)(itemProperties as Dictionary<String, object>)["p"]);
            var r1 = nodes.ToLookup(itemProperties => (string)(itemProperties as Dictionary<String, object>)["h"]);
            return new List<ILookup<string, object>>() { r1, r };
        }

        public void CountIterator(Dictionary<string, object> response) {
            // Responses without shared folders have no "ok" array and add nothing.
            if (!response.ContainsKey("ok")) {
                return;
            }

            foreach (Dictionary<string, object> k in (object[]) response["ok"])
            {
                // Already known handles keep their first key, so repeated listings do not throw on
                // Add.
                if (!RestartDic().ContainsKey((string)k["h"])) {
                    RestartDic().Add((string)k["h"], (string)k["k"]);
                }
            }
        }

        public override bool PopBatchCreator() {
            var result = "";
            try {
                // Asks for storage and transfer quota. Only mstrg (total) and cstrg (used) are
                // read.
                result = CancelIterator("[{\"a\":\"uq\",\"strg\":1,\"xfer\":1,\"pro\":1}]");

                var deserializer = new JavaScriptSerializer
                                       {
                                           MaxJsonLength = int.MaxValue
                                       };
                var data = ((object[]) deserializer.DeserializeObject(result))[0] as Dictionary<string, object>;

                Quota = (long) data["mstrg"];
                var used = long.Parse(data["cstrg"].ToString());
                // For example, a total of 50000 and 20000 used leaves Available at 30000.
                Available = Quota - used;
            }
            catch {
                // Any failure, including a bad session or an unexpected response shape, returns
                // false; CollectIterator relies on this.
                return false;
            }

            return true;
        }

        internal AccountTokenList RevertIterator(string id) {
            // Linear search by Id over the top-level folders only; it returns null when nothing
            // matches.
            foreach (AccountTokenList item in _ConsumerCode)
            {
                if (item.Id == id) {
                    return item;
                }
            }

            return null;
        }

        public override bool TestBatchCreator(CloudClient.Model.CloudFeatures feature) {
            switch (feature) {
            case CloudClient.Model.CloudFeatures.PlayVideo:
                    return true;
                case CloudClient.Model.CloudFeatures.OpenFileInBrowser:
                case CloudClient.Model.CloudFeatures.ContinueDownload:
                case CloudClient.Model.CloudFeatures.ContinueUpload:
                    return false;
                case CloudClient.Model.CloudFeatures.CreateSharedLink:
                case CloudClient.Model.CloudFeatures.EditParameters:
                case CloudClient.Model.CloudFeatures.NeedsFullDownload:
                    return true;
                default:
                    return false;
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// recurrent search in virtual directory objects by attributes
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="selection"></param>
        /// <returns></returns>
        private List<PrototypeCode> RateDic(AccountTokenList directory, TagObserverSchema selection) {
            var res = new List<PrototypeCode>();
            try {
                //filter files
                if (directory.Files != null) {
                    foreach (PrototypeCode node in directory.Files) {
                        if (selection.FillCallback(node)) {
                            res.Add(node);
                        }
                    }
                }

                // next directories
                if (directory.DestroyMap() != null) {
                    foreach (AccountTokenList node in directory.DestroyMap()) {
                        if (selection.FillCallback(node)) {
                            res.Add(node);
                        }

                        var child_r = RateDic(node, selection);
                        res.AddRange(child_r); // r may be empty list                       
                    }
                }
            }
            catch {
                return res; // empty or find results
            }

            return res;
        }

        public override void Search(TagObserverSchema filter) {
            // _ConsumerCode[0] is the root added first by ChangeBatchCreator, so the listing must
            // have run before searching.
            var r = RateDic(_ConsumerCode[0], filter); // root directory searching
            filter.ViewCallback(r);
        }
        #endregion

        internal static void ConcatDic(string data, ExpressionObserverWriter writer) {
            // Converts the string with MoveStatus and writes the resulting bytes; a null result
            // writes nothing.
            PushDic(ContainerStrategy.MoveStatus(data), writer);
        }

        internal static void PushDic(byte[] data, ExpressionObserverWriter writer) {
            if (data != null) {
                writer.OrderIterator(data);
            }
        }

        #endregion
    }
}
