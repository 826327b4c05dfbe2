using System;
using System.Net;

namespace CloudClient.Export
{
    /// <summary>
    /// Sends the requests that the plug-ins make to a service's address to another address instead
    /// (for example "https://api.service.example/=http://127.0.0.1:8080/"), without changing their
    /// URLs. The mappings come from the ServiceRedirects setting, "from=to" pairs separated by ';'.
    /// </summary>
    public static class ServiceRedirect
    {
        public static void Apply(string mappings)
        {
            if (string.IsNullOrEmpty(mappings))
            {
                return;
            }
            foreach (string pair in mappings.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index = pair.IndexOf('=');
                if (index > 0)
                {
                    string from = pair.Substring(0, index).Trim();
                    WebRequest.RegisterPrefix(from, new Redirector(from, pair.Substring(index + 1).Trim()));
                }
            }
        }

        private class Redirector : IWebRequestCreate
        {
            private readonly string from;
            private readonly string to;

            public Redirector(string from, string to)
            {
                this.from = from;
                this.to = to;
            }

            public WebRequest Create(Uri uri)
            {
                string url = uri.AbsoluteUri;
                return WebRequest.CreateDefault(new Uri(to + url.Substring(Math.Min(from.Length, url.Length))));
            }
        }
    }
}
