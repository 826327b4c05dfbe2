/*
 * Sets up a WebDAV provider pinned to one Yandex server and adds two server-specific calls:
 * looking up a public share link with a PROPFIND for a custom property, and downloading a 48x48
 * preview. Both build the request URL by appending the item's Id to a server address and
 * authenticate with provider credentials. Errors are swallowed, so callers get an empty link or a
 * null thumbnail instead of an exception.
 */
namespace CloudYandex
{
    using System;
    using System.Net;
    using System.Xml;
    using CloudClient.Model;
    using CloudClient.Plugins;
    using CloudWebDav;
    using CloudWebDav.Properties;

    [PluginName("Yandex.Webdav")]
    [PluginDescription("Yandex plugin")]
    public class CloudProviderYandex : CloudWebDav.CloudProviderWebDav
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CloudProviderYandex()
        {
            this.Name = "Yandex.Webdav";
            this.Icon16x16 = Resources.yandex_webdav;
            this.Icon32x32 = Resources.yandex_webdav;
            this.Icon48x48 = Resources.yandex_webdav;
            this.Server = "https://webdav.yandex.ru";
            this.FixedServer = true;
            this.IncludeHostInAccountName = false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override bool SupportsFeature(CloudClient.Model.CloudFeatures feature)
        {
            // Shared-link creation is the only feature this switch reports as supported; every
            // other value falls to false.
            switch (feature)
            {
                case CloudFeatures.CreateSharedLink:
                    return true;
                default:
                    return false;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override string GetSharedLink(CloudClient.Model.ICloudItem item)
        {
            using (WebClient client = new System.Net.WebClient())
            {
                try
                {
                    // This is a process-wide static setting, so it also affects later requests
                    // made elsewhere in the process.
                    System.Net.ServicePointManager.Expect100Continue = false;
                    // Credentials and, below, the server come from the item's own provider rather
                    // than from this instance.
                    client.Credentials = ((CloudProviderWebDav)item.CloudProvider).GetCredentials();
                    client.Headers.Add("User-Agent", "UserAgent");
                    // Depth 0 limits the PROPFIND to the item itself, not its children.
                    client.Headers.Add("Depth", "0");
                    string request = "<propfind xmlns=\"DAV:\">" +
                    "<prop><public_url xmlns=\"urn:yandex:disk:meta\"/></prop></propfind>";
                    string response = client.UploadString(((CloudProviderWebDav)item.CloudProvider).Server + item.Id, "PROPFIND", request);
                    XmlDocument xmlDoc = new XmlDocument();
                    // A null resolver stops the parser from fetching external DTDs or entities
                    // named in the response.
                    xmlDoc.XmlResolver = null;
                    XmlNamespaceManager xmlNsMng = new XmlNamespaceManager(xmlDoc.NameTable);
                    xmlNsMng.AddNamespace("n", "urn:yandex:disk:meta");
                    xmlDoc.LoadXml(response);
                    // If the response has no public_url element, SelectSingleNode returns null and
                    // InnerText throws, which the catch turns into an empty string.
                    return xmlDoc.SelectSingleNode("//n:public_url", xmlNsMng).InnerText;
                }
                catch
                {
                    return "";
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override byte[] GetThumbnail(CloudClient.Model.ICloudItem item)
        {
            try
            {
                using (WebClient client = new System.Net.WebClient())
                {
                    client.Credentials = this.GetCredentials();
                    // For an Id of "/a.jpg" this yields Server + "/a.jpg?preview&size=48x48".
                    string url = this.Server + item.Id + "?preview&size=48x48";
                    return client.DownloadData(url);
                }
            }
            catch
            {
                // Any failure, whether network, authentication or a missing preview, gives null
                // rather than throwing.
                return null;
            }
        }
    }

}
