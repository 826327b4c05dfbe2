using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using CloudClient.Export;
using CloudClient.Model;

namespace CloudMega
{
    /// <summary>
    /// Sends one upload chunk as a single POST, retrying the connection and the whole chunk on
    /// failure. Moved here from the program's filler (001 Renci/Writers/AttributeObserverWriter.cs)
    /// onto the shared model's names.
    /// </summary>
    internal class MegaChunkUploader : IHttpUploader
    {
        private int attempts;
        private string url;
        private long offset;
        private string response;

        public string Response
        {
            get { return response; }
        }

        public long Progress { get; private set; }

        public long Size
        {
            get { return m_Size; }
        }

        /// <summary>The base gets the stream length as size; offset is the chunk's place in the file.</summary>
        public MegaChunkUploader(Stream chunk, string url, long offset)
            : base(chunk, "", chunk.Length, DateTime.MinValue, DateTime.MinValue, "")
        {
            attempts = 0;
            this.url = url;
            this.offset = offset;
        }

        /// <summary>
        /// Opens the request and its body stream; WebExceptions are retried up to 10 tries with 3
        /// seconds between them, any other error returns false at once.
        /// </summary>
        public override bool StartUpload()
        {
            int i = 1;
            while (true)
            {
                try
                {
                    // Counts every attempt, including those made from the completion retry, so
                    // that path stops after 5.
                    attempts++;
                    m_HTTPRequest = null;
                    m_UploadStream = null;
                    m_HTTPRequest = (HttpWebRequest)WebRequest.Create(url);
                    m_HTTPRequest.Method = "POST";
                    // Keep-alive is dropped for chunks at or beyond 419430400 bytes (400 MiB) of offset.
                    m_HTTPRequest.KeepAlive = offset < 419430400L;
                    m_HTTPRequest.ReadWriteTimeout = 260000;
                    m_HTTPRequest.Timeout = 86400000;
                    m_HTTPRequest.ContentLength = m_InputStream.Length;
                    m_HTTPRequest.ContentType = "application/octet-stream";
                    m_HTTPRequest.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 5.1; es-ES; rv:1.9.0.6) Gecko/2009011913 Firefox/3.0.6";
                    // Expect is cleared and 100-continue turned off so the body is sent without
                    // waiting for an interim reply.
                    m_HTTPRequest.Expect = "";
                    m_HTTPRequest.ServicePoint.Expect100Continue = false;
                    m_HTTPRequest.SendChunked = false;
                    m_HTTPRequest.AllowWriteStreamBuffering = false;
                    m_UploadStream = m_HTTPRequest.GetRequestStream();
                    m_ContinueUpload();
                    return true;
                }
                catch (WebException)
                {
                    if (i >= 10)
                    {
                        return false;
                    }
                    Thread.Sleep(3000);
                    i++;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// On an error that was not a cancel, the chunk is resent from its start while fewer than 5
        /// attempts were made; otherwise the source stream is closed and completion is passed on.
        /// </summary>
        protected override void OnUploadFileCompleted(AsyncCompletedEventArgs e)
        {
            if (e.Error != null && !m_Cancelled && attempts < 5)
            {
                bool result;
                try
                {
                    // Rewinds the source so a retry sends the whole chunk again.
                    m_InputStream.Seek(0L, SeekOrigin.Begin);
                    Log.Instance.DoLog(Log.LogImportance.Detailed, "Mega chunk upload error " + e.Error.Message + " Retry " + attempts + " chunk: " + offset);
                    result = StartUpload();
                }
                catch
                {
                    try
                    {
                        m_InputStream.Close();
                    }
                    catch
                    {
                    }
                    result = false;
                }
                if (!result)
                {
                    // Completion is reported only when the retry could not even be started.
                    base.OnUploadFileCompleted(e);
                }
            }
            else
            {
                try
                {
                    m_InputStream.Close();
                }
                catch
                {
                }
                base.OnUploadFileCompleted(e);
            }
        }

        /// <summary>
        /// Closes the request stream and aborts the request before reporting, then clears the
        /// cancel flag for the next use.
        /// </summary>
        protected override void m_AsyncError(Exception e)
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
            }
            catch
            {
            }
            OnUploadFileCompleted(new AsyncCompletedEventArgs(e, m_Cancelled, this));
            m_Cancelled = false;
        }

        protected override void OnUploadProgressChanged(object sender, TransferProgressChangedEventArgs e)
        {
            // Progress is passed on only after at least 51200 bytes (50 KiB) more have gone since
            // the last report.
            if (e.BytesTransferred - Progress >= 51200L)
            {
                Progress = e.BytesTransferred;
                base.OnUploadProgressChanged(sender, e);
            }
        }

        protected override bool m_ProcessResponse(string responseString)
        {
            // Keeps the server reply text for the file's uploader.
            response = responseString;
            return base.m_ProcessResponse(responseString);
        }
    }
}
