/*
 * Uploads a file to a OneDrive for Business folder through an upload session, sending it in PUT
 * chunks of at most 10485760 bytes. StartUpload creates the session if needed and calls
 * SendNextChunk, which opens a request covering m_RangeStart..m_RangeEnd. m_GetMoreData supplies
 * bytes only up to m_RangeEnd. m_FinishUpload then advances the range and either sends the next
 * chunk or finishes. The session URL is also recorded in a static map, so a later 429 response can
 * delete the stale session and retry. The final JSON reply becomes a OneDriveFile that replaces
 * any same-named entry in the folder's cached file list.
 */
using System;
using CloudClient.Model;
using System.Net;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using CloudClient.Export;
using CloudClientOneDriveForBusiness;

using AirExplorer.Engine;
using OneDriveForBusiness.Items;
using OneDriveBusinessFolders;

namespace App.Uploads
{
    class OneDriveUploader : IHttpUploader
    {
        private ICloudFolder m_Folder;
        
        private DateTime m_SessionExpiration;
        /// <summary>
        /// First byte of the chunk being sent; it must match the input stream's position, because
        /// m_GetMoreData reads sequentially from that position.
        /// </summary>
        private long m_RangeStart;
        private string m_SessionUrl;

        /// <summary>
        /// Inclusive last byte of the current chunk, clamped to m_Size - 1.
        /// </summary>
        private long m_RangeEnd;
        /// <summary>
        /// Static, so it is shared by every uploader instance. The key is folder Id + "/" + file
        /// name and the value is that upload's session URL.
        /// </summary>
        private static Dictionary<string, string> s_SessionUrls = new Dictionary<string, string>();

        /// <summary>
        /// Downloads the URL in State and reads the first entry of the "Keys" array. The text after
        /// "challenge=" is parsed as the next start offset, and the input stream is seeked to it.
        /// Any error returns false.
        /// </summary>
        private bool ResumeSession()
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Encoding = System.Text.Encoding.UTF8;
                    
                    string result =  client.DownloadString(State);

                    JavaScriptSerializer ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
                    var dejson = ser.Deserialize<Dictionary<String, Object>>(result);

                    ArrayList asd = (ArrayList)dejson["Keys"];
                    string First = (string)asd[0];

                    string newUploadUrl = Regex.Match(First, @"challenge=([^ &]*)").Result("$1");

                    m_RangeStart = Int64.Parse(newUploadUrl);

                    m_InputStream.Seek(m_RangeStart, SeekOrigin.Begin);
                    m_SessionUrl = State;
                }

