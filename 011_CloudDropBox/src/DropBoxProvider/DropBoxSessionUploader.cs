/*
 * Uploads a file to Dropbox through an upload session, sending it in chunks of at most 4194304
 * bytes when the input stream can seek, or as one request when it cannot. SendNextChunk opens a
 * streamed request for the bytes from m_Offset up to m_ChunkEnd, and the base class writes the
 * body, with m_GetMoreData supplying the bytes. When a request ends, m_FinishUpload stores the
 * reply in State and ParseSessionState reads the session id and server offset from it. The upload
 * then sends the next chunk, or calls CommitUpload once the offset reaches the file size.
 */
using CloudClient;
using CloudClient.CloudDropBox;
using CloudClient.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace DropBoxProvider
{
	internal class DropBoxSessionUploader : IHttpUploader
	{
		/// <summary>
		/// Byte position the server has confirmed. Each chunk starts here, and the input stream is
		/// moved back to it after every reply.
		/// </summary>
		private long m_Offset;

		private string m_SessionId;

		/// <summary>
		/// Exclusive end of the chunk being sent. m_GetMoreData stops reading at this position.
		/// </summary>
		private long m_ChunkEnd;

		private DateTime m_Expires;

		private ICloudFolder m_Folder;

		protected override int m_GetMoreData()
		{
			int result;
			if (!m_InputStream.CanSeek)
			{
				result = base.m_GetMoreData();
			}
			else
			{
				// Bytes left in the current chunk. Each read takes at most 4096 of them. For
				// example, with m_ChunkEnd 4194304 and position 4192000, 2304 bytes remain and one
				// read covers them. A result of 0 means the chunk is done.
				long num = this.m_ChunkEnd - m_InputStream.Position;
				if (num <= 0L)
				{
					result = 0;
				}
				else
				{
					result = m_InputStream.Read(m_SendBuffer, 0, (num > 4096L) ? 4096 : ((int)num));
				}
			}
			return result;
		}

		private bool SendNextChunk()
		{
			this.m_HTTPRequest = null;
			this.m_UploadStream = null;
			bool result;
			try
			{
				string text;
				// An empty session id selects the URL that opens a new session. Otherwise the URL
				// carries the session id and the current offset.
				if (this.m_SessionId.Length > 0)
				{
					text = ResourceStrings.Current.Get(2052) + CloudProviderDropBox.EncodeUrlArgument(this.m_SessionId) + ResourceStrings.Current.Get(2174) + this.m_Offset.ToString();
				}
				else
				{
					text = ResourceStrings.Current.Get(2194);
				}
				if (!m_InputStream.CanSeek)
				{
					// A stream that cannot seek cannot be rewound to a server offset, so
					// everything up to the file size goes in one request.
					this.m_ChunkEnd = base.m_Size;
				}
				else
				{
					// The chunk is clamped to the file size. For example, with size 10000000 and
					// offset 8388608, the end would be 12582912 and becomes 10000000.
					this.m_ChunkEnd = this.m_Offset + 4194304L;
					if (this.m_ChunkEnd > base.m_Size)
					{
						this.m_ChunkEnd = base.m_Size;
					}
				}
				// Progress counters restart from the confirmed offset, so bytes already on the
				// server count as sent.
				m_TotalWritten = this.m_Offset;
				m_SessionReceived = this.m_Offset;
				this.m_HTTPRequest = (HttpWebRequest)WebRequest.Create(text);
				this.m_HTTPRequest.Headers.Add(ResourceStrings.Current.Get(98), ResourceStrings.Current.Get(128) + (this.m_Folder.CloudProvider as CloudProviderDropBox).GetAccessToken());
				this.m_HTTPRequest.Method = ResourceStrings.Current.Get(2294);
				this.m_HTTPRequest.KeepAlive = false;
				this.m_HTTPRequest.ReadWriteTimeout = 260000;
				this.m_HTTPRequest.Timeout = 86400000;
				// The body is streamed chunked and not buffered, so a chunk is never held whole in
				// memory.
				this.m_HTTPRequest.SendChunked = true;
				this.m_HTTPRequest.AllowWriteStreamBuffering = false;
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

		public override bool StartUpload()
		{
			return this.SendNextChunk();
		}

		private void ParseSessionState()
		{
			JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
			Dictionary<string, object> dictionary = javaScriptSerializer.Deserialize<Dictionary<string, object>>(base.State);
			// If the expiry cannot be parsed, m_Expires becomes DateTime.MinValue. An expired or
			// unparsed session leaves m_SessionId and m_Offset unchanged.
			DateTime.TryParse((string)dictionary[ResourceStrings.Current.Get(2304)], null, DateTimeStyles.RoundtripKind, out this.m_Expires);
			if (this.m_Expires > DateTime.Now)
			{
				this.m_SessionId = (dictionary[ResourceStrings.Current.Get(2322)] as string);
				long num = long.Parse(dictionary[ResourceStrings.Current.Get(2344)].ToString());
				this.m_Offset = num;
			}
		}

		protected override void m_FinishUpload()
		{
			if (ResourceStrings.Current.IsEnabled(20))
			{
				try
				{
					WebResponse webResponse = null;
					string text = "";
					try
					{
						this.m_UploadStream.Close();
						webResponse = this.m_HTTPRequest.GetResponse();
						Stream responseStream = webResponse.GetResponseStream();
						StreamReader streamReader = new StreamReader(responseStream);
						text = streamReader.ReadToEnd();
						webResponse.Close();
						streamReader.Close();
						responseStream.Close();
						base.State = text;
						this.ParseSessionState();
						// The server's offset wins over the local position. The stream is moved
						// back or forward to match it before the next chunk.
						if (this.m_InputStream.CanSeek && this.m_InputStream.Position != this.m_Offset)
						{
							this.m_InputStream.Seek(this.m_Offset, SeekOrigin.Begin);
						}
						if (this.m_Offset >= base.m_Size)
						{
							this.m_InputStream.Close();
							this.CommitUpload();
						}
						else if (!this.SendNextChunk())
						{
							this.m_AsyncError(new Exception(ResourceStrings.Current.Get(2360)));
						}
					}
					catch (WebException ex)
					{
						if (ex.Response != null)
						{
							using (Stream responseStream2 = ex.Response.GetResponseStream())
							{
								using (StreamReader streamReader2 = new StreamReader(responseStream2))
								{
									text = streamReader2.ReadToEnd();
									// A BadRequest body is treated as session state. The offset is
									// taken from it and the upload resumes there.
									if (((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.BadRequest)
									{
										base.State = text;
										this.ParseSessionState();
										if (this.m_InputStream.CanSeek)
										{
											this.m_InputStream.Seek(this.m_Offset, SeekOrigin.Begin);
										}
										if (!this.SendNextChunk())
										{
											this.m_AsyncError(new Exception(ResourceStrings.Current.Get(2360)));
										}
										return;
									}
									else
									{
										// Any other error status drops the session, so a later
										// start begins from offset 0 with a new session. The
										// exception is then rethrown to m_AsyncError.
										this.m_SessionId = "";
										this.m_Offset = 0L;
										base.State = "";
									}
								}
							}
						}
						throw;
					}
				}
				catch (Exception ex2)
				{
					this.m_AsyncError(ex2);
				}
			}
		}

		private void CommitUpload()
		{
			if (ResourceStrings.Current.IsEnabled(24))
			{
				try
				{
					WebClient webClient = new WebClient();
					webClient.Headers.Add(ResourceStrings.Current.Get(98), ResourceStrings.Current.Get(128) + (this.m_Folder.CloudProvider as CloudProviderDropBox).GetAccessToken());
					webClient.Headers.Add(ResourceStrings.Current.Get(2386), ResourceStrings.Current.Get(2414));
					// Sends the session id to finish the session, with the target path built from
					// the escaped folder id and file name.
					string text = webClient.UploadString(ResourceStrings.Current.Get(2484) + Uri.EscapeDataString(this.m_Folder.Id) + ResourceStrings.Current.Get(156) + Uri.EscapeDataString(base.m_Filename), ResourceStrings.Current.Get(2610) + this.m_SessionId);
					JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
					Dictionary<string, object> values = javaScriptSerializer.Deserialize<Dictionary<string, object>>(text);
					DropBoxFile item = new DropBoxFile(values, this.m_Folder);
					// The new entry is added to the folder directly, so no refresh of the folder
					// is requested after the upload.
					this.m_Folder.Files.Add(item);
					base.RefreshFolderOnFinish = false;
				}
				catch (WebException ex)
				{
					if (ex.Response != null)
					{
						using (Stream responseStream = ex.Response.GetResponseStream())
						{
							using (StreamReader streamReader = new StreamReader(responseStream))
							{
								streamReader.ReadToEnd();
							}
						}
					}
					// The rethrow leaves this method, because the sibling catch below does not see
					// it. A WebException therefore skips the completion event and reaches the
					// caller's handlers, while other exceptions are reported and completion still
					// fires.
					throw;
				}
				catch (Exception ex2)
				{
					this.m_AsyncError(ex2);
				}
				base.OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
			}
		}
	}
}
