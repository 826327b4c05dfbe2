/*
 * Converts path separators between backslash and forward-slash forms, and adjusts outgoing AWS SDK
 * web requests by tagging the User-Agent and dropping a tagging header for certain hosts.
 */
namespace AirExplorer.Services
{

    using Amazon.Runtime;

    internal static class MessageAttributeService
    {
        internal static string SortConsumer(string task)
        {
            // Example: "a\b\c" becomes "a/b/c"; GetConsumer reverses this.
            return task.Replace('\\', '/');
        }

        internal static string GetConsumer(string item)
        {
            return item.Replace('/', '\\');
        }

        internal static void ForgotConsumer(object task, RequestEventArgs connection)
        {
            // Only web-service requests carry headers and an endpoint; other request kinds pass
            // unchanged.
            if (connection is WebServiceRequestEventArgs)
            {
                var webServiceRequestEventArgs = (WebServiceRequestEventArgs)connection;

                var str = webServiceRequestEventArgs.Headers["User-Agent"];
                // Appends to the existing value, so the marker follows the agent string already
                // set.
                webServiceRequestEventArgs.Headers["User-Agent"] = str + " FileIO";
                // Case-sensitive substring test on the host; matching endpoints lose this header.
                if (webServiceRequestEventArgs.Endpoint.Host.Contains("backblaze") || webServiceRequestEventArgs.Endpoint.Host.Contains("aliyuncs"))
                {
                    webServiceRequestEventArgs.Headers.Remove("x-amz-tagging-directive");
                }
            }
        }
    }
}
