/*
 * Uploads a stream of known size into a cloud folder with one signed HTTP request. StartUpload
 * looks for a file of the same name in the folder: if one exists, it sends a PUT to a URL built
 * from that file's id, otherwise a POST commit. The request is signed with the provider's token
 * and secret and sent unbuffered, and the base class continues writing the body. When the reply
 * arrives, m_ProcessResponse either asks for a folder refresh for a replaced file or adds the new
 * file to the folder's cached list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Script.Serialization;

using System.IO;

using CloudClient.Model;
using CloudClientCloud4Shared;
using CloudFiles;
using OAuthSigning;
using yb;

namespace CloudUploads
{
	class FileUploader: IHttpUploader
	{
		ICloudFolder DestinationFolder;

		/// <summary>
		/// Set by StartUpload and read by m_ProcessResponse to choose how the folder is updated, so
		/// StartUpload must run first.
		/// </summary>
		private ICloudFile existingFile;

		public FileUploader(ICloudFolder destinationFolder, Stream stream, string filename, long size, DateTime creationTime, DateTime updateTime)
			: base(stream, filename, size, creationTime, updateTime, "")
		{
			this.DestinationFolder = destinationFolder;
		}

		public override bool StartUpload()
		{
			this.m_HTTPRequest = null;
			this.m_UploadStream = null;

            string method = "POST";
			string url = "https://api.cloud4shared.com/v1/files/upload/commit?folderId=" + this.DestinationFolder.Id + "&name=" + OAuthSigner.PercentEncode(this.m_Filename);
			this.existingFile = this.DestinationFolder.GetFileByName(this.m_Filename);
			if (this.existingFile != null)
			{
				url = StringResolver.M50(2416) + this.existingFile.Id + StringResolver.M50(2496) + this.DestinationFolder.Id + "&name=" + OAuthSigner.PercentEncode(this.m_Filename);
				method = "PUT";
			}

			CloudProvider4Shared provider = this.DestinationFolder.CloudProvider as CloudProvider4Shared;
			// Signing must come after the existing-file check, because the signature covers the
			// final method and URL.
			string cloud4sharedAuthorization = OAuthSigner.BuildSignedQueryLocked(provider.GetToken(), provider.GetTokenSecret(), url, method);

			try
			{
				m_HTTPRequest = WebRequest.Create(url) as HttpWebRequest;
				m_HTTPRequest.Headers.Add(StringResolver.M50(254), cloud4sharedAuthorization);
				m_HTTPRequest.ContentType = "application/octet-stream";

				m_HTTPRequest.Method = method;
				m_HTTPRequest.KeepAlive = true;
				m_HTTPRequest.ReadWriteTimeout = 260000;
				m_HTTPRequest.Timeout = (1000 * 60) * 60 * 24;

				// With no buffering and no chunking, the exact byte count must be known in
				// advance, so m_Size must match what the stream delivers.
				m_HTTPRequest.ContentLength = this.m_Size;
				m_HTTPRequest.SendChunked = false;
				m_HTTPRequest.AllowWriteStreamBuffering = false; // shoud prevent more memory usage

				this.m_UploadStream = m_HTTPRequest.GetRequestStream();

				this.m_ContinueUpload();
			}
			catch
			{
				// Any failure while creating or opening the request returns false instead of
				// throwing.
				return false;
			}
			return true;
		}

		protected override bool m_ProcessResponse(string response)
		{
			JavaScriptSerializer serializer = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };

			Dictionary<string, object> reply = serializer.Deserialize<Dictionary<string, object>>(response);

			if (this.existingFile != null)
			{
				base.RefreshFolderOnFinish = true;
			}
			else
			{
				if (this.DestinationFolder.Files != null)
				{
					lock (this.DestinationFolder.Files)
					{
						ICloudFile newFile = new Cloud4SharedFile(reply, this.DestinationFolder);

						// Any cached entry with the same name is replaced, so the list keeps one
						// entry per name.
						var entryToRemove = this.DestinationFolder.Files.Find(file => file.Name == newFile.Name);
						if (entryToRemove != null)
						{
							this.DestinationFolder.Files.Remove(entryToRemove);
						}

						this.DestinationFolder.Files.Add(newFile);
					}
				}

				base.RefreshFolderOnFinish = false;
			}
			return true;
		}
	}
}
