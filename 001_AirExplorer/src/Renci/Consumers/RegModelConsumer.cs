using Renci.Common;
using System;
using System.Net;
using System.IO;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using AirExplorer.Lists;
using System.Web;
using System.Text.RegularExpressions;
using AirExplorer.Properties;

namespace Renci.Consumers
{
    /// <summary>
    /// Uploads one file into the folder held by _ClassRule and, once the server replies, puts the
    /// returned entry into that folder's file list.
    /// </summary>
    internal class RegModelConsumer : TagPredicate
    {
        private AccountTokenList _ClassRule;

        public RegModelConsumer(AccountTokenList item, Stream pol, string field, long task2, DateTime param3, DateTime visitor4)
            : base(pol, field, task2, param3, visitor4, "")
        {
            _ClassRule = item;
        }

        public override bool SortBatchCreator()
        {
            m_FactoryCode = null;
            utilsCode = null;

            try
            {
                // The upload target is the folder id plus the URL-encoded file name, so a name
                // with spaces or '&' can't break the query string.
                m_FactoryCode = (HttpWebRequest)WebRequest.Create("https://api.hidrive.strato.com/2.1/file?dir_id=" + _ClassRule.Id + "&name=" + HttpUtility.UrlEncode(_CandidateCode));
                m_FactoryCode.Headers.Add("Authorization", "Bearer " + ((_ClassRule.SetupMap() as ConfigModelConsumer).AccessToken));
                m_FactoryCode.Method = "PUT";
                m_FactoryCode.KeepAlive = true;
                m_FactoryCode.ReadWriteTimeout = 260000;
                // The overall timeout is a full day (86,400,000 ms), so a large upload is limited
                // only by the 260-second stall limit on reads and writes.
                m_FactoryCode.Timeout = 86400000;
                m_FactoryCode.ContentLength = m_ClassCode;
                // With buffering off the body streams straight to the socket, so ContentLength
                // must be set first and exactly that many bytes must be written.
                m_FactoryCode.AllowWriteStreamBuffering = false;
                utilsCode = m_FactoryCode.GetRequestStream();

                AssetCallback();
            }
            catch
            {
                // Any failure while opening the request, including a token that isn't the expected
                // type, comes back as false instead of an exception.
                return false;
            }

            return true;
        }

        protected override bool CompareBatchDescriptor(string value)
        {
            FactoryRule dispatcherSerializer;
            // MaxJsonLength is raised because the default limit would reject a long server reply.
            var dic = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(value);
            dispatcherSerializer = new FactoryRule(dic, _ClassRule);

            if (_ClassRule.Files != null)
            {
                // The list is locked because other code may read or change the same folder list at
                // the same time.
                lock (_ClassRule.Files)
                {
                    // Names are unique in the list: an entry with the same name is replaced, not
                    // duplicated.
                    var existingitem = _ClassRule.Files.Find(file => file.Name == dispatcherSerializer.Name);
                    if (existingitem != null)
                    {
                        _ClassRule.Files.Remove(existingitem);
                    }

                    _ClassRule.Files.Add(dispatcherSerializer);
                }
            }

            // This runs even when the folder has no file list loaded.
            dispatcherSerializer.ValidateBatchCreator(_WrapperCode, m_DefinitionCode);

            InitCallback(false);

            return true;
        }

        /// <summary>
        /// Returns the first match rewritten by the replacement pattern, or an empty string when
        /// nothing matches.
        /// </summary>
        internal static string ReadService(string reference, string cfg, string rule)
        {
            Regex regexObj = new Regex(cfg, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            Match matchResult = regexObj.Match(reference);
            if (matchResult.Success)
            {
                return matchResult.Result(rule);
            }
            return "";
        }

        protected override void InitBatchDescriptor(string param, WebResponse counter)
        {
            base.InitBatchDescriptor(param, counter);

            // An error body holds a "code" field, and any non-empty code becomes an exception
            // carrying the code and message.
            string code = ReadService(param, "\"code\": \"([^\"]+)", "${1}");
            string msg = ReadService(param, "\"msg\": \"([^\"]+)", "${1}");
            if (code.Length > 0)
            {
                throw new Exception(code + ": " + msg);
            }
        }
    }
}
