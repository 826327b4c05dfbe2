// Missing in the part; written from the provider's calls: the Cookie header of the account and
// roots requests, made of the two tokens that the login form returned.
namespace CloudClient.CloudCopy.CopyApi
{
    internal static class CopyRequest
    {
        internal static string RequestWeapCookies(string web, string weap, string url, string method)
        {
            return "web=" + web + "; weap=" + weap;
        }
    }
}
