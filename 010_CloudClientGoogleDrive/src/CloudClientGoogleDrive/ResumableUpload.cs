/*
 * Uploads a stream to Google Drive with the Drive v2 resumable-upload protocol, plugging into the
 * IHttpUploader base class by overriding StartUpload, m_GetMoreData, m_FinishUpload and
 * m_ProcessResponse. StartUpload first tries to resume a known session URI by asking the server
 * how many bytes it holds. Otherwise it opens a new session, which updates a same-named file in
 * the destination folder or creates a new one, and then starts the first PUT. Seekable inputs
 * larger than 10 MB are sent in 10485760-byte chunks: m_GetMoreData stops reading at
 * m_LastPosition, and m_FinishUpload reads the server's Range reply and calls UploadFromPosition
 * to open the next chunk. m_ProcessResponse turns the final JSON reply into a GoogleDriveFile and
 * swaps it into the folder's file list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using CloudClient.Model;
using System.Net;
using System.Web.Script.Serialization;
using System.ComponentModel;
using Microsoft.Win32;
using CloudClientGoogleDrive;
using System.Runtime.CompilerServices;


namespace CloudClientGoogleDrive
{
    class ResumableUpload : IHttpUploader
    {
        /// <summary>
        /// Target folder: its Id becomes the parent, its Files list is searched and updated under a
        /// lock, and its CloudProvider, cast to CloudProviderGoogleDrive, supplies the bearer token
        /// for every request.
        /// </summary>
        private ICloudFolder m_DestinationFolder;
        /// <summary>
        /// Session URI from the Location header of the session-start reply; null or empty means
        /// there is nothing to resume.
        /// </summary>
        private string m_SessionUri;
        /// <summary>
        /// Zero-based, inclusive index of the last byte the current PUT may carry, e.g. 20971519
        /// for a chunk starting at 10485760 in a 26214400-byte file.
        /// </summary>
        private long m_LastPosition;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ResumableUpload(ICloudFolder Target, Stream Input, string Filename, long Size, DateTime CreatedTime, DateTime UpdatedTime, string Uri)
            : base(Input, Filename, Size, CreatedTime, UpdatedTime, Uri)
        {
            m_DestinationFolder = Target;
            // The Uri argument seeds the session URI, so an uploader built with a saved URI tries
            // to resume before opening a new session.
            m_SessionUri = Uri;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryResumeUpload()
        {
            // Resuming needs both a session URI and a seekable stream, since the stream must be
            // moved to the offset the server reports.
            if (m_SessionUri == null || m_SessionUri.Length == 0)
            {
                return false;
            }
            if (!m_InputStream.CanSeek)
            {
                return false;
            }

            try
            {
                string StrPos = "";
                long Pos = 0;

                WebClient w = new WebClient();
                w.Headers.Add("Content-Range", "*/" + m_Size.ToString());
                w.Headers.Add("Authorization", "Bearer " + (((ICloudItem)m_DestinationFolder).CloudProvider as CloudProviderGoogleDrive).GetAccessToken());
                try
                {
                    string Response = w.UploadString(m_SessionUri, "PUT", "");
                    // A reply body containing "kind#file" is taken to mean the server already has
                    // the whole file, so completion is raised without sending anything.
                    if (Response.Contains("kind#file"))
                    {
                        OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
                    }
                }
                catch (WebException ex)
                {
                    // Any failure in this block, including a WebException that carries no
                    // response, ends in the outer catch and returns false, so StartUpload opens a
                    // fresh session.
                    using (var stream = ex.Response.GetResponseStream())
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        reader.ReadToEnd();
                    }

                    HttpWebResponse Resp = (HttpWebResponse)ex.Response;
                    if (Resp.StatusCode == (HttpStatusCode)308)
                    { // only response to this that we want
                        StrPos = Resp.Headers["Range"];
                        // The part after '-' is the last byte received; e.g. "bytes=0-1048575"
                        // gives 1048575, and 1048576 is the next byte to send.
                        Pos = long.Parse(StrPos.Substring(StrPos.IndexOf('-') + 1)) + 1;
                        UploadFromPosition(Pos);
                    }
                    else
                    {
                        // Any status other than 308 is rethrown to the outer catch, which reports
                        // false.
                        throw;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UploadFromPosition(long position)
        {
            // Both byte counters jump to the resume offset, so progress counts the bytes the
            // server already holds.
            m_TotalWritten = position;
            m_SessionReceived = position;
            m_InputStream.Seek(position, SeekOrigin.Begin);

            m_HTTPRequest = (HttpWebRequest)WebRequest.Create(m_SessionUri);
            m_HTTPRequest.Headers.Add("Authorization", "Bearer " + (((ICloudItem)m_DestinationFolder).CloudProvider as CloudProviderGoogleDrive).GetAccessToken());

            // The chunk ends 10485760 bytes after position, minus one, and is clamped to the last
            // byte of the file.
            m_LastPosition = position + (10485760) - 1;
            if (m_LastPosition > m_Size - 1) m_LastPosition = m_Size - 1;
            
            // E.g. position 10485760 in a 26214400-byte file sends "bytes
            // 10485760-20971519/26214400".
            m_HTTPRequest.Headers.Add("Content-Range", "bytes " + position + "-" + m_LastPosition.ToString() + "/" + m_Size.ToString());

            m_HTTPRequest.Method = "PUT";
            m_HTTPRequest.KeepAlive = false;
            m_HTTPRequest.ReadWriteTimeout = 160000;
            m_HTTPRequest.Timeout = 160000;
            m_HTTPRequest.ContentType = ExtensionMime.GetMimeType(m_Filename);
            m_HTTPRequest.SendChunked = true;
            m_HTTPRequest.AllowWriteStreamBuffering = false;

            m_UploadStream = m_HTTPRequest.GetRequestStream();
            // The open request is handed to the base class's m_ContinueUpload; m_GetMoreData keeps
            // the reads within this chunk.
            m_ContinueUpload();
            return;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool StartUpload()
        {
            // A resumable session is tried first; a new one is opened only when resuming is
            // impossible or fails.
            if (TryResumeUpload()) return true;
              
            // Counters and request state are reset so the new session starts from byte 0.
            m_TotalWritten = 0;
            m_SessionReceived = 0;
            m_HTTPRequest = null;
            m_UploadStream = null;
            try
            {
              
                string id = "";
                if (m_DestinationFolder.Files != null)
                lock (m_DestinationFolder.Files)
                {
                    // Only the first file with the same name is used; its Id turns this upload
                    // into a new revision of that file. A null Files list leaves id empty, so a
                    // new file is created.
                    var f = m_DestinationFolder.Files.Find(delegate(ICloudFile file) { return file.Name == m_Filename; });
                    if (f != null) id = f.Id;
                }
                string ContentType = ExtensionMime.GetMimeType(m_Filename);

                WebClient w = new WebClient();
                w.Encoding = System.Text.Encoding.UTF8;
                w.Headers.Add("X-Upload-Content-Length", m_Size.ToString());
                w.Headers.Add("X-Upload-Content-Type", ContentType);
                w.Headers.Add("Authorization", "Bearer " + (((ICloudItem)m_DestinationFolder).CloudProvider as CloudProviderGoogleDrive).GetAccessToken());
                w.Headers.Add("Content-Type", "application/json; charset=UTF-8");
                // The file name goes through JavaScriptSerializer for quoting, while the other
                // values are inserted as they are; both dates use the format yyyy-MM-ddTHH:mm:ss
                // with no time zone.
                string Content = "{ 'name':" + new JavaScriptSerializer().Serialize(this.m_Filename) + ",'parents':[{'id':'" + m_DestinationFolder.Id + "' }],'mimeType':'" + ContentType + "','modifiedDate':'" + m_UpdatedTime.ToString("yyyy-MM-ddTHH:mm:ss") + "','createdDate':'" + m_CreatedTime.ToString("yyyy-MM-ddTHH:mm:ss") + "'}";

                string Uri;
                string method;
                // With an id, a PUT to files/{id} adds a revision to the existing file; without
                // one, a POST creates a new file in the parent folder.
                if (id.Length > 0)
                {
                    Uri = "https://www.googleapis.com/upload/drive/v2/files/" + id + "?uploadType=resumable&setModifiedDate=true&newRevision=true&pinned=true&convert=false&ocr=false&id=" + id;
                    method = "PUT";
                }
                else
                {
                    Uri = "https://www.googleapis.com/upload/drive/v2/files?uploadType=resumable&setModifiedDate=true&convert=false&ocr=false";
                    method = "POST";
                }

               
                // get resumable session
                w.UploadString(Uri, method, Content);

                this.m_SessionUri = w.ResponseHeaders[HttpResponseHeader.Location];
                this.State = m_SessionUri; // save URI to re-connect if failed

                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(m_SessionUri);
                m_HTTPRequest.Headers.Add("Authorization", "Bearer " + (((ICloudItem)m_DestinationFolder).CloudProvider as CloudProviderGoogleDrive).GetAccessToken());
                m_HTTPRequest.Method = "PUT";
                m_HTTPRequest.KeepAlive = false;
                m_HTTPRequest.ReadWriteTimeout = 160000;
                m_HTTPRequest.Timeout = 160000;
                m_HTTPRequest.ContentType = ContentType;
                m_HTTPRequest.SendChunked = true;
                m_HTTPRequest.AllowWriteStreamBuffering = false;
                // Chunking applies only to seekable inputs over 10 MB; other inputs go whole in
                // one PUT, because a continuation must seek to the server's offset.
                if (m_Size > (10485760) && m_InputStream.CanSeek)
                {
                    m_HTTPRequest.Headers.Add("Content-Range", "bytes 0-" + (10485760 - 1).ToString() /* Last byte of 10 MB */ + "/" + m_Size.ToString());
                    // The first request carries exactly one chunk; otherwise ContentLength is the
                    // whole size.
                    m_HTTPRequest.ContentLength = 10485760;
                    m_LastPosition = 10485760 - 1;
                }
                else { m_LastPosition = m_Size - 1; m_HTTPRequest.ContentLength = m_Size; }
		
		
                m_UploadStream = m_HTTPRequest.GetRequestStream();
                m_ContinueUpload();

                return true;
            }
            catch { return false; }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void m_FinishUpload()
        {
            // The transfer is done when the stream has reached m_Size, or when it is not seekable
            // and so was sent in a single request.
            if (m_InputStream.Position >= m_Size || !m_InputStream.CanSeek)
            {
                base.m_FinishUpload();
                return;
            }
       
            // the transfer was partial. Verify with final PUT (from spec at https://developers.google.com/drive/v2/web/manage-uploads#resume-upload)
            try
            {
              
                WebResponse Resp = null;
                try
                {
                    // Closing the stream ends this chunk; for a chunk short of the end the server
                    // answers 308, which GetResponse raises as a WebException handled below.
                    m_UploadStream.Close();
                    Resp = m_HTTPRequest.GetResponse();
                    Stream Output = Resp.GetResponseStream();
                    StreamReader SchResponse = new StreamReader(Output);
                    string StrResp = SchResponse.ReadToEnd();
                    Resp.Close();
                    SchResponse.Close();
                    Output.Close();

                    // If we start reading output here (not Content-Range error), it means the transfer was successful

                    if (!TryResumeUpload())
                        throw new Exception("The upload could not be continued.");


                }
                catch (WebException webex)
                {
                    using (var stream = webex.Response.GetResponseStream())
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        reader.ReadToEnd();
                    }

                    // The Range of the 308 reply gives the next offset, e.g. "bytes=0-10485759"
                    // yields 10485760, and UploadFromPosition opens the next chunk there.
                    string Range = webex.Response.Headers["Range"]; // response from final PUT. Will set when we start reading.
                    long Pos = long.Parse(Range.Substring(Range.IndexOf('-') + 1)) + 1;
                        
                    UploadFromPosition(Pos);
                    return;
                }

            }
            catch (Exception ex)
            {
                // Errors are reported through the base class's m_AsyncError instead of being
                // thrown, including a 308 reply that lacks a Range header.
                m_AsyncError(ex);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int m_GetMoreData()
        {
            // Non-seekable input is never chunked, so the base class reads it.
            if (!m_InputStream.CanSeek)
            {
                return base.m_GetMoreData();
            }

            // keep 10 MB chunk size on focus
            long MaxRead = ((m_LastPosition) - m_InputStream.Position) + 1; // amount right to read left on but for this chunk
            if (MaxRead > 0)
            {
                // Each read takes at most 4096 bytes, and 0 is returned once the chunk boundary is
                // reached.
                return m_InputStream.Read(m_SendBuffer, 0, (MaxRead > 4096) ? 4096 : (int)MaxRead);
            }
            else return 0;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool m_ProcessResponse(string responseString)
        {
            // MaxJsonLength is raised to Int32.MaxValue so a large file-resource reply does not
            // exceed the serializer's length limit.
            JavaScriptSerializer j = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
            var resp = j.Deserialize<Dictionary<string, object>>(responseString);
            var newFile = new GoogleDriveFile(resp, this.m_DestinationFolder); // returned JSON

            // -> replace IChild
            if (m_DestinationFolder.Files != null)
            lock (m_DestinationFolder.Files)
            {
                // The first same-named entry is replaced by the uploaded file, so the folder list
                // reflects the upload without a reload.
                ICloudFile cFile = m_DestinationFolder.Files.Find(delegate(ICloudFile file) { return file.Name == newFile.Name; });
                if (cFile != null)
                {
                    m_DestinationFolder.Files.Remove(cFile);
                }
                m_DestinationFolder.Files.Add(newFile);
            }

            // don't reload the folder when the upload is finished
            this.RefreshFolderOnFinish = false;

            return true;
	
        }
    }
}
