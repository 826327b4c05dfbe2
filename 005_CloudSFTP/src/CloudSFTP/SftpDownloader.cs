/*
 * Streams a remote file into a caller's output stream in 4 KB chunks using asynchronous reads on
 * an SFTP file stream. StartDownload opens the stream, positions both streams at the resume point
 * and starts the first read. Each EndRead callback reports progress, writes the chunk and starts
 * the next read until a zero-length read ends the transfer. Every read also registers a
 * thread-pool wait that closes the stream if the read has not finished within 160000 ms. Cancel
 * only sets a flag that the next EndRead acts on, and errors raise completion with the exception.
 */
using System;
using System.Threading;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using System.Security.Permissions;
using System.ComponentModel;
using System.IO;
using CloudClient.Model;
using CloudClient.Export;
using CloudSFTP;


namespace CloudSFTP
{
    /// <summary>
    /// Interface to the actual async download engine.
    /// </summary>
    class SftpDownloader : CloudClient.Model.IDownloader
    {
 

        //////////////vars

        private CloudClient.Model.ICloudFile m_cloudFile;          //file to download
        /// <summary>
        /// Shared between StartDownload, the EndRead callbacks and the cancel and error paths; set
        /// to null once closed, which the cleanup paths check.
        /// </summary>
        private Renci.SshNet.Sftp.SftpFileStream sftpFileStream=null;
        protected byte[] buffer;
        /// <summary>
        /// bytesReceivedTotalLast is the absolute position including the resume point, while
        /// bytesReceived counts only bytes read in this session.
        /// </summary>
        protected long bytesReceivedTotalLast, bytesReceived;
        protected bool m_IsCancelled=false;
        protected long m_totalSize = 0;
        ///////////////
        //	Public members
        //
        public SftpDownloader(CloudClient.Model.ICloudFile cloudFile)
        {
            m_cloudFile = cloudFile;
        }

        public override bool StartDownload(Stream outputStream,long startPoint)
        {
            try
            {
                m_StartPoint = startPoint;
                m_OutputStream = outputStream;

                SftpClient client = (m_cloudFile.CloudProvider as CloudSFTP.CloudProviderSFTP).GetFtpClient();
              

                sftpFileStream = client.OpenRead(m_cloudFile.Id);
                if ( startPoint >0)
                {
                    sftpFileStream.Position = startPoint;
                }


                buffer = new byte[4 * 1024];
                bytesReceivedTotalLast = 0;
                bytesReceived = 0;
                m_IsCancelled = false;
                // Progress is absolute: resuming at 1000 and then reading 4096 bytes gives 5096
                // total and 4096 received.
                bytesReceivedTotalLast += m_StartPoint;


                // If the stream length cannot be read, or is 0, the size stored on the cloud file
                // is used for progress instead.
                try
                {
                    m_totalSize = sftpFileStream.Length;
                }
                catch
                {
                }

                if (m_totalSize == 0)
                    m_totalSize = m_cloudFile.Size;

                if (m_StartPoint > 0)
                {
                    m_OutputStream.Seek(m_StartPoint, SeekOrigin.Begin);

                }

                // Truncating at the start point drops bytes an earlier attempt wrote beyond it, so
                // the resumed data leaves no stale tail.
                if (m_OutputStream.Length > m_StartPoint)
                {
                    //in case of a previous resume
                    m_OutputStream.SetLength(m_StartPoint);
                }

                IAsyncResult result = sftpFileStream.BeginRead(buffer, 0, buffer.Length, (arg) => EndRead(arg), null);
                // The wait fires once; if the read has not completed within 160000 ms, the
                // callback closes the stream passed as state, which makes the pending read fail.
                ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle,(a,b)=>DataArrivalWaitHandleCallback(a,b),sftpFileStream,160000,true);
               

                return true;
            }
            catch
            {
                return false;
            }
        }
        private void EndRead(IAsyncResult asyncResult)

        {
            try
            {
                // Cancellation is checked only here, so it takes effect when the current read
                // finishes.
                if (m_IsCancelled)
                {
                    RealCancelDownloadFile();
                    return;
                }


                if (WaitTime > 0)
                    System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(WaitTime));
         

                int dataRead = sftpFileStream.EndRead(asyncResult);
                bytesReceivedTotalLast += dataRead;
                bytesReceived += dataRead;

                OnDownloadProgressChanged(this, new TransferProgressChangedEventArgs(bytesReceivedTotalLast, m_totalSize, bytesReceived));
         
                // Progress is reported before the chunk is written; a zero-length read writes
                // nothing and marks the end of the file.
                m_OutputStream.Write(buffer, 0, dataRead);
                if (dataRead > 0)
                {
                    IAsyncResult result = sftpFileStream.BeginRead(buffer, 0, buffer.Length, (arg) => EndRead(arg), null);
                    ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle,(a,b)=>DataArrivalWaitHandleCallback(a,b),sftpFileStream,160000,true);
                }
                else
                {
                    sftpFileStream.Close();
                    sftpFileStream=null;
                    DownloadFileCompleted();

                }
               
            }
            catch (Exception ex)
            {   //exception occurred
                // A failure from EndRead, the output stream or a stream closed after a timeout
                // ends the download through the completion event rather than an exception.
                EndWithError(ex);
            }
        }
        
        protected  void DownloadFileCompleted()
        {
            OnDownloadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
            return;

        }

        static void DataArrivalWaitHandleCallback(object state, bool timedOut)
        {
            if (timedOut)
            {
                try
                {
                    System.IO.Stream thestream = state as System.IO.Stream;
                    if (thestream != null)
                        thestream.Close();
                }
                catch { }
            }
        }
        protected void EndWithError(Exception ex)
        {
            //set the stream pointer to null to indicate error
            try
            {
                if (sftpFileStream != null)
                {
                    sftpFileStream.Close();
                    sftpFileStream = null;
                }
            }
            catch
            {
            }
            // The completion event carries the exception and whether a cancel was requested; the
            // flag is then cleared so a later StartDownload begins uncancelled.
            OnDownloadFileCompleted(new AsyncCompletedEventArgs(ex, m_IsCancelled, this));

            //clean up
            m_IsCancelled = false;
        }

        public override void Cancel()
        {
            m_IsCancelled = true;
        }

      
        private void RealCancelDownloadFile()
        {
            try
            {
                if (sftpFileStream != null)
                {
                 
                    m_IsCancelled = true;
                    sftpFileStream.Close();
                    sftpFileStream = null;

                }
            }
            catch (Exception e)
            {
                // Fatal exceptions are rethrown; others from closing are swallowed so the
                // cancelled completion is still raised.
                if (e is OutOfMemoryException || e is StackOverflowException || e is ThreadAbortException)
                    throw;

                //catching most exceptions!
            }

            OnDownloadFileCompleted(new AsyncCompletedEventArgs(null, m_IsCancelled, this));
        }
 
    }
}
