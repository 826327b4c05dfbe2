using System.Windows.Forms;
using CloudClientOneDriveForBusiness.Properties;
using Renci.Schemes;

namespace AirExplorer.Structs
{
    /// <summary>
    /// SharePoint connector for the China region. It takes its scope string from setterRole in the
    /// base and only overrides the identity and the endpoints.
    /// </summary>
    internal class StateRole : RulesRole
    {
        public StateRole()
        {
            // This copies from a base member, so the base must have set setterRole before this
            // constructor body runs.
            m_InitializerRole = setterRole;
            Name = "SharePoint China";
            TestMap(Resources.favicon_sharepoint);
            DeleteMap(Resources.favicon_32_sharepoint);
            GetMap(Resources.favicon_48_sharepoint);
            m_AdapterRole = "YOUR_CLIENT_ID";
            mockRole = "https://login.chinacloudapi.cn";
            _CallbackRole = "https://microsoftgraph.chinacloudapi.cn";
            m_DecoratorRole = true;
        }

        public override bool CallBatchDescriptor()
        {
            return true;
        }
    }
}
