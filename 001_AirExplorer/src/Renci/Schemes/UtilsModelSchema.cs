/*
 * Downloads an Azure blob into a caller-supplied stream. ViewBatchCreator wraps the stream in a
 * progress-reporting stream and starts either a full or a ranged asynchronous download. OnProgress
 * turns each progress update into a byte delta and an absolute position. OnDownloadCompleted ends
 * the matching Begin call and reports success, error or cancellation through CallBatchProxy.
 * Cancel must follow ViewBatchCreator, since it uses the async handle that call stores.
 */
using System;
using System.ComponentModel;
using System.IO;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;

namespace Renci.Schemes
{
    using AirExplorer.Items;
    using AirExplorer.Lists;
    using AirExplorer.Resolver;

    using Renci.Instances;

    /// <summary>
    /// Get local FileStream from a remote Azure Blob
    /// </summary>
    internal class UtilsModelSchema : StatusPredicate
    {
        private ConnectionListenerResolver _item;

        private ICancellableAsyncResult _asyncResult;

        private bool _cancelled;

        /// <summary>
        /// Cumulative byte count from the previous progress callback, used to compute how many
        /// bytes each callback adds.
        /// </summary>
        private long _lastBytes;

        /// <summary>
        /// Total blob size, passed as the total in every progress report.
        /// </summary>
        protected long _InvocationClient;

        public UtilsModelSchema(MapperCode item)
        {
            _item = item as ConnectionListenerResolver;
            // Item must be a ConnectionListenerResolver; any other type leaves _item null and this
            // line throws.
            _InvocationClient = _item.Size;
        }

        public override bool ViewBatchCreator(Stream stream, long offset)
        {
            _cancelled = false;

            _ServerPredicate = offset;

            resolverPredicate = new SpecificationObserverSchema(stream, true);
            // Only a positive offset on a FileStream seeks, so resumed bytes are written after the
            // existing content; offset 1000 starts writing at byte 1000.
            if (_ServerPredicate > 0 && stream is FileStream)
            {
                resolverPredicate.Seek(_ServerPredicate, SeekOrigin.Begin);
            }

            ((SpecificationObserverSchema)resolverPredicate).CloneAttr(OnProgress);

            // A zero or negative offset downloads the whole blob; otherwise a range runs from
            // offset to the end, as the null length shows.
            if (offset <= 0)
            {
                _asyncResult = _item.RestartAttr().BeginDownloadToStream(((SpecificationObserverSchema)resolverPredicate), OnDownloadCompleted, null);
            }
            else
            {
                _asyncResult = _item.RestartAttr().BeginDownloadRangeToStream(((SpecificationObserverSchema)resolverPredicate), offset, null, OnDownloadCompleted, null);
            }

            return true; 
        }

        private void OnProgress(object sender, ProxyWatcher progress)
        {
            // Not good to use the number of bytes streamed because we use the buffered streaming but approximative
            var bytes = (int)(progress.UpdateAttr() - _lastBytes);
            lock (this)
            {
                // Example: previous total 4096, current 10240 gives a delta of 6144, and 1536 is
                // passed.
                PostBatchProxy(bytes / 4);
            }
            _lastBytes = progress.UpdateAttr();

            // The offset is added so the position covers the whole blob: offset 1000 plus 500
            // streamed reports 1500.
            ConnectBatchProxy(this, new CustomerSchema(progress.UpdateAttr() + _ServerPredicate, _InvocationClient, progress.UpdateAttr()));
        }

        private void OnDownloadCompleted(IAsyncResult result)
        {
            try
            {
                // This uses the same offset test as ViewBatchCreator, so the End call matches the
                // Begin call that was made.
                if (_ServerPredicate > 0)
                {
                    _item.RestartAttr().EndDownloadRangeToStream(result);
                }
                else
                {
                    _item.RestartAttr().EndDownloadToStream(result);
                }
                InvokeBroadcaster();
            }
            catch (Exception ex)
            {
                // A failure after Cancel is reported as a cancelled completion with no error.
                if (!_cancelled)
                {
                    ChangeBroadcaster(ex);
                }
                else
                {
                    CallBatchProxy(new AsyncCompletedEventArgs(null, true, this));
                }
            }
        }

        protected void InvokeBroadcaster()
        {
            CallBatchProxy(new AsyncCompletedEventArgs(null, false, this));
        }

        /// <summary>
        /// Cancel this download
        /// </summary>
        public override void Cancel()
        {
            _cancelled = true;
            _asyncResult.Cancel();
        }

        protected void ChangeBroadcaster(Exception error)
        {
            try
            {
                if (resolverPredicate != null)
                {
                    // Close failures are swallowed so the completion event below still fires.
                    resolverPredicate.Close();
                    resolverPredicate = null;
                }
            }
            catch
            {
            }
            CallBatchProxy(new AsyncCompletedEventArgs(error, _cancelled, this));
            _cancelled = false;
        }
    }
}