                return true;
            }
            catch(WebException e)
            {
                if (e.Response != null)
                using (var responseStream = e.Response.GetResponseStream())
                using (var reader = new StreamReader(responseStream))
                {
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        private bool CreateSession()
        {
            try
            {

                string path = m_Folder.FullPath;
                if(path.StartsWith("/drive")) { path = path.Substring(4); }
                if (path.StartsWith("/")) { path = path.Substring(1); }
                if(path.Length>0) { path = path + "/"; }


                
                // Builds the item path, then the escaped file name, then ":/createUploadSession",
                // and asks the provider's Gk to post it; the reply's uploadUrl becomes the session
                // used by every chunk.
                Dictionary<String, Object> dejson = (m_Folder.CloudProvider as CloudProviderOneDriveForBusiness).Gk((m_Folder as OneDriveFolder).BuildItemPath() + "/" + Uri.EscapeDataString(m_Filename) + ":/createUploadSession", "", "application/json");

                
                m_SessionUrl = (string)dejson["uploadUrl"];
                DateTime aye;
                // RoundtripKind keeps the time zone kind from the ISO string; if parsing fails,
                // the value stays default(DateTime).
                DateTime.TryParse((string)dejson["expirationDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out aye);
                m_SessionExpiration = aye;
                State = m_SessionUrl;
                
                s_SessionUrls[m_Folder.Id + "/" + m_Filename] = m_SessionUrl;
            }
            catch (WebException e)
            {
                string key = m_Folder.Id + "/" + m_Filename;
                // On a 429 with a recorded session for this folder and file, that session is
                // deleted and creation retried. A successful delete removes the key, so a second
                // 429 cannot recurse again through the same entry.
                if (e.Message.Contains("(429)") && s_SessionUrls.ContainsKey(key))
                {

                    if (DeleteSession(s_SessionUrls[key]))
                    {
                        return CreateSession();
                    }
                }

                if (e.Response != null)
                using (var responseStream = e.Response.GetResponseStream())
                using (var reader = new StreamReader(responseStream))
                {
                }

                // Other web errors propagate to the caller; non-web errors return false.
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
            // An existing session URL is reused, so only the first call creates one.
            if (string.IsNullOrEmpty(m_SessionUrl))
            {
                if (!CreateSession()) { return false; }
            }


            return SendNextChunk();
        }

        private bool SendNextChunk()
        {
            m_HTTPRequest = null;
            m_UploadStream = null;
            try
            {
                // Example: with m_Size 25000000, the chunks are 0-10485759, 10485760-20971519, and
                // 20971520-24999999 after clamping, so the last ContentLength is 4028480.
                m_RangeEnd = m_RangeStart + 10485760-1;
                
                if (m_RangeEnd > m_Size - 1) { m_RangeEnd = m_Size - 1; }
                // Progress counters are reset to the chunk start, so bytes already confirmed by
                // earlier chunks count as sent.
                m_TotalWritten = m_RangeStart;
                m_SessionReceived = m_RangeStart;

                Uri uri = new Uri(m_SessionUrl);
                

                ServicePointManager.FindServicePoint(uri).Expect100Continue = false;
                var encoded = System.Web.HttpUtility.ParseQueryString(uri.Query);

                string extraHedID = encoded["@extraHed.id"];
                string extraHedSid = encoded["@extraHed.sid"];

                string uploadUrl = m_SessionUrl;
                
                // The @extraHed.id and @extraHed.sid query values are removed from the URL and
                // sent as headers instead.
                if (!String.IsNullOrEmpty(extraHedID))
                {
                    uploadUrl = uploadUrl.Replace("&@extraHed.id=" + extraHedID, "");
                }
                if (!String.IsNullOrEmpty(extraHedSid))
                {
                    uploadUrl = uploadUrl.Replace("&@extraHed.sid=" + extraHedSid, "");
                }

                m_HTTPRequest = (HttpWebRequest)WebRequest.Create(uploadUrl);

                if (!String.IsNullOrEmpty(extraHedSid))
                {
                    m_HTTPRequest.Headers.Add("Authorization", "AQI=" + extraHedSid);
                }
                if (!String.IsNullOrEmpty(extraHedID))
                {
                    m_HTTPRequest.Headers.Add("X-NCLufi-ext-id", extraHedID);
                }

                // ContentLength must be set before GetRequestStream because write buffering is
                // off, so the body is streamed directly.
                m_HTTPRequest.ContentLength = m_RangeEnd - m_RangeStart + 1;


                // Example header for the second chunk above: "bytes 10485760-20971519/25000000".
                m_HTTPRequest.Headers.Add("Content-Range", "bytes " + m_RangeStart + "-" + m_RangeEnd.ToString() + "/" + m_Size.ToString());
                m_HTTPRequest.Method = "PUT";
                m_HTTPRequest.KeepAlive = true;
                m_HTTPRequest.ReadWriteTimeout = 260000;
                m_HTTPRequest.Timeout = 86400000;
                m_HTTPRequest.AllowWriteStreamBuffering = false;


                m_UploadStream = m_HTTPRequest.GetRequestStream();
                m_ContinueUpload();
            }
            catch
            {
                // Any failure while opening the chunk request returns false rather than throwing.
                return false;
            }
            return true;
        }

        protected override int m_GetMoreData()
        {
            // Example: Position 10485000 with m_RangeEnd 10485759 gives 760, so at most 760 bytes
            // are read. Returning 0 once the chunk is exhausted keeps each PUT within its
            // Content-Range.
            long soZer = m_RangeEnd - m_InputStream.Position + 1;
            
            if (soZer > 0)
            {
                return m_InputStream.Read(m_SendBuffer, 0, (soZer > 320 * 128) ? 320 * 128 : (int)soZer);// 320*128 = 40960
            }
            else
            {
                return 0;
            }
        }

        protected override bool m_ProcessResponse(string response)
        {

            JavaScriptSerializer ser = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
            var dejson = ser.Deserialize<Dictionary<String, Object>>(response);

            // The reply JSON is turned into a file object, which gets the local created and
            // updated times.
            ICloudFile newFile = new OneDriveFile(dejson, m_Folder);
            newFile.Touch(m_CreatedTime, m_UpdatedTime);
            
            
            if (m_Folder.Files != null)
            {
                // The cached list is locked while any file with the same name is swapped for the
                // new one, so an overwrite never leaves two entries.
                lock (m_Folder.Files)
                {
                    var oldFile = m_Folder.Files.Find(file => file.Name == newFile.Name);
                    if (oldFile != null) { m_Folder.Files.Remove(oldFile); }
                    m_Folder.Files.Add(newFile);
                }
            }

            // The cached list is already updated, so no folder refresh is requested.
            RefreshFolderOnFinish = false;
            return true;
        }
        internal static String ExtractFirstMatch(string input, string pattern, string replacement)
        {
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match match = regex.Match(input);
            // Returns an empty string when the pattern does not match, which callers treat as
            // absent.
            return match.Success ? match.Result(replacement) : "";
        }

        protected override void m_ProcessErrorResponse(string response, WebResponse webResponse)
        {
            base.m_ProcessErrorResponse(response, webResponse);

            // Lazy captures take the first "code" and "message" values in the JSON text.
            string errorCode = ExtractFirstMatch(response, @"""code"":""(.*?)""", "$1");
            string errorMsg = ExtractFirstMatch(response, @"""message"":""(.*?)""", "$1");
            // An error body with a code becomes an exception "code__message"; otherwise only the
            // base handling applies.
            if (errorCode.Length > 0)
            {
                throw new Exception(errorCode + "__" + errorMsg);
            }
        }
        protected override void m_FinishUpload()
        {
            try
            {

                // Runs after a chunk's bytes are written; moving the start past the inclusive end
                // selects the next chunk.
                m_RangeStart = m_RangeEnd + 1;
                if (m_RangeStart >= m_Size)
                {
                    // The whole file has been sent, so the session record is dropped and the base
                    // class completes the upload.
                    if (s_SessionUrls.ContainsKey(m_Folder.Id + "/" + m_Filename))
                    {
                        s_SessionUrls.Remove(m_Folder.Id + "/" + m_Filename);
                    }
                    base.m_FinishUpload();
                }
                else
                {
                    WebResponse response = null;
                    try
                    {
                        // Closing the request stream completes this PUT. The intermediate reply is
                        // read and discarded before the next chunk is sent over the same session.
                        m_UploadStream.Close();
                        response = m_HTTPRequest.GetResponse();
                        Stream responseStream = response.GetResponseStream();
                        StreamReader reader = new StreamReader(responseStream);
                        reader.ReadToEnd();
                        response.Close();
                        reader.Close();
                        responseStream.Close();

                        if (!SendNextChunk())
                        {
                            m_AsyncError(new Exception("Continue failed"));
                        }


                    }
                    catch (WebException e)
                    {
                        // The session and offset are cleared, so a later StartUpload creates a new
                        // session and restarts from byte 0.
                        m_SessionUrl = "";
                        m_RangeStart = 0;
                        State = "";
                        if (e.Response != null)
                        using (var responseStream = e.Response.GetResponseStream())
                        using (var reader = new StreamReader(responseStream))
                        {
                            string body = reader.ReadToEnd();
                            // This may throw a more specific error from the body, replacing the
                            // rethrow below.
                            m_ProcessErrorResponse(body, e.Response);
                            Console.WriteLine(body);
                        }

                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure in this method is reported through m_AsyncError rather than thrown
                // to the caller.
                m_AsyncError(ex);
            }


        }
        private bool DeleteSession(string link)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Encoding = System.Text.Encoding.UTF8;
                    // The session URL is deleted with the provider's bearer token from GN(). After
                    // that, the record for the current folder and file is removed, whatever link
                    // was passed.
                    client.Headers.Add("Authorization", "Bearer " + (m_Folder.CloudProvider as CloudProviderOneDriveForBusiness).GN());
                    client.UploadString(link, "DELETE", "");


                    if (s_SessionUrls.ContainsKey(m_Folder.Id + "/" + m_Filename))
                    {
                        s_SessionUrls.Remove(m_Folder.Id + "/" + m_Filename);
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
            // The session is deleted only when the input stream cannot seek; base cancellation
            // follows in both cases.
            if (!m_InputStream.CanSeek)
            {
                DeleteSession(m_SessionUrl);
            }
            base.Cancel();
        }
    }
}
