using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using CloudClient.Export;
using CloudClient.Model;
using CloudClient.Platform;
using CloudClient.Plugins;
using CloudWebDavItems;

// Missing in the part and in the program; written from what the part's files call on it: the
// server address (Server, FixedServer), the account's credentials (GetCredentials), the ids made
// from the hrefs of the server's answers (GetIdFromHref, UseIdForName), the two forms of the
// Destination header (GetDestinationBase, FullDestination), the top folders (FindRootFolder), the
// listing filter (IsHidden), the web client of the requests (CreateWebClient), and the share link
// and thumbnail hooks that a service's variant overrides (GetSharedLink, GetThumbnail), and the space
// (RefreshQuota, the RFC 4331 properties of the top folder). The sign-in
// takes the server, user name and password and checks them on the server. The name is the one the
// program's registry uses for WebDAV.
namespace CloudWebDav
{
    [PluginName("WebDav")]
    [PluginDescription("WebDAV plugin")]
    public class CloudProviderWebDav : ICloudProvider
    {
        string user = "";
        string password = "";

        /// <summary>The address that the item ids are appended to, without a trailing "/".</summary>
        public string Server { get; protected set; }

        /// <summary>A service's variant with a set address: the account asks for no server.</summary>
        protected bool FixedServer { get; set; }

        protected bool IncludeHostInAccountName { get; set; }

        /// <summary>Names come from the ids, not from the server's display names.</summary>
        internal bool UseIdForName { get; set; }

        /// <summary>Destination headers carry the full address (after a server refused the path alone).</summary>
        internal bool FullDestination { get; set; }

        public CloudProviderWebDav()
        {
            Name = "WebDav";
            // The part holds no icons: blank placeholders.
            Icon16x16 = new System.Drawing.Bitmap(16, 16);
            Icon32x32 = new System.Drawing.Bitmap(32, 32);
            Icon48x48 = new System.Drawing.Bitmap(48, 48);
            Server = "";
            IncludeHostInAccountName = true;
        }

        public override Account AddAccount()
        {
            string server = Server;
            if (!FixedServer && !PlatformUtils.InputBox(Name, "Server:", ref server, false))
                return null;
            string u, p;
            if (!PlatformUtils.GetUserAndPassword(out u, out p, null, Name + ": Login..."))
                return null;
            Account account = new Account { Provider = Name, Name = IncludeHostInAccountName ? u + "@" + new Uri(server).Host : u };
            account.SetProperty("Server", Utils.ProtectString(server));
            account.SetProperty("Username", Utils.ProtectString(u));
            account.SetProperty("Password", Utils.ProtectString(p));
            return DoLogin(account) ? account : null;
        }

        /// <summary>
        /// Takes the account's server, user name and password, and checks them with a PROPFIND of
        /// the server's top folder.
        /// </summary>
        public override bool DoLogin(Account account)
        {
            LoggedAccount = account;
            if (!FixedServer)
                Server = Utils.UnProtectString(account.GetPropertyString("Server", "")).TrimEnd('/');
            user = Utils.UnProtectString(account.GetPropertyString("Username", ""));
            password = Utils.UnProtectString(account.GetPropertyString("Password", ""));
            try
            {
                using (WebClient client = CreateWebClient())
                {
                    client.Credentials = GetCredentials();
                    client.Headers.Add("Depth", "0");
                    client.UploadString(Server + "/", "PROPFIND", "");
                }
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
        }

        public override bool Initialize()
        {
            WebDavFolder root = new WebDavFolder("/", null, this);
            _Roots = new List<ICloudFolder> { root };
            RefreshQuota();
            return root.Refresh();
        }

        /// <summary>
        /// Reads quota-available-bytes and quota-used-bytes of the top folder; false when the
        /// server gives none (total = used + available).
        /// </summary>
        public override bool RefreshQuota()
        {
            try
            {
                using (WebClient client = CreateWebClient())
                {
                    client.Credentials = GetCredentials();
                    client.Headers.Add("Depth", "0");
                    string response = client.UploadString(Server + "/", "PROPFIND", "<?xml version=\"1.0\"?><d:propfind xmlns:d=\"DAV:\"><d:prop><d:quota-available-bytes/><d:quota-used-bytes/></d:prop></d:propfind>");
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    XmlNamespaceManager manager = new XmlNamespaceManager(xmlDocument.NameTable);
                    manager.AddNamespace("d", "DAV:");
                    xmlDocument.LoadXml(response);
                    XmlNode prop = xmlDocument.SelectSingleNode("//d:propstat[contains(d:status, ' 200 ')]/d:prop", manager);
                    XmlNode available = prop == null ? null : prop.SelectSingleNode("d:quota-available-bytes", manager);
                    XmlNode used = prop == null ? null : prop.SelectSingleNode("d:quota-used-bytes", manager);
                    if (available == null || used == null)
                        return false;
                    Available = long.Parse(available.InnerText);
                    Quota = Available + long.Parse(used.InnerText);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool SupportsFeature(CloudFeatures feature)
        {
            return feature == CloudFeatures.ContinueDownload;
        }

        internal ICredentials GetCredentials()
        {
            return new NetworkCredential(user, password);
        }

        internal WebClient CreateWebClient()
        {
            return new WebClient();
        }

        /// <summary>
        /// The server's path part ("/dav" for https://host/dav), sent before an id in a
        /// Destination header.
        /// </summary>
        internal string GetDestinationBase()
        {
            return new Uri(Server).AbsolutePath.TrimEnd('/');
        }

        /// <summary>
        /// The id of an href (a path or a full address): its path after the server's path part.
        /// </summary>
        internal string GetIdFromHref(string href)
        {
            string path = href.StartsWith("http") ? new Uri(href).AbsolutePath : href;
            string basePath = GetDestinationBase();
            if (path.StartsWith(basePath))
                path = path.Substring(basePath.Length);
            return path.Length == 0 ? "/" : path;
        }

        internal ICloudFolder FindRootFolder(string id)
        {
            return _Roots == null ? null : _Roots.Find(f => f.Id == id);
        }

        /// <summary>Items the account leaves out of the listings: none here.</summary>
        internal virtual bool IsHidden(ICloudItem item)
        {
            return false;
        }

        /// <summary>A public link of the item, where the service has them; "" here.</summary>
        internal virtual string GetSharedLink(ICloudItem item)
        {
            return "";
        }

        /// <summary>The item's thumbnail, where the service makes them; null here.</summary>
        internal virtual byte[] GetThumbnail(ICloudItem item)
        {
            return null;
        }
    }
}
