using System;
using CloudClient.Model;
using CloudClient.Export;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Net.FtpClient;

namespace CloudFTP
{
    public class CloudUploaderFTP : IUploader
    {
        /// <summary>
        /// TIMEOUT is in milliseconds (160000 = 160 s) and serves as both the read timeout of the
        /// remote stream and the per-write wait. BUFFERSIZE is the most bytes read and written per
        /// chunk.
        /// </summary>
        protected const int TIMEOUT = 160000;
        protected const int BUFFERSIZE = 40960;
        protected Stream m_UploadStream;
        protected string m_CompleteFilePath;

        protected long m_startPont;
        /// <summary>
        /// m_SendBuffer is refilled for every chunk. m_WrittePending holds the byte count of the
        /// write in flight, which is added to the totals only once EndWrite confirms it.
        /// </summary>
        protected byte[] m_SendBuffer;
        protected int m_WrittePending;
        protected long m_TotalWritten;
        protected long m_SessionReceived;
        /// <summary>
        /// Set by Cancel, checked before the first read, at the start of each write callback and
        /// after the final close; cleared by m_AsyncError.
        /// </summary>
        protected bool m_Cancelled;
        ICloudFolder m_Parent;

        /// <summary>
        /// The parent's CloudProvider must be a CloudProviderFTP, since every remote call goes
        /// through its GetFtpClient.
        /// </summary>
        public CloudUploaderFTP(ICloudFolder parent, Stream inputStream, string file, long size, DateTime creationTime, DateTime updatedTime)
            : base(inputStream, file, size, creationTime, updatedTime, "")
        {
            m_Parent = parent;
        }


        /// <summary>
        /// Returns true once the first write has started, not when the upload ends; completion and
        /// errors arrive later through OnUploadFileCompleted. For folder Id "/docs" and file
        /// "a.txt" the remote path is "/docs/a.txt". A failed open or read, or a Cancel made before
        /// the start, returns false.
        /// </summary>
        public override bool StartUpload()
        {
            try
            {
                // Open write
                m_UploadStream = (this.m_Parent.CloudProvider as CloudProviderFTP).GetFtpClient().OpenWrite(m_Parent.Id + "/" + m_Filename, FtpDataType.Binary);
                // The server answers the upload once it has read all that was sent: wait for it as long as for a write.
                m_UploadStream.ReadTimeout = TIMEOUT;

                m_ContinueUpload();
                return true;
            }
            catch (Exception e)
            {
                // The server's refusal or the failed connection, for the task's log line.
                State = e.Message;
                return false;
            }
        }

        protected override void OnUploadFileCompleted(AsyncCompletedEventArgs e)
        {
            base.OnUploadFileCompleted(e);
        }

        protected override void OnUploadProgressChanged(object sender, TransferProgressChangedEventArgs e)
        {
            base.OnUploadProgressChanged(sender, e);
        }

        // new chunk acquired and sent
        protected void m_ContinueUpload()
        {
            // Checked before anything is read, so a Cancel issued before StartUpload makes the
            // start fail.
            if (this.m_Cancelled)
            {
                throw new Exception("Upload cancelled");
            }

            // Allocated once here; m_GetMoreData refills this same array for every later chunk.
            this.m_SendBuffer = new byte[BUFFERSIZE];

            // An empty input gives 0 here and a zero-byte first write. Its callback then reads 0
            // again and finishes, leaving an empty remote file.
            m_WrittePending = m_InputStream.Read(m_SendBuffer, 0, BUFFERSIZE);
            IAsyncResult ia = m_UploadStream.BeginWrite(m_SendBuffer, 0, m_WrittePending, new AsyncCallback(m_SendNextChunk), null);

            // The wait fires either when the write completes or after TIMEOUT. Only the timed-out
            // case closes the stream, and executeOnlyOnce limits it to one firing per write.
            ThreadPool.RegisterWaitForSingleObject(ia.AsyncWaitHandle, new WaitOrTimerCallback(m_TimeoutCallback), m_UploadStream, TIMEOUT, true);
        }

        /// <summary>
        /// Returns up to BUFFERSIZE bytes in m_SendBuffer; m_SendNextChunk takes a result of 0 as
        /// the end of input.
        /// </summary>
        protected virtual int m_GetMoreData()
        {
            return m_InputStream.Read(m_SendBuffer, 0, BUFFERSIZE);
        }
        // copy complete file contents to request stream. when it is done - just close request stream - nothing more in this case
        private void m_SendNextChunk(IAsyncResult result)
        {
            // Runs for each completed write, and any exception in reading, writing or finishing is
            // passed to m_AsyncError.
            try
            {
                if (this.m_Cancelled)
                {
                    Cancel_Upload();
                    return;
                }

                // WaitTime pauses each callback, in milliseconds; with WaitTime 50 and 100 chunks
                // the upload takes at least 5 seconds longer.
                if (this.WaitTime > 0)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(this.WaitTime));
                }

