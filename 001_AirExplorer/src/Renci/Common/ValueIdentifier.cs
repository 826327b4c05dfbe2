/*
 * Downloads a remote folder tree into a local directory by expanding it into one subtask per file.
 * Start queues ComputeReg on the thread pool. ComputeReg resolves the root folder and refreshes
 * the tree with at most 8 concurrent work items (DeleteReg, SortReg, MoveReg). It then walks the
 * tree in ForgotReg, creating an IssuerTokenList per file under a decoded local path and recording
 * empty folders for InterruptReg to create. The new subtasks are merged into the shared list
 * returned by CloneReg. Background steps poll State for Cancelled, which Cancel sets; Save and the
 * XmlNode constructor write and read the same XML layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using AirExplorer.Annotations;
using AirExplorer.Expressions;
using AirExplorer.Filter;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Properties;
using AirExplorer.Resolver;
using Renci.Consumers;

namespace Renci.Common
{
    class ValueIdentifier : InitializerBaseExpression
    {
        /// <summary>
        /// Root remote folder of the download; it is null after restoring from XML until ComputeReg
        /// resolves it from roleIdentifier.
        /// </summary>
        private AccountTokenList m_WrapperIdentifier;
        /// <summary>
        /// Handed to every subtask created; ComputeReg builds one from Destination and the root
        /// when it is null.
        /// </summary>
        private ValueDatabase _DefinitionIdentifier;
        private string roleIdentifier;
        /// <summary>
        /// Set from the uselast2 argument and read only by CancelReg; the XML constructor always
        /// sets it to false.
        /// </summary>
        private bool recordIdentifier;
        /// <summary>
        /// Local paths of folders found to have no files and no subfolders during the walk;
        /// InterruptReg creates them afterwards.
        /// </summary>
        private List<string> _BridgeIdentifier;

        /// <summary>
        /// Number of refresh work items queued or running. DeleteReg resets it to 0 and MoveReg
        /// changes it only with Interlocked; SortReg schedules no more work while it is 8 or more.
        /// </summary>
        private int m_RuleIdentifier;
        /// <summary>
        /// Set by Cancel and Stop, cleared by Start and Resume; CancelReg does nothing while it is
        /// true.
        /// </summary>
        private bool interceptorIdentifier = false;

        /// <summary>
        /// Size starts at def.Size; ComputeReg later resets it to 0 and adds up the sizes of the
        /// files it finds.
        /// </summary>
        public ValueIdentifier(AccountTokenList def, string connection, ValueDatabase pool, bool uselast2 = false)
            : base(PredicateCandidateProperty.PublishConfig().ChangeConfig(def), null)
        {
            this._DefinitionIdentifier = pool;
            this._BridgeIdentifier = new List<string>();
            this.m_WrapperIdentifier = def;
            this.Source = def.OrderBatchCreator();
            this.Destination = connection;
            this.Size = def.Size;
            this.State = CloudClient.TaskState.Queued;
            this.recordIdentifier = uselast2;
            base.RateReg();
        }

        /// <summary>
        /// Every one of the six attributes must be present, because .Value is read straight from
        /// SelectSingleNode. A missing attribute, a non-numeric Size or an unknown State name
        /// throws; the State name is matched ignoring case.
        /// </summary>
        public ValueIdentifier(XmlNode last)
            : base(null, null)
        {
            String state = last.SelectSingleNode("property/@State").Value;
            String destination = last.SelectSingleNode("property/@Destination").Value;
            String source = last.SelectSingleNode("property/@Source").Value;
            String account = last.SelectSingleNode("property/@Account").Value;
            String provider = last.SelectSingleNode("property/@Provider").Value;
            String size = last.SelectSingleNode("property/@Size").Value;

            source = FacadeIdentifier.CompareStub(provider, source);
            // A new database with an empty list stands in for the one the other constructor
            // receives.
            this._DefinitionIdentifier = new ValueDatabase(destination, new List<PrototypeCode>(), CloudClient.ConflictOptions.NotSelected);
            this._BridgeIdentifier = new List<string>();

            this.ReflectReg(PredicateCandidateProperty.PublishConfig().OrderConfig(provider, account));

            this.Operation = CloudClient.TaskOperation.Download;
            this.Destination = destination;
            this.Source = source;
            this.Size = long.Parse(size);
            // The root is left null so that ComputeReg resolves it on Start from roleIdentifier,
            // the restored source path.
            this.m_WrapperIdentifier = null;
            this.roleIdentifier = source;
            this.recordIdentifier = false;
            this.State = (CloudClient.TaskState)Enum.Parse(typeof(CloudClient.TaskState), state, true);

            // Subtasks
            XmlNodeList tasks = last.SelectNodes("Subtasks/*");
            base.InsertReg(new List<InitializerBaseExpression>());
            
            List<InitializerBaseExpression> obj = new List<InitializerBaseExpression>();
            foreach (XmlNode task in tasks)
            {
                try
                {
                    // Each saved child is rebuilt as an IssuerTokenList bound to this task and the
                    // new database; a child that fails to load is skipped and the rest still load.
                    IssuerTokenList rule = new IssuerTokenList(task, this, this._DefinitionIdentifier);
                    obj.Add(rule);
                }
                catch
                {

                }
            }

            PredicateCandidateProperty.PublishConfig().Tasks.PrepareComparator(obj);

            // A task saved while still preparing (GettingLink or Queued) that has no restored
            // subtasks is set to Queued; in all other cases the saved state is kept.
            if (this.State == CloudClient.TaskState.GettingLink || this.State == CloudClient.TaskState.Queued)
            {
                if (this.CloneReg().Count == 0)
                {
                    this.State = CloudClient.TaskState.Queued;
                }
            }

            base.RateReg();
        }

        /// <summary>
        /// Decodes one path segment. When attr is empty, a key is taken from
        /// IssuerTokenList.MoveReader and handed back through attr, so later segments and the
        /// caller reuse it. Before decryption, '_' becomes '+', '-' becomes '/' and ".cl2" is
        /// removed; for example "a_b-c.cl2" becomes "a+b/c". Exceptions from decryption reach the
        /// caller.
        /// </summary>
        internal static String FillReg(String info, ref String attr)
        {
            if (String.IsNullOrEmpty(attr))
            {
                attr = IssuerTokenList.MoveReader();
            }

            string dest = info.Replace("_", "+").Replace("-", "/").Replace(".cl2", "");
            dest = StringEncryption.Decrypt(dest, attr, false);
            // The decrypted text is accepted only if it ends with the 6-character marker, which is
            // cut off; otherwise the original segment is returned, suffix included.
            if (dest.EndsWith("-vrfy-"))
            {
                dest = dest.Remove(dest.Length - 6);
            }
            else
            {
                dest = info;
            }
            return dest;
        }

        /// <summary>
        /// Decodes each path segment that ends in ".cl2" and keeps the other segments as they are.
        /// The path comes back unchanged when it is null or empty, contains no
        /// Path.DirectorySeparatorChar, contains no ".cl2", or any step throws. A bare name such as
        /// "x.cl2" with no separator is therefore not decoded. A key created by FillReg flows back
        /// out through cont.
        /// </summary>
        internal static String ViewReg(String spec, ref String cont)
        {
            try
            {
                if(String.IsNullOrEmpty(spec))
                {
                    return spec;
                }

                if(!spec.Contains(Path.DirectorySeparatorChar))
                {
                    return spec;
                }

                if (spec.Contains(".cl2"))
                {
                    string dest = "";
                    // Empty segments are dropped by the split, so repeated separators collapse;
                    // leading separators are restored afterwards.
                    foreach (string part in spec.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (dest.Length > 0)
                        {
                            dest += (Path.DirectorySeparatorChar);
                        }

                        if (!part.EndsWith(".cl2"))
                        {
                            dest += part;
                            continue;
                        }

                        dest += FillReg(part, ref cont);
                    }

                    // The split drops a trailing separator, so it is added back here.
                    if (spec.EndsWith(Path.DirectorySeparatorChar + ""))
                    {
                        dest += Path.DirectorySeparatorChar + "";
                    }

                    // Prepends the leading separators the split removed. For example, a Windows
                    // spec starting with two backslashes keeps both of them in front of the
                    // rebuilt segments.
                    dest = spec.Substring(0, spec.Length - spec.TrimStart(Path.DirectorySeparatorChar).Length) + dest;

                    return dest;
                }
                else
                {
                    return spec;
                }
            }
            catch
            {
                return spec;
            }
        }

        /// <summary>
        /// State becomes Cancelled before the subtasks are cancelled, so the walk and the refresh
        /// workers, which poll State, stop at their next check. The subtasks are cancelled while
        /// the lock on the subtask list is held.
        /// </summary>
        public override void Cancel()
        {
            this.interceptorIdentifier = true;
            this.State = CloudClient.TaskState.Cancelled;
            base.RateReg();
            if (this.CloneReg() != null)
            {
                lock (this.CloneReg())
                {
                    foreach (InitializerBaseExpression task in this.CloneReg())
                    {
                        task.Cancel();
                    }
                }
            }
        }

        public override void Start()
        {
            this.interceptorIdentifier = false;
            this.State = CloudClient.TaskState.GettingLink;
            base.RateReg();

            // The root is passed as the work-item argument, but ComputeReg reads the fields
            // instead of its parameter.
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.ComputeReg), this.m_WrapperIdentifier);
        }

        /// <summary>
        /// Refreshes the whole tree under key before it is walked, blocking the calling thread. It
        /// seeds a stack with the root, resets the in-flight counter and starts scheduling through
        /// SortReg. It then polls every 300 ms until the stack is empty and no worker is in flight,
        /// or State is Cancelled. Both counts matter, because a running worker can still push
        /// children after the stack has emptied.
        /// </summary>
        private void DeleteReg(AccountTokenList key)
        {
            Stack<AccountTokenList> stack = new Stack<AccountTokenList>();
            stack.Push(key);

            this.m_RuleIdentifier = 0;
            this.SortReg(stack);
            int count = stack.Count;

            while (count > 0 || m_RuleIdentifier > 0)
            {
                lock (stack)
                {
                    count = stack.Count;
                }

                if (this.State == CloudClient.TaskState.Cancelled)
                {
                    break;
                }

                System.Threading.Thread.Sleep(300);
            }
            return;
        }

        /// <summary>
        /// Queues one worker that refreshes def and pushes its children onto the shared stack. The
        /// counter is increased on the calling thread before queueing, so the loop in SortReg sees
        /// the new worker at once and stops at 8.
        /// </summary>
        private void MoveReg(AccountTokenList def, Stack<AccountTokenList> selection)
        {
            System.Threading.Interlocked.Increment(ref this.m_RuleIdentifier);
            System.Threading.ThreadPool.QueueUserWorkItem(delegate(object x)
            {
                bool success = false;
                // The number of tries comes from the MaxRetries setting and defaults to 6.
                int tries = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("MaxRetries", 6);

                for (int i = 1; !success && i <= tries; i++)
                {
                    this.SetReg(RuleListenerFilter.MoveTest().InterruptTest("CALCULATING") + " - " + def.Name);
                    base.RateReg();
                    success = (bool)def.Refresh();
                    if (!success)
                    {
                        // Each failure waits 3^i × 300 ms: 900 ms, 2.7 s, 8.1 s, and so on, up to
                        // 218.7 s after the sixth try with the default. The wait also follows the
                        // last failed try.
                        System.Threading.Thread.Sleep(((int)Math.Pow(3, i)) * 300);
                    }
                }

                if (success)
                {
                    // A worker that finishes after a cancel releases its slot and returns without
                    // calling SortReg, so no further work is scheduled from it.
                    if (this.State == CloudClient.TaskState.Cancelled)
                    {
                        System.Threading.Interlocked.Decrement(ref this.m_RuleIdentifier);
                        return;
                    }

                    foreach (AccountTokenList child in def.DestroyMap())
                    {
                        lock (selection)
                        {
                            selection.Push(child);
                        }
                    }
                }

                // Each worker releases its slot and then calls SortReg itself, so folders still on
                // the stack keep being scheduled. A failed refresh also reaches this point,
                // without pushing any children.
                System.Threading.Interlocked.Decrement(ref this.m_RuleIdentifier);
                SortReg(selection);
            });
        }

        /// <summary>
        /// Pops folders while fewer than 8 workers are in flight. A folder whose PatchMap is false
        /// is not refreshed: its current children are pushed back at once and the loop continues.
        /// Other folders go to MoveReg. The stack object is the lock for every push and pop, and
        /// the nested lock on it in the same thread is reentrant.
        /// </summary>
        private void SortReg(Stack<AccountTokenList> key)
        {
            lock (key)
            {
                while (this.m_RuleIdentifier < 8)
                {
                    if (key.Count <= 0)
                    {
                        break;
                    }

                    AccountTokenList file = key.Pop();

                    if (!file.PatchMap())
                    {
                        // We have to list its children
                        foreach (AccountTokenList child in file.DestroyMap())
                        {
                            lock (key)
                            {
                                key.Push(child);
                            }
                        }

                        continue;
                    }

                    this.MoveReg(file, key);
                }
            }
        }

        /// <summary>
        /// Refreshes the tree (DeleteReg) and then walks it (ForgotReg), checking for a cancel
        /// before each step. Any exception is swallowed and leaves State as it was.
        /// </summary>
        private void GetReg(string v, AccountTokenList result, List<IssuerTokenList> list)
        {
            try
            {
                if (this.State == CloudClient.TaskState.Cancelled)
                {
                    return;
                }

                this.DeleteReg(result);

                // Clears the progress text the refresh workers wrote.
                this.SetReg("");
                this.RateReg();

                if (this.State == CloudClient.TaskState.Cancelled)
                {
                    return;
                }

                this.ForgotReg(v, result, list);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Walks one folder recursively. The local path is Path.Combine(v, vis.Name) with encoded
        /// segments decoded, using the account password as key; any key FillReg generates is
        /// written back to the account. Each file becomes an IssuerTokenList subtask whose size is
        /// added to Size. Each subfolder then recurses with this folder's path as its parent.
        /// </summary>
        private void ForgotReg(string v, AccountTokenList vis, List<IssuerTokenList> tag)
        {
            try
            {
                if (this.State == CloudClient.TaskState.Cancelled)
                {
                    return;
                }

                string dest = Path.Combine(v, vis.Name);
                string attr = this.CalcReg().Account.Password;
                dest = ValueIdentifier.ViewReg(dest, ref attr);
                this.CalcReg().Account.Password = attr;

                // Skips the folder when the decoded path does not lie strictly inside v. For
                // example, with v = C:\Dl, C:\Dl\a passes, while C:\Dl itself and C:\Dlx\a fail.
                if (!ValueIdentifier.IsWithin(v, dest))
                {
                    return;
                }

                // When PopMap, cast to bool, is false, the folder is skipped and nothing is
                // recorded for it.
                if (!(bool)vis.PopMap())
                {
                    return;
                }

                if (this.State == CloudClient.TaskState.Cancelled)
                {
                    return;
                }

                List<MapperCode> backing;
                // The file list is copied under its own lock, so the loop below does not iterate
                // the live collection.
                lock (vis.Files)
                {
                    backing = new List<MapperCode>(vis.Files);
                }

                bool task = false;
                foreach (MapperCode file in backing)
                {
                    task = true;
                    IssuerTokenList item = new IssuerTokenList(file, dest, this._DefinitionIdentifier, this, this.recordIdentifier);
                    tag.Add(item);
                    this.Size += item.Size;

                    if (this.State == CloudClient.TaskState.Cancelled)
                    {
                        return;
                    }
                }

                this.RateReg();

                List<AccountTokenList> stack;
                // The children are copied the same way, locking on the object DestroyMap returns.
                lock (vis.DestroyMap())
                {
                    stack = new List<AccountTokenList>(vis.DestroyMap());
                }

                foreach (AccountTokenList folder in stack)
                {
                    task = true;
                    ForgotReg(dest, folder, tag);

                    if (this.State == CloudClient.TaskState.Cancelled)
                    {
                        return;
                    }
                }

                // task stays false only when the folder had neither files nor subfolders;
                // InterruptReg creates such paths later.
                if (!task)
                {
                    // Prepare empty directory.
                    _BridgeIdentifier.Add(dest);
                }
            }
            catch (Exception ex)
            {
                this.SetReg(ex.ToString());
                this.State = CloudClient.TaskState.Error;
            }
        }

        /// <summary>
        /// Returns true only when child resolves strictly inside parent. The root is the full
        /// parent path with trailing separators trimmed and exactly one added, so a sibling sharing
        /// a prefix does not match. An empty parent means the current directory, and the comparison
        /// ignores case.
        /// </summary>
        private static bool IsWithin(string parent, string child)
        {
            string root = Path.GetFullPath(String.IsNullOrEmpty(parent) ? "." : parent).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(child);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && full.Length > root.Length;
        }

        /// <summary>
        /// Decodes each recorded path again and creates it if it does not exist. Errors reach
        /// ComputeReg, which sets Error with the message.
        /// </summary>
        private void InterruptReg()
        {
            foreach (string car in _BridgeIdentifier)
            {
                string num = this.CalcReg().Account.Password;
                string path = ValueIdentifier.ViewReg(car, ref num);
                this.CalcReg().Account.Password = num;

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
        }

        /// <summary>
        /// Does the work of the task on a pool thread: it resolves the root, builds the subtasks
        /// and hands them to the task list.
        /// </summary>
        private void ComputeReg(object ident)
        {
            if (this.m_WrapperIdentifier == null)
            {
                // After a restore from XML the root is null, so it is looked up from the saved
                // source through the account.
                this.m_WrapperIdentifier = this.CalcReg().PushAuthentication(this.roleIdentifier);
            }

            if (this._DefinitionIdentifier == null)
            {
                // The database is built after the root is resolved, so the root is in its list.
                this._DefinitionIdentifier = new ValueDatabase(this.Destination, new List<PrototypeCode> { this.m_WrapperIdentifier }, CloudClient.ConflictOptions.NotSelected);
            }

            if (this.m_WrapperIdentifier != null)
            {
                this.SetReg(RuleListenerFilter.MoveTest().InterruptTest("CALCULATING"));
                this.RateReg();

                List<IssuerTokenList> list = new List<IssuerTokenList>();
                this.Size = 0;

                this.GetReg(this.Destination, this.m_WrapperIdentifier, list);

                try
                {
                    this.InterruptReg();
                }
                catch (Exception ex)
                {
                    this.SetReg(ex.Message);
                    this.State = CloudClient.TaskState.Error;
                }

                // A cancel or an error stops here: the subtask list is left untouched and the
                // state is kept as it is.
                if (this.State == CloudClient.TaskState.Cancelled)
                {
                    return;
                }

                if (this.State == CloudClient.TaskState.Error)
                {
                    return;
                }

                this.SetReg("");
                this.RateReg();

                if (this.CloneReg() == null)
                {
                    base.InsertReg(new List<InitializerBaseExpression>());
                }
                else
                {
                    // Finished subtasks (Cancelled, Completed or Error) are gathered while the
                    // lock is held and passed to Tasks.IncludeComparator only after it is
                    // released.
                    List<InitializerBaseExpression> done = new List<InitializerBaseExpression>();
                    lock (this.CloneReg())
                    {
                        foreach (InitializerBaseExpression task in this.CloneReg())
                        {
                            if (task.State == CloudClient.TaskState.Cancelled || task.State == CloudClient.TaskState.Completed || task.State == CloudClient.TaskState.Error)
                            {
                                done.Add(task);
                            }
                        }
                    }
                    foreach (InitializerBaseExpression task in done)
                    {
                        PredicateCandidateProperty.PublishConfig().Tasks.IncludeComparator(task);
                    }
                }

                foreach (IssuerTokenList thread in list)
                {
                    bool found = false;
                    lock (this.CloneReg())
                    {
                        foreach (InitializerBaseExpression task in this.CloneReg())
                        {
                            // A new subtask is added only when no existing subtask has the same
                            // Destination, compared as exact case-sensitive strings. On a restart,
                            // files that already have a subtask are therefore not added again.
                            if (task.Destination == thread.Destination)
                            {
                                found = true;
                            }
                        }
                    }
                    if (!found)
                    {
                        PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(thread, this);
                    }
                }

                // The task reports Running once its subtasks have been handed over.
                this.State = CloudClient.TaskState.Running;
                this.RateReg();

                return;
            }

            // Reached only when the root folder could not be resolved.
            this.State = CloudClient.TaskState.Error;
        }

        public override bool ChangeBatchProxy() { return this.State == CloudClient.TaskState.Queued; }
        public override bool PopBatchProxy() { return this.State == CloudClient.TaskState.Paused; }

        /// <summary>
        /// The flag is set in every case. Subtasks are stopped only when this task is Queued, and
        /// then only those whose own ChangeBatchProxy is true.
        /// </summary>
        public override void Stop()
        {
            this.interceptorIdentifier = true;

            if (this.ChangeBatchProxy())
            {
                lock (this.CloneReg())
                {
                    foreach (InitializerBaseExpression job in this.CloneReg())
                    {
                        if (job.ChangeBatchProxy())
                        {
                            job.Stop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors Stop: subtasks are resumed only when this task is Paused, and then only those
        /// that report Paused themselves.
        /// </summary>
        public override void Resume()
        {
            this.interceptorIdentifier = false;
            if (this.PopBatchProxy())
            {
                lock (this.CloneReg())
                {
                    foreach (InitializerBaseExpression job in this.CloneReg())
                    {
                        if (job.PopBatchProxy())
                        {
                            job.Resume();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when any subtask reports true and false when all report false. It is also true when
        /// there is no subtask list or the list is empty.
        /// </summary>
        public override bool ManageBatchProxy()
        {
            if (this.CloneReg() != null && this.CloneReg().Count > 0)
            {
                lock (this.CloneReg())
                {
                    foreach (InitializerBaseExpression job in this.CloneReg())
                    {
                        if (job.ManageBatchProxy())
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            return true;
        }

        public override bool ResolveBatchProxy() { return false; }

        public override void DeleteBatchProxy()
        {
            if (this.ResolveBatchProxy())
            {
                // Clearing the database makes ComputeReg build a new one from Destination and the
                // root.
                this._DefinitionIdentifier = null;
                this.Start();
            }
        }

        /// <summary>
        /// Writes the layout the XmlNode constructor reads. It is a Task element of type
        /// DownloadFolder with property children for State, Destination, Source and Size, plus one
        /// property that carries both Account and Provider. A Subtasks element is filled by each
        /// subtask's own Save.
        /// </summary>
        public override void Save(XmlElement tasks)
        {
            XmlDocument doc = tasks.OwnerDocument;

            XmlElement task = doc.CreateElement("Task");
            XmlAttribute taskType = doc.CreateAttribute("type");
            taskType.Value = "DownloadFolder";
            task.Attributes.Append(taskType);

            XmlElement state = doc.CreateElement("property");
            XmlAttribute stateDestination = doc.CreateAttribute("State");
            stateDestination.Value = this.State.ToString();
            state.Attributes.Append(stateDestination);
            task.AppendChild(state);

            XmlElement destination = doc.CreateElement("property");
            XmlAttribute destinationPath = doc.CreateAttribute("Destination");
            destinationPath.Value = this.Destination;
            destination.Attributes.Append(destinationPath);
            task.AppendChild(destination);

            XmlElement source = doc.CreateElement("property");
            XmlAttribute sourcePath = doc.CreateAttribute("Source");
            // Uses the root's path when the root is resolved, and the restored source otherwise,
            // so a task saved before it ever started keeps its source.
            if (this.m_WrapperIdentifier != null)
            {
                sourcePath.Value = this.m_WrapperIdentifier.OrderBatchCreator();
            }
            else
            {
                sourcePath.Value = this.roleIdentifier;
            }
            source.Attributes.Append(sourcePath);
            task.AppendChild(source);

            XmlElement size = doc.CreateElement("property");
            XmlAttribute sizeLength = doc.CreateAttribute("Size");
            sizeLength.Value = this.Size.ToString();
            size.Attributes.Append(sizeLength);
            task.AppendChild(size);

            XmlElement connection = doc.CreateElement("property");

            XmlAttribute connectionName = doc.CreateAttribute("Account");
            connectionName.Value = this.CalcReg().Account.Name;
            connection.Attributes.Append(connectionName);

            XmlAttribute sourceAccount = doc.CreateAttribute("Provider");
            sourceAccount.Value = this.CalcReg().Account.Provider;
            connection.Attributes.Append(sourceAccount);

            task.AppendChild(connection);

            XmlElement subtasks = doc.CreateElement("Subtasks");
            if (this.CloneReg() != null)
            {
                lock (this.CloneReg())
                {
                    foreach (InitializerBaseExpression job in this.CloneReg())
                    {
                        job.Save(subtasks);
                    }
                }
            }

            task.AppendChild(subtasks);
            tasks.AppendChild(task);
        }

        public override System.Drawing.Image DisableBatchProxy()
        {
            return HelperAdvisor.VisitReader().VerifyReader(".MYCOMPUTER", CloudClient.ThumbSize.Small).ToBitmap();
        }

        public override string CustomizeBatchProxy() { return "Local"; }

        /// <summary>
        /// Walks the tree in post-order. Each folder is loaded with PopMap and its children (copied
        /// first) are handled. The folder itself then goes to ViewGetter when DefineMap is true.
        /// Errors from ViewGetter are ignored, so the walk goes on.
        /// </summary>
        private void ReadReg(AccountTokenList info)
        {
            info.PopMap();

            List<AccountTokenList> children = new List<AccountTokenList>(info.DestroyMap());
            foreach (AccountTokenList child in children)
            {
                this.ReadReg(child);
            }

            if (info.DefineMap())
            {
                try
                {
                    this.CalcReg().ViewGetter(info);
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs only when the task was built with uselast2 true and has not been stopped or
        /// cancelled. It polls PostConfig for this task's account once a second, at most 15 times
        /// (about 15 s). It then runs ReadReg over the root whether or not the count reached zero.
        /// Any exception is swallowed.
        /// </summary>
        public void CancelReg()
        {
            if (recordIdentifier && !interceptorIdentifier)
            {
                int i = 15;
                try
                {
                    while (PredicateCandidateProperty.PublishConfig().PostConfig(CalcReg()) > 0)
                    {
                        System.Threading.Thread.Sleep(1000);
                        i--;
                        if (i <= 0)
                        {
                            break;
                        }
                    }

                    this.ReadReg(this.m_WrapperIdentifier);
                }
                catch
                {
                }
            }
        }

    }
}
