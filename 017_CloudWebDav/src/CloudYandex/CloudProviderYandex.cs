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
        public override bool SupportsFeature(CloudClient.Model.CloudFeatures o)
        {
            switch (o)
            {
                case CloudFeatures.CreateSharedLink:
                    return true;
                default:
                    return false;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override string GetSharedLink(CloudClient.Model.ICloudItem o)
        {
            using (WebClient w = new System.Net.WebClient())
            {
                try
                {
                    // This ServicePointManager setting is process-wide, so it affects every later
                    // request.
                    System.Net.ServicePointManager.Expect100Continue = false;
                    // Any failure, including a provider that is not CloudProviderWebDav, ends in
                    // an empty string.
                    w.Credentials = ((CloudProviderWebDav)o.CloudProvider).GetCredentials();
                    w.Headers.Add("User-Agent", "UserAgent");
                    // Depth 0 asks only for the item's own properties, not its children's.
                    w.Headers.Add("Depth", "0");
                    string s = "<propfind xmlns=\"DAV:\">" +
                    "<prop><public_url xmlns=\"urn:yandex:disk:meta\"/></prop></propfind>";
                    string b = w.UploadString(((CloudProviderWebDav)o.CloudProvider).Server + o.Id, "PROPFIND", s);
                    XmlDocument xmlDoc = new XmlDocument();
                    // With a null resolver, no external DTDs or entities are fetched while
                    // parsing.
                    xmlDoc.XmlResolver = null;
                    XmlNamespaceManager xmlNsMng = new XmlNamespaceManager(xmlDoc.NameTable);
                    xmlNsMng.AddNamespace("n", "urn:yandex:disk:meta");
                    xmlDoc.LoadXml(b);
                    // SelectSingleNode returns null when the response has no public_url element.
                    // InnerText then throws, and the catch turns that into an empty string.
                    return xmlDoc.SelectSingleNode("//n:public_url", xmlNsMng).InnerText;
                }
                catch
                {
                    return "";
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override byte[] GetThumbnail(CloudClient.Model.ICloudItem o)
        {
            try
            {
                using (WebClient w = new System.Net.WebClient())
                {
                    w.Credentials = this.GetCredentials();
                    // Id is appended to Server exactly as it is.
                    string s = this.Server + o.Id + "?preview&size=48x48";
                    Byte[] imageData = w.DownloadData(s);
                    return imageData;
                }
            }
            catch
            {
                // Callers get null, not an exception, when no preview can be downloaded.
                return null;
            }
        }
    }

}
