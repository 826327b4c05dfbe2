using System;
using System.IO;
using System.ComponentModel;
using CloudClient.Export;

namespace CloudClient.Model
{
    /// <summary>
    /// Base for a cancellable transfer with a completion event and a byte-progress event. Stream,
    /// length and name fields are left for subclasses to set.
    /// </summary>
    public abstract class IDownloader
    {
        public const int BUFFERSIZE = 40960;

        #region Fields

        protected Stream m_OutputStream;
        protected long m_StartPoint;
        private AsyncCompletedEventHandler callbackPredicate;
        TransferProgressChangedEventHandler m_TaskPredicate;
        
        #endregion

        public int WaitTime { get; set; }

        #region IServer


        /// <summary>
        /// Lock-free add/remove: a new combined delegate is built and swapped in with
        /// CompareExchange. If another thread changed the field in the meantime, the loop retries
        /// with that value, so no subscription is lost.
        /// </summary>
        public event AsyncCompletedEventHandler DownloadFileCompleted
        {
            add
            {
                AsyncCompletedEventHandler previousHandler;
                AsyncCompletedEventHandler currentHandler = this.callbackPredicate;
                do
                {
                    previousHandler = currentHandler;
                    AsyncCompletedEventHandler newHandler = (AsyncCompletedEventHandler)System.Delegate.Combine(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange<AsyncCompletedEventHandler>(ref this.callbackPredicate, newHandler, previousHandler);
                }
                while (currentHandler != previousHandler);
            }
            remove
            {
                AsyncCompletedEventHandler previousHandler;
                AsyncCompletedEventHandler currentHandler = this.callbackPredicate;
                do
                {
                    previousHandler = currentHandler;
                    AsyncCompletedEventHandler newHandler = (AsyncCompletedEventHandler)System.Delegate.Remove(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange<AsyncCompletedEventHandler>(ref this.callbackPredicate, newHandler, previousHandler);
                }
                while (currentHandler != previousHandler);
            }
        }

        /// <summary>
        /// Subclasses run the transfer over the given stream and report success as a bool.
        /// </summary>
        public abstract bool StartDownload(Stream value, long cfgPtr);

        public event TransferProgressChangedEventHandler DownloadProgressChanged
        {
            add
            {
                TransferProgressChangedEventHandler previousHandler;
                TransferProgressChangedEventHandler currentHandler = this.m_TaskPredicate;
                do
                {
                    previousHandler = currentHandler;
                    TransferProgressChangedEventHandler newHandler = (TransferProgressChangedEventHandler)System.Delegate.Combine(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange<TransferProgressChangedEventHandler>(ref this.m_TaskPredicate, newHandler, previousHandler);
                }
                while (currentHandler != previousHandler);
            }
            remove
            {
                TransferProgressChangedEventHandler previousHandler;
                TransferProgressChangedEventHandler currentHandler = this.m_TaskPredicate;
                do
                {
                    previousHandler = currentHandler;
                    TransferProgressChangedEventHandler newHandler = (TransferProgressChangedEventHandler)System.Delegate.Remove(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange<TransferProgressChangedEventHandler>(ref this.m_TaskPredicate, newHandler, previousHandler);
                }
                while (currentHandler != previousHandler);
            }
        }

        /// <summary>
        /// Cancels the current operation.
        /// </summary>
        public abstract void Cancel();
        #endregion

        #region Methods

        /// <summary>
        /// Raises the completion event; does nothing when there are no handlers. The field is read
        /// twice, so a handler removed on another thread between the reads can make the call fail.
        /// </summary>
        protected virtual void OnDownloadFileCompleted(AsyncCompletedEventArgs first)
        {
            if (this.callbackPredicate != null)
            {
                this.callbackPredicate(this, first);
            }
        }

        /// <summary>
        /// Raises the progress event with this as sender; the key argument is not used.
        /// </summary>
        protected virtual void OnDownloadProgressChanged(object key, TransferProgressChangedEventArgs pred)
        {
            if (m_TaskPredicate != null)
            {
                m_TaskPredicate(this, pred);
            }
        }

        /// <summary>
        /// Called with each block of bytes read; the speed limit (options) hooks in here.
        /// </summary>
        protected void ThrottleSpeed(int min_setup)
        {
            Throttling.BandwidthLimiter.GetInstance().Consume(min_setup);
        }

        #endregion
    }
}
