/*
 * Downloads a remote item into a caller-supplied stream, starting at a given offset.
 * ViewBatchCreator opens a data stream through the connection's PostBatchPage and blocks until it
 * is ready. PatchContainer then prepares the local stream and starts a chain of 4096-byte
 * asynchronous reads. Each PopContainer callback writes one chunk, raises progress and queues the
 * next read, until a zero-length read ends the transfer. A read that does not signal within the
 * thread-pool timeout has its stream closed by ReflectContainer, and Cancel only sets a flag that
 * the next callback acts on; completion, failure and cancellation are reported through
 * CallBatchProxy.
 */
using AirExplorer.Items;
using Renci.Consumers;
using Renci.Instances;
using Renci.Writers;
using System;
using System.ComponentModel;
using System.Threading;
using AirExplorer.Lists;
using AirExplorer.Roles;

namespace AirExplorer.Serialization
{
    class RegInterceptor : StatusPredicate
    {
        protected System.IO.Stream m_StubInterceptor;
        protected byte[] filterInterceptor;
        /// <summary>
        /// Absolute position in the remote item, meaning the start offset plus the bytes read so
        /// far; for example, offset 1000 followed by two full 4096-byte reads gives 9192.
        /// </summary>
        protected long _ExporterInterceptor;
        /// <summary>
        /// Bytes read in this transfer only, without the start offset.
        /// </summary>
        protected long valInterceptor;
        /// <summary>
        /// Set by Cancel and checked at the start of each read callback.
        /// </summary>
        protected bool m_PageInterceptor;
        /// <summary>
        /// Total size used for progress; it comes from the stream's Length, or from the entry's
        /// Size when that is zero.
        /// </summary>
        protected long m_CreatorInterceptor;
        private MapperCode customerInterceptor;

        public RegInterceptor(MapperCode spec)
        {
            this.customerInterceptor = spec;
        }

        public override bool ViewBatchCreator(System.IO.Stream param, long b_High)
        {
            _ServerPredicate = b_High;
            this.resolverPredicate = param;

            // cspRegistry is passed as the async state, and PatchContainer reads it back from
            // AsyncState to finish the open with CreateBatchPage.
            FilterModelConsumer cspRegistry = (customerInterceptor.SetupMap() as WriterInterceptor).CustomizeContainer();

            IAsyncResult ar = (customerInterceptor.SetupMap() as WriterInterceptor).CustomizeContainer().PostBatchPage(customerInterceptor.Id, b_High, null, cspRegistry);

            // Blocks until the open completes; the method returns true once the first read has
            // been queued, and the transfer itself continues on callbacks.
            ar.AsyncWaitHandle.WaitOne();
            PatchContainer(ar);

            return true;
        }

        private void PatchContainer(IAsyncResult i)
        {
            // An async state that is not the connection object ends up in the exception below.
            FilterModelConsumer manager = i.AsyncState as FilterModelConsumer;
            if (manager != null)
            {
                m_StubInterceptor = manager.CreateBatchPage(i);

                filterInterceptor = new byte[4096];

                _ExporterInterceptor = 0;
                valInterceptor = 0;
                m_PageInterceptor = false;

                _ExporterInterceptor += _ServerPredicate;

                // Reading Length can throw for a stream that does not support seeking; the
                // exception is swallowed, and a zero value falls back to the entry's Size.
                try
                {
                    m_CreatorInterceptor = m_StubInterceptor.Length;
                }
                catch
                {

                }
                if (m_CreatorInterceptor == 0)
                    m_CreatorInterceptor = customerInterceptor.Size;

                // Moves the local stream to the resume offset and cuts off anything beyond it, so
                // bytes past the offset left by an earlier attempt are replaced by the new data.
                if (_ServerPredicate > 0)
                {
                    this.resolverPredicate.Seek(_ServerPredicate, System.IO.SeekOrigin.Begin);
                }
                if (this.resolverPredicate.Length > _ServerPredicate)
                {
                    this.resolverPredicate.SetLength(_ServerPredicate);
                }
            }
            else
            {
                throw new InvalidOperationException("The FtpControlConnection object is null!");
            }
            // The read's wait handle is registered with a 160000 ms timeout and executeOnlyOnce
            // set to true; if the read has not signalled by then, ReflectContainer closes the
            // network stream.
            ThreadPool.RegisterWaitForSingleObject(m_StubInterceptor.BeginRead(filterInterceptor, 0, filterInterceptor.Length, PopContainer, null).AsyncWaitHandle, new WaitOrTimerCallback(ReflectContainer), m_StubInterceptor, 160000, true);
        }

