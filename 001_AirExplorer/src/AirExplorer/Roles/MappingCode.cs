using System;
using System.Collections.Generic;
using System.Drawing;
using AirExplorer.Annotations;
using AirExplorer.Composer;
using AirExplorer.Items;
using AirExplorer.Lists;
using AirExplorer.Properties;
using CloudClient.Model;
using Renci.Common;
using Renci.Instances;
using Renci.Schemes;
using Renci.Writers;

namespace AirExplorer.Roles
{
    public abstract class MappingCode
    {
        private string _ContainerCode = null;
        private Image composerCode = null;
        private Image _VisitorCode = null;
        private Image _ConfigurationCode = null;
        private CloudTypes eventCode = CloudTypes.Personal;
        protected List<AccountTokenList> _ConsumerCode;
        private long _PrinterCode;
        private long m_AttrCode;
        private string _ExceptionCode;
        private SerializerPredicate parserCode = null;
        private bool merchantCode = false;
        private int m_GetterCode = 0;

        public abstract SerializerPredicate DisableBatchCreator();
        public abstract Renci.Consumers.ServerModelConsumer CustomizeBatchCreator(SerializerPredicate var1, bool testvisitor = true);
        public abstract bool ChangeBatchCreator();
        public abstract bool PopBatchCreator();
        public abstract bool TestBatchCreator(CloudFeatures value);
        public abstract void InitBatchCreator(SerializerPredicate info);
        public string Name
        {
            get { return _ContainerCode; }
            protected set { _ContainerCode = value; }
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Image PublishMap()
        {
            return composerCode;
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected void TestMap(Image var1)
        {
            composerCode = var1;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Image ViewMap()
        {
            return _VisitorCode;
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected void DeleteMap(Image var1)
        {
            _VisitorCode = var1;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Image SortMap()
        {
            return _ConfigurationCode;
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected void GetMap(Image asset)
        {
            _ConfigurationCode = asset;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public CloudTypes InterruptMap()
        {
            return eventCode;
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected void ComputeMap(CloudTypes task)
        {
            eventCode = task;
        }
        public long Quota
        {
            get { return _PrinterCode; }
            protected set { _PrinterCode = value; }
        }
        public long Available
        {
            get { return m_AttrCode; }
            protected set
            {
                m_AttrCode = value;
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        public string ExcludeMap()
        {
            return _ExceptionCode;
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected void CollectMap(string res)
        {
            _ExceptionCode = res;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public List<AccountTokenList> ResolveMap()
        {
            return _ConsumerCode;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public SerializerPredicate RevertMap()
        {
            return parserCode;
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected void RateList(SerializerPredicate ident)
        {
            parserCode = ident;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public bool PushList()
        {
            return merchantCode;
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected void PrepareList(bool isres)
        {
            merchantCode = isres;
        }
        public virtual Renci.Consumers.ServerModelConsumer UpdateBatchDescriptor(PrototypeCode v)
        {
            return true;
        }
        public virtual Renci.Consumers.ServerModelConsumer AssetBatchDescriptor(PrototypeCode spec, GetterPredicate vis)
        {
            return true;
        }
        public virtual Renci.Consumers.ServerModelConsumer AddBatchDescriptor(PrototypeCode item, GetterPredicate map, string comp)
        {
            return true;
        }
        public virtual Renci.Consumers.ServerModelConsumer FlushBatchDescriptor(PrototypeCode item, string selection, string role)
        {
            return true;
        }
        public virtual void Search(TagObserverSchema s)
        {
            Search(s, null);
        }
        /// <summary>
        /// Starts with every root folder when baseFolder is null, otherwise with baseFolder alone.
        /// It blocks the caller, polling every 300 ms, until the stack is empty and no worker is
        /// running. The final callback with true signals completion to the handler.
        /// </summary>
        public virtual void Search(TagObserverSchema s, AccountTokenList baseFolder)
        {
            Stack<AccountTokenList> stack = new Stack<AccountTokenList>();
            if (baseFolder == null)
            {
                foreach (AccountTokenList first in this._ConsumerCode)
                {
                    stack.Push(first);
                }
            }
            else
            {
                stack.Push(baseFolder);
            }
            m_GetterCode = 0;
            FlushMap(stack, s);
            int count = stack.Count;
            while (count > 0 || m_GetterCode > 0)
            {
                lock (stack)
                {
                    count = stack.Count;
                }
                System.Threading.Thread.Sleep(300);
            }
            s.ViewCallback(new List<PrototypeCode>(), true);
        }
        /// <summary>
        /// Loads one folder on a pool thread and retries on failure. With the default "Retries"
        /// value of 6 there are 7 attempts in total. The wait after failed attempts 1, 2 and 3 is
        /// 2700, 8100 and 24300 ms, since the wait is 3 to the power of i times 300 ms and i has
        /// already been incremented.
        /// </summary>
        private void MapMap(AccountTokenList last, Stack<AccountTokenList> cont,
            TagObserverSchema state)
        {
            m_GetterCode++;
            System.Threading.ThreadPool.QueueUserWorkItem(delegate (object x)
            {
                bool result = false;
                int retries = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("Retries", 6) + 1;
                int i = 1;
                while (!result && i <= retries)
                {
                    result = (bool)last.Refresh();
                    // On cancellation the pending folders are cleared, so the polling loop in
                    // Search can finish.
                    if (state.Cancelled)
                    {
                        this.m_GetterCode--;
                        lock (cont) cont.Clear();
                        return;
                    }
                    i++;
                    if (!result && i <= retries)
                    {
                        System.Threading.Thread.Sleep((int)Math.Pow(3d, i) * 300);
                    }
                }
                m_GetterCode--;
                if (state.Cancelled)
                {
                    return;
                }
                if (result)
                {
                    List<PrototypeCode> list = new List<PrototypeCode>();
                    foreach (MapperCode second in last.Files)
                    {
                        if (state.FillCallback(second, false))
                        {
                            list.Add(second);
                        }
                    }
                    if (list.Count > 0)
                    {
                        state.ViewCallback(list, false);
                    }
                    // Child folders are queued only after the files have been reported, so results
                    // appear from the top of the tree downward.
                    foreach (AccountTokenList item in last.DestroyMap())
                    {
                        if (!state.Cancelled)
                            lock (cont) cont.Push(item);
                    }
                }
                // Each finished worker drains the stack again, which keeps the tree walk going
                // without a central scheduler.
                FlushMap(cont, state);
            });
        }
        /// <summary>
        /// Keeps at most 8 loads in flight. Folders that are already loaded are reported and
        /// expanded inline on the current thread; only folders that need a load are handed to
        /// MapMap. Taking the lock on first again inside is allowed, because Monitor locks are
        /// re-entrant.
        /// </summary>
        private void FlushMap(Stack<AccountTokenList> first, TagObserverSchema result)
        {
            lock (first)
            {
                while (first.Count > 0 && m_GetterCode < 8)
                {
                    AccountTokenList tFolder = first.Pop();
                    if (result.FillCallback(tFolder, false)) result.ViewCallback(new List<PrototypeCode> { tFolder }, false);

                    if (tFolder.PatchMap())
                    {
                        MapMap(tFolder, first, result);
                    }
                    else
                    {
                        List<PrototypeCode> li = new List<PrototypeCode>();
                        foreach (MapperCode file in tFolder.Files) if (result.FillCallback(file, false)) li.Add(file);
                        if (li.Count > 0) result.ViewCallback(li, false);
                        foreach (AccountTokenList child in tFolder.DestroyMap()) lock (first) if (!result.Cancelled) first.Push(child);
                    }
                    if (result.Cancelled) return;
                }
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        public virtual List<HashEnum> NewBatchCreator()
        {
            return new List<HashEnum>();
        }
        public virtual List<ParameterObserverWriter> SortBatchDescriptor()
        {
            return null;
        }
        internal virtual List<Renci.Consumers.ResolverModelConsumer> PostBatchCreator(SerializerPredicate task)
        {
            return new List<Renci.Consumers.ResolverModelConsumer>();
        }


        /// <summary>
        /// The values are distinct bits, so several types can be combined in one value.
        /// </summary>
        [Flags]
        public enum CloudTypes
        {
            Personal = 1,
            Business = 2,
            NAS = 4,
        }
    }
}
