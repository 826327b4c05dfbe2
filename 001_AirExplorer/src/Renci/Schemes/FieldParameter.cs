using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using AirExplorer.Lists;
using AirExplorer.Listeners;
using Renci.Consumers;
using AirExplorer.Properties;
using System.Security.Cryptography;
using Renci.Upstream;
using Renci.Instances;
namespace Renci.Schemes
{
    /// <summary>
    /// Chunked resumable upload. Each request sends one slice [paramParameter, processorParameter)
    /// of the stream, and State keeps the cursor so an interrupted upload can resume.
    /// </summary>
    class FieldParameter : TagPredicate
    {
        private long paramParameter;
        /// <summary>
        /// The default chunk is 40 MiB (4194304 * 10 = 41943040). Streams over 512 MiB use 70 MiB
        /// chunks, and streams over 1 GiB use 149 MiB chunks, so fewer requests are needed.
        /// </summary>
        private long _SerializerParameter = 4194304 * 10;
        private long processorParameter;
        private string _HelperParameter = "";
        private DateTime m_DescriptorParameter;
        private AccountTokenList mapperParameter;

        public FieldParameter(AccountTokenList last, Stream selection, string c,
            long config2end, DateTime attr3, DateTime value4, string param5)
            : base(selection, c, config2end, attr3, value4, param5)
        {
            if (m_ClassCode > 1L << 30)
            {
                _SerializerParameter = 156237824L;
            }
            else if (m_ClassCode > 1L << 29)
            {
                _SerializerParameter = 73400320L;
            }

            mapperParameter = last;
            m_DescriptorParameter = DateTime.MaxValue;

            // A non-empty State is a saved cursor from an earlier run. The stream is repositioned
            // to its offset so the upload continues from there.
            State = param5;
            if (State.Length > 0)
            {
                try
                {
                    // A stream that cannot seek cannot skip to the saved offset, so the offset is
                    // reset to 0.
                    if (!valueCode.CanSeek)
                    {
                        paramParameter = 0;
                    }
                    else
                    {
                        PatchComposer();
                        if (valueCode.Position != paramParameter)
                        {
                            valueCode.Seek(paramParameter, SeekOrigin.Begin);
                        }
                    }
                }
                catch
                {
                }
            }
            else
            {
                paramParameter = 0;
            }
        }
        protected override int CreateBatchCreator()
        {
            // Reads in blocks of at most 40960 bytes and stops at the chunk end. Example: 100
            // bytes left gives a 100-byte read, and 0 left gives 0.
            long left = processorParameter - valueCode.Position;
            if (left > 0)
            {
                return valueCode.Read(_TokenCode, 0, left > 40960 ? 40960 : (int)left);
            }

            return 0;
        }
        private bool UpdateComposer()
        {
            m_FactoryCode = null;
            utilsCode = null;

            try
            {
                // Clamped to the stream length. Example: a 100 MB file with 40 MiB chunks ends at
                // 41943040, 83886080, and then 100000000.
                processorParameter = paramParameter + _SerializerParameter;
                
                if (processorParameter > m_ClassCode)
                {
                    processorParameter = m_ClassCode;
                }

                string url;
                string arg;
                // With no session id yet, the first chunk opens a session. Later chunks append,
                // and the chunk that reaches the end finishes and commits.
                if (_HelperParameter.Length == 0)
                {
                    url = "https://content.dropboxapi.com/2/files/upload_session/start";
                    arg = "{\"close\": false}";
                }
                else
                {
                    if (processorParameter == m_ClassCode)
                    {
                        url = "https://content.dropboxapi.com/2/files/upload_session/finish";
                        arg = "{\"cursor\": {\"session_id\": \"" + _HelperParameter + "\",\"offset\": " + paramParameter.ToString() + "},\"commit\": {\"path\": " + AuthenticationInterpreterListener.CollectSetter(IdentifierParameter.LoginComposer(mapperParameter.Id, _CandidateCode)) +
                            ",\"mode\": \"overwrite\",\"autorename\": false,\"mute\": false, \"client_modified\":\"" + m_DefinitionCode.ToUniversalTime().ToString("yyyy'-'MM'-'ddTHH':'mm':'ss'Z'") + "\"}}";
                    }
                    else
                    {
                        url = "https://content.dropboxapi.com/2/files/upload_session/append_v2";
                        arg = "{\"cursor\": {\"session_id\": \"" + _HelperParameter + "\",\"offset\": " + paramParameter.ToString() + "},\"close\": false}";
                    }
                }

                // Progress counters restart at the chunk start so reported progress matches the
                // bytes already accepted.
                expressionCode = paramParameter;
                listenerCode = paramParameter;
                m_FactoryCode = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                m_FactoryCode.Headers.Add("Authorization", "Bearer " + (mapperParameter.SetupMap() as IdentifierParameter).AccessToken);
                m_FactoryCode.Headers.Add("Dropbox-API-Arg", arg);
                m_FactoryCode.ContentType = "application/octet-stream";

                string ns = (mapperParameter as ImporterUtilsInstance).WriteContainer();
                if (!string.IsNullOrEmpty(ns))
                {
                    m_FactoryCode.Headers.Add("Dropbox-API-Path-Root", "{\".tag\": \"namespace_id\", \"namespace_id\": \"" + ns + "\"}");
                }

                m_FactoryCode.Method = "POST";
                m_FactoryCode.KeepAlive = true;
                m_FactoryCode.ReadWriteTimeout = 260000;
                m_FactoryCode.Timeout = 86400000;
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
            return UpdateComposer();
        }
        private void PatchComposer()
        {
            // A start response holds session_id, and the offset then comes from the stream
            // position. An append cursor carries its own offset.
            Dictionary<string, object> res = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(State);
            if (res.ContainsKey("session_id"))
            {
                _HelperParameter = res["session_id"] as string;
                paramParameter = valueCode.Position;
                State = "{\"cursor\": {\"session_id\": \"" + _HelperParameter + "\",\"offset\": " + paramParameter.ToString() + "},\"close\": false}";
            }
            else
            {
                res = res["cursor"] as Dictionary<string, object>;
                _HelperParameter = res["session_id"] as string;
                long offset = long.Parse(res["offset"].ToString());
                paramParameter = offset;
            }
        }

        protected override void EnableBatchCreator()
        {
            try
            {
                System.Net.WebResponse webResponse = null;

                string str = "";

                try
                {
                    utilsCode.Close();
                    webResponse = m_FactoryCode.GetResponse();

                    Stream rStr = webResponse.GetResponseStream();

                    StreamReader stReader = new StreamReader(rStr);

                    str = stReader.ReadToEnd();

                    webResponse.Close();
                    stReader.Close();
                    rStr.Close();

                    // Append returns a literal "null" body, so the next cursor is built locally
                    // from the end of the chunk just sent.
                    if (str == "null")
                    {
                        State = "{\"cursor\": {\"session_id\": \"" + _HelperParameter + "\",\"offset\": " + processorParameter.ToString() + "},\"close\": false}";
                    }
                    else
                    {
                        State = str;
                    }

                    // More data remains: the cursor is reloaded, the stream is realigned if it
                    // drifted, and the next chunk is sent from this same completion path.
                    if (processorParameter < m_ClassCode)
                    {
                        PatchComposer();

                        if (valueCode.Position != paramParameter)
                        {
                            if (valueCode.CanSeek)
                            {
                                valueCode.Seek(paramParameter, SeekOrigin.Begin);
                            }
                            else
                            {
                                LogoutBatchDescriptor(new Exception("chunk error"));
                            }
                        }
                        if (!UpdateComposer())
                        {
                            LogoutBatchDescriptor(new Exception("chunk error"));
                        }
                    }
                    else
                    {
                        valueCode.Close();
                        PopComposer();
                    }
                }
                catch (WebException ex)
                {
                    if (ex.Response != null)
                    {
                        using (Stream respStr = ex.Response.GetResponseStream())
                        {
                            using (StreamReader sReader = new StreamReader(respStr))
                            {
                                str = sReader.ReadToEnd();

                                // On 409 Conflict the session is dropped and the upload restarts
                                // from byte 0. This needs a seekable stream.
                                if (((System.Net.HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Conflict)
                                {
                                    valueCode.Seek(0, SeekOrigin.Begin);
                                    _HelperParameter = "";
                                    paramParameter = 0;
                                    State = "";
                                    UpdateComposer();
                                    return;
                                }
                                // For other HTTP errors the saved cursor is cleared, so a retry
                                // starts a new session instead of resuming the failed one.
                                _HelperParameter = "";
                                paramParameter = 0;
                                State = "";
                            }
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
        /// Final commit: the finish response describes the uploaded file, and it replaces any
        /// cached entry with the same name.
        /// </summary>
        private void PopComposer()
        {
            try
            {
                Dictionary<string, object> res = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(State);
                if (mapperParameter.Files != null)
                {
                    TaskTokenList file = new TaskTokenList(res, mapperParameter);
                    lock (mapperParameter.Files)
                    {
                        MapperCode tempFile = mapperParameter.Files.Find(delegate(MapperCode f) { return f.Name == file.Name; });
                        if (tempFile != null)
                        {
                            mapperParameter.Files.Remove(tempFile);
                        }
                        mapperParameter.Files.Add(file);
                    }
                }
                InitCallback(false);
            }
            catch (WebException ex)
            {
                using (Stream respStr = ex.Response.GetResponseStream())
                {
                    using (StreamReader sReader = new StreamReader(respStr))
                    {
                        string result = sReader.ReadToEnd();
                    }
                }
                throw;
            }
            catch (Exception ex)
            {
                LogoutBatchDescriptor(ex);
            }
            // Completion is raised even after a logged failure, so listeners always get one
            // completion event.
            UpdateBatchCreator(new System.ComponentModel.AsyncCompletedEventArgs(null, false, this));
        }
    }
}