        private void PopContainer(IAsyncResult value)
        {
            try
            {
                // A pending cancel skips EndRead and goes straight to closing the stream and
                // reporting.
                if (m_PageInterceptor)
                {
                    FindContainer();
                    return;
                }
                else
                {
                    int transferred = m_StubInterceptor.EndRead(value);
                    _ExporterInterceptor += transferred;

                    valInterceptor += transferred;
                    // Progress reports the absolute position, the total size and the bytes read in
                    // this transfer, and it is raised before the chunk is written locally.
                    ConnectBatchProxy(this, new CustomerSchema(_ExporterInterceptor, m_CreatorInterceptor, valInterceptor));
                    this.resolverPredicate.Write(filterInterceptor, 0, transferred);

                    PostBatchProxy(transferred);

                    // A zero-byte read marks the end of the stream; after a zero-length write and
                    // a PostBatchProxy call with zero, the stream is closed and completion is
                    // reported.
                    if (transferred <= 0)
                    {
                        m_StubInterceptor.Close();
                        m_StubInterceptor = null;
                        CalcContainer();
                    }
                    else
                    {
                        // The next read is chained with the same timeout guard, so only one read
                        // is outstanding at a time.
                        ThreadPool.RegisterWaitForSingleObject(m_StubInterceptor.BeginRead(filterInterceptor, 0, filterInterceptor.Length, PopContainer, null).AsyncWaitHandle, new WaitOrTimerCallback(ReflectContainer), m_StubInterceptor, 160000, true);
                    }
                }
            }
            catch (Exception x)
            {
                // Any exception from reading, writing or the progress handlers ends the transfer
                // as a failure.
                CreateContainer(x);
            }
        }

        protected void CalcContainer()
        {
            CallBatchProxy(new AsyncCompletedEventArgs(null, false, this));
        }


        /// <summary>
        /// Runs on a thread-pool thread; testpol is true only when the wait timed out, and only
        /// then is the stream closed.
        /// </summary>
        private static void ReflectContainer(object task, bool testpol)
        {
            System.IO.Stream myTask = (task as System.IO.Stream);
            if (testpol)
            {
                if (myTask != null)
                {
                    try
                    {
                        myTask.Close();
                    }
                    catch
                    {

                    }
                }
            }
        }

        protected void CreateContainer(Exception param)
        {
            try
            {
                if (m_StubInterceptor != null)
                {
                    m_StubInterceptor.Close();
                    m_StubInterceptor = null;
                }
            }
            catch
            {

            }

            // The cancelled argument reports whether cancellation had been requested, and the flag
            // is cleared afterwards.
            CallBatchProxy(new AsyncCompletedEventArgs(param, m_PageInterceptor, this));

            m_PageInterceptor = false;
        }

        public override void Cancel()
        {
            this.m_PageInterceptor = true;
        }

        private void FindContainer()
        {
            try
            {
                if (m_StubInterceptor != null)
                {
                    // The flag is set again before closing so the event reports the transfer as
                    // cancelled; if the stream is already null, the flag keeps the value Cancel
                    // gave it.
                    m_PageInterceptor = true;
                    m_StubInterceptor.Close();
                    m_StubInterceptor = null;
                }
            }
            catch (Exception ex)
            {
                // ignore any exceptions that won't allow the download/upload 
                // to be cancelled gracifully
                if (ex is OutOfMemoryException || ex is StackOverflowException
                    || ex is ThreadAbortException)
                {
                    throw;
                }
            }

            CallBatchProxy(new AsyncCompletedEventArgs(null, m_PageInterceptor, this));
        }
    }
}
