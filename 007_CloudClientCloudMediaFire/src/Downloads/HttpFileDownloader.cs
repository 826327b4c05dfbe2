/*
 * Starts an HTTP GET download of a cloud file into a caller's stream, resuming from a byte offset.
 * The URL is fetched from the file each time a download starts. The request and response are kept
 * in base-class fields. The base class's continue step runs only once a response has been
 * obtained.
 */
using CloudClient.Model;
using System.Net;
using System.IO;
using CloudClient.Export;

namespace Downloads
{
    internal class HttpFileDownloader : CloudClient.Model.IHttpDownloader
    {
        private ICloudFile _file;

        public HttpFileDownloader(ICloudFile file)
        {
            _file = file;
        }

        public override bool StartDownload(Stream destination, long offset)
        {
            string downloadurl = _file.GetDownloadUrl();

            // An empty URL is how the file reports that it could not get a link, so no request is
            // made.
            if (downloadurl.Length == 0)
            {
                return false;
            }

            m_StartPoint = offset;
            m_OutputStream = destination;
            m_HTTPRequest = null;
            m_HTTPResponse = null;

            try
            {
                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(downloadurl);

                // Add the byte range to the header
                if (m_StartPoint > 0)
                {
                    Utils.AddRangeToHttpRequest(m_StartPoint, m_HTTPRequest);
                }

                // complete our HTTP request. And create the response part.
                m_HTTPRequest.Method = "GET";
                m_HTTPRequest.KeepAlive = false;
                // Both timeouts are in milliseconds, so 160000 means 160 seconds.
                m_HTTPRequest.ReadWriteTimeout = 160000;
                m_HTTPRequest.Timeout = 160000;

                m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();
             
                base.m_ContinueDownload();
            }
            catch
            {
                // GetResponse throws on a connection failure or an error status, and any such
                // exception becomes false here.
                return false;
            }
            return true;
        }
    }
}
