/*
 * Uploads a local stream to a HiDrive folder in chunks of up to 1 GiB, one HTTP request per chunk.
 * OrderService opens the request for the chunk starting at _PolicyBridge: a PUT that creates a
 * ".part" file for the first chunk, then PATCH requests at growing offsets. CreateBatchCreator
 * supplies the body bytes for each chunk. When a chunk's body is done, EnableBatchCreator reads
 * the response, advances the offset and opens the next request. After the last chunk,
 * ConnectService lists, dates, sizes and renames the remote file. Failures go through
 * LogoutBatchDescriptor, which deletes any partial remote file.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ComponentModel;
using System.IO;

namespace AirExplorer.Expressions
{
    class ManagerBaseExpression : AirExplorer.Properties.TagPredicate
    {
        /// <summary>
        /// Remote offset where the current chunk starts; 0 means no remote file exists yet, so the
        /// next request is the creating PUT and its response must be parsed.
        /// </summary>
        private long _PolicyBridge;

        /// <summary>
        /// Exclusive end offset of the current chunk; reads stop here, and once it reaches
        /// m_ClassCode the upload is complete.
        /// </summary>
        private long m_WorkerBridge;

        /// <summary>
        /// Chunk size of 1024 * 1024 * 1024 = 1073741824 bytes.
        /// </summary>
        long m_FacadeCode = 1024 * 1024 * 1024;
        /// <summary>
        /// Remote ".part" file, set only after the first chunk's response is parsed;
        /// LogoutBatchDescriptor deletes it when it is set.
        /// </summary>
        Renci.Common.FactoryRule facadeBridge;

        /// <summary>
        /// Destination folder, which supplies the access token, the folder id and the file listing
        /// updated on completion.
        /// </summary>
        AirExplorer.Lists.AccountTokenList _TagBridge;
        public ManagerBaseExpression(AirExplorer.Lists.AccountTokenList last, System.IO.Stream second, string comp, long flags_col2, DateTime cfg3, DateTime token4, string first5) : base(second, comp, flags_col2, cfg3, token4, first5)
        {
            _PolicyBridge = 0;
            _TagBridge = last;

        }
        /// <summary>
        /// Returns at most 40960 bytes per call and never reads past the chunk end; 0 signals the
        /// chunk is full. Example: end 1073741824, position 1073741800, so 24 bytes are read.
        /// </summary>
        protected override int CreateBatchCreator()
        {
            long m_ConfigCode;
            if ((m_ConfigCode = m_WorkerBridge - valueCode.Position) > 0) return valueCode.Read(_TokenCode, 0, m_ConfigCode > 40960 ? 40960 : (int)m_ConfigCode);
            else return 0;
        }


        /// <summary>
        /// Clears the previous request and stream first, so a failure part-way leaves them null
        /// rather than stale; any exception turns into false.
        /// </summary>
        bool OrderService()
        {
            m_FactoryCode = null;
            utilsCode = null;
            string requestUrl;
            string method;
            try
            {
                if (_PolicyBridge != 0)
                {
                    // Later chunks append to the file created by the first response, addressed by
                    // its id and the byte offset.
                    requestUrl = $"https://api.hidrive.strato.com/2.1/file?pid={facadeBridge.Id}&offset=" + _PolicyBridge.ToString();
                    method = "PATCH";        
                }
                else
                {
                    // The first chunk goes to a temporary name built from the target name plus
                    // ".part"; ConnectService renames it at the end.
                    var partName = AirExplorer.Listeners.FacadeIdentifier.RemoveIndexer(_TagBridge, _CandidateCode + ".part");
                    requestUrl = $"https://api.hidrive.strato.com/2.1/file?dir_id={_TagBridge.Id}&name={System.Web.HttpUtility.UrlEncode(partName)}";
                    method = "PUT";
                }
                // Example with m_ClassCode = 2.5 GiB: the chunks cover [0, 1 GiB), [1 GiB, 2 GiB),
                // then [2 GiB, 2.5 GiB) after the cap.
                m_WorkerBridge = _PolicyBridge + m_FacadeCode;
                if (m_WorkerBridge > m_ClassCode) m_WorkerBridge = m_ClassCode;
                m_FactoryCode = (HttpWebRequest)HttpWebRequest.Create(requestUrl);
                m_FactoryCode.Headers.Add("Authorization", "Bearer " + ((_TagBridge.SetupMap() as Renci.Consumers.ConfigModelConsumer).AccessToken));
                m_FactoryCode.Method = method;
                m_FactoryCode.KeepAlive = true;
                m_FactoryCode.ReadWriteTimeout = 260000;
                m_FactoryCode.Timeout = 86400000;
                // Chunked transfer without write buffering streams the body, so a chunk of up to 1
                // GiB is not held in memory first.
                m_FactoryCode.SendChunked = true;
                m_FactoryCode.AllowWriteStreamBuffering = false;
                utilsCode = m_FactoryCode.GetRequestStream();
                AssetCallback();
            }
            catch
            {
                return false;
            }
            return true;

        }

        public override bool SortBatchCreator()
        {
            return OrderService();
        }
        /// <summary>
        /// Runs when a chunk's body has been written. Closing the request stream must come before
        /// GetResponse, which then returns the server's answer for that chunk.
        /// </summary>
        protected override void EnableBatchCreator()
        {
            try
            {

                HttpWebResponse m_MockCode = null;
                string result = "";
                try
                {
                    utilsCode.Close();
                    m_MockCode = (HttpWebResponse)m_FactoryCode.GetResponse();
                    var m_UtilsCode = m_MockCode.GetResponseStream();
                    StreamReader reader = new StreamReader(m_UtilsCode);
                    result = reader.ReadToEnd();
                    m_MockCode.Close();
                    reader.Close();
                    m_UtilsCode.Close();

                    // Only the creating PUT's response is turned into facadeBridge; later PATCH
                    // responses are read but not parsed.
                    if (_PolicyBridge == 0)
                    {
                        var js = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                        Dictionary<string, object> dataDic = js.Deserialize<Dictionary<string, object>>(result);
                        facadeBridge = new Renci.Common.FactoryRule(dataDic, _TagBridge);
                    }

                    if (m_WorkerBridge >= m_ClassCode)
                    {
                        valueCode.Close();

                        ConnectService();
                    }
                    else
                    {
                        _PolicyBridge = m_WorkerBridge;
                        // The source position must equal the new offset so the next chunk's bytes
                        // land at the right place; a non-seekable stream at another position fails
                        // the upload.
                        if (valueCode.Position != _PolicyBridge)
                        {
                            if (!valueCode.CanSeek) LogoutBatchDescriptor(new Exception("chunk error"));
                            else valueCode.Seek(_PolicyBridge, System.IO.SeekOrigin.Begin);

                        }
                        if (!OrderService())
                        {
                            LogoutBatchDescriptor(new Exception("chunk error"));
                        }
                    }
                }
                catch (WebException wex)
                {
                    using (System.IO.Stream responseStream = wex.Response.GetResponseStream())
                    {
                        using (var reader = new StreamReader(responseStream))
                        {
                            result = reader.ReadToEnd();
                            // On 409 Conflict the whole upload restarts from byte 0 with a new
                            // PUT, and no error is reported.
                            if (((HttpWebResponse)wex.Response).StatusCode == System.Net.HttpStatusCode.Conflict)
                            {
                                valueCode.Seek(0, System.IO.SeekOrigin.Begin);
                                _PolicyBridge = 0;
                                State = "";
                                OrderService();
                                return;
                            }
                            // Any other HTTP error resets the offset and rethrows to the outer
                            // catch, which reports it through LogoutBatchDescriptor.
                            _PolicyBridge = 0;
                            State = "";
                        }
                    }
                    throw;
                }
            }
            catch (Exception ex)
            {
                LogoutBatchDescriptor(ex);
            }
        }
        /// <summary>
        /// Removes the partial remote file before the base handling of the failure.
        /// </summary>
        protected override void LogoutBatchDescriptor(Exception ident)
        {
            if (facadeBridge != null)
            {
                facadeBridge.Delete();
            }
            base.LogoutBatchDescriptor(ident);
        }
        /// <summary>
        /// Under a lock on the folder's listing, replaces any entry with the target name by the
        /// uploaded file. It then sets the remote mtime, records the final offset as Size and
        /// renames the file to the target name. The completion event is raised even when one of
        /// these steps failed.
        /// </summary>
        void ConnectService()
        {
            try
            {
                if (_TagBridge.Files != null)
                {
                    lock (_TagBridge.Files)
                    {
                        var m_MockCode = _TagBridge.Files.Find(InvokeService);
                        if (m_MockCode != null) _TagBridge.Files.Remove(m_MockCode);
                        _TagBridge.Files.Add(facadeBridge);
                    }
                }
                facadeBridge.ValidateBatchCreator(_WrapperCode, m_DefinitionCode);
                facadeBridge.MapService(m_WorkerBridge);
                facadeBridge.Rename(_CandidateCode);
                InitCallback(false);
            }
            catch (Exception ex) { LogoutBatchDescriptor(ex); }
            UpdateBatchCreator(new System.ComponentModel.AsyncCompletedEventArgs(null, false, this));
        }

        /// <summary>
        /// Matches listing entries by exact name against the target file name.
        /// </summary>
        bool InvokeService(AirExplorer.Lists.MapperCode task)
        {
            return task.Name == _CandidateCode;
        }    }
}
