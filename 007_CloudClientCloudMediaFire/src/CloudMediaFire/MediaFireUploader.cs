/*
 * Uploads a file to MediaFire, reusing server-side copies where possible and otherwise sending it
 * in resumable units. StartUpload makes sure a SHA-256 hash exists, then asks the check endpoint
 * about the file. If the server already holds an identical copy, the upload completes at once; if
 * it reports a duplicate, an instant upload is tried. Otherwise the server's unit bitmap is loaded
 * and the first missing unit is sent as a multipart POST. m_FinishUpload reads each reply,
 * refreshes the bitmap through CheckUpload and sends the next missing unit. Once no unit is
 * missing, PollUpload waits for the server to finish and adds the new file to the folder's list.
 */
using System;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.Net;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using CloudClient;
using CloudClient.Export;
using CloudClient.Model;

namespace CloudMediaFire
{
	class MediaFireUploader : IHttpUploader
	{
		/// <summary>
		/// Folder whose Id is sent with every request and whose Files list receives the finished
		/// file.
		/// </summary>
		private ICloudFolder m_Folder;

		private int m_UnitSize;
		private int m_NumberOfUnits;
		private int m_CurrentUnit;
		/// <summary>
		/// One bit per unit; a set bit means the server already stores that unit.
		/// </summary>
		private BitArray m_UnitBitmap;

		private string m_FileHash;

		/// <summary>
		/// Inclusive index of the current unit's last byte; m_GetMoreData stops reading there.
		/// </summary>
		private long m_UnitEnd;

		private string m_Boundary;
		/// <summary>
		/// Key from the last resumable reply; PollUpload needs it once every unit is sent.
		/// </summary>
		private string m_UploadKey;

		/// <summary>
		/// Set from the check reply's "duplicate" field; StartUpload tries an instant upload when
		/// it is true.
		/// </summary>
		private bool m_IsDuplicate;

		public MediaFireUploader(ICloudFolder folder, Stream stream, string filename, long size, DateTime createdTime, DateTime updatedTime, string hash)
			: base(stream, filename, size, createdTime, updatedTime, hash)
		{
			m_Folder = folder;
			this.m_FileHash = hash;
		}

		/// <summary>
		/// Seeks to the start, so the stream must be seekable, and leaves the position at the end.
		/// Returns 64 lowercase hex characters.
		/// </summary>
		internal static string ComputeStreamHash(Stream stream)
		{
			stream.Seek(0, SeekOrigin.Begin);
			var sha = new SHA256Managed();
			var hash = sha.ComputeHash(stream);
			return BitConverter.ToString(hash).Replace("-", String.Empty).ToLower();
		}

		/// <summary>
		/// Reads the unit with a single Read call into a buffer of exactly length bytes, then
		/// returns the same lowercase hex SHA-256 form.
		/// </summary>
		private string ComputeUnitHash(long offset, long length)
		{
			m_InputStream.Seek(offset, SeekOrigin.Begin);
			byte[] buffer;
			buffer = new byte[length];
			m_InputStream.Read(buffer, 0, (int)length);
			var sha = new SHA256Managed();
			var hash = sha.ComputeHash(buffer);
			var hashText = BitConverter.ToString(hash).Replace("-", String.Empty).ToLower();
			return hashText;
		}

