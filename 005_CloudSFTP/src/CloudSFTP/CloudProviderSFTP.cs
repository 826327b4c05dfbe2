/*
 * Connects to an SFTP server through SSH.NET and exposes it as a cloud provider. DoLogin and
 * EditParameters load the credentials from account properties into fields, and GetConnection turns
 * those fields into a ConnectionInfo. GetFtpClient and GetSshClient each open one client on first
 * use and cache it for the folder and uploader code. Initialize needs a login first, because
 * RefreshQuota uses the cached SFTP client directly and the root folder lists "/" through it. When
 * the credentials change, both cached clients are disposed so that the next call reconnects with
 * the new values.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Renci.SshNet;
using Renci.SshNet.Sftp;

using CloudClient.Model;
using CloudClient.Platform;
using CloudClient.Plugins;
using CloudClient.Export;

using SftpFolders;

namespace CloudSFTP
{
    [PluginName("SFTP")]
    [PluginDescription("SFTP plugin")]
    public class CloudProviderSFTP : ICloudProvider
    {
        /// <summary>
        /// The credential fields are filled from the account or from the platform prompt, and only
        /// GetConnection reads them. They are stored back under the keys Name + "." + key, for
        /// example "SFTP.Host".
        /// </summary>
        string username;
        string password;
        string host;
        int port;
        string ssh_key_file;
        string ssh_pass_file;

        /// <summary>
        /// These are shared connections, each created on first use and replaced when it is found
        /// disconnected.
        /// </summary>
        SftpClient cliente;
        SshClient sshclient;

        public CloudProviderSFTP()
            : base()
        {
            Name = "SFTP";
            Icon16x16 = global::CloudSFTP.Properties.Resources.img1;
            Icon32x32 = global::CloudSFTP.Properties.Resources.img2;
            Icon48x48 = global::CloudSFTP.Properties.Resources.img3;
        }

        /// <summary>
        /// Adds one authentication method for each usable setting: a password when it is non-empty,
        /// and a private key when the key path is set and the file exists. With both set, the
        /// ConnectionInfo gets both methods. With neither, the array is empty.
        /// </summary>
        private ConnectionInfo GetConnection()
        {
            List<AuthenticationMethod> amlist = new List<AuthenticationMethod>();
           
            if (!string.IsNullOrEmpty(password))
                amlist.Add(new PasswordAuthenticationMethod(username, password));

            if ((!string.IsNullOrEmpty(ssh_key_file)) && (File.Exists(ssh_key_file)))
            {
                PrivateKeyFile pkf;
                // ssh_pass_file is handed to PrivateKeyFile as its passphrase argument. When it is
                // empty, the key is opened without one.
                if (!string.IsNullOrEmpty(ssh_pass_file))
                    pkf = new PrivateKeyFile(ssh_key_file, ssh_pass_file);
                else
                    pkf = new PrivateKeyFile(ssh_key_file);

                amlist.Add(new PrivateKeyAuthenticationMethod(username, pkf));
            }

            return new ConnectionInfo(host, port, username, amlist.ToArray());
        }

        /// <summary>
        /// Returns the cached client while it is connected. A disconnected client is disposed and
        /// rebuilt from the current fields. Connect throws when the connection or authentication
        /// fails, and LoginAndSave relies on that exception to detect a failed login.
        /// </summary>
        public SftpClient GetFtpClient()
        {
            if (cliente != null)
            {
                if (!cliente.IsConnected)
                {
                    cliente.Dispose();
                    cliente = null;
                }
                else
                    return cliente;
            }

            if (cliente == null)
            {
                ConnectionInfo ci = GetConnection();
                cliente = new SftpClient(ci);
                cliente.Connect();
            }

            return cliente;
        }

        /// <summary>
        /// Follows the same caching rules as GetFtpClient, but for the shell session that
        /// SftpFolder.Copy uses to run commands.
        /// </summary>
        public SshClient GetSshClient()
        {
            if (sshclient != null)
            {
                if (!sshclient.IsConnected)
                {
                    sshclient.Dispose();
                    sshclient = null;
                }
                else
                    return sshclient;
            }

            if (sshclient == null)
            {
                ConnectionInfo ci = GetConnection();
                sshclient = new SshClient(ci);
                sshclient.Connect();
            }

            return sshclient;
        }

        /// <summary>
        /// Loads the stored settings and lets the platform dialog edit them. Only when the dialog
        /// returns true are all six values written back and both cached clients dropped.
        /// </summary>
        public override void EditParameters(Account a)
        {
            LoggedAccount = a;
            username = Utils.UnProtectString(a.GetPropertyString(Name + ".Username", ""));
            password = Utils.UnProtectString(a.GetPropertyString(Name + ".Password", ""));
            host = Utils.UnProtectString(a.GetPropertyString(Name + ".Host", ""));
            // int.Parse throws on a stored port that is not a number. A missing property falls
            // back to "22".
            port = int.Parse(a.GetPropertyString(Name + ".Port", "22"));
            host = Utils.UnProtectString(a.GetPropertyString(Name + ".Host", ""));
            ssh_key_file = Utils.UnProtectString(a.GetPropertyString(Name + ".ssh_key_file", ""));
            ssh_pass_file = Utils.UnProtectString(a.GetPropertyString(Name + ".ssh_pass_file", ""));

            if (PlatformUtils.GetUserAndPasswordSFTP(ref host, ref username, ref password, ref port, ref ssh_key_file, ref ssh_pass_file))
            {
                LoggedAccount.SetProperty(Name + ".Username", Utils.ProtectString(username));
                LoggedAccount.SetProperty(Name + ".Password", Utils.ProtectString(password));
                LoggedAccount.SetProperty(Name + ".Host", Utils.ProtectString(host));
                LoggedAccount.SetProperty(Name + ".ssh_key_file", Utils.ProtectString(ssh_key_file));
                LoggedAccount.SetProperty(Name + ".ssh_pass_file", Utils.ProtectString(ssh_pass_file));
                LoggedAccount.SetProperty(Name + ".Port", port.ToString());
                // The connections were made with the old values.
                if (cliente != null)
                {
                    cliente.Dispose();
                    cliente = null;
                }
                if (sshclient != null)
                {
                    sshclient.Dispose();
                    sshclient = null;
                }
            }
        }

        /// <summary>
        /// Runs DoLogin on a fresh account. On success the display name is username@host, so
        /// username "admin" and host "srv1" give "admin@srv1". On failure it returns null.
        /// </summary>
        public override Account AddAccount()
        {
            LoggedAccount = new Account();
            LoggedAccount.Provider = Name;
            if (DoLogin(LoggedAccount))
            {
                LoggedAccount.Name = username + "@" + host;

                return LoggedAccount;
            }

            return null;
        }

        /// <summary>
        /// Connecting the SFTP client is the test of the credentials. The settings are saved only
        /// after the connection succeeds, so a failed attempt leaves the stored values unchanged
        /// and returns false.
        /// </summary>
        private bool LoginAndSave()
        {
            try
            {
                GetFtpClient();

                LoggedAccount.SetProperty(Name + ".Username", Utils.ProtectString(username));
                LoggedAccount.SetProperty(Name + ".Password", Utils.ProtectString(password));
                LoggedAccount.SetProperty(Name + ".Host", Utils.ProtectString(host));
                LoggedAccount.SetProperty(Name + ".ssh_key_file", Utils.ProtectString(ssh_key_file));
                LoggedAccount.SetProperty(Name + ".ssh_pass_file", Utils.ProtectString(ssh_pass_file));
                LoggedAccount.SetProperty(Name + ".Port", port.ToString());
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tries the stored credentials first when both username and host are non-empty. If that
        /// fails, or they are missing, it asks the platform prompt once and tries again with the
        /// values it returns. The result is false if the prompt is declined or the second attempt
        /// fails.
        /// </summary>
        public override bool DoLogin(Account acc)
        {
            bool ret = false;
            LoggedAccount = acc;
            username = Utils.UnProtectString(acc.GetPropertyString(Name + ".Username", ""));
            password = Utils.UnProtectString(acc.GetPropertyString(Name + ".Password", ""));
            host = Utils.UnProtectString(acc.GetPropertyString(Name + ".Host", ""));
            port = int.Parse(acc.GetPropertyString(Name + ".Port", "22"));
            ssh_key_file = Utils.UnProtectString(acc.GetPropertyString(Name + ".ssh_key_file", ""));
            ssh_pass_file = Utils.UnProtectString(acc.GetPropertyString(Name + ".ssh_pass_file", ""));

            if (username.Length > 0 && host.Length > 0) // we need at least a username and host
                ret = LoginAndSave();

            if (!ret)
            {
                ret = PlatformUtils.GetUserAndPasswordSFTP(ref host, ref username, ref password, ref port, ref ssh_key_file, ref ssh_pass_file);
                if (ret)
                    return LoginAndSave();
                else
                    return ret;
            }

            return true;
        }

        /// <summary>
        /// Builds one root folder for "/" and loads its listing. If the listing fails, it returns
        /// false and leaves _Roots as an empty list. Any other exception, apart from a rethrown
        /// InvalidProgramException, sets _Roots to null.
        /// </summary>
        public override bool Initialize()
        {
            try
            {
                _Roots = new List<ICloudFolder>();

                // The quota result is ignored, so a failing status query does not stop
                // initialization.
                RefreshQuota();
                SftpFolder rd = new SftpFolder("/", null, this);
                if (!rd.Refresh())
                    return false;
                _Roots.Add(rd);
                return true;
            }
            catch (System.InvalidProgramException ex)
            {
                throw ex;
            }
            catch
            {
                _Roots = null;
                return false;
            }
        }

        /// <summary>
        /// Reads cliente directly instead of calling GetFtpClient, so a login must come first. A
        /// null client raises an exception that is caught here, and the method returns false. As an
        /// example, 1,000,000 total blocks of 4096 bytes give a Quota of 4,096,000,000.
        /// </summary>
        public override bool RefreshQuota()
        {
            try
            {
                SftpFileSytemInformation s = cliente.GetStatus("/");
                Quota = (long)(s.TotalBlocks * s.BlockSize);
                Available = (long)(s.AvailableBlocks * s.BlockSize);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any feature not listed here is reported as unsupported.
        /// </summary>
        public override bool SupportsFeature(CloudFeatures f)
        {
            switch (f)
            {
                // The feature names as the program's feature set spells them (from the plain copy
                // of this provider).
                case CloudFeatures.OpenFileInBrowser:
                case CloudFeatures.ContinueUpload:
                case CloudFeatures.ShowSizeInFolders:
                case CloudFeatures.CreateSharedLink:
                    return false;
                case CloudFeatures.PlayVideo:
                case CloudFeatures.ContinueDownload:
                case CloudFeatures.EditParameters:
                    return true;
                default:
                    return false;
            }
        }
    }
}
