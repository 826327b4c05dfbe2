/*
 * Streams a cloud file over HTTP: StartDownload asks the file for a direct link, opens a GET
 * request (ranged when resuming), and then hands the response to the inherited transfer loop.
 */
using System.Net;
using CloudClient.Export;
using CloudClient.Model;
using CloudClientCloudMediaFire;

namespace CloudDownloads
{
    class MediaFireDownloader: IHttpDownloader
    {
        ICloudFile file;
        public MediaFireDownloader(ICloudFile file)
        {
            this.file = file;

        }

        public override bool StartDownload(System.IO.Stream output, long startPoint)
        {

           string url = file.GetDownloadUrl();
             // An empty link is how GetDownloadUrl reports failure, so no request is made.
             if (url.Length == 0)
                 return false;


            m_StartPoint = startPoint;
            m_OutputStream = output;

            m_HTTPRequest = null;
            m_HTTPResponse = null;

            try
            {
                m_HTTPRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                // A range is requested only when resuming past byte zero.
                if (m_StartPoint > 0)
                {
                    Utils.AddRangeToHttpRequest(m_StartPoint, m_HTTPRequest);
                }

                m_HTTPRequest.Method = "GET";
                m_HTTPRequest.KeepAlive = true;
                // Both timeouts are 160000 ms, which is 160 seconds.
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
