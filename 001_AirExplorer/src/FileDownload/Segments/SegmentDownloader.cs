/*
 * Downloads one inclusive byte range of a file into a FileStream that other holders may also write
 * to. Start either reads a response it was handed, or builds a fresh request that copies the
 * original's method, headers and cookies and asks for the range from the current position to the
 * end. It then chains asynchronous 4096-byte reads, each watched by a thread-pool timeout that
 * aborts the request. Chunks are written at their absolute offset under a lock on the stream and
 * clipped at the end position. The outcome lands in State and Error and is announced through
 * Completed.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;

using CloudClient;

namespace FileDownload.Segments
{
    internal class SegmentDownloader
    {
        public long StartPosition
        {
            get { return this.startPosition; }
        }
        public long EndPosition
        {
            get { return this.endPosition; }
        }
        /// <summary>
        /// Bytes of this range now on disk, counted from the range start. This includes bytes from
        /// earlier runs when the constructor's position lies past startPosition.
        /// </summary>
        public long Downloaded
        {
            get { return this.position - this.startPosition; }
        }
        public long Position
        {
            get { return this.position; }
        }
        /// <summary>
        /// Counts only bytes written by this object, unlike Downloaded, which also counts bytes
        /// already present when the object was created.
        /// </summary>
        public long BytesWritten
        {
            get { return this.bytesWritten; }
        }
        private long startPosition;
        /// <summary>
        /// Last byte of the range, inclusive: the clip in OnRead writes up to and including this
        /// offset.
        /// </summary>
        private long endPosition;
        private long bytesWritten;
        private HttpWebRequest request;
        private HttpWebResponse response;
        private Stream responseStream;
        /// <summary>
        /// Absolute file offset of the next byte to write. It advances as chunks are written and
        /// can be moved back to startPosition after a short, failed read.
        /// </summary>
        private long position;
        private byte[] buffer;
        private FileStream fileStream;
        private bool cancelled;
        private Dictionary<string,string> headers;
        /// <summary>
        /// Outcome of the last run. It starts at Idle and becomes Success, Failed, or Paused after
        /// Cancel.
        /// </summary>
        public SegmentState State;
        public Exception Error;
        private CloudClient.Export.TransferProgressChangedEventHandler progressChanged;
        private AsyncCompletedEventHandler completed;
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
        /// <summary>
        /// Adds the Range header. Below int.MaxValue the int overloads of AddRange are used. Larger
        /// offsets are written through the non-public WebHeaderCollection.AddWithoutValidate found
        /// by reflection, because Range cannot be set through the header indexer. A to of 0 or less
        /// asks for everything from from onward; for example, from 3000000000 gives
        /// "bytes=3000000000-".
        /// </summary>
        private void SetRange (HttpWebRequest target, long from, long to)
        {
            if (from < 2147483647L && to < 2147483647L)
            {
                if (to <= 0)
                {
                    target.AddRange ((int)from);
                }
                else
                {
                    target.AddRange ((int)from, (int)to);
                }
            }
            else
            {
                System.Reflection.MethodInfo addMethod = typeof(WebHeaderCollection).GetMethod ("AddWithoutValidate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                String name = "Range";
                String rangeValue;
                if (to <= 0)
                {
                    rangeValue = String.Format ("bytes={0}-", from);
                }
                else
                {
                    rangeValue = String.Format ("bytes={0}-{1}", from, to);
                }
                addMethod.Invoke (target.Headers, new Object[] { name, rangeValue });
            }
        }
        /// <summary>
        /// position may already lie past startPosition, which resumes a partly written range. A
        /// non-null response is read directly by Start; otherwise request serves as the template
        /// for a new ranged request, with headers adding extra request headers.
        /// </summary>
        public SegmentDownloader (long startPosition, long endPosition, long position, HttpWebRequest request, HttpWebResponse response, FileStream fileStream, Dictionary<string,string> headers)
        {
            Initialization.StartupHelper.EnsureInitialized();
            this.State = SegmentState.Idle;
            this.cancelled = false;
            this.endPosition = endPosition;
            this.startPosition = startPosition;
            this.position = position;
            this.fileStream = fileStream;
            this.request = request;
            this.response = response;
            this.bytesWritten = 0;
            this.headers = headers;
        }
        public void Start ()
        {
            // A supplied response is read as is, with no new request and no check of the range.
            if (this.response != null)
            {
                this.BeginReading ();
                return;
            }
            // Nothing is left in the range, so the segment succeeds at once without contacting the
            // server.
            if (this.position > this.endPosition)
            {
                this.State = SegmentState.Success;
                if (this.completed != null)
                {
                    this.completed (this, new AsyncCompletedEventArgs (null, false, null));
                }
                return;
            }
            try
            {
                // An HttpWebRequest cannot be sent twice, so a new one is built from the
                // original's URI, method, keep-alive setting, headers, timeouts and cookies.
                HttpWebRequest original = this.request;
                this.request = (HttpWebRequest)HttpWebRequest.Create (original.RequestUri);
                this.request.Method = original.Method;
                this.request.KeepAlive = original.KeepAlive;
                this.CopyHeaders (original.Headers, this.request);
                if (headers != null)
                {
                    foreach (KeyValuePair<string,string> keyValue in headers)
                    {
                        // Extra headers are added only when the copied ones lack that name, so a
                        // header from the original request wins.
                        if (this.request.Headers[keyValue.Key] == null)
                        {
                            this.request.Headers.Add(keyValue.Key, keyValue.Value);
                        }
                    }
                }
                // The range runs from the current position, not from startPosition, so a retry
                // continues where the previous run stopped.
                this.SetRange (this.request, this.position, this.endPosition);
                request.ReadWriteTimeout = original.ReadWriteTimeout;
                request.Timeout = original.ReadWriteTimeout;
                request.CookieContainer = original.CookieContainer;
                // If no response arrives within request.Timeout ms, OnTimeout aborts the request
                // and EndGetResponse throws into OnFailed.
                System.Threading.ThreadPool.RegisterWaitForSingleObject(this.request.BeginGetResponse (new AsyncCallback (this.OnResponse), null).AsyncWaitHandle, new System.Threading.WaitOrTimerCallback(OnTimeout), this.request, this.request.Timeout, true);
            }
            catch (Exception ex)
            {
                this.OnFailed (ex);
            }
        }
        private void OnResponse (IAsyncResult result)
        {
            try
            {
                this.response = (HttpWebResponse)this.request.EndGetResponse (result);
                this.BeginReading();
            }
            catch (System.Exception ex)
            {
                this.OnFailed (ex);
            }
        }
        /// <summary>
        /// Closes the response stream and response, ignoring errors, and stores the error. State
        /// becomes Paused after Cancel and Failed otherwise, then Completed is raised. position is
        /// left as is, so a later Start asks for the range from there.
        /// </summary>
        private void OnFailed (Exception error)
        {
            try
            {
                if (this.responseStream != null)
                {
                    this.responseStream.Close();
                    this.responseStream = null;
                }
                if (this.response != null)
                {
                    this.response.Close();
                }
            }
            catch
            {
            }
            this.Error = error;
            if (this.cancelled)
            {
                this.State = SegmentState.Paused;
            }
            else
            {
                this.State = SegmentState.Failed;
            }
            if (this.completed != null)
            {
                this.completed (this, new AsyncCompletedEventArgs (error, this.cancelled, this));
            }
        }
        private void BeginReading ()
        {
            try
            {
                this.buffer = new byte[4096];
                this.responseStream = this.response.GetResponseStream();
                // A response whose Content-Type contains "html" is rejected as segment data.
                // Otherwise the first read is started with a request.Timeout wait, while later
                // reads in OnRead use a fixed 160000 ms.
                if (response.Headers[HttpResponseHeader.ContentType] != null && response.Headers[HttpResponseHeader.ContentType].Contains("html"))
                {
                    Exception ex = new Exception("Segment content type error");
                    this.OnFailed(ex);
                }
                else
                {
                    System.Threading.ThreadPool.RegisterWaitForSingleObject(this.responseStream.BeginRead (this.buffer, 0, this.buffer.Length, new System.AsyncCallback (this.OnRead), null).AsyncWaitHandle, new System.Threading.WaitOrTimerCallback(OnTimeout), this.request, this.request.Timeout, true);
                }
            }
            catch (System.Exception ex)
            {
                this.OnFailed (ex);
            }
        }
        /// <summary>
        /// Handles one completed chunk. It writes the clipped bytes at the segment's own position
        /// and reports progress. It then reads again, closes after the range's last byte, or, on a
        /// zero-length read, decides whether the range is complete.
        /// </summary>
        private void OnRead (IAsyncResult result)
        {
            try
            {
                bool finished = false;
                int bytesRead = this.responseStream.EndRead (result);
                if (bytesRead > 0)
                {
                    Throttling.BandwidthLimiter.GetInstance().Consume(bytesRead);
                    // The seek and the write run under a lock on the FileStream, so another thread
                    // using the same stream cannot move its position between them.
                    Monitor.Enter (this.fileStream);
                    try
                    {
                        int bytesToWrite = bytesRead;
                        // Clips at the inclusive end. With endPosition 9999, position 8192 and
                        // 4096 bytes read, 8192 + 4096 > 10000, so only 9999 - 8192 + 1 = 1808
                        // bytes are written and the segment finishes.
                        if (bytesRead + this.position > this.endPosition + 1L)
                        {
                            bytesToWrite = (int)(this.endPosition - this.position) + 1;
                            finished = true;
                        }
                        if (bytesToWrite > 0)
                        {
                            this.fileStream.Seek (this.position, SeekOrigin.Begin);
                            this.fileStream.Write (this.buffer, 0, bytesToWrite);
                            this.position += bytesToWrite;
                            this.bytesWritten += bytesToWrite;
                        }
                    }
                    finally
                    {
                        Monitor.Exit (this.fileStream);
                    }
                    if (this.progressChanged != null)
                    {
                        // Progress reports bytes done in the range, the range size as endPosition
                        // - startPosition, and the bytes written by this object.
                        this.progressChanged (this, new CloudClient.Export.TransferProgressChangedEventArgs (this.position - this.startPosition, this.endPosition - this.startPosition, this.bytesWritten));
                    }
                    if (!finished)
                    {
                        System.Threading.ThreadPool.RegisterWaitForSingleObject(this.responseStream.BeginRead (this.buffer, 0, this.buffer.Length, new System.AsyncCallback (this.OnRead), null).AsyncWaitHandle, new System.Threading.WaitOrTimerCallback(OnTimeout), this.request, 160000, true);
                    }
                    else
                    {
                        // Once the range is full, the connection is closed without reading the
                        // rest of the body.
                        this.response.Close();
                        this.responseStream.Close();
                        this.responseStream = null;
                    }
                }
                else
                {
                    this.response.Close();
                    this.responseStream.Close();
                    this.responseStream = null;
                    // The stream ended before the range was full; bytesRead is 0 here, so the test
                    // is on position alone. Under 50000 bytes past startPosition, the partial data
                    // is dropped by resetting position. For example, start 0 and position 30000
                    // restarts at 0, while position 60000 is kept for the next Start.
                    if (bytesRead + this.position <= this.endPosition)
                    {
                        if (bytesRead + this.position < this.startPosition + 50000L)
                        {
                            this.position = this.startPosition;
                        }
                        Exception incomplete = new Exception("Segment not eneded correcly");
                        this.OnFailed (incomplete);
                        return;
                    }
                    // A zero-length read with position past endPosition means the whole range is
                    // on disk.
                    finished = true;
                }
                if (finished)
                {
                    this.State = SegmentState.Success;
                    if (this.completed != null)
                    {
                        this.completed (this, new AsyncCompletedEventArgs (null, false, null));
                    }
                }
            }
            catch (System.Exception ex)
            {
                // An exception raised after the last byte was written still counts as success; an
                // earlier one fails the segment.
                if (this.position > this.endPosition)
                {
                    this.State = SegmentState.Success;
                    if (this.completed != null)
                    {
                        this.completed (this, new AsyncCompletedEventArgs (null, false, null));
                    }
                }
                else
                {
                    this.OnFailed (ex);
                }
            }
        }
        /// <summary>
        /// Sets cancelled before aborting, so the resulting failure marks the segment Paused
        /// instead of Failed. Only out-of-memory, stack-overflow and thread-abort exceptions
        /// escape.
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
        /// Aborts the request given as state when a registered wait times out. A wait that
        /// completed in time does nothing, and errors from Abort are ignored.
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
        /// Copies headers onto the new request. Accept, Content-Type, Expect, Referer and
        /// User-Agent go through their HttpWebRequest properties, because HttpWebRequest does not
        /// accept them through the Headers indexer. Host and Range are skipped; SetRange sets the
        /// range afterwards.
        /// </summary>
        private void CopyHeaders (WebHeaderCollection source, WebRequest target)
        {
            for (int i = 0; i < source.Count; i++)
            {
                String key = source.GetKey (i);
                String headerValue = source[key];
                if (key == "Accept")
                {
                    ((HttpWebRequest)target).Accept = headerValue;
                }
                else
                {
                    if (key == "Connection")
                    {
                        // Connection values keep-alive and close, in any letter case, map to
                        // KeepAlive because the Connection property rejects those two values.
                        // Other values are assigned to it directly.
                        if (headerValue.ToLower() == "keep-alive")
                        {
                            ((HttpWebRequest)target).KeepAlive = true;
                        }
                        else if (headerValue.ToLower() == "close")
                        {
                            ((HttpWebRequest)target).KeepAlive = false;
                        }
                        else
                        {
                            ((HttpWebRequest)target).Connection = headerValue;
                        }
                    }
                    else if (key == "Content-Type")
                    {
                        ((HttpWebRequest)target).ContentType = headerValue;
                    }
                    else if (key == "Expect")
                    {
                        ((HttpWebRequest)target).Expect = headerValue;
                    }
                    else if (key == "Referer")
                    {
                        ((HttpWebRequest)target).Referer = headerValue;
                    }
                    else if (key == "User-Agent")
                    {
                        ((HttpWebRequest)target).UserAgent = headerValue;
                    }
                    else if (key != "Host" && key != "Range")
                    {
                        ((HttpWebRequest)target).Headers[key] = headerValue;
                    }
                }
            }
        }
    }
}
