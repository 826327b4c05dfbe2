/*
 * Copies an HTTP response body into a stream through chained 4096-byte asynchronous reads. It
 * writes either into a stream the caller supplies (StartDownload) or into a ".part" file that is
 * renamed to the target path on success (ResumeDownload). Each read arms a thread-pool wait that
 * aborts the request if that read has not finished within 160 seconds. OnReadCompleted writes each
 * chunk, raises ProgressChanged and starts the next read until a zero-byte read, then Complete
 * raises DownloadCompleted. Errors go to Fail, which closes everything and raises
 * DownloadCompleted with the error; the start methods reset the shared fields before each run.
 */
namespace Downloads {
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;
using System.Threading;
using CloudClient.Export;
using Common.Utilities;

internal class FileDownloader
{
	private HttpWebResponse response;

	private HttpWebRequest request;

	private string partFilePath;

	private string targetFilePath;

	/// <summary>
	/// Expected total size, from Content-Length or else from the Content-Range span, plus the
	/// offset on a 206 resume; it stays -1 when the server sends neither header.
	/// </summary>
	private long totalBytes;

	/// <summary>
	/// Bytes counted from the start of the file, so on a 206 resume it starts at the resume offset.
	/// </summary>
	private long bytesReceived;

	private long resumeOffset;

	private Stream outputStream;

	private Stream responseStream;

	private byte[] buffer;

	/// <summary>
	/// Bytes read by this call only, without the resume offset; it is compared with Content-Length
	/// when a read throws.
	/// </summary>
	private long sessionBytesReceived;

	/// <summary>
	/// Set by Cancel before it aborts, so the error that the abort causes is reported as a
	/// cancellation; Fail clears it afterwards.
	/// </summary>
	private bool cancelled;

	/// <summary>
	/// True only for ResumeDownload: then Complete closes and renames the .part file, while a
	/// caller-supplied stream is left open on success.
	/// </summary>
	private bool ownsOutputFile;

	private AsyncCompletedEventHandler downloadCompleted;

	private TransferProgressChangedEventHandler progressChanged;

	/// <summary>
	/// Milliseconds to sleep before each read is finished; zero or less means no throttling.
	/// </summary>
	private double throttleDelay;

	public double GetThrottleDelay()
	{
		return throttleDelay;
	}

	public void SetThrottleDelay(double value)
	{
		throttleDelay = value;
	}

	public event AsyncCompletedEventHandler DownloadCompleted
	{
		add
		{
			AsyncCompletedEventHandler asyncCompletedEventHandler = downloadCompleted;
			AsyncCompletedEventHandler asyncCompletedEventHandler2;
			// If another thread replaced the delegate between the read and the exchange,
			// CompareExchange returns the newer value and the loop retries with it, so concurrent
			// subscribers don't lose each other's changes.
			do
			{
				asyncCompletedEventHandler2 = asyncCompletedEventHandler;
				AsyncCompletedEventHandler value2 = (AsyncCompletedEventHandler)Delegate.Combine(asyncCompletedEventHandler2, value);
				asyncCompletedEventHandler = Interlocked.CompareExchange(ref downloadCompleted, value2, asyncCompletedEventHandler2);
			}
			while (asyncCompletedEventHandler != asyncCompletedEventHandler2);
		}
		remove
		{
			AsyncCompletedEventHandler asyncCompletedEventHandler = downloadCompleted;
			AsyncCompletedEventHandler asyncCompletedEventHandler2;
			do
			{
				asyncCompletedEventHandler2 = asyncCompletedEventHandler;
				AsyncCompletedEventHandler value2 = (AsyncCompletedEventHandler)Delegate.Remove(asyncCompletedEventHandler2, value);
				asyncCompletedEventHandler = Interlocked.CompareExchange(ref downloadCompleted, value2, asyncCompletedEventHandler2);
			}
			while (asyncCompletedEventHandler != asyncCompletedEventHandler2);
		}
	}

	public event TransferProgressChangedEventHandler ProgressChanged
	{
		add
		{
			TransferProgressChangedEventHandler transferProgressChangedEventHandler = progressChanged;
			TransferProgressChangedEventHandler transferProgressChangedEventHandler2;
			// Same compare-and-swap retry as DownloadCompleted.
			do
			{
				transferProgressChangedEventHandler2 = transferProgressChangedEventHandler;
				TransferProgressChangedEventHandler value2 = (TransferProgressChangedEventHandler)Delegate.Combine(transferProgressChangedEventHandler2, value);
				transferProgressChangedEventHandler = Interlocked.CompareExchange(ref progressChanged, value2, transferProgressChangedEventHandler2);
			}
			while (transferProgressChangedEventHandler != transferProgressChangedEventHandler2);
		}
		remove
		{
			TransferProgressChangedEventHandler transferProgressChangedEventHandler = progressChanged;
			TransferProgressChangedEventHandler transferProgressChangedEventHandler2;
			do
			{
				transferProgressChangedEventHandler2 = transferProgressChangedEventHandler;
				TransferProgressChangedEventHandler value2 = (TransferProgressChangedEventHandler)Delegate.Remove(transferProgressChangedEventHandler2, value);
				transferProgressChangedEventHandler = Interlocked.CompareExchange(ref progressChanged, value2, transferProgressChangedEventHandler2);
			}
			while (transferProgressChangedEventHandler != transferProgressChangedEventHandler2);
		}
	}

