/*
 * Connects the program to the Mega storage service: it logs an account in, keeps the session id
 * and the decrypted master key, and sends every API call as a JSON POST through DoMegaRequest,
 * which retries on some error codes and logs in again on -15. DoLogin restores stored values from
 * the Account, then doLogin either checks the cached session with a quota call or derives a
 * password key and decodes a new session. Initialize must follow a login: it fetches the node
 * list, fills SharedKeyMap and builds the two roots that Search and the folder objects read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using CloudClient.Model;
using CloudClient.Platform;
using CloudClient.Plugins;
using CloudClient.Export;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CloudMega.Properties;
using MegaWeb;
using Extensions;
using MegaCrypto;
using System.Threading;
namespace CloudMega
{
    [PluginName("Mega")]
    [PluginDescription("Mega plugin")]
    public class CloudProviderMega : ICloudProvider
    {
		#region Variables
        /// <summary>
        /// Session id appended to every request as "&amp;sid=". It is empty or null until a login
        /// sets it, and doLogin clears it when the cached session fails its quota check.
        /// </summary>
        private string sid;
        /// <summary>
        /// Master key decrypted at login. It is stored base64-encoded in the account so DoLogin can
        /// restore it, and it is used to decrypt the private key.
        /// </summary>
        private byte[] masterkey;
        /// <summary>
        /// Request id sent as "?id=". It starts at a random value and is incremented once per
        /// DoMegaRequest call, not once per retry.
        /// </summary>
        private int seqno;
        private string lastLoginUser;
        /// <summary>
        /// Only ever set to -15, so DoMegaRequest tries an automatic re-login only on the first -15
        /// this instance receives.
        /// </summary>
        private int lastError;
        /// <summary>
        /// Maps a share handle ("h") to its key ("k") from the "ok" list of the node fetch. The
        /// first key seen for a handle is kept.
        /// </summary>
        public Dictionary<string, string> SharedKeyMap { get; private set; }
        /// <summary>
        /// Holds the second root, with id "VIRTUAL", that Initialize creates beside the main root.
        /// </summary>
        private ICloudFolder Trash;
        internal const string PropertyItemId = "h";
        internal const string PropertyParentId = "p";
        internal const string PropertyCredentialsUser = "Mega.Login";
        internal const string PropertyCredentialsPassword = "Mega.Password";
        internal const string PropertySid = "Mega.Ses";
        internal const string PropertyMasterkey = "Mega.Mkey";
        internal const string PropertyMoveToTrashBin = "ForceDelete";
        #endregion
        [DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
        private static extern bool StrongNameSignatureVerificationEx(string wszFilePath, bool fForceVerification, ref bool pfWasVerified);
		#region Properties
        internal byte[] GetMasterKey()
        {
            return masterkey;
        }

        private void SetMasterKey(byte[] value)
        {
            masterkey = value;
        }

        internal ICloudFolder GetSecondaryRoot()
        {
            return Trash;
        }

        private void SetSecondaryRoot(ICloudFolder value)
        {
            Trash = value;
        }

        /// <summary>
        /// An empty session triggers a full DoLogin with the current account before the id is
        /// returned.
        /// </summary>
        internal string GetSessionId()
        {
            if (sid.Length > 0) return sid;

            DoLogin(this.LoggedAccount);
            return sid;
        }
		#endregion Properties
		#region Constructor
        /// <summary>
        /// Creates a new CloudProviderMega
        /// </summary>
        public CloudProviderMega()
			:base()
        {
            this.Name = "Mega";
            this.Icon16x16 = CloudMega.Properties.Resources.logo16x16;
            this.Icon32x32 = CloudMega.Properties.Resources.logo32x32;
            this.Icon48x48 = CloudMega.Properties.Resources.logo48x48;

            Random r = new Random();
            seqno = r.Next();
            this.SharedKeyMap = new Dictionary<string, string>();
        }
		#endregion Constructor

        
        #region Methods

        /// <summary>
        /// Posts one JSON batch and returns the raw body, or a negative error code as a string. The
        /// loop repeats the same request with the same seqno. Timeouts and HTTP 500 responses retry
        /// up to ten times, and the codes -3, -18 and -6 retry while the shared counter is below
        /// 13. The first -15 triggers a re-login and a retry. Any other error code is returned as
        /// text such as "-9".
        /// </summary>
        public string DoMegaRequest(string json)
        {
            try
            {
                seqno++;

                var counter = 0;
                do
                {
                    // The delay is min(2^counter, 2) × 500 ms. Since 2^counter is at least 2 once
                    // counter reaches 1, every retry waits 1000 ms.
                    if(counter > 0)
                        Thread.Sleep(Math.Min((int) Math.Pow(2, counter), 2)*500);

                    string res = "";

                    using (TimeoutWebClient client = new TimeoutWebClient())
                    {
                        try
                        {
                            client.Headers.Add(HttpRequestHeader.UserAgent, Utils.ProgramNameShort + "/" + Utils.Version);
                            res = client.UploadString("https://g.api.mega.co.nz/cs?id=" + seqno + (!String.IsNullOrEmpty(sid)?"&sid=" + sid:""), json);
                        }
                        catch (WebException we)
                        {
                            // After the tenth failed attempt the loop falls through with res still
                            // "", and that empty string is returned.
                            if(we.Status==WebExceptionStatus.Timeout)
                            {
                                counter++;
                                if (counter < 10)
                                    continue;
                            }
                            else if (((HttpWebResponse)we.Response).StatusCode == HttpStatusCode.InternalServerError)
                            {
                                counter++;
                                if (counter < 10)
                                    continue;
                            }
                        }
                    }

                    int retries = 13;
                    // The whole body is read as an error code only when it is a minus sign
                    // followed by one to three digits, and the code keeps its sign. A JSON array
                    // never matches.
                    var match = (Regex.Match(res, @"^-(?<error>\d{1,3})$", RegexOptions.Singleline));
                    if (match != null && match.Success)
                    {
                        int error = -int.Parse(match.Result("${error}"));
                        if (error == -3 || error == -18 || error == -6)
                        {
                            counter++;
                            if (counter < retries)
                                continue;
                            else
                                return res;
                        }
                        else if (error == -15 && lastError != error)
                        {
                            lastError = error;
                            // A successful login replaces sid, so the retry is sent with the new
                            // session. A failed login breaks out of the loop to the "Connection
                            // problem" exception.
                            if (DoLogin(this.LoggedAccount))
                                continue;
                            else
                                break;
                        }

                        return error.ToString();
                    }

                    return res;
                } 
                while (true);
                throw new Exception("Connection problem, retry again later.");
            }
            catch (Exception ex)
            {
                throw;
            }
        }
		#endregion Methods
		#region ICloudProvider methods
        /// <summary>
        /// Adds an account
        /// </summary>
        public override Account AddAccount()
        {
            // Creates a blank account. DoLogin finds no stored credentials in it and therefore
            // falls through to the login prompt.
            LoggedAccount = new Account();
            LoggedAccount.Provider = "Mega";
            if (DoLogin(LoggedAccount))
                return LoggedAccount;
            return null;
        }

        /// <summary>
        /// Reverses the byte order of a 32-bit value. For example, 0x11223344 becomes 0x44332211.
        /// </summary>
        private static uint swap32(uint value)
        {
            return ((value & 0xff) << 24) + ((value & 0xff00) << 8) +
            ((value & 0xff0000) >> 8) + ((value & 0xff000000) >> 24);
        }

        /// <summary>
        /// Byte-swaps a copy of each integer before the raw block copy. On a little-endian machine
        /// each integer therefore lands in the output in big-endian order, four bytes per integer.
        /// </summary>
        private static byte[] int32aToBin(int[] a)
        {
            int[] r = new int[a.Length];
            Array.Copy(a, r, a.Length);
            for (int i = 0; i < r.Length; i++)
                r[i] = (int)swap32((uint)r[i]);

            var data = new byte[r.Length * 4];
            Buffer.BlockCopy(r, 0, data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// Packs the text four characters per integer, with the first character in the top byte.
        /// For example, "abcde" gives two integers: 'a'..'d' fill the first, and 'e' sits in the
        /// top byte of the second with the other bytes zero.
        /// </summary>
        private byte[] PrepareKey(string text)
        {
            //text to integers m 
            int[] m = new int[(text.Length + 3) >> 2];
            char[] bytes = text.ToCharArray();
            for (int i = 0; i < text.Length; i++)
                m[i >> 2] |= bytes[i] << (24 - (i % 4) * 8);

            return int32aToBin(m);
        }

        /// <summary>
        /// Used when the account has no salt. The parameter named masterkey receives the password.
        /// The stretched key goes out through key to decrypt the master key, and the hash of the
        /// lower-cased email becomes the "uh" value.
        /// </summary>
        private string StringHash(string email, string masterkey, out byte[] key)
        {
            var pkey = PrepareKey(masterkey);
            key = CryptoHelper.StretchKey(pkey);
            return CryptoHelper.HashToken(email.ToLowerInvariant(), key);
        }

        /// <summary>
        /// Used when the account has a salt. PBKDF2 with 100000 iterations yields 32 bytes. The
        /// first 16 bytes are returned through key to decrypt the master key, and the last 16,
        /// URL-safe base64-encoded, become the "uh" value.
        /// </summary>
        private string DeriveKeyV2(string email, string password, string salt, out byte[] key)
        {
            var dsalt = EncodingHelper.FromUrlSafeBase64(salt);
            var derived = Pbkdf2.DeriveBytes(32, PrepareKey(password), dsalt, 100000);
            var userHash = new byte[derived.Length / 2];
            
            //second half of the generated derived key is for the client lookup
            Buffer.BlockCopy(derived, derived.Length/2, userHash, 0, userHash.Length);
            //first half of the generated derived key is used for decryption
            var passwordKey = new byte[derived.Length / 2];
            Buffer.BlockCopy(derived, 0, passwordKey, 0, passwordKey.Length);
            key = passwordKey;
            return EncodingHelper.ToUrlSafeBase64(userHash);
        }

        /// <summary>
        /// Asks the "us0" call for the account's salt. Salt stays null when the result is not
        /// "SUCCESS" or when any step throws, and the caller then uses StringHash.
        /// </summary>
        private void GetUserSalt(string email, out string salt)
        {
            salt = null;
            try
            {
                var req = "[{\"a\":\"us0\",\"user\":\"" + email + "\"}]";
                var res = DoMegaRequest(req);

                var info =
                    (((object[])
                         new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.DeserializeObject(res))[0] as
                     Dictionary<string, object>);
                if (info["result"].ToString() != "SUCCESS") return;
                salt = info["s"] as string;
            }
            catch { }
        }

        /// <summary>
        /// Login
        /// </summary>
        private bool doLogin(string user, string password, string mfa)
        {
            try
            {
                // A stored session and master key are checked with a quota call first. If it
                // succeeds, no password work is done. If it fails, sid is cleared before the full
                // login so the "us" request is sent without the old session.
                if (!String.IsNullOrEmpty(sid) && GetMasterKey() != null)
                {
                    var ret = RefreshQuota();
                    if (ret)
                    {
                        lastLoginUser = user;
                        return true;
                    }
                    sid = "";
                }

                string salt;
                GetUserSalt(user, out salt);
                string hash;
                byte[] pkey;
                if (!String.IsNullOrEmpty(salt))
                {
                    hash = DeriveKeyV2(user, password, salt, out pkey);
                }
                else
                {
                    hash = StringHash(user, password, out pkey);
                }

                // The optional "mfa" field is added only when a code was entered. DoLogin passes
                // null, so a stored-credential login never sends one.
                string mfaResponse = "[{\"a\":\"us\",\"user\":\"" + user + "\",\"uh\":\"" + hash + "\"";

                if (!String.IsNullOrEmpty(mfa))
                {
                    mfaResponse = mfaResponse + ",\"mfa\":\"" + mfa + "\"";
                }

                mfaResponse += "}]";

                string response = DoMegaRequest(mfaResponse);
                // An error reply is a bare code such as "-9" rather than a JSON array, so any body
                // not starting with "[" is treated as a failed login.
                if (!response.StartsWith("["))
                {
                    Log.Instance.DoLog(Log.LogImportance.Medium, "Login Error: " + response);
                    return false;
                }

                var res =
                (((object[])
                     new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.DeserializeObject(response))[0] as
                 Dictionary<string, object>);

                var encryptedMasterKey = EncodingHelper.FromUrlSafeBase64(res["k"] as string);
                // The key derived from the password unlocks the master key, and the master key in
                // turn decrypts the private key parts read from "privk".
                SetMasterKey(CryptoHelper.DecryptBlocks(encryptedMasterKey, pkey));

                BigNumber[] privatekey = CryptoHelper.ParseMpis(EncodingHelper.FromUrlSafeBase64(res["privk"] as string), GetMasterKey());
                // The session id is recovered by modular exponentiation of "csid" with the first
                // three private key numbers. The sid is then taken from that result using SubArray
                // with 43 and 0.
                var sessionBytes = CryptoHelper.ModularExponentiate(EncodingHelper.ToMpi(EncodingHelper.FromUrlSafeBase64(res["csid"] as string)), privatekey[0], privatekey[1], privatekey[2]);
                this.sid = EncodingHelper.ToUrlSafeBase64(EncodingHelper.SubArray<byte>(sessionBytes, 43, 0));
                
                // User, password, session and master key are saved protected, so the next DoLogin
                // can reuse the session without prompting.
                LoggedAccount.SetProperty(PropertyCredentialsUser,
                    CloudClient.Export.Utils.ProtectString(user), false);
                LoggedAccount.SetProperty(PropertyCredentialsPassword,
                    CloudClient.Export.Utils.ProtectString(password), false);
                LoggedAccount.SetProperty(PropertySid,
                    CloudClient.Export.Utils.ProtectString(this.sid), false);
                LoggedAccount.SetProperty(PropertyMasterkey,
                    CloudClient.Export.Utils.ProtectString(Convert.ToBase64String(GetMasterKey())), false);
                LoggedAccount.Name = user;
                lastLoginUser = user;
            }
            catch
            {
                // Any parse, decode or network exception during login is reported only as false.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does login to cloud provider using account parameter
        /// </summary>
        public override bool DoLogin(Account account)
        {
            LoggedAccount = account;
            // The stored sid and master key are loaded before doLogin, which lets doLogin try the
            // cached session first.
            string user = CloudClient.Export.Utils.UnProtectString(account.GetPropertyString(PropertyCredentialsUser, ""));
            string password = CloudClient.Export.Utils.UnProtectString(account.GetPropertyString(PropertyCredentialsPassword, ""));
            sid = CloudClient.Export.Utils.UnProtectString(account.GetPropertyString(PropertySid, ""));
            string masterkey = CloudClient.Export.Utils.UnProtectString(account.GetPropertyString(PropertyMasterkey, ""));

            if (!String.IsNullOrEmpty(masterkey))
            {
                SetMasterKey(Convert.FromBase64String(masterkey));
            }

            bool result = false;
            if (user.Length > 0 && password.Length > 0)
            {
                result = doLogin(user, password, null);
            }

            // The prompt is shown when the stored credentials are missing or rejected. It is
            // seeded with whatever user and password were stored.
            return result || PromptForLogin(user, password);
        }

        private bool PromptForLogin(string user, string password)
        {
            string mfa = "";
            // doLogin runs only when the dialog returns true, with the multi-factor code the user
            // entered.
            return PlatformUtils.GetUserAndPassword(ref user, ref password, ref mfa, Resources.logo32x32.GetThumbnailImage(32, 32, null, IntPtr.Zero), Name + ": Login...", true) && doLogin(user, password, mfa);
        }

        /// <summary>
        /// Initializes the provider
        /// </summary>
        public override bool Initialize()
        {
            try
            {
                this._Roots = new List<ICloudFolder>();

                // The result is ignored here; only the node fetch below decides whether
                // initialization succeeds.
                RefreshQuota();

                var myfsreq = "[{\"a\":\"f\", \"c\":1, \"r\":1}]";
                string response = DoMegaRequest(myfsreq);

                var res =
                    (((object[])new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.DeserializeObject(response))
                        [0] as Dictionary<string, object>);
                
                ReloadSharedKeyMap(res);

                // Each node in "f" must have both "h" and "p" keys, or the dictionary indexer
                // throws and Initialize returns false.
                var lookups = GroupByKeys((object[]) res["f"]);
                
                var root = new MegaFolder("", lastLoginUser, this, lookups);
                this._Roots.Add(root);

                // Both roots share the same lookups, so they resolve children from one snapshot of
                // the node list.
                SetSecondaryRoot(new MegaFolder("VIRTUAL",  lastLoginUser, this, lookups));
                _Roots.Add(GetSecondaryRoot());

            }
            catch (InvalidProgramException)
            {
                // This exception is rethrown, while any other failure leaves _Roots null and
                // returns false.
                throw;
            }
            catch
            {
                this._Roots = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the lookup by node id at index 0 and the lookup by parent id at index 1. Callers
        /// depend on this order.
        /// </summary>
        internal static List<ILookup<string, object>> GroupByKeys(object[] arr)
        {
            var lByPath =
                arr.ToLookup(
                    itemProperty => (string)((itemProperty as Dictionary<string, object>)[PropertyParentId]));
            var lById = arr.ToLookup(itemProperty => (string)((itemProperty as Dictionary<string, object>)[PropertyItemId]));

            return new List<ILookup<string, object>>() { lById, lByPath };
        }

        public void ForceReloadSharedKeyMap()
        {
            var myfsreq = "[{\"a\":\"f\", \"c\":1, \"r\":1}]";
            var response = DoMegaRequest(myfsreq);

            var res =
                (((object[])new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.DeserializeObject(response))
                    [0] as Dictionary<string, object>);
            ReloadSharedKeyMap(res);
        }

        /// <summary>
        /// Adds only handles not already present. A response without "ok" leaves the map unchanged.
        /// </summary>
        public void ReloadSharedKeyMap(Dictionary<string, object> properties)
        {
            if (!properties.ContainsKey("ok")) return;

            foreach (var kvp in (object[])properties["ok"])
            {
                var kvpProps = kvp as Dictionary<string, object>;
                if (this.SharedKeyMap.ContainsKey((string)kvpProps["h"])) continue;
                this.SharedKeyMap.Add((string)kvpProps["h"], (string)kvpProps["k"]);
            }
        }

        /// <summary>
        /// Refreshes the account quota
        /// </summary>
        public override bool RefreshQuota()
        {
            string response = "";
            try
            {
                response = DoMegaRequest("[{\"a\":\"uq\", \"strg\":1, \"xfer\":1}]");
                var res = ((object[])new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.DeserializeObject(response))[0] as Dictionary<string, object>;
                // Available is the maximum minus the used storage. For example, an "mstrg" of 50
                // and a "cstrg" of 20 give 30. Any failure returns false, and the quota values may
                // stay as before.
                this.Quota = (long)res["mstrg"];
                var u = long.Parse(res["cstrg"].ToString());
                this.Available = this.Quota - u;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Linear scan over the roots; returns null if no root has the id.
        /// </summary>
        internal ICloudFolder FindRootById(string id)
        {
            foreach (ICloudFolder root in _Roots)
                if (root.Id == id) return root;
            return null;
        }

        public override bool SupportsFeature(CloudFeatures cloudFeature)
        {
            switch (cloudFeature)
            {
                // Copy, move and rename (offered) and create, download and upload are not features
                // the program asks about; the account's settings dialog is its EditParameters.
                case CloudFeatures.EditParameters:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Resursive function to search files and folders on cloud
        /// </summary>
        List<ICloudItem> lookForFilesAndFolders(ICloudFolder folder, string searchFor)
        {
            List<ICloudItem> list = new List<ICloudItem>();

            try
            {
                if (folder.Files != null)
                {
                    foreach (ICloudItem file in folder.Files)
                    {
                        if (file.Name.ToLower().Contains(searchFor.ToLower()))
                        {
                            list.Add(file);
                        }
                    }
                }
                if (folder.SubDirectories != null)
                {
                    foreach (ICloudFolder subFolder in folder.SubDirectories)
                    {
                        if (subFolder.Name.ToLower().Contains(searchFor.ToLower()))
                        {
                            list.Add(subFolder);
                        }

                        List<ICloudItem> tmp = lookForFilesAndFolders(subFolder, searchFor);
                        list.AddRange(tmp);
                    }
                }
            }
            catch
            {
                return list;
            }
            return list;
        }

        /// <summary>
        /// Searches for folders and files
        /// </summary>
        public override void Search(SearchHandler handler)
        {
            // Only the first root is searched, so items under the "VIRTUAL" root never appear in
            // results.
            List<ICloudItem> list = lookForFilesAndFolders(_Roots[0], handler.Text);

            handler.InvokeResultsFound(list, true);
        }
        #endregion

		#region ICloudProvider configuration
        public override void EditParameters(Account _config)
        {
            // The "ForceDelete" property defaults to "False" and is written back only when the
            // dialog closes with OK.
            using (var form = new FormConfigMega(bool.Parse(_config.GetPropertyString(PropertyMoveToTrashBin, Boolean.FalseString))))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    _config.SetProperty(PropertyMoveToTrashBin, form.MoveToTrash.ToString(), false);
                }
            }
        }
        #endregion    
    }

}
