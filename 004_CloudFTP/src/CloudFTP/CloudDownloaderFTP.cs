using System;
using System.ComponentModel;
using System.IO;
using System.Net.FtpClient;
using System.Threading;
using CloudClient.Export;
using CloudClient.Model;

namespace CloudFTP
{
    /// <summary>
    /// Background download of one file that resumes from a given offset, reading 4096-byte chunks
    /// and reporting progress, completion or cancellation through the base class.
    /// The plain copy of the part's downloader, under the name its file class calls.
    /// </summary>
    class CloudDownloaderFTP : IDownloader
    {
        protected Stream m_DownloadStream;
        protected byte[] m_ReadBuffer;
        protected long m_TotalReceived;
        protected long m_SessionReceived;
        protected bool m_Cancelled;
        protected long m_TotalSize;
        private ICloudFile m_File;

        public CloudDownloaderFTP(ICloudFile file)
        {
            this.m_File = file;
        }

        /// <summary>
        /// Blocks until the transfer is opened, then returns while the chunk reads continue on the
        /// thread pool.
        /// </summary>
        public override bool StartDownload(Stream outputStream, long startPoint)
        {
            m_StartPoint = startPoint;
            this.m_OutputStream = outputStream;

            FtpClient client = (m_File.CloudProvider as CloudProviderFTP).GetFtpClient();

            IAsyncResult ar = (m_File.CloudProvider as CloudProviderFTP).GetFtpClient().BeginOpenRead(m_File.Id, startPoint, null, client);

            // The open must finish before the read stream can be taken from the async result.
            ar.AsyncWaitHandle.WaitOne();
            OnOpenRead(ar);

            return true;
        }

        private void OnOpenRead(IAsyncResult ar)
        {
            FtpClient client = ar.AsyncState as FtpClient;
            if (client != null)
            {
                m_DownloadStream = client.EndOpenRead(ar);

                // The buffer is reused for every chunk; each chunk is written out before the next
                // read starts, so it is never overwritten while in use.
                m_ReadBuffer = new byte[4096];

                m_TotalReceived = 0;
                m_SessionReceived = 0;
                m_Cancelled = false;

                // Progress counts the bytes already present, so resuming at 1000 of 5000 bytes
                // starts the display at 1000.
                m_TotalReceived += m_StartPoint;

                // Some streams cannot report a length; the file's listed size is used instead when
                // the length is unknown or zero.
                try
                {
                    m_TotalSize = m_DownloadStream.Length;
                }
                catch
                {

                }
                if (m_TotalSize == 0)
                    m_TotalSize = m_File.Size;

                if (m_StartPoint > 0)
                {
                    this.m_OutputStream.Seek(m_StartPoint, SeekOrigin.Begin);
                }
                // Truncating to the resume offset drops any partial data beyond it, so the file is
                // written on from exactly that point.
                if (this.m_OutputStream.Length > m_StartPoint)
                {
                    this.m_OutputStream.SetLength(m_StartPoint);
                }
            }
            else
            {
                throw new InvalidOperationException("The FtpControlConnection object is null!");
            }
            // If a read does not finish within 160 seconds the stream is closed, which makes the
            // pending read end with an error.
            ThreadPool.RegisterWaitForSingleObject(m_DownloadStream.BeginRead(m_ReadBuffer, 0, m_ReadBuffer.Length, OnReadCompleted, null).AsyncWaitHandle, new WaitOrTimerCallback(OnReadTimeout), m_DownloadStream, 160000, true);
        }

        private void OnReadCompleted(IAsyncResult result)
        {
            try
            {
                // Cancellation is only checked between chunks, so a read already in progress
                // finishes first.
                if (m_Cancelled)
                {
                    CancelDownload();
                    return;
                }
                else
                {
                    int transferred = m_DownloadStream.EndRead(result);
                    m_TotalReceived += transferred;

                    m_SessionReceived += transferred;
                    OnDownloadProgressChanged(this, new TransferProgressChangedEventArgs(m_TotalReceived, m_TotalSize, m_SessionReceived));
                    this.m_OutputStream.Write(m_ReadBuffer, 0, transferred);

                    ThrottleSpeed(transferred);

                    // A read of zero bytes marks the end of the stream and the only normal
                    // completion, once the whole file has arrived (else the server cut it off).
                    if (transferred <= 0)
                    {
                        if (m_TotalReceived < m_TotalSize)
                            throw new EndOfStreamException();
                        m_DownloadStream.Close();
                        m_DownloadStream = null;
                        FinishDownload();
                    }
                    else
                    {
                        ThreadPool.RegisterWaitForSingleObject(m_DownloadStream.BeginRead(m_ReadBuffer, 0, m_ReadBuffer.Length, OnReadCompleted, null).AsyncWaitHandle, new WaitOrTimerCallback(OnReadTimeout), m_DownloadStream, 160000, true);
                    }
                }
            }
            catch (Exception x)
            {
                DownloadError(x);
            }
        }

        protected void FinishDownload()
        {
            OnDownloadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
        }

        /// <summary>
        /// The second argument is true only when the wait timed out rather than the read
        /// completing.
        /// </summary>
        private static void OnReadTimeout(object state, bool timedOut)
        {
            Stream stream = (state as Stream);
            if (timedOut)
            {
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

        protected void DownloadError(Exception e)
        {
            try
            {
                if (m_DownloadStream != null)
                {
                    m_DownloadStream.Close();
                    m_DownloadStream = null;
                }
            }
            catch
            {

            }

            // The cancelled flag is passed on before being reset, so a failure caused by
            // cancelling is reported as cancelled.
            OnDownloadFileCompleted(new AsyncCompletedEventArgs(e, m_Cancelled, this));

            m_Cancelled = false;
        }

        public override void Cancel()
        {
            this.m_Cancelled = true;
        }

        private void CancelDownload()
        {
            try
            {
                if (m_DownloadStream != null)
                {
                    m_Cancelled = true;
                    m_DownloadStream.Close();
                    m_DownloadStream = null;
                }
            }
            catch (Exception ex)
            {
                // ignore any exceptions that won't allow the download/upload 
                // to be cancelled gracifully
                if (ex is OutOfMemoryException || ex is StackOverflowException
                    || ex is ThreadAbortException)
                {
                    throw;
                }
            }

            OnDownloadFileCompleted(new AsyncCompletedEventArgs(null, m_Cancelled, this));
        }
    }
}
