using System.IO;
using System.Net;
using CloudClient.Export;
using CloudClient.Model;

namespace CloudWebDav
{
    /// <summary>
    /// Download source for one item, reading it by GET from the account server plus the item Id.
    /// </summary>
    internal class WebDavDownloader : IHttpDownloader
    {
        private ICloudFile _item;

        public WebDavDownloader(ICloudFile item)
            : base()
        {
            _item = item;
        }

        /// <summary>
        /// Starts the download at position; the request is sent and the response taken before
        /// returning, so failures surface here.
        /// </summary>
        public override bool StartDownload(Stream stream, long position)
        {
            m_StartPoint = position;
            m_OutputStream = stream;
            m_HTTPRequest = null;
            m_HTTPResponse = null;

            try
            {
                m_HTTPRequest = (HttpWebRequest) WebRequest.Create(((CloudProviderWebDav)_item.CloudProvider).Server + _item.Id);
                m_HTTPRequest.Credentials = ((CloudProviderWebDav)_item.CloudProvider).GetCredentials();

                // A nonzero position is handed on with the request so the transfer can resume from
                // that offset.
                if (position > 0) Utils.AddRangeToHttpRequest(position, m_HTTPRequest);
                m_HTTPRequest.Method = "GET";
                m_HTTPRequest.KeepAlive = true;

                // Both timeouts are 160000 ms, 160 seconds, so large or slow transfers are not cut
                // off early.
                m_HTTPRequest.ReadWriteTimeout = 160000;
                m_HTTPRequest.Timeout = 160000;

                m_HTTPResponse = (HttpWebResponse) m_HTTPRequest.GetResponse();
                m_ContinueDownload();
            }
            catch (WebException)
            {
                throw;
            }
            catch
            {
                throw;
            }

            return true;
        }
    }
}