		/// <summary>
		/// Any exception, including a malformed reply, yields false, so StartUpload falls back to
		/// sending units. On success the stream is closed and full progress and completion are
		/// reported without sending any data.
		/// </summary>
		private bool TryInstantUpload(string hash)
		{
			try
			{
				DateTime updated = m_UpdatedTime;
				updated = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(updated, "UTC");
				var mtime = updated.ToString("yyyy-MM-dd HH:mm:ss");
				var url = ("https://www.mediafire.com/api/upload/instant.php");
				var postData = "response_format=json"
					+ "&size=" + m_Size
					+ "&filename=" + HttpUtility.UrlEncode(m_Filename)
					+ "&mtime=" + HttpUtility.UrlEncode(mtime)
					+ "&hash=" + hash
					+ "&path=" + "%5C" + m_Folder.Id
					+ "&filedrop_key=" + ((CloudClientCloudMediaFire.CloudProviderMediaFire)m_Folder.CloudProvider).LBJFNPEHGGLDHILODCBOBOELDDEJHIFACOPB();
				var client = new WebClient();
				var reply = client.UploadString(url, postData);
				var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
				var result = serializer.Deserialize<Dictionary<string, object>>(reply);
				var response = (Dictionary<string, object>)result["response"];
				if (response["result"] as string != "Success")
				{
					return false;
				}
				m_InputStream.Close();
				m_TotalWritten = m_Size;
				m_SessionReceived = m_Size;
				this.OnUploadProgressChanged(this, new TransferProgressChangedEventArgs(m_TotalWritten, m_Size, m_SessionReceived));
				this.OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Polls with a growing delay: 1 s, then 2 s, up to 60 s. Sixty polls give at most 1+2+…+60
		/// = 1830 s of waiting before it gives up and returns false.
		/// </summary>
		private bool PollUpload()
		{
			var client = new WebClient();
			var url = "https://www.mediafire.com/api/upload/poll_upload.php?";
			var query = "key=" + m_UploadKey + "&session_token=" + ((CloudClientCloudMediaFire.CloudProviderMediaFire)m_Folder.CloudProvider).LBJFNPEHGGLDHILODCBOBOELDDEJHIFACOPB();
			var finished = false;
			var attempt = 1;
			while (!finished)
			{
				var json = client.DownloadString(url + query);
				var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
				var result = serializer.Deserialize<Dictionary<string, object>>(json);
				var response = (Dictionary<string, object>)result["response"];
				response = (Dictionary<string, object>)response["doupload"];

				// A non-empty error or a result starting with "-" ends polling at once as a
				// failure.
				if (!string.IsNullOrEmpty(response["error"] as string) || (response["result"] as string).StartsWith("-"))
				{
					return false;
				}
				// Status "99" is treated as finished; the reply itself is used to build the file
				// entry.
				if (response["status"] as string == "99")
				{
					var newFile = new MediaFireFile(response, m_Folder);

					// Replaces any entry with the same name under the list's lock, so the folder
					// never shows two files of that name.
					lock (m_Folder.Files)
					{
						var existing = m_Folder.Files.Find(file => ((CloudClient.Model.IFileSystemItem)file).Name == ((CloudClient.Model.IFileSystemItem)newFile).Name);
						if (existing != null)
						{
							m_Folder.Files.Remove(existing);
						}

						m_Folder.Files.Add(newFile);
					}

					// The folder list was updated here, so no refresh is requested when the upload
					// finishes.
					base.RefreshFolderOnFinish = false;
					return true;
				}
				Thread.Sleep(attempt * 1000);
				attempt++;
				if (attempt > 60)
				{
					finished = true;
				}
			}
			return false;
		}

		/// <summary>
		/// Each word is turned into bytes in BitConverter's machine order. On a little-endian
		/// machine, words ["5"] give bytes 05 00, so units 0 and 2 are marked done.
		/// </summary>
		private void ReadBitmap(Dictionary<string, object> bitmap)
		{
			var bytes = new List<byte>();
			var words = (ArrayList)bitmap["bitmap"];
			ushort word;
			byte[] wordBytes;
			foreach (object item in words)
			{
				word = ushort.Parse(item as string);
				wordBytes = BitConverter.GetBytes(word);
				bytes.AddRange(wordBytes);
			}
			{
				byte[] bitmapBytes = bytes.ToArray();
				m_UnitBitmap = new BitArray(bitmapBytes);
				// Drops padding bits; with 3 units, a single 16-bit word is cut to 3 bits.
				m_UnitBitmap.Length = m_NumberOfUnits;
			}
		}

		/// <summary>
		/// Returns true only when the server already has this exact file in the folder; completion
		/// is then reported here. Otherwise it loads the unit count, unit size and bitmap, and
		/// returns false.
		/// </summary>
		private bool CheckUpload()
		{
			const string url = "https://www.mediafire.com/api/upload/check.php?";

			var postData = "response_format=json"
				+ "&filename=" + HttpUtility.UrlEncode(m_Filename)
				+ "&size=" + m_Size
				+ "&hash=" + m_FileHash
				+ "&folder_key=" + ((CloudClient.Model.ICloudItem)m_Folder).Id
				+ "&filedrop_key=" + ((CloudClientCloudMediaFire.CloudProviderMediaFire)m_Folder.CloudProvider).LBJFNPEHGGLDHILODCBOBOELDDEJHIFACOPB();

			var client = new WebClient();
			var json = client.UploadString(url, postData);

			var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
			var result = serializer.Deserialize<Dictionary<string, object>>(json);
			var response = (Dictionary<string, object>)result["response"];

			var inAccount = response["in_account"] as string == "yes";
			m_IsDuplicate = response["duplicate"] as string == "yes";

			if (inAccount)
			{
				// Thrown out of StartUpload to its caller; inside m_FinishUpload it reaches
				// m_AsyncError.
				throw new Exception("File already uploaded");
			}
			if (m_IsDuplicate && response["in_folder"] as string == "yes" && response["different_hash"] as string == "no" && response["ip_in_use"] as string == "yes" && response["available_space"] as string == "ok")
			{
				m_InputStream.Close();
				m_TotalWritten = m_Size;
				m_SessionReceived = m_Size;
				this.OnUploadProgressChanged(this, new TransferProgressChangedEventArgs(m_TotalWritten, m_Size, m_SessionReceived));
				this.OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
				return true;
			}

			response = (Dictionary<string, object>)response["resumable_upload"];

			m_NumberOfUnits = Int32.Parse(response["number_of_units"] as string);
			m_UnitSize = Int32.Parse(response["unit_size"] as string);
			ReadBitmap((Dictionary<string, object>)response["bitmap"]);

			return false;
		}

		private bool UploadNextUnit()
		{
			try
			{
				// Stays -1 when every bit is set, which sends control to polling.
				m_CurrentUnit = -1;
				for (int unit = 0; unit < m_UnitBitmap.Count; unit++)
				{
					if (m_UnitBitmap[unit] == false)
					{
						m_CurrentUnit = unit;
						break;
					}
				}
				if (m_CurrentUnit == -1)
				{
					if (!PollUpload())
					{
						return false;
					}
					this.OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
					return true;
				}
				if (m_Cancelled)
				{
					return false;
				}
				// With unit size 1,048,576, unit 2 spans offset 2,097,152 to 3,145,727. For a
				// 2,500,000-byte file the end is clamped to 2,500,000, so the length is 402,848.
				long offset = (long)m_CurrentUnit * m_UnitSize;
				m_UnitEnd = offset + m_UnitSize - 1;
				long length = m_UnitSize;
				if (m_UnitEnd > m_Size)
				{
					m_UnitEnd = m_Size;
					length = m_UnitEnd - offset;
				}
				string unitHash = ComputeUnitHash(offset, length);
				// ComputeUnitHash moved the position, so it is reset to make the body start at the
				// unit's first byte.
				m_InputStream.Seek(offset, SeekOrigin.Begin);
				string url = "https://be-1.mediafire.com/api/upload/resumable.php?";
				DateTime updated = m_UpdatedTime;
				updated = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(updated, "UTC");
				var mtime = updated.ToString("yyyy-MM-dd HH:mm:ss");
				var query = "folder_key=" + m_Folder.Id + "&mtime=" + HttpUtility.UrlEncode(mtime) + "&session_token=" + ((CloudClientCloudMediaFire.CloudProviderMediaFire)m_Folder.CloudProvider).LBJFNPEHGGLDHILODCBOBOELDDEJHIFACOPB();
				url += query;

				m_Boundary = "-----------------------------------" + DateTime.Now.Ticks.ToString("x");

				byte[] boundaryBytes = Encoding.ASCII.GetBytes("--" + m_Boundary + Environment.NewLine);
				string headerTemplate = "Content-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n";
				// Only placeholder {1} appears in the template, so only the filename is used.
				string header = string.Format(headerTemplate, "", m_Filename, "");
				byte[] headerBytes = Encoding.UTF8.GetBytes(header);
				m_HTTPRequest = (HttpWebRequest)HttpWebRequest.Create(url);
				m_HTTPRequest.Headers.Add("X-File-Name", m_Filename);
				m_HTTPRequest.Headers.Add("x-filehash", m_FileHash);
				m_HTTPRequest.Headers.Add("X-Filesize", m_Size.ToString());
				m_HTTPRequest.Headers.Add("x-unit-id", m_CurrentUnit.ToString());
				m_HTTPRequest.Headers.Add("x-unit-size", length.ToString());
				m_HTTPRequest.Headers.Add("x-unit-hash", unitHash);
				// With buffering off, ContentLength must be exact before the request stream is
				// opened.
				m_HTTPRequest.AllowWriteStreamBuffering = false;
				m_HTTPRequest.ContentType = "multipart/form-data; boundary=" + m_Boundary;
				m_HTTPRequest.Method = "POST";
				m_HTTPRequest.KeepAlive = false;
				m_HTTPRequest.ReadWriteTimeout = 260000;
				m_HTTPRequest.Timeout = 86400000;
				m_HTTPRequest.ServicePoint.Expect100Continue = false;
				// Adds the unit bytes, the opening boundary, the part header and the trailer. The
				// trailer written by m_FinishUpload is the boundary line plus one more NewLine, so
				// the +2 fits when Environment.NewLine is two characters.
				m_HTTPRequest.ContentLength = length + boundaryBytes.Length + headerBytes.Length + boundaryBytes.Length + 2;

				m_UploadStream = m_HTTPRequest.GetRequestStream();
				m_UploadStream.Write(boundaryBytes, 0, boundaryBytes.Length);
				m_UploadStream.Write(headerBytes, 0, headerBytes.Length);

				// Only the preamble is written here; the rest of the body is left to
				// m_ContinueUpload.
				this.m_ContinueUpload();
			}
			catch
			{
				return false;
			}
			return true;
		}

		public override bool StartUpload()
		{
			if (String.IsNullOrEmpty(this.m_FileHash))
			{
				this.m_FileHash = ComputeStreamHash(m_InputStream);
			}
			bool done = this.CheckUpload();
			if (done)
			{
				return true;
			}
			if (m_IsDuplicate)
			{
				done = this.TryInstantUpload(this.m_FileHash);
				if (done)
				{
					return true;
				}
			}
			// Counts a full unit for each set bit. With 3 units of 1,048,576 and bits 0 and 1 set,
			// progress starts at 2,097,152.
			long uploaded = 0;
			foreach (bool unitDone in m_UnitBitmap)
			{
				if (unitDone)
				{
					uploaded = uploaded + m_UnitSize;
				}
			}
			m_TotalWritten = uploaded;
			m_SessionReceived = uploaded;
			return UploadNextUnit();
		}

		/// <summary>
		/// Non-seekable streams defer to the base; otherwise reads are capped at the current unit's
		/// end. With the end at 3,145,727 and the position at 3,145,000, 728 bytes remain and are
		/// read in one call; larger remainders are read 4096 bytes at a time.
		/// </summary>
		protected override int m_GetMoreData()
		{
			if (!m_InputStream.CanSeek)
			{
				return base.m_GetMoreData();
			}
			long remaining = (m_UnitEnd - m_InputStream.Position) + 1;
			if (remaining > 0)
			{
				return m_InputStream.Read(m_SendBuffer, 0, remaining > 0x1000 ? 0x1000 : (int)remaining);
			}
			return 0;
		}

		/// <summary>
		/// Closes the multipart body, then parses the reply to drive the next step. Failures are
		/// reported through m_AsyncError rather than thrown.
		/// </summary>
		protected override void m_FinishUpload()
		{
			byte[] trailer = Encoding.ASCII.GetBytes("--" + m_Boundary + Environment.NewLine + Environment.NewLine);
			m_UploadStream.Write(trailer, 0, trailer.Length);
			try
			{
				WebResponse response = null;

				try
				{
					m_UploadStream.Close();
					response = m_HTTPRequest.GetResponse();
					var responseStream = response.GetResponseStream();
					var reader = new StreamReader(responseStream);

					string json = reader.ReadToEnd();
					response.Close();
					reader.Close();
					responseStream.Close();
					var serializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
					var result = serializer.Deserialize<Dictionary<string, object>>(json);
					var responseData = (Dictionary<string, object>)result["response"];
					var doUpload = (Dictionary<string, object>)responseData["doupload"];

					// Saved before the result check, so PollUpload can use it after the final
					// unit.
					m_UploadKey = doUpload["key"] as string;

					if (responseData["result"] as string != "Success")
					{
						m_AsyncError(new Exception(responseData["message"] as string));
						return;
					}
					responseData = (Dictionary<string, object>)responseData["resumable_upload"];
					ReadBitmap((Dictionary<string, object>)responseData["bitmap"]);
					// Cancellation is checked between steps, so no new check or unit request
					// starts after a cancel.
					if (m_Cancelled)
					{
						return;
					}
					CheckUpload();
					if (m_Cancelled)
					{
						return;
					}
					if (!UploadNextUnit())
					{
						m_AsyncError(new Exception("Fatal error processing upload"));
						return;
					}
				}
				catch (WebException ex)
				{
					// The error body is read and discarded, then the exception is rethrown to the
					// outer handler.
					if (ex.Response != null)
					{
						using (Stream resStream = ex.Response.GetResponseStream())
						{
							using (StreamReader res = new StreamReader(resStream))
							{
								res.ReadToEnd();
							}
						}
					}
					throw ex;
				}


			}
			catch (Exception ex)
			{
				m_AsyncError(ex);
			}
		}
	}
}
