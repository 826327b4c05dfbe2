using CloudClient.Export;
using System;
using System.ComponentModel;
using System.IO;

namespace CloudClient.Model
{
    /// <summary>
    /// Base for one stream transfer. Listeners are kept in two delegate chains: a
    /// completion chain of AsyncCompletedEventHandler and a chain of TransferProgressChangedEventHandler for
    /// progress reports.
    /// </summary>
    public abstract class IUploader
    {
        public const int BUFFERSIZE = 40960;

        protected string m_Filename;

        protected long m_Size;

        protected Stream m_InputStream;

        protected DateTime m_CreatedTime;

        protected DateTime m_UpdatedTime;

        private string roleCode;

        private bool _RecordCode;

        private AsyncCompletedEventHandler m_BridgeCode;

        private TransferProgressChangedEventHandler interceptorCode;

        public int WaitTime { get; set; }

        public string State
        {
            get
            {
                return roleCode;
            }
            protected set
            {
                roleCode = value;
            }
        }

        public bool RefreshFolderOnFinish
        {
            get { return _RecordCode; }
            protected set { _RecordCode = value; }
        }

        public event AsyncCompletedEventHandler UploadFileCompleted
        {
            add
            {
                AsyncCompletedEventHandler asyncCompletedEventHandler = m_BridgeCode;
                AsyncCompletedEventHandler asyncCompletedEventHandler2;
                // Lock-free add: combine onto a snapshot and publish only if the field still holds
                // that snapshot; otherwise retry with the value another thread stored, so no
                // concurrent add or remove is lost.
                do
                {
                    asyncCompletedEventHandler2 = asyncCompletedEventHandler;
                    AsyncCompletedEventHandler handler = (AsyncCompletedEventHandler)Delegate.Combine(asyncCompletedEventHandler2, value);
                    asyncCompletedEventHandler = System.Threading.Interlocked.CompareExchange(ref m_BridgeCode, handler, asyncCompletedEventHandler2);
                }
                while (asyncCompletedEventHandler != asyncCompletedEventHandler2);
            }
            remove
            {
                AsyncCompletedEventHandler asyncCompletedEventHandler = m_BridgeCode;
                AsyncCompletedEventHandler asyncCompletedEventHandler2;
                // Same compare-and-swap loop as the add; removing a handler that was never added
                // leaves the chain unchanged and the loop ends after one pass.
                do
                {
                    asyncCompletedEventHandler2 = asyncCompletedEventHandler;
                    AsyncCompletedEventHandler handler = (AsyncCompletedEventHandler)Delegate.Remove(asyncCompletedEventHandler2, value);
                    asyncCompletedEventHandler = System.Threading.Interlocked.CompareExchange(ref m_BridgeCode, handler, asyncCompletedEventHandler2);
                }
                while (asyncCompletedEventHandler != asyncCompletedEventHandler2);
            }
        }

        /// <summary>
        /// The chain raised by OnUploadProgressChanged.
        /// </summary>
        public event TransferProgressChangedEventHandler UploadProgressChanged
        {
            add
            {
                TransferProgressChangedEventHandler decoratorObject = interceptorCode;
                TransferProgressChangedEventHandler decoratorObject2;
                do
                {
                    decoratorObject2 = decoratorObject;
                    TransferProgressChangedEventHandler handler = (TransferProgressChangedEventHandler)Delegate.Combine(decoratorObject2, value);
                    decoratorObject = System.Threading.Interlocked.CompareExchange(ref interceptorCode, handler, decoratorObject2);
                }
                while (decoratorObject != decoratorObject2);
            }
            remove
            {
                TransferProgressChangedEventHandler decoratorObject = interceptorCode;
                TransferProgressChangedEventHandler decoratorObject2;
                do
                {
                    decoratorObject2 = decoratorObject;
                    TransferProgressChangedEventHandler handler = (TransferProgressChangedEventHandler)Delegate.Remove(decoratorObject2, value);
                    decoratorObject = System.Threading.Interlocked.CompareExchange(ref interceptorCode, handler, decoratorObject2);
                }
                while (decoratorObject != decoratorObject2);
            }
        }

        /// <summary>
        /// RefreshFolderOnFinish starts true for every new instance. extra defaults to an
        /// empty string, so State is never null right after construction.
        /// </summary>
        protected IUploader(Stream inputStream, string name, long size, DateTime created, DateTime modified, string extra = "")
        {
            this.RefreshFolderOnFinish = true;
            this.m_Filename = name;
            this.m_Size = size;
            this.m_InputStream = inputStream;
            this.m_UpdatedTime = modified;
            this.m_CreatedTime = created;
            this.State = extra;
        }

        public abstract bool StartUpload();

        public abstract void Cancel();

        protected virtual void OnUploadFileCompleted(AsyncCompletedEventArgs first)
        {
            // Reads the field once into a local so a concurrent removal between the null check and
            // the call cannot leave a null delegate to invoke.
            AsyncCompletedEventHandler asyncCompletedEventHandler = this.m_BridgeCode;
            if (asyncCompletedEventHandler != null)
            {
                asyncCompletedEventHandler(this, first);
            }
        }

        /// <summary>
        /// param is not passed on; listeners always receive this instance as the sender, along with
        /// ord.
        /// </summary>
        protected virtual void OnUploadProgressChanged(object param, TransferProgressChangedEventArgs ord)
        {
            TransferProgressChangedEventHandler decoratorObject = this.interceptorCode;
            if (decoratorObject != null)
            {
                decoratorObject(this, ord);
            }
        }

        /// <summary>
        /// Called with each block of bytes sent; the speed limit (options) hooks in here.
        /// </summary>
        protected void ThrottleSpeed(int valueoffset)
        {
            AppConfiguration.UploadThrottle.GetInstance().Consume(valueoffset);
        }
    }
}