                // Counters change only after EndWrite, so only confirmed bytes are counted. With
                // full reads, a 100000-byte file goes out as 40960, 40960 and 18080 bytes, and
                // m_TotalWritten reaches 100000 before the next read returns 0.
                m_UploadStream.EndWrite(result);

                // Add processed data to the upload lenght
                m_TotalWritten += m_WrittePending;
                m_SessionReceived += m_WrittePending;
                ThrottleSpeed(m_WrittePending);
                this.OnUploadProgressChanged(this, new TransferProgressChangedEventArgs(m_TotalWritten, m_Size, m_SessionReceived));

                int i = m_GetMoreData();
                if (i > 0)
                {
                    m_WrittePending = i;
                    IAsyncResult ia = m_UploadStream.BeginWrite(m_SendBuffer, 0, i, new AsyncCallback(m_SendNextChunk), null);
                    ThreadPool.RegisterWaitForSingleObject(ia.AsyncWaitHandle, new WaitOrTimerCallback(m_TimeoutCallback), m_UploadStream, TIMEOUT, true);
                }
                else
                {
                    m_FinishUpload();
                }
            }
            catch (Exception ex)
            {
                m_AsyncError(ex);
            }
        }

        /// <summary>
        /// m_UploadStream is set to null only after the cancel check, which lets Cancel_Upload
        /// still find it and delete the remote file.
        /// </summary>
        protected virtual void m_FinishUpload()
        {
            try
            {
                m_UploadStream.Close();
                m_InputStream.Close();
                // A Cancel while the server's reply was awaited: the file it took goes.
                if (m_Cancelled)
                {
                    Cancel_Upload();
                    return;
                }
                m_UploadStream = null;

                // Try to set update time
                if ((m_Parent.CloudProvider as CloudProviderFTP).GetFtpClient().HasFeature(FtpCapability.MFMT))
                {
                    // A failure to set the time is ignored, and the upload is still reported
                    // complete.
                    try
                    {
                        (m_Parent.CloudProvider as CloudProviderFTP).GetFtpClient().Execute("MFMT {0} {1}", m_UpdatedTime.ToString("yyyyMMddHHmmss"), m_Parent.Id + "/" + m_Filename);
                    }
                    catch
                    {

                    }
                }
            }
            catch (Exception e)
            {
                // Something bad happen, try to fallback to close the stream and
                m_AsyncError(e);
                return;
            }

            // Reached only on the success path; the error and cancel paths report through
            // m_AsyncError or Cancel_Upload and return early.
            OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
        }

        /// <summary>
        /// Static and given the stream as state, so it closes the stream that was current when the
        /// write began. A failure in closing is ignored.
        /// </summary>
        private static void m_TimeoutCallback(object state, bool timedOut)
        {
            if (timedOut)
            {
                Stream stream = state as Stream;
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Closes both streams, ignoring close failures, then reports completion with the exception
        /// and the cancel flag, and clears the flag.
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
                if (m_InputStream != null)
                {
                    m_InputStream.Close();
                }
            }
            catch
            { }

            this.OnUploadFileCompleted(new AsyncCompletedEventArgs(e, this.m_Cancelled, this));
            this.m_Cancelled = false;
        }

        /// <summary>
        /// The partial remote file is deleted only when a remote stream is still open. Failures
        /// other than the rethrown ones, such as a failed delete, are ignored before completion is
        /// reported with the cancel flag.
        /// </summary>
        private void Cancel_Upload()
        {
            try
            {
                if (this.m_UploadStream != null)
                {
                    this.m_Cancelled = true;
                    this.m_UploadStream.Close();
                    this.m_UploadStream = null;

                    (this.m_Parent.CloudProvider as CloudProviderFTP).GetFtpClient().DeleteFile(m_Parent.Id + "/" + m_Filename);
                }
            }
            catch (Exception ex)
            {
                // Rethrow async thread and out of memory exceptions
                if (ex is OutOfMemoryException || ex is StackOverflowException || ex is System.Threading.ThreadAbortException)
                    throw;
            }
            this.OnUploadFileCompleted(new AsyncCompletedEventArgs(null, this.m_Cancelled, this));
        }

        /// <summary>
        /// The upload stops at the next write callback, or after the final close if the last chunk
        /// was already sent.
        /// </summary>
        public override void Cancel()
        {
            m_Cancelled = true;
        }
    }
}
