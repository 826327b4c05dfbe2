/*
 * Preconfigured account for a fixed storage server: the constructor sets the name, three icon
 * sizes, the server URL and the flags, and passes true to ListWrapper where the other account
 * class passes false.
 */
namespace Renci.Instances
{
    using AirExplorer.Services;

    internal class TokenizerAttribute : AttrAttributeService
    {
        public TokenizerAttribute()
        {
            Name = "Mail.com";

            TestMap(CloudWebDav.Properties.Resources.favicon_mail);
            DeleteMap(CloudWebDav.Properties.Resources.favicon_32_mail);
            GetMap(CloudWebDav.Properties.Resources.favicon_48_mail);

            Server = "https://storage-file-us.mail.com";

            threadAttribute = true;
            algoAttribute = false;
            ListWrapper(true);

            ComputeMap(AirExplorer.Roles.MappingCode.CloudTypes.Personal);
        }
    }
}
