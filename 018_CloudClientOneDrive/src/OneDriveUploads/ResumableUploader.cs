/*
 * Uploads a file to OneDrive through a resumable upload session, sending one PUT request per
 * chunk. StartUpload opens a session with CreateUploadSession unless an upload URL is already
 * held. SendNextChunk then opens a PUT for the bytes from uploadOffset to chunkEnd, m_GetMoreData
 * feeds it from the input stream, and m_FinishUpload moves the offset on and starts the next chunk
 * until the whole size is sent. The session URL is kept in State, so an instance built with that
 * URL can resume from the server's next expected range. A static dictionary shared by all
 * instances maps folder id plus file name to open session URLs, so a conflicting session can be
 * deleted.
 */
namespace OneDriveUploads
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Security.Cryptography;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.Script.Serialization;
    using CloudClient.Model;
    using CloudClientOneDrive;


    /// <summary>
    /// Uploads one file through a resumable upload session, sending it as a series of PUT requests
    /// whose byte ranges follow each other. The part's own copy of this class
    /// (OneDriveUploads/UploadFile.cs.cs) builds its requests from hidden strings; this is the plain
    /// copy, moved here from the program's filler (001 Renci/Instances/ParameterRole.cs) onto the
    /// shared model's and the part's names.
    /// </summary>
    class ResumableUploader : IHttpUploader
    {    
        private ICloudFolder parentFolder;
        /// <summary>
        /// Set from the session response's expirationDateTime; it stays at MaxValue until a session
        /// is created.
        /// </summary>
        private DateTime sessionExpires;
        /// <summary>
        /// Absolute position in the file of the first byte of the current chunk; it is also where
        /// the input stream must be positioned.
        /// </summary>
        private long uploadOffset;
        /// <summary>
        /// Session URL that every chunk PUT is sent to; an empty value makes StartUpload create a
        /// new session.
        /// </summary>
        private string uploadUrl;
        /// <summary>
        /// Inclusive index of the last byte in the current chunk, capped at m_Size - 1.
        /// </summary>
        private long chunkEnd;
        private readonly long chunkSize;

        public ResumableUploader(ICloudFolder folder, Stream stream, string name, long size,
            DateTime created, DateTime modified, string extraState) : base(stream, name, size, created, modified, extraState)
        {
            // Chunk size grows with the file size, using strict comparisons: a 2 GiB file gets 50
            // MiB chunks, a 600 MiB file gets 20 MiB chunks, and a file of exactly 512 MiB gets 10
            // MiB chunks.
            if (m_Size > 1024L * 1024L * 1024L)
            {
                chunkSize = 50L * 1024L * 1024L;
            }
            else if (m_Size > 1024L * 1024L * 512L)
            {
                chunkSize = 20L * 1024L * 1024L;
            }
            else
            {
                chunkSize = 10L * 1024L * 1024L;
            }

            parentFolder = folder;
            sessionExpires = DateTime.MaxValue;
            // A non-empty extraState is a session URL saved from an earlier upload of this file.
            State = extraState;

            if (!string.IsNullOrEmpty(State))
            {
                try
                {
                    // Resuming means seeking to the server's next expected byte, so a stream that
                    // cannot seek always starts from zero with a new session.
                    if (m_InputStream.CanSeek)
                    {
                        if (!ResumeUploadSession())
                        {
                            State = "";
                            uploadOffset = 0;
                        }
                    }
                    else
                    {
                        State = "";
                        uploadOffset = 0;
                    }                    
                }
                catch
                {
                }
            }
            else
            {                                

                uploadOffset = 0;                
            }
        }

        private bool ResumeUploadSession()
        {
            try
            {
                using (WebClient c = new WebClient())
                {                    
                    c.Encoding = System.Text.Encoding.UTF8;

                    // A GET on the session URL returns the session status as JSON, including
                    // nextExpectedRanges.
                    string s = c.DownloadString(State);

                    Dictionary<string, object> d = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }
                        .Deserialize<Dictionary<string, object>>(s);

                    // Takes the leading digits of the first range as the resume offset; for
                    // example, "26-" gives 26.
                    string range = new Regex("(^\\d+)").Match(((System.Collections.ArrayList)d["nextExpectedRanges"])[0] as string).Result("${1}");

                    uploadOffset = Int64.Parse(range);
                    // Moves the input to the resume offset so the next chunk's bytes line up with
                    // its Content-Range header.
                    m_InputStream.Seek(uploadOffset, SeekOrigin.Begin);
                    uploadUrl = State;

                    return true;
                }
            }
            catch (WebException ep)
            {                
                using (Stream errstream = ep.Response.GetResponseStream())
                {
                    using (StreamReader errreader = new StreamReader(errstream))
                    {
                    }
                }

                // Returning false makes the constructor clear State and start again from offset 0.
                return false;
            }
            catch
            {
                return false;
            }
        }

        private bool CreateUploadSession()
        {
            try
            {
                // Asks the service to replace any existing item with this name and sends the
                // created and modified times in round-trip ("o") format.
                string body = "{\"item\": {\"@name.conflictBehavior\": \"replace\" , \"fileSystemInfo\": {\"createdDateTime\" : \"" + m_CreatedTime.ToString("o") + "\", \"lastModifiedDateTime\" : \"" + m_UpdatedTime.ToString("o") + "\"}}}";

                string rpath = parentFolder.FullPath;

                if (rpath.StartsWith("root")) rpath = rpath.Substring(4);
                if (rpath.StartsWith("/")) rpath = rpath.Substring(1);
                if (rpath.Length > 0) rpath += "/";

                // The request path is the folder's item path, then ":/", the escaped file name,
                // ":/", and createUploadSession; a name such as "a b.txt" is sent as "a%20b.txt".
                Dictionary<string, object> d = (parentFolder.CloudProvider as CloudProviderOneDrive)
                    .GetPropertiesStringApiQuery((parentFolder as Folders.OneDriveFolder).GetItemPath() + ":/" + Uri.EscapeDataString(m_Filename) + ":/" +
                                 (parentFolder.CloudProvider as CloudProviderOneDrive).GetPrefix() + "createUploadSession",
                       body, "POST");

                uploadUrl = (string)d["uploadUrl"];
                DateTime dt;
                // If the expiry does not parse, dt keeps its default value.
                DateTime.TryParse((string)d["expirationDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dt);
                sessionExpires = dt;
                // Storing the URL in State lets a caller save it and pass it back as extraState to
                // resume later.
                State = uploadUrl;
                pendingSessions[parentFolder.Id + ":/" + m_Filename] = uploadUrl;

                return true;
            }            
            catch (WebException ep)
            {
                string id = parentFolder.Id + ":/" + m_Filename;

                // On a 409 conflict, a session recorded for the same folder and name is deleted
                // and creation is tried again. DeleteUploadSession removes that key when it
                // succeeds, so a second 409 rethrows instead of repeating.
                if (ep.Message.Contains("409") && pendingSessions.ContainsKey(id) && DeleteUploadSession(pendingSessions[id]))
                {
                    return CreateUploadSession();
                }

                using (Stream errstream = ep.Response.GetResponseStream())
                {
                    using (StreamReader errreader = new StreamReader(errstream))
                    {
                    }
                }

                // A WebException that is not handled above is rethrown; any other failure returns
                // false.
                throw;
            }
            catch
            {
                return false;
            }
        }

        public override bool StartUpload()
        {
            if (string.IsNullOrEmpty(uploadUrl ))
            {
                if (!CreateUploadSession()) return false;
            }

            return SendNextChunk();
        }

        private bool SendNextChunk()
        {            
            m_HTTPRequest = null;
            m_UploadStream = null;

            try
            {
                // For example, with 10 MiB chunks and a 15,000,000-byte file, the second chunk
                // starts at 10485760 and its end of 20971519 is capped to 14999999. That gives a
                // ContentLength of 4514240 and a Content-Range of "bytes
                // 10485760-14999999/15000000".
                chunkEnd = uploadOffset + chunkSize - 1;
                if (chunkEnd > m_Size - 1) chunkEnd = m_Size - 1;

                // Both counters start at the chunk's offset so progress is measured against the
                // whole file, not just this chunk.
                m_TotalWritten = uploadOffset;
                m_SessionReceived = uploadOffset;

                Uri uri = new Uri(uploadUrl);

                ServicePoint sp = ServicePointManager.FindServicePoint(uri);
                // Turning off Expect: 100-continue sends each PUT body at once, with no wait for
                // an interim response.
                sp.Expect100Continue = false;

                // Any prooftoken and access_token in the session URL's query are removed from the
                // URL and sent as headers instead. Only the "&name=value" form is stripped.
                NameValueCollection nvc = HttpUtility.ParseQueryString(uri.Query);

                string prooftoken = nvc["prooftoken"];
                string access_token = nvc["access_token"];

                string clearurl = uploadUrl;

                if (!string.IsNullOrEmpty(prooftoken))
                {
                    clearurl = clearurl.Replace("&prooftoken=" + prooftoken, "");
                }
                if (!string.IsNullOrEmpty(access_token))
                {
                    clearurl = clearurl.Replace("&access_token=" + access_token, "");
                }

                m_HTTPRequest = WebRequest.Create(clearurl) as HttpWebRequest;

                if (!string.IsNullOrEmpty(access_token))
                {
                    m_HTTPRequest.Headers.Add("Authorization", "bearer " + access_token);
                }
                if (!string.IsNullOrEmpty(prooftoken))
                {
                    m_HTTPRequest.Headers.Add("X-PROOF_TOKEN", prooftoken);
                }
                                
                m_HTTPRequest.ContentLength = chunkEnd - uploadOffset + 1;
                
                m_HTTPRequest.Headers.Add("Content-Range", "bytes " + uploadOffset.ToString() + "-" + 
                    chunkEnd.ToString() + "/" + m_Size.ToString());
                m_HTTPRequest.Method = "PUT";
                m_HTTPRequest.KeepAlive = true;                
                // Allows about 4.3 minutes for each read or write, while the request as a whole
                // may take up to 24 hours.
                m_HTTPRequest.ReadWriteTimeout = 260000;
                m_HTTPRequest.Timeout = 86400000; //24h

                // With buffering off, chunk bytes go straight to the network instead of being held
                // in memory. This relies on ContentLength being set before GetRequestStream.
                m_HTTPRequest.AllowWriteStreamBuffering = false;

                m_UploadStream = m_HTTPRequest.GetRequestStream();

                m_ContinueUpload();
            }
            catch
            {
                return false;
            }

            return true;
        }

        override protected int m_GetMoreData()
        {
            // Bytes left in the current chunk, counted inclusively against chunkEnd. Each read is
            // capped at 40 KiB, so 100 bytes left gives one read of 100, and 0 is returned once
            // the chunk end is passed.
            long available = chunkEnd - m_TotalWritten + 1;

            if (available > 0)
            {
                return m_InputStream.Read(m_SendBuffer, 0, available > 40 * 1024 ? 40 * 1024 : (int)available);
            }
            else
            {
                return 0;
            }
        }        

        override protected bool m_ProcessResponse(string response)
        {
            // Runs on the service's final response, which describes the completed item; the
            // parent's cached list is updated from it.
            OneDriveItems.OneDriveFile uploadedFile = new OneDriveItems.OneDriveFile(new System.Web.Script.Serialization.JavaScriptSerializer() { 
               MaxJsonLength = Int32.MaxValue }.Deserialize<Dictionary<string, object>>(response), parentFolder);

            if (parentFolder.Files != null)
            {
                // Under the list's lock, any file with the same name is replaced so the list keeps
                // one entry per name. Since the list is already current, no folder refresh is
                // needed at the end.
                lock (parentFolder.Files)
                {
                    ICloudFile target = parentFolder.GetFileByName(uploadedFile.Name);

                    if (target != null)
                    {
                        parentFolder.Files.Remove(target);
                    }

                    parentFolder.Files.Add(uploadedFile);
                }
            }

            RefreshFolderOnFinish = false;

            return true;
        }

        internal static string ExtractRegexMatch(string text, string pattern, string result)
        {
            Regex regex = new Regex(pattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var match = regex.Match(text);

            if (match.Success)
            {
                return match.Result(result);
            }
            // An empty string means no match, which callers check through its length.
            return "";
        }

        override protected void m_ProcessErrorResponse(string content, WebResponse response)
        {
            base.m_ProcessErrorResponse(content, response);

            // Pulls the first "code" and "message" values from the error JSON; when a code exists,
            // they become an exception such as "abc: text".
            string code = ExtractRegexMatch(content, "\"code\":\\s*\"([^\"]+)", "${1}");
            string message = ExtractRegexMatch(content, "\"message\":\\s*\"([^\"]+)", "${1}");

            if (code.Length > 0)
            {
                throw new Exception(code + ": " + message);
            }
        }

        protected override void m_FinishUpload()
        {
            try
            {
                // The next chunk starts right after the one just sent; once that passes the last
                // byte, the upload is complete.
                uploadOffset = chunkEnd + 1;

                if (uploadOffset >= m_Size) //finished
                {                    
                    // The session is finished, so its entry is dropped, which keeps a later 409
                    // for this name from deleting it.
                    if (pendingSessions.ContainsKey(parentFolder.Id + ":/" + m_Filename))
                    {
                        pendingSessions.Remove(parentFolder.Id + ":/" + m_Filename);
                    }

                    base.m_FinishUpload();
                }
                else
                {
                    System.Net.WebResponse response = null;

                    try
                    {                        
                        // Closing the request stream and reading the full response ends this
                        // chunk's PUT before the next one is opened.
                        m_UploadStream.Close();
                        response = m_HTTPRequest.GetResponse();                        
                        System.IO.Stream respGet = response.GetResponseStream();
                        System.IO.StreamReader readerGet = new System.IO.StreamReader(respGet);
                        readerGet.ReadToEnd();
                        response.Close();
                        readerGet.Close();
                        respGet.Close();

                        if (!SendNextChunk())
                        {
                            m_AsyncError(new Exception("chunk error"));                            
                        }
                    }
                    catch (WebException ep)
                    {
                        using (Stream errstream = ep.Response.GetResponseStream())
                        {
                            using (StreamReader errreader = new StreamReader(errstream))
                            {
                                string m = errreader.ReadToEnd();

                                // A failed chunk clears the session, offset and State, so the next
                                // StartUpload opens a new session from byte 0.
                                uploadUrl = "";
                                uploadOffset = 0;
                                State = "";
                                // This throws if the error body has a code; otherwise the outer
                                // catch reports the rethrown WebException through m_AsyncError.
                                m_ProcessErrorResponse(m, ep.Response);
                                Console.WriteLine(m);
                            }
                        }

                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                m_AsyncError(ex);
            }
        }

        private bool DeleteUploadSession(string url)
        {            
            try
            {
                using (WebClient c = new WebClient())
                {                    
                    c.Encoding = System.Text.Encoding.UTF8;
                    // Deleting a session uses the provider's bearer token, not the token embedded
                    // in the session URL.
                    c.Headers.Add("Authorization", "Bearer " + (parentFolder.CloudProvider as CloudProviderOneDrive).GetToken());
                    c.UploadString(url, "DELETE", "");

                    if (pendingSessions.ContainsKey(parentFolder.Id + ":/" + m_Filename))
                    {
                        pendingSessions.Remove(parentFolder.Id + ":/" + m_Filename);
                    }

                    return true;
                }
            }            
            catch 
            {
                return false;
            }
        }

        public override void Cancel()
        {
            // Only sessions for non-seekable streams are deleted, because those can never be
            // resumed; a seekable stream's session is left for a later resume through State.
            if (!m_InputStream.CanSeek)
            {
                DeleteUploadSession(uploadUrl);
            }

            base.Cancel();
        }

        /// <summary>
        /// Static and shared by every instance, keyed by folder id + ":/" + file name, with the
        /// session URL as the value.
        /// </summary>
        static private Dictionary<string, string> pendingSessions = new Dictionary<string, string>();
    }
}
