/*
 * Downloads an HTTP response into an output stream, either as one sequential stream or as several
 * byte-range segments. RestartCallback builds and sends the GET with the resume offset and caller
 * headers, and CountMock then picks the path. RevertMock reads the response in 4096-byte chunks
 * through RateCallback. QueryCallback instead hands off to an AlgoMapper that splits the range and
 * tracks the segments. Segment state is saved to a ".segments" file beside the output so a later
 * run can resume. Outcomes are reported through ConcatCallback, PrepareCallback or AlgoMapper's
 * own completion.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;

using AirExplorer.Items;
using AirExplorer.Roles;
using AirExplorer.Listeners;
using AirExplorer.Properties;
using AirExplorer.Expressions;
using Renci.Schemes;

namespace Renci.Instances
{
    abstract class ComposerUtilsInstance : StatusPredicate
    {

        #region Fields
        /// <summary>
        /// The response being read; its headers supply the total length and the resume checks.
        /// </summary>
        protected HttpWebResponse _ReponsePredicate;
        protected HttpWebRequest repositoryPredicate;
        /// <summary>
        /// Response body stream for the sequential path; set to null once closed.
        /// </summary>
        protected Stream _ConnectionPredicate;
        protected byte[] poolPredicate;
        /// <summary>
        /// accountPredicate is the absolute position reached in the file and starts at the resume
        /// offset on a 206 reply. m_PublisherPredicate counts only the bytes received from this
        /// response.
        /// </summary>
        protected long accountPredicate;
        protected long m_PublisherPredicate;
        /// <summary>
        /// Cancel flag: set by Cancel before aborting, reported as the cancelled state by
        /// PrepareCallback, then cleared.
        /// </summary>
        protected bool _InfoPredicate;
        /// <summary>
        /// Expected total file size, or 0 when it cannot be determined.
        /// </summary>
        protected long m_ProxyPredicate;

        /// <summary>
        /// Segment coordinator, set while a split download runs; Cancel then goes to it instead of
        /// to the request.
        /// </summary>
        private AlgoMapper policyPredicate;
        /// <summary>
        /// Caller headers, kept so they can be passed on to AlgoMapper and its segments.
        /// </summary>
        private Dictionary<string, string> _WorkerPredicate;
        /// <summary>
        /// True when the download should be split. It is set when a ".segments" file exists for the
        /// output, or when the large-file conditions in RestartCallback hold.
        /// </summary>
        private bool facadePredicate;
        #endregion

        #region Events
        /// <summary>
        /// Both overrides only forward to the base class. CallBatchProxy carries completion and
        /// ConnectBatchProxy carries progress, and AlgoMapper also raises them on the owner.
        /// </summary>
        protected override void CallBatchProxy(AsyncCompletedEventArgs asset)
        {
            base.CallBatchProxy(asset);
        }

        protected override void ConnectBatchProxy(object info, CustomerSchema token)
        {
            base.ConnectBatchProxy(info, token);
        }
        #endregion

        #region Virtual methods
        /// <summary>
        /// Source of the response bytes for the sequential path; overridable.
        /// </summary>
        protected virtual Stream ConnectBatchDescriptor()
        {
            return _ReponsePredicate.GetResponseStream();
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Takes the split path only when the output is a FileStream and splitting was enabled; 3
        /// is the most segments QueryCallback may use.
        /// </summary>
        protected void CountMock()
        {
            if (resolverPredicate is FileStream && facadePredicate)
            {
                QueryCallback(3);
                return;
            }
            else
            {
                RevertMock();
            }
        }

        /// <summary>
        /// Sequential path: works out the total size and the position where writing starts, then
        /// starts the first read, which RateCallback continues.
        /// </summary>
        protected void RevertMock()
        {
            poolPredicate = new byte[4096];

            accountPredicate = 0;
            m_PublisherPredicate = 0;
            _InfoPredicate = false;

            // For a 206 reply, Content-Length counts only the remaining bytes. With a resume
            // offset of 400 on a 1000-byte file it is 600, so the total becomes 600 + 400 = 1000
            // and accountPredicate starts at 400.
            m_ProxyPredicate = _ReponsePredicate.ContentLength;

            bool partialResume = false;
            if (_ReponsePredicate.StatusCode == HttpStatusCode.PartialContent)
            {
                partialResume = true;
                accountPredicate += _ServerPredicate;
            }

            // Without a usable Content-Length, the total comes from the Content-Range header and
            // stays 0 if that cannot be parsed.
            if (m_ProxyPredicate <= 0)
            {
                string ranges = _ReponsePredicate.Headers[HttpResponseHeader.ContentRange];
                if (ranges != null && ranges.Length > 0)
                {
                    m_ProxyPredicate = LoginCallback(ranges);
                }
            }
            else if (_ServerPredicate > 0 & partialResume)
            {
                m_ProxyPredicate += _ServerPredicate;
            }

            if (m_ProxyPredicate <= 0)
            {
                m_ProxyPredicate = 0;
            }

            // On a resumed reply the file is positioned at the offset and anything after it is cut
            // off, so the incoming bytes replace the old tail.
            if (partialResume && resolverPredicate is FileStream)
            {
                resolverPredicate.Seek(_ServerPredicate, SeekOrigin.Begin);
                if (resolverPredicate.Length > _ServerPredicate)
                {
                    resolverPredicate.SetLength(_ServerPredicate);
                }
            }

            _ConnectionPredicate = ConnectBatchDescriptor();
            // The wait runs PushCallback once. It aborts the request if the read has not signalled
            // within 160000 ms; otherwise it unregisters the wait.
            IAsyncResult result = _ConnectionPredicate.BeginRead(poolPredicate, 0, poolPredicate.Length, new AsyncCallback(RateCallback), null);
            PolicyTokenList reqState = new PolicyTokenList(repositoryPredicate);
            reqState._ImporterMapper = ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, new WaitOrTimerCallback(PushCallback), reqState, 160000, true);
        }

        /// <summary>
        /// Completion of one read. A positive count writes the chunk, reports progress and starts
        /// the next read. A count of 0 means the body is done, so the response is closed and
        /// completion is raised.
        /// </summary>
        private void RateCallback(IAsyncResult spec)
        {
            try
            {
                int read = _ConnectionPredicate.EndRead(spec);
                // The chunk is written before it is counted, so a failed write is never taken for
                // a complete transfer.
                resolverPredicate.Write(poolPredicate, 0, read);
                accountPredicate += read;
                m_PublisherPredicate += read;

                ConnectBatchProxy(this, new CustomerSchema(accountPredicate, m_ProxyPredicate, m_PublisherPredicate));

                // PostBatchProxy receives every read size, including the final 0.
                PostBatchProxy(read);

                if (read > 0)
                {
                    IAsyncResult result = _ConnectionPredicate.BeginRead(poolPredicate, 0, poolPredicate.Length, new AsyncCallback(RateCallback), null);
                    PolicyTokenList reqState = new PolicyTokenList(repositoryPredicate);
                    reqState._ImporterMapper = ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, new WaitOrTimerCallback(PushCallback), reqState, 160000, true);
                }
                else
                {
                    _ReponsePredicate.Close();
                    _ConnectionPredicate.Close();
                    _ConnectionPredicate = null;

                    ConcatCallback();
                }
            }
            catch (Exception error)
            {
                // When not cancelled, a failed read is still accepted as complete if the
                // Content-Range total equals accountPredicate, or if the bytes from this response
                // equal Content-Length. For example, a "bytes 400-999/1000" reply that broke after
                // accountPredicate reached 1000 completes normally.
                if (!_InfoPredicate)
                {
                    try
                    {
                        string ranges = _ReponsePredicate.Headers[HttpResponseHeader.ContentRange];
                        long idx = -1;

                        if (ranges != null && ranges.Length > 0)
                        {
                            // TestIndexer is given a pattern that captures the digits after "/"; a
                            // non-empty result is parsed as the total.
                            ranges = FacadeIdentifier.TestIndexer(ranges, @"bytes .*/(\d+)", "${1}");
                            if (ranges.Length > 0)
                            {
                                idx = long.Parse(ranges);
                            }
                        }

                        if (idx != accountPredicate && m_PublisherPredicate != _ReponsePredicate.ContentLength)
                        {
                            PrepareCallback(error);
                            return;
                        }
                        else
                        {
                            ConcatCallback();
                            return;
                        }
                    }
                    catch
                    {
                        // Any failure while checking, such as an unparsable total, reports the
                        // original error.
                        PrepareCallback(error);
                        return;
                    }
                }

                // A cancelled transfer skips the check and is reported through PrepareCallback
                // with the cancelled flag set.
                PrepareCallback(error);
            }
        }

        /// <summary>
        /// Success completion, shared by the sequential path and AlgoMapper.
        /// </summary>
        protected void ConcatCallback()
        {
            CallBatchProxy(new AsyncCompletedEventArgs(null, false, this));
        }

        /// <summary>
        /// Wait callback for a pending read; movecfg is the timed-out flag. When true, it aborts
        /// the stored request. When false, the read has signalled, so the wait is unregistered and
        /// both references are dropped.
        /// </summary>
        private void PushCallback(object config, bool movecfg)
        {
            PolicyTokenList action = config as PolicyTokenList;
            if (action != null)
            {
                if (movecfg)
                {
                    HttpWebRequest req = action.m_ThreadMapper;
                    if (req != null)
                    {
                        try
                        {
                            req.Abort();
                        }
                        catch { }
                    }
                }
                else
                {
                    try
                    {
                        if (action != null)
                        {
                            if (action._ImporterMapper != null)
                            {
                                action._ImporterMapper.Unregister(null);
                            }
                        }

                        action._ImporterMapper = null;
                        action.m_ThreadMapper = null;
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Failure path: closes the body, aborts the request and closes the response, ignoring
        /// errors while closing. It then raises completion with the error and the cancel flag, and
        /// resets the flag for a later run.
        /// </summary>
        protected void PrepareCallback(Exception error)
        {
            try
            {
                if (_ConnectionPredicate != null)
                {
                    _ConnectionPredicate.Close();
                    _ConnectionPredicate = null;
                }

                if (repositoryPredicate != null)
                {
                    repositoryPredicate.Abort();
                }

                if (_ReponsePredicate != null)
                {
                    _ReponsePredicate.Close();
                }
            }
            catch { }

            CallBatchProxy(new AsyncCompletedEventArgs(error, _InfoPredicate, this));

            _InfoPredicate = false;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// While a split download runs, only its segments are cancelled. Otherwise the flag is set
        /// before aborting, so the resulting read error is reported as cancelled. Exceptions are
        /// swallowed, except thread abort, stack overflow and out-of-memory.
        /// </summary>
        public override void Cancel()
        {
            try
            {
                if (policyPredicate != null)
                {
                    policyPredicate.Cancel();
                }
                else if (repositoryPredicate != null)
                {
                    _InfoPredicate = true;
                    repositoryPredicate.Abort();
                }
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException || ex is StackOverflowException || ex is OutOfMemoryException)
                {
                    throw;
                }
            }
        }
        #endregion
        private long LoginCallback(string reference)
        {
            Regex bytes = new Regex(@"bytes (?<start>\d+)-(?<end>\d+)/(?<length>\d+)");
            Match match = bytes.Match(reference);

            if (match.Success)
            {
                return long.Parse(match.Result("${length}"));
            }

            return 0;
        }

        /// <summary>
        /// Decides whether a split download is possible and how many segments to use, falling back
        /// to RevertMock when the server does not honour ranges. identX is the upper bound on
        /// segments.
        /// </summary>
        private void QueryCallback(int identX)
        {
            try
            {
                bool partialResume = false;
                long newlinesins = _ReponsePredicate.ContentLength;
                long commonmandelims = 10485760;

                if (_ReponsePredicate.StatusCode == HttpStatusCode.PartialContent)
                {
                    partialResume = true;
                }

                // A non-206 reply to a request with a resume offset means the range was ignored,
                // so the sequential path is used.
                if (!partialResume && _ServerPredicate > 0)
                {
                    RevertMock();
                    return;
                }

                // Replies from either of the two hosts checked here are split even without an
                // "Accept-Ranges: bytes" header.
                bool isMega = false;
                try
                {
                    if (_ReponsePredicate.ResponseUri.Host.Contains("userstorage.mega.co.nz"))
                    {
                        isMega = true;
                    }
                    if (_ReponsePredicate.ResponseUri.Host.Contains("filenium.com"))
                    {
                        isMega = true;
                    }
                }
                catch { }

                if (!partialResume)
                {
                    // Without that header, compared case-insensitively, a fresh reply is
                    // downloaded sequentially.
                    if (0 != String.Compare(_ReponsePredicate.Headers["Accept-Ranges"], "bytes", true))
                    {
                        if (!isMega)
                        {
                            RevertMock();
                            return;
                        }
                    }
                }

                if (newlinesins <= 0)
                {
                    string ranges = _ReponsePredicate.Headers[HttpResponseHeader.ContentRange];
                    if (ranges != null && ranges.Length > 0)
                    {
                        newlinesins = LoginCallback(ranges);
                    }
                }

                // Drops one segment at a time while each segment would be smaller than 10485760
                // bytes, never going below 1. With identX 3, a size of 25000000 gives 8333333 per
                // segment, which is too small, so 2 segments of 12500000 are used; a size of
                // 15000000 ends at 1.
                int indexOf = identX;
                while (newlinesins / indexOf < commonmandelims)
                {
                    if (--indexOf == 1)
                    {
                        break;
                    }
                }

                // The total passed on adds back the resume offset, because a 206 Content-Length
                // counts only the rest. The AlgoMapper builds and sets up its segments in its
                // constructor.
                policyPredicate = new AlgoMapper(this, repositoryPredicate, _ReponsePredicate, resolverPredicate as FileStream, indexOf, newlinesins + _ServerPredicate, _ServerPredicate, _WorkerPredicate);
            }
            catch (Exception error)
            {
                PrepareCallback(error);
            }
        }

        /// <summary>
        /// Prepares and sends the request, then chooses the download path. rowsecond is the resume
        /// offset, init the output, proc the URL, cfg2 the extra headers, and config3_Ptr a size
        /// compared against 104857600 to allow splitting. It returns true whenever no exception
        /// escapes, and GetResponse errors propagate to the caller.
        /// </summary>
        protected bool RestartCallback(Stream init, long rowsecond, string proc, Dictionary<string, string> cfg2, long config3_Ptr)
        {
            _ServerPredicate = rowsecond;

            resolverPredicate = init;
            repositoryPredicate = null;
            _ReponsePredicate = null;

            repositoryPredicate = (HttpWebRequest)WebRequest.Create(proc);

            _WorkerPredicate = cfg2;
            // User-Agent and Referer go through their properties because HttpWebRequest refuses
            // them in Headers.Add; every other header is added as given.
            foreach (var I in _WorkerPredicate)
            {
                if (I.Key.ToLower() == "user-agent")
                {
                    repositoryPredicate.UserAgent = I.Value;
                }
                else if (I.Key.ToLower() == "referer")
                {
                    repositoryPredicate.Referer = I.Value;
                }
                else
                {
                    repositoryPredicate.Headers.Add(I.Key, I.Value);
                }
            }

            // An existing ".segments" file means an earlier split download left work behind. The
            // offset is replaced by the saved position of its first segment, and splitting is
            // forced.
            if (rowsecond >= 0 && init is FileStream && File.Exists((init as FileStream).Name + ".segments"))
            {
                _ServerPredicate = AlgoMapper.ManagePolicy((init as FileStream).Name + ".segments");
                facadePredicate = true;
            }
            else
            {
                // A fresh split needs config3_Ptr above 104857600, a FileStream output, no resume
                // offset and the "EnableParallelChunks" setting. When all hold, the file handle is
                // passed to StatusBaseExpression.SortStub.
                facadePredicate = config3_Ptr > 104857600 && init is FileStream && _ServerPredicate == 0 && StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ExcludeAuthentication("EnableParallelChunks");
                if (facadePredicate)
                {
                    StatusBaseExpression.SortStub((init as FileStream).SafeFileHandle);
                }
            }

            if (_ServerPredicate > 0)
            {
                // A positive offset is passed along with the request to
                // AuthenticationInterpreterListener.RevertSetter before the request is sent.
                AuthenticationInterpreterListener.RevertSetter(_ServerPredicate, repositoryPredicate);
            }

            repositoryPredicate.Method = "GET";
            repositoryPredicate.KeepAlive = true;
            repositoryPredicate.ReadWriteTimeout = 160000;
            repositoryPredicate.Timeout = 160000;
            // GetResponse blocks until the headers arrive; only the body is read asynchronously.
            _ReponsePredicate = (HttpWebResponse)repositoryPredicate.GetResponse();
            CountMock();

            return true;
        }

        /// <summary>
        /// Pairs a registered wait with its request, so PushCallback can abort the request on
        /// timeout or unregister the wait once the read signals.
        /// </summary>
        class PolicyTokenList
        {
            public System.Threading.RegisteredWaitHandle _ImporterMapper;
            public HttpWebRequest m_ThreadMapper;

            public PolicyTokenList(HttpWebRequest last)
            {
                m_ThreadMapper = last;
            }
        }

        /// <summary>
        /// Runs a download as several byte ranges and persists their state. It divides the range,
        /// or reloads it from the ".segments" file, and hands StopPolicy and CalculatePolicy to
        /// every segment as callbacks. Progress is saved at most once a second, and the owner's
        /// completion is raised once no segment is still downloading. The callbacks lock on the
        /// instance.
        /// </summary>
        class AlgoMapper
        {
            #region Fields
            ComposerUtilsInstance fieldMapper;
            /// <summary>
            /// One entry per segment; AwakePolicy builds them in ascending range order.
            /// </summary>
            List<RepositoryObserverSchema> serializerMapper;
            /// <summary>
            /// _ParamMapper is the bytes received this session, m_HelperMapper the total file size,
            /// and m_ProcessorMapper the bytes treated as done, including those from earlier runs.
            /// </summary>
            long _ParamMapper;
            long m_HelperMapper;
            long m_ProcessorMapper;
            /// <summary>
            /// Set once completion has been raised, so later segment callbacks do nothing.
            /// </summary>
            public bool m_DescriptorMapper = false;
            /// <summary>
            /// Open ".segments" stream, null once closed; the file itself is at globalMapper.
            /// </summary>
            FileStream m_MapperMapper;
            string globalMapper;
            /// <summary>
            /// Time of the last save; it starts at MinValue so the first progress report saves at
            /// once.
            /// </summary>
            DateTime m_IteratorMapper = DateTime.MinValue;
            /// <summary>
            /// Segment count after construction, then, after each save, the number of saved
            /// segments still downloading; read through ResetPolicy.
            /// </summary>
            int dicMapper;
            Dictionary<string, string> _PrototypeMapper;
            #endregion

            #region Constructors
            /// <summary>
            /// param is the owner, item3 the segment count, indexv4 the total size and length_reg5
            /// the resume offset. A ".segments" file beside the output decides between resuming and
            /// a fresh split.
            /// </summary>
            internal AlgoMapper(ComposerUtilsInstance param, HttpWebRequest reg, HttpWebResponse control, FileStream token2, int item3, long indexv4, long length_reg5, Dictionary<string, string> second6)
            {
                _PrototypeMapper = second6;
                m_HelperMapper = indexv4;
                fieldMapper = param;
                serializerMapper = new List<RepositoryObserverSchema>();

                globalMapper = token2.Name + ".segments";

                if (File.Exists(globalMapper))
                {
                    VisitPolicy(reg, control, token2, item3, length_reg5);
                }
                else
                {
                    AwakePolicy(reg, control, token2, item3, length_reg5);
                }

                dicMapper = serializerMapper.Count;
            }
            #endregion

            #region Private methods
            /// <summary>
            /// Resumes from the ".segments" file, which holds a count line followed by the start,
            /// end and current position of each segment. Only the first segment gets the already
            /// open response.
            /// </summary>
            private void VisitPolicy(HttpWebRequest init, HttpWebResponse result, FileStream tag, int indexOffirst2, long asset3_amount)
            {
                try
                {
                    m_MapperMapper = new FileStream(globalMapper, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                    StreamReader reader = new StreamReader(m_MapperMapper);

                    int count = int.Parse(reader.ReadLine());
                    for (int i = 0; i < count; i++)
                    {
                        long start = long.Parse(reader.ReadLine());
                        long end = long.Parse(reader.ReadLine());
                        long currentPos = long.Parse(reader.ReadLine());

                        RepositoryObserverSchema episode;
                        serializerMapper.Add(episode = new RepositoryObserverSchema(start, end, currentPos, init, i == 0 ? result : null, tag, _PrototypeMapper));
                        episode.GetStruct(new DecoratorObject(StopPolicy));
                        episode.ComputeStruct(new AsyncCompletedEventHandler(CalculatePolicy));
                    }
                }
                catch
                {
                    // An unreadable or malformed file is closed, deleted and replaced by a fresh
                    // split.
                    try
                    {
                        if (m_MapperMapper != null)
                        {
                            m_MapperMapper.Close();
                        }

                        m_MapperMapper = null;
                    }
                    catch { }

                    try
                    {
                        File.Delete(globalMapper);
                    }
                    catch { }

                    serializerMapper.Clear();

                    AwakePolicy(init, result, tag, indexOffirst2, asset3_amount);
                    return;
                }

                // A file listing no segments also falls back to a fresh split, and AwakePolicy
                // recreates the file.
                if (serializerMapper.Count == 0)
                {
                    if (m_MapperMapper != null)
                    {
                        m_MapperMapper.Close();
                    }

                    m_MapperMapper = null;
                    AwakePolicy(init, result, tag, indexOffirst2, asset3_amount);
                    return;
                }

                // Segments are set up only after the whole list exists, inside the same lock their
                // callbacks take.
                lock (this)
                {
                    foreach (RepositoryObserverSchema _manager in serializerMapper)
                    {
                        _manager.SetupStruct();
                    }
                }
            }

            /// <summary>
            /// Fresh split of the range from the offset to the total into indexOfcfg2 inclusive
            /// ranges, with a new ".segments" file. partSize adds 1 so integer division leaves no
            /// gap, and the last range is clamped. With a total of 25000000, offset 0 and 2
            /// segments, partSize is 12500001, giving ranges 0-12500000 and 12500001-24999999.
            /// </summary>
            private void AwakePolicy(HttpWebRequest ident, HttpWebResponse attr, FileStream dic, int indexOfcfg2, long indexconfig3)
            {
                m_MapperMapper = new FileStream(globalMapper, FileMode.Create, FileAccess.Write, FileShare.Read);
                m_ProcessorMapper = indexconfig3;

                long partSize = (m_HelperMapper - indexconfig3) / indexOfcfg2 + 1;
                long start = indexconfig3;

                long currentPos = indexconfig3;
                for (int i = 0; i < indexOfcfg2; i++)
                {
                    long end = start + partSize - 1;
                    if (end >= m_HelperMapper)
                    {
                        end = m_HelperMapper - 1;
                    }

                    RepositoryObserverSchema manager = new RepositoryObserverSchema(start, end, currentPos, ident, i == 0 ? attr : null, dic, _PrototypeMapper);
                    // A new segment's current position equals its start.
                    currentPos = start = end + 1;
                    manager.GetStruct(new DecoratorObject(StopPolicy));
                    manager.ComputeStruct(new AsyncCompletedEventHandler(CalculatePolicy));
                    serializerMapper.Add(manager);
                }

                lock (this)
                {
                    foreach (RepositoryObserverSchema _manager in serializerMapper)
                    {
                        _manager.SetupStruct();
                    }
                }
            }

            /// <summary>
            /// Completion handler for every segment. It saves the state, then returns while any
            /// segment is still downloading; the first call that finds none raises completion once.
            /// If any segment failed, the exception passed is that of the last failed segment in
            /// the list.
            /// </summary>
            private void CalculatePolicy(object setup, AsyncCompletedEventArgs pred)
            {
                lock (this)
                {
                    StartPolicy();

                    if (!m_DescriptorMapper)
                    {
                        bool error = false;
                        bool cancelled = false;
                        Exception exception = null;

                        foreach (RepositoryObserverSchema v in serializerMapper)
                        {
                            if (v.m_ValueAdvisor == CloudClient.SegmentState.Error)
                            {
                                exception = v.m_WrapperAdvisor;
                                error = true;
                            }
                            else if (v.m_ValueAdvisor == CloudClient.SegmentState.Cancelled)
                            {
                                cancelled = true;
                            }
                            else if (v.m_ValueAdvisor == CloudClient.SegmentState.Downloading)
                            {
                                return;
                            }
                        }

                        m_DescriptorMapper = true;

                        try
                        {
                            m_MapperMapper.Close();
                        }
                        catch { }
                        m_MapperMapper = null;

                        // On success the ".segments" file is deleted. On error or cancel it is
                        // kept, so a later RestartCallback resumes from it, and the owner's
                        // reference to this mapper is cleared.
                        if (!cancelled && !error)
                        {
                            fieldMapper.ConcatCallback();
                            try
                            {
                                File.Delete(globalMapper);
                            }
                            catch { }
                        }
                        else
                        {
                            fieldMapper.CallBatchProxy(new AsyncCompletedEventArgs(exception, cancelled, fieldMapper));
                            fieldMapper.policyPredicate = null;
                        }
                    }
                }
            }

            /// <summary>
            /// Progress handler for every segment. It counts as done each gap before a segment's
            /// saved start, each segment's TestStruct value, and everything after the last
            /// segment's end. Bytes received are the sum of MoveStruct. A segment saved from 400
            /// contributes 400 for the gap before it, since saved files list only unfinished
            /// ranges.
            /// </summary>
            private void StopPolicy(object task, CustomerSchema pred)
            {
                lock (this)
                {
                    long totalWritten = 0;

                    long written = 0, write, lastEnd = 0;

                    foreach (RepositoryObserverSchema v in serializerMapper)
                    {
                        written += v.MoveStruct();
                        write = v.FlushStruct() - lastEnd;
                        lastEnd = v.ListStruct();

                        totalWritten += v.TestStruct() + write;
                    }

                    totalWritten += m_HelperMapper - lastEnd;

                    m_ProcessorMapper = totalWritten;
                    _ParamMapper = written;

                    // Saves the ".segments" file at most once per second.
                    if (DateTime.UtcNow - m_IteratorMapper > new TimeSpan(0, 0, 0, 1))
                    {
                        m_IteratorMapper = DateTime.UtcNow;
                        StartPolicy();
                    }

                    fieldMapper.ConnectBatchProxy(this, new CustomerSchema(m_ProcessorMapper, m_HelperMapper, _ParamMapper));
                }
            }
            #endregion

            #region Public methods
            /// <summary>
            /// Cancels every segment, ignoring failures so that one failing cancel does not stop
            /// the rest.
            /// </summary>
            public void Cancel()
            {
                for (int i = 0; i < serializerMapper.Count; i++)
                {
                    try
                    {
                        RepositoryObserverSchema v = serializerMapper[i];
                        if (v != null)
                        {
                            v.Cancel();
                        }
                    }
                    catch { }
                }
            }
            #endregion
            /// <summary>
            /// Rewrites the ".segments" file with every segment whose current position is below its
            /// end, so finished segments are dropped. Errors are swallowed, which leaves the
            /// previous file in place. The lock is reentrant, so callers that already hold it do
            /// not block.
            /// </summary>
            private void StartPolicy()
            {
                try
                {
                    if (m_MapperMapper != null)
                    {
                        lock (this)
                        {
                            StringBuilder builder = new StringBuilder();
                            int num = 0;
                            int incomplete = 0;

                            foreach (RepositoryObserverSchema episode in serializerMapper)
                            {
                                // FlushStruct, ListStruct and ViewStruct are written as start, end
                                // and current position, the order VisitPolicy reads back.
                                if (episode.ViewStruct() < episode.ListStruct())
                                {
                                    builder.AppendLine(episode.FlushStruct().ToString());
                                    builder.AppendLine(episode.ListStruct().ToString());
                                    builder.AppendLine(episode.ViewStruct().ToString());

                                    ++num;
                                    if (episode.m_ValueAdvisor == CloudClient.SegmentState.Downloading)
                                    {
                                        ++incomplete;
                                    }
                                }
                            }

                            dicMapper = incomplete;

                            m_MapperMapper.Seek(0, SeekOrigin.Begin);
                            // The writer is flushed but not disposed, since disposing it would
                            // close the stream that later saves reuse.
                            StreamWriter stream = new StreamWriter(m_MapperMapper);
                            stream.Write(num.ToString() + Environment.NewLine + builder.ToString());
                            // Cutting the length at the stream's position before the flush, and
                            // then flushing, leaves the file holding only the new text even when
                            // it is shorter than before.
                            m_MapperMapper.SetLength(m_MapperMapper.Position);
                            stream.Flush();
                        }
                    }
                }
                catch { }
            }

            /// <summary>
            /// Reads the saved current position of the first segment, which RestartCallback uses as
            /// the resume offset. Lines "2", "0", "499", "300" return 300; a count of "0", or any
            /// read or parse failure, gives 0.
            /// </summary>
            public static long ManagePolicy(string v)
            {
                StreamReader reader = null;
                try
                {
                    reader = new StreamReader(v);

                    if (reader.ReadLine() == "0")
                    {
                        reader.Close();
                        return 0;
                    }

                    reader.ReadLine();
                    reader.ReadLine();

                    string sLen = reader.ReadLine();

                    reader.Close();

                    return long.Parse(sLen);
                }
                catch
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }

                    return 0;
                }
            }

            /// <summary>
            /// Computes the bytes treated as done from a ".segments" file, using StopPolicy's rule
            /// with current position minus start as each segment's progress and colamount as the
            /// total. A count of 0, or any failure, gives 0.
            /// </summary>
            public static long PostPolicy(string value, long colamount)
            {
                try
                {
                    long written = 0;
                    StreamReader reader = new StreamReader(value);

                    int count;
                    if ((count = int.Parse(reader.ReadLine())) == 0)
                    {
                        return 0;
                    }

                    long lastEnd = 0;
                    for (int i = 0; i < count; i++)
                    {
                        long start = long.Parse(reader.ReadLine());
                        long end = long.Parse(reader.ReadLine());
                        long currentPos = long.Parse(reader.ReadLine());
                        long write = start - lastEnd;

                        written += currentPos - start + write;
                        lastEnd = end;
                    }

                    written += colamount - lastEnd;
                    reader.Close();

                    return written;
                }
                catch { return 0; }
            }
            /// <summary>
            /// Segment count, or the number of incomplete segments as of the last save.
            /// </summary>
            internal int ResetPolicy()
            {
                return dicMapper;
            }
        }

    }
}
