/*
 * Downloads a WebDAV file into a caller's stream, optionally resuming at a byte offset. It sends
 * one authenticated request to the provider's server address plus the file id, then passes the
 * response on to the inherited download logic.
 */
using System.IO;
using System.Net;
using CloudClient.Export;

namespace CloudWebDav
{
	internal class WebDavDownloader : CloudClient.Model.IHttpDownloader
	{
		private CloudClient.Model.ICloudFile _file;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public WebDavDownloader(CloudClient.Model.ICloudFile file)
		{
			RuntimeProtection.Guard.Initialize();
			this._file = file;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool StartDownload(Stream outputStream, long startPoint)
		{
			this.m_StartPoint = startPoint;
			this.m_OutputStream = outputStream;
			this.m_HTTPRequest = null;
			this.m_HTTPResponse = null;
			try
			{
				this.m_HTTPRequest = (HttpWebRequest)WebRequest.Create(((CloudWebDav.CloudProviderWebDav)this._file.CloudProvider).Server + this._file.Id);
				this.m_HTTPRequest.Credentials = ((this._file.CloudProvider as CloudWebDav.CloudProviderWebDav).GetCredentials());
				// An offset of 0 requests the whole file; only a positive offset adds a range.
				if (startPoint > 0L)
				{
					CloudClient.Export.Utils.AddRangeToHttpRequest(startPoint, this.m_HTTPRequest);
				}
				this.m_HTTPRequest.Method = ProtectedStrings.StringTable.Get(0);
				this.m_HTTPRequest.KeepAlive = false;
				// Both timeouts are 160000 ms, which is 160 s.
				this.m_HTTPRequest.ReadWriteTimeout = 160000;
				this.m_HTTPRequest.Timeout = 160000;
				this.m_HTTPResponse = (HttpWebResponse)this.m_HTTPRequest.GetResponse();
				this.m_ContinueDownload();
			}
			catch
			{
				// Any failure returns false instead of propagating, including an error status
				// thrown by GetResponse.
				return false;
			}
			return true;
		}
	}
}
