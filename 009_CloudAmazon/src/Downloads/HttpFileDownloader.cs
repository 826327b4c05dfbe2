/*
 * Downloads one cloud file's content over HTTP into a stream the caller supplies. StartDownload
 * records the stream and start offset, builds an authenticated GET against the provider's content
 * endpoint for the file's Id, and passes the response on to the inherited m_ContinueDownload.
 */
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using CloudClient;
using CloudClient.Export;
using CloudClient.Model;
using Items;

namespace Downloads
{
    class HttpFileDownloader : CloudClient.Model.IHttpDownloader
    {
        private ICloudFile file;
        public HttpFileDownloader(ICloudFile file)
        {
            this.file = file;
        }
        public override bool StartDownload(Stream outputStream, long startPoint)
        {
            m_StartPoint = startPoint;
            m_OutputStream = outputStream;
            // Clearing both fields first means a failed attempt never keeps the response from an
            // earlier call.
            m_HTTPRequest = null;
            m_HTTPResponse = null;
            try
            {
                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(((CloudAmazon.CloudProviderAmazon)file.CloudProvider).ContentUrl + "/nodes/" + file.Id + "#");
                m_HTTPRequest.Headers.Add("Authorization", "Bearer " + ((CloudAmazon.CloudProviderAmazon)file.CloudProvider).GetAccessToken());
                // A range is added only when resuming past byte zero, so a start of 0 asks for the
                // whole file.
                if (m_StartPoint > 0L)
                {

                    Utils.AddRangeToHttpRequest(m_StartPoint, m_HTTPRequest);
                }
                m_HTTPRequest.Method = "GET";
                m_HTTPRequest.KeepAlive = false;
                // Both timeouts are in milliseconds, so each is 160 seconds.
                m_HTTPRequest.ReadWriteTimeout = 160000;
                m_HTTPRequest.Timeout = 160000;
                m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();
                m_ContinueDownload();
            }
            catch
            {
                // Any exception, from building the request through m_ContinueDownload, is reported
                // only as false.
                return false;
            }
            return true;
        }
    }
}
