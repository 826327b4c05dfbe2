/*
 * Connects the program to an FTP server as one of its cloud providers. Connection settings are
 * read from an account's properties, shown in a login dialog when needed, tested by connecting,
 * and written back to the account. The settings live in the private fields, and GetFtpClient turns
 * them into a cached FtpClient that the uploader fetches through this provider. DoLogin or
 * EditParameters must run before GetFtpClient, since they fill those fields. Initialize then
 * builds a single root folder at "/".
 */
using System;
using System.Collections.Generic;
using CloudClient.Plugins;
using CloudClient.Model;
using CloudClient.Export;
using System.Net.FtpClient;
using System.Reflection;

namespace CloudFTP
{
    /// <summary>
    /// Name is set to "FTP" in the constructor, and every account property key this class reads or
    /// writes is built from it, such as "FTP.Server".
    /// </summary>
    [PluginName("FTP")]
    [PluginDescription("FTP plugin")]
    public class CloudProviderFTP : ICloudProvider
    {
        /// <summary>
        /// Connection settings, loaded from the account by DoLogin or EditParameters and replaced
        /// from the login dialog. UserName, Password and Server are stored through
        /// Utils.ProtectString; Port, SSL and Passive are stored as plain text.
        /// </summary>
        private string _UserName;
        private string _Password;
        private string _Server;
        private int _Port;
        private bool _Passive;
        private bool _SSL;
        /// <summary>
        /// The account whose properties are read and written; set by DoLogin, EditParameters and
        /// AddAccount.
        /// </summary>
        private Account _Account;

        /// <summary>
        /// Name must be set before any login, because every property key depends on it.
        /// </summary>
        public CloudProviderFTP()
        {
            Name = "FTP";
            Icon16x16 = Properties.Resources.ftp16;
            Icon32x32 = Properties.Resources.icon32x32;
            Icon48x48 = Properties.Resources.icon48x48;
        }

        /// <summary>
        /// Reused across calls while its settings still match the fields.
        /// </summary>
        private FtpClient _Client;

        public FtpClient GetFtpClient()
        {
            // The cached client is reused only if port, host, credentials, data mode and
            // encryption all equal the fields. For example, after the dialog changes Port from 21
            // to 2121 this check fails and a new client is built.
            if (_Client != null && _Client.Port == _Port && _Client.Host == _Server && _Client.Credentials.UserName == _UserName
                && _Client.Credentials.Password == _Password && _Client.DataConnectionType == (_Passive ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive)
                && _Client.EncryptionMode == (_SSL ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None))
            {
                return _Client;
            }

            // The new client is only configured here; no connection is opened until a caller such
            // as TryLogin calls Connect.
            _Client = new FtpClient();
            _Client.Port = _Port;
            _Client.Host = _Server;
            _Client.Credentials = new System.Net.NetworkCredential(_UserName, _Password);
            // Passive maps to AutoPassive, otherwise AutoActive; SSL maps to explicit encryption,
            // otherwise none.
            _Client.DataConnectionType = _Passive ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
            _Client.EncryptionMode = _SSL ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None;
            return _Client;
        }

        /// <summary>
        /// Loads the stored settings into the fields and shows them in the login dialog. On OK it
        /// normalizes the server text and saves all six settings back to the account without trying
        /// to connect. Cancel, or a server shorter than two characters, leaves the stored
        /// properties unchanged.
        /// </summary>
        public override void EditParameters(Account e)
        {
            _Account = LoggedAccount = e;
            _UserName = Utils.UnProtectString(e.GetPropertyString(Name + ".UserName", ""));
            _Password = Utils.UnProtectString(e.GetPropertyString(Name + ".Password", ""));
            _Server = Utils.UnProtectString(e.GetPropertyString(Name + ".Server", ""));
            // When a key is absent, the defaults give port 21, no SSL and passive mode. int.Parse
            // and bool.Parse throw if the stored text is not a valid number or boolean.
            _Port = int.Parse(e.GetPropertyString(Name + ".Port", "21"));
            _SSL = bool.Parse(e.GetPropertyString(Name + ".SSL", bool.FalseString));
            _Passive = bool.Parse(e.GetPropertyString(Name + ".Passive", bool.TrueString));

            FormLoginFTP dlg = new FormLoginFTP(_Server, _UserName, _Password, _Port, _Passive, _SSL);
            var dr = dlg.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                // Validate
                _Server = dlg.Server;
                if (_Server.Length < 2)
                {
                    return;
                }

                if (_Server.EndsWith("/"))
                {
                    _Server = _Server.Substring(0, _Server.Length - 1);
                }

                if (_Server.StartsWith("ftp://"))
                {
                    _Server = _Server.Substring(6, _Server.Length - 6);
                }

                _UserName = dlg.UserName;
                _Password = dlg.Password;
                _Port = dlg.Port;
                _Passive = dlg.Passive;
                _SSL = dlg.SSL;

                // These are the same six keys that TryLogin writes and DoLogin reads back.
                _Account.SetProperty(Name + ".UserName", Utils.ProtectString(_UserName));
                _Account.SetProperty(Name + ".Password", Utils.ProtectString(_Password));
                _Account.SetProperty(Name + ".Server", Utils.ProtectString(_Server));
                _Account.SetProperty(Name + ".SSL", _SSL.ToString());
                _Account.SetProperty(Name + ".Passive", _Passive.ToString());
                _Account.SetProperty(Name + ".Port", _Port.ToString());
            }
        }

