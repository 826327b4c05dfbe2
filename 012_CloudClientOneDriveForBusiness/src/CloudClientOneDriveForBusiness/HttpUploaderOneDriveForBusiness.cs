/*
 * Uploads a stream into a cloud folder in resumable chunks through an upload session. StartUpload
 * opens a session with StartPost unless Posturl already holds one, then NextPost sends one chunk
 * as a PUT. The base class pumps that chunk's bytes through m_GetMoreData. m_FinishUpload then
 * either starts the next chunk or completes the upload, and m_ProcessResponse puts the resulting
 * file into the folder's cached file list. Session URLs are remembered in a static map keyed by
 * folder Id plus "/" plus filename, so every uploader instance sees the same map.
 */
using CloudClient.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace CloudClientOneDriveForBusiness
{
    class HttpUploaderOneDriveForBusiness : IHttpUploader
    {
        private ICloudFolder m_folder;
        private string Postrequest;
        /// <summary>
        /// Holds the session's expiration time parsed from the creation response.
        /// </summary>
        private DateTime Postrequestdate;
        /// <summary>
        /// Offset of the first byte of the chunk being sent.
        /// </summary>
        private long RecourFrom;
        /// <summary>
        /// The upload session URL; an empty value makes StartUpload create a new session.
        /// </summary>
        private string Posturl;
        /// <summary>
        /// Offset of the last byte of the current chunk, inclusive.
        /// </summary>
        private long RecourTo;
        private static Dictionary<string, string> m_continuePost = new Dictionary<string, string>();

        /// <summary>
        /// Resumes an existing session. It GETs the URL in State and takes the start of the first
        /// "nextExpectedRanges" entry; for example, "26214400-" gives RecourFrom 26214400. It then
        /// seeks the input stream there and adopts State as Posturl, so the next NextPost continues
        /// from that byte. Any failure returns false.
        /// </summary>
        private bool DoPost()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = System.Text.Encoding.UTF8;
                    client.Headers.Add("Authorization", "Bearer " + (m_folder.CloudProvider as CloudProviderOneDriveForBusiness).AccessToken);

                    string response;

                    response = client.DownloadString(State);

                    var js = new JavaScriptSerializer();

                    js.MaxJsonLength = int.MaxValue;

                    var viperObjectEx = js.Deserialize<Dictionary<string, object>>(response);

                    ArrayList viperObject = (ArrayList)viperObjectEx["nextExpectedRanges"];

                    string sFirstPart = viperObject[0] as string;

                    string ss = Regex.Match(sFirstPart, "([0-9]*)-([0-9]*)").Result("$1");

                    RecourFrom = long.Parse(ss);

                    m_InputStream.Seek(RecourFrom, SeekOrigin.Begin);

                    Posturl = State;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a session that renames on conflict and records its URL in Posturl, State and the
        /// static map. On a WebException whose message contains "416", a remembered URL for this
        /// file is sent an empty PUT through CreateShared, and creation is retried once.
        /// CreateShared removes the map entry when it succeeds, so a second 416 is rethrown instead
        /// of recursing again. Other WebExceptions are rethrown, and any other exception returns
        /// false.
        /// </summary>
        private bool StartPost()
        {
            try
            {
                string method = "POST";

                var dicdata = (m_folder.CloudProvider as CloudProviderOneDriveForBusiness).CreateFolder2(CloudProviderOneDriveForBusiness.Graph_path_children + m_folder.Id + "/" + Uri.EscapeDataString(this.m_Filename) + ":/createUploadSession", method, "{\"@microsoft.graph.conflictBehavior\": \"rename\"}");

                Posturl = (string)dicdata["uploadUrl"];
                DateTime dt;

                // If parsing fails, dt keeps the default DateTime value.
                DateTime.TryParse((string)dicdata["expirationDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out dt);
                Postrequestdate = dt;
                State = Posturl;

                m_continuePost[m_folder.Id + "/" + this.m_Filename] = Posturl;
            }
            catch (WebException e)
            {
                string tmpPostID = m_folder.Id + "/" + this.m_Filename;
                if (e.Message.Contains("416") && m_continuePost.ContainsKey(tmpPostID) && CreateShared(m_continuePost[tmpPostID]))
                {
                    return StartPost();
                }

                if (e.Response != null)
                using (Stream responseStream = e.Response.GetResponseStream())
                using (StreamReader reader = new StreamReader(responseStream))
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

        /// <summary>
        /// A Posturl already set, for example by DoPost, reuses that session instead of creating a
        /// new one.
        /// </summary>
        public override bool StartUpload()
        {
            if (string.IsNullOrEmpty(Posturl))
            {
                if (!StartPost())
                {
                    return false;
                }
            }

            return NextPost();
        }

        private bool NextPost()
        {
            m_HTTPRequest = null;
            m_UploadStream = null;

            try
            {
                // Chunks are 10 MiB with an inclusive end. With m_Size 26214400, the third chunk
                // starts at 20971520 and its end of 31457279 is clamped to 26214399, giving a
                // ContentLength of 5242880.
                RecourTo = RecourFrom + 10 * 1024 * 1024 - 1;

                if (RecourTo > (m_Size - 1))
                    RecourTo = m_Size - 1;

                // Progress counters start at the chunk's offset, so the totals include bytes sent
                // in earlier chunks.
                m_TotalWritten = RecourFrom;
                m_SessionReceived = RecourFrom;

                Uri httpPostUri = new Uri(Posturl);
                ServicePoint httpPostServicePoint = System.Net.ServicePointManager.FindServicePoint(httpPostUri);

                // Turning off Expect100Continue for this host sends the body without waiting for a
                // 100-Continue reply.
                httpPostServicePoint.Expect100Continue = false;

                m_HTTPRequest = (HttpWebRequest)HttpWebRequest.Create(Posturl);

                m_HTTPRequest.Headers.Add("Authorization", "Bearer " + (m_folder.CloudProvider as CloudProviderOneDriveForBusiness).AccessToken);

                m_HTTPRequest.ContentLength = RecourTo - RecourFrom + 1;

                m_HTTPRequest.Headers.Add("Content-Range", "bytes " + RecourFrom + "-" + RecourTo + "/" + m_Size);

                m_HTTPRequest.Method = "PUT";
                m_HTTPRequest.KeepAlive = false;
                m_HTTPRequest.ReadWriteTimeout = 260 * 1000;
                m_HTTPRequest.Timeout = 24 * 60 * 60 * 1000;
                // With buffering off, the body streams straight out, so the bytes written must
                // match ContentLength exactly.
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
        /// Supplies the next piece of the current chunk, at most 40960 bytes and never past
        /// RecourTo. At position 10485000 with RecourTo 10485759, it reads 760 bytes, and a return
        /// of 0 marks the chunk as complete.
        /// </summary>
        protected override int m_GetMoreData()
        {
            long iNotTransferredBytes = RecourTo - m_InputStream.Position + 1;

            if (iNotTransferredBytes > 0)
            {
                return m_InputStream.Read(m_SendBuffer, 0, iNotTransferredBytes > 40960 ? 40960 : (int)iNotTransferredBytes);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Builds a file object from the final JSON response and replaces any cached entry with the
        /// same name under a lock on the list. Because the cache is now current,
        /// RefreshFolderOnFinish is cleared.
        /// </summary>
        protected override bool m_ProcessResponse(string response)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();

            js.MaxJsonLength = int.MaxValue;

            var viperObjectEx = js.Deserialize<Dictionary<string, object>>(response);
            var newFile = new CloudFileOneDriveForBusiness(viperObjectEx, m_folder);
            if (m_folder.Files != null)
            {
                lock (m_folder.Files)
                {
                    var oldFile = m_folder.Files.Find((file) => file.Name == newFile.Name);

                    if (oldFile != null)
                    {
                        m_folder.Files.Remove(oldFile);
                    }

                    m_folder.Files.Add(newFile);
                }
            }

            RefreshFolderOnFinish = false;

            return true;
        }

        /// <summary>
        /// Returns the formatted groups of the first case-insensitive match, or "" when nothing
        /// matches.
        /// </summary>
        internal static string ParseString(string strSource, string strRegex, string strFormat)
        {
            Regex r = new Regex(strRegex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match m = r.Match(strSource);

            if (m.Success)
                return m.Result(strFormat);        // Return the resulting string according to the specified format.
            else
                return "";
        }

        /// <summary>
        /// Pulls the first "message" and "code" string values out of the JSON text by regex. It
        /// throws only when a message was found; otherwise it returns after the base handling.
        /// </summary>
        protected override void m_ProcessErrorResponse(string response)
        {
            base.m_ProcessErrorResponse(response);
            string description = ParseString(response, "message\":\"([^\"]*)\"", "$1");
            string code = ParseString(response, "code\":\"([^\"]*)\"", "$1");
            if (description.Length > 0)
                throw new Exception(description + " (" + code + ")");
        }

        /// <summary>
        /// Moves RecourFrom past the chunk just sent. Once that reaches m_Size, the remembered
        /// session is dropped and the base class finishes the upload. Otherwise the intermediate
        /// response is read and discarded and NextPost sends the next chunk. Every exception ends
        /// up in m_AsyncError.
        /// </summary>
        protected override void m_FinishUpload()
        {
            try
            {
                RecourFrom = RecourTo + 1;

                if (RecourFrom >= m_Size)
                {
                    if (m_continuePost.ContainsKey(m_folder.Id + "/" + this.m_Filename))
                        m_continuePost.Remove(m_folder.Id + "/" + this.m_Filename);
                    base.m_FinishUpload();
                }
                else
                {
                    WebResponse httpRes = null;
                    try
                    {
                        m_UploadStream.Close();
                        httpRes = m_HTTPRequest.GetResponse();
                        Stream responseStream = httpRes.GetResponseStream();
                        StreamReader Sr = new StreamReader(responseStream);
                        Sr.ReadToEnd();
                        httpRes.Close();
                        Sr.Close();
                        responseStream.Close();
                        if (!NextPost())
                        {
                            m_AsyncError(new Exception("Internal exception"));
                        }
                    }
                    catch (WebException e)
                    {
                        // Reset continue works flags

                        Posturl = "";
                        RecourFrom = 0;
                        State = "";
                        // Read response
                        if (e.Response != null)
                        using (Stream responseStream = e.Response.GetResponseStream())
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            string response = reader.ReadToEnd();
                            // This may throw a more descriptive exception built from the server's
                            // message, which replaces the rethrow below.
                            m_ProcessErrorResponse(response);
                            Console.WriteLine(response);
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
        /// <summary>
        /// Sends an empty PUT to the given session URL and, on success, forgets the session
        /// remembered for this file. Any failure returns false.
        /// </summary>
        private bool CreateShared(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = System.Text.Encoding.UTF8;
                    client.Headers.Add("Authorization", "Bearer " + (m_folder.CloudProvider as CloudProviderOneDriveForBusiness).AccessToken);

                    client.UploadString(url, "PUT", "");

                    if (m_continuePost.ContainsKey(m_folder.Id + "/" + this.m_Filename))
                        m_continuePost.Remove(m_folder.Id + "/" + this.m_Filename);

                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public override void Cancel()
        {
            // Resuming depends on seeking in DoPost, so for a non-seekable input the session URL
            // is given an empty PUT before the base cancel.
            if (!m_InputStream.CanSeek)
            {
                CreateShared(Posturl);
            }

            base.Cancel();
        }
    }
}
