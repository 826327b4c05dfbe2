/*
 * Uploads a stream to a Google Drive folder through a resumable upload session, sending it in
 * 10485760-byte chunks when the stream can seek. StartUpload first tries to resume a known session
 * URI, otherwise it opens a new session with a metadata request and starts the first chunk. While
 * the base uploader pumps data, m_GetMoreData stops each chunk at m_ChunkEnd. m_FinishUpload then
 * asks the server how far it got and UploadChunkFrom starts the next chunk from that offset.
 * m_ProcessResponse turns the final JSON reply into a file entry in the folder.
 */
using CloudClient;
using CloudClient.GoogleDrive;
using CloudClient.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web.Script.Serialization;


namespace CloudGoogleDrive
{
    /// <summary>
    /// Holds the target folder and session URI so an upload can resume from the server's confirmed
    /// byte offset instead of restarting.
    /// </summary>
    internal class GoogleDriveUploader : IHttpUploader
    {
        /// <summary>
        /// A non-empty sessionUri makes StartUpload try to resume that session before creating a
        /// new one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public GoogleDriveUploader(ICloudFolder folder, Stream stream, string filename, long size, DateTime createdTime, DateTime modifiedTime, string sessionUri) : base(stream, filename, size, createdTime, modifiedTime, sessionUri)
		{
			RuntimeProtection.Guard.Initialize();
			this.m_Folder = folder;
			this.m_SessionUri = sessionUri;
		}

        /// <summary>
        /// Queries the session with an empty-bodied request; returns false when there is no session
        /// URI, the stream can't seek, or anything throws, including a non-308 status or a
        /// WebException with no response.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private bool ResumeUpload()
		{
			if (this.m_SessionUri == null || this.m_SessionUri.Length == 0)
			{
				return false;
			}
			if (!this.m_InputStream.CanSeek)
			{
				return false;
			}
			try
			{
				string range = "";
				long nextOffset = 0L;
				WebClient client = new WebClient();
				client.Headers.Add(StringDecoder.Table.Get(4254), StringDecoder.Table.Get(4284) + this.m_Size.ToString());
				client.Headers.Add(StringDecoder.Table.Get(10), StringDecoder.Table.Get(40) + ((this.m_Folder.CloudProvider as CloudProviderGoogleDrive).GetAccessToken()));
				try
				{
					string response = client.UploadString(this.m_SessionUri, StringDecoder.Table.Get(1114), "");
					// A reply containing the table string is treated as a finished upload, so the
					// completed event fires without sending more data.
					if (response.Contains(StringDecoder.Table.Get(4304)))
					{
						base.OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
					}
				}
				catch (WebException ex)
				{
					using (Stream responseStream = ex.Response.GetResponseStream())
					{
						using (StreamReader reader = new StreamReader(responseStream))
						{
							reader.ReadToEnd();
						}
					}
					HttpWebResponse httpResponse = (HttpWebResponse)ex.Response;
					// Status 308 means the session is incomplete, and its range header tells how
					// much the server holds; any other status is rethrown into the outer catch and
					// yields false.
					if (httpResponse.StatusCode != (HttpStatusCode)308)
					{
						throw;
					}
					range = httpResponse.Headers[StringDecoder.Table.Get(4348)];
					// Resumes at the byte after the range's end, e.g. a range ending "-1023" gives
					// offset 1024.
					nextOffset = long.Parse(range.Substring(range.IndexOf('-') + 1)) + 1L;
					this.UploadChunkFrom(nextOffset);
				}
				return true;
			}
			catch
			{
			}
			return false;
		}

