using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using AirExplorer.Lists;
using AirExplorer.Properties;
using Renci.Instances;
using Renci.Schemes;

namespace AirExplorer.Serialization
{
    /// <summary>
    /// Streams one upload to OneDrive with a single Graph PUT to the content endpoint of a child
    /// item. An existing file with the same name is replaced.
    /// </summary>
    internal class QueueDispatcherSerializer : TagPredicate
    {
        private AccountTokenList _SpecificationRole;

        public QueueDispatcherSerializer(AccountTokenList key, Stream result, string c, long size, DateTime created, DateTime modified) : base(result, c, size, created, modified, "")
        {
            _SpecificationRole = key;
        }

        /// <summary>
        /// Opens the upload request. It returns false on any failure while building the request or
        /// getting its stream, and true once the body stream is ready.
        /// </summary>
        public override bool SortBatchCreator()
        {
            // Token handling runs under the static lock, so parallel uploads do not refresh the
            // same token at the same time.
            object lockObject = _ItemRole;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(lockObject, ref lockTaken);
                ((AirExplorer.Roles.PublisherAnnotationRole)_SpecificationRole.SetupMap()).DisableOrder().RunSetter();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(lockObject);
                }
            }

            // A known size of 0 means the length is unknown, so the body is sent chunked.
            // Otherwise ContentLength is set exactly.
            bool chunked = m_ClassCode == 0L;
            m_FactoryCode = null;
            utilsCode = null;
            try
            {
                string folderId = _SpecificationRole.ExcludeGlobal();
                // In the OData key a single quote is doubled ("a'b" becomes "a''b") and the name is
                // then percent-encoded, so # does not end the URL at the fragment and % survives.
                string url = ((AirExplorer.Roles.PublisherAnnotationRole)_SpecificationRole.SetupMap())._WriterRole + folderId + "/children('" + Uri.EscapeDataString(_CandidateCode.Replace("'", "''")) + "')/content?@name.conflictBehavior=replace";
                m_FactoryCode = (HttpWebRequest)WebRequest.Create(url);
                // Only RulesRole accounts get the custom user agent.
                if (_SpecificationRole.SetupMap() is RulesRole)
                {
                    m_FactoryCode.UserAgent = AirExplorer.Roles.PublisherAnnotationRole.InitOrder();
                }
                m_FactoryCode.Headers.Add("Authorization", "Bearer " + ((AirExplorer.Roles.PublisherAnnotationRole)_SpecificationRole.SetupMap()).AccessToken);
                m_FactoryCode.Method = "PUT";
                m_FactoryCode.KeepAlive = true;
                // The write timeout is 260 s per operation. The overall timeout is 24 h
                // (86,400,000 ms), so long uploads are not cut off.
                m_FactoryCode.ReadWriteTimeout = 260000;
                m_FactoryCode.Timeout = 86400000;
                if (!chunked)
                {
                    m_FactoryCode.ContentLength = m_ClassCode;
                }
                m_FactoryCode.SendChunked = chunked;
                // Buffering is off so a large file is not held in memory. A request that fails
                // therefore cannot be replayed automatically.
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

        /// <summary>
        /// Returns the replacement pattern applied to the first case-insensitive match, or "" when
        /// nothing matches.
        /// </summary>
        internal static string PostOrder(string reference, string pred, string c)
        {
            Regex regex = new Regex(pred, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match match = regex.Match(reference);
            if (match.Success)
            {
                return match.Result(c);
            }
            return "";
        }

        /// <summary>
        /// Turns a Graph error body into an exception of the form "code: message". If no code is
        /// found, nothing is thrown.
        /// </summary>
        protected override void InitBatchDescriptor(string res, WebResponse col)
        {
            base.InitBatchDescriptor(res, col);
            string code = PostOrder(res, "\"code\":\\s*\"([^\"]+)", "${1}");
            string message = PostOrder(res, "\"message\":\\s*\"([^\"]+)", "${1}");
            // Graph's generic argument error is reported to the user as a path-length problem.
            if (message == "One of the provided arguments is not acceptable.")
            {
                message = "Path length exceeds OneDrive limit";
            }
            if (code.Length > 0)
            {
                if (code.Contains("activityLimitReached"))
                {
                    // On throttling, the static lock is held for 4 s, so every other upload
                    // waiting on that lock also pauses before its next attempt.
                    lock (_ItemRole)
                    {
                        Thread.Sleep(4000);
                    }
                }
                throw new Exception(code + ": " + message);
            }
        }

        /// <summary>
        /// Builds the uploaded item from the response JSON and updates the cached folder listing,
        /// replacing any entry with the same name. Failures during the listing update are reported
        /// through InitCallback(true), but the method still returns true.
        /// </summary>
        protected override bool CompareBatchDescriptor(string res)
        {
            AuthenticationRole dailyMotionExplorerRole = new AuthenticationRole(new JavaScriptSerializer
            {
                MaxJsonLength = int.MaxValue
            }.Deserialize<Dictionary<string, object>>(res), _SpecificationRole);
            dailyMotionExplorerRole.ValidateBatchCreator(_WrapperCode, m_DefinitionCode);
            try
            {
                if (_SpecificationRole.Files != null)
                {
                    // The listing is locked so that concurrent uploads into the same folder do not
                    // corrupt it.
                    lock (_SpecificationRole.Files)
                    {
                        MapperCode mapperCode = _SpecificationRole.InitMap(dailyMotionExplorerRole.Name);
                        if (mapperCode != null)
                        {
                            _SpecificationRole.InsertMap(mapperCode);
                        }
                        _SpecificationRole.CloneMap(dailyMotionExplorerRole);
                    }
                }
                InitCallback(false);
            }
            catch
            {
                InitCallback(true);
                return true;
            }
            return true;
        }

        private static readonly object _ItemRole = new object();
    }
}
