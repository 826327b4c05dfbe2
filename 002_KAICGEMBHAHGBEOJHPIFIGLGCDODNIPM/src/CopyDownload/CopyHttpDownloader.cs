/*
 * Downloads a cloud file over HTTP into a caller's stream, optionally resuming from a byte offset.
 * StartDownload signs a request with the provider's access token and secret, sends it, then lets
 * m_ContinueDownload handle the response. The method returns true only when no exception escapes.
 */
namespace CopyDownload {
	internal class CopyHttpDownloader : CloudClient.Model.IHttpDownloader {
		private CloudClient.Model.ICloudFile m_CloudFile;
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public CopyHttpDownloader(CloudClient.Model.ICloudFile d) {
			RuntimeSupport.Initializer.Initialize();
			m_CloudFile = d;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override bool StartDownload(System.IO.Stream d, long o) {
			// Storing the stream and offset and clearing request and response means
			// m_ContinueDownload sees only this attempt's state.
			m_StartPoint = o;
			m_OutputStream = d;
			m_HTTPRequest = null;
			m_HTTPResponse = null;
			try {
				// Determine my url
				string id = EncodedStrings.Table.Get(0) + m_CloudFile.Id;

				// The same table entry used here for signing becomes the request method, so the
				// signature and the method agree.
				string AuthHeader = CopyAuthorization.BuildAuthorizationHeader(
					((m_CloudFile.CloudProvider as CloudClient.CloudCopy.CloudProviderCopy).GetAccessToken()),
					((m_CloudFile.CloudProvider as CloudClient.CloudCopy.CloudProviderCopy).GetAccessTokenSecret()),
					id, EncodedStrings.Table.Get(66));

				// Create the request

				m_HTTPRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(id);
				// Only a positive offset adds a range; an offset of 0 requests the whole file.
				if (o > 0)
					CloudClient.Utils.AddRangeToHttpRequest(o, m_HTTPRequest);
				m_HTTPRequest.Method = EncodedStrings.Table.Get(66);
				m_HTTPRequest.KeepAlive = false;
				// 40000 * 4 is 160000 ms (160 seconds), used for both timeouts.
				m_HTTPRequest.ReadWriteTimeout = 40000 * 4;
				m_HTTPRequest.Timeout = 40000 * 4;
				m_HTTPRequest.Headers.Add(EncodedStrings.Table.Get(76), EncodedStrings.Table.Get(106));
				m_HTTPRequest.Accept = EncodedStrings.Table.Get(112);
				m_HTTPRequest.Headers.Add(EncodedStrings.Table.Get(148), AuthHeader);

				m_HTTPResponse = (System.Net.HttpWebResponse)m_HTTPRequest.GetResponse();

				// Request the filee
				m_ContinueDownload();
			} catch (System.Net.WebException wx) {
				// When the server replied, its error body is printed; both catches report failure
				// as false instead of throwing.
				if (wx.Response != null) {
					string response = new System.IO.StreamReader(wx.Response.GetResponseStream()).ReadToEnd();
					System.Console.WriteLine(response);
				}
				return false;
			} catch (System.Exception) {
				return false;
			}
			return true;
		}
	}
}
