/*
 * Streams a local input stream to a file in an SFTP folder in chunks of 40960 bytes, using
 * asynchronous writes. StartUpload opens and truncates the remote file and starts the first write.
 * Each write's callback reports progress, reads the next chunk and starts the next write, so only
 * one write is pending at a time and the single buffer can be reused. The chain ends in
 * FinishUpload, CancelUpload or HandleUploadError, and each of them raises the completion event.
 * For every write, a thread-pool wait closes the remote stream if the write does not finish within
 * 160 seconds.
 */
using System;

using CloudClient.Export;
using CloudClient.Model;

namespace SftpUploads
{
    class SftpUploader : CloudClient.Model.IUploader
    {
        /// <summary>
        /// The write callbacks share this stream, and it is set to null once closed.
        /// </summary>
        protected System.IO.Stream RemoteStream;
        protected string FileName;
        protected long Position;
        protected byte[] UploadBuffer;
        /// <summary>
        /// Holds the size of the chunk currently being written. Both byte counters add it after
        /// each completed write.
        /// </summary>
        protected int BytesRead;
        protected long BytesUploaded;
        protected long BytesSentTotal;
        protected bool IsCancelled;
        ICloudFolder myparentdir;

        public SftpUploader(ICloudFolder parentdir, System.IO.Stream fileStream, String fileName, long fileSize, DateTime updatedTime, DateTime createdTime) : 
            base(fileStream, fileName, fileSize, updatedTime, createdTime, "")
        {
            myparentdir = parentdir;
        }

        /// <summary>
        /// SetLength(0) discards any older, longer content already at that path. The method returns
        /// true once the first write has started; later failures are reported through
        /// HandleUploadError.
        /// </summary>
        public override bool StartUpload()
        {
            try
            {
                RemoteStream = ((CloudSFTP.CloudProviderSFTP)myparentdir.CloudProvider).GetFtpClient().OpenWrite(myparentdir.Id + "/" + m_Filename);
                RemoteStream.SetLength(0);
                WriteNextChunk();
                return true;
            }
            catch
            {
                return false;
            }
        }

        protected override void OnUploadFileCompleted(System.ComponentModel.AsyncCompletedEventArgs e)
        {
            base.OnUploadFileCompleted(e);
        }

        protected override void OnUploadProgressChanged(object sender, TransferProgressChangedEventArgs e)
        {
            base.OnUploadProgressChanged(sender, e);
        }

        protected void WriteNextChunk()
        {
            // A cancel before the first chunk throws here, and StartUpload catches that and
            // returns false.
            if (IsCancelled) throw new Exception("Cancelling transfer");

            // 41943040 / 1024 = 40960 bytes, which matches the read count below.
            UploadBuffer = new byte[41943040 / 1024];

            // An empty input gives BytesRead 0, so a zero-length write is issued. Its callback
            // then reads 0 again and finishes the upload.
            BytesRead = m_InputStream.Read(UploadBuffer, 0, 40960);

            // When the write's wait handle is not signalled within 160000 ms, OnCloseWait receives
            // RemoteStream and closes it. The final true argument means each wait fires only once.
            System.Threading.ThreadPool.RegisterWaitForSingleObject(
                RemoteStream.BeginWrite(UploadBuffer, 0, BytesRead, new AsyncCallback(onUploadPart), null).AsyncWaitHandle,
                new System.Threading.WaitOrTimerCallback(OnCloseWait),      // Method to call when Timeouts.
                RemoteStream,
                160000,    // Timeout Timespan
                true
                );
        }

        protected virtual int ReadNextChunk()
        {
            return m_InputStream.Read(UploadBuffer, 0, 40960);
        }

