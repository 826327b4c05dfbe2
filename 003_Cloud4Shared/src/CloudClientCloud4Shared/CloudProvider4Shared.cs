using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Cloud4Shared.Folders;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Plugins;

// Missing in the part; written from what its files call on it: the tokens of the login form, which
// sign the folder and upload requests (GetToken, GetTokenSecret); the user name and password that
// sign the file requests; the OAuth consumer values of the signer; the list conversion of the
// listings (ToArrayList). The name is the one the program's accounts use for this service.
namespace CloudClientCloud4Shared
{
    [PluginName("4Shared")]
    [PluginDescription("4Shared plugin")]
    public class CloudProvider4Shared : ICloudProvider
    {
        // The key that only the request-token step sends, the consumer key that every signed step
        // sends and the consumer secret that signs them; the files hold no value for them.
        internal static string RequestTokenConsumerKey;
        internal static string ConsumerKey;
        internal static string ConsumerSecret;

        private string token = "";
        private string tokenSecret = "";

        internal string Username { get; private set; }
        internal string Password { get; private set; }

        public CloudProvider4Shared()
        {
            Name = "4Shared";
            // The part holds no icons: blank placeholders.
            Icon16x16 = new System.Drawing.Bitmap(16, 16);
            Icon32x32 = new System.Drawing.Bitmap(32, 32);
            Icon48x48 = new System.Drawing.Bitmap(48, 48);
        }

        internal string GetToken() { return token; }

        internal string GetTokenSecret() { return tokenSecret; }

        internal static ArrayList ToArrayList(object list) { return (ArrayList)list; }

        public override Account AddAccount()
        {
            Account account = new Account();
            account.Provider = "4Shared";
            account.Name = "4Shared";
            return DoLogin(account) ? account : null;
        }

        public override bool DoLogin(Account account)
        {
            LoggedAccount = account;
            Username = account.Name;
            Password = account.Password;
            token = Utils.UnProtectString(account.GetPropertyString("t", ""));
            tokenSecret = Utils.UnProtectString(account.GetPropertyString("PHPSESSID", ""));
            if (token.Length > 0) return true;
            Dictionary<string, string> tokens = null;
            Utils.RunOnUIThread(new MethodInvoker(delegate
            {
                FormLogin4Shared form = new FormLogin4Shared(true);
                // A first request that fails closes (disposes) the form in its constructor.
                if (!form.IsDisposed) form.ShowDialog();
                tokens = form.Tokens;
            }));
            if (tokens == null || !tokens.ContainsKey("t")) return false;
            token = tokens["t"];
            tokenSecret = tokens["PHPSESSID"];
            account.SetProperty("t", Utils.ProtectString(token));
            account.SetProperty("PHPSESSID", Utils.ProtectString(tokenSecret));
            return true;
        }

        public override bool Initialize()
        {
            // The account's top folder: the files give it no id of its own; its listing loads it.
            Cloud4SharedFolder root = new Cloud4SharedFolder("", "", this);
            _Roots = new List<ICloudFolder> { root };
            return root.Refresh();
        }

        public override bool RefreshQuota()
        {
            return false;
        }

        public override bool SupportsFeature(CloudFeatures feature)
        {
            return false;
        }
    }
}