	public FileDownloader()
	{
	}

	/// <summary>
	/// Only the first read starts here and the rest are chained from OnReadCompleted, so this
	/// returns before any data is written.
	/// </summary>
	public void StartDownload(HttpWebRequest webRequest, HttpWebResponse webResponse, Stream destination)
	{
		response = webResponse;
		request = webRequest;
		buffer = new byte[4096];
		bytesReceived = 0L;
		sessionBytesReceived = 0L;
		cancelled = false;
		resumeOffset = 0L;
		ownsOutputFile = false;
		totalBytes = response.ContentLength;
		// Content-Length is -1 when the server omits it; the size then comes from Content-Range if
		// that header is present.
		if (totalBytes <= 0)
		{
			string text = response.Headers[HttpResponseHeader.ContentRange];
			if (text != null && text.Length > 0)
			{
				totalBytes = ParseContentRangeLength(text);
			}
		}
		outputStream = destination;
		responseStream = response.GetResponseStream();
		IAsyncResult asyncResult = responseStream.BeginRead(buffer, 0, buffer.Length, OnReadCompleted, null);
		// If the read's handle is not signalled within 160000 ms, OnReadTimeout aborts the
		// request, so the pending read ends with an error and goes to Fail.
		ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, OnReadTimeout, request, 160000, true);
	}

	/// <summary>
	/// The offset takes effect only if the server answers 206 Partial Content; any other status
	/// rewrites the .part file from byte zero.
	/// </summary>
	public void ResumeDownload(HttpWebRequest webRequest, HttpWebResponse webResponse, string filePath, long offset)
	{
		response = webResponse;
		request = webRequest;
		targetFilePath = filePath;
		partFilePath = filePath + ".part";
		buffer = new byte[4096];
		bytesReceived = 0L;
		sessionBytesReceived = 0L;
		cancelled = false;
		resumeOffset = offset;
		ownsOutputFile = true;
		bool flag = false;
		if (response.StatusCode == HttpStatusCode.PartialContent)
		{
			flag = true;
			bytesReceived += resumeOffset;
		}
		totalBytes = response.ContentLength;
		if (totalBytes <= 0)
		{
			string text = response.Headers[HttpResponseHeader.ContentRange];
			if (text != null && text.Length > 0)
			{
				totalBytes = ParseContentRangeLength(text);
			}
		}
		else
		{
			// A 206 Content-Length covers only the remaining bytes: offset 1000 and Content-Length
			// 4000 give a total of 5000.
			if (resumeOffset > 0 && flag)
			{
				totalBytes += resumeOffset;
			}
		}
		string directoryName = Path.GetDirectoryName(partFilePath);
		if (!Directory.Exists(directoryName))
		{
			Directory.CreateDirectory(directoryName);
		}
		// A leftover ".segments" file next to the part file is removed, and a failed delete is
		// ignored.
		if (File.Exists(partFilePath + ".segments"))
		{
			try
			{
				File.Delete(partFilePath + ".segments");
			}
			catch
			{
			}
		}
		// Part data past the offset is cut so the file holds exactly offset bytes before
		// appending: a 1500-byte part file with offset 1000 is truncated to 1000.
		if (flag && File.Exists(partFilePath))
		{
			outputStream = new FileStream(partFilePath, FileMode.Open, FileAccess.Write, FileShare.Read);
			outputStream.Seek(resumeOffset, SeekOrigin.Begin);
			if (outputStream.Length > resumeOffset)
			{
				outputStream.SetLength(resumeOffset);
			}
		}
		else
		{
			outputStream = new FileStream(partFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
		}
		responseStream = response.GetResponseStream();
		IAsyncResult asyncResult = responseStream.BeginRead(buffer, 0, buffer.Length, OnReadCompleted, null);
		ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, OnReadTimeout, request, 160000, true);
	}

