using System;
using System.Collections.Generic;
using System.Drawing;

namespace CloudClient.Model
{
    public abstract class ICloudProvider
    {
        private string _ContainerCode = null;
        private Image composerCode = null;
        private Image _VisitorCode = null;
        private Image _ConfigurationCode = null;
        private CloudTypes eventCode = CloudTypes.Personal;
        protected List<ICloudFolder> _Roots;
        private long _PrinterCode;
        private long m_AttrCode;
        private string _ExceptionCode;
        private Account parserCode = null;
        private int m_GetterCode = 0;

        public abstract Account AddAccount();
        public abstract bool DoLogin(Account account);
        public abstract bool Initialize();
        public abstract bool RefreshQuota();
        public abstract bool SupportsFeature(CloudFeatures value);
        public virtual void EditParameters(Account info)
        {
        }
        public string Name
        {
            get { return _ContainerCode; }
            protected set { _ContainerCode = value; }
        }
        public Image Icon16x16
        {
            get { return composerCode; }
            protected set { composerCode = value; }
        }
        public Image Icon32x32
        {
            get { return _VisitorCode; }
            protected set { _VisitorCode = value; }
        }
        public Image Icon48x48
        {
            get { return _ConfigurationCode; }
            protected set { _ConfigurationCode = value; }
        }
        public CloudTypes CloudType
        {
            get { return eventCode; }
            protected set { eventCode = value; }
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
        public string LastError
        {
            get { return _ExceptionCode; }
            protected set { _ExceptionCode = value; }
        }
        public List<ICloudFolder> Roots
        {
            get { return _Roots; }
        }
        public Account LoggedAccount
        {
            get { return parserCode; }
            protected set { parserCode = value; }
        }
        public virtual CloudResult GetCollaboratorsFor(ICloudItem v)
        {
            return true;
        }
        public virtual CloudResult RemoveCollaboratorForCloudItem(ICloudItem spec, Collaborator vis)
        {
            return true;
        }
        public virtual CloudResult ChangeCollaboratorRoleForCloudItem(ICloudItem item, Collaborator map, string comp)
        {
            return true;
        }
        public virtual CloudResult AddCollaboratorForCloudItem(ICloudItem item, string selection, string role)
        {
            return true;
        }
        public virtual List<ICloudItem> Search(string query)
        {
            return null;
        }
        public virtual void CancelSearch()
        {
        }
        public virtual void Search(SearchHandler s)
        {
            Search(s, null);
        }
        /// <summary>
        /// Starts with every root folder when baseFolder is null, otherwise with baseFolder alone.
        /// It blocks the caller, polling every 300 ms, until the stack is empty and no worker is
        /// running. The final callback with true signals completion to the handler.
        /// </summary>
        public virtual void Search(SearchHandler s, ICloudFolder baseFolder)
        {
            Stack<ICloudFolder> stack = new Stack<ICloudFolder>();
            if (baseFolder == null)
            {
                foreach (ICloudFolder first in this._Roots)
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
                    count = stack.Count + m_GetterCode;
                }
                System.Threading.Thread.Sleep(300);
            }
            s.InvokeResultsFound(new List<ICloudItem>(), true);
        }
        /// <summary>
        /// An item matches when its name holds the search text, whatever the case, and it passes the search's filters.
        /// </summary>
        private static bool Matches(SearchHandler s, ICloudItem item)
        {
            return s.Matches(item);
        }
        /// <summary>
        /// Loads one folder on a pool thread and retries on failure. With the default "Retries"
        /// value of 6 there are 7 attempts in total. The wait after failed attempts 1, 2 and 3 is
        /// 2700, 8100 and 24300 ms, since the wait is 3 to the power of i times 300 ms and i has
        /// already been incremented.
        /// </summary>
        private void MapMap(ICloudFolder last, Stack<ICloudFolder> cont,
            SearchHandler state)
        {
            System.Threading.Interlocked.Increment(ref m_GetterCode);
            System.Threading.ThreadPool.QueueUserWorkItem(delegate (object x)
            {
                bool result = false;
                int retries = 6 + 1;
                int i = 1;
                while (!result && i <= retries)
                {
                    result = (bool)last.Refresh();
                    // On cancellation the pending folders are cleared, so the polling loop in
                    // Search can finish.
                    if (state.Cancelled)
                    {
                        System.Threading.Interlocked.Decrement(ref m_GetterCode);
                        lock (cont) cont.Clear();
                        return;
                    }
                    i++;
                    if (!result && i <= retries)
                    {
                        System.Threading.Thread.Sleep((int)Math.Pow(3d, i) * 300);
                    }
                }
                if (state.Cancelled)
                {
                    System.Threading.Interlocked.Decrement(ref m_GetterCode);
                    return;
                }
                if (result)
                {
                    List<ICloudItem> list = new List<ICloudItem>();
                    foreach (ICloudFile second in last.Files)
                    {
                        if (Matches(state, second))
                        {
                            list.Add(second);
                        }
                    }
                    if (list.Count > 0)
                    {
                        state.InvokeResultsFound(list, false);
                    }
                    // Child folders are queued only after the files have been reported, so results
                    // appear from the top of the tree downward.
                    foreach (ICloudFolder item in last.SubDirectories)
                    {
                        if (!state.Cancelled)
                            lock (cont) cont.Push(item);
                    }
                }
                // The worker counts as running until its subfolders are queued, so Search never
                // sees an empty stack and no worker while folders are still to come.
                System.Threading.Interlocked.Decrement(ref m_GetterCode);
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
        private void FlushMap(Stack<ICloudFolder> first, SearchHandler result)
        {
            lock (first)
            {
                while (first.Count > 0 && m_GetterCode < 8)
                {
                    ICloudFolder tFolder = first.Pop();
                    if (Matches(result, tFolder)) result.InvokeResultsFound(new List<ICloudItem> { tFolder }, false);

                    if (tFolder.RefreshNeeded())
                    {
                        MapMap(tFolder, first, result);
                    }
                    else
                    {
                        List<ICloudItem> li = new List<ICloudItem>();
                        foreach (ICloudFile file in tFolder.Files) if (Matches(result, file)) li.Add(file);
                        if (li.Count > 0) result.InvokeResultsFound(li, false);
                        foreach (ICloudFolder child in tFolder.SubDirectories) lock (first) if (!result.Cancelled) first.Push(child);
                    }
                    if (result.Cancelled) { first.Clear(); return; }
                }
            }
        }
        public virtual List<HashEnum> SupportedHashes
        {
            get { return new List<HashEnum>(); }
        }
        public virtual List<CloudItemMenu> GetCustomMenus()
        {
            return null;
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
