using System.Windows.Forms;
using Renci.Schemes;
using AirExplorer.Services;

namespace Renci.Common
{
    internal class AdvisorAttribute : AttrAttributeService
    {
        public AdvisorAttribute()
        {
            Name = "Stack";

            TestMap(CloudWebDav.Properties.Resources.favicon_stack);
            DeleteMap(CloudWebDav.Properties.Resources.favicon_32_stack);
            GetMap(CloudWebDav.Properties.Resources.favicon_48_stack);

            // The server starts empty, so the address comes only from the dialog in
            // AssetBatchCreator.
            Server = "";

            threadAttribute = false;
            algoAttribute = false;
            ListWrapper(false);

            ComputeMap(AirExplorer.Roles.MappingCode.CloudTypes.Personal);
        }

        protected override bool AssetBatchCreator()
        {
            using (var dialog = new ExceptionObserverSchema(Server, _SystemAttribute, requestAttribute, threadAttribute, Name, ".stackstorage.com", null, null))
            {
                dialog.Icon = CloudWebDav.Properties.Resources.faviconstack;

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Server = dialog.m_GlobalAttribute;
                    
                    // An empty entry cancels setup before any URL is built or any credential is
                    // stored.
                    if (Server.Length == 0)
                    {
                        return false;
                    }

                    try
                    {
                        // Append the rest of the URL
                        Server += ".stackstorage.com/remote.php/webdav";
                        if (!Server.StartsWith("http")) Server = "https://" + Server;
                        var uri = new System.Uri(Server);
                        EnableWrapper(uri.AbsolutePath);

                        _SystemAttribute = dialog.Login;
                        requestAttribute = dialog._MapperAttribute;

                        return CallBatchCreator();
                    }
                    catch
                    {
                        // Any exception, such as a malformed URI built from the typed text,
                        // reports setup as not done.
                        return false;
                    }
                }

                return false;
            }
        }
    }
}
