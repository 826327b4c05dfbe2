/*
 * Connects the program to Baidu cloud storage as a plugin provider. It logs an account in through
 * a dialog, keeps the OAuth access token and its expiry time in the account's properties, and
 * queries the PCS REST service for quota, user name, the root listing and search results. DoLogin
 * runs from AddAccount and from the AccessToken getter whenever the cached token is empty or
 * expired. It first restores a saved token from the account and opens the login dialog only if
 * that token is stale. Initialize must run before Search and FindRoot, since both read the root
 * list it fills. Failures in getAccessToken, Initialize, RefreshQuota and Search are caught and
 * turned into false or a partial result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using CloudClient.Model;
using CloudClient;
using CloudClient.Export;
using CloudClient.Plugins;
using System.Windows.Forms;
using System.Web;
using System.Web.Script.Serialization;
using System.Net;

namespace CloudClient.Baidu
{
    [PluginNameAttribute("Baidu"), PluginDescriptionAttribute("Baidu plugin")]
    public class CloudProviderBaidu : ICloudProvider
    {
        /// <summary>
        /// Local time at which the cached access token stops being accepted; compared against
        /// DateTime.Now.
        /// </summary>
        internal DateTime _Expired;
        string _AccessToken;

        internal string _RefreshToken;
        string _UserId;

        /// <summary>
        /// Static, so each new provider instance replaces the one WebClient shared by all
        /// instances; the methods below use their own local clients instead.
        /// </summary>
        internal static WebClient wc;

        /// <summary>
        /// Reading this may log in again: with an empty or expired token it calls DoLogin, which
        /// can open the login dialog.
        /// </summary>
        internal string AccessToken
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (_AccessToken.Length > 0 && _Expired > DateTime.Now)
                {
                    return _AccessToken;
                }

                DoLogin(_Account);
                return _AccessToken;
            }
        }

        public CloudProviderBaidu()
        {

           Name = "Baidu";
          

           


            Icon16x16 = CloudBaidu.Properties.Resources.Baidu;
            Icon32x32 = CloudBaidu.Properties.Resources.BaiduLarge;
            Icon48x48 = CloudBaidu.Properties.Resources.BaiduLarge;

            // Replaces the WebClient held in the static field, which every instance shares.
            wc = new WebClient();

        }
        Account _Account;
        internal static string key = "YOUR_KEY";
        internal static string appKey = "YOUR_APP_KEY";
        internal static string secretKey = "YOUR_SECRET_KEY";
        /// <summary>
        /// Static initializers run in textual order, so appKey already holds its value when it is
        /// copied here.
        /// </summary>
        internal static string ClientId = appKey;
        internal static string RedirectUri = "YOUR_REDIRECT_URI";
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Account AddAccount()
        {
            _Account = new Account();
         
            _Account.Provider = "Baidu";

            // RefreshQuota fills _UserId from the getInfo call, and that value becomes the account
            // name; a failed login yields null instead of an account.
            if (DoLogin(_Account))
            {
                RefreshQuota();
                _Account.Name = this._UserId;

                return _Account;
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool getAccessToken()
        {
            try
            {
                WebClient wc = new WebClient();
                wc.Encoding = Encoding.UTF8;
                // Posts an authorization_code grant, sending _RefreshToken as the code; the
                // response body is JSON holding access_token, refresh_token and expires_in.
                string result = wc.UploadString("https://openapi.baidu.com/oauth/2.0/token", "grant_type=authorization_code&code=" + this._RefreshToken + "&client_id=" + appKey + "&client_secret=" + secretKey);
                JavaScriptSerializer s = new JavaScriptSerializer();
                Dictionary<string, object> dict = s.Deserialize<Dictionary<string, object>>(result);

                _AccessToken = dict["access_token"].ToString();
                _RefreshToken = dict["refresh_token"].ToString();
                int expiresIn = int.Parse(dict["expires_in"].ToString());
                // For example, expires_in 2592000 puts the expiry 30 days after now.
                _Expired = DateTime.Now + new TimeSpan(0, 0, expiresIn);

                // The AccessToken getter returns _AccessToken here without logging in, because
                // _Expired was just moved into the future. Both tokens are stored protected, and
                // DoLogin unprotects them again.
                _Account.SetProperty("access_token", Utils.ProtectString(AccessToken));
                _Account.SetProperty("expired", _Expired);
                _Account.SetProperty("refresh_token", Utils.ProtectString(_RefreshToken));

                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool DoLogin(Account acc)
        {
            // Both fields are set first, so getAuthCode and getAccessToken write their tokens into
            // this account.
            _Account = acc;
            LoggedAccount = acc;

            _AccessToken = Utils.UnProtectString(
                acc.GetPropertyString("access_token", ""));
            // If no expiry was ever saved, this yields DateTime.MinValue, so the check below fails
            // and the dialog is shown.
            _Expired = (DateTime)acc.GetProperty("expired", DateTime.MinValue);

            if (_AccessToken.Length > 0 && _Expired > DateTime.Now)
            {
                return true;
            }

            bool res = true;

            // The dialog is created on the UI thread; res starts true and takes the dialog's
            // result.
            Utils.RunOnUIThread((MethodInvoker)delegate
            {
                res = getAuthCode();

            });

            return res;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool getAuthCode()
        {
            FormLoginBaidu dlg = new FormLoginBaidu();
            dlg.ShowDialog();
            Dictionary<string, string> dict = dlg.Tokens;
            

            // A closed or cancelled dialog gives no tokens, which counts as a failed login.
            if (dict == null || !dict.ContainsKey("access_token"))
            {
                return false;
            }

            _AccessToken = dict["access_token"];

            // Strips a "seconds" suffix, so "3600seconds" becomes 3600 and the token expires one
            // hour from now.
            int expiresIn = Int32.Parse(
            dict["expires_in"].Replace("seconds", ""));

            _Expired = DateTime.Now + new TimeSpan(0, 0, expiresIn);
         

            _Account.SetProperty("access_token", Utils.ProtectString(this._AccessToken));
            _Account.SetProperty("expired", _Expired);

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Initialize()
        {
            try
            {
                // A fresh list is set before any request, so a failed root refresh leaves it
                // empty, while an exception sets it to null.
                _Roots = new List<ICloudFolder>();

                RefreshQuota();

                // The single root is the path "/" in the user's space and needs _UserId from
                // RefreshQuota above.
                CloudBaiduFolder root = new CloudBaiduFolder("/", _UserId, this);

                // load root
                if (!root.Refresh())
                {
                    return false;
                }

                _Roots.Add(root);

                return true;
            }
            catch
            {
                this._Roots = null;
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool RefreshQuota()
        {
            WebClient wc = new WebClient();
            string jres = "";
            try
            {
                jres = wc.DownloadString("https://pcs.baidu.com/rest/2.0/pcs/quota?method=info&access_token=" + this.AccessToken);

                JavaScriptSerializer s = new JavaScriptSerializer();
                Dictionary<string, object> dict = s.Deserialize<Dictionary<string, object>>(jres);

                // Available is quota minus used; quota 2147483648 and used 536870912 give
                // 1610612736.
                this.Quota = long.Parse(dict["quota"].ToString());
                long used = long.Parse(dict["used"].ToString());
                this.Available = this.Quota - used;

                jres = wc.DownloadString("https://openapi.baidu.com/rest/2.0/passport/users/getInfo?access_token=" + this.AccessToken);
                dict = s.Deserialize<Dictionary<string, object>>(jres);

                // The user name comes from a second request; an exception on either request
                // returns false, though Quota and Available may already be updated.
                this._UserId = (string)dict["uname"];
              
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ICloudFolder FindRoot(string id)
        {
            // Matches on Id against the roots filled by Initialize and returns null when none
            // matches.
            foreach (ICloudFolder f in this._Roots)
            {
                if (f.Id == id)
                {
                    return f;
                }
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool SupportsFeature(CloudFeatures feature)
        {
            switch (feature)
            {
                // Search, file move and rename (offered) and folder move (not offered) are not
                // features the program asks about; sharing is its CreateSharedLink.
                case CloudFeatures.CreateSharedLink:
                    return false;

                // Every feature, CreateSharedLink included, reports as unsupported.
                default:
                    return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<ICloudItem> Search(string key)
        {
            List<ICloudItem> results = new List<ICloudItem>();

            WebClient wc = new WebClient();
            string jres = "";
            try
            {
                // The search is scoped to the first root's Id, so Initialize must have filled
                // _Roots first.
                string url = "https://pcs.baidu.com/rest/2.0/pcs/file?method=search&access_token=" + AccessToken + "&path=" + HttpUtility.UrlEncode(this._Roots[0].Id) + "&wd=" + HttpUtility.UrlEncode(key);

                jres = wc.DownloadString(url);

                JavaScriptSerializer s = new JavaScriptSerializer();
                Dictionary<string, object> dict = s.Deserialize<Dictionary<string, object>>(jres);

                ArrayList list = dict["list"] as System.Collections.ArrayList;
                foreach (var dict_item in list)
                {
                   Dictionary<string, object> json = dict_item as Dictionary<string, object>;

                    string cate = json["isdir"].ToString();

                    // isdir "1" marks a folder; any other value is built as a file.
                    if (cate == "1")
                    {

                        CloudBaiduFolder folder = new CloudBaiduFolder(json, this);
                        results.Add(folder);
                    }
                    else
                    {

                        CloudBaiduFile file = new CloudBaiduFile(json, this);
                        results.Add(file);
                    }


                }
            }
            catch (Exception)
            {
            }

            // An exception partway through the list still returns the items added before it.
            return results;
        }

       /// <summary>
       /// Upper-cases the two characters after each '%', so "a b/c" encoded as "a+b%2fc" becomes
       /// "a+b%2Fc"; the loop bound keeps n+2 inside the array.
       /// </summary>
       internal static string url_encode(string Value)
        {
            char[] encodeString = HttpUtility.UrlEncode(Value).ToCharArray();
            for (int n = 0; n < encodeString.Length - 2; n++)
            {
                if (encodeString[n] == '%')
                {
                    encodeString[n + 1] = Char.ToUpper(encodeString[n + 1]);
                    encodeString[n + 2] = Char.ToUpper(encodeString[n + 2]);
                }
            }
            return new string(encodeString);
        }
    }

    
}