        /// <summary>
        /// Opens a new request on the session for one chunk starting at offset, seeks the input
        /// there and hands control back to the base pump.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		private void UploadChunkFrom(long offset)
		{
			if (StringDecoder.Table.IsEnabled(36))
			{
				return;
			}
			// Both counters restart from the server's offset, so progress doesn't count bytes the
			// server dropped.
			this.m_TotalWritten = offset;
			this.m_SessionReceived = offset;
			this.m_InputStream.Seek(offset, SeekOrigin.Begin);
			this.m_HTTPRequest = (HttpWebRequest)WebRequest.Create(this.m_SessionUri);
			this.m_HTTPRequest.Headers.Add(StringDecoder.Table.Get(10), StringDecoder.Table.Get(40) + ((this.m_Folder.CloudProvider as CloudProviderGoogleDrive).GetAccessToken()));
			// m_ChunkEnd is the inclusive last byte, clamped to the file's end; e.g. size 25000000
			// at offset 20971520 gives 31457279, clamped to 24999999.
			this.m_ChunkEnd = offset + 10485760L - 1L;
			if (this.m_ChunkEnd > this.m_Size - 1L)
			{
				this.m_ChunkEnd = this.m_Size - 1L;
			}
			this.m_HTTPRequest.Headers.Add(StringDecoder.Table.Get(4254), string.Concat(new object[]
			{
				StringDecoder.Table.Get(4362),
				offset,
				StringDecoder.Table.Get(4378),
				this.m_ChunkEnd.ToString(),
				StringDecoder.Table.Get(58),
				this.m_Size.ToString()
			}));
			this.m_HTTPRequest.Method = StringDecoder.Table.Get(1114);
			this.m_HTTPRequest.KeepAlive = false;
			this.m_HTTPRequest.ReadWriteTimeout = 160000;
			this.m_HTTPRequest.Timeout = 160000;
			this.m_HTTPRequest.ContentType = MimeTypeHelper.GetMimeType(this.m_Filename);
			this.m_HTTPRequest.SendChunked = true;
			this.m_HTTPRequest.AllowWriteStreamBuffering = false;
			this.m_UploadStream = this.m_HTTPRequest.GetRequestStream();
			base.m_ContinueUpload();
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		public override bool StartUpload()
		{
			// A successful resume skips the new-session path entirely.
			if (this.ResumeUpload())
			{
				return true;
			}
			this.m_TotalWritten = 0L;
			this.m_SessionReceived = 0L;
			this.m_HTTPRequest = null;
			this.m_UploadStream = null;
			try
			{
				string existingId = "";
				// The first file in the folder with the same name supplies its id, so the session
				// updates that file instead of adding a duplicate.
				if (this.m_Folder.Files != null)
				foreach (ICloudFile file in this.m_Folder.Files)
				{
					if (file.Name == this.m_Filename)
					{
						existingId = file.Id;
						break;
					}
				}
				string mimeType = MimeTypeHelper.GetMimeType(this.m_Filename);
				WebClient client = new WebClient();
				client.Encoding = Encoding.UTF8;
				client.Headers.Add(StringDecoder.Table.Get(4384), this.m_Size.ToString());
				client.Headers.Add(StringDecoder.Table.Get(4434), mimeType);
				client.Headers.Add(StringDecoder.Table.Get(10), StringDecoder.Table.Get(40) + ((this.m_Folder.CloudProvider as CloudProviderGoogleDrive).GetAccessToken()));
				client.Headers.Add(StringDecoder.Table.Get(4480), StringDecoder.Table.Get(4508));
				// Built by string concatenation, so only the filename is JSON-escaped; the folder
				// id and MIME type go in unescaped.
				string metadata = StringDecoder.Table.Get(894) + System.Web.HttpUtility.JavaScriptStringEncode(this.m_Filename) + StringDecoder.Table.Get(2402) + this.m_Folder.Id + StringDecoder.Table.Get(4574) + mimeType + StringDecoder.Table.Get(4614) + this.m_UpdatedTime.ToString(StringDecoder.Table.Get(1164)) + StringDecoder.Table.Get(1170) + this.m_CreatedTime.ToString(StringDecoder.Table.Get(1164)) + StringDecoder.Table.Get(4658);
				string method = StringDecoder.Table.Get(1438);
				string url;
				if (existingId.Length > 0)
				{
					url = StringDecoder.Table.Get(4668) + existingId + StringDecoder.Table.Get(4770) + existingId;
					method = StringDecoder.Table.Get(1114);
				}
				else
				{
					url = StringDecoder.Table.Get(4832);
				}
				client.UploadString(url, method, metadata);
				// The Location header of the metadata reply is the session URI every chunk request
				// goes to, and it is also exposed through State.
				this.m_SessionUri = client.ResponseHeaders[HttpResponseHeader.Location];
				this.State = this.m_SessionUri;
				this.m_HTTPRequest = (HttpWebRequest)WebRequest.Create(this.m_SessionUri);
				this.m_HTTPRequest.Headers.Add(StringDecoder.Table.Get(10), StringDecoder.Table.Get(40) + ((this.m_Folder.CloudProvider as CloudProviderGoogleDrive).GetAccessToken()));
				this.m_HTTPRequest.Method = StringDecoder.Table.Get(1114);
				this.m_HTTPRequest.KeepAlive = false;
				this.m_HTTPRequest.ReadWriteTimeout = 160000;
				this.m_HTTPRequest.Timeout = 160000;
				this.m_HTTPRequest.ContentType = mimeType;
				this.m_HTTPRequest.SendChunked = true;
				this.m_HTTPRequest.AllowWriteStreamBuffering = false;
				// Only seekable streams larger than one chunk are split; anything else is sent in
				// a single request whose length is the whole size.
				if (this.m_Size > 10485760L && this.m_InputStream.CanSeek)
				{
					this.m_HTTPRequest.Headers.Add(StringDecoder.Table.Get(4254), StringDecoder.Table.Get(4974) + 10485759L.ToString() + StringDecoder.Table.Get(58) + this.m_Size.ToString());
					this.m_HTTPRequest.ContentLength = 10485760L;
					this.m_ChunkEnd = 10485759L;
				}
				else
				{
					this.m_ChunkEnd = this.m_Size - 1L;
					this.m_HTTPRequest.ContentLength = this.m_Size;
				}
				this.m_UploadStream = this.m_HTTPRequest.GetRequestStream();
				base.m_ContinueUpload();
			}
			catch
			{
				return false;
			}
			return true;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		protected override void m_FinishUpload()
		{
			// Does nothing unless the table flag checked here is set.
			if (StringDecoder.Table.IsEnabled(40))
			{
				// Once the stream has reached m_Size, or can't seek and so can't be chunked, the
				// base finish handles the final response.
				if (this.m_InputStream.Position >= this.m_Size || !this.m_InputStream.CanSeek)
				{
					base.m_FinishUpload();
					return;
				}
				try
				{
					WebResponse response = null;
					try
					{
						this.m_UploadStream.Close();
						// Reads and discards the chunk's response, then asks the server for its
						// confirmed range to pick the next offset.
						response = this.m_HTTPRequest.GetResponse();
						Stream responseStream = response.GetResponseStream();
						StreamReader reader = new StreamReader(responseStream);
						reader.ReadToEnd();
						response.Close();
						reader.Close();
						responseStream.Close();
						if (!this.ResumeUpload())
							throw new Exception("The upload could not be continued.");
					}
					catch (WebException ex)
					{
						using (Stream errorStream = ex.Response.GetResponseStream())
						{
							using (StreamReader errorReader = new StreamReader(errorStream))
							{
								errorReader.ReadToEnd();
							}
						}
						// A WebException here, such as a 308 answer to the chunk, carries the
						// range header, so the next chunk starts just after its end.
						string range = ex.Response.Headers[StringDecoder.Table.Get(4348)];
						long nextOffset = long.Parse(range.Substring(range.IndexOf('-') + 1)) + 1L;
						this.UploadChunkFrom(nextOffset);
					}
				}
				catch (Exception error)
				{
					// Errors from the chunk handoff go to the async error path instead of being
					// thrown from the finish callback.
					this.m_AsyncError(error);
				}
			}
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		protected override int m_GetMoreData()
		{
			if (!this.m_InputStream.CanSeek)
			{
				return base.m_GetMoreData();
			}
			// Reads at most 4096 bytes and never past m_ChunkEnd; e.g. with m_ChunkEnd 10485759
			// and position 10484000 it reads up to 1760 bytes, and returns 0 once the chunk is
			// used up.
			long remaining = this.m_ChunkEnd - this.m_InputStream.Position + 1L;
			if (remaining > 0L)
			{
				return this.m_InputStream.Read(this.m_SendBuffer, 0, (remaining > 4096L) ? 4096 : ((int)remaining));
			}
			return 0;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool m_ProcessResponse(string json)
		{
			// Builds a file entry from the server's JSON reply and adds it to the folder's list
			// when the list is loaded, so RefreshFolderOnFinish is turned off.
			JavaScriptSerializer serializer = new JavaScriptSerializer();
			Dictionary<string, object> values = serializer.Deserialize<Dictionary<string, object>>(json);
			GoogleDriveFile file = new GoogleDriveFile(values, this.m_Folder);
			if (this.m_Folder.Files != null)
				this.m_Folder.Files.Add(file);
			base.RefreshFolderOnFinish = false;
			return true;
		}

		private ICloudFolder m_Folder;

		/// <summary>
		/// Kept separately from the value passed to the base constructor because StartUpload
		/// replaces it with a fresh session URI.
		/// </summary>
		private string m_SessionUri;

		/// <summary>
		/// Inclusive index of the last byte in the current chunk; m_GetMoreData stops reading
		/// there.
		/// </summary>
		private long m_ChunkEnd = 0L;
	}
}
