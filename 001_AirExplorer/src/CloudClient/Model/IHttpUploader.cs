/*
 * Streams an input stream into an HTTP request body one chunk at a time, then reads the server's
 * reply and raises the completion event. m_ContinueUpload starts the first write, and each write's
 * callback, m_UploadDataEnd, counts the bytes, throttles, reports progress and starts the next
 * write from m_GetMoreData until it returns 0; then m_FinishUpload closes the request stream and
 * hands the reply to m_ProcessResponse. Each write gets a wait that aborts the request if the
 * write is not done within TIMEOUT. Failures go through m_AsyncError, which closes the streams and
 * raises completion with the exception. m_HTTPRequest and m_UploadStream are not assigned here, so
 * they must be set before m_ContinueUpload is called.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Net;
using CloudClient.Export;
using System.ComponentModel;
using System.Threading;

namespace CloudClient.Model
{
    public abstract class IHttpUploader : IUploader
    {
        /// <summary>
        /// Milliseconds, so 160 s, that one chunk write may take before the request is aborted.
        /// </summary>
        protected const int TIMEOUT = 160000;

        protected HttpWebRequest m_HTTPRequest;
        protected Stream m_UploadStream;
        protected string m_CompleteFilePath;

        protected long m_startPont;
        protected byte[] m_SendBuffer;
        /// <summary>
        /// Size of the write in flight; it is added to the counters only after EndWrite succeeds.
        /// </summary>
        protected int m_WrittePending;
        /// <summary>
        /// Both counters grow by the same amount here and go into the progress args as the total
        /// and session byte counts.
        /// </summary>
        protected long m_TotalWritten;
        protected long m_SessionReceived;
        /// <summary>
        /// Set by Cancel before it aborts; m_AsyncError reports it in the completion args and then
        /// clears it.
        /// </summary>
        protected bool m_Cancelled;

        public IHttpUploader(Stream inputStream, string name, long size, DateTime modified, DateTime created, string parentId = "") : base(inputStream, name, size, modified, created, parentId)
        {
        }

        protected override void OnUploadFileCompleted(AsyncCompletedEventArgs e)
        {
            base.OnUploadFileCompleted(e);
        }

        protected override void OnUploadProgressChanged(object sender, TransferProgressChangedEventArgs e)
        {
            base.OnUploadProgressChanged(sender, e);
        }

        /// <summary>
        /// Throws at once when cancelled instead of going through m_AsyncError. With empty input
        /// the first Read returns 0, a zero-length write starts, its callback adds 0 and gets 0
        /// from m_GetMoreData, and m_FinishUpload runs.
        /// </summary>
        protected void m_ContinueUpload()
        {
            if (m_Cancelled)
            {
                throw new Exception("Cancelled");
            }

            // Later chunks reuse this buffer, which works because the next Read happens only after
            // EndWrite has finished with it.
            m_SendBuffer = new byte[IHttpUploader.BUFFERSIZE];
            m_WrittePending = m_InputStream.Read(m_SendBuffer, 0, IHttpUploader.BUFFERSIZE);

            IAsyncResult asy = m_UploadStream.BeginWrite(m_SendBuffer, 0, m_WrittePending, new AsyncCallback(m_UploadDataEnd), null);

            // executeOnlyOnce is true, so the callback fires once: when the write completes, or
            // with timedOut set after TIMEOUT.
            ThreadPool.RegisterWaitForSingleObject(asy.AsyncWaitHandle, new WaitOrTimerCallback(m_TimeOutCallBack), m_HTTPRequest, IHttpUploader.TIMEOUT, true);
        }

        /// <summary>
        /// Overrides must fill m_SendBuffer, since the caller writes from it; returning 0 ends the
        /// upload.
        /// </summary>
        protected virtual int m_GetMoreData()
        {
            return m_InputStream.Read(m_SendBuffer, 0, IHttpUploader.BUFFERSIZE);
        }

        /// <summary>
        /// Runs on the thread that completes each write. For input 2.5 times BUFFERSIZE long, the
        /// reads give BUFFERSIZE, BUFFERSIZE, half of it, then 0, so three writes run before
        /// m_FinishUpload.
        /// </summary>
        void m_UploadDataEnd(IAsyncResult result)
        {
            try
            {
                m_UploadStream.EndWrite(result);

                m_TotalWritten += m_WrittePending;
                m_SessionReceived += m_WrittePending;
                ThrottleSpeed(m_WrittePending);

                OnUploadProgressChanged(this, new TransferProgressChangedEventArgs(m_TotalWritten, m_Size, m_SessionReceived));

                int leido = m_GetMoreData();
                if (leido > 0)
                {
                    m_WrittePending = leido;

                    IAsyncResult asy = m_UploadStream.BeginWrite(m_SendBuffer, 0, leido, new AsyncCallback(m_UploadDataEnd), null);

                    ThreadPool.RegisterWaitForSingleObject(asy.AsyncWaitHandle, new WaitOrTimerCallback(m_TimeOutCallBack), m_HTTPRequest, IHttpUploader.TIMEOUT, true);

                }
                else
                {
                    m_FinishUpload(); ;
                }
            }
            catch (Exception ex)
            {
                // This includes EndWrite failing after a timeout or Cancel has aborted the
                // request.
                m_AsyncError(ex);
            }
        }

        /// <summary>
        /// The request stream is closed first so the body is complete before GetResponse sends it.
        /// </summary>
        protected virtual void m_FinishUpload()
        {
            try
            {
                WebResponse r = null;
                m_UploadStream.Close();

                try
                {
                    r = m_HTTPRequest.GetResponse();
                }
                catch (WebException e)
                {
                    // The error body goes to m_ProcessErrorResponse before the rethrow, which the
                    // outer catch sends to m_AsyncError.
                    if (e.Response != null)
                    {
                        using (Stream responseStream = e.Response.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(responseStream))
                            {
                                string rtn = reader.ReadToEnd();
                                m_ProcessErrorResponse(rtn, e.Response);
                                Console.WriteLine(rtn);
                            }
                        }
                    }

                    throw;
                }

                Stream data = r.GetResponseStream();
                StreamReader reader1 = new StreamReader(data);
                string resp = reader1.ReadToEnd();
                // A reply that GetResponse accepted can still fail here; the streams are closed
                // before that error is thrown.
                bool succed = m_ProcessResponse(resp);

                r.Close();
                reader1.Close();
                data.Close();
                m_InputStream.Close();

                if (!succed)
                {
                    throw new Exception("Server Response error");
                }
            }
            catch (Exception ex)
            {
                m_AsyncError(ex);
                // Returning skips the success event, so completion is raised only once.
                return;
            }

            OnUploadFileCompleted((new AsyncCompletedEventArgs(null, false, this)));
        }

        /// <summary>
        /// The default accepts any reply; overrides parse it and return false to fail the upload.
        /// </summary>
        protected virtual bool m_ProcessResponse(string responseString)
        {

            return true;
        }

        /// <summary>
        /// Forwards to the one-argument form, so a subclass may override either one.
        /// </summary>
        protected virtual void m_ProcessErrorResponse(string responseString, WebResponse response)
        {
            m_ProcessErrorResponse(responseString);
        }

        /// <summary>
        /// The form of m_ProcessErrorResponse that some uploaders override: the error body alone.
        /// </summary>
        protected virtual void m_ProcessErrorResponse(string responseString)
        {
        }

        /// <summary>
        /// Being static, it reaches the request only through state. When timedOut is false the
        /// write has finished and nothing is done.
        /// </summary>
        private static void m_TimeOutCallBack(Object state, Boolean timedOut)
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
                    catch { }
                }
            }
        }

        /// <summary>
        /// Cleanup sits in a try so a failing Close or Abort cannot stop the completion event. The
        /// flag is cleared after reporting, so a later m_ContinueUpload is not refused.
        /// </summary>
        protected virtual void m_AsyncError(Exception e)
        {
            try
            {
                if (m_UploadStream != null)
                {
                    m_UploadStream.Close();
                    m_UploadStream = null;
                }

                if (m_HTTPRequest != null)
                {
                    m_HTTPRequest.Abort();
                }
                if (m_InputStream != null)
                {
                    m_InputStream.Close();
                }
            }
            catch { }

            // Launch en completed
            OnUploadFileCompleted(new AsyncCompletedEventArgs(e, m_Cancelled, this));

            m_Cancelled = false;
        }

        /// <summary>
        /// Marks cancellation only when a request exists; the abort fails the pending write, which
        /// reaches m_AsyncError with Cancelled true. Every exception is swallowed except the three
        /// fatal ones.
        /// </summary>
        public override void Cancel()
        {
            try
            {
                if (m_HTTPRequest != null)
                {
                    m_Cancelled = true;
                    m_HTTPRequest.Abort();
                }
            }
            catch (Exception ex)
            {
                if (ex is System.OutOfMemoryException || ex is System.StackOverflowException || ex is System.Threading.ThreadAbortException) { throw; }
            }
        }
    }
}
