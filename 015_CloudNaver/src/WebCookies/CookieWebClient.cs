/*
 * A WebClient that attaches one shared CookieContainer to every HTTP request it creates, so
 * cookies from responses or from AddCookie carry over to later calls. Adding or reading a cookie
 * swallows failures instead of throwing.
 */
using System;
using System.Net;

namespace WebCookies
{
    class CookieWebClient : WebClient
    {
        private readonly CookieContainer container;

        public CookieContainer Cookies()
        {
            return container;
        }
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            HttpWebRequest httpRequest = request as HttpWebRequest;
            // Requests that are not HTTP are returned without the cookie container.
            if (httpRequest != null)
                httpRequest.CookieContainer = container;
           
  
            return request;
        }

        public void AddCookie(string name, string value, string domain)
        {
            // A cookie the container rejects is dropped silently.
            try
            {
                container.Add(new Cookie(name, value, "/", domain));
            }

            catch
            {
            }
        }

        public string GetCookieValue(string url, string name)
        {
            try
            {
                // The cookie name is matched against the cookies the container would send to this
                // URL. A missing cookie or a malformed URL gives "".
                Cookie cookie = container.GetCookies(new Uri(url))[name];
                if (cookie == null)
                    return "";
                return cookie.Value;
            }
            catch
            {
                return "";
            }
        }

        public CookieWebClient()
        {
            container = new CookieContainer();
        }


    }
}
