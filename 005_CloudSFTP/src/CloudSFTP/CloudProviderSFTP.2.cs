/*
 * Implements an SFTP cloud provider plugin that keeps its connection settings as account
 * properties and opens SSH.NET clients from them. DoLogin and EditParameters load the stored
 * values into private fields, and the platform's GetUserAndPasswordSFTP call can replace them.
 * CheckSave treats a successful SFTP connect as proof that the settings work, and only then writes
 * them back to the account. GetFtpClient and GetSshClient each cache one connected client built by
 * CreateConnectionInfo from those fields. Initialize checks assembly identity and then needs a
 * refreshable "/" folder before it reports success.
 */
using System;
using System.Collections.Generic;
using CloudClient.Model;
using System.IO;
using System.Reflection;
using CloudClient.Export;
using CloudClient.Platform;
using CloudClient.Plugins;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using Renci.SshNet.Common;
using System.Runtime.InteropServices; 

namespace CloudSFTP
{
  [PluginName("SFTP")]
  [PluginDescription("SFTP plugin")]
  public class CloudProviderSFTP : ICloudProvider
  {
    /// <summary>
    /// Credential fields are read only when a new client is built, so a client that is still
    /// connected is reused even if these change.
    /// </summary>
    private string _Username;
    private string _Password;
    private string _Host;
    private int _Port;
    private string _PrivateKeyFile;
    private string _Passphrase;
    private Account _Account;    
    private SftpClient _Sftp;  
    private SshClient _Ssh;    
    


