/*
 * Starts a WebDAV upload of a stream into a target folder. It first sends a short probe request to
 * the provider's server and ignores any failure. It then opens a second request whose body length
 * is fixed to the file size and passes control to the base class's continuation. Every failure in
 * this setup makes StartUpload return false.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;

namespace CloudWebDav.Upload
{
	internal class WebDavUploader : CloudClient.Model.IHttpUploader
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public WebDavUploader(CloudClient.Model.ICloudFolder targetFolder, Stream stream, string filename, long size, DateTime created, DateTime modified) : base(stream, filename, size, created, modified, "")
		{
			this.m_TargetFolder = targetFolder;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool StartUpload()
		{
			// Both fields are cleared first, so a failed start never leaves a request or stream
			// from an earlier attempt.
			this.m_HTTPRequest = null;
			this.m_UploadStream = null;
			try
			{
				// The folder Id is appended without a separator. EscapeDataString also escapes
				// '/', so "a b.txt" becomes "a%20b.txt" and a filename cannot add subfolders.
				string uploadUrl = ((this.m_TargetFolder as CloudClient.Model.ICloudItem).CloudProvider as CloudWebDav.CloudProviderWebDav).Server + (this.m_TargetFolder as CloudClient.Model.ICloudItem).Id + Uri.EscapeDataString(this.m_Filename);
				// Any probe failure is swallowed so that it cannot stop the upload. The 10000 ms
				// timeout limits how long it can delay the upload.
				try
				{
					this.m_HTTPRequest = (HttpWebRequest)WebRequest.Create(((this.m_TargetFolder as CloudClient.Model.ICloudItem).CloudProvider as CloudWebDav.CloudProviderWebDav).Server + PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(10));
					this.m_HTTPRequest.Credentials = ((this.m_TargetFolder as CloudClient.Model.ICloudItem).CloudProvider as CloudWebDav.CloudProviderWebDav).GetCredentials();
					this.m_HTTPRequest.PreAuthenticate = true;
					this.m_HTTPRequest.Method = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2006);
					this.m_HTTPRequest.Timeout = 10000;
					HttpWebResponse httpWebResponse = (HttpWebResponse)this.m_HTTPRequest.GetResponse();
					// Closing the response frees the connection before the upload request is made.
					httpWebResponse.Close();
				}
				catch
				{
				}
				this.m_HTTPRequest = (HttpWebRequest)WebRequest.Create(uploadUrl);
				this.m_HTTPRequest.Credentials = ((this.m_TargetFolder as CloudClient.Model.ICloudItem).CloudProvider as CloudWebDav.CloudProviderWebDav).GetCredentials();
				this.m_HTTPRequest.Method = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2018);
				this.m_HTTPRequest.PreAuthenticate = true;
				this.m_HTTPRequest.KeepAlive = false;
				// Each read or write may take 260 seconds, and the whole request may take 86400000
				// ms, which is 24 hours.
				this.m_HTTPRequest.ReadWriteTimeout = 260000;
				this.m_HTTPRequest.Timeout = 86400000;
				// With chunking and buffering off, the body is streamed directly and must total
				// exactly m_Size bytes.
				this.m_HTTPRequest.ContentLength = this.m_Size;
				this.m_HTTPRequest.SendChunked = false;
				this.m_HTTPRequest.AllowWriteStreamBuffering = false;
				this.m_HTTPRequest.Headers.Add(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(226), PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(248));
				this.m_HTTPRequest.Accept = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(216);
				this.m_HTTPRequest.ContentType = PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(2028);
				this.m_UploadStream = this.m_HTTPRequest.GetRequestStream();
				// Called only after the request stream is open.
				base.m_ContinueUpload();
			}
			catch
			{
				return false;
			}
			return true;
		}

		private CloudClient.Model.ICloudFolder m_TargetFolder;
	}
}
