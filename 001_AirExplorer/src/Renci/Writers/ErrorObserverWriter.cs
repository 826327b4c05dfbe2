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
using System.Text.RegularExpressions;
using Renci.Common;
using Renci.Upstream;
using Renci.Instances;

namespace Renci.Writers
{
    /// <summary>
    /// Single-request upload that sends the whole stream to files/upload in one POST.
    /// </summary>
    class ErrorObserverWriter : TagPredicate
    {
        private static object m_GlobalParameter = new object();
        private AccountTokenList m_IteratorParameter;
        
        public ErrorObserverWriter(AccountTokenList instance, Stream selection, string proc,
            long indexOf_res2, DateTime pol3, DateTime info4)
            : base(selection, proc, indexOf_res2, pol3, info4, "")
        {
            m_IteratorParameter = instance;
        }
        public override bool SortBatchCreator()
        {
            // Serialised across all instances of this class by one static lock.
            lock (m_GlobalParameter)
            {
                (m_IteratorParameter.SetupMap() as IdentifierParameter).CallComposer().RunSetter();
            }

            m_FactoryCode = null;
            utilsCode = null;
            try
            {
                string url = "https://content.dropboxapi.com/2/files/upload";

                m_FactoryCode = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);

                string arg = "{\"path\": " + AuthenticationInterpreterListener.CollectSetter(IdentifierParameter.LoginComposer(m_IteratorParameter.Id, _CandidateCode)) +
                    ",\"mode\": \"overwrite\",\"autorename\": false,\"mute\": false, \"client_modified\":\"" + m_DefinitionCode.ToUniversalTime().ToString("yyyy'-'MM'-'ddTHH':'mm':'ss'Z'") + "\"}";
                m_FactoryCode.Headers.Add("Dropbox-API-Arg", arg);

                m_FactoryCode.Headers.Add("Authorization", "Bearer " + (m_IteratorParameter.SetupMap() as IdentifierParameter).AccessToken);
                m_FactoryCode.ContentType = "application/octet-stream";

                string ns = (m_IteratorParameter as ImporterUtilsInstance).WriteContainer();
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
            catch (WebException)
            {
                throw;
            }
            catch
            {
                return false;
            }
            return true;
        }
        protected override bool CompareBatchDescriptor(string res)
        {
            Dictionary<string, object> info = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(res);
            if (m_IteratorParameter.Files != null)
            {
                TaskTokenList file = new TaskTokenList(info, m_IteratorParameter);
                lock (m_IteratorParameter.Files)
                {
                    MapperCode tempfile = m_IteratorParameter.Files.Find(delegate(MapperCode f) { return f.Name == file.Name; });
                    if (tempfile != null)
                    {
                        m_IteratorParameter.Files.Remove(tempfile);
                    }
                    m_IteratorParameter.Files.Add(file);
                }
            }
            InitCallback(false);
            return true;
        }
        internal static string CalcComposer(string i, string token, string dir)
        {
            Regex regex = new Regex(token, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match match = regex.Match(i);
            if (!match.Success)
            {
                return "";
            }
            return match.Result(dir);
        }
        protected override void InitBatchDescriptor(string def, WebResponse cfg)
        {
            // Rate-limit responses are not errors here: the thread waits and returns so the caller
            // can retry.
            if (def.Contains("too_many_write_operations") || def.Contains("too_many_requests"))
            {
                int delay = 5;
                if (cfg != null && cfg.Headers["Retry-After"] != null)
                {
                    // Retry-After is clamped to 2..6 s, and values under 2 become 5. Examples: 30
                    // waits 6 s, 1 waits 5 s, 4 waits 4 s. A non-integer header throws.
                    delay = int.Parse(cfg.Headers["Retry-After"]);
                }
                if (delay > 6)
                {
                    delay = 6;
                }
                if (delay < 2)
                {
                    delay = 5;
                }
                Thread.Sleep(delay * 1000);
                return;
            }
            string str5 = CalcComposer(def, "\"error_summary\": \"([^\"]+)", "${1}");
            string str6 = CalcComposer(def, "\"message\": \"([^\"]+)", "${1}");
            if (((str5.Length > 0) || (str6.Length > 0)))
            {
                throw new Exception((str5 + (": " + str6)));
            }
        }
    }
}
