using AirExplorer.Items;
using AirExplorer.Lists;
using AirExplorer.Roles;
using AirExplorer.Services;
using AirExplorer.Expressions;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace AirExplorer.Dictionaries
{
    /// <summary>
    /// Base for one stream transfer. Listeners are kept in three delegate chains: two
    /// completion-style chains of AsyncCompletedEventHandler and one chain of DecoratorObject for
    /// progress-style reports.
    /// </summary>
    public abstract class ProcessErrorDic
    {
        protected string _CandidateCode;

        protected long m_ClassCode;

        protected Stream valueCode;

        protected DateTime _WrapperCode;

        protected DateTime m_DefinitionCode;

        private string roleCode;

        private bool _RecordCode;

        private AsyncCompletedEventHandler m_BridgeCode;

        private AsyncCompletedEventHandler ruleCode;

        private DecoratorObject interceptorCode;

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

        public bool PrintCallback()
        {
            return _RecordCode;
        }

        protected void InitCallback(bool ignoresetup)
        {
            _RecordCode = ignoresetup;
        }

        public void RegisterCallback(AsyncCompletedEventHandler handler)
        {
            AsyncCompletedEventHandler asyncCompletedEventHandler = m_BridgeCode;
            AsyncCompletedEventHandler asyncCompletedEventHandler2;
            // Lock-free add: combine onto a snapshot and publish only if the field still holds
            // that snapshot; otherwise retry with the value another thread stored, so no
            // concurrent add or remove is lost.
            do
            {
                asyncCompletedEventHandler2 = asyncCompletedEventHandler;
                AsyncCompletedEventHandler value = (AsyncCompletedEventHandler)Delegate.Combine(asyncCompletedEventHandler2, handler);
                asyncCompletedEventHandler = System.Threading.Interlocked.CompareExchange(ref m_BridgeCode, value, asyncCompletedEventHandler2);
            }
            while (asyncCompletedEventHandler != asyncCompletedEventHandler2);
        }

        public void SelectCallback(AsyncCompletedEventHandler ident)
        {
            AsyncCompletedEventHandler asyncCompletedEventHandler = m_BridgeCode;
            AsyncCompletedEventHandler asyncCompletedEventHandler2;
            // Same compare-and-swap loop as the add; removing a handler that was never added
            // leaves the chain unchanged and the loop ends after one pass.
            do
            {
                asyncCompletedEventHandler2 = asyncCompletedEventHandler;
                AsyncCompletedEventHandler value = (AsyncCompletedEventHandler)Delegate.Remove(asyncCompletedEventHandler2, ident);
                asyncCompletedEventHandler = System.Threading.Interlocked.CompareExchange(ref m_BridgeCode, value, asyncCompletedEventHandler2);
            }
            while (asyncCompletedEventHandler != asyncCompletedEventHandler2);
        }

        /// <summary>
        /// Adds to the second completion chain, which is raised by CreateBatchProxy rather than
        /// UpdateBatchCreator.
        /// </summary>
        public void CloneCallback(AsyncCompletedEventHandler first)
        {
            AsyncCompletedEventHandler asyncCompletedEventHandler = ruleCode;
            AsyncCompletedEventHandler asyncCompletedEventHandler2;
            do
            {
                asyncCompletedEventHandler2 = asyncCompletedEventHandler;
                AsyncCompletedEventHandler value = (AsyncCompletedEventHandler)Delegate.Combine(asyncCompletedEventHandler2, first);
                asyncCompletedEventHandler = System.Threading.Interlocked.CompareExchange(ref ruleCode, value, asyncCompletedEventHandler2);
            }
            while (asyncCompletedEventHandler != asyncCompletedEventHandler2);
        }

        public void InsertCallback(AsyncCompletedEventHandler last)
        {
            AsyncCompletedEventHandler asyncCompletedEventHandler = ruleCode;
            AsyncCompletedEventHandler asyncCompletedEventHandler2;
            do
            {
                asyncCompletedEventHandler2 = asyncCompletedEventHandler;
                AsyncCompletedEventHandler value = (AsyncCompletedEventHandler)Delegate.Remove(asyncCompletedEventHandler2, last);
                asyncCompletedEventHandler = System.Threading.Interlocked.CompareExchange(ref ruleCode, value, asyncCompletedEventHandler2);
            }
            while (asyncCompletedEventHandler != asyncCompletedEventHandler2);
        }

        /// <summary>
        /// Adds to the DecoratorObject chain raised by OrderBatchDescriptor.
        /// </summary>
        public void UpdateCallback(DecoratorObject last)
        {
            DecoratorObject decoratorObject = interceptorCode;
            DecoratorObject decoratorObject2;
            do
            {
                decoratorObject2 = decoratorObject;
                DecoratorObject value = (DecoratorObject)Delegate.Combine(decoratorObject2, last);
                decoratorObject = System.Threading.Interlocked.CompareExchange(ref interceptorCode, value, decoratorObject2);
            }
            while (decoratorObject != decoratorObject2);
        }

        public void PatchCallback(DecoratorObject setup)
        {
            DecoratorObject decoratorObject = interceptorCode;
            DecoratorObject decoratorObject2;
            do
            {
                decoratorObject2 = decoratorObject;
                DecoratorObject value = (DecoratorObject)Delegate.Remove(decoratorObject2, setup);
                decoratorObject = System.Threading.Interlocked.CompareExchange(ref interceptorCode, value, decoratorObject2);
            }
            while (decoratorObject != decoratorObject2);
        }

        /// <summary>
        /// The flag read by PrintCallback starts true for every new instance. def4 defaults to an
        /// empty string, so State is never null right after construction.
        /// </summary>
        public ProcessErrorDic(Stream ident, string col, long previous_comp, DateTime init2, DateTime connection3, string def4 = "")
        {
            this.InitCallback(true);
            this._CandidateCode = col;
            this.m_ClassCode = previous_comp;
            this.valueCode = ident;
            this.m_DefinitionCode = connection3;
            this._WrapperCode = init2;
            this.State = def4;
        }

        public abstract bool SortBatchCreator();

        public abstract void Cancel();

        protected virtual void UpdateBatchCreator(AsyncCompletedEventArgs first)
        {
            // Reads the field once into a local so a concurrent removal between the null check and
            // the call cannot leave a null delegate to invoke.
            AsyncCompletedEventHandler asyncCompletedEventHandler = this.m_BridgeCode;
            if (asyncCompletedEventHandler != null)
            {
                asyncCompletedEventHandler(this, first);
            }
        }

        protected virtual void CreateBatchProxy(AsyncCompletedEventArgs first)
        {
            AsyncCompletedEventHandler asyncCompletedEventHandler = this.ruleCode;
            if (asyncCompletedEventHandler != null)
            {
                asyncCompletedEventHandler(this, first);
            }
        }

        /// <summary>
        /// param is not passed on; listeners always receive this instance as the sender, along with
        /// ord.
        /// </summary>
        protected virtual void OrderBatchDescriptor(object param, CustomerSchema ord)
        {
            DecoratorObject decoratorObject = this.interceptorCode;
            if (decoratorObject != null)
            {
                decoratorObject(this, ord);
            }
        }

        /// <summary>
        /// Forwards the value to the shared object returned by
        /// WriterAttributeService.CompareReader(), not to any listener of this instance.
        /// </summary>
        protected virtual void PostBatchProxy(int valueoffset)
        {
            WriterAttributeService.CompareReader().RestartReader(valueoffset);
        }

        /// <summary>
        /// Does nothing by default; subclasses may override.
        /// </summary>
        internal virtual void PostBatchDescriptor(InitializerBaseExpression expression)
        {
        }
    }
}