        /// <summary>
        /// Checks the cancel flag before finishing the write. EndWrite rethrows a failed write,
        /// which sends it to HandleUploadError. Progress is reported as BytesUploaded out of
        /// m_Size.
        /// </summary>
        void onUploadPart(IAsyncResult asr)
        {
            try
            {
                if (IsCancelled)
                {
                    CancelUpload(); return;
                }

                RemoteStream.EndWrite(asr);

                BytesUploaded += BytesRead;
                BytesSentTotal += BytesRead;						// Accumulate BytesRead.
                ThrottleSpeed(BytesRead);
                OnUploadProgressChanged(this, new TransferProgressChangedEventArgs(BytesUploaded, m_Size, BytesSentTotal));

                int iBytesRead = ReadNextChunk();		// Read the next bytes into buffer.
                // Reading 0 bytes means the input is exhausted, so the upload ends as either a
                // finish or a cancel.
                if (iBytesRead > 0)                             // If we read more than 0 bytes.
                {
                    BytesRead = iBytesRead;
                    // BeginWrite to talk to the file again.	
                    System.Threading.ThreadPool.RegisterWaitForSingleObject(
                    RemoteStream.BeginWrite(UploadBuffer, 0, iBytesRead, new AsyncCallback(onUploadPart), null).AsyncWaitHandle,
                    new System.Threading.WaitOrTimerCallback(OnCloseWait),      // Method to call when Timeouts.
                    RemoteStream,
                    160000,    // Timeout Timespan
                    true
                    );
                }
                else if (!IsCancelled)						// We have finished uploading.
                {
                    FinishUpload();
                }
                else
                {
                    CancelUpload();
                }

            }
            catch (Exception ex)
            {
                HandleUploadError(ex);
            }
        }

        /// <summary>
        /// Sets the remote modification time to m_UpdatedTime only after both streams are closed.
        /// If that step throws, the error path runs instead of the success event.
        /// </summary>
        protected virtual void FinishUpload()
        {
            try
            {
                RemoteStream.Close();
                m_InputStream.Close();
                RemoteStream = null;
                ((CloudSFTP.CloudProviderSFTP)myparentdir.CloudProvider).GetFtpClient().SetLastWriteTime(myparentdir.Id + "/" + m_Filename, m_UpdatedTime);
            }
            catch (Exception ex)
            {
                HandleUploadError(ex);
                return;
            }

            OnUploadFileCompleted(new System.ComponentModel.AsyncCompletedEventArgs(null, false, /* cancelling object*/ this));
        }

        /// <summary>
        /// Acts only when the wait times out. Errors from closing the stream are ignored.
        /// </summary>
        private static void OnCloseWait(Object state, Boolean timedOut)
        {
            if (timedOut)
            {
                System.IO.Stream fs = state as System.IO.Stream;
                if (fs != null)
                {
                    try { fs.Close(); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Closes whatever is still open and reports the exception together with the current cancel
        /// flag. The flag is then reset so that a later upload starts uncancelled.
        /// </summary>
        protected virtual void HandleUploadError(Exception ex)
        {
            try
            {
                if (RemoteStream != null)
                {
                    RemoteStream.Close();
                    RemoteStream = null;
                }
                if (m_InputStream != null)
                    m_InputStream.Close();
            }
            catch { }

            OnUploadFileCompleted(new System.ComponentModel.AsyncCompletedEventArgs(ex, IsCancelled, /* cancelling object*/ this));
            IsCancelled = false;
        }

        /// <summary>
        /// Works only while a remote stream is open: it sets the flag, closes the stream and
        /// deletes the partial remote file. Non-fatal errors are swallowed, and the completion
        /// event is raised either way.
        /// </summary>
        private void CancelUpload()
        {
            try
            {
                if (RemoteStream != null)
                {
                    IsCancelled = true;
                    RemoteStream.Close();
                    RemoteStream = null;
                    ((CloudSFTP.CloudProviderSFTP)myparentdir.CloudProvider).GetFtpClient().DeleteFile(myparentdir.Id + "/" + m_Filename);
                }
            }
            catch (Exception ex)
            { if (ex is OutOfMemoryException || ex is StackOverflowException || ex is System.Threading.ThreadAbortException) throw; }

            OnUploadFileCompleted(new System.ComponentModel.AsyncCompletedEventArgs(null, IsCancelled, /* cancelling object*/ this));
        }

        /// <summary>
        /// Only sets the flag. The transfer stops at the next chunk boundary, when onUploadPart
        /// sees it.
        /// </summary>
        public override void Cancel()
        {
            IsCancelled = true;
        }
    }
}
