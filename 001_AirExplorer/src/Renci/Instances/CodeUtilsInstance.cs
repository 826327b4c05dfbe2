using System.Web.Script.Serialization;
using System.Web;
using Renci.Instances;
using Renci.Schemes;
using Renci.Consumers;
using AirExplorer.Annotations;
using AirExplorer.Composer;
using AirExplorer.Expressions;
using AirExplorer.Items;
using AirExplorer.Licensing;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Roles;
using CloudClientOneDriveForBusiness.Properties;

namespace Renci.Instances
{
    /// <summary>
    /// Connector for the China-region OneDrive. Both Personal and Business account types are
    /// enabled, and it signs in against the China login host rather than the global one.
    /// </summary>
    internal class CodeUtilsInstance : PublisherAnnotationRole
    {
        public CodeUtilsInstance()
        {
            Name = "OneDrive China";
            TestMap(Resources.favicon__sky_drive_16x16);
            DeleteMap(Resources._32_onedrive);
            GetMap(Resources.favicon_48_onedrive);
            // These are OAuth scopes, space-separated and already URL-encoded as %20, so they must
            // not be encoded again when inserted into a query.
            m_InitializerRole = "files.readwrite.all%20offline_access%20user.read";
            m_AdapterRole = "YOUR_CLIENT_ID";
            mockRole = "https://login.chinacloudapi.cn";
            _CallbackRole = "https://microsoftgraph.chinacloudapi.cn";
            // m_DecoratorRole is set together with the China endpoints in both connectors shown
            // here.
            m_DecoratorRole = true;
            ComputeMap(MappingCode.CloudTypes.Personal | MappingCode.CloudTypes.Business);
        }

        public override bool CallBatchDescriptor()
        {
            return true;
        }
    }
}
