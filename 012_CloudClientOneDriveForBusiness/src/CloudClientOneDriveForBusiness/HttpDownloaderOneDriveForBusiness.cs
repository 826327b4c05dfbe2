/*
 * Streams a cloud file's content into a caller-supplied stream, resuming from a byte offset when
 * one is given. StartDownload stores the offset and output stream in base-class fields and builds
 * an authenticated GET to the item's "/content" URL. It hands the open response to the base
 * class's m_ContinueDownload, which does the copying. Any exception along the way makes it return
 * false.
 */
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using CloudClient.Model;
using CloudClient.Export;

namespace CloudClientOneDriveForBusiness
{
    class HttpDownloaderOneDriveForBusiness : IHttpDownloader
    {
        private ICloudFile m_file;
        public HttpDownloaderOneDriveForBusiness(ICloudFile file)
        {
            m_file = file;
        }

        public override bool StartDownload(Stream outputStream, long startPoint)
        {
            m_StartPoint = startPoint;

            m_OutputStream = outputStream;
            m_HTTPRequest = null;
            m_HTTPResponse = null;

            try
            {
                m_HTTPRequest = (HttpWebRequest)HttpWebRequest.Create((m_file.CloudProvider as CloudProviderOneDriveForBusiness).Graph_API_Base_URL + CloudProviderOneDriveForBusiness.Graph_path_children + m_file.Id + "/content");
                m_HTTPRequest.Headers.Add("Authorization", "Bearer " + (m_file.CloudProvider as CloudProviderOneDriveForBusiness).AccessToken);

                // Only a positive offset adds a Range header, so 0 requests the whole file.
                if (startPoint > 0)
                {
                    // Base on RFC 2616
                    Utils.AddRangeToHttpRequest(startPoint, m_HTTPRequest);
                }

                m_HTTPRequest.Method = "GET";
                m_HTTPRequest.KeepAlive = false;
                m_HTTPRequest.ReadWriteTimeout = 160 * 1000;
                m_HTTPRequest.Timeout = 160 * 1000;

                // GetResponse throws a WebException on an error status, and the catch below turns
                // that into false.
                m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();



                base.m_ContinueDownload();
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
