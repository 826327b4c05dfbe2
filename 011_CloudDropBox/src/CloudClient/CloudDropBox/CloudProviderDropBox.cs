/*
 * Connects the program's cloud plugin model to a Dropbox account through Dropbox's version 1 HTTP
 * API, sending the OAuth2 bearer token as an Authorization header. AddAccount or DoLogin must run
 * first: they set _account and the token, which the Token getter, RefreshQuota, Initialize and
 * Search all read. A token saved on the account is reused without asking the user, and a login
 * dialog opens only when there is none. Initialize builds one root folder named after the
 * account's display name, which RefreshQuota fills in, and Search maps each JSON result to a
 * folder or file object by its is_dir flag.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using System.Web;
using CloudClient.Model;
using CloudClient.Export;
using CloudClient.Plugins;
using CloudClientCloudDropBox;

using System.Security.Cryptography;
using System.Web.Script.Serialization;
using CloudDropBox.Properties;

namespace CloudClient.CloudDropBox
{
    [PluginName("DropBox")]
    [PluginDescription("dropbox.com plugin")]
    public class CloudProviderDropBox : ICloudProvider
    {
        internal static string APP_KEY = "YOUR_DROPBOX_APP_KEY";
        internal static string CALLBACK_URL = "http://callback.example/OAuth2.html";
        /// <summary>
        /// Static initializers run in textual order, so APP_KEY and CALLBACK_URL must stay above
        /// this line. If they moved below, the concatenation would read them as null.
        /// response_type=token asks Dropbox to return the token directly to the redirect, with no
        /// code exchange.
        /// </summary>
        internal static string AUTHORIZE_URL = "https://www.dropbox.com/1/oauth2/authorize?response_type=token&client_id=" + APP_KEY + "&redirect_uri=" + CALLBACK_URL;

        string _token;
               string _displayName;
        internal DateTime _tokenExpiration;
        internal string _rootFolder;

        internal string Token
        {
            get
            {
                // An empty cached token, or a past expiration, sends the getter into DoLogin.
                // DoLogin can open the login dialog and then return whatever token it ends up
                // holding.
                if ((_token.Length > 0) && (_tokenExpiration > DateTime.Now))
                {
                    return _token;
                }
                DoLogin(_account);
                return _token;
            }
        }

        /// <summary>
        /// The constructor assigns this shared instance, but RefreshQuota and Search each declare a
        /// local WebClient that hides it.
        /// </summary>
        internal static WebClient wc;

        // Missing in the part; written from the folder, file and uploaders, which ask for the token
        // and for the program's version (their user agent).
        internal string GetAccessToken()
        {
            return Token;
        }

        internal string GetVersion()
        {
            return Utils.Version;
        }

        Account _account;
        public CloudProviderDropBox()
        {
            this.Name = "DropBox";
            Icon16x16 = Resources._16dropbox;
            Icon32x32 = Resources._32dropbox;
            // The program's account dialog shows every provider's 48x48 icon; the part has none, so a blank one.
            Icon48x48 = Resources._48dropbox;
            wc = new WebClient();
        }

        public override Model.Account AddAccount()
        {
            _account = new Account();
            _account.Provider = "DropBox";

	    // The account becomes usable only after a successful login. Its name is then taken from
	    // the display name that RefreshQuota reads.
	    if (DoLogin(_account))
            {
                RefreshQuota();
                _account.Name = _displayName;
                return _account;
            }
            return null;
        }

        public override bool DoLogin(Account account)
        {

            _account = account;
            LoggedAccount = account;

            // The token is stored protected on the account under "Token" and is unprotected here.
            // A missing property yields an empty string, which leads to the manual login below.
            _token = Utils.UnProtectString(account.GetPropertyString("Token",""));
            // The expiration is set to DateTime.MaxValue, so a stored token counts as unexpired.
            // The check after it then depends only on whether the token is empty.
            _tokenExpiration = DateTime.MaxValue;
            if ((_token.Length > 0) && (_tokenExpiration > DateTime.Now))
            {
                return true;
            }

            bool res = true;
            // The dialog is run through Utils.RunOnUIThread, and the delegate passes its result
            // back through the captured res.
            Utils.RunOnUIThread(new MethodInvoker(delegate()
            {
                res = DoManualLogin();
            }));

            return res;
        }

        bool DoManualLogin()
        {
            FormLoginDropBox f = new FormLoginDropBox();
            f.ShowDialog();
            Dictionary<string, string> d = f.Tokens;
            // A dialog closed without a token gives either null or a dictionary without
            // "access_token". Both cases return false and leave the stored property unchanged.
            if ((d!=null) && d.ContainsKey("access_token"))
            {
                _token = d["access_token"];
                _account.SetProperty("Token", Utils.ProtectString(_token));
                return true;
            }
            return false;
        }

        public override bool Initialize()
        {
            try
            {
                this._Roots = new List<Model.ICloudFolder>();
                RefreshQuota();
                // The root folder gets an empty id and the display name, so RefreshQuota must run
                // before this line. If folder.Refresh fails, the method returns false but _Roots
                // stays an empty list. Only an exception sets _Roots to null.
                global::CloudDropBox.DropBoxFolder folder = new global::CloudDropBox.DropBoxFolder("", _displayName, this);
                if (!folder.Refresh())
                {
                    return false;
                }
                this._Roots.Add(folder);
                return true;
            }
            catch
            {
                this._Roots = null;
            }
            return false;
        }

        public override bool RefreshQuota()
        {

            
            WebClient wc = new WebClient();
            string resp = "";
            try
            {
                wc.Headers.Add("Authorization", "Bearer " + Token);
                resp = wc.DownloadString("https://api.dropbox.com/1/account/info");

                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> dictionary = js.Deserialize<Dictionary<string, object>>(resp);
                Dictionary<string, object> quota = (Dictionary<string, object>)dictionary["quota_info"];
                this.Quota = long.Parse(quota["quota"].ToString());
                long normal = long.Parse(quota["normal"].ToString());
                long shared = long.Parse(quota["shared"].ToString());
                // Free space is the quota minus normal and shared usage. For example, a quota of
                // 2000 with normal 500 and shared 100 gives 1400.
                this.Available = Quota - normal - shared;
                _displayName = (string)dictionary["display_name"];
            }
            catch (Exception)
            {
                // Any failure returns false, including a network error, a missing key or a bad
                // number. Fields set before the failure keep their new values.
                return false;                
            }


            return true;
        }

        internal ICloudFolder FindFolder(string id)
        {
            // Only the root folders are compared, so a folder nested below a root is never found
            // and null is returned.
            foreach (ICloudFolder f in this._Roots)
            {
                if (f.Id == id)
                {
                    return f;
                }

            }
            return null;
        }

        public override bool SupportsFeature(CloudFeatures feature)
        {
            switch (feature)
            {
                // The switch has no cases, so every feature is reported as unsupported.
                default:
                    return false;
            }
        }

        public override List<ICloudItem> Search(string query)
        {
            List<ICloudItem> items = new List<ICloudItem>();
            WebClient wc = new WebClient();
            string resp = "";
            try
            {
                wc.Headers.Add("Authorization", "Bearer " + Token);

                // The search runs under _rootFolder, and only the query text is URL-encoded.
                resp = wc.DownloadString("https://api.dropbox.com/1/search/"+_rootFolder+"?query="+HttpUtility.UrlEncode(query)+"&include_deleted=false");

                JavaScriptSerializer js = new JavaScriptSerializer();
                List<object> il = js.Deserialize<List<object>>(resp);
                foreach (object o in il)
                {
                    Dictionary<string, object> itemData = (Dictionary<string, object>)o;
                    if ((bool)itemData["is_dir"])
                    {
                        global::CloudDropBox.DropBoxFolder item = new global::CloudDropBox.DropBoxFolder(itemData, this);
                        items.Add(item);
                    }
                    else
                    {
                        global::CloudDropBox.DropBoxFile item = new global::CloudDropBox.DropBoxFile(itemData, this);
                        items.Add(item);
                    }
                }
            }
            catch
            {
            }
            return items;
        }


        internal static string UrlEncode(string value)
        {
            // HttpUtility.UrlEncode writes hex escapes in lowercase. The loop uppercases the two
            // characters after each '%', so "a/b" becomes "a%2fb" and then "a%2Fb". Stopping at
            // Length - 2 keeps i + 2 within the array.
            char[] encoded = HttpUtility.UrlEncode(value).ToCharArray();
            for (int i = 0; i < encoded.Length - 2; i++)
            {
                if (encoded[i] == '%')
                {
                    encoded[i + 1] = char.ToUpper(encoded[i + 1]);
                    encoded[i + 2] = char.ToUpper(encoded[i + 2]);
                }
            }
            return new string(encoded);
        }


    }
}
