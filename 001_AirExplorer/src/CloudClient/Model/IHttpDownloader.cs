/*
 * Downloads one HTTP resource into an output stream, either as a single asynchronous read loop or,
 * for file targets, as several ranged segments written in parallel. `_startDownload` builds and
 * sends the GET request, then `m_ContinueDownload` picks the single-chunk path or
 * `m_ContinueSegmentDownloadered` based on `m_UseSegments`. Single-chunk reads chain `BeginRead`
 * calls through `m_ReadCallback`, and each pending read is guarded by a wait registration that
 * aborts the request after `TIMEOUT`. The nested `SegmentedDownload` keeps a ".segments" text file
 * next to the output file so a later call can resume. Both paths report progress and completion
 * through the owner's overridden event methods, and errors go through `m_AsyncError`.
 */
using CloudClient.Export;
using CloudClient;
using FileDownload.Segments;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace CloudClient.Model
{
	public abstract class IHttpDownloader : IDownloader
	{
		/// <summary>
		/// A `FileStream` target is required for segmentation because segments need the file's name
		/// and handle; the segmented path starts by asking for 3 segments and may lower that count.
		/// </summary>
		protected void m_ContinueDownload()
		{
			if (m_OutputStream is FileStream && m_UseSegments)
			{
				m_ContinueSegmentDownloadered(3);
			}
			else
			{
				m_ContinueDownloadSingleChunk();
			}
		}

		/// <summary>
		/// Resets the per-run counters and works out the full file size before starting the first
		/// asynchronous read.
		/// </summary>
		protected void m_ContinueDownloadSingleChunk()
		{
			m_ReceiveBuffer = new byte[BUFFERSIZE];
			m_TotalReaded = 0L;
			m_SessionReceived = 0L;
			m_Cancelled = false;
			m_Filesize = m_HTTPResponse.ContentLength;
			bool isPartialContent = false;
			if (m_HTTPResponse.StatusCode == HttpStatusCode.PartialContent)
			{
				isPartialContent = true;
				// For a 206 response the stream resumes at `m_StartPoint`, so the running total
				// begins there rather than at zero.
				m_TotalReaded += m_StartPoint;
			}
			if (m_Filesize <= 0)
			{
				string contentRange = m_HTTPResponse.Headers[HttpResponseHeader.ContentRange];
				if (contentRange != null && contentRange.Length > 0)
				{
					// Used when `ContentLength` is unknown (-1): the total after the slash in
					// Content-Range becomes the size.
					m_Filesize = ParseContentRangeLength(contentRange);
				}
			}
			else if (m_StartPoint > 0 && isPartialContent)
			{
				// A 206 `ContentLength` covers only the remaining bytes. For example, a start of
				// 400 and a `ContentLength` of 600 give a size of 1000.
				m_Filesize += m_StartPoint;
			}
			if (m_Filesize <= 0)
			{
				m_Filesize = 0L;
			}
			if (isPartialContent)
			{
				// Writing resumes at the start offset, and any bytes already past that offset are
				// cut off so no stale tail is left.
				m_OutputStream.Seek(m_StartPoint, SeekOrigin.Begin);
				if (m_OutputStream.Length > m_StartPoint)
				{
					m_OutputStream.SetLength(m_StartPoint);
				}
			}
			m_ResponseStream = GetDownloadStream();
			// If the read's wait handle is not signalled within `TIMEOUT` (160,000 ms),
			// `TimeoutCallback` aborts the request. The handle is waited on once per read.
			ThreadPool.RegisterWaitForSingleObject(
				m_ResponseStream.BeginRead(
					m_ReceiveBuffer, 
					0, 
					m_ReceiveBuffer.Length, 
					m_ReadCallback, 
					null
				).AsyncWaitHandle, 
				TimeoutCallback, 
				m_HTTPRequest, 
				TIMEOUT, 
				true
			);
		}

		/// <summary>
		/// Runs on completion of each read: it writes the bytes, reports progress, throttles, and
		/// either queues the next read with a fresh timeout guard or finishes on end of stream.
		/// </summary>
		private void m_ReadCallback(IAsyncResult result)
		{
			try
			{
				int bytesRead = m_ResponseStream.EndRead(result);
				m_OutputStream.Write(m_ReceiveBuffer, 0, bytesRead);
				m_TotalReaded += bytesRead;
				m_SessionReceived += bytesRead;
				OnDownloadProgressChanged(this, new TransferProgressChangedEventArgs(m_TotalReaded, m_Filesize, m_SessionReceived));
				// Progress is reported after the write. A read of zero bytes marks end of stream
				// and falls through to completion.
				ThrottleSpeed(bytesRead);
				if (bytesRead > 0)
				{
					ThreadPool.RegisterWaitForSingleObject(
						m_ResponseStream.BeginRead(
							m_ReceiveBuffer, 
							0, 
							m_ReceiveBuffer.Length, 
							m_ReadCallback, 
							null
						).AsyncWaitHandle, 
						TimeoutCallback, 
						m_HTTPRequest, 
						TIMEOUT, 
						true
					);
				}
				else
				{
					m_HTTPResponse.Close();
					m_ResponseStream.Close();
					m_ResponseStream = null;
					m_Completefile();
				}
			}
			catch (Exception ex)
			{
				if (!m_Cancelled)
				{
					try
					{
						string contentRange = m_HTTPResponse.Headers[HttpResponseHeader.ContentRange];
						long totalLength = -1L;
						if (contentRange != null && contentRange.Length > 0)
						{
							// Strips "bytes start-end/" down to the total after the slash. If the
							// pattern does not match, the header text stays unchanged and
							// `long.Parse` throws, which leads to the inner catch and an error
							// report.
							contentRange = System.Text.RegularExpressions.Regex.Replace(contentRange, "bytes .*/(\\d+)", "${1}");
							if (contentRange.Length > 0)
							{
								totalLength = long.Parse(contentRange);
							}
						}
						// A read error still counts as success when the Content-Range total equals
						// the bytes counted, or when this session received exactly `ContentLength`
						// bytes.
						if (totalLength == m_TotalReaded || m_SessionReceived == m_HTTPResponse.ContentLength)
						{
							m_Completefile();
							return;
						}
					}
					catch
					{
						m_AsyncError(ex);
						return;
					}
				}
				m_AsyncError(ex);
			}
		}

		protected void m_Completefile()
		{
			OnDownloadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
		}

		/// <summary>
		/// Does nothing when the handle was signalled, because the read finished in time. On a
		/// timeout it aborts the request stored as state and ignores any exception from `Abort`.
		/// </summary>
		private static void TimeoutCallback(object state, bool timedOut)
		{
			if (!timedOut)
			{
				return;
			}
			HttpWebRequest httpWebRequest = state as HttpWebRequest;
			if (httpWebRequest != null)
			{
				try
				{
					httpWebRequest.Abort();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Tears down the stream, request and response, ignoring any failure, then raises
		/// completion with the error and the current cancel flag. The flag is reset afterwards so
		/// the next download starts uncancelled.
		/// </summary>
		protected void m_AsyncError(Exception a)
		{
			try
			{
				if (m_ResponseStream != null)
				{
					m_ResponseStream.Close();
					m_ResponseStream = null;
				}
				if (m_HTTPRequest != null)
				{
					m_HTTPRequest.Abort();
				}
				if (m_HTTPResponse != null)
				{
					m_HTTPResponse.Close();
				}
			}
			catch
			{
			}
			OnDownloadFileCompleted(new AsyncCompletedEventArgs(a, m_Cancelled, this));
			m_Cancelled = false;
		}

		/// <summary>
		/// In segmented mode every segment is cancelled. Otherwise `m_Cancelled` is set before
		/// `Abort`, so the resulting read failure skips the completeness check and is reported as a
		/// cancellation.
		/// </summary>
		public override void Cancel()
		{
			try
			{
				if (m_SegmentedDownload != null)
				{
					m_SegmentedDownload.CancelAll();
				}
				else if (m_HTTPRequest != null)
				{
					m_Cancelled = true;
					m_HTTPRequest.Abort();
				}
			}
			catch (Exception ex)
			{
				// All other exceptions from cancelling are swallowed; only these three are
				// rethrown.
				if (ex is OutOfMemoryException || ex is StackOverflowException || ex is ThreadAbortException)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Extracts the total length, for example "bytes 100-199/1000" gives 1000. Returns 0 when
		/// the header does not have the full start-end/length form.
		/// </summary>
		private long ParseContentRangeLength(string contentRange)
		{
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("bytes (?<start>\\d+)-(?<end>\\d+)/(?<length>\\d+)");
			System.Text.RegularExpressions.Match match = regex.Match(contentRange);
			if (match.Success)
			{
				return long.Parse(match.Result("${length}"));
			}
			return 0L;
		}

		/// <summary>
		/// Sets up a segmented download, falling back to the single-chunk path when the server
		/// cannot serve ranges.
		/// </summary>
		private void m_ContinueSegmentDownloadered(int segmentCount)
		{
			try
			{
				bool isPartialContent = false;
				if (m_HTTPResponse.StatusCode == HttpStatusCode.PartialContent)
				{
					isPartialContent = true;
				}
				// A non-zero start point answered with a full response cannot be split by offset,
				// so the download continues as one stream.
				if (!isPartialContent && m_StartPoint > 0L)
				{
					m_ContinueDownloadSingleChunk();
					return;
				}
				bool isRangeHost = false;
				try
				{
					// Two specific hosts are treated as range-capable even without an
					// Accept-Ranges header. Any failure reading the response URI leaves the flag
					// false.
					if (m_HTTPResponse.ResponseUri.Host.Contains("userstorage.mega.co.nz") || m_HTTPResponse.ResponseUri.Host.Contains("filenium.com"))
					{
						isRangeHost = true;
					}
				}
				catch
				{
				}
				if (!isPartialContent && string.Compare(m_HTTPResponse.Headers["Accept-Ranges"], "bytes", true) != 0 && !isRangeHost)
				{
					m_ContinueDownloadSingleChunk();
					return;
				}
				long minSegmentSize = 10485760L;
				long remainingLength = m_HTTPResponse.ContentLength;
				if (remainingLength <= 0L)
				{
					string contentRange = m_HTTPResponse.Headers[HttpResponseHeader.ContentRange];
					if (contentRange != null && contentRange.Length > 0)
					{
						remainingLength = ParseContentRangeLength(contentRange);
					}
				}
				// The segment count shrinks until each segment holds at least 10,485,760 bytes,
				// but never below 1. For example, 25 MiB remaining with 3 segments gives 8.3 MiB,
				// so the count drops to 2 (12.5 MiB). With 5 MiB remaining it falls to 1.
				while (remainingLength / segmentCount < minSegmentSize)
				{
					segmentCount--;
					if (segmentCount == 1)
					{
						break;
					}
				}
				// The total size passed in is the remaining length plus the start point, which
				// gives an absolute end offset in the file.
				m_SegmentedDownload = new IHttpDownloader.SegmentedDownload(
					this, 
					m_HTTPRequest, 
					m_HTTPResponse, 
					m_OutputStream as FileStream, 
					segmentCount, 
					remainingLength + m_StartPoint, 
					m_StartPoint, 
					m_Headers
				);
			}
			catch (Exception ex)
			{
				m_AsyncError(ex);
			}
		}

		/// <summary>
		/// The parameters are the output stream (`a`), start offset (`c`), URL (`d`), extra
		/// headers, and the expected size (`e`) that decides whether a fresh download is segmented.
		/// The response is fetched synchronously before reading continues asynchronously.
		/// </summary>
		protected bool _startDownload(Stream a, long c, string d, Dictionary<string,string> headers, long e)
		{
			m_StartPoint = c;
			m_OutputStream = a;
			m_HTTPRequest = null;
			m_HTTPResponse = null;
			m_HTTPRequest = (HttpWebRequest)WebRequest.Create(d);
			m_Headers = headers;
			foreach(KeyValuePair<string,string> header in m_Headers)
				m_HTTPRequest.Headers.Add(header.Key,header.Value);
			// An existing ".segments" file beside the output file forces segmented mode, and the
			// request starts at the first unfinished segment's saved position.
			if (c >= 0 && a is FileStream && File.Exists((a as FileStream).Name + ".segments"))
			{
				m_StartPoint = IHttpDownloader.SegmentedDownload.ReadSegmentStart((a as FileStream).Name + ".segments");
				m_UseSegments = true;
			}
			else
			{
				// A fresh segmented download needs more than 104,857,600 bytes, a file target, a
				// start of zero and the "EnableParallelChunks" setting. The file is made sparse so
				// segments can write at scattered offsets.
				m_UseSegments = e > 104857600 && a is FileStream && m_StartPoint == 0 && AppServices.AppContext.GetInstance().Settings.GetBool("EnableParallelChunks");
				if (m_UseSegments)
				{
					NativeIo.FileHandles.SetSparse((a as FileStream).SafeFileHandle);
				}
			}
			if (m_StartPoint > 0L)
			{
				Export.Utils.AddRangeToHttpRequest(m_StartPoint, m_HTTPRequest);
			}
			m_HTTPRequest.Method = "GET";
			m_HTTPRequest.KeepAlive = true;
			m_HTTPRequest.ReadWriteTimeout = 160000;
			m_HTTPRequest.Timeout = 160000;
			m_HTTPResponse = (HttpWebResponse)m_HTTPRequest.GetResponse();
			m_ContinueDownload();
			return true;
		}

		protected virtual Stream GetDownloadStream()
		{
			return m_HTTPResponse.GetResponseStream();
		}

		protected override void OnDownloadFileCompleted(AsyncCompletedEventArgs a)
		{
			base.OnDownloadFileCompleted(a);
		}

		protected override void OnDownloadProgressChanged(object a, TransferProgressChangedEventArgs c)
		{
			base.OnDownloadProgressChanged(a, c);
		}

		public const int TIMEOUT = 160000;

		protected HttpWebResponse m_HTTPResponse;

		protected HttpWebRequest m_HTTPRequest;

		protected Stream m_ResponseStream;

		protected byte[] m_ReceiveBuffer;

		/// <summary>
		/// Absolute byte position reached. It includes the start offset on resumed (206) responses.
		/// </summary>
		protected long m_TotalReaded;

		/// <summary>
		/// Bytes received in this run only, excluding any resumed offset.
		/// </summary>
		protected long m_SessionReceived;

		protected bool m_Cancelled;

		/// <summary>
		/// Full file size, or 0 when neither `ContentLength` nor Content-Range gives one.
		/// </summary>
		protected long m_Filesize;

		private IHttpDownloader.SegmentedDownload m_SegmentedDownload;

		private Dictionary<string,string> m_Headers;

		private bool m_UseSegments;

		/// <summary>
		/// Coordinates several `SegmentDownloader` instances that write into one file, aggregates
		/// their progress, and saves their state. Its callbacks and start loops all lock this
		/// instance.
		/// </summary>
		private class SegmentedDownload
		{
			internal SegmentedDownload(IHttpDownloader owner, HttpWebRequest request, HttpWebResponse response, FileStream file, int segmentCount, long totalSize, long startPoint, Dictionary<string,string> headers)
			{
				IsFinished = false;
				m_SessionReceived = 0L;
				m_LastSave = DateTime.MinValue;
				m_Segments = new List<SegmentDownloader>();
				m_Headers = headers;
				m_TotalSize = totalSize;
				m_Owner = owner;
				m_StatePath = file.Name + ".segments";
				// An existing state file means resume, otherwise new ranges are computed.
				// `m_PendingCount` starts as the number of segments either way.
				if (File.Exists(m_StatePath))
				{
					ResumeSegments(request, response, file, segmentCount, startPoint);
				}
				else
				{
					CreateSegments(request, response, file, segmentCount, startPoint);
				}
				m_PendingCount = m_Segments.Count;
			}

			/// <summary>
			/// Rebuilds segments from the state file, whose layout is a count line followed by
			/// start, end and position lines for each range.
			/// </summary>
			private void ResumeSegments(HttpWebRequest request, HttpWebResponse response, FileStream file, int segmentCount, long startPoint)
			{
				StreamReader streamReader;
				try
				{
					m_StateFile = new FileStream(m_StatePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
					streamReader = new StreamReader(m_StateFile);
					int count = int.Parse(streamReader.ReadLine());
					for (int i = 0; i < count; i++)
					{
						long start = long.Parse(streamReader.ReadLine());
						long end = long.Parse(streamReader.ReadLine());
						long position = long.Parse(streamReader.ReadLine());
						// Only the first segment reuses the response already received; the others
						// pass null.
						SegmentDownloader segment = new SegmentDownloader(start, end, position, request, i == 0 ? response : null, file, m_Headers);
						m_Segments.Add(segment);
						segment.ProgressChanged += OnSegmentProgress;
						segment.Completed += OnSegmentCompleted;
					}
				}
				catch
				{
					try
					{
						if (m_StateFile != null)
						{
							m_StateFile.Close();
						}
						m_StateFile = null;
					}
					catch
					{
					}
					try
					{
						File.Delete(m_StatePath);
					}
					catch
					{
					}
					m_Segments.Clear();
					CreateSegments(request, response, file, segmentCount, startPoint);
					return;
				}
				// A count of 0 means no ranges remain, so a fresh split is made.
				if (m_Segments.Count == 0)
				{
					if (m_StateFile != null)
					{
						m_StateFile.Close();
					}
					m_StateFile = null;
					CreateSegments(request, response, file, segmentCount, startPoint);
					return;
				}
				// The segment callbacks take this same lock, so a callback raised on another
				// thread waits until every segment has been started.
				lock (this)
				{
					foreach (SegmentDownloader segment2 in m_Segments)
					{
						segment2.Start();
					}
				}
			}

			private void CreateSegments(HttpWebRequest request, HttpWebResponse response, FileStream file, int segmentCount, long startPoint)
			{
				m_StateFile = new FileStream(m_StatePath, FileMode.Create, FileAccess.Write, FileShare.Read);
				m_TotalReceived = startPoint;
				// For example, a total of 100 from offset 0 with 3 segments gives a length of 34
				// and ranges 0-33, 34-67 and 68-99. The third range would end at 101 and is
				// clamped to 99.
				long segmentLength = (m_TotalSize - startPoint) / segmentCount + 1L;
				long start = startPoint;
				long position = startPoint;
				int index = 0;
				while (index < segmentCount)
				{
					long end = start + segmentLength - 1L;
					if (end >= m_TotalSize)
					{
						end = m_TotalSize - 1L;
					}
					SegmentDownloader segment = new SegmentDownloader(start, end, position, request, (index == 0) ? response : null, file, m_Headers);
					start = end + 1L;
					position = start;
					segment.ProgressChanged += OnSegmentProgress;
					segment.Completed += OnSegmentCompleted;
					m_Segments.Add(segment);
					index++;
				}
				lock (this)
				{
					foreach (SegmentDownloader segment2 in m_Segments)
					{
						segment2.Start();
					}
				}
			}

			/// <summary>
			/// Each segment's completion saves state. The final outcome is decided only when no
			/// segment is still `Downloading`.
			/// </summary>
			private void OnSegmentCompleted(object sender, AsyncCompletedEventArgs e)
			{
				lock (this)
				{
					SaveState();
					if (!IsFinished)
					{
						Exception exception = null;
						bool cancelled = false;
						bool failed = false;
						using (List<SegmentDownloader>.Enumerator enumerator = m_Segments.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								SegmentDownloader current = enumerator.Current;
								if (current.State == SegmentState.Downloading)
								{
									return;
								}
								if (current.State == SegmentState.Failed)
								{
									exception = current.Error;
									failed = true;
								}
								else if (current.State == SegmentState.Cancelled)
								{
									cancelled = true;
								}
							}
						}
						IsFinished = true;
						try
						{
							m_StateFile.Close();
						}
						catch
						{
						}
						m_StateFile = null;
						// On cancel or failure the state file is kept for a later resume, and the
						// error reported is the last failed segment's error. On success the state
						// file is deleted.
						if (cancelled || failed)
						{
							m_Owner.OnDownloadFileCompleted(new AsyncCompletedEventArgs(exception, cancelled, m_Owner));
							m_Owner.m_SegmentedDownload = null;
						}
						else
						{
							m_Owner.m_Completefile();
							try
							{
								File.Delete(m_StatePath);
							}
							catch
							{
							}
						}
					}
				}
			}

			/// <summary>
			/// Rebuilds the absolute progress from the segments. Bytes before the first listed
			/// range, between ranges, and after the last listed end are counted as already done.
			/// State is saved at most once per second.
			/// </summary>
			private void OnSegmentProgress(object sender, TransferProgressChangedEventArgs e)
			{
				lock (this)
				{
					long received = 0L;
					long sessionReceived = 0L;
					long previousEnd = 0L;
					foreach (SegmentDownloader segment in m_Segments)
					{
						sessionReceived += segment.BytesWritten;
						long gap = segment.StartPosition - previousEnd;
						received += segment.Downloaded + gap;
						previousEnd = segment.EndPosition;
					}
					received += m_TotalSize - previousEnd;
					m_TotalReceived = received;
					m_SessionReceived = sessionReceived;
					if (DateTime.UtcNow - m_LastSave > new TimeSpan(0, 0, 0, 1))
					{
						m_LastSave = DateTime.UtcNow;
						SaveState();
					}
					m_Owner.OnDownloadProgressChanged(this, new TransferProgressChangedEventArgs(m_TotalReceived, m_TotalSize, m_SessionReceived));
				}
			}

			/// <summary>
			/// Each segment is cancelled separately, and an exception from one does not stop the
			/// rest.
			/// </summary>
			public void CancelAll()
			{
				for (int i = 0; i < m_Segments.Count; i++)
				{
					SegmentDownloader segment = null;
					try
					{
						segment = m_Segments[i];
						if (segment != null)
						{
							segment.Cancel();
						}
					}
					catch
					{
					}
				}
			}

			/// <summary>
			/// Rewrites the state file from its beginning and then cuts its length to the new
			/// content, so shorter text leaves no old lines behind. Also updates `m_PendingCount`
			/// to the number of unfinished segments still downloading. All errors are swallowed.
			/// </summary>
			private void SaveState()
			{
				try
				{
					if (m_StateFile != null)
					{
						lock (this)
						{
							StringBuilder stringBuilder = new StringBuilder();
							int count = 0;
							int downloading = 0;
							foreach (SegmentDownloader segment in m_Segments)
							{
								// Only unfinished segments (current position at or before the
								// inclusive end) are written, so the first line holds the count of
								// ranges still to fetch. A count of "0" means nothing remains.
								if (segment.Position <= segment.EndPosition)
								{
									stringBuilder.AppendLine(segment.StartPosition.ToString());
									stringBuilder.AppendLine(segment.EndPosition.ToString());
									stringBuilder.AppendLine(segment.Position.ToString());
									count++;
									if (segment.State == SegmentState.Downloading)
									{
										downloading++;
									}
								}
							}
							m_PendingCount = downloading;
							m_StateFile.Seek(0L, SeekOrigin.Begin);
							StreamWriter streamWriter = new StreamWriter(m_StateFile);
							streamWriter.Write(count.ToString() + Environment.NewLine + stringBuilder.ToString());
							m_StateFile.SetLength(m_StateFile.Position);
							streamWriter.Flush();
						}
					}
				}
				catch
				{
				}
			}

			/// <summary>
			/// Returns the saved position of the first unfinished range, skipping its start and end
			/// lines. Returns 0 when the count is "0" or on any read or parse error.
			/// </summary>
			public static long ReadSegmentStart(string path)
			{
				StreamReader streamReader = null;
				try
				{
					streamReader = new StreamReader(path);
					if (streamReader.ReadLine() == "0")
					{
						streamReader.Close();
						return 0L;
					}
					streamReader.ReadLine();
					streamReader.ReadLine();
					string position = streamReader.ReadLine();
					streamReader.Close();
					return long.Parse(position);
				}
				catch
				{
					if (streamReader != null)
					{
						streamReader.Close();
					}
					return 0L;
				}
			}

			/// <summary>
			/// Sums, for each saved range, the bytes from its start to its saved position, plus the
			/// gap since the previous range's end, plus the tail from the last end to `totalSize`.
			/// Returns 0 for a count of 0 or on any error.
			/// </summary>
			public static long CountRemainingBytes(string path, long totalSize)
			{
				StreamReader streamReader = null;
				try
				{
					long total = 0L;
					streamReader = new StreamReader(path);
					int count = int.Parse(streamReader.ReadLine());
					if (count == 0)
					{
						streamReader.Close();
						return 0L;
					}
					long previousEnd = 0L;
					for (int i = 0; i < count; i++)
					{
						long start = long.Parse(streamReader.ReadLine());
						long end = long.Parse(streamReader.ReadLine());
						long position = long.Parse(streamReader.ReadLine());
						long gap = start - previousEnd;
						total += position - start + gap;
						previousEnd = end;
					}
					total += totalSize - previousEnd;
					streamReader.Close();
					return total;
				}
				catch
				{
					if (streamReader != null)
					{
						streamReader.Close();
					}
					return 0L;
				}
			}

			internal int GetPendingCount()
			{
				return m_PendingCount;
			}

			private IHttpDownloader m_Owner;

			private List<SegmentDownloader> m_Segments;

			private long m_SessionReceived;

			private long m_TotalSize;

			private long m_TotalReceived;

			/// <summary>
			/// Set once every segment has left the `Downloading` state; later completions only save
			/// state.
			/// </summary>
			public bool IsFinished;

			private FileStream m_StateFile;

			private string m_StatePath;

			private DateTime m_LastSave;

			private int m_PendingCount;

			private Dictionary<string,string> m_Headers;
		}
	}
}
