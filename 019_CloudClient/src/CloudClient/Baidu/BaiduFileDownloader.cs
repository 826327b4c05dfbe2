using System.IO;
using System.Net;
using System.Web;
using CloudClient.Export;
using CloudClient.Model;

namespace CloudClient.Baidu
{
    /// <summary>
    /// Opens a download stream for one file, starting at a given byte position. Moved here from the
    /// program's filler (001 AirExplorer/Annotations/CustomerRegistry.cs) onto the shared model's
    /// names.
    /// </summary>
    internal class BaiduFileDownloader : IHttpDownloader
    {
        private ICloudFile m_File;

        public BaiduFileDownloader(ICloudFile file)
        {
            m_File = file;
        }

        public override bool StartDownload(Stream output, long startPoint)
        {
            // A position of 0 reads from the start; only a positive one adds a range to the
            // request.
            m_StartPoint = startPoint;
            m_OutputStream = output;
            m_HTTPRequest = null;
            m_HTTPResponse = null;
            string url = "https://pcs.baidu.com/rest/2.0/pcs/file?method=download&path=" + HttpUtility.UrlEncode(m_File.Id) + "&access_token=" + (m_File.CloudProvider as CloudProviderBaidu).AccessToken;

            m_HTTPRequest = (HttpWebRequest)WebRequest.Create(url);
            if (startPoint > 0L)
            {
                Utils.AddRangeToHttpRequest(startPoint, m_HTTPRequest);
            }
            m_HTTPRequest.Method = "GET";
            m_HTTPRequest.KeepAlive = true;
            // Both timeouts are 160 seconds, so a stalled transfer fails instead of hanging.
            m_HTTPRequest.ReadWriteTimeout = 160000;
            m_HTTPRequest.Timeout = 160000;
            // Any HTTP error status throws from GetResponse before the stream is used.
            m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();
            m_ContinueDownload();
            return true;
        }
    }
}