    [DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
    static extern bool StrongNameSignatureVerificationEx(string wszFilePath, bool fForceVerification, ref bool pfWasVerified);
    
    /// <summary>
    /// Name is the prefix of every account property key, so the username is stored under
    /// "SFTP_Username".
    /// </summary>
    public CloudProviderSFTP()
    {
      Name = "SFTP";
      Icon16x16 = Properties.Resources.LoadIcon16x16();
      Icon32x32 = Properties.Resources.LoadIcon32x32();
      Icon48x48 = Properties.Resources.LoadIcon48x48();      

    }

    /// <summary>
    /// Adds password authentication only for a non-empty password and key authentication only when
    /// the key file exists. With both set, the server may accept either.
    /// </summary>
    private ConnectionInfo CreateConnectionInfo()
    {
      List<AuthenticationMethod> Methods = new List<AuthenticationMethod>();
      if (!string.IsNullOrEmpty(_Password))    
        Methods.Add(new PasswordAuthenticationMethod(_Username, _Password));     

      if (!string.IsNullOrEmpty(_PrivateKeyFile))
      {
        if (File.Exists(_PrivateKeyFile))
        {
          PrivateKeyFile key;
          // An empty passphrase loads the key as unencrypted.
          if (!string.IsNullOrEmpty(_Passphrase))          
            key = new PrivateKeyFile(_PrivateKeyFile, _Passphrase);
          else
            key = new PrivateKeyFile(_PrivateKeyFile);        

          PrivateKeyFile[] keyFiles = new PrivateKeyFile[] { key };

          Methods.Add(new PrivateKeyAuthenticationMethod(_Username, keyFiles));
        }
      }

      // An out-of-range port falls back to 22, so 0 or 70000 both become 22.
      int port = (_Port > 0 && _Port <= 65535) ? _Port : 22;
      ConnectionInfo connectionInfo = new ConnectionInfo(_Host, port, _Username, Methods.ToArray());

      return connectionInfo;

    }
    /// <summary>
    /// Returns the cached client while it is connected. A disconnected one is disposed and
    /// replaced. If Connect throws, the new unconnected client stays in _Sftp, and the next call
    /// disposes it and tries again.
    /// </summary>
    public SftpClient GetFtpClient()
    {
      if (_Sftp != null)
      {
        if (!_Sftp.IsConnected)
        {
          _Sftp.Dispose();
          _Sftp = null;
        }
        else
          return _Sftp;
      }

      if (_Sftp == null)
      {
        ConnectionInfo connectionInfo = CreateConnectionInfo();
        _Sftp = new SftpClient(connectionInfo);
        _Sftp.Connect();        
      }

      return _Sftp;
    }

    /// <summary>
    /// Same caching rules as GetFtpClient, with a separate SSH connection.
    /// </summary>
    public SshClient GetSshClient()
    {
      if (_Ssh != null)
      {
        if (!_Ssh.IsConnected)
        {
          _Ssh.Dispose();
          _Ssh = null;
        }
        else
          return _Ssh;
      }

      if (_Ssh == null)
      {
        ConnectionInfo connectionInfo = CreateConnectionInfo();
        _Ssh = new SshClient(connectionInfo);
        _Ssh.Connect();
      }

      return _Ssh;
    }


    /// <summary>
    /// Loads the stored settings, offers them to GetUserAndPasswordSFTP, and saves only when that
    /// returns true. Unlike DoLogin, it saves without testing a connection.
    /// </summary>
    public override void EditParameters(Account a)
    {      
      _Account = a;
      _Username = Utils.UnProtectString(a.GetPropertyString(Name + "_Username", ""));
      _Password =  Utils.UnProtectString(a.GetPropertyString(Name + "_Password", ""));
      _Host =  Utils.UnProtectString(a.GetPropertyString(Name + "_ServerName", ""));      
      // int.Parse throws FormatException if the stored port is not numeric. The default is the
      // platform's SFTP port as text.
      _Port  = int.Parse(a.GetPropertyString(Name + "_PortNumber", ""+CloudClient.Platform.PlatformUtils.SFTP_DEFAULT_PORT));
      _Host = Utils.UnProtectString(a.GetPropertyString(Name + "_ServerName", ""));
      _PrivateKeyFile = Utils.UnProtectString(a.GetPropertyString(Name + "_PrivateKeyFile", ""));
      _Passphrase =  Utils.UnProtectString(a.GetPropertyString(Name + "_Passphrase", ""));


      bool done = CloudClient.Platform.PlatformUtils.GetUserAndPasswordSFTP(ref _Host, ref _Username, ref _Password,ref _Port,ref _PrivateKeyFile,ref _Passphrase);
      if (done)
      {
        _Account.SetProperty(Name + "_Username", Utils.ProtectString(_Username));      
        _Account.SetProperty(Name + "_Password", Utils.ProtectString(_Password));        
        _Account.SetProperty(Name + "_ServerName", Utils.ProtectString(_Host)); 
        _Account.SetProperty(Name + "_PrivateKeyFile", Utils.ProtectString(_PrivateKeyFile));        
        _Account.SetProperty(Name + "_Passphrase", Utils.ProtectString(_Passphrase));
        _Account.SetProperty(Name + "_PortNumber", _Port.ToString());

      }

    }

    /// <summary>
    /// The account is named user@host from the values that logged in. It returns null when login
    /// fails or is cancelled.
    /// </summary>
    public override Account AddAccount()
    {
      _Account = new Account();
      _Account.Provider = Name;
      if (DoLogin(_Account))
      {        
        _Account.Name = _Username + "@" + _Host;
        return _Account;
      }
      return null;
    }

    /// <summary>
    /// Connecting comes first, so settings are saved only after a connection succeeds. Any
    /// exception, such as a refused login, gives false and saves nothing.
    /// </summary>
    private bool CheckSave()
    {       
      try
      {
        SftpClient ftpClient = GetFtpClient();

        _Account.SetProperty(Name + "_Username", Utils.ProtectString(_Username));
        _Account.SetProperty(Name + "_Password", Utils.ProtectString(_Password));
        _Account.SetProperty(Name + "_ServerName", Utils.ProtectString(_Host));
        _Account.SetProperty(Name + "_PrivateKeyFile", Utils.ProtectString(_PrivateKeyFile));
        _Account.SetProperty(Name + "_Passphrase", Utils.ProtectString(_Passphrase));
        _Account.SetProperty(Name + "_PortNumber", _Port.ToString());

        return true;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Stored settings are tried first if both username and host are present. Otherwise, or if
    /// connecting fails, GetUserAndPasswordSFTP is called, and its result is tested once more
    /// through CheckSave.
    /// </summary>
    public override bool DoLogin(Account a)
    {   
      this._Account = a;
      _Username = Utils.UnProtectString(a.GetPropertyString(Name + "_Username", ""));
      _Password = Utils.UnProtectString(a.GetPropertyString(Name + "_Password", ""));
      _Host = Utils.UnProtectString(a.GetPropertyString(Name + "_ServerName", ""));      
      _Port = int.Parse(a.GetPropertyString(Name + "_PortNumber", ""+CloudClient.Platform.PlatformUtils.SFTP_DEFAULT_PORT));
      _PrivateKeyFile = Utils.UnProtectString(a.GetPropertyString(Name + "_PrivateKeyFile", ""));            
      _Passphrase = Utils.UnProtectString(a.GetPropertyString(Name + "_Passphrase", ""));

      bool CheckPreferences = false;
      if (_Username.Length > 0 && _Host.Length > 0)
        CheckPreferences = CheckSave();
      
      if (!CheckPreferences)
      {        
        bool done = CloudClient.Platform.PlatformUtils.GetUserAndPasswordSFTP(ref _Host, ref _Username, ref _Password, ref _Port, ref _PrivateKeyFile, ref _Passphrase);        
        if (done)        
          return CheckSave();
        else
          return done;

      }

      return true;

    }
    

    
    /// <summary>
    /// Compares the public key tokens of this type's assembly and of the calling assembly against
    /// fixed byte values. It then runs forced strong-name verification on the caller's file before
    /// building the root list.
    /// </summary>
    public override bool Initialize()
    {
      try
      {
        Assembly entryAssembly = System.Reflection.Assembly.GetAssembly(typeof(CloudProviderSFTP));
        Assembly execAssembly = System.Reflection.Assembly.GetCallingAssembly();

        byte[] tk = entryAssembly.GetName().GetPublicKeyToken();
        byte[] tke = execAssembly.GetName().GetPublicKeyToken();

        if (tke[0] != 217 || tke[1] != 246 || tke[2] != 48 || tke[3] != 157 || tke[4] != 178 || tke[5] != 84 || tke[6] != 72 || tke[7] != 166)
        {          
          new System.InvalidProgramException();          
        }

        if (tk[0] != 94 || tk[1] != 0 || tk[2] != 99 || tk[3] != 223 || tk[4] != 166 || tk[5] != 77 || tk[6] != 207 || tk[7] != 37)
        {          
          new System.InvalidProgramException();          
        }

        bool wasVerified = false;
        bool sv = StrongNameSignatureVerificationEx(execAssembly.Location, true, ref wasVerified);
        
        if (!sv)
        {          
          new System.InvalidProgramException();          
        }

        // The root list holds a single folder for "/". If its first Refresh fails, false is
        // returned with that list left empty.
        _Roots = new List<ICloudFolder>();

        CloudFolderSFTP t = new CloudFolderSFTP("/", null, this);
        if (t.Refresh() == false)        
          return false;
        

        _Roots.Add(t);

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
    /// Quota is never refreshed; the result is always false.
    /// </summary>
    public override bool RefreshQuota()
    {
      return false;
    }

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override bool SupportsFeature(CloudFeatures feature)
    {
      // Only PRIVATEFILES and PUBLICFILES are reported as supported. Every other feature,
      // including unknown values, gives false.
      switch (feature)
      {
        case CloudFeatures.CUSTOMTHUMBNAIL:
          return false;
        case CloudFeatures.DIRECTORYMUSIC:
          return false;
        case CloudFeatures.DIRECTORYRSS:
          return false;
        case CloudFeatures.GETSHAREDURL:
          return false;
        case CloudFeatures.PRIVATEFILES:
          return true;
        case CloudFeatures.PUBLICFILES:
          return true;
        case CloudFeatures.STREAMING:
          return false;
        default:
          return false;
      }

    }


  }
}
