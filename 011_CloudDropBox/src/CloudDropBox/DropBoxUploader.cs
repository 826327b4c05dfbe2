/*
 * Uploads a whole stream to Dropbox in one PUT to files_put, with overwrite and autorename both
 * off. StartUpload opens the request and starts the shared send loop. m_ProcessResponse turns the
 * reply JSON into a DropBoxFile and puts it into the folder's file list.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Web.Script.Serialization;
using CloudClient.CloudDropBox;

namespace CloudDropBox
{
	internal class DropBoxUploader : CloudClient.Model.IHttpUploader
	{
		private CloudClient.Model.ICloudFolder targetFolder;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DropBoxUploader(CloudClient.Model.ICloudFolder folder, Stream stream, string filename, long size, DateTime created, DateTime modified) : base(stream, filename, size, created, modified, "")
		{
			this.targetFolder = folder;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool StartUpload()
		{
			this.m_HTTPRequest = null;
			this.m_UploadStream = null;
			bool result;
			try
			{
				// The path is the folder id followed by the escaped file name; the rev parameter
				// is sent empty.
				this.m_HTTPRequest = (HttpWebRequest)WebRequest.Create("https://api-content.dropbox.com/1/files_put/auto/" + Uri.EscapeDataString(this.targetFolder.Id) + "/" + Uri.EscapeDataString(m_Filename) + "?overwrite=false&autorename=false&rev=" + CloudProviderDropBox.UrlEncode(""));
				this.m_HTTPRequest.Headers.Add("Authorization", "Bearer " + (this.targetFolder.CloudProvider as CloudProviderDropBox).GetAccessToken());
				this.m_HTTPRequest.Method = "PUT";
				this.m_HTTPRequest.KeepAlive = false;
				this.m_HTTPRequest.ReadWriteTimeout = 260000;
				this.m_HTTPRequest.Timeout = 86400000;
				this.m_HTTPRequest.ContentLength = m_Size;
				this.m_HTTPRequest.SendChunked = true;
				this.m_HTTPRequest.AllowWriteStreamBuffering = false;
				this.m_UploadStream = this.m_HTTPRequest.GetRequestStream();
				base.m_ContinueUpload();
			}
			catch
			{
				// Any failure while creating or opening the request is reported only as false.
				result = false;
				return result;
			}
			result = true;
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool m_ProcessResponse(string response)
		{
			JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer
			{
				MaxJsonLength = int.MaxValue
			};
			var dictionary = javaScriptSerializer.Deserialize<System.Collections.Generic.Dictionary<string, object>>(response);
			// The reply is the uploaded file's metadata, which builds the new entry for the
			// folder.
			DropBoxFile newFile = new DropBoxFile(dictionary, this.targetFolder);
			// Locking the shared list lets the remove and add of a same-named file happen as one
			// step.
			lock (this.targetFolder.Files)
			{
				CloudClient.Model.ICloudFile cloudFile = this.targetFolder.Files.Find((CloudClient.Model.ICloudFile file) => file.Name == newFile.Name);
				if (cloudFile != null)
				{
					this.targetFolder.Files.Remove(cloudFile);
				}
				this.targetFolder.Files.Add(newFile);
			}
			// The list already holds the new file, so the folder is not refreshed after the
			// upload.
			base.RefreshFolderOnFinish = false;
			return true;
		}
	}
}