        /// <summary>
        /// Creates a fresh account and runs DoLogin on it; with no stored properties the
        /// credentials are empty, so DoLogin goes straight to the dialog. Returns the account named
        /// user@server on success, and null otherwise.
        /// </summary>
        public override Account AddAccount()
        {
            _Account = new Account();
            _Account.Provider = Name;
            if (DoLogin(_Account))
            {
                _Account.Name = _UserName + "@" + _Server;
                return _Account;
            }

            return null;
        }

        /// <summary>
        /// Connects with the current field values and writes them to the account only if Connect
        /// succeeds. Any exception, such as a refused login or an unreachable server, gives false
        /// and leaves the account untouched.
        /// </summary>
        bool TryLogin()
        {
            try
            {
                FtpClient fc = GetFtpClient();
                fc.Connect();
                _Account.SetProperty(Name + ".UserName", Utils.ProtectString(_UserName));
                _Account.SetProperty(Name + ".Password", Utils.ProtectString(_Password));
                _Account.SetProperty(Name + ".Server", Utils.ProtectString(_Server));
                _Account.SetProperty(Name + ".SSL", _SSL.ToString());
                _Account.SetProperty(Name + ".Passive", _Passive.ToString());
                _Account.SetProperty(Name + ".Port", _Port.ToString());
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Loads settings from the account and tries them without a dialog only when user name,
        /// password and server are all non-empty. An empty stored password therefore always leads
        /// to the dialog. If the silent attempt is skipped or fails, the dialog's outcome is
        /// returned.
        /// </summary>
        public override bool DoLogin(Account e)
        {
            _Account = LoggedAccount = e;
            _UserName = Utils.UnProtectString(e.GetPropertyString(Name + ".UserName", ""));
            _Password = Utils.UnProtectString(e.GetPropertyString(Name + ".Password", ""));
            _Server = Utils.UnProtectString(e.GetPropertyString(Name + ".Server", ""));
            _Port = int.Parse(e.GetPropertyString(Name + ".Port", "21"));
            _SSL = bool.Parse(e.GetPropertyString(Name + ".SSL", bool.FalseString));
            _Passive = bool.Parse(e.GetPropertyString(Name + ".Passive", bool.TrueString));

            bool res = false;
            // Atemp to login

            if (_UserName.Length > 0 && _Password.Length > 0 && _Server.Length > 0)
            {
                res = TryLogin();
            }

            if (!res)
            {
                // The dialog is run on the UI thread, and res2 carries Login's result out of the
                // delegate.
                bool res2 = true;
                Utils.RunOnUIThread(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        res2 = Login();
                    }));

                return res2;
            }

            return true;
        }

        /// <summary>
        /// Shows the dialog prefilled with the current fields. On OK it applies the same server
        /// normalization as EditParameters and tests the values with TryLogin, which saves them
        /// only when the connection succeeds. Cancel, or a server under two characters, gives
        /// false.
        /// </summary>
        private bool Login()
        {
            FormLoginFTP dlg = new FormLoginFTP(_Server, _UserName, _Password, _Port, _Passive, _SSL);
            System.Windows.Forms.DialogResult dr = dlg.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                // Validate
                _Server = dlg.Server;
                if (_Server.Length < 2)
                {
                    return false;
                }

                if (_Server.EndsWith("/"))
                {
                    _Server = _Server.Substring(0, _Server.Length - 1);
                }

                if (_Server.StartsWith("ftp://"))
                {
                    _Server = _Server.Substring(6, _Server.Length - 6);
                }

                _UserName = dlg.UserName;
                _Password = dlg.Password;
                _Port = dlg.Port;
                _Passive = dlg.Passive;
                _SSL = dlg.SSL;

                return TryLogin();
            }

            return false;
        }

        /// <summary>
        /// Keeps the single "/" folder only if its Refresh succeeds. A failed Refresh returns false
        /// with an empty list. InvalidProgramException is rethrown to the caller, while any other
        /// exception sets the roots to null and returns false.
        /// </summary>
        public override bool Initialize()
        {
            try
            {
                _Roots = new List<ICloudFolder>();
                CloudFolderFTP f = new CloudFolderFTP("/", null, this);
                if (f.Refresh())
                {
                    _Roots.Add(f);
                    return true;
                }

                return false;
            }
            catch (System.InvalidProgramException e)
            {
                throw e;
            }
            catch
            {
                _Roots = null;
                return false;
            }
        }

        /// <summary>
        /// Quota is never refreshed for this provider: always false.
        /// </summary>
        public override bool RefreshQuota()
        {
            return false;
        }

        /// <summary>
        /// Only ContinueDownload and EditParameters are reported as supported; every other feature,
        /// listed or not, gives false.
        /// </summary>
        public override bool SupportsFeature(CloudFeatures e)
        {
            // The feature names as the program's feature set spells them (from the plain copy of
            // this provider).
            switch (e)
            {
                case CloudFeatures.OpenFileInBrowser:
                case CloudFeatures.PlayVideo:
                case CloudFeatures.ContinueUpload:
                case CloudFeatures.ShowSizeInFolders:
                case CloudFeatures.CreateSharedLink:
                    return false;
                case CloudFeatures.ContinueDownload:
                case CloudFeatures.EditParameters:
                    return true;
                default:
                    break;
            }

            return false;
        }
    }
}
