/*
 * Streams an HTTP response body to a caller's stream or to a ".part" file through a chain of
 * asynchronous 4096-byte reads. Each read is watched by a thread-pool wait that aborts the request
 * if it stalls for 160000 ms. ResumeDownload continues a part file at a byte offset when the
 * server answers 206, and renames it to the target path once the body ends. OnRead re-arms itself
 * until a zero-length read, then calls OnDownloadFinished. Exceptions go to OnFailed unless the
 * byte counts show the body was already complete. Success and failure both end in Completed, which
 * carries the error and cancel flag on failure.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace FileDownload.Resumable
{
    internal class ResumableDownloader
    {
        /// <summary>
        /// Milliseconds to sleep on the callback thread before each chunk is taken from the
        /// response. A value of 0 or below skips the sleep, and any positive value slows the
        /// transfer.
        /// </summary>
        public double Delay
        {
            get { return delay; }
            set { delay = value; }
        }
        private HttpWebResponse response;
        private HttpWebRequest request;
        private String partFilePath;
        private String filePath;
        /// <summary>
        /// Expected total size used in progress reports. After a 206 resume it includes the bytes
        /// already on disk. It can stay 0 or -1 when the server gives neither Content-Length nor a
        /// parsable Content-Range.
        /// </summary>
        private long totalBytes;
        /// <summary>
        /// Bytes of the file accounted for so far, starting at the resume offset on a 206 reply.
        /// sessionBytes counts only what this response delivered.
        /// </summary>
        private long bytesReceived;
        private long resumeOffset;
        private Stream outputStream;
        private Stream responseStream;
        private byte[] buffer;
        private long sessionBytes;
        private bool cancelled;
        /// <summary>
        /// True only after ResumeDownload. It decides whether finishing renames the part file and
        /// whether failure closes the output stream.
        /// </summary>
        private bool writesToFile;
        private double delay;
        private AsyncCompletedEventHandler completed;
        private CloudClient.Export.TransferProgressChangedEventHandler progressChanged;
        /// <summary>
        /// Lock-free subscription: the delegate is combined from a snapshot and stored with
        /// CompareExchange. The loop retries if another thread replaced the field in between, so
        /// concurrent add and remove calls lose no handler. ProgressChanged uses the same loop.
        /// </summary>
        public event AsyncCompletedEventHandler Completed
        {
            add { AsyncCompletedEventHandler current, original; current = completed; do { original = current; AsyncCompletedEventHandler combined = (AsyncCompletedEventHandler)Delegate.Combine (original, value); current = System.Threading.Interlocked.CompareExchange<AsyncCompletedEventHandler>( ref completed, combined, original); } while (current != original); }

            remove { AsyncCompletedEventHandler current, original; current = completed; do { original = current; AsyncCompletedEventHandler combined = (AsyncCompletedEventHandler)Delegate.Remove (original, value); current = System.Threading.Interlocked.CompareExchange<AsyncCompletedEventHandler>( ref completed, combined, original); } while (current != original);}
        }
        public event CloudClient.Export.TransferProgressChangedEventHandler ProgressChanged
        {
            add { CloudClient.Export.TransferProgressChangedEventHandler current, original; current = progressChanged; do { original = current; CloudClient.Export.TransferProgressChangedEventHandler combined = (CloudClient.Export.TransferProgressChangedEventHandler)Delegate.Combine (original, value); current = System.Threading.Interlocked.CompareExchange<CloudClient.Export.TransferProgressChangedEventHandler>( ref progressChanged, combined, original); } while (current != original); }

            remove { CloudClient.Export.TransferProgressChangedEventHandler current, original; current = progressChanged; do { original = current; CloudClient.Export.TransferProgressChangedEventHandler combined = (CloudClient.Export.TransferProgressChangedEventHandler)Delegate.Remove (original, value); current = System.Threading.Interlocked.CompareExchange<CloudClient.Export.TransferProgressChangedEventHandler>( ref progressChanged, combined, original); } while (current != original);}
        }
        public ResumableDownloader ()
        {
            Initialization.StartupHelper.EnsureInitialized();
        }
        /// <summary>
        /// Reads the response into a stream that the caller supplies and keeps owning. That stream
        /// is not closed here on success or on failure. Counters start at zero, and the total comes
        /// from Content-Length or, failing that, from Content-Range.
        /// </summary>
        public void StartDownload (HttpWebRequest request, HttpWebResponse response, Stream stream)
        {
            this.response = response;
            this.request = request;
            this.buffer = new byte[4096];
            this.bytesReceived = 0;
            this.sessionBytes = 0;
            this.cancelled = false;
            this.resumeOffset = 0;
            this.writesToFile = false;
            this.totalBytes = this.response.ContentLength;
            if (this.totalBytes <= 0)
            {
                String contentRange = this.response.Headers[HttpResponseHeader.ContentRange];
                if (contentRange != null && contentRange.Length > 0)
                {
                    this.totalBytes = this.GetRangeLength (contentRange);
                }
            }
            this.outputStream = stream;
            this.responseStream = this.response.GetResponseStream();
            // BeginRead starts the first chunk. Its wait handle is registered once with a 160000
            // ms timeout so that OnTimeout can abort the request, which fails the pending read and
            // routes the transfer to OnFailed.
            System.Threading.ThreadPool.RegisterWaitForSingleObject(this.responseStream.BeginRead (this.buffer, 0, this.buffer.Length, new System.AsyncCallback (this.OnRead), null).AsyncWaitHandle, new System.Threading.WaitOrTimerCallback(OnTimeout), this.request, 160000, true);
        }
        /// <summary>
        /// Writes the body into path + ".part" and renames it to path when done. offset is where
        /// the server's range starts. It counts only when the reply is 206 Partial Content;
        /// otherwise the part file is recreated and filled from byte 0.
        /// </summary>
        public void ResumeDownload (HttpWebRequest request, HttpWebResponse response, String path, long offset)
        {
            this.response = response;
            this.request = request;
            this.filePath = path;
            this.partFilePath = path + ".part";
            this.buffer = new byte[4096];
            this.bytesReceived = 0;
            this.sessionBytes = 0;
            this.cancelled = false;
            this.resumeOffset = offset;
            this.writesToFile = true;
            bool partial = false;
            if (this.response.StatusCode == HttpStatusCode.PartialContent)
            {
                partial = true;
                this.bytesReceived += this.resumeOffset;
            }
            this.totalBytes = this.response.ContentLength;
            if (this.totalBytes <= 0)
            {
                String contentRange = this.response.Headers[HttpResponseHeader.ContentRange];
                if (contentRange != null && contentRange.Length > 0)
                {
                    this.totalBytes = this.GetRangeLength (contentRange);
                }
            }
            else if (this.resumeOffset > 0 && partial)
            {
                // Content-Length of a 206 reply covers only the remaining range, so the offset is
                // added to get the full size. For example, offset 1,000,000 plus Content-Length
                // 500,000 reports 1,500,000.
                this.totalBytes += this.resumeOffset;
            }
            String directory = Path.GetDirectoryName (this.partFilePath);
            if (!Directory.Exists (directory))
            {
                Directory.CreateDirectory (directory);
            }
            // A leftover ".segments" file beside the part file is deleted. A failed delete is
            // ignored and the download goes on.
            if (File.Exists (this.partFilePath + ".segments"))
            {
                try
                {
                    File.Delete (this.partFilePath + ".segments");
                }
                catch
                {
                }
            }
            if (partial && this.resumeOffset > 0 && !File.Exists (this.partFilePath))
            {
                // A ranged body cannot be written without the bytes before the offset.
                this.OnFailed (new IOException ("The part file to resume from does not exist."));
                return;
            }
            if (partial && File.Exists (this.partFilePath))
            {
                // FileMode.Open keeps the bytes already downloaded. Writing starts at the offset,
                // and anything past it is cut off, so stale data from a longer earlier attempt
                // cannot trail the new bytes.
                this.outputStream = new FileStream (this.partFilePath, FileMode.Open, FileAccess.Write, FileShare.Read);
                this.outputStream.Seek (this.resumeOffset, SeekOrigin.Begin);
                if (this.outputStream.Length > this.resumeOffset)
                {
                    this.outputStream.SetLength (this.resumeOffset);
                }
            }
            else
            {
                // Any reply other than 206, or a 206 at offset 0 with no part file, starts over:
                // FileMode.Create creates the part file or truncates it.
                this.outputStream = new FileStream (this.partFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            }
            this.responseStream = this.response.GetResponseStream();
            System.Threading.ThreadPool.RegisterWaitForSingleObject(this.responseStream.BeginRead (this.buffer, 0, this.buffer.Length, new System.AsyncCallback (this.OnRead), null).AsyncWaitHandle, new System.Threading.WaitOrTimerCallback(OnTimeout), this.request, 160000, true);
        }
        /// <summary>
        /// Completion callback for one chunk. It optionally sleeps for Delay, ends the read, and
        /// writes and counts the bytes. It then reports progress and either starts the next read
        /// or, on a zero-length read, closes the response and finishes.
        /// </summary>
        private void OnRead (IAsyncResult result)
        {
            try
            {
                if (Delay > 0)
                {
                    Thread.Sleep (TimeSpan.FromMilliseconds (Delay));
                }
                int read = this.responseStream.EndRead (result);
                // The chunk is written before it is counted, so a failed write is never taken for
                // a complete download.
                this.outputStream.Write (this.buffer, 0, read);
                this.bytesReceived += read;
                this.sessionBytes += read;
                // Progress is raised for every read, including the final zero-length one, with the
                // cumulative, total and session counts.
                if (this.progressChanged != null)
                {
                    this.progressChanged (this, new CloudClient.Export.TransferProgressChangedEventArgs (this.bytesReceived, this.totalBytes, this.sessionBytes));
                }
                if (read > 0)
                {
                    System.Threading.ThreadPool.RegisterWaitForSingleObject(this.responseStream.BeginRead (this.buffer, 0, this.buffer.Length, new System.AsyncCallback (this.OnRead), null).AsyncWaitHandle, new System.Threading.WaitOrTimerCallback(OnTimeout), this.request, 160000, true);
                }
                else
                {
                    this.response.Close();
                    this.responseStream.Close();
                    this.responseStream = null;
                    this.OnDownloadFinished ();
                }
            }
            catch (System.Exception ex)
            {
                // An exception after Cancel goes straight to OnFailed. Otherwise the transfer may
                // still count as complete: if the total in Content-Range equals bytesReceived, or
                // this session received exactly Content-Length bytes, the error is dropped and the
                // download finishes normally.
                if (this.cancelled == false)
                {
                    try
                    {
                        String contentRange = this.response.Headers[HttpResponseHeader.ContentRange];
                        long length = -1;
                        if (contentRange != null && contentRange.Length > 0)
                        {
                            // The header is passed to PathHelper.NHLMrhkpgJ with a pattern that
                            // captures the digits after the slash. A non-empty result is parsed as
                            // a length. Any exception during this check sends the original error
                            // to OnFailed.
                            contentRange = PathHelper.NHLMrhkpgJ (contentRange, "bytes .*/(\\d+)", "${1}");
                            if (contentRange.Length > 0)
                            {
                                length = Int64.Parse (contentRange);
                            }
                        }
                        if (length == this.bytesReceived || this.sessionBytes == this.response.ContentLength)
                        {
                            this.OnDownloadFinished ();
                            return;
                        }
                    }
                    catch
                    {
                        this.OnFailed (ex);
                        return;
                    }
                }
                this.OnFailed (ex);
            }
        }
        /// <summary>
        /// For a part file, the stream is closed so the file is no longer held open when it is
        /// moved. An existing file at the target path is deleted first because File.Move does not
        /// overwrite. Completed then reports success with no error.
        /// </summary>
        private void OnDownloadFinished ()
        {
            if (this.writesToFile)
            {
                this.outputStream.Close();
                this.outputStream = null;
                if (File.Exists (this.filePath))
                {
                    File.Delete (this.filePath);
                }
                File.Move (this.partFilePath, this.filePath);
            }
            if (this.completed != null)
            {
                this.completed (this, new AsyncCompletedEventArgs (null, false, this));
            }
        }
        /// <summary>
        /// Callback for a registered wait. It acts only when the wait timed out, aborting the
        /// request passed as state and ignoring any error from Abort. A wait that completed in time
        /// does nothing.
        /// </summary>
        private static void OnTimeout (object state, bool timedOut)
        {
            if (timedOut)
            {
                HttpWebRequest request = state as HttpWebRequest;
                if (request != null)
                {
                    try
                    {
                        request.Abort();
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Closes the response stream, aborts the request and closes the response, ignoring errors
        /// from these. The output stream is closed only when it is the part file, so a caller's
        /// stream from StartDownload stays open. Completed carries the error and whether Cancel
        /// caused it, and the flag is then reset for a later run.
        /// </summary>
        private void OnFailed (System.Exception error)
        {
            try
            {
                if (this.responseStream != null)
                {
                    this.responseStream.Close();
                    this.responseStream = null;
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
            if (this.outputStream != null && this.writesToFile)
            {
                try
                {
                    this.outputStream.Close();
                }
                catch
                {
                }
            }
            if (this.completed != null)
            {
                this.completed (this, new AsyncCompletedEventArgs (error, this.cancelled, this));
            }
            this.cancelled = false;
        }
        /// <summary>
        /// Marks the transfer as cancelled before aborting. The read that fails because of the
        /// abort is then reported as cancelled instead of being checked for completion. Errors from
        /// Abort are swallowed except out-of-memory, stack-overflow and thread-abort exceptions.
        /// </summary>
        public void Cancel ()
        {
            try
            {
                if (this.request != null)
                {
                    this.cancelled = true;
                    this.request.Abort();
                }
            }
            catch (System.Exception ex)
            {
                if (ex is System.OutOfMemoryException || ex is System.StackOverflowException || ex is System.Threading.ThreadAbortException)
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Parses a Content-Range value such as "bytes 100-199/1000" and returns end minus start,
        /// which is 99 here. A value that does not match the pattern yields 0.
        /// </summary>
        private long GetRangeLength (String contentRange)
        {
            Regex regex = new Regex ("bytes (?<start>\\d+)-(?<end>\\d+)/(?<length>\\d+)");
            Match match = regex.Match (contentRange);
            if (match.Success)
            {
                long start = long.Parse (match.Result ("${start}"));
                return long.Parse (match.Result ("${end}")) - start;
            }
            return 0;
        }
    }
}
