/*
 * Uploads a file to a SharePoint folder through a resumable upload session, in fixed-size
 * segments. StartUpload opens a session unless fileData already holds an upload URL. StartNextData
 * then sends one PUT per segment, whose bytes come from m_GetMoreData, and m_FinishUpload advances
 * the offset and either completes the upload or starts the next segment. The session URL is
 * mirrored into State, and a static map keyed by parent id and file name remembers open sessions
 * so a conflicting one can be deleted and recreated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using CloudClient.Export;
using CloudClient.Model;
using OneDriveBusiness;
using OneDriveBusiness.Items;

namespace UploadHandlers
{
    /// <summary>
    /// All OneDrive logic based on http://dev.onedrive.com/
    /// </summary>
    internal class SharePointUploader : IHttpUploader
    {
        private ICloudFolder parent;
        private string uploadUrl;
        private DateTime expirationDateTime;
        private long nextExpectedRanges; //Index of the next byte that is expected to be uploaded. Used for resuming file upload after connection error
        private string fileData;
        /// <summary>
        /// Inclusive index of the last byte of the segment currently being sent.
        /// </summary>
        private long lastSuccessRange;
        /// <summary>
        /// Segments are 4,096,000 bytes, so a 10,000,000-byte file goes as 0-4095999,
        /// 4096000-8191999 and 8192000-9999999.
        /// </summary>
        private readonly long maxSegmentSize = 1000 * 4096;
        /// <summary>
        /// Static, so it is shared by every uploader in the process. The key is parent id + ":/" +
        /// file name and the value is that file's session URL.
        /// </summary>
        private static Dictionary<string, string> dicUploadLinks = new Dictionary<string, string>();

        public SharePointUploader(ICloudFolder parent, Stream stream, string fileName, long size, DateTime created, DateTime modified, string state)
            : base(stream, fileName, size, created, modified, state)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Queries the session URL held in State and takes the leading digits of the first
        /// nextExpectedRanges entry as the resume offset. For an entry of 26214400- it seeks the
        /// input stream to byte 26214400 and makes State the active session. Needs a seekable
        /// stream; any failure returns false and leaves fileData unchanged.
        /// </summary>
        private bool GetRangeFromTheServer()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    string result = client.DownloadString(State);
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    serializer.MaxJsonLength = Int32.MaxValue;
                    var dictionary = serializer.Deserialize<Dictionary<string, object>>(result);

                    var expectedRanges = (ArrayList)dictionary["nextExpectedRanges"];

                    string range = Regex.Match(expectedRanges[0] as string, "^\\d+").Result("$0");

                    nextExpectedRanges = long.Parse(range);

                    m_InputStream.Seek(nextExpectedRanges, SeekOrigin.Begin);

                    fileData = State;
                    return true;
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                using (Stream stream = ex.Response.GetResponseStream())
                using (StreamReader sr = new StreamReader(stream))
                {
                }
                return false;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Posts the file's creation and modification times in sortable s format to
        /// createUploadSession, addressed by the folder's resource path plus the escaped file name.
        /// The returned uploadUrl is stored in fileData, State and dicUploadLinks.
        /// </summary>
        private bool StartInitialSession()
        {
            try
            {
                string createdTimeParam =
                    "{" +
                    "\"fileSystemInfo\": {" +
                    "\"CreatedDateTime\": \"" + m_CreatedTime.ToString("s") + "\"," +
                    "\"LastModifiedDateTime\": \"" + m_UpdatedTime.ToString("s") + "\"" +
                    "}}";

                string relativePath = parent.FullPath;
                if (relativePath.StartsWith("root"))
                    relativePath = relativePath.Substring(4);
                if (relativePath.StartsWith("/"))
                    relativePath = relativePath.Substring(1);
                if (relativePath.Length > 0)
                    relativePath += "/";

                var resource = (((parent as OneDriveFolder).GetResourcePath()) + ":/" + Uri.EscapeDataString(m_Filename) + ":/createUploadSession");

                Dictionary<string, object> sesionResult = (parent.CloudProvider as CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness).RequestJson(resource, createdTimeParam, "POST");

                fileData = (string)sesionResult["uploadUrl"];
                DateTime dtkekw;
                // An expiration that cannot be parsed leaves DateTime.MinValue instead of
                // throwing.
                DateTime.TryParse((string)sesionResult["expirationDateTime"], null, DateTimeStyles.RoundtripKind, out dtkekw);
                expirationDateTime = dtkekw;
                State = fileData;
                dicUploadLinks[parent.Id + ":/" + m_Filename] = fileData;
            }
            catch (WebException ex)
            {
                // A message containing WebClientEx409 is treated as a session conflict: the
                // session remembered for this file is deleted and a new one is requested.
                // AbortUploadSession removes the map entry, so a second conflict falls through and
                // rethrows. Other web errors are rethrown to the caller, while non-web errors
                // return false.
                string fileKey = parent.Id + ":/" + m_Filename;
                if (ex.Message.Contains("WebClientEx409") && dicUploadLinks.ContainsKey(fileKey) &&
                    AbortUploadSession(dicUploadLinks[fileKey])) //Resource conflict
                {
                    return StartInitialSession();
                }
                if (ex.Response != null)
                using (Stream stream = ex.Response.GetResponseStream())
                using (StreamReader sr = new StreamReader(stream))
                {
                }

                throw;
            }
            catch
            {
                return false;
            }

            return true;
        }

        public override bool StartUpload()
        {
            // A non-empty fileData means a session already exists, so only the next segment is
            // sent.
            if (string.IsNullOrEmpty(fileData))
            {
                if (!StartInitialSession())
                    return false;
            }

            return StartNextData();
        }

        /// <summary>
        /// Prepares one PUT covering nextExpectedRanges through lastSuccessRange, opens the request
        /// stream and hands control to m_ContinueUpload. m_TotalWritten and m_SessionReceived are
        /// reset to the segment start so byte counting lines up with the stream position. Returns
        /// false on any failure.
        /// </summary>
        private bool StartNextData()
        {
            m_HTTPRequest = null;
            m_UploadStream = null;
            try
            {
                lastSuccessRange = nextExpectedRanges + maxSegmentSize - 1;
                if (lastSuccessRange > m_Size - 1) //Last segment could be less tahn maxSegmentSize
                    lastSuccessRange = m_Size - 1;

                m_TotalWritten = nextExpectedRanges;
                m_SessionReceived = nextExpectedRanges;

                Uri oneDriveUploadLink = new Uri(fileData);
                ServicePoint sp = ServicePointManager.FindServicePoint(oneDriveUploadLink);
                // Turning off Expect100Continue for the upload host sends the segment body without
                // waiting for a 100 Continue reply.
                sp.Expect100Continue = false;
                // If the upload URL carries ps or wtrealm query parameters, they are also sent as
                // headers, and the wtrealm pair is removed from the URL the request is made to.
                NameValueCollection queryParams = HttpUtility.ParseQueryString(oneDriveUploadLink.Query);
                string ps = queryParams["ps"];
                string wtrealm = queryParams["wtrealm"];
                string cleanFileData = fileData;
                if (!string.IsNullOrEmpty(ps))
                {
                    cleanFileData.Replace("ps=" + ps, "");
                }
                if (!string.IsNullOrEmpty(wtrealm))
                {
                    cleanFileData = cleanFileData.Replace("wtrealm=" + wtrealm, "");
                }

                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(cleanFileData);

                if (!string.IsNullOrEmpty(wtrealm))
                {
                    m_HTTPRequest.Headers.Add(HttpRequestHeader.Authorization, "&wtrealm=" + wtrealm);
                }
                if (!string.IsNullOrEmpty(ps))
                {
                    m_HTTPRequest.Headers.Add("ps", ps);
                }
                // With write buffering off, ContentLength must equal the segment length exactly;
                // for 4096000-8191999 it is 4096000, and the header reads bytes
                // 4096000-8191999/total.
                m_HTTPRequest.ContentLength = lastSuccessRange - nextExpectedRanges + 1;
                m_HTTPRequest.Headers.Add(HttpRequestHeader.ContentRange, "bytes " + nextExpectedRanges + "-" + lastSuccessRange + "/" + m_Size);

                m_HTTPRequest.Method = "PUT";
                m_HTTPRequest.KeepAlive = true;
                m_HTTPRequest.ReadWriteTimeout = 260000;
                // Allows 24 hours for the whole request and 260 seconds for any single read or
                // write.
                m_HTTPRequest.Timeout = 86400000;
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

        /// <summary>
        /// Reads at most 40 KB per call and never past lastSuccessRange, so each PUT carries
        /// exactly its segment. With m_TotalWritten at 4096000 and lastSuccessRange at 8191999,
        /// 4096000 bytes are left and 40960 are requested. Returns 0 once m_TotalWritten passes the
        /// segment end.
        /// </summary>
        protected override int m_GetMoreData()
        {
            long bytesLeft = lastSuccessRange - m_TotalWritten + 1;

            if (bytesLeft > 0)
                return m_InputStream.Read(m_SendBuffer, 0, (bytesLeft > 40 * 1024 ? 40 * 1024 : (int)bytesLeft));
            return 0;
        }

        /// <summary>
        /// Turns the final response's item JSON into a OneDriveFile and swaps it into the parent's
        /// cached Files list, replacing any file of the same name. This is done under a lock on
        /// that list, and RefreshFolderOnFinish is then cleared.
        /// </summary>
        protected override bool m_ProcessResponse(string response)
        {
            var serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = Int32.MaxValue;
            var dictionary = serializer.Deserialize<Dictionary<string, object>>(response);
            var newFile = new OneDriveFile(dictionary, parent);

            if (parent.Files != null)
            {
                lock (parent.Files)
                {
                    ICloudFile toRemove = parent.Files.Find((@file) => @file.Name == newFile.Name);
                    if (toRemove != null)
                        parent.Files.Remove(toRemove);
                    parent.Files.Add(newFile);
                }
            }
            RefreshFolderOnFinish = false;
            return true;
        }

    /// <summary>
    /// Applies the replacement pattern to the first case-insensitive, single-line match, or returns
    /// an empty string when nothing matches.
    /// </summary>
    internal static string ExtractMatch(string serializedException, string pattern, string replacement)
    {
        Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        Match match =
        regex.Match(serializedException);
        if (match.Success)
        {
          return match.Result(replacement);
        }
        return "";
    }


        protected override void m_ProcessErrorResponse(string response, WebResponse wrsp)
        {
            base.m_ProcessErrorResponse(response, wrsp);
            // Pulls the first message and code string values out of the error JSON. When a message
            // is found, it is thrown as an exception whose text is the message, then (, then the
            // code.
            string message = ExtractMatch(response, "\"message\":\\s*\"(.*?)\"", "$1");
            string code = ExtractMatch(response, "\"code\":\\s*\"(.*?)\"", "$1");

            if (message.Length > 0)
                throw new Exception(message + "(" + code);
        }

        /// <summary>
        /// Moves nextExpectedRanges past the segment just written. If that reaches m_Size, the
        /// session entry is forgotten and the base class finishes. Otherwise the intermediate
        /// response is read and discarded, and the next segment is started. Any exception is
        /// reported through m_AsyncError.
        /// </summary>
        protected override void m_FinishUpload()
        {
            try
            {
                nextExpectedRanges = this.lastSuccessRange + 1;
                if (nextExpectedRanges >= this.m_Size)
                {
                    if (dicUploadLinks.ContainsKey(parent.Id + ":/" + m_Filename))
                        dicUploadLinks.Remove(parent.Id + ":/" + m_Filename);
                    base.m_FinishUpload();
                    return;
                }



                WebResponse wrsp = null;
                try
                {
                    m_UploadStream.Close();
                    wrsp = m_HTTPRequest.GetResponse();
                    Stream stream = wrsp.GetResponseStream();
                    StreamReader sr = new StreamReader(stream);
                    string responseText = sr.ReadToEnd();
                    wrsp.Close();
                    sr.Close();
                    stream.Close();
                    if (!StartNextData())
                        m_AsyncError(new Exception("Cant continue uploading"));
                }
                catch (WebException ex)
                {
                    // A failed segment clears fileData, the offset and State, so a later
                    // StartUpload opens a new session and restarts its ranges at byte 0. An error
                    // body with a message is rethrown as an exception by m_ProcessErrorResponse;
                    // otherwise the WebException is rethrown. Either way the outer catch passes it
                    // to m_AsyncError.
                    fileData = "";
                    nextExpectedRanges = 0;
                    State = "";
                    if (ex.Response != null)
                    using (Stream stream = ex.Response.GetResponseStream())
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        var resp = sr.ReadToEnd();
                        m_ProcessErrorResponse(resp, ex.Response);
                        Console.WriteLine(resp);
                    }
                    throw;
                }

            }
            catch (Exception x)
            {

                m_AsyncError(x);
            }

        }

        /// <summary>
        /// Deletes an upload session by sending DELETE to its URL with a bearer token. On success
        /// it forgets this file's entry in dicUploadLinks; any error returns false.
        /// </summary>
        private bool AbortUploadSession(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = System.Text.Encoding.UTF8;

                    client.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + (parent.CloudProvider as CloudClientOneDriveForBusiness.CloudProviderOneDriveForBusiness).GetAccessToken()
                    );

                    client.UploadString(url, "DELETE", "");
                    if (dicUploadLinks.ContainsKey(parent.Id + ":/" + m_Filename))
                        dicUploadLinks.Remove(parent.Id + ":/" + m_Filename);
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
            // The server session is deleted only when the input stream cannot seek. Such an upload
            // cannot be resumed by seeking to nextExpectedRanges, while seekable uploads keep
            // their session.
            if (!m_InputStream.CanSeek)
            {
                AbortUploadSession(fileData);
            }
            base.Cancel();
        }
    }
}
