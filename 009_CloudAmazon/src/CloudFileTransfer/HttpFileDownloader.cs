/*
 * Streams a file's content from the provider's content URL into a caller-supplied stream, resuming
 * from a byte offset when asked. StartDownload fills the inherited request, response and output
 * fields, then hands off to m_ContinueDownload; any exception makes it return false.
 */
using System.IO;
using System.Net;
using CloudClient.Export;
using CloudClient.Model;
using CloudAmazon;
namespace CloudFileTransfer
{
	internal class HttpFileDownloader : IHttpDownloader
	{
		private ICloudFile file;
		public HttpFileDownloader(ICloudFile file) : base()
		{
			this.file = file;
		}
		public override bool StartDownload(Stream output, long startPoint)
		{
			m_StartPoint = startPoint;
			m_OutputStream = output;
			m_HTTPRequest = null;
			m_HTTPResponse = null;
			try
			{
				m_HTTPRequest = (HttpWebRequest)HttpWebRequest.Create((((file.CloudProvider as CloudProviderAmazon).ContentUrl + "nodes/") + file.Id + "/content"));
				m_HTTPRequest.Headers.Add("Authorization" , "Bearer " + (file.CloudProvider as CloudProviderAmazon).GetAccessToken());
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
