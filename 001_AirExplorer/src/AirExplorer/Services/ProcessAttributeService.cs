/*
 * Keeps a two-level task list, in which top-level entries are single tasks or groups holding child
 * tasks with an expanded flag, and serves it both as visible rows and as a flat list of runnable
 * tasks. Most structural changes lock _RefIdentifier, rebuild the flat snapshot through
 * PushComparator and pass the visible row count to the paramsIdentifier subscribers.
 * AssetComparator and LogoutComparator translate between visible row positions and tasks, counting
 * children only for expanded groups. The cleanup methods remove tasks by state through
 * PrintComparator, DefineComparator and UpdateComparator compute totals from the flat snapshot,
 * and CloneComparator and InsertComparator save and reload tasks through tasks.xml.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Renci.Common;
using Renci.Instances;
using AirExplorer.Licensing;
using System.Xml;
using System.IO;
using AirExplorer.Expressions;
using AirExplorer.Structs;
using CloudClient;
using AirExplorer.Items;
using AirExplorer.Roles;
using AirExplorer.Resolver;
using AirExplorer.Lists;
using AirExplorer.Listeners;
using Renci.Writers;
using AirExplorer.Consts;
using Renci.Schemes;
namespace AirExplorer.Services
{
    internal class ProcessAttributeService
    {
        #region Variables

        /// <summary>
        /// Both public ints start at -1 in the constructor and are not read anywhere in this class.
        /// </summary>
        public int identifierIdentifier;
        public int m_ObjectIdentifier;
        /// <summary>
        /// Subscriber chain invoked with the current visible row count after list changes; it is
        /// modified only through the compare-and-swap loops below.
        /// </summary>
        private TokenizerIdentifier paramsIdentifier;
        /// <summary>
        /// Top-level entries, each a single task or a group whose CloneReg() list holds the
        /// children; this list is also the lock object for changes to the top level.
        /// </summary>
        public List<InitializerBaseExpression> _RefIdentifier;
        /// <summary>
        /// Flattened snapshot built by PushComparator, holding each group's children and each
        /// ungrouped task. It stays null until the first rebuild and is replaced with a new list
        /// rather than changed in place.
        /// </summary>
        private List<InitializerBaseExpression> methodIdentifier;

        private long m_CollectionIdentifier;
        private long schemaIdentifier;

        private double _StrategyIdentifier;
        private double _PredicateIdentifier;

        #endregion

        #region Properties

        /// <summary>
        /// Adds a handler without a lock: combine against the value read, publish with
        /// CompareExchange, and retry if another thread changed the field in between, so no
        /// concurrent add or remove is lost.
        /// </summary>
        public void StartComparator(TokenizerIdentifier asset)
        {
            TokenizerIdentifier a = paramsIdentifier;
            TokenizerIdentifier b;

            do
            {
                b = a;
                TokenizerIdentifier c = (TokenizerIdentifier)Delegate.Combine(b, asset);
                a = Interlocked.CompareExchange(ref paramsIdentifier, c, b);
            } while (a != b);
        }

        /// <summary>
        /// Same retry loop as StartComparator, using Delegate.Remove; removing a handler that is
        /// not in the chain leaves it unchanged.
        /// </summary>
        public void ManageComparator(TokenizerIdentifier instance)
        {
            TokenizerIdentifier a = paramsIdentifier;
            TokenizerIdentifier b;

            do
            {
                b = a;
                TokenizerIdentifier c = (TokenizerIdentifier)Delegate.Remove(b, instance);
                a = Interlocked.CompareExchange(ref paramsIdentifier, c, b);
            } while (a != b);
        }

        public long PatchComparator()
        {
            return m_CollectionIdentifier;
        }

        private void PopComparator(long spec_start)
        {
            m_CollectionIdentifier = spec_start;
        }

        public long ReflectComparator()
        {
            return schemaIdentifier;
        }

        private void CreateComparator(long offsetasset)
        {
            schemaIdentifier = offsetasset;
        }

        public double VerifyComparator()
        {
            return _StrategyIdentifier;
        }

        protected void DestroyComparator(double var1)
        {
            _StrategyIdentifier = var1;
        }

        public double SetComparator()
        {
            return _PredicateIdentifier;
        }

        protected void ValidateComparator(double value)
        {
            _PredicateIdentifier = value;
        }


        #endregion

        /// <summary>
        /// methodIdentifier is left null here, so CalculateComparator builds it lazily on first
        /// use.
        /// </summary>
        public ProcessAttributeService()
        {
            _RefIdentifier = new List<InitializerBaseExpression>();
            identifierIdentifier = -1;
            m_ObjectIdentifier = -1;
        }

        #region Tasks

        /// <summary>
        /// Counts visible rows: each top-level entry is one row, and an expanded group adds one row
        /// per child. For example, an expanded group with 3 children plus one single task gives 4 +
        /// 1 = 5, while a collapsed group gives 1 + 1 = 2.
        /// </summary>
        public int VisitComparator()
        {
            lock (_RefIdentifier)
            {
                return _RefIdentifier.Sum(task => 1 + (task.CloneReg() == null || !task.UpdateReg() ? 0 : task.CloneReg().Count));
            }
        }

        /// <summary>
        /// Returns the cached snapshot, building it on first call; later callers get the last list
        /// built, not a live view.
        /// </summary>
        public List<InitializerBaseExpression> CalculateComparator()
        {
            if (methodIdentifier == null)
                PushComparator();

            return methodIdentifier;
        }

        /// <summary>
        /// Unlike VisitComparator, the expanded flag is ignored here: a group contributes all its
        /// children and never itself, so the result lists only the tasks, never the group rows.
        /// </summary>
        public List<InitializerBaseExpression> PushComparator()
        {
            List<InitializerBaseExpression> xml = new List<InitializerBaseExpression>();

            lock (_RefIdentifier)
            {
                foreach (InitializerBaseExpression task in _RefIdentifier)
                {
                    if (task.CloneReg() != null)
                        lock (task.CloneReg())
                            xml.AddRange(task.CloneReg());
                    else
                        xml.Add(task);
                }
            }

            methodIdentifier = xml;

            return methodIdentifier;
        }

        /// <summary>
        /// Each task must already have a parent from FindReg(); it is appended to that parent's
        /// child list, while the top-level list itself is left unchanged.
        /// </summary>
        public void PrepareComparator(List<InitializerBaseExpression> key)
        {
            foreach (InitializerBaseExpression task in key)
                lock (task.FindReg().CloneReg())
                    task.FindReg().CloneReg().Add(task);

            if (paramsIdentifier != null)
                paramsIdentifier(VisitComparator());

            PushComparator();
        }

        /// <summary>
        /// A task without a parent goes directly into the top level. Otherwise its parent group is
        /// added once, with Contains preventing duplicates, and the task is appended to that
        /// group's children, so a group that is not yet listed appears on first use.
        /// </summary>
        public void LoginComparator(InitializerBaseExpression asset, InitializerBaseExpression reg)
        {
            if (asset.FindReg() == null)
            {
                lock (_RefIdentifier)
                    if (!_RefIdentifier.Contains(asset))
                        _RefIdentifier.Add(asset);
            }
            else
            {
                lock (_RefIdentifier)
                    if (!_RefIdentifier.Contains(asset.FindReg()))
                        _RefIdentifier.Add(asset.FindReg());
                lock (asset.FindReg().CloneReg())
                    asset.FindReg().CloneReg().Add(asset);
            }

            if (paramsIdentifier != null)
                paramsIdentifier(VisitComparator());

            PushComparator();
        }

        /// <summary>
        /// A null map means info is a top-level entry; otherwise info is removed only from map's
        /// children, and the group stays even if it becomes empty.
        /// </summary>
        public void QueryComparator(InitializerBaseExpression info, InitializerBaseExpression map)
        {
            if (map == null)
                lock (_RefIdentifier)
                    _RefIdentifier.Remove(info);
            else
                lock (map.CloneReg())
                    map.CloneReg().Remove(info);

            if (paramsIdentifier != null)
                paramsIdentifier(VisitComparator());

            PushComparator();
        }

        /// <summary>
        /// Toggles a group between expanded and collapsed, which changes the visible row count but
        /// not the flat snapshot, so no rebuild follows; single tasks return without notifying.
        /// </summary>
        public void RestartComparator(InitializerBaseExpression var1)
        {
            if (var1.CloneReg() == null)
                return;
            lock (_RefIdentifier)
            {
                var1.PatchReg(!var1.UpdateReg());

                if (paramsIdentifier != null)
                    paramsIdentifier(VisitComparator());
            }
        }

        /// <summary>
        /// Maps a visible row to its task. With top level [A (expanded, children x, y), B]: row 0
        /// is A; row 1 gives i + 2 &gt;= 1 and returns children[1 - 0 - 1] = x; row 2 returns y;
        /// row 3 passes A, i becomes 2 + 1 = 3 and returns B. A row past the end returns null.
        /// </summary>
        public InitializerBaseExpression AssetComparator(int setup)
        {
            int i = 0;
            lock (_RefIdentifier)
            {
                foreach (InitializerBaseExpression task in _RefIdentifier)
                {
                    if (i == setup)
                        return task;

                    if (task.CloneReg() != null)
                        lock (task.CloneReg())
                            if (task.UpdateReg())
                            {
                                if (i + task.CloneReg().Count >= setup)
                                    return task.CloneReg()[setup - i - 1];

                                i += task.CloneReg().Count;
                            }
                    i++;
                }
            }

            return null;
        }

        /// <summary>
        /// Inverse of AssetComparator: in the same example, x gives k = 0 and returns 0 + 0 + 1 =
        /// 1, and B returns 3. Children of collapsed groups are not searched, so they and unknown
        /// tasks give -1.
        /// </summary>
        public int LogoutComparator(InitializerBaseExpression init)
        {
            int i = 0;
            lock (_RefIdentifier)
            {
                foreach (InitializerBaseExpression task in _RefIdentifier)
                {
                    if (init == task)
                        return i;

                    if (task.CloneReg() != null && task.UpdateReg())
                        lock (task.CloneReg())
                        {
                            int k;
                            if ((k = task.CloneReg().FindIndex(task2 => task2 == init)) >= 0)
                                return i += k + 1;
                            i += task.CloneReg().Count;
                        }
                    i++;
                }
            }

            return -1;
        }

        /// <summary>
        /// Expands every group. Like RestartComparator it takes the list lock.
        /// </summary>
        public void InstantiateComparator()
        {
            lock (_RefIdentifier)
            foreach (InitializerBaseExpression task in _RefIdentifier)
                if (task.CloneReg() != null)
                    task.PatchReg(true);
            if (paramsIdentifier != null)
                paramsIdentifier(VisitComparator());
        }

        /// <summary>
        /// Collapses every group and notifies; like InstantiateComparator it leaves the flat
        /// snapshot unchanged, since that ignores the expanded flag.
        /// </summary>
        public void CompareComparator()
        {
            foreach (InitializerBaseExpression task in _RefIdentifier)
                if (task.CloneReg() != null)
                    task.PatchReg(false);
            if (paramsIdentifier != null)
                paramsIdentifier(VisitComparator());
        }

        /// <summary>
        /// Returns the task's parent group, calling RateReg on it first when there is one; a
        /// top-level task yields null.
        /// </summary>
        internal InitializerBaseExpression CallComparator(InitializerBaseExpression task)
        {
            InitializerBaseExpression parent = task.FindReg();
            if (parent != null)
                parent.RateReg();
            return parent;
        }

        /// <summary>
        /// Removes one task wherever it sits. If that empties its group, the group is dropped too.
        /// The nested locks on the same objects are re-entrant, and returning straight after a
        /// removal keeps the loops from continuing over collections that have just changed.
        /// </summary>
        internal void IncludeComparator(InitializerBaseExpression asset)
        {
            lock (_RefIdentifier)
            foreach (InitializerBaseExpression task in _RefIdentifier)
            {
                if (task.CloneReg() != null)
                {
                    lock (task.CloneReg())
                        foreach (InitializerBaseExpression sub_task in task.CloneReg())
                            if (sub_task == asset)
                            {
                                task.CloneReg().Remove(asset);

                                if (task.CloneReg().Count == 0)
                                    lock (_RefIdentifier)
                                        _RefIdentifier.Remove(task);
                                else
                                    task.RateReg();

                                PushComparator();

                                if (paramsIdentifier != null)
                                    paramsIdentifier(VisitComparator());

                                return;
                            }
                }
                else
                    if (task == asset)
                    {
                        lock (_RefIdentifier)
                            _RefIdentifier.Remove(task);

                        PushComparator();

                        if (paramsIdentifier != null)
                            paramsIdentifier(VisitComparator());

                        return;
                    }
            }
        }

        /// <summary>
        /// Removes every task matching the predicate and returns how many were removed. Matching
        /// children are removed inside each group with RemoveAll, which does not disturb the outer
        /// loop. Matching top-level tasks and emptied groups are collected in list2 and removed
        /// after the loop, because removing from _RefIdentifier while iterating it would throw.
        /// </summary>
        internal int PrintComparator(Func<InitializerBaseExpression, bool> value)
        {
            int i = 0;
            List<InitializerBaseExpression> list = new List<InitializerBaseExpression>();
            List<InitializerBaseExpression> list2 = new List<InitializerBaseExpression>();
            lock (_RefIdentifier)
            {
                foreach (InitializerBaseExpression task in _RefIdentifier)
                {
                    if (task.CloneReg() != null)
                    {
                        lock (task.CloneReg())
                        {
                            list.Clear();
                            int k = 0;
                            lock (task.CloneReg())
                                k = task.CloneReg().RemoveAll(task2 => value(task2));
                            if (k > 0)
                                i += k;
                        }

                        if (task.CloneReg().Count == 0)
                            list2.Add(task);
                        else
                            task.RateReg();
                    }
                    else if (value(task))
                    {
                        i++;
                        list2.Add(task);
                    }
                }
            }
            foreach (InitializerBaseExpression task in list2)
                lock (_RefIdentifier)
                {
                    _RefIdentifier.Remove(task);
                    // A group that is dropped only because it was already empty counts as one
                    // change, so the rebuild and notification below still run.
                    if (i == 0)
                        i++;
                }
            // When nothing was removed, the snapshot and subscribers are left unchanged.
            if (i > 0)
            {
                PushComparator();
                if (paramsIdentifier != null)
                    paramsIdentifier(VisitComparator());
            }

            return i;
        }

        #endregion

        #region Cleanup

        internal void ClearCompleted()
        {
            // Each cleanup method below is one predicate passed to PrintComparator; they differ
            // only in which states and task types they match.
            Func<InitializerBaseExpression, bool> func = value => value.State == TaskState.Completed;
            PrintComparator(func);
        }

        internal void InitComparator()
        {
            Func<InitializerBaseExpression, bool> func = value => value.State == TaskState.Completed && (value is ProcAnnotationRole || value is IteratorUtilsInstance || value is ParameterIdentifier || value is RecordObserverWriter);
            PrintComparator(func);
        }

        internal void NewComparator()
        {
            Func<InitializerBaseExpression, bool> func = value => value.State == TaskState.Error;
            PrintComparator(func);
        }

        internal void RegisterComparator()
        {
            Func<InitializerBaseExpression, bool> func = value => value.State == TaskState.Cancelled;
            PrintComparator(func);
        }

        /// <summary>
        /// Cancelled tasks are always removed. Completed tasks are removed all together when isres
        /// is false, and only for the four listed types when it is true. Any exception is swallowed
        /// and reported as 0 removed.
        /// </summary>
        internal int SelectComparator(bool isres)
        {
            try
            {
                Func<InitializerBaseExpression, bool> func = t => t.State == TaskState.Cancelled || (!isres && t.State == TaskState.Completed) || (t.State == TaskState.Completed && (t is ProcAnnotationRole || t is IteratorUtilsInstance || t is ParameterIdentifier || t is RecordObserverWriter));
                return PrintComparator(func);
            }
            catch
            {
                return 0;
            }
        }

        #endregion

        #region Persistency

        /// <summary>
        /// Totals come from the flat snapshot, so it must have been built through
        /// CalculateComparator or PushComparator first; locking a null list would throw.
        /// ClientIdentifier speeds are counted in both speed totals.
        /// </summary>
        public void DefineComparator()
        {
            lock (methodIdentifier)
            {
                PopComparator(methodIdentifier.Sum(t => t.Size));
                CreateComparator(methodIdentifier.Sum(t => t.IncludeReg()));

                ValidateComparator(methodIdentifier.Where(t => t is Renci.Common.ClientIdentifier || t is AirExplorer.Lists.IssuerTokenList).Sum(t => t.Speed));
                DestroyComparator(methodIdentifier.Where(t => t is SetterBaseExpression || t is Renci.Common.ClientIdentifier).Sum(t => t.Speed));
            }
        }

        /// <summary>
        /// Writes tasks.xml in the directory from GlobalUtilsInstance.PublishAuthentication(),
        /// replacing any existing file. With isspec true, the Tasks element is never attached, so
        /// only the empty CloudTasks root is saved and the stored list ends up empty.
        /// </summary>
        public void CloneComparator(bool isspec)
        {
            lock (_RefIdentifier)
            {
                try
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    // Clearing the resolver keeps the document from resolving external resources.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.LoadXml("<?xml version=\"1.0\"?>\n" + "<CloudTasks version = \"1.0\" />");

                    XmlElement parent = xmlDocument.CreateElement("Tasks");
                    if (!isspec)
                    {
                        // Only top-level entries are saved; each task's Save writes into the Tasks
                        // element, including whatever a group writes for its children.
                        foreach (InitializerBaseExpression task in _RefIdentifier)
                            task.Save(parent);

                        xmlDocument.DocumentElement.AppendChild(parent);
                    }

                    FileStream fs = new FileStream(Path.Combine(GlobalUtilsInstance.PublishAuthentication(), "tasks.xml"), FileMode.Create);
                    xmlDocument.Save(fs);
                    fs.Close();
                }
                catch (Exception ex)
                {
                    // Save failures are logged at Detailed level and are not rethrown to the
                    // caller.
                    BridgeTokenLicense.CalcProducer().SearchProducer(BridgeTokenLicense.LogImportance.Detailed, "Could not save tasks.xml: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Rebuilds tasks from tasks.xml; a missing file leaves the list as it is. Each element
        /// under Tasks is constructed by its type attribute and passed to the InsertAuthentication
        /// of the object from its own CalcReg(), rather than being added to this list directly.
        /// </summary>
        public void InsertComparator()
        {
            string path = Path.Combine(GlobalUtilsInstance.PublishAuthentication(), "tasks.xml");

            if (!File.Exists(path))
                return;

            try
            {
                XmlDocument xmlDocument = new XmlDocument {XmlResolver = null};
                xmlDocument.Load(path);
                foreach (XmlNode node in xmlDocument.SelectNodes("//Tasks/*"))
                {
                    // A node without a type attribute throws here, outside the per-case try
                    // blocks, so the outer catch ends loading for all remaining nodes. Unknown
                    // type values fall through the switch and are skipped.
                    string token = node.Attributes["type"].Value;
                    switch (token)
                    {
                        case "Download":
                            // Each case swallows its own exception, so one entry that cannot be
                            // built or registered is skipped while the rest still load.
                            try
                            {
                                IssuerTokenList downloadFile = new IssuerTokenList(node);
                                downloadFile.CalcReg().InsertAuthentication(downloadFile);
                            }
                            catch
                            {
                            }
                            break;
                        case "DownloadFolder":
                            try
                            {
                                ValueIdentifier downloadFolder = new ValueIdentifier(node);
                                downloadFolder.CalcReg().InsertAuthentication(downloadFolder);
                            }
                            catch
                            {
                            }
                            break;
                        case "Upload":
                            try
                            {
                                SetterBaseExpression uploadFile = new SetterBaseExpression(node);
                                uploadFile.CalcReg().InsertAuthentication(uploadFile);
                            }
                            catch
                            {
                            }
                            break;
                        case "UploadFolder":
                            try
                            {
                                CreatorIdentifier uploadFolder = new CreatorIdentifier(node);
                                uploadFolder.CalcReg().InsertAuthentication(uploadFolder);
                            }
                            catch
                            {
                            }
                            break;
                        case "Transfer":
                            try
                            {
                                Renci.Common.ClientIdentifier transferFile = new Renci.Common.ClientIdentifier(node, null, null);
                                transferFile.CalcReg().InsertAuthentication(transferFile);
                            }
                            catch
                            {
                            }
                            break;
                        case "TransferFolder":
                            try
                            {
                                PropertyIdentifier transferFolder = new PropertyIdentifier(node);
                                transferFolder.CalcReg().InsertAuthentication(transferFolder);
                            }
                            catch
                            {
                            }
                            break;
                    }
                }
            }
            catch
            {
                return;
            }
        }

        #endregion

        #region Mid-iteration modifications

        /// <summary>
        /// Moves a task one step within the list that holds it: the top level when InvokeReg() is
        /// true or the task has no parent, otherwise its parent's child list. It returns the task's
        /// new visible row, or -1 when it sits inside a collapsed group.
        /// </summary>
        public int SearchComparator(InitializerBaseExpression var1, MoveDirection cust)
        {
            if (var1.InvokeReg())
            {
                FacadeIdentifier.PrintStub(_RefIdentifier, var1, cust);
            }
            else
            {
                // if the specified task has a parent, perform the moving operation on the task list
                // of the parent task

                var parent = var1.FindReg();
                if (parent != null)
                {
                    FacadeIdentifier.PrintStub(parent.CloneReg(), var1, cust);
                }
                else {
                    FacadeIdentifier.PrintStub(_RefIdentifier, var1, cust);
                }
            }


            if (paramsIdentifier != null)
                paramsIdentifier(VisitComparator());
            PushComparator();

            return LogoutComparator(var1);
        }

        /// <summary>
        /// Counts over the flat snapshot, so group rows are never counted, and the snapshot must
        /// already exist. v is the total task count; the three other outputs count Completed,
        /// Queued and Error states, and any other state is counted only in v.
        /// </summary>
        public void UpdateComparator(out int v, out int task_Count, out int task_Queued, out int task_Error)
        {
            v = 0;
            task_Count = 0;
            task_Queued = 0;
            task_Error = 0;
            lock (methodIdentifier)
            {
                foreach (InitializerBaseExpression task in methodIdentifier)
                {
                    v++;

                    if (task.State == TaskState.Completed)
                        task_Count++;
                    if (task.State == TaskState.Queued)
                        task_Queued++;
                    if (task.State == TaskState.Error)
                        task_Error++;
                }
            }
        }

        #endregion
    }
}
