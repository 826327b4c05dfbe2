/*
 * Streams a source stream into an HTTP request body chunk by chunk, then reads the server's reply
 * and raises one completion event. AssetCallback starts the loop. Each chunk is written
 * asynchronously, and LogoutCallback finishes it, updates the byte counters and progress, and
 * begins the next write until the source is empty. EnableBatchCreator then fetches and checks the
 * response. Each pending write is watched by a thread-pool wait that aborts the request if the
 * write does not finish in time. Failures end in LogoutBatchDescriptor, which closes the streams
 * and reports the error; Cancel sets _ErrorCode so that report counts as cancelled.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.ComponentModel;

using Renci.Instances;
using AirExplorer.Items;
using AirExplorer.Licensing;
using AirExplorer.Dictionaries;

namespace AirExplorer.Properties
{
    abstract class TagPredicate : ProcessErrorDic
    {
        /// <summary>
        /// Request whose body is being written; it is aborted on timeout, on Cancel and on failure.
        /// </summary>
        protected HttpWebRequest m_FactoryCode;
        /// <summary>
        /// Request body stream that chunks are written to; it is closed before the response is
        /// read, and set to null when a failure is handled.
        /// </summary>
        protected Stream utilsCode;
        protected string m_ObserverCode;
        protected long m_ModelCode;
        /// <summary>
        /// Chunk buffer, refilled after each write completes, and the number of bytes in the chunk
        /// currently being written.
        /// </summary>
        protected byte[] _TokenCode;
        protected int _AttributeCode;
        /// <summary>
        /// Both counters grow by the size of every written chunk and are passed in each progress
        /// report.
        /// </summary>
        protected long expressionCode;
        protected long listenerCode;
        /// <summary>
        /// Set by Cancel when a request exists. It makes the next AssetCallback throw, and makes
        /// LogoutBatchDescriptor report the end as cancelled, after which it is cleared.
        /// </summary>
        protected bool _ErrorCode = false;
        /// <summary>
        /// Set on every Cancel call, whether or not a request exists.
        /// </summary>
        protected bool _DispatcherCode = false;
        /// <summary>
        /// Milliseconds EnableBatchCreator waits for the server's response after the body is sent.
        /// </summary>
        protected int m_ProcPredicate = 600000;

        public TagPredicate(Stream res, string b, long end_temp, DateTime last2, DateTime res3, string col4 = "")
            : base(res, b, end_temp, last2, res3, col4)
        {

        }

        #region Events

        /// <summary>
        /// The three event overrides only forward to the base class. UpdateBatchCreator carries the
        /// completion and OrderBatchDescriptor the progress reports raised here.
        /// </summary>
        protected override void UpdateBatchCreator(AsyncCompletedEventArgs spec)
        {
            base.UpdateBatchCreator(spec);
        }

        protected override void CreateBatchProxy(AsyncCompletedEventArgs task)
        {
            base.CreateBatchProxy(task);
        }

        protected override void OrderBatchDescriptor(object spec, CustomerSchema pol)
        {
            base.OrderBatchDescriptor(spec, pol);
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Starts the upload and expects utilsCode, valueCode and m_FactoryCode to be ready. The
        /// registered wait runs InstantiateCallback once, either when the write finishes or after
        /// 160000 ms, whichever comes first. A first read of 0 bytes still starts a zero-length
        /// write, whose callback then finds the source empty and finishes.
        /// </summary>
        protected void AssetCallback()
        {
            // A cancel that happened before the upload started surfaces as an exception to the
            // caller, not through the completion event.
            if (_ErrorCode)
            {
                throw new Exception("Cancelled");
            }

            _TokenCode = new byte[40960];

            _AttributeCode = valueCode.Read(_TokenCode, 0, 40960);
            IAsyncResult result = utilsCode.BeginWrite(_TokenCode, 0, _AttributeCode, new AsyncCallback(LogoutCallback), null);
            ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, new WaitOrTimerCallback(InstantiateCallback), m_FactoryCode, 160000, true);
        }

        /// <summary>
        /// Refills the shared buffer; overridable, and a result of 0 or less ends the upload.
        /// </summary>
        protected virtual int CreateBatchCreator()
        {
            return valueCode.Read(_TokenCode, 0, 40960);
        }

        /// <summary>
        /// Completion of one chunk write. EndWrite returns only when the write is done, so the
        /// buffer can then be refilled. For a source that fills each read, 100000 bytes go out as
        /// 40960, 40960 and 18080 bytes, and the following read of 0 calls EnableBatchCreator.
        /// </summary>
        private void LogoutCallback(IAsyncResult param)
        {
            try
            {
                utilsCode.EndWrite(param);
                expressionCode += _AttributeCode;
                listenerCode += _AttributeCode;

                PostBatchProxy(_AttributeCode);

                // Progress carries the first counter, the base class's m_ClassCode and the second
                // counter.
                OrderBatchDescriptor(this, new CustomerSchema(expressionCode, m_ClassCode, listenerCode));

                int read;
                if ((read = CreateBatchCreator()) > 0)
                {
                    _AttributeCode = read;
                    IAsyncResult result = utilsCode.BeginWrite(_TokenCode, 0, read, new AsyncCallback(LogoutCallback), null);
                    ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, new WaitOrTimerCallback(InstantiateCallback), m_FactoryCode, 160000, true);
                }
                else
                {
                    EnableBatchCreator();
                }
            }
            catch (Exception error)
            {
                // Any failure here, including a write broken by an abort, ends the upload through
                // LogoutBatchDescriptor.
                LogoutBatchDescriptor(error);
            }
        }

        /// <summary>
        /// Finishes the upload: closes the request body, waits for the response and passes its text
        /// to CompareBatchDescriptor. Success raises completion at the end; any failure goes to
        /// LogoutBatchDescriptor and returns before that.
        /// </summary>
        protected virtual void EnableBatchCreator()
        {
            try
            {
                WebResponse docResponse = null;
                // Closing the request stream ends the body, so the server can answer.
                utilsCode.Close();

                try
                {
                    // WithTimeout turns a wait longer than m_ProcPredicate into a WebException
                    // with Timeout status, and Result wraps failures in AggregateException.
                    docResponse = m_FactoryCode.GetResponseAsync().WithTimeout(TimeSpan.FromMilliseconds(m_ProcPredicate)).Result;
                }
                catch (Exception error)
                {
                    // Result and WithTimeout can stack several AggregateException layers, so all
                    // of them are stripped to reach the underlying error.
                    while (error is AggregateException)
                    {
                        error = error.InnerException;
                    }

                    if (error is WebException)
                    {
                        // An HTTP error status still carries a response. Its body is handed to
                        // InitBatchDescriptor and printed, and then the error is rethrown to the
                        // outer handler.
                        if ((error as WebException).Response != null)
                        {
                            using (Stream stream = (error as WebException).Response.GetResponseStream())
                            {
                                using (StreamReader reader = new StreamReader(stream))
                                {
                                    string responseAsString = reader.ReadToEnd();
                                    InitBatchDescriptor(responseAsString, (error as WebException).Response);
                                    Console.WriteLine(responseAsString);
                                }
                            }
                        }
                    }

                    throw error;
                }

                Stream stream2 = docResponse.GetResponseStream();
                StreamReader streamReader = new StreamReader(stream2);
                string responseAsString2 = streamReader.ReadToEnd();
                // CompareBatchDescriptor decides whether the reply counts as success; the default
                // accepts any body.
                bool result = CompareBatchDescriptor(responseAsString2);

                docResponse.Close();
                streamReader.Close();
                stream2.Close();
                // The source stream is closed here on the success path; failures close it in
                // LogoutBatchDescriptor.
                valueCode.Close();

                if (!result)
                {
                    // A rejected reply becomes an error caught just below, so it is reported like
                    // any other failure.
                    throw new Exception("Server Response error");
                }
            }
            catch (Exception ex)
            {
                LogoutBatchDescriptor(ex);
                return;
            }

            UpdateBatchCreator(new AsyncCompletedEventArgs(null, false, this));
        }

        protected virtual bool CompareBatchDescriptor(string init)
        {
            return true;
        }

        protected virtual void InitBatchDescriptor(string task, WebResponse map)
        {

        }

        /// <summary>
        /// Wait callback for a pending write. istoken is true only when the wait expired before the
        /// write signalled. In that case it passes an "Upload time out" message at Normal
        /// importance to BridgeTokenLicense and aborts the request. Exceptions are swallowed so
        /// nothing escapes onto the thread-pool thread.
        /// </summary>
        private static void InstantiateCallback(object def, bool istoken)
        {
            if (istoken)
            {
                HttpWebRequest req = def as HttpWebRequest;
                if (req != null)
                {
                    try
                    {
                        BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Normal, "Upload time out");
                        req.Abort();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Failure path: tears down the body stream, the request and the source, ignoring errors
        /// while closing them, then raises completion with the exception. The cancelled flag comes
        /// from _ErrorCode and is reset afterwards, so a later run starts uncancelled.
        /// </summary>
        protected virtual void LogoutBatchDescriptor(Exception init)
        {
            try
            {
                if (utilsCode != null)
                {
                    utilsCode.Close();
                    utilsCode = null;
                }

                if (m_FactoryCode != null)
                {
                    m_FactoryCode.Abort();
                }

                if (valueCode != null)
                {
                    valueCode.Close();
                }
            }
            catch
            {
            }

            UpdateBatchCreator(new AsyncCompletedEventArgs(init, _ErrorCode, this));

            _ErrorCode = false;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Sets _ErrorCode only when a request exists, so the abort it causes is reported as a
        /// cancel rather than an error. Exceptions from aborting are swallowed, except thread
        /// abort, stack overflow and out-of-memory, which are rethrown.
        /// </summary>
        public override void Cancel()
        {
            _DispatcherCode = true;
            try
            {
                if (m_FactoryCode != null)
                {
                    _ErrorCode = true;
                    m_FactoryCode.Abort();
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
    }
}
