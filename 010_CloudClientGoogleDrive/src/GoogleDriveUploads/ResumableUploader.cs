/*
 * Uploads a stream to a folder through a resumable session that is sent in chunks. StartUpload
 * first tries to continue a session whose address was passed in. Failing that, it opens a new
 * session, using a same-named file in the folder when one exists, and sends the first chunk. The
 * inherited upload loop pulls bytes through m_GetMoreData, which stops at chunkEnd. m_FinishUpload
 * then asks the server how much arrived and continues from the next byte. m_ProcessResponse turns
 * the final JSON reply into a GoogleDriveFile, puts it in the folder's file list, and sets its
 * times when they differ.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CloudClient.Model;
using CloudStorage;
using GoogleDriveFiles;
using KS;

namespace GoogleDriveUploads
{
    internal class ResumableUploader : CloudClient.Model.IHttpUploader
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ResumableUploader(CloudClient.Model.ICloudFolder pFolder, Stream pUploadStream, string pFilename, long pSize, DateTime pCreatedTime, DateTime pUpdatedTime, string pUploadURL) : base(pUploadStream, pFilename, pSize, pCreatedTime, pUpdatedTime, pUploadURL)
        {
            this.folder = pFolder;
            this.uploadUrl = pUploadURL;
            // Chunk size depends on the total size. Above 1 GiB (1073741824 bytes) it is 70 MiB;
            // above 512 MiB it is 40 MiB; anything else gets 10 MiB. For example, a 600 MiB file
            // gets 41943040-byte chunks.
            if (m_Size > 1073741824L)
            {
                this.chunkSize = 73400320L;
                return;
            }
            if (m_Size > 536870912L)
            {
                this.chunkSize = 41943040L;
                return;
            }
            this.chunkSize = 10485760L;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryResumeUpload()
        {
            // Resuming needs a stored session address and a seekable input, because
            // ResumeUploadFrom seeks to the offset the server reports.
            if (this.uploadUrl == null || this.uploadUrl.Length == 0)
            {
                return false;
            }
            if (!m_InputStream.CanSeek)
            {
                return false;
            }
            try
            {
                long nextByte = 0L;
                using (WebClient webClient = new WebClient())
                {
                    // The status request has an empty body and a header that carries the total
                    // size.
                    webClient.Headers.Add(AppStrings.GetString(8452), AppStrings.GetString(8482) + m_Size.ToString());
                    webClient.Headers.Add(AppStrings.GetString(752), AppStrings.GetString(782) + ((CloudClientGoogleDrive.CloudProviderGoogleDrive)this.folder.CloudProvider).GetAccessToken());
                    try
                    {
                        // When the reply text contains the marker string, completion is raised at
                        // once and no data is sent.
                        if (webClient.UploadString(this.uploadUrl, AppStrings.GetString(2494), "").Contains(AppStrings.GetString(8502)))
                        {
                            base.OnUploadFileCompleted(new System.ComponentModel.AsyncCompletedEventArgs(null, false, this));
                        }
                    }
                    catch (WebException e)
                    {
                        // The error body is read and dropped. Only the status code and one header
                        // are used afterwards.
                        using (Stream responseStream = e.Response.GetResponseStream())
                        {
                            using (StreamReader streamReader = new StreamReader(responseStream))
                            {
                                streamReader.ReadToEnd();
                            }
                        }
                        HttpWebResponse httpWebResponse = (HttpWebResponse)e.Response;
                        // For status 308, the number after the first '-' in the header is taken as
                        // the last byte held. For example, a value ending in -10485759 resumes at
                        // 10485760. Any other status is rethrown, reaches the outer catch, and
                        // yields false.
                        if (httpWebResponse.StatusCode == (HttpStatusCode)308)
                        {
                            string range = httpWebResponse.Headers[AppStrings.GetString(8546)];
                            nextByte = long.Parse(range.Substring(range.IndexOf('-') + 1)) + 1L;
                            this.ResumeUploadFrom(nextByte);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                // True is returned when completion was raised, when a chunk was resumed, and also
                // when the status request succeeded without the marker.
                return true;
            }
            catch
            {
            }
            // Every exception lands here as false, including a range header that fails to parse.
            // StartUpload then opens a new session from byte 0.
            return false;
        }

        /// <summary>
        /// Sends the chunk that starts at offset. After 6 failed attempts the WebException
        /// propagates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResumeUploadFrom(long offset)
        {
            if (AppStrings.CheckFlag(40))
            {
                return;
            }
            bool sent = false;
            int attempt = 1;
            while (!sent)
            {
                try
                {
                    // The counters and the stream position are reset on every attempt. A retry
                    // after a partly sent chunk therefore starts again at offset.
                    base.m_TotalWritten = offset;
                    base.m_SessionReceived = offset;
                    // The seek is skipped when the stream is already at offset. TryResumeUpload
                    // checks CanSeek before calling this method.
                    if (m_InputStream.Position != offset)
                    {
                        m_InputStream.Seek(offset, SeekOrigin.Begin);
                    }
                    m_HTTPRequest = (HttpWebRequest)WebRequest.Create(this.uploadUrl);
                    m_HTTPRequest.Headers.Add(AppStrings.GetString(752), AppStrings.GetString(782) + ((CloudClientGoogleDrive.CloudProviderGoogleDrive)this.folder.CloudProvider).GetAccessToken());
                    // chunkEnd is inclusive and is clamped to the last byte. For example, with a
                    // 25 MiB file (26214400), 10 MiB chunks and offset = 20971520, the sum 31457279 is
                    // clamped to 26214399.
                    this.chunkEnd = offset + this.chunkSize - 1L;
                    if (this.chunkEnd > m_Size - 1L)
                    {
                        this.chunkEnd = m_Size - 1L;
                    }
                    // The header joins a prefix, offset, a separator, the inclusive chunkEnd,
                    // another separator and the total size. In the example above it carries
                    // 20971520, 26214399 and 26214400.
                    m_HTTPRequest.Headers.Add(AppStrings.GetString(8452), string.Concat(new object[]
                    {
                        AppStrings.GetString(8560),
                        offset,
                        AppStrings.GetString(8576),
                        this.chunkEnd.ToString(),
                        AppStrings.GetString(800),
                        m_Size.ToString()
                    }));
                    m_HTTPRequest.Method = AppStrings.GetString(2494);
                    m_HTTPRequest.KeepAlive = true;
                    m_HTTPRequest.ReadWriteTimeout = 160000;
                    m_HTTPRequest.Timeout = 160000;
                    m_HTTPRequest.ContentType = StorageHelper.GetMimeType(m_Filename);
                    // Chunked sending with write buffering off streams the chunk from the input
                    // instead of holding it in memory.
                    m_HTTPRequest.SendChunked = true;
                    m_HTTPRequest.AllowWriteStreamBuffering = false;
                    m_UploadStream = m_HTTPRequest.GetRequestStream();
                    // m_ContinueUpload in the base class copies the data, and m_GetMoreData stops
                    // it at chunkEnd.
                    base.m_ContinueUpload();
                    sent = true;
                }
                catch (WebException e)
                {
                    if (attempt > 6)
                    {
                        throw;
                    }
                    // The counter checked above only changes through this by-reference call.
                    StorageHelper.RetryOnWebException(e, ref attempt);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool StartUpload()
        {
            // A resumed session skips session creation entirely. A failed resume falls through to
            // a new session that starts at byte 0.
            if (this.TryResumeUpload())
            {
                return true;
            }
            bool sent = false;
            int attempt = 1;
            while (!sent)
            {
                // Counters and request objects are reset on each attempt, so a retry after a
                // failed session request starts clean from 0.
                base.m_TotalWritten = 0L;
                base.m_SessionReceived = 0L;
                m_HTTPRequest = null;
                m_UploadStream = null;
                try
                {
                    // existingFileId holds the Id of a same-named file already in the folder. When it
                    // is set, the session is opened against that file
                    // with a different method and address.
                    string existingFileId = "";
                    // The lookup locks the folder's Files list, the same lock m_ProcessResponse
                    // takes. Names are compared with ==, which is an ordinal, case-sensitive
                    // comparison.
                    List<CloudClient.Model.ICloudFile> files = this.folder.Files;
                    if (files != null)
                    lock (files)
                    {
                        CloudClient.Model.ICloudFile existingFile = this.folder.Files.Find((CloudClient.Model.ICloudFile file) => file.Name == base.m_Filename);
                        if (existingFile != null)
                        {
                            existingFileId = existingFile.Id;
                        }
                    }
                    string mimeType = StorageHelper.GetMimeType(m_Filename);
                    using (WebClient webClient = new WebClient())
                    {
                        // UTF-8 is set because the metadata JSON carries the file name.
                        webClient.Encoding = System.Text.Encoding.UTF8;
                        webClient.Headers.Add(AppStrings.GetString(8582), m_Size.ToString());
                        webClient.Headers.Add(AppStrings.GetString(8632), mimeType);
                        webClient.Headers.Add(AppStrings.GetString(752), AppStrings.GetString(782) + ((CloudClientGoogleDrive.CloudProviderGoogleDrive)this.folder.CloudProvider).GetAccessToken());
                        webClient.Headers.Add(AppStrings.GetString(8678), AppStrings.GetString(8706));
                        string parametersJson;
                        string address;
                        string method = AppStrings.GetString(2954);
                        // For an existing file, the JSON ends right after the modification time,
                        // and both the method and the address change. For a new file, the JSON
                        // continues with a created-time part, or with a closing part when
                        // m_CreatedTime is DateTime.MinValue.
                        if (existingFileId.Length > 0)
                        {
                            // The file name goes through JavaScriptStringEncode, so quotes or
                            // backslashes in it keep the JSON valid. The folder id and MIME type
                            // are inserted as they are.
                            parametersJson = AppStrings.GetString(2460) + System.Web.HttpUtility.JavaScriptStringEncode(base.m_Filename) + AppStrings.GetString(5140) + this.folder.Id + AppStrings.GetString(8772) + mimeType + AppStrings.GetString(8812) + base.m_UpdatedTime.ToString(AppStrings.GetString(2544)) + AppStrings.GetString(3074);
                            address = AppStrings.GetString(8856) + existingFileId + AppStrings.GetString(8958) + existingFileId;
                            method = AppStrings.GetString(2494);
                        }
                        else
                        {
                            parametersJson = AppStrings.GetString(2460) + System.Web.HttpUtility.JavaScriptStringEncode(base.m_Filename) + AppStrings.GetString(5140) + this.folder.Id + AppStrings.GetString(8772) + mimeType + AppStrings.GetString(8812) + base.m_UpdatedTime.ToString(AppStrings.GetString(2544)) + AppStrings.GetString(9108);
                            // DateTime.MinValue counts as no creation time, so nothing from
                            // m_CreatedTime is written.
                            if (base.m_CreatedTime != DateTime.MinValue)
                            {
                                parametersJson = parametersJson + AppStrings.GetString(9114) + base.m_CreatedTime.ToString(AppStrings.GetString(2544)) + AppStrings.GetString(3074);
                            }
                            else
                            {
                                parametersJson += AppStrings.GetString(9154);
                            }
                            address = AppStrings.GetString(9160);
                        }
                        webClient.UploadString(address, method, parametersJson);
                        // The session address comes from the reply's Location header. It is kept
                        // in uploadUrl and State for later chunks and resumes.
                        this.uploadUrl = webClient.ResponseHeaders[HttpResponseHeader.Location];
                    }
                    base.State = this.uploadUrl;
                    m_HTTPRequest = (HttpWebRequest)WebRequest.Create(this.uploadUrl);
                    m_HTTPRequest.Headers.Add(AppStrings.GetString(752), AppStrings.GetString(782) + ((CloudClientGoogleDrive.CloudProviderGoogleDrive)this.folder.CloudProvider).GetAccessToken());
                    m_HTTPRequest.Method = AppStrings.GetString(2494);
                    m_HTTPRequest.KeepAlive = true;
                    m_HTTPRequest.ReadWriteTimeout = 160000;
                    m_HTTPRequest.Timeout = 160000;
                    m_HTTPRequest.ContentType = mimeType;
                    m_HTTPRequest.SendChunked = true;
                    m_HTTPRequest.AllowWriteStreamBuffering = false;
                    // The range header is added only when the file is larger than one chunk; a
                    // smaller file is sent whole. For a 25 MiB file with 10 MiB chunks, chunkEnd
                    // is 10485759 and ContentLength is 10485760. An empty stream gives chunkEnd
                    // -1, so m_GetMoreData returns 0 at once.
                    if (m_Size > this.chunkSize)
                    {
                        m_HTTPRequest.Headers.Add(AppStrings.GetString(8452), AppStrings.GetString(9348) + (this.chunkSize - 1L).ToString() + AppStrings.GetString(800) + m_Size.ToString());
                        m_HTTPRequest.ContentLength = this.chunkSize;
                        this.chunkEnd = this.chunkSize - 1L;
                    }
                    else
                    {
                        this.chunkEnd = m_Size - 1L;
                        m_HTTPRequest.ContentLength = m_Size;
                    }
                    m_UploadStream = m_HTTPRequest.GetRequestStream();
                    base.m_ContinueUpload();
                    sent = true;
                }
                catch (WebException e)
                {
                    // Session setup allows more attempts than ResumeUploadFrom. The exception is
                    // rethrown once attempt exceeds 8.
                    if (attempt > 8)
                    {
                        throw;
                    }
                    StorageHelper.RetryOnWebException(e, ref attempt);
                }
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void m_FinishUpload()
        {
            // All work here runs only when AppStrings.CheckFlag(44) is true. Otherwise the method
            // returns without calling the base finish.
            if (AppStrings.CheckFlag(44))
            {
                // Once the input has been read to m_Size, the last chunk is out and the base class
                // finishes normally.
                if (m_InputStream.Position >= m_Size)
                {
                    base.m_FinishUpload();
                    return;
                }
                try
                {
                    WebResponse webResponse = null;
                    try
                    {
                        // Closing the request stream ends the current chunk, so its response can
                        // be read.
                        m_UploadStream.Close();
                        webResponse = m_HTTPRequest.GetResponse();
                        using (Stream responseStream = webResponse.GetResponseStream())
                        {
                            using (StreamReader streamReader = new StreamReader(responseStream))
                            {
                                streamReader.ReadToEnd();
                                webResponse.Close();
                                streamReader.Close();
                                responseStream.Close();
                                // After a chunk's response, the session is queried again.
                                // TryResumeUpload either sends the next chunk or raises
                                // completion. If it returns false, that is turned into an
                                // exception.
                                if (!this.TryResumeUpload())
                                    throw new Exception("The upload could not be continued.");
                            }
                        }
                    }
                    catch (WebException e)
                    {
                        using (Stream responseStream2 = e.Response.GetResponseStream())
                        {
                            using (StreamReader streamReader2 = new StreamReader(responseStream2))
                            {
                                streamReader2.ReadToEnd();
                            }
                        }
                        // A web error that carries the range header still lets the upload go on
                        // from the byte after the reported end.
                        if (e.Response.Headers[AppStrings.GetString(8546)] != null)
                        {
                            string range = e.Response.Headers[AppStrings.GetString(8546)];
                            long nextByte = long.Parse(range.Substring(range.IndexOf('-') + 1)) + 1L;
                            this.ResumeUploadFrom(nextByte);
                        }
                        else
                        {
                            throw e;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure here is reported through m_AsyncError instead of being thrown
                    // to the caller. That includes the rethrown WebException and errors from
                    // ResumeUploadFrom.
                    base.m_AsyncError(ex);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int m_GetMoreData()
        {
            // remaining counts the bytes up to and including chunkEnd, and each read takes at most
            // 40960. For example, with chunkEnd 10485759 and Position 10475520, 10240 bytes are
            // read. At Position 10485760 the method returns 0, which ends the chunk.
            long remaining = this.chunkEnd - m_InputStream.Position + 1L;
            if (remaining > 0L)
            {
                return m_InputStream.Read(m_SendBuffer, 0, (remaining > 40960L) ? 40960 : ((int)remaining));
            }
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool m_ProcessResponse(string output)
        {
            // MaxJsonLength is raised to int.MaxValue, so a large reply does not hit the
            // serializer's default limit.
            var js = new System.Web.Script.Serialization.JavaScriptSerializer(){ MaxJsonLength = int.MaxValue };
            var item = js.Deserialize<Dictionary<string, object>>(output);
            GoogleDriveFile newFile = new GoogleDriveFile(item, this.folder);
            if (this.folder.Files != null)
            {
                List<CloudClient.Model.ICloudFile> files = this.folder.Files;
                lock (files)
                {
                    // The first same-named entry, if any, is replaced by the new file. The lock is
                    // the one StartUpload uses.
                    CloudClient.Model.ICloudFile cloudFile = this.folder.Files.Find((CloudClient.Model.ICloudFile file) => file.Name == newFile.Name);
                    if (cloudFile != null)
                    {
                        this.folder.Files.Remove(cloudFile);
                    }
                    this.folder.Files.Add(newFile);
                }
            }
            DateTime dateTime = newFile.UpdatedTime;
            // Subtracting Ticks % 10000000 cuts a time to whole seconds, so 12:00:05.734 becomes
            // 12:00:05. Differences below one second therefore never trigger Touch.
            dateTime = dateTime.AddTicks(-newFile.UpdatedTime.Ticks % 10000000L);
            if (dateTime.ToLocalTime() != base.m_UpdatedTime.AddTicks(-base.m_UpdatedTime.Ticks % 10000000L))
            {
                try
                {
                    // A failed Touch is ignored, and the upload still counts as successful.
                    newFile.Touch(base.m_CreatedTime, base.m_UpdatedTime);
                }
                catch
                {
                }
            }
            // RefreshFolderOnFinish is set false, since the file list was updated in place above
            // when it was loaded.
            base.RefreshFolderOnFinish = false;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ExtractMatch(string pInput, string pPattern, string pResult)
        {
            // Matching ignores case and lets '.' cross line breaks. pResult is expanded from the
            // first match only, and no match gives an empty string.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            System.Text.RegularExpressions.Match match = regex.Match(pInput);
            if (match.Success)
            {
                return match.Result(pResult);
            }
            return "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void m_ProcessErrorResponse(string output, WebResponse response)
        {
            string text = ResumableUploader.ExtractMatch(output, AppStrings.GetString(9368), AppStrings.GetString(9408));
            string text2 = ResumableUploader.ExtractMatch(output, AppStrings.GetString(9420), AppStrings.GetString(9408));
            // An exception is raised only when at least one of the two parts was found. Otherwise
            // the error output is not turned into an exception here.
            if (text.Length > 0 || text2.Length > 0)
            {
                throw new Exception(text + AppStrings.GetString(5118) + text2);
            }
        }

        private CloudClient.Model.ICloudFolder folder;

        /// <summary>
        /// Starts as the address passed in and is replaced by the Location address of each new
        /// session.
        /// </summary>
        private string uploadUrl;

        private readonly long chunkSize;

        /// <summary>
        /// The inclusive last byte of the chunk being sent. It is set by StartUpload and
        /// ResumeUploadFrom and read by m_GetMoreData.
        /// </summary>
        private long chunkEnd;

    }
}
