/*
 * Uploads a stream to Dropbox as a resumable chunked session and then commits it as a file in the
 * target folder. SendNextChunk opens one PUT per chunk of at most 4 MiB when the stream can seek,
 * or one PUT for everything when it cannot. m_GetMoreData feeds that request only up to chunkEnd.
 * m_FinishUpload reads the server's session JSON into State, moves the stream to the confirmed
 * offset, and either sends the next chunk or calls CommitUpload. uploadId, uploadOffset and State
 * together carry the session between chunks and into a later resumed attempt.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Web.Script.Serialization;
using CloudClient.Model;
using CloudClient.CloudDropBox;

namespace CloudDropBox
{
	internal class DropBoxChunkedUploader : IHttpUploader
	{
		/// <summary>
		/// Byte offset the server has confirmed for the session; the next chunk starts here.
		/// </summary>
		private long uploadOffset;

		/// <summary>
		/// Session id from the server; empty means the next request opens a new session.
		/// </summary>
		private string uploadId;

		/// <summary>
		/// Stream position, exclusive, at which the current chunk's body stops.
		/// </summary>
		private long chunkEnd;

		private DateTime sessionExpires;

		private ICloudFolder targetFolder;

		// Missing in the part; written from the folder's call. The last argument is the State kept
		// from an earlier attempt: when given, the session it names is resumed.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DropBoxChunkedUploader(ICloudFolder folder, Stream stream, string filename, long size, DateTime created, DateTime modified, string state) : base(stream, filename, size, created, modified, state)
		{
			this.targetFolder = folder;
			// An empty id and zero offset make the first request start a new session unless
			// ParseSessionState finds an unexpired one.
			this.uploadId = "";
			if (!string.IsNullOrEmpty(state))
			{
				this.ParseSessionState();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override int m_GetMoreData()
		{
			if (!m_InputStream.CanSeek)
			{
				return base.m_GetMoreData();
			}
			// For example, with chunkEnd 4194304 and position 4194000, remaining is 304 and only
			// 304 bytes are read, so one read never crosses the chunk boundary.
			long remaining = this.chunkEnd - m_InputStream.Position;
			if (remaining > 0L)
			{
				return m_InputStream.Read(m_SendBuffer, 0, (remaining > 4096L) ? 4096 : ((int)remaining));
			}
			return 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool SendNextChunk()
		{
			this.m_HTTPRequest = null;
			this.m_UploadStream = null;
			bool result;
			try
			{
				string url;
				// The upload_id and offset query tell the server which session to append to and
				// where; without them it opens a new one.
				if (this.uploadId.Length > 0)
				{
					url = "https://api-content.dropbox.com/1/chunked_upload?upload_id=" + CloudProviderDropBox.UrlEncode(this.uploadId) + "&offset=" + this.uploadOffset;
				}
				else
				{
					url = "https://api-content.dropbox.com/1/chunked_upload?";
				}
				if (!m_InputStream.CanSeek)
				{
					this.chunkEnd = m_Size;
				}
				else
				{
					// Example: size 10,000,000 and offset 8,388,608 give 12,582,912, which is
					// capped to 10,000,000, so the last chunk is shorter.
					this.chunkEnd = this.uploadOffset + 4194304L;
					if (this.chunkEnd > m_Size)
					{
						this.chunkEnd = m_Size;
					}
				}
				// Progress counters restart from the confirmed offset, so resent bytes are not
				// counted twice.
				this.m_TotalWritten = this.uploadOffset;
				this.m_SessionReceived = this.uploadOffset;
				this.m_HTTPRequest = (HttpWebRequest)WebRequest.Create(url);
				this.m_HTTPRequest.Headers.Add("Authorization", "Bearer " + (this.targetFolder.CloudProvider as CloudProviderDropBox).GetAccessToken());
				this.m_HTTPRequest.Method = "PUT";
				this.m_HTTPRequest.KeepAlive = false;
				this.m_HTTPRequest.ReadWriteTimeout = 260000;
				this.m_HTTPRequest.Timeout = 86400000;
				this.m_HTTPRequest.SendChunked = true;
				this.m_HTTPRequest.AllowWriteStreamBuffering = false;
				this.m_UploadStream = this.m_HTTPRequest.GetRequestStream();
				base.m_ContinueUpload();
			}
			catch
			{
				// Any failure while building or opening the request is reported only as false.
				result = false;
				return result;
			}
			result = true;
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool StartUpload()
		{
			return this.SendNextChunk();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ParseSessionState()
		{
			JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer
			{
				MaxJsonLength = int.MaxValue
			};
			var dictionary = javaScriptSerializer.Deserialize<System.Collections.Generic.Dictionary<string, object>>(base.State);
			// If the expiry does not parse, sessionExpires becomes DateTime.MinValue and the check
			// below fails.
			DateTime.TryParse((string)dictionary["expires"], null, DateTimeStyles.RoundtripKind, out this.sessionExpires);
			// Only an unexpired session replaces uploadId and uploadOffset; otherwise the current
			// values stay, which from the constructor means a fresh start.
			if (this.sessionExpires > DateTime.Now)
			{
				this.uploadId = (dictionary["upload_id"] as string);
				this.uploadOffset = long.Parse(dictionary["offset"].ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void m_FinishUpload()
		{
			try
			{
				System.Net.WebResponse webResponse = null;
				string response = "";
				try
				{
					this.m_UploadStream.Close();
					webResponse = this.m_HTTPRequest.GetResponse();
					Stream responseStream = webResponse.GetResponseStream();
					StreamReader streamReader = new StreamReader(responseStream);
					response = streamReader.ReadToEnd();
					webResponse.Close();
					streamReader.Close();
					responseStream.Close();
					base.State = response;
					this.ParseSessionState();
					// The server's reported offset decides where the next chunk begins, so the
					// stream is moved back or forward to match it.
					if (m_InputStream.CanSeek && m_InputStream.Position != this.uploadOffset)
					{
						m_InputStream.Seek(this.uploadOffset, SeekOrigin.Begin);
					}
					// Once the confirmed offset reaches the full size, no more chunks remain and
					// the session is committed.
					if (this.uploadOffset >= m_Size)
					{
						m_InputStream.Close();
						this.CommitUpload();
					}
					else if (!this.SendNextChunk())
					{
						base.m_AsyncError(new Exception("Could not send next chunk."));
					}
				}
				catch (WebException ex)
				{
					using (Stream responseStream = ex.Response.GetResponseStream())
					{
						using (StreamReader streamReader = new StreamReader(responseStream))
						{
							response = streamReader.ReadToEnd();
							// A 400 reply's body is parsed as session state just like a success,
							// so its offset realigns the stream and the chunk is retried; a failed
							// retry falls through to the rethrow.
							if (((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.BadRequest)
							{
								base.State = response;
								this.ParseSessionState();
								if (m_InputStream.CanSeek)
								{
									m_InputStream.Seek(this.uploadOffset, SeekOrigin.Begin);
								}
								if (this.SendNextChunk())
								{
									return;
								}
							}
							else
							{
								// Any other error status drops the session, so a later attempt
								// starts over from offset zero.
								this.uploadId = "";
								this.uploadOffset = 0L;
								base.State = "";
							}
						}
					}
					// Rethrowing hands the error to the outer catch, which reports it through
					// m_AsyncError.
					throw;
				}
			}
			catch (Exception ex2)
			{
				base.m_AsyncError(ex2);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CommitUpload()
		{
			try
			{
				WebClient webClient = new WebClient();
				webClient.Headers.Add("Authorization", "Bearer " + (this.targetFolder.CloudProvider as CloudProviderDropBox).GetAccessToken());
				webClient.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
				// The form body carries only the upload_id; the reply is the committed file's
				// metadata JSON.
				string response = webClient.UploadString("https://api-content.dropbox.com/1/commit_chunked_upload/auto" + Uri.EscapeDataString(this.targetFolder.Id) + "/" + Uri.EscapeDataString(m_Filename), "upload_id=" + this.uploadId);
				JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer
				{
					MaxJsonLength = int.MaxValue
				};
				System.Collections.Generic.Dictionary<string, object> properties = javaScriptSerializer.Deserialize<System.Collections.Generic.Dictionary<string, object>>(response);
				DropBoxFile newFile = new DropBoxFile(properties, this.targetFolder);
				// Any file with the same name is replaced under a lock on the shared list, so
				// concurrent uploads into the same folder do not corrupt it.
				lock (this.targetFolder.Files)
				{
					CloudClient.Model.ICloudFile cloudFile = this.targetFolder.Files.Find((CloudClient.Model.ICloudFile file) => file.Name == newFile.Name);
					if (cloudFile != null)
					{
						this.targetFolder.Files.Remove(cloudFile);
					}
					this.targetFolder.Files.Add(newFile);
				}
				// The folder list is already up to date, so no refresh is needed.
				base.RefreshFolderOnFinish = false;
			}
			catch (System.Net.WebException ex)
			{
				using (Stream responseStream = ex.Response.GetResponseStream())
				{
					using (StreamReader streamReader = new StreamReader(responseStream))
					{
						streamReader.ReadToEnd();
						// The rethrown WebException goes back to m_FinishUpload's WebException
						// handler, which treats it by status code, and the completion event below
						// is skipped.
						throw;
					}
				}
			}
			catch (Exception ex2)
			{
				base.m_AsyncError(ex2);
			}
			// Reached after success or after a non-web error already sent to m_AsyncError.
			OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
		}
	}
}
