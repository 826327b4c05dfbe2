/*
 * Uploads a stream into a Google Drive folder through the resumable upload protocol, sending the
 * body in PUT requests of at most 10 MiB each. StartUpload first tries to resume a known session
 * URL through ReUploadAfterError. Otherwise it decides between creating a file and replacing a
 * same-named one, opens a session and starts the first chunk. m_GetMoreData feeds each request
 * body and stops at the chunk end held in totalBytesToUpload. m_FinishUpload reads the server's
 * acknowledged range and calls ResendFromPosition for the next chunk until the stream reaches the
 * size, and m_ProcessResponse then updates the folder's cached file list and timestamps.
 */
using AirExplorer.ExtensionCore;
using CloudClient.Model;
using CloudClientGoogleDrive;
using DriveFiles;
using FileAssociations;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;

namespace ResumableUpload
{
    class ResumableFileUploader : IHttpUploader
    {
        ICloudFolder destinationFolder;
        /// <summary>
        /// Session URL taken from the server's Location header; when one is passed to the
        /// constructor, StartUpload tries to resume it before opening a new session.
        /// </summary>
        string iUrl;
        /// <summary>
        /// Inclusive end offset of the current chunk, for example 10485759 for a first 10 MiB
        /// chunk; m_GetMoreData never reads past it.
        /// </summary>
        long totalBytesToUpload;
        public ResumableFileUploader(ICloudFolder destinationFolder, Stream inputStream, string filename, long length, DateTime updatedTime, DateTime createdTime, string iUrl) : base(inputStream, filename, length, updatedTime, createdTime, iUrl)
        {
            this.destinationFolder = destinationFolder;
            this.iUrl = iUrl;
        }
        private bool ReUploadAfterError()
        {
            if (iUrl == null || iUrl.Length == 0)
                return false;
            if (m_InputStream.CanSeek == false)
                return false;
            try
            {
                string strng = "";
                long kInt1 = 0;
                var wc = new WebClient();
                wc.Headers.Add("Content-Range", "bytes */" + this.m_Size);
                wc.Headers.Add("Authorization", "OAuth " + ((destinationFolder.CloudProvider) as CloudProviderGoogleDrive).GetToken());
                try
                {
                    string res = wc.UploadString(iUrl, "PUT", "");
                    // Completion is raised only when a successful reply contains this fixed
                    // marker, but true is returned whether it matches or not.
                    if (res.Contains("59149f898aaf11dd:0bb2147e:1468fe2390b:-7f9"))
                    {
                        this.OnUploadFileCompleted(new AsyncCompletedEventArgs(null, false, this));
                    }
                }
                catch (WebException webe)
                {
                    // The error body is read to its end and discarded before the status is
                    // checked.
                    using (Stream responseStream = webe.Response.GetResponseStream())
                    using (var sr = new StreamReader(responseStream))
                    {
                        sr.ReadToEnd();
                    }
                    var rsp = (HttpWebResponse)webe.Response;
                    // A 308 carries a Range header such as "bytes=0-10485759"; the number after
                    // the dash plus one, 10485760, is where sending resumes.
                    if (rsp.StatusCode == (HttpStatusCode)308)
                    {
                        strng = rsp.Headers["Range"];
                        kInt1 = Int64.Parse(strng.Substring(strng.IndexOf('-') + 1)) + 1;
                        ResendFromPosition(kInt1);
                    }
                    else
                        throw;
                }
                return true;
            }
            catch { return false; }
        }
        /// <summary>
        /// Starts a PUT on the session URL for the chunk beginning at begin. The written and
        /// received counters and the stream position are reset to begin so that progress and reads
        /// match what the server already holds. Example: begin 10485760 with size 15000000 gives an
        /// end of 20971519, clamped to 14999999, so the header is "bytes
        /// 10485760-14999999/15000000".
        /// </summary>
        private void ResendFromPosition(long begin)
        {
            m_TotalWritten = begin;
            m_SessionReceived = begin;
            if (m_InputStream.Position != begin)
                m_InputStream.Seek(begin, SeekOrigin.Begin);
            m_HTTPRequest = (HttpWebRequest)WebRequest.Create(iUrl);
            m_HTTPRequest.Headers.Add("Authorization", "OAuth " + ((destinationFolder.CloudProvider) as CloudProviderGoogleDrive).GetToken());
            totalBytesToUpload = begin + (10 << 20) - 1;
            if (totalBytesToUpload > (m_Size - 1))
                totalBytesToUpload = m_Size - 1;

            m_HTTPRequest.Headers.Add("Content-Range", "bytes " + begin + "-" + totalBytesToUpload + "/" + this.m_Size);
            m_HTTPRequest.Method = "PUT";
            m_HTTPRequest.KeepAlive = false;
            m_HTTPRequest.ReadWriteTimeout = 160000;
            m_HTTPRequest.Timeout = 160000;
            m_HTTPRequest.ContentType = FileTypeResolver.GetFileTypeDescription(m_Filename);
            // No ContentLength is set here, so this chunk's body is sent chunked with no
            // buffering.
            m_HTTPRequest.SendChunked = true;
            m_HTTPRequest.AllowWriteStreamBuffering = false;
            m_UploadStream = m_HTTPRequest.GetRequestStream();
            m_ContinueUpload();
        }
        /// <summary>
        /// Returns true once a first request is running or a resume succeeded, and false on any
        /// failure before that.
        /// </summary>
        public override bool StartUpload()
        {
            if (ReUploadAfterError())
                return true;
            m_TotalWritten = 0;
            m_SessionReceived = 0;
            m_HTTPRequest = null;
            m_UploadStream = null;
            try
            {
                string fId = "";
                // The folder's cached list is locked while searching, because m_ProcessResponse
                // modifies the same list.
                if (destinationFolder.Files != null)
                lock (destinationFolder.Files)
                {
                    List<ICloudFile> files = destinationFolder.Files;
                    ICloudFile FileInFolder = files.Find(doSearchFileInaFolder);
                    if (FileInFolder != null)
                        fId = FileInFolder.Id;
                }

                string mimetype = FileTypeResolver.GetFileTypeDescription(m_Filename);
                WebClient wc = new WebClient();
                wc.Encoding = Encoding.UTF8;
                wc.Headers.Add("X-Upload-Content-Length", "" + this.m_Size);
                wc.Headers.Add("X-Upload-Content-Type", mimetype);
                wc.Headers.Add("Authorization", "OAuth " + ((destinationFolder.CloudProvider) as CloudProviderGoogleDrive).GetToken());
                wc.Headers.Add("GData-Version", "3.0");
                string mth = "POST";

                string json;
                string sessionUrl;
                // An existing file with the same name switches the session to a PUT on that file's
                // id, replacing it instead of creating a second copy with POST.
                if (fId.Length > 0)
                {
                    // Metadata for a replacement omits createdDate.
                    json = "{ \"title\": \"" + System.Web.HttpUtility.JavaScriptStringEncode(m_Filename) + "\", \"parents\": [{\"kind\":\"drive#parentReference\", \"id\":\"" + destinationFolder.Id + "\"}], \"mimeType\":\"" + mimetype + "\", \"modifiedDate\":\"" + m_UpdatedTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "\"}";
                    mth = "PUT";
                    sessionUrl = "https://www.googleapis.com/upload/drive/v2/files/" + fId + "?uploadType=resumable&fileId=" + fId;
                }
                else
                {
                    json = "{ \"title\": \"" + System.Web.HttpUtility.JavaScriptStringEncode(m_Filename) + "\", \"parents\": [{\"kind\":\"drive#parentReference\", \"id\":\"" + destinationFolder.Id + "\"}], \"mimeType\":\"" + mimetype + "\", \"modifiedDate\":\"" + m_UpdatedTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "\"";
                    // createdDate is sent only when a creation time was supplied;
                    // DateTime.MinValue means none.
                    if (m_CreatedTime != DateTime.MinValue)
                        json = json + ", \"createdDate\":\"" + m_CreatedTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "\"}";
                    else
                        json += "}";
                    sessionUrl = "https://www.googleapis.com/upload/drive/v2/files?uploadType=resumable";
                }
                wc.UploadString(sessionUrl, mth, json);
                iUrl = wc.ResponseHeaders[HttpResponseHeader.Location];
                // The session URL is also stored in State in addition to iUrl.
                State = iUrl;
                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(iUrl);
                m_HTTPRequest.Headers.Add("Authorization", "OAuth " + ((destinationFolder.CloudProvider) as CloudProviderGoogleDrive).GetToken());
                m_HTTPRequest.Method = "PUT";
                m_HTTPRequest.KeepAlive = false;
                m_HTTPRequest.ReadWriteTimeout = 160000;
                m_HTTPRequest.Timeout = 160000;
                m_HTTPRequest.ContentType = mimetype;
                m_HTTPRequest.SendChunked = true;
                m_HTTPRequest.AllowWriteStreamBuffering = false;
                // Files over 10 MiB send only bytes 0-10485759 first with an explicit
                // Content-Range. Smaller files go in one request without Content-Range, ending at
                // size minus one; for an empty file the end is -1, so m_GetMoreData sends nothing.
                if (m_Size > (10 << 20))
                {
                    m_HTTPRequest.Headers.Add("Content-Range", "bytes 0-" + (10 * (1 << 20) - 1).ToString() + "/" + this.m_Size);
                    m_HTTPRequest.ContentLength = (10 << 20);
                    totalBytesToUpload = 10 * (1 << 20) - 1;
                }
                else
                {
                    totalBytesToUpload = m_Size - 1;
                    m_HTTPRequest.ContentLength = this.m_Size;
                }
                m_UploadStream = m_HTTPRequest.GetRequestStream();
                m_ContinueUpload();

            }
            catch {
                return false;
            }
            return true;
        }
        /// <summary>
        /// When the stream has not reached m_Size, the current chunk is closed and its response
        /// read. The server answers an intermediate chunk with 308, which surfaces as a
        /// WebException whose Range header gives the next offset. A success reply instead leads to
        /// a status query through ReUploadAfterError. Any error is passed to m_AsyncError, and once
        /// the stream reaches the size the base handling runs.
        /// </summary>
        protected override void m_FinishUpload()
        {
            if (this.m_InputStream.Position < this.m_Size)
            {
                try
                {
                    WebResponse response = null;
                    try
                    {
                        m_UploadStream.Close();
                        response = m_HTTPRequest.GetResponse();
                        Stream responseStream = response.GetResponseStream();
                        var sr = new StreamReader(responseStream);
                        sr.ReadToEnd();
                        response.Close();
                        sr.Close();
                        responseStream.Close();
                        if (!ReUploadAfterError())
                            throw new Exception("The upload could not be continued.");
                    }
                    catch (WebException webe)
                    {
                        using (Stream errorStream = webe.Response.GetResponseStream())
                        using (var esr = new StreamReader(errorStream))
                        {
                            esr.ReadToEnd();
                        }
                        // Without a Range header there is no known resume point, so the exception
                        // is rethrown and reported through m_AsyncError.
                        string range = webe.Response.Headers["Range"];
                        if (range != null)
                        {
                            long nextPosition = Int64.Parse(range.Substring(range.IndexOf('-') + 1)) + 1;
                            ResendFromPosition(nextPosition);
                        }
                        else
                            throw;
                    }
                }
                catch (Exception ex)
                {
                    m_AsyncError(ex);
                }
            }
            else
                base.m_FinishUpload();
        }
        /// <summary>
        /// Reads at most 40 KiB per call and never beyond totalBytesToUpload. Example: with an end
        /// of 10485759 and position 10465280, remain is 20480 and that many bytes are read; at
        /// position 10485760 remain is 0 and 0 is returned, ending the chunk.
        /// </summary>
        protected override int m_GetMoreData()
        {
            long remain = totalBytesToUpload - m_InputStream.Position + 1;
            if (remain > 0)
                return m_InputStream.Read(m_SendBuffer, 0, (remain > (40 << 10)) ? (40 << 10) : (int)remain);
            return 0;
        }
        /// <summary>
        /// Parses the final JSON reply into a GoogleDriveFile and replaces any cached entry with
        /// the same name. Folder refresh is turned off because the cache has already been updated
        /// here.
        /// </summary>
        protected override bool m_ProcessResponse(string sResponse)
        {
            JavaScriptSerializer ser = new JavaScriptSerializer();
            ser.MaxJsonLength = Int32.MaxValue;
            Dictionary<string, object> jsonResults = ser.Deserialize<Dictionary<string, object>>(sResponse);
            var newFile = new GoogleDriveFile(jsonResults, destinationFolder);

            #region Update cached file collection
            if (destinationFolder.Files != null)
            {
                lock (destinationFolder.Files)
                {
                    List<ICloudFile> files = destinationFolder.Files;
                    ICloudFile FileInFolder = files.Find(x => x.Name == newFile.Name);
                    if (FileInFolder != null)
                        destinationFolder.Files.Remove(FileInFolder);
                    destinationFolder.Files.Add(newFile);
                }
            }
            #endregion
            // Both times are cut to whole seconds before comparing, and the server time is
            // converted to local first. When they still differ, Touch sets the created and updated
            // times; a failure there is ignored so that the upload still counts as done.
            if (newFile.UpdatedTime.AddTicks(-newFile.UpdatedTime.Ticks % TimeSpan.TicksPerSecond).ToLocalTime() != m_UpdatedTime.AddTicks(-m_UpdatedTime.Ticks % TimeSpan.TicksPerSecond))
            {
                try
                {
                    newFile.Touch(m_CreatedTime, m_UpdatedTime);
                }
                catch { }
            }
            this.RefreshFolderOnFinish = false;
            return true;
        }

        /// <summary>
        /// Returns match.Result(e) for the first case-insensitive, single-line match of p in s, or
        /// an empty string when nothing matches.
        /// </summary>
        internal static string RegexExtract(string s, string p, string e)
        {
            var regex = new Regex(p, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var match = regex.Match(s);
            if (match.Success)
                return match.Result(e);
            return "";
        }
        /// <summary>
        /// Looks for "reason" and "message" string values in the error body and throws them joined
        /// by a comma when either is found; otherwise it returns without throwing.
        /// </summary>
        protected override void m_ProcessErrorResponse(string serverResponse)
        {
            string reason = RegexExtract(serverResponse, "\"reason\"[ ]*:[ ]*\"([^'\"]*)\"", "＄１");
            string message = RegexExtract(serverResponse, "\"message\"[ ]*:[ ]*\"([^'\"]*)\"", "＄１");
            if (reason.Length > 0 || message.Length > 0)
                throw (new Exception(reason + ", " + message));
        }

        /// <summary>
        /// Exact, case-sensitive name comparison used to find an existing file to replace.
        /// </summary>
        private bool doSearchFileInaFolder(ICloudFile f)
        {
            return (f.Name == m_Filename);
        }
    }
}
