using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AirExplorer.Lists;
using AirExplorer.Listeners;
using Renci.Consumers;
using Renci.Instances;
using Renci.Upstream;

namespace AirExplorer.Properties
{
    /// <summary>
    /// Opens a Dropbox upload session and sends the whole stream as one closed request, then holds
    /// the session id for a later commit built by NewComposer.
    /// </summary>
    class ClientParameter : TagPredicate
    {
        private static object m_ImporterParameter = new object();
        private AccountTokenList threadParameter;
        private string m_AlgoParameter;

        public string CloneComposer()
        {
            return m_AlgoParameter;
        }
        private void InsertComposer(string task)
        {
            m_AlgoParameter = task;
        }
        public ClientParameter(AccountTokenList v, Stream caller, string template,
            long length_selection2, DateTime reg3, DateTime reg4)
            : base(caller, template, length_selection2, reg3, reg4, "")
        {
            threadParameter = v;
        }
        /// <summary>
        /// Returns false on any failure building the request or opening its body stream, so the
        /// caller never sees a half-built request as started.
        /// </summary>
        public override bool SortBatchCreator()
        {
            // Cleared first so a failure leaves no request or body stream from an earlier attempt
            // behind.
            m_FactoryCode = null;
            utilsCode = null;

            try
            {
                string url = "https://content.dropboxapi.com/2/files/upload_session/start";
                // The session is closed at start, so no append can follow and the only valid next
                // step is a finish at the full length.
                string arg = "{\"close\": true}";
                
                m_FactoryCode = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);

                m_FactoryCode.Headers.Add("Authorization", "Bearer " + (threadParameter.SetupMap() as IdentifierParameter).AccessToken);
                m_FactoryCode.Headers.Add("Dropbox-API-Arg", arg);
                m_FactoryCode.ContentType = "application/octet-stream";

                // A non-empty namespace id makes every path resolve against that namespace root
                // instead of the account's home folder.
                string ns = (threadParameter as ImporterUtilsInstance).WriteContainer();
                if (!string.IsNullOrEmpty(ns))
                {
                    m_FactoryCode.Headers.Add("Dropbox-API-Path-Root", "{\".tag\": \"namespace_id\", \"namespace_id\": \"" + ns + "\"}");
                }

                m_FactoryCode.Method = "POST";
                m_FactoryCode.KeepAlive = true;
                m_FactoryCode.ReadWriteTimeout = 260000;
                // One-day overall timeout with a 260 s read/write timeout: a slow large body may
                // run long, but a stalled socket still fails.
                m_FactoryCode.Timeout = 86400000;
                // Chunked, unbuffered sending streams the body straight to the socket rather than
                // holding the whole file in memory.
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

        protected override void EnableBatchCreator()
        {
            try
            {
                System.Net.WebResponse webResponse = null;

                // The body stream must be closed before GetResponse, or the request is never
                // completed.
                utilsCode.Close();
                try
                {
                    webResponse = m_FactoryCode.GetResponse();
                }
                catch (WebException ex)
                {
                    if (ex.Response != null)
                    {
                        using (Stream respStr = ex.Response.GetResponseStream())
                        {
                            using (StreamReader sReader = new StreamReader(respStr))
                            {
                                string result = sReader.ReadToEnd();
                                
                                // Throws with the server's error_summary and message when either
                                // is present, so that text replaces the bare WebException.
                                InitBatchDescriptor(result, ex.Response);

                                Console.WriteLine(result);
                            }
                        }
                    }
                    throw;
                }

                Stream rStr = webResponse.GetResponseStream();

                StreamReader stReader = new StreamReader(rStr);

                string str = stReader.ReadToEnd();

                bool bProcessed = CompareBatchDescriptor(str);

                webResponse.Close();
                stReader.Close();
                rStr.Close();
                valueCode.Close();

                // A response that does not parse as a session still goes through the error path
                // rather than ending silently.
                if (!bProcessed)
                {
                    throw new Exception("Server Response error");
                }
            }
            catch (Exception ex)
            {
                LogoutBatchDescriptor(ex);
            }
        }
        /// <summary>
        /// Builds the finish argument, and the offset is the full length in m_ClassCode. Example: a
        /// 1000-byte file gives "offset": 1000.
        /// </summary>
        public string NewComposer()
        {
            string opString = "{\"cursor\": {\"session_id\": \"" + CloneComposer() + "\",\"offset\": " + m_ClassCode.ToString() + "},\"commit\": {\"path\": " + AuthenticationInterpreterListener.CollectSetter(IdentifierParameter.LoginComposer(threadParameter.Id, _CandidateCode)) +
                ",\"mode\": \"overwrite\",\"autorename\": false,\"mute\": false, \"client_modified\":\"" + m_DefinitionCode.ToUniversalTime().ToString("yyyy'-'MM'-'ddTHH':'mm':'ss'Z'") + "\"}}";
            return opString;
        }
        protected override bool CompareBatchDescriptor(string instance)
        {
            try
            {
                // Progress is reported complete before parsing, because by this point all bytes
                // have been sent.
                CreateBatchProxy(new System.ComponentModel.AsyncCompletedEventArgs(null, false, null));
                
                Dictionary<string, object> res = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(instance);

                // A response without session_id throws here, and this method then returns false.
                InsertComposer(res["session_id"] as string);

                (threadParameter.SetupMap() as IdentifierParameter).RemoveContainer((threadParameter as ImporterUtilsInstance).WriteContainer()).ConnectContainer(this);

                return true;
            }
            catch
            {
                return false;
            }
        }
        public void RegisterComposer(Exception reference)
        {
            LogoutBatchDescriptor(reference);
        }
        /// <summary>
        /// Handles one entry of a batch finish result: a failure tag becomes an error, anything
        /// else replaces the cached file entry.
        /// </summary>
        public void SelectComposer(Dictionary<string, object> ident)
        {
            try
            {
                // The most specific reason is failure.path[.tag]. If that path is absent or
                // malformed, the generic message is kept.
                if ((string)ident[".tag"] == "failure")
                {
                    string errString = "Batch Server Response error";
                    try
                    {
                        if (ident.ContainsKey("failure"))
                        {
                            ident = ident["failure"] as Dictionary<string, object>;
                            if (ident != null && ident.ContainsKey("path"))
                            {
                                ident = ident["path"] as Dictionary<string, object>;

                                if (ident.ContainsKey(".tag"))
                                {
                                    errString = ident[".tag"] as string;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    LogoutBatchDescriptor(new Exception(errString));

                    return;
                }

                if (threadParameter.Files != null)
                {
                    TaskTokenList file = new TaskTokenList(ident, threadParameter);
                    lock (threadParameter.Files)
                    {
                        // Entries are matched by name, so an existing entry with the same name is
                        // replaced and never duplicated. Done under the list lock.
                        MapperCode tempfile = threadParameter.Files.Find(delegate(MapperCode f) { return f.Name == file.Name; });
                        if (tempfile != null)
                        {
                            threadParameter.Files.Remove(tempfile);
                        }
                        threadParameter.Files.Add(file);
                    }
                }

                InitCallback(false);
                UpdateBatchCreator(new System.ComponentModel.AsyncCompletedEventArgs(null, false, this));
            }
            catch (Exception ex)
            {
                LogoutBatchDescriptor(ex);
            }
        }
        /// <summary>
        /// Returns the first case-insensitive match expanded through the replacement pattern, or an
        /// empty string when nothing matches.
        /// </summary>
        internal static string DefineComposer(string reference, string second, string filter)
        {
            Regex regex = new Regex(second, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match match = regex.Match(reference);
            if (match.Success)
            {
                return match.Result(filter);
            }
            return "";
        }
        protected override void InitBatchDescriptor(string first, WebResponse second)
        {
            string errorSummary = DefineComposer(first, "\"error_summary\": \"([^\"]+)", "${1}");
            string message = DefineComposer(first, "\"message\": \"([^\"]+)", "${1}");
            if (errorSummary.Length > 0 || message.Length > 0)
            {
                throw new Exception(errorSummary + ": " + message);
            }
        }
    }
}
