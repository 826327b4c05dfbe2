/*
 * Supplies DoMegaRequest's WebClient: each request gets a 1,200,000 ms (20 minute) timeout and
 * accepts gzip or deflate, decompressing automatically.
 */
using System;
using System.Net;
namespace MegaWeb
{
    class TimeoutWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var wr = (HttpWebRequest) base.GetWebRequest(address);
            wr.Timeout = 1200000;
            wr.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip,deflate");
            wr.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            return wr;
        }
    }
}
