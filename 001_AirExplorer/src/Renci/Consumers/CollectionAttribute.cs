/*
 * Sets up a fixed WebDAV account type entirely in its constructor: the name, three icon sizes, a
 * hard-coded server root, two flags, a ListWrapper setting, a help caption with its link, and the
 * personal cloud category.
 */
using AirExplorer.Main;
using AirExplorer.Services;
using AirExplorer.Roles;
using AirExplorer.Configuration;
using CloudClient.Properties;

namespace Renci.Consumers
{
    class CollectionAttribute : AttrAttributeService
    {
        public CollectionAttribute()
        {
            Name = "Nutstore";

            TestMap(Resources.favicon_nutstore);
            DeleteMap(Resources.favicon_32_nutstore);
            GetMap(Resources.favicon_48_nutstore);

            Server = "https://dav.jianguoyun.com/dav";
            threadAttribute = true;
            algoAttribute = false;
            ListWrapper(false);
            _FieldAttribute = "Create an application password";
            serializerAttribute = "https://www.jianguoyun.com/d/account#safe";

            ComputeMap(MappingCode.CloudTypes.Personal);
        }
    }
}
