using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using CloudClient.Export;
using CloudClient.Model;

namespace CloudClientHiDrive
{
	/// <summary>
	/// Opens a GET download of one remote file by id.
	/// </summary>
	class HiDriveDownloader : IHttpDownloader
    {
		ICloudFile m_File;

		public HiDriveDownloader(ICloudFile file)
        {
			m_File = file;
		}

		/// <summary>
		/// A positive value applies a start offset to the request through AddRangeToHttpRequest, so a
		/// download can resume or read a range. Zero or less downloads the file from its beginning.
		/// </summary>
		public override bool StartDownload(Stream stream, long startPoint)
        {
			m_StartPoint = startPoint;
			m_OutputStream = stream;
			m_HTTPRequest = null;
			m_HTTPResponse = null;
			m_HTTPRequest = (HttpWebRequest)HttpWebRequest.Create("https://api.hidrive.strato.com/2.1/file/?pid=" + m_File.Id);
			m_HTTPRequest.Headers.Add("Authorization", "Bearer " + ((m_File.CloudProvider as CloudProviderHiDrive).GetAccessToken()));
            if (startPoint > 0)
            {
				Utils.AddRangeToHttpRequest(startPoint, m_HTTPRequest);
			}

			m_HTTPRequest.Method = "GET";
			m_HTTPRequest.KeepAlive = true;
			m_HTTPRequest.ReadWriteTimeout = 160000;
			m_HTTPRequest.Timeout = 160000;
			// This call throws on HTTP errors, so false is never returned here.
			m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();
			
            m_ContinueDownload();
            return true;
		}

	}
}
