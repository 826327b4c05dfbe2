/*
 * Downloads a pCloud file over HTTP into a caller's stream: StartDownload asks the file for a
 * fresh download URL, adds a Range header when resuming, opens the response and hands the transfer
 * to the inherited m_ContinueDownload.
 */
using CloudClient.Model;
using CloudClient.Export;
using System.IO;
using System.Net;

namespace PCloudItems
{
    class PCloudHttpDownloader : IHttpDownloader
    {
        private ICloudFile m_File = null;
        public PCloudHttpDownloader(ICloudFile d)
        {

            m_File = d;
        }
        public override bool StartDownload(Stream d, long o)
        {

            m_StartPoint = o;
            m_OutputStream = d;

            m_HTTPRequest = null;
            m_HTTPResponse = null;

            try
            {
                // An empty URL from a failed lookup makes WebRequest.Create throw, so
                // StartDownload returns false.
                string url = m_File.GetDownloadUrl();

                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(url);

                // An offset of 0 requests the whole file; a positive offset resumes from that
                // byte.
                if (m_StartPoint > 0L)
                    Utils.AddRangeToHttpRequest(m_StartPoint, m_HTTPRequest);

                m_HTTPRequest.Method = "GET";
                m_HTTPRequest.KeepAlive = false;
                // 160000 ms is 160 seconds, applied both to waiting for the response and to each
                // stream read or write.
                m_HTTPRequest.ReadWriteTimeout = 160000;
                m_HTTPRequest.Timeout = 160000;

                m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();
                m_ContinueDownload();
            }
            catch
            {
                return false;
            }
            return true;
        }

    }
}
