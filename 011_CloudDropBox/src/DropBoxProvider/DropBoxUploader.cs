/*
 * Uploads a whole file to Dropbox in one streamed request and records the resulting file in its
 * parent folder.
 */
using CloudClient.CloudDropBox;
using CloudClient.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace DropBoxProvider
{
	internal class DropBoxUploader : IHttpUploader
	{
		/// <summary>
		/// Destination folder. It gives the target id in the URL, the provider for the access
		/// token, and the list the uploaded file joins.
		/// </summary>
		private ICloudFolder m_Folder;

		public DropBoxUploader(ICloudFolder parent, Stream stream, string path, long size, DateTime creationDate, DateTime modifyDate) : base(stream, path, size, creationDate, modifyDate, "")
		{
			this.m_Folder = parent;
		}

		public override bool StartUpload()
		{
			this.m_HTTPRequest = null;
			this.m_UploadStream = null;
			bool result;
			try
			{
				// The target path is the escaped folder id joined to the escaped file name,
				// followed by one extra encoded argument.
				this.m_HTTPRequest = (HttpWebRequest)WebRequest.Create(ResourceStrings.Current.Get(2664) + Uri.EscapeDataString(this.m_Folder.Id) + ResourceStrings.Current.Get(156) + Uri.EscapeDataString(base.m_Filename) + ResourceStrings.Current.Get(2770) + CloudProviderDropBox.EncodeUrlArgument(ResourceStrings.Current.Get(2788)));
				this.m_HTTPRequest.Headers.Add(ResourceStrings.Current.Get(98), ResourceStrings.Current.Get(128) + (this.m_Folder.CloudProvider as CloudProviderDropBox).GetAccessToken());
				this.m_HTTPRequest.Method = ResourceStrings.Current.Get(2294);
				this.m_HTTPRequest.KeepAlive = false;
				this.m_HTTPRequest.ReadWriteTimeout = 260000;
				this.m_HTTPRequest.Timeout = 86400000;
				this.m_HTTPRequest.ContentLength = base.m_Size;
				this.m_HTTPRequest.SendChunked = true;
				this.m_HTTPRequest.AllowWriteStreamBuffering = false;
				// Opening the request stream can fail, and that failure is caught below and
				// returned as false. Once the stream is open, m_ContinueUpload writes the body.
				this.m_UploadStream = this.m_HTTPRequest.GetRequestStream();
				this.m_ContinueUpload();
			}
			catch
			{
				result = false;
				return result;
			}
			result = true;
			return result;
		}

		/// <summary>
		/// Turns the JSON reply for the finished upload into a DropBoxFile in the parent folder. It
		/// returns true after the folder is updated, and because the folder is updated directly, no
		/// refresh is needed.
		/// </summary>
		protected override bool m_ProcessResponse(string json)
		{
			JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
			Dictionary<string, object> values = javaScriptSerializer.Deserialize<Dictionary<string, object>>(json);
			DropBoxFile item = new DropBoxFile(values, this.m_Folder);
			this.m_Folder.Files.Add(item);
			base.RefreshFolderOnFinish = false;
			return true;
		}
	}
}