	/// <summary>
	/// Runs as the callback of each read and starts the next read only after the current chunk is
	/// written, so one buffer serves every read.
	/// </summary>
	private void OnReadCompleted(IAsyncResult result)
	{
		try
		{
			// The sleep runs once per 4096-byte read: 10 ms caps throughput near 409600 bytes per
			// second.
			if (GetThrottleDelay() > 0d)
			{
				Thread.Sleep(TimeSpan.FromMilliseconds(GetThrottleDelay()));
			}
			int num = responseStream.EndRead(result);
			// The chunk is written before it is counted, so a failed write is never taken for a
			// complete download.
			outputStream.Write(buffer, 0, num);
			bytesReceived += num;
			sessionBytesReceived += num;
			if (progressChanged != null)
			{
				// Progress is raised after each chunk, and also once with zero bytes at the end.
				progressChanged(this, new TransferProgressChangedEventArgs(bytesReceived, totalBytes, sessionBytesReceived));
			}
			// A zero-byte read marks the end of the body; the response is closed before Complete
			// runs.
			if (num > 0)
			{
				IAsyncResult asyncResult = responseStream.BeginRead(buffer, 0, buffer.Length, OnReadCompleted, null);
				ThreadPool.RegisterWaitForSingleObject(asyncResult.AsyncWaitHandle, OnReadTimeout, request, 160000, true);
			}
			else
			{
				response.Close();
				responseStream.Close();
				responseStream = null;
				Complete();
			}
		}
		catch (Exception e)
		{
			// Unless cancelled, an error still counts as success when the bytes received equal the
			// full length in Content-Range, or this session's bytes equal Content-Length; any
			// error during this check falls through to Fail.
			if (!cancelled)
			{
				try
				{
					string text = response.Headers[HttpResponseHeader.ContentRange];
					long num = -1L;
					if (text != null && text.Length > 0)
					{
						// Keeps the digits after the slash, so "bytes 1000-4999/5000" yields 5000.
						text = CommonUtilities.ExtractRegexMatch(text, "bytes .*/(\\d+)", "${1}");
						if (text.Length > 0)
						{
							num = long.Parse(text);
						}
					}
					if (num == bytesReceived || sessionBytesReceived == response.ContentLength)
					{
						Complete();
						return;
					}
				}
				catch
				{
				}
			}
			Fail(e);
		}
	}

	/// <summary>
	/// The part file is closed first so it can be moved, and an existing target is deleted because
	/// File.Move does not overwrite.
	/// </summary>
	private void Complete()
	{
		if (ownsOutputFile)
		{
			outputStream.Close();
			outputStream = null;
			if (File.Exists(targetFilePath))
			{
				File.Delete(targetFilePath);
			}
			File.Move(partFilePath, targetFilePath);
		}
		if (downloadCompleted != null)
		{
			downloadCompleted(this, new AsyncCompletedEventArgs(null, false, this));
		}
	}

	/// <summary>
	/// Static, so it gets the request through state; it acts only when the wait timed out, not when
	/// the read finished.
	/// </summary>
	private static void OnReadTimeout(object state, bool timedOut)
	{
		if (timedOut)
		{
			try
			{
				HttpWebRequest httpWebRequest = state as HttpWebRequest;
				if (httpWebRequest != null)
				{
					httpWebRequest.Abort();
				}
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Closes the response, request and output stream, ignoring cleanup errors, then reports the
	/// error with the cancelled flag; a .part file is closed but left on disk.
	/// </summary>
	private void Fail(Exception error)
	{
		try
		{
			if (responseStream != null)
			{
				responseStream.Close();
				responseStream = null;
			}
			if (request != null)
			{
				request.Abort();
			}
			if (response != null)
			{
				response.Close();
			}
		}
		catch
		{
		}
		if (outputStream != null)
		{
			try
			{
				outputStream.Close();
			}
			catch
			{
			}
		}
		if (downloadCompleted != null)
		{
			downloadCompleted(this, new AsyncCompletedEventArgs(error, cancelled, this));
		}
		cancelled = false;
	}

	/// <summary>
	/// Does nothing before a download has started; errors from Abort are swallowed except the three
	/// fatal types, which are rethrown.
	/// </summary>
	public void Cancel()
	{
		try
		{
			if (request != null)
			{
				cancelled = true;
				request.Abort();
			}
		}
		catch (Exception e)
		{
			if (e is OutOfMemoryException || e is StackOverflowException || e is ThreadAbortException)
			{
				throw;
			}
		}
	}

	/// <summary>
	/// Returns end minus start: "bytes 1000-4999/5000" gives 3999, and a header in any other form
	/// gives 0.
	/// </summary>
	private long ParseContentRangeLength(string contentRange)
	{
		Regex regex = new Regex("bytes (?<start>\\d+)-(?<end>\\d+)/(?<length>\\d+)");
		Match match = regex.Match(contentRange);
		if (match.Success)
		{
			long num = long.Parse(match.Result("${start}"));
			long num2 = long.Parse(match.Result("${end}"));
			return num2 - num;
		}
		return 0L;
	}
}
}
