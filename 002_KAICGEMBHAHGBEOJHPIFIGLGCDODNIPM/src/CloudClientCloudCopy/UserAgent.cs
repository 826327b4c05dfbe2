// Missing in the part; written from the login form's calls: the User-Agent of its requests to the
// sign-in service, which carries the code, client token and app id of the exchange step.
namespace CloudClientCloudCopy
{
    internal static class UserAgent
    {
        internal static string GetUserAgent()
        {
            return "Mozilla/5.0 (Windows NT 10.0; Win64; x64)";
        }

        internal static string GetUserAgent(string code, string clientToken, string appId)
        {
            return GetUserAgent() + " code/" + code + " clientToken/" + clientToken + " appId/" + appId;
        }
    }
}
