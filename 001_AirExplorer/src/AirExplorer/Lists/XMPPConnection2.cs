using System.Collections.Generic;
using System.Linq;
using AirExplorer.Annotations;
using AirExplorer.Lists;
using AirExplorer.Roles;

namespace AirExplorer.Lists
{
    public abstract class MapperCode : PrototypeCode, TokenBaseRole
    {
        public abstract bool ValidateBatchCreator(System.DateTime last, System.DateTime token);
        public abstract byte[] SelectBatchCreator();
        public abstract Renci.Instances.StatusPredicate WriteBatchCreator(ref string last);
        public abstract string VisitBatchCreator();
        public virtual Renci.Consumers.SetterPredicate LogoutBatchCreator(CloudClient.Model.HashEnum setup)
        {
            return null;
        }
        public virtual Renci.Consumers.ServerModelConsumer CustomizeBatchDescriptor()
        {
            return new Items.SerializerWrapperItem("not supported");
        }
        public virtual Renci.Instances.StatusPredicate ChangeBatchDescriptor(Composer.ClassClassComp res)
        {
            return null;
        }
        public virtual Renci.Consumers.ServerModelConsumer IncludeBatchDescriptor(Composer.ClassClassComp key)
        {
            return new Items.SerializerWrapperItem("not supported");
        }
    }
    public abstract class AccountTokenList : PrototypeCode
	{
		private bool globalCode = false;
		private List<AccountTokenList> iteratorCode = null;
		private List<MapperCode> _DicCode = null;
		public abstract Renci.Consumers.ServerModelConsumer Refresh();
        public abstract Renci.Consumers.ServerModelConsumer InsertBatchCreator(string reference);
		public abstract Dictionaries.ProcessErrorDic CompareBatchCreator(System.IO.Stream init, string connection, long third_Z, System.DateTime caller2, System.DateTime selection3, string task4 = "");
        [System.Runtime.CompilerServices.SpecialName]
        internal bool CreateMap()
        {
            return globalCode;
        }
        [System.Runtime.CompilerServices.SpecialName]
        internal void FindMap(bool addvar1)
        {
            globalCode = addvar1;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public virtual bool TestBatchDescriptor()
        {
            return false;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public List<AccountTokenList> DestroyMap()
        {
            return iteratorCode;
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected void DisableMap(List<AccountTokenList> param)
        {
            iteratorCode = param;
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void EnableBatchProxy(bool caninit)
        {
        }
        /// <summary>
        /// Name equality follows the service: when it reports CaseInsensitive, "Report.txt" and
        /// "report.txt" are the same entry; otherwise they are two distinct entries.
        /// </summary>
        protected bool IncludeMap(string instance, string cont)
        {
            if (SetupMap().TestBatchCreator(CloudClient.Model.CloudFeatures.CaseInsensitive))
            {
                return string.Equals(instance, cont, System.StringComparison.OrdinalIgnoreCase);
            }
            return string.Equals(instance, cont, System.StringComparison.Ordinal);
        }
        public List<MapperCode> Files
        {
            get { return _DicCode; }
            protected set { _DicCode = value; }
        }
        /// <summary>
        /// Loads the folder first if it was never loaded or is marked stale. Returns null if that
        /// load fails, so null means either "not found" or "could not list".
        /// </summary>
        public AccountTokenList PrintMap(string v)
        {
            // PopMap's result is converted to bool here; a failed refresh yields null rather than
            // a possibly outdated match.
            if (!((bool)PopMap())) { return null; }
            lock (DestroyMap())
            {
                return DestroyMap().FirstOrDefault(delegate (AccountTokenList f)
                {
                    return IncludeMap(f.Name, v);
                });
            }
        }
        public MapperCode InitMap(string key)
        {
            if (!((bool)PopMap())) { return null; }
            lock (Files)
            {
                return Files.FirstOrDefault(delegate (MapperCode f)
                {
                    return IncludeMap(f.Name, key);
                });
            }
        }
        /// <summary>
        /// Merges a freshly listed set of subfolders into the existing list instead of replacing
        /// it. Objects already held elsewhere stay valid and only take over the new server data.
        /// Entries that no longer exist are dropped, and new ones are appended. The argument list
        /// is consumed by this merge.
        /// </summary>
        protected void NewMap(List<AccountTokenList> task)
        {
            // Clears the stale flag before merging, so the folder counts as current once this
            // returns.
            FindMap(false);
            if (DestroyMap() == null)
            {
                DisableMap(task);
                return;
            }
            List<AccountTokenList> c = new List<AccountTokenList>();
            lock (DestroyMap())
            {
                foreach (AccountTokenList e in DestroyMap())
                {
                    // Matching uses IncludeMap, so on case-insensitive services a case-only change
                    // on the server updates the existing entry rather than replacing it.
                    AccountTokenList f = task.Find(delegate (AccountTokenList o) { return IncludeMap(o.Name, e.Name); });
                    if (f == null) { c.Add(e); }
                    else { e.RateBatchCreator(f); }
                    // When f is null this Remove does nothing. Otherwise it takes the matched
                    // entry out, so that only unmatched new entries remain for AddRange.
                    task.Remove(f);
                }
                foreach (AccountTokenList r in c) DestroyMap().Remove(r);
                DestroyMap().AddRange(task);
            }
        }
        /// <summary>
        /// Same merge as NewMap, applied to the file list.
        /// </summary>
        protected void RegisterMap(List<MapperCode> first)
        {
            FindMap(false);
            if (Files == null)
            {
                Files = first;
                return;
            }
            lock (Files)
            {
                List<MapperCode> c = new List<MapperCode>();
                foreach (MapperCode e in Files)
                {
                    MapperCode f = first.Find(delegate (MapperCode o) { return IncludeMap(o.Name, e.Name); });
                    if (f == null) { c.Add(e); }
                    else { e.RateBatchCreator(f); }
                    first.Remove(f);
                }
                foreach (MapperCode r in c) Files.Remove(r);
                Files.AddRange(first);
            }
        }
        /// <summary>
        /// Only marks this folder and every loaded descendant stale; nothing is fetched until the
        /// next lookup calls PopMap.
        /// </summary>
        public void SelectMap()
        {
            CalcMap();
        }
        /// <summary>
        /// Reports empty only after a successful load; an unloaded folder that fails to load counts
        /// as not empty.
        /// </summary>
        public bool DefineMap()
        {
            if (!((bool)PopMap()))
            {
                return false;
            }
            return Files.Count == 0 && DestroyMap().Count == 0;
        }
        /// <summary>
        /// Recreates this folder by name under destination when it is absent, then copies files and
        /// subfolders into it. The results of the file copies are not used; only the subfolder
        /// results decide the return value. Any exception gives false.
        /// </summary>
        public override Renci.Consumers.ServerModelConsumer Copy(AccountTokenList destination)
        {
            try
            {
                PopMap();
                if (!destination.SearchMap(this.Name))
                {
                    destination.InsertBatchCreator(this.Name);
                }
                AccountTokenList tDes = destination.PrintMap(Name);
                foreach (MapperCode item in Files)
                {
                    item.Copy(tDes);
                }
                bool result = true;
                foreach (AccountTokenList queueMapper in this.DestroyMap())
                {
                    result = result && (bool)queueMapper.Copy(tDes);
                }
                return result;
            }
            catch
            {
                return false;
            }
        }
        public void CloneMap(MapperCode item)
        {
            if (Files == null) { return; }
            lock (Files) Files.Add(item);
        }
        public void InsertMap(MapperCode v)
        {
            if (Files == null) { return; }
            lock (Files) Files.Remove(v);
        }
        public bool SearchMap(string init)
        {
            return PrintMap(init) != null;
        }
        public bool UpdateMap(string i)
        {
            return InitMap(i) != null;
        }
        /// <summary>
        /// Uses an explicit stack instead of recursion, so deep trees cannot exhaust the call
        /// stack. A child whose subfolder list is still null has never been loaded and ends that
        /// branch.
        /// </summary>
        private void CalcMap()
        {
            // loop for recursive refreshes
            FindMap(true);
            if (DestroyMap() != null)
            {
                Stack<AccountTokenList> r = new Stack<AccountTokenList>();
                lock (DestroyMap()) DestroyMap().ForEach(r.Push);
                while (r.Count > 0)
                {
                    AccountTokenList y = r.Pop();
                    y.FindMap(true);
                    if (y.DestroyMap() != null) { lock (y.DestroyMap()) y.DestroyMap().ForEach(r.Push); }
                }
            }
        }
        /// <summary>
        /// A reload is needed when either list was never loaded, or when the folder is marked
        /// stale.
        /// </summary>
        public bool PatchMap()
        {
            return Files == null || DestroyMap() == null || CreateMap();
        }
        /// <summary>
        /// Returns true without contacting the service when the folder is current; otherwise it
        /// returns the result of Refresh.
        /// </summary>
        public Renci.Consumers.ServerModelConsumer PopMap()
        {
            if (PatchMap())
            {
                return Refresh();
            }
            return true;
        }
        public Renci.Consumers.ServerModelConsumer ReflectMap()
        {
            CalcMap(); return Refresh();
        }
        public void Search(Renci.Schemes.TagObserverSchema searchHandler)
        {
            SetupMap().Search(searchHandler, this);
        }
	}
}
