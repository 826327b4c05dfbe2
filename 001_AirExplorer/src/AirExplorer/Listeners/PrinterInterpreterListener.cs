/*
 * Uploads a file's stream to Google Drive v2 with the resumable protocol, in chunks whose size
 * depends on the file length. SortBatchCreator first tries to resume a stored session URI through
 * ViewProperty. Otherwise it opens a new session, updating a same-named file in the folder or
 * creating one, and starts the first chunk. CreateBatchCreator supplies the bytes of the current
 * chunk and returns 0 at its end; EnableBatchCreator then sends the chunk and uses the server's
 * Range header to start the next one through DeleteProperty. CompareBatchDescriptor stores the
 * finished file's JSON in the shared file list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Web;
using System.Threading;
using AirExplorer.Expressions;
using Renci.Common;
using AirExplorer.Annotations;
using System.ComponentModel;
using System.Web.Script.Serialization;
using AirExplorer.Serialization;
using AirExplorer.Containers;
using System.Text.RegularExpressions;

namespace AirExplorer.Listeners
{ 
    internal class PrinterInterpreterListener : Properties.TagPredicate
    {
        /// <summary>
        /// Supplies the access token, the target folder Id used as parent, and the Files list that
        /// is locked while searched or changed.
        /// </summary>
        Lists.AccountTokenList rulesRule;
        /// <summary>
        /// The resumable session URI: it is seeded from the constructor's last argument and
        /// replaced by the Location header when a new session opens.
        /// </summary>
        string _MappingRule;
        /// <summary>
        /// The chunk size in bytes, fixed in the constructor.
        /// </summary>
        readonly long containerRule;
        /// <summary>
        /// The inclusive index of the last byte of the current chunk; CreateBatchCreator stops
        /// reading once the stream passes it.
        /// </summary>
        long composerRule;

        public PrinterInterpreterListener(Lists.AccountTokenList config, Stream cont, string tag, long columnvar12, DateTime param3, DateTime selection4, string counter5) : base(cont, tag, columnvar12, param3, selection4, counter5)
        {
            this.rulesRule = config;
            this._MappingRule = counter5;

            // m_ClassCode is the total upload length, as it is sent after the slash in every
            // Content-Range; for example, a 700 MB file falls between 512 MB and 1 GB and gets 40
            // MB chunks.
            if (m_ClassCode <= 1024 * 1024 * 1024)
            {
                if (m_ClassCode <= 512 * 1024 * 1024)
                    containerRule = (long)10 * 1024 * 1024; //10 MB chunks for files up to 512MB
                else containerRule = (long)40 * 1024 * 1024; //40MB chunks for files up to 1GB
            }
            else
                containerRule = (long)70 * 1024 * 1024; //70MB chunks for files above 1GB
        }
        private bool ViewProperty()
        {
            if (_MappingRule != null && _MappingRule.Length > 0)
            {
                // Resuming needs a seek to the server's offset, so a non-seekable stream cannot
                // resume.
                if (this.valueCode.CanSeek == false)
                    return false;
                try
                {
                    long res_size = 0;
                    using (WebClient client = new WebClient())
                    {
                        client.Headers.Add("Content-Range", "bytes */" + this.m_ClassCode);
                        client.Headers.Add("Authorization", "Bearer " + (this.rulesRule.SetupMap() as Expressions.FieldRule).AccessToken);
                        try
                        {
                            string result = client.UploadString(_MappingRule, "PUT", "");
                            // A drive#file body means the server already holds the whole file, so
                            // completion is raised without sending more data.
                            if (result.Contains("\"kind\": \"drive#file\""))
                                UpdateBatchCreator(new AsyncCompletedEventArgs(null, false, this));
                        }
                        catch (WebException ex1)
                        {
                            // The body is drained; only the status code and the Range header are
                            // used.
                            using (var stream = ex1.Response.GetResponseStream())
                            using (var reader = new StreamReader(stream))
                            {
                                reader.ReadToEnd();
                            }
                            HttpWebResponse response1 = (HttpWebResponse)ex1.Response;
                            // 308 means the upload is incomplete and can go on; any other status
                            // reaches the outer catch and returns false.
                            if (response1.StatusCode != (HttpStatusCode)308)
                            {
                                throw;
                            }
                            string bytesReceived = response1.Headers["Range"];
                            // For example, "bytes=0-10485759" gives 10485759 + 1 = 10485760 as the
                            // next offset; a 308 without a Range header makes Substring throw, and
                            // the method returns false.
                            res_size = long.Parse(bytesReceived.Substring(bytesReceived.IndexOf('-') + 1)) + 1;

                            DeleteProperty(res_size);
                        }
                    }
                }
                catch
                {
                    return false;
                }
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Opens the PUT for the chunk starting at res_size and hands it to AssetCallback. A
        /// WebException is retried through ExcludeProperty while count is at most 6, which allows
        /// up to 7 attempts, and is thrown after that.
        /// </summary>
        private void DeleteProperty(long res_size)
        {
            bool actionNeeded = false;
            int count = 1;
            while (!actionNeeded)
            {
                try
                {
                    // Both base counters restart at the resume offset, so progress matches what
                    // the server already stored.
                    expressionCode = res_size;
                    listenerCode = res_size;
                    if (valueCode.Position != res_size)
                        valueCode.Seek(res_size, SeekOrigin.Begin);
                    m_FactoryCode = (HttpWebRequest)HttpWebRequest.Create(_MappingRule);
                    m_FactoryCode.Headers.Add("Authorization", "Bearer " + (this.rulesRule.SetupMap() as Expressions.FieldRule).AccessToken);

                    // The chunk end is capped at the last byte: with a 26214400-byte file, 10 MB
                    // chunks and start 20971520, the end 31457279 becomes 26214399.
                    composerRule = res_size + containerRule - 1;
                    if (composerRule > m_ClassCode - 1)
                        composerRule = m_ClassCode - 1;

                    m_FactoryCode.Headers.Add("Content-Range", "bytes " + res_size.ToString() + "-" + composerRule.ToString() + "/" + m_ClassCode.ToString());
                    m_FactoryCode.Method = "PUT";
                    m_FactoryCode.KeepAlive = true;
                    m_FactoryCode.ReadWriteTimeout = 160000;
                    m_FactoryCode.Timeout = 86400000;
                    // The content type is worked out from the file name again, since this path
                    // does not keep the one from session creation.
                    m_FactoryCode.ContentType = GlobalExpressionContainer.CheckProperty(this._CandidateCode);
                    m_FactoryCode.SendChunked = true;
                    m_FactoryCode.AllowWriteStreamBuffering = false;
                    utilsCode = m_FactoryCode.GetRequestStream();
                    AssetCallback();
                    actionNeeded = true;
                }
                catch (WebException ex)
                {
                    if (count <= 6)
                        GlobalExpressionContainer.ExcludeProperty(ex, ref count);
                    else throw FieldRule.FlushProperty(ex);
                }
            }
        }

        /// <summary>
        /// Starts the upload and returns true, or throws once retries run out; a session that
        /// resumes through ViewProperty skips the setup loop.
        /// </summary>
        public override bool SortBatchCreator()
        {
            (rulesRule.SetupMap() as Expressions.FieldRule).OrderProperty();
            if (this.ViewProperty()) return true;
            else
            {
                bool actionNeeded = false;
                int count = 1;
                while (!actionNeeded)
                {
                    // Request state from a failed attempt is cleared, so it cannot leak into the
                    // next try.
                    this.expressionCode = 0;
                    this.listenerCode = 0;
                    this.m_FactoryCode = null;
                    this.utilsCode = null;
                    try
                    {
                        string id = "";
                        // Files is shared, so the same-name lookup runs under its lock; an empty
                        // id means no match.
                        lock (this.rulesRule.Files)
                        {
                            AirExplorer.Lists.MapperCode file = this.rulesRule.Files.Find(new Predicate<AirExplorer.Lists.MapperCode>(SortProperty));
                            if (file != null) id = file.Id;
                        }


                        string mime = GlobalExpressionContainer.CheckProperty(this._CandidateCode);
                        using (WebClient client = new WebClient())
                        {
                            client.Encoding = Encoding.UTF8;
                            client.Headers.Add("X-Upload-Content-Length", this.m_ClassCode.ToString());
                            client.Headers.Add("X-Upload-Content-Type", mime);
                            client.Headers.Add("Authorization", "Bearer " + (this.rulesRule.SetupMap() as Expressions.FieldRule).AccessToken);
                            client.Headers.Add("Content-Type", "application/json; charset=UTF-8");
                            
                            string method = "POST";
                            string json;
                            string uri;
                            // A same-named file gets a PUT to its own id, which replaces its
                            // content instead of adding a duplicate; only new files may carry
                            // createdDate.
                            if (id.Length > 0)
                            {
                                json = "{\"title\": \"" + System.Web.HttpUtility.JavaScriptStringEncode(this._CandidateCode) + "\", \"parents\": [{\"id\":\"" + this.rulesRule.Id + "\"}], \"mimeType\": \"" + mime + "\", \"modifiedDate\": \"" + this.m_DefinitionCode.ToString("o") + "\" }";
                                uri = "https://www.googleapis.com/upload/drive/v2/files/" + id + "?uploadType=resumable&supportsAllDrives=true&setModifiedDate=true&fileId=" + id;
                                method = "PUT";
                            }
                            else
                            {
                                // Only the title is escaped; the JSON is built by concatenation,
                                // and the object's closing brace is added below.
                                json = "{\"title\": \"" + System.Web.HttpUtility.JavaScriptStringEncode(this._CandidateCode) + "\", \"parents\": [{\"id\":\"" + this.rulesRule.Id + "\"}], \"mimeType\": \"" + mime + "\", \"modifiedDate\": \"" + this.m_DefinitionCode.ToString("o") + "\"";
                                // DateTime.MinValue means no creation date is known, so the field
                                // is left out.
                                if (this._WrapperCode != DateTime.MinValue)
                                    json += ", \"createdDate\": \"" + this._WrapperCode.ToString("o") + "\" }";
                                else json += "}";
                                uri = "https://www.googleapis.com/upload/drive/v2/files?uploadType=resumable&supportsAllDrives=true";
                            }
                            client.UploadString(uri, method, json);
                            // The Location header carries the session URI that every later chunk
                            // PUT and status query uses.
                            this._MappingRule = client.ResponseHeaders[HttpResponseHeader.Location];
                        }

                        this.State = this._MappingRule;
                        m_FactoryCode = (HttpWebRequest)HttpWebRequest.Create(_MappingRule);
                        m_FactoryCode.Headers.Add("Authorization", "Bearer " + (this.rulesRule.SetupMap() as Expressions.FieldRule).AccessToken);
                        m_FactoryCode.Method = "PUT";
                        m_FactoryCode.KeepAlive = true;
                        m_FactoryCode.ReadWriteTimeout = 160000;
                        m_FactoryCode.Timeout = 86400000;
                        m_FactoryCode.ContentType = mime;
                        m_FactoryCode.SendChunked = true;
                        m_FactoryCode.AllowWriteStreamBuffering = false;
                        // A 5242880-byte file with 10 MB chunks goes in one request ending at byte
                        // 5242879. A 31457280-byte file starts with Content-Range "bytes
                        // 0-10485759/31457280".
                        if (m_ClassCode <= containerRule)
                        {
                            composerRule = this.m_ClassCode - 1;
                            m_FactoryCode.ContentLength = m_ClassCode;
                        }
                        else
                        {
                            m_FactoryCode.Headers.Add("Content-Range", "bytes 0-" + (containerRule - 1) + "/" + this.m_ClassCode);
                            m_FactoryCode.ContentLength = containerRule;
                            composerRule = containerRule - 1;
                        }
                        // AssetCallback runs only after the request stream is open, and
                        // actionNeeded then ends the loop.
                        utilsCode = m_FactoryCode.GetRequestStream();

                        AssetCallback();
                        actionNeeded = true;
                    }
                    catch (WebException ex)
                    {
                        // The limit of 8 allows up to 9 attempts before the converted error is
                        // thrown.
                        if (count <= 8)
                        {
                            GlobalExpressionContainer.ExcludeProperty(ex, ref count);
                        }
                        else throw FieldRule.FlushProperty(ex);
                    }
                }
                return true;
            }
        }
 
        /// <summary>
        /// Runs after a chunk is written. Once the stream has reached the total length, the base
        /// class finishes; otherwise the chunk is sent and the next one is set up.
        /// </summary>
        protected override void EnableBatchCreator()
        {
            if (this.valueCode.Position >= this.m_ClassCode)
            {
                base.EnableBatchCreator();
            }
            else
            {
                try
                {
                    WebResponse response = null;
                    try
                    {
                        utilsCode.Close(); //close the stream to send the chunk
                        response = m_FactoryCode.GetResponse();
                        Stream responseStream = response.GetResponseStream();
                        StreamReader responseReader = new StreamReader(responseStream);
                        responseReader.ReadToEnd();
                        response.Close();
                        responseReader.Close();
                        responseStream.Close();
                        // A non-error response to a partial chunk gives no offset, so the session
                        // is queried again; if that fails, an error is raised.
                        if (!ViewProperty())
                            throw new Exception("The upload could not be continued.");
                    }
                    catch (WebException ex)
                    {
                        // Intermediate chunks usually end here with a 308; the body is drained and
                        // only Range is read.
                        using (var stream = ex.Response.GetResponseStream())
                        using (var reader = new StreamReader(stream))
                        {
                            reader.ReadToEnd();
                        }
                        // Without a Range header there is no offset to continue from, so the
                        // failure goes to the outer catch.
                        if (ex.Response.Headers["Range"] == null)
                            throw ex;
                        string bytesReceived = ex.Response.Headers["Range"];
                        { 
                            // The next chunk starts one byte after the last byte the server
                            // reports as received.
                            long res_size = long.Parse(bytesReceived.Substring(bytesReceived.IndexOf('-') + 1)) + 1;

                            DeleteProperty(res_size);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure goes to LogoutBatchDescriptor instead of reaching the caller.
                    this.LogoutBatchDescriptor(ex);
                }
            }
        }

        protected override int CreateBatchCreator()
        {
            // Example: with composerRule 10485759 and position 10485700, remaining is 60, so 60
            // bytes are read; at most 40960 bytes are read per call.
            long remaining = composerRule - valueCode.Position + 1;
            if (remaining <= 0)
                return 0;
            return valueCode.Read(this._TokenCode, 0, remaining > 40960 ? 40960 : (int)remaining);
        }

        /// <summary>
        /// Handles the final file JSON: it replaces any same-named entry in Files and, if needed,
        /// sets the file's dates again. Errors from that date update are ignored.
        /// </summary>
        protected override bool CompareBatchDescriptor(string info)
        {
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
            Dictionary<string, object> json = jsonSerializer.Deserialize<Dictionary<string, object>>(info);
            Serialization.MappingDispatcherSerializer newfile = new AirExplorer.Serialization.MappingDispatcherSerializer(json, rulesRule);

            if (this.rulesRule.Files != null)
            {
                lock (this.rulesRule.Files)
                {
                    AirExplorer.Lists.MapperCode file = this.rulesRule.Files.Find(delegate (AirExplorer.Lists.MapperCode f)
                    {
                        return f.Name == newfile.Name;
                    });
                    if(file != null)
                        this.rulesRule.Files.Remove(file);
                    this.rulesRule.Files.Add(newfile);
                }
            }

            DateTime modified = newfile.WriteMock();
            // The returned time is cut to whole seconds, so 12:00:00.750 compares as 12:00:00; the
            // local date is cut the same way below.
            modified = modified.AddTicks(-newfile.WriteMock().Ticks % TimeSpan.TicksPerSecond);
            if(modified.ToLocalTime() != this.m_DefinitionCode.AddTicks(-this.m_DefinitionCode.Ticks % TimeSpan.TicksPerSecond))
            {
                try
                {
                    // Called only when the server's modification time, in local time, differs from
                    // the source date to the second.
                    newfile.ValidateBatchCreator(_WrapperCode, m_DefinitionCode);
                } catch { }
            }

            InitCallback(false);
            return true;
        }
        
        /// <summary>
        /// Returns the regex match expanded by the replacement pattern, or an empty string when
        /// nothing matches; the pattern is case-insensitive and "." also matches newlines.
        /// </summary>
        internal static string MoveProperty(string setup, string cfg, string rule)
        {
            Regex reg = new Regex(cfg, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            Match m = reg.Match(setup);
            if (m.Success)
                return m.Result(rule);
            else return "";
        }

        protected override void InitBatchDescriptor(string def, WebResponse connection)
        {
            // For example, a body holding "reason": "notFound" yields notFound; the closing quote
            // is not captured.
            string reason = MoveProperty(def, "\"reason\": \"([^\"]+)", "${1}");
            string message = MoveProperty(def, "\"message\": \"([^\"]+)", "${1}");
            // A body that has neither field is treated as no error, and the method returns
            // normally.
            if (reason.Length > 0 || message.Length > 0)
                throw new Exception(reason + ": " + message);
        }

        /// <summary>
        /// The predicate for the same-name lookup in SortBatchCreator, comparing against the
        /// uploaded file's name.
        /// </summary>
        private bool SortProperty(AirExplorer.Lists.MapperCode item)
        {
            return item.Name == this._CandidateCode;
        }
    }
}
