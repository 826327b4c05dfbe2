using System;
using System.IO;
using System.Windows.Forms;
using AirExplorer.Roles;
using Renci.Consumers;
using AirExplorer.Serialization;
using System.ComponentModel;
using AirExplorer.Licensing;
using AirExplorer.Items;



namespace Renci.Instances
{
    /// <summary>
    /// Base for a cancellable transfer with a completion event and a byte-progress event. Stream,
    /// length and name fields are left for subclasses to set.
    /// </summary>
    public abstract class StatusPredicate
    {
        #region Fields

        protected Stream resolverPredicate;
        protected long _ServerPredicate;
        protected string m_MockPredicate;
        private AsyncCompletedEventHandler callbackPredicate;
        DecoratorObject m_TaskPredicate;
        
        #endregion


        #region IServer


        /// <summary>
        /// Lock-free add/remove: a new combined delegate is built and swapped in with
        /// CompareExchange. If another thread changed the field in the meantime, the loop retries
        /// with that value, so no subscription is lost.
        /// </summary>
        public event AsyncCompletedEventHandler Validate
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
        public abstract bool ViewBatchCreator(Stream value, long cfgPtr);

        public event DecoratorObject OnTransferBytes
        {
            add
            {
                DecoratorObject previousHandler;
                DecoratorObject currentHandler = this.m_TaskPredicate;
                do
                {
                    previousHandler = currentHandler;
                    DecoratorObject newHandler = (DecoratorObject)System.Delegate.Combine(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange<DecoratorObject>(ref this.m_TaskPredicate, newHandler, previousHandler);
                }
                while (currentHandler != previousHandler);
            }
            remove
            {
                DecoratorObject previousHandler;
                DecoratorObject currentHandler = this.m_TaskPredicate;
                do
                {
                    previousHandler = currentHandler;
                    DecoratorObject newHandler = (DecoratorObject)System.Delegate.Remove(previousHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange<DecoratorObject>(ref this.m_TaskPredicate, newHandler, previousHandler);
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
        protected virtual void CallBatchProxy(AsyncCompletedEventArgs first)
        {
            if (this.callbackPredicate != null)
            {
                this.callbackPredicate(this, first);
            }
        }

        /// <summary>
        /// Raises the progress event with this as sender; the key argument is not used.
        /// </summary>
        protected virtual void ConnectBatchProxy(object key, CustomerSchema pred)
        {
            if (m_TaskPredicate != null)
            {
                m_TaskPredicate(this, pred);
            }
        }

        protected virtual void PostBatchProxy(int min_setup)
        {
           SchemaAdvisor. RegisterReader().IncludeReader(min_setup);
        }

        #endregion
    }
}
