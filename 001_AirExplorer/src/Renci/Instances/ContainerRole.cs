/*
 * Uploads a local stream to a remote drive in fixed-size chunks through a resumable upload
 * session. The constructor picks the chunk size. When State holds a saved session URL, the
 * constructor asks the service for the next expected byte and seeks the stream there; otherwise
 * SortBatchCreator creates a new session. ListGlobal opens one PUT per chunk, CreateBatchCreator
 * fills it from the stream, and EnableBatchCreator moves to the next chunk until the last byte is
 * sent. Session URLs are also kept in a static map keyed by account id and file name, so a
 * conflicting earlier session can be deleted and created again.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Collections;
using AirExplorer.Lists;
using AirExplorer.Roles;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Renci.Schemes;
using AirExplorer.Listeners;

namespace Renci.Instances
{
    class ContainerRole : AirExplorer.Properties.TagPredicate
    {
        private AccountTokenList composerRole;

        private string m_VisitorRole;
        /// <summary>
        /// Expiration time reported when the session was created; DateTime.MaxValue until then.
        /// </summary>
        private DateTime _ConfigurationRole;
        /// <summary>
        /// Index of the first byte of the current chunk: zero for a fresh upload, or the service's
        /// next expected byte when resuming.
        /// </summary>
        private long eventRole;
        /// <summary>
        /// Upload session URL; empty means no session exists yet and SortBatchCreator must create
        /// one.
        /// </summary>
        private string m_ConsumerRole;
        /// <summary>
        /// Index of the last byte of the current chunk, inclusive.
        /// </summary>
        private long printerRole;
        /// <summary>
        /// Chunk size in bytes, fixed in the constructor from the total length.
        /// </summary>
        private readonly long _AttrRole;
        /// <summary>
        /// True when the session was created with the rename conflict behaviour, which
        /// CompareBatchDescriptor uses to restore the intended name.
        /// </summary>
        private bool m_ParserRole = false;
        /// <summary>
        /// Absolute stream position up to which the current chunk has been read into the buffer.
        /// </summary>
        private long _ReadRole;

        public ContainerRole(AccountTokenList v, Stream pred, string control, long row_connection2, System.DateTime setup3, System.DateTime pred4, string v5)
            : base(pred, control, row_connection2, setup3, pred4, v5)
        {
            // Chunk size steps with m_ClassCode, the value Content-Range reports as the total:
            // above 1 GiB it is 50 MiB, above 512 MiB it is 20 MiB, otherwise 10 MiB, so a 700 MiB
            // upload goes in 20 MiB chunks.
            if (m_ClassCode <= 1024 * 1024 * 1024)
            {
                if (m_ClassCode > 1024 * 1024 * 512)
                {
                    _AttrRole = 1024 * 1024 * 20;
                }
                else
                {
                    _AttrRole = 1024 * 1024 * 10;
                }
            }
            else
            {
                _AttrRole = 1024 * 1024 * 50;
            }

            this.composerRole = v;
            m_VisitorRole = (this.composerRole.SetupMap() as PublisherAnnotationRole).UserID;
            this._ConfigurationRole = DateTime.MaxValue;
            this.State = v5 as string;

            // A non-empty State is a session URL from an earlier attempt; resuming needs a
            // seekable stream, and where it cannot be resumed State is cleared so a new session is
            // created.
            if (!string.IsNullOrEmpty(this.State))
            {
                try
                {
                    if (!this.valueCode.CanSeek)
                    {
                        State = "";
                        this.eventRole = 0;
                    }
                    else
                        if (!MapGlobal())
                        {
                            State = "";
                            this.eventRole = 0;
                        }
                }
                catch { }
            }
            else
            {
                this.eventRole = 0;
            }

        }

        /// <summary>
        /// Queries the saved session URL and takes the leading digits of the first entry in
        /// nextExpectedRanges, so a range such as 26214400- gives 26214400. It then seeks the
        /// stream to that byte so the upload continues there. It returns false on any error,
        /// including a missing key or an empty range list.
        /// </summary>
        private bool MapGlobal()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    string response = client.DownloadString(this.State);
                    ArrayList ranges = (ArrayList)new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(response)["nextExpectedRanges"];
                    string nextExpectedRange = Regex.Match(ranges[0] as string, @"(^\d+)").Result("${1}");
                    this.eventRole = long.Parse(nextExpectedRange);
                    this.valueCode.Seek(this.eventRole, SeekOrigin.Begin);
                    // Adopting the saved URL as the live session keeps SortBatchCreator from
                    // creating a new one.
                    m_ConsumerRole = State;
                    return true;
                }
            }
            catch (WebException webException)
            {
                using (Stream s = webException.Response.GetResponseStream())
                {
                    using (StreamReader r = new StreamReader(s))
                    {
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// True only when SetupMap is a RulesRole and the file's extension appears within the
        /// listed office extensions; such uploads use rename instead of replace on a name conflict.
        /// </summary>
        private bool FlushGlobal()
        {
            if (!(this.composerRole.SetupMap() is RulesRole))
            {
                return false;
            }

            var extension = FacadeIdentifier.RestartStub(this._CandidateCode);

            return  ".xls.xlsx.doc.docx.ppt.pptx.xlsm".Contains(extension);
        }

        /// <summary>
        /// Shared by all instances: maps account id plus ":/" plus file name to the session URL
        /// last created for it, so a later 409 conflict can find and delete that session.
        /// </summary>
        static Dictionary<string, string> exceptionRole = new Dictionary<string, string>() { };

        private bool AddGlobal()
        {
            string uri;
            Dictionary<string, object> session;
            DateTime expirationDateTime;
            string conflictBehavior;


            try
            {
                m_ParserRole = FlushGlobal();

                conflictBehavior = m_ParserRole ? "rename" : "replace";

                // Hand-built JSON request body; the created and modified times use the round-trip
                // "o" format.
                var body = @"{""item"": {""@name.conflictBehavior"": """ + conflictBehavior + @""" , ""fileSystemInfo"": {""createdDateTime"" : """ + _WrapperCode.ToString("o") + @""", ""lastModifiedDateTime"" : """ + m_DefinitionCode.ToString("o") + @"""}}}";
                
                var path = this.composerRole.OrderBatchCreator();
                if (path.StartsWith("root")) path = path.Substring(4);
                if (path.StartsWith("/")) path = path.Substring(1);
                if (path.Length > 0) path += "/";

                // The default address puts the escaped file name after a colon path. When
                // CallBatchDescriptor is true, the children('name') form is used instead, with
                // single quotes doubled and # escaped as %23.
                uri = (this.composerRole as AirExplorer.Lists.ComparatorRole).ExcludeGlobal() + ":/" + Uri.EscapeDataString(this._CandidateCode)  + ":/createUploadSession";
                if ((this.composerRole.SetupMap() as PublisherAnnotationRole).CallBatchDescriptor())
                {
                    uri = (this.composerRole as AirExplorer.Lists.ComparatorRole).ExcludeGlobal() + "/children('" + this._CandidateCode.Replace("'", "''").Replace("#", "%23") + "')/createUploadSession";
                }

                session = (this.composerRole.SetupMap() as PublisherAnnotationRole).SearchOrder(uri, body, "POST", false);

                m_ConsumerRole = (string)session["uploadUrl"];

                // If the expiration cannot be parsed, TryParse leaves DateTime.MinValue.
                DateTime.TryParse((string)session["expirationDateTime"], null, System.Globalization.DateTimeStyles.RoundtripKind, out expirationDateTime);
                this._ConfigurationRole = expirationDateTime;

                // State now holds the session URL, the same form the constructor accepts for
                // resuming.
                State = m_ConsumerRole;

                exceptionRole[this.composerRole.Id + ":/" + this._CandidateCode] = m_ConsumerRole;

            }
            catch (WebException webException)
            {
                string exKey = this.composerRole.Id + ":/" + this._CandidateCode;

                // On a 409 conflict, the session is created again when a session is recorded for
                // this account and file and deleting it succeeds. The retry ends because a
                // successful delete removes the map entry, so a second 409 is rethrown.
                if (webException.Message.Contains("409") && exceptionRole.ContainsKey(exKey) && TestGlobal(exceptionRole[exKey]))
                {
                    return AddGlobal();
                }

                using (Stream WReq = webException.Response.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(WReq))
                    {
                    }
                }
                throw;
            }
            return true;
        }

        /// <summary>
        /// Creates an upload session only when none was resumed, then opens the request for the
        /// first chunk; false means the chunk request could not be opened.
        /// </summary>
        public override bool SortBatchCreator()
        {
            if (string.IsNullOrEmpty(m_ConsumerRole) && !AddGlobal())
            {
                return false;
            }

            return ListGlobal();
        }

        private bool ListGlobal()
        {

            // The call inside this lock runs while no other holder of the same lock object is
            // inside it.
            var lockObject = (this.composerRole.SetupMap() as PublisherAnnotationRole).StartOrder();
            var token = false;

            try
            {
                Monitor.Enter(lockObject, ref token);

                (this.composerRole.SetupMap() as PublisherAnnotationRole).DisableOrder().RunSetter();
            }
            finally
            {
                if (token)
                {
                    Monitor.Exit(lockObject);
                }
            }

            // Cleared first so that a failure below leaves no request or stream from the previous
            // chunk.
            this.m_FactoryCode = null;
            this.utilsCode = null;

            try
            {
                // The chunk end is inclusive and clamped to the last byte. For a 4,000,000-byte
                // upload with 10 MiB chunks starting at 0, printerRole is 3,999,999, so
                // ContentLength is 4,000,000 and Content-Range reads bytes 0-3999999/4000000.
                printerRole = eventRole + this._AttrRole - 1;
                if (printerRole > (this.m_ClassCode - 1))
                {
                    printerRole = (this.m_ClassCode - 1);
                }


                // All read counters restart at the chunk's first byte.
                this.expressionCode = eventRole;
                this.listenerCode = eventRole;
                this._ReadRole = eventRole;

                Uri u = new Uri(m_ConsumerRole);
                // Turns off the Expect: 100-continue handshake for the upload host, so the body is
                // sent without waiting for an interim reply.
                ServicePointManager.FindServicePoint(u).Expect100Continue = false;

                System.Collections.Specialized.NameValueCollection qscoll = System.Web.HttpUtility.ParseQueryString(u.Query);

                // Tokens carried in the upload URL's query are stripped from it and sent as
                // Authorization and X-PROOF_TOKEN headers instead.
                var prooftoken = qscoll["prooftoken"];
                var accessToken = qscoll["access_token"];
                var uploadUrl = m_ConsumerRole;

                if (!string.IsNullOrEmpty(prooftoken)) uploadUrl = uploadUrl.Replace("&prooftoken=" + prooftoken, "");
                if (!string.IsNullOrEmpty(accessToken)) uploadUrl = uploadUrl.Replace("&access_token=" + accessToken, "");

                this.m_FactoryCode = (HttpWebRequest)WebRequest.Create(uploadUrl);

                if (this.composerRole.SetupMap() is RulesRole)
                {
                    this.m_FactoryCode.UserAgent = PublisherAnnotationRole.InitOrder();
                }

                if (!string.IsNullOrEmpty(accessToken)) this.m_FactoryCode.Headers.Add("Authorization", "bearer " + accessToken);
                if (!string.IsNullOrEmpty(prooftoken)) this.m_FactoryCode.Headers.Add("X-PROOF_TOKEN", prooftoken);

                this.m_FactoryCode.ContentLength = (this.printerRole - this.eventRole + 1);
                this.m_FactoryCode.Headers.Add("Content-Range", "bytes " + this.eventRole.ToString() + '-' + this.printerRole.ToString() + '/' + this.m_ClassCode.ToString());
                this.m_FactoryCode.Method = "PUT";
                this.m_FactoryCode.KeepAlive = true;
                this.m_FactoryCode.ReadWriteTimeout = 260000;
                this.m_FactoryCode.Timeout = 24 * 3600 * 1000;
                this.m_FactoryCode.AllowWriteStreamBuffering = false; // this should be set to false to avoid any memory issue
                // With write buffering off and ContentLength set, bytes written to this stream go
                // out as the chunk body.
                this.utilsCode = m_FactoryCode.GetRequestStream();
                this.AssetCallback();
            }
            catch
            {
                // Any failure while opening the chunk request is reported as false rather than
                // thrown.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the next part of the current chunk from the stream into _TokenCode, at most 40
        /// KiB per call; with 100,000 bytes left it reads 40,960. It returns 0 once _ReadRole has
        /// passed printerRole, so reads never cross the chunk boundary.
        /// </summary>
        protected override int CreateBatchCreator()
        {
            long value = printerRole - this._ReadRole + 1;
            if (value > 0)
            {
                int read = this.valueCode.Read(_TokenCode, 0, value > 40 * 1024 ? 40 * 1024 : (int)value);
                this._ReadRole += read;
                return read;
            }

            return 0;
        }

        /// <summary>
        /// Turns the service's JSON reply into an item and updates the account's Files list under a
        /// lock on it.
        /// </summary>
        protected override bool CompareBatchDescriptor(string v)
        {
            var getter = new AuthenticationRole(new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(v), this.composerRole);

            if (this.composerRole.Files != null)
            {
                lock (this.composerRole.Files)
                {
                    // In rename mode the service may store the file under another name. The
                    // existing entry with the intended name is then deleted, and the new item is
                    // renamed back to that name, given the original created and modified times,
                    // and added.
                    if (m_ParserRole && getter.Name != this._CandidateCode)
                    {
                        var target = this.composerRole.InitMap(this._CandidateCode);
                        if (target != null) target.Delete();

                        getter.Rename(this._CandidateCode);

                        getter.ValidateBatchCreator(this._WrapperCode, this.m_DefinitionCode);

                        this.composerRole.CloneMap(getter);

                    }
                    else
                    {
                        // Otherwise an existing entry with the returned name goes to InsertMap
                        // before CloneMap adds the new item.
                        var down = this.composerRole.InitMap(getter.Name);

                        if (down != null) this.composerRole.InsertMap(down);

                        this.composerRole.CloneMap(getter);

                    }
                }
            }

            this.InitCallback(false);
            return true;
        }

        /// <summary>
        /// Runs a case-insensitive, single-line regex on last and returns the substitution role for
        /// the first match, or an empty string when nothing matches.
        /// </summary>
        internal static string PublishGlobal(string last, string attr, string role)
        {
            Regex regex = new Regex(attr, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            Match fillIndex = regex.Match(last);

            if (fillIndex.Success)
            {
                return fillIndex.Result(role);
            }

            return "";
        }

        protected override void InitBatchDescriptor(string value, WebResponse second)
        {
            base.InitBatchDescriptor(value, second);

            // Pulls the code and message string values out of the response body by pattern rather
            // than parsing it. A body with code x and message y throws "x: y"; a body without a
            // code field throws nothing here.
            var code = PublishGlobal(value, @"""code"":\s*""([^""]+)", "${1}");
            var message = PublishGlobal(value, @"""message"":\s*""([^""]+)", "${1}");

            if (code.Length > 0)
            {
                throw new Exception(code + ": " + message);
            }

        }

        /// <summary>
        /// Runs after a chunk's bytes are written and moves the start past that chunk. After the
        /// last byte it finishes through the base class; otherwise it completes this chunk's
        /// request and opens the next. Every exception ends in LogoutBatchDescriptor.
        /// </summary>
        protected override void EnableBatchCreator()
        {
            try
            {
                eventRole = printerRole + 1;
                if (eventRole >= (this.m_ClassCode))
                {
                    // A completed upload no longer needs its recorded session.
                    if (exceptionRole.ContainsKey(this.composerRole.Id + ":/" + this._CandidateCode))
                    {
                        exceptionRole.Remove(this.composerRole.Id + ":/" + this._CandidateCode);
                    }
                    base.EnableBatchCreator();
                }
                else
                {
                    WebResponse response = null;

                    try
                    {
                        // Closing the request stream completes the chunk; the response body is
                        // read to its end before the next chunk is opened.
                        this.utilsCode.Close();
                        response = this.m_FactoryCode.GetResponse();
                        var responseStream = response.GetResponseStream();
                        var streamReader = new StreamReader(responseStream);
                        streamReader.ReadToEnd();

                        response.Close();
                        streamReader.Close();
                        responseStream.Close();

                        if (!ListGlobal())
                        {
                            this.LogoutBatchDescriptor(new Exception("chunk error"));
                        }

                    }
                    catch (WebException webException)
                    {
                        using (Stream s = webException.Response.GetResponseStream())
                        {
                            using (StreamReader r = new StreamReader(s))
                            {
                                var t = r.ReadToEnd();
                                // The session is dropped on error, so a later attempt starts a new
                                // one from byte zero. InitBatchDescriptor throws if the body
                                // carries an error code; otherwise the original exception is
                                // rethrown.
                                this.m_ConsumerRole = "";
                                this.eventRole = 0;
                                this.State = "";
                                this.InitBatchDescriptor(t, webException.Response);
                                Console.WriteLine(t);
                            }
                        }
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                this.LogoutBatchDescriptor(ex);
            }
        }

        /// <summary>
        /// Deletes an upload session by sending DELETE to its URL with the account's bearer token,
        /// and on success drops this file's recorded session; any error yields false.
        /// </summary>
        private bool TestGlobal(string def)
        {

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add("Authorization", "Bearer " + (this.composerRole.SetupMap() as PublisherAnnotationRole).AccessToken);

                    client.UploadString(def, "DELETE", "");

                    if (exceptionRole.ContainsKey(this.composerRole.Id + ":/" + this._CandidateCode))
                    {
                        exceptionRole.Remove(this.composerRole.Id + ":/" + this._CandidateCode);
                    }

                    return true;
                }
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// A non-seekable stream cannot resume, so its session is deleted before cancelling, while
        /// a seekable upload keeps its session.
        /// </summary>
        public override void Cancel()
        {
            if (!this.valueCode.CanSeek)
            {
                TestGlobal(m_ConsumerRole);
            }

            base.Cancel();
        }

    }

}
