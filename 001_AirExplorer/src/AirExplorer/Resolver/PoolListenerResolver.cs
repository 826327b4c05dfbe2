/*
 * Streams an HTTP response body either into a stream the caller supplies (MapInvocation) or into a
 * ".part" file that is renamed to the target path on success (FlushInvocation). Both entry points
 * reset the per-download state and start a chain of asynchronous 4 KB reads. Each read handled in
 * OnReadCompleted writes its chunk, raises progress and starts the next read, until the response
 * yields zero bytes. A thread-pool wait guards every pending read and aborts the request after 160
 * seconds. Errors end in Complete or Fail, which raise the completion handlers, so handlers should
 * be attached before a download starts.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Roles;

namespace AirExplorer.Resolver
{
	internal class PoolListenerResolver
	{
		private HttpWebResponse response;

		private HttpWebRequest request;

		private string partPath;

		private string targetPath;

		private long totalLength;

		/// <summary>
		/// Running byte count for progress; on a resumed (206) download it starts at the resume
		/// offset rather than zero.
		/// </summary>
		private long received;

		private long resumeOffset;

		private Stream output;

		private Stream input;

		private byte[] buffer;

		/// <summary>
		/// Bytes read in this session only; the error path compares it with the response's
		/// ContentLength.
		/// </summary>
		private long sessionReceived;

		private bool cancelled;

		private bool toFile;

		/// <summary>
		/// Delay in milliseconds applied before each read is finished; zero or less disables
		/// throttling.
		/// </summary>
		private double throttleDelay;

		private AsyncCompletedEventHandler completedHandler;

		private DecoratorObject progressHandler;

		public double ViewInvocation()
		{
			return this.throttleDelay;
		}

		public void DeleteInvocation(double delay)
		{
			this.throttleDelay = delay;
		}

		/// <summary>
		/// Adds the handler without a lock: the loop retries whenever another thread replaced the
		/// delegate between the read and the compare-exchange. The other three
		/// subscribe/unsubscribe methods follow the same pattern.
		/// </summary>
		public void SortInvocation(AsyncCompletedEventHandler handler)
		{
			AsyncCompletedEventHandler current = this.completedHandler;
			AsyncCompletedEventHandler previous;
			do
			{
				previous = current;
				AsyncCompletedEventHandler combined = (AsyncCompletedEventHandler)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange<AsyncCompletedEventHandler>(ref this.completedHandler, combined, previous);
			}
			while (current != previous);
		}

		public void GetInvocation(AsyncCompletedEventHandler handler)
		{
			AsyncCompletedEventHandler current = this.completedHandler;
			AsyncCompletedEventHandler previous;
			do
			{
				previous = current;
				AsyncCompletedEventHandler remaining = (AsyncCompletedEventHandler)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange<AsyncCompletedEventHandler>(ref this.completedHandler, remaining, previous);
			}
			while (current != previous);
		}

		public void InterruptInvocation(DecoratorObject handler)
		{
			DecoratorObject current = this.progressHandler;
			DecoratorObject previous;
			do
			{
				previous = current;
				DecoratorObject combined = (DecoratorObject)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange<DecoratorObject>(ref this.progressHandler, combined, previous);
			}
			while (current != previous);
		}

		public void ComputeInvocation(DecoratorObject handler)
		{
			DecoratorObject current = this.progressHandler;
			DecoratorObject previous;
			do
			{
				previous = current;
				DecoratorObject remaining = (DecoratorObject)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange<DecoratorObject>(ref this.progressHandler, remaining, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Stream mode: the caller owns the destination, so Complete leaves it open, but Fail
		/// closes it.
		/// </summary>
		public void MapInvocation(HttpWebRequest webRequest, HttpWebResponse webResponse, Stream destination)
		{
			this.response = webResponse;
			this.request = webRequest;
			this.buffer = new byte[4096];
			this.received = 0L;
			this.sessionReceived = 0L;
			this.cancelled = false;
			this.resumeOffset = 0L;
			this.toFile = false;
			this.totalLength = this.response.ContentLength;
			// With no usable Content-Length, the size comes from Content-Range; if that header is
			// absent too, the total stays at the reported value.
			if (this.totalLength <= 0L)
			{
				string text = this.response.Headers[HttpResponseHeader.ContentRange];
				if (text != null && text.Length > 0)
				{
					this.totalLength = this.ParseContentRange(text);
				}
			}
			this.output = destination;
			this.input = this.response.GetResponseStream();
			// The wait fires once, either when the read completes or after 160000 ms; on timeout
			// OnReadTimeout aborts the request, which makes EndRead throw and routes into the
			// catch block.
			ThreadPool.RegisterWaitForSingleObject(this.input.BeginRead(this.buffer, 0, this.buffer.Length, new AsyncCallback(this.OnReadCompleted), null).AsyncWaitHandle, PoolListenerResolver.OnReadTimeout, this.request, 160000, true);
		}

		public void FlushInvocation(HttpWebRequest webRequest, HttpWebResponse webResponse, string path, long offset)
		{
			this.response = webResponse;
			this.request = webRequest;
			this.targetPath = path;
			this.partPath = path + ".part";
			this.buffer = new byte[4096];
			this.received = 0L;
			this.sessionReceived = 0L;
			this.cancelled = false;
			this.resumeOffset = offset;
			this.toFile = true;
			bool flag = false;
			// Only a 206 reply counts as a resume; a 200 reply to a ranged request falls to the
			// else branch below and rewrites the file from zero.
			if (this.response.StatusCode == HttpStatusCode.PartialContent)
			{
				flag = true;
				this.received += this.resumeOffset;
			}
			this.totalLength = this.response.ContentLength;
			// For example, with offset 1000 and a 206 reply of ContentLength 4000, received starts
			// at 1000 and the total becomes 5000.
			if (this.totalLength > 0L)
			{
				if (this.resumeOffset > 0L && flag)
				{
					this.totalLength += this.resumeOffset;
				}
			}
			else
			{
				string text = this.response.Headers[HttpResponseHeader.ContentRange];
				if (text != null && text.Length > 0)
				{
					this.totalLength = this.ParseContentRange(text);
				}
			}
			string directoryName = Path.GetDirectoryName(this.partPath);
			if (!Directory.Exists(directoryName))
			{
				Directory.CreateDirectory(directoryName);
			}
			// The ".segments" file beside the part file is removed, and a failed delete is
			// ignored.
			if (File.Exists(this.partPath + ".segments"))
			{
				try
				{
					File.Delete(this.partPath + ".segments");
				}
				catch
				{
				}
			}
			if (flag && File.Exists(this.partPath))
			{
				this.output = new FileStream(this.partPath, FileMode.Open, FileAccess.Write, FileShare.Read);
				// Writing resumes at the offset, and any bytes already past it are cut off so
				// stale data cannot remain after the new content.
				this.output.Seek(this.resumeOffset, SeekOrigin.Begin);
				if (this.output.Length > this.resumeOffset)
				{
					this.output.SetLength(this.resumeOffset);
				}
			}
			else
			{
				this.output = new FileStream(this.partPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
			}
			this.input = this.response.GetResponseStream();
			ThreadPool.RegisterWaitForSingleObject(this.input.BeginRead(this.buffer, 0, this.buffer.Length, new AsyncCallback(this.OnReadCompleted), null).AsyncWaitHandle, PoolListenerResolver.OnReadTimeout, this.request, 160000, true);
		}

		private void OnReadCompleted(IAsyncResult result)
		{
			try
			{
				// The sleep runs on the pool thread that handles the read callback, which holds
				// back the next read and limits throughput.
				if (this.ViewInvocation() > 0.0)
				{
					Thread.Sleep(TimeSpan.FromMilliseconds(this.ViewInvocation()));
				}
				int num = this.input.EndRead(result);
				// The chunk is written before it is counted, so a failed write is never taken for
				// a complete download.
				this.output.Write(this.buffer, 0, num);
				this.received += (long)num;
				this.sessionReceived += (long)num;
				// Progress is raised after the chunk is written, with the running total, the full
				// size and this session's count.
				if (this.progressHandler != null)
				{
					this.progressHandler(this, new CustomerSchema(this.received, this.totalLength, this.sessionReceived));
				}
				// A zero-byte read marks the end of the body; the zero-length write above it
				// changes nothing.
				if (num > 0)
				{
					ThreadPool.RegisterWaitForSingleObject(this.input.BeginRead(this.buffer, 0, this.buffer.Length, new AsyncCallback(this.OnReadCompleted), null).AsyncWaitHandle, PoolListenerResolver.OnReadTimeout, this.request, 160000, true);
				}
				else
				{
					this.response.Close();
					this.input.Close();
					this.input = null;
					this.Complete();
				}
			}
			catch (Exception ex)
			{
				// On an error that was not caused by Cancel, the download may still be whole:
				// success is accepted when the number after the slash in Content-Range equals the
				// running total, or when this session's count equals ContentLength.
				if (!this.cancelled)
				{
					try
					{
						string text = this.response.Headers[HttpResponseHeader.ContentRange];
						long num2 = -1L;
						if (text != null && text.Length > 0)
						{
							// The result of FacadeIdentifier.TestIndexer with this pattern is
							// parsed as a number; if it or the parse throws, the download fails
							// with the original exception.
							text = FacadeIdentifier.TestIndexer(text, "bytes .*/(\\d+)", "${1}");
							if (text.Length > 0)
							{
								num2 = long.Parse(text);
							}
						}
						if (num2 == this.received || this.sessionReceived == this.response.ContentLength)
						{
							this.Complete();
							return;
						}
					}
					catch
					{
						this.Fail(ex);
						return;
					}
				}
				this.Fail(ex);
			}
		}

		/// <summary>
		/// In file mode the output is closed before the move, because the part file cannot be
		/// renamed while the stream is still open; an existing target is deleted first.
		/// </summary>
		private void Complete()
		{
			if (this.toFile)
			{
				this.output.Close();
				this.output = null;
				if (File.Exists(this.targetPath))
				{
					File.Delete(this.targetPath);
				}
				File.Move(this.partPath, this.targetPath);
			}
			if (this.completedHandler != null)
			{
				this.completedHandler(this, new AsyncCompletedEventArgs(null, false, this));
			}
		}

		private static void OnReadTimeout(object state, bool timedOut)
		{
			if (timedOut)
			{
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
		}

		/// <summary>
		/// The first three closes share one try block, so an exception in one skips the rest. The
		/// part file is kept on disk, so a later FlushInvocation with an offset can resume it.
		/// </summary>
		private void Fail(Exception error)
		{
			try
			{
				if (this.input != null)
				{
					this.input.Close();
					this.input = null;
				}
				if (this.request != null)
				{
					this.request.Abort();
				}
				if (this.response != null)
				{
					this.response.Close();
				}
			}
			catch
			{
			}
			if (this.output != null)
			{
				try
				{
					this.output.Close();
				}
				catch
				{
				}
			}
			if (this.completedHandler != null)
			{
				// The cancelled flag reported here is the one set by Cancel; it is then cleared so
				// the next download starts out not cancelled.
				this.completedHandler(this, new AsyncCompletedEventArgs(error, this.cancelled, this));
			}
			this.cancelled = false;
		}

		public void Cancel()
		{
			try
			{
				if (this.request != null)
				{
					// The flag is set before Abort so that the exception the abort causes in
					// OnReadCompleted is reported as a cancellation rather than checked for
					// completeness.
					this.cancelled = true;
					this.request.Abort();
				}
			}
			catch (Exception ex)
			{
				// Only these fatal exception types are rethrown; any other failure to abort is
				// ignored.
				if (ex is OutOfMemoryException || ex is StackOverflowException || ex is ThreadAbortException)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Returns end minus start from a "bytes start-end/length" header, or 0 when the text does
		/// not match; for "bytes 100-199/500" it returns 99.
		/// </summary>
		private long ParseContentRange(string contentRange)
		{
			Regex regex = new Regex("bytes (?<start>\\d+)-(?<end>\\d+)/(?<length>\\d+)");
			Match match = regex.Match(contentRange);
			if (match.Success)
			{
				long num = long.Parse(match.Result("${start}"));
				return long.Parse(match.Result("${end}")) - num;
			}
			return 0L;
		}
	}
}
