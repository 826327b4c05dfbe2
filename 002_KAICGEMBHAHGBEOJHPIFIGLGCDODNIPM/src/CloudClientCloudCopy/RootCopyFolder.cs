using System.Collections.Generic;

// Missing in the part; written from the provider's call: a root of the account, a folder built from
// one entry of the roots list.
namespace CloudClientCloudCopy
{
    internal class RootCopyFolder : CloudCopyFolder
    {
        public RootCopyFolder(Dictionary<string, object> properties, CloudProviderCopy provider) : base(properties, provider)
        {
        }
    }
}
