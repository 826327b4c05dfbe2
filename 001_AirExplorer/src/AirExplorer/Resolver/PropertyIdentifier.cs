/*
 * Runs a folder transfer as one parent task. It copies a source folder tree from one account into
 * a destination folder, as one child file task per file, and can rebuild itself from saved XML.
 * Start optionally asks for encryption settings, then moves the work onto the thread pool in
 * CollectComparator. That method resolves both folders and refreshes the source tree in parallel
 * through ComputeComparator, ReadComparator and CancelComparator. WriteComparator then builds the
 * file subtasks, and CheckComparator creates the empty folders. The child tasks it registers do
 * the actual copying; Stop, Resume, Cancel and the status queries are passed on to them.
 */
using System;
using System.Collections.Generic;
using CloudClient;
using Renci.Schemes;
using Renci.Common;
using AirExplorer.Lists;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using AirExplorer.Classes;
using AirExplorer.Expressions;
using AirExplorer.Properties;
using AirExplorer.Filter;
using AirExplorer.Annotations;
using AirExplorer.Listeners;

namespace AirExplorer.Resolver
{
    /// <summary>
    /// Parent task for a folder transfer; Save writes it as type "TransferFolder", and the XmlNode
    /// constructor reads that layout back.
    /// </summary>
    internal class PropertyIdentifier : InitializerBaseExpression
    {
        /// <summary>
        /// Source folder being copied; null for a restored task until CollectComparator looks it up
        /// again by Source.
        /// </summary>
        private AccountTokenList m_QueueIdentifier;
        /// <summary>
        /// Destination folder that the tree is copied under; it can also be null until
        /// CollectComparator resolves it.
        /// </summary>
        private AccountTokenList _ContextIdentifier;

        /// <summary>
        /// Handlers added by RateIndexer and removed by ConcatIndexer; ExcludeComparator calls them
        /// for each child file task it is hooked to.
        /// </summary>
        private WrapperTokenizer m_RulesIdentifier;

        /// <summary>
        /// Conflict options object, handed to every ClientIdentifier created here.
        /// </summary>
        private IssuerObserverSchema _MappingIdentifier;

        /// <summary>
        /// Object for the source account; Save writes its Account as SourceAccount and
        /// SourceProvider, and RemoveComparator works through it.
        /// </summary>
        DefinitionTokenizer _ContainerIdentifier;

        /// <summary>
        /// Copied from the constructor's updatelast3 argument and passed to each child file task;
        /// when true, ResolveComparator runs RemoveComparator on the source tree. A restored task
        /// always sets it false.
        /// </summary>
        private bool composerIdentifier = false;
        /// <summary>
        /// Encryption switch passed to child tasks; Start clears it when the password dialog is
        /// cancelled or returns an empty password.
        /// </summary>
        private bool visitorIdentifier = false;
        private bool configurationIdentifier = false;
        /// <summary>
        /// When true and a password is set, CheckComparator creates empty folders through
        /// CallAuthentication with the password instead of PrintAuthentication.
        /// </summary>
        private bool eventIdentifier = false;
        /// <summary>
        /// Password passed to child tasks and used for folder creation; it falls back to the
        /// destination account's password when none is given.
        /// </summary>
        private string m_ConsumerIdentifier = null;

        /// <summary>
        /// Number of source folder refreshes in flight; it is changed only through Interlocked, and
        /// CancelComparator caps it at 8.
        /// </summary>
        private int _PrinterIdentifier = 0;
        /// <summary>
        /// Destination paths of source folders that have no files and no subfolders, gathered by
        /// WriteComparator so that CheckComparator can create them.
        /// </summary>
        private List<string> _AttrIdentifier;

        /// <summary>
        /// Set true by Cancel and Stop and false by Start, Resume and both constructors; while
        /// true, ResolveComparator does nothing.
        /// </summary>
        private bool _ExceptionIdentifier = false;

        public void RateIndexer(WrapperTokenizer v)
        {
            m_RulesIdentifier += v;
        }

        public void ConcatIndexer(WrapperTokenizer task)
        {
            m_RulesIdentifier -= task;
        }

        public DefinitionTokenizer CountComparator()
        {
            return _ContainerIdentifier;
        }

        /// <summary>
        /// Builds a queued task from live folder objects; visitor2 goes to the base as the
        /// destination side, which CalcReg returns later.
        /// </summary>
        public PropertyIdentifier(AccountTokenList def, AccountTokenList cont, IssuerObserverSchema consumer, DefinitionTokenizer visitor2, bool updatelast3, bool evaluatevar14, bool v5open, bool includex6, string reference7)
            : base(visitor2, null)
        {
            _ExceptionIdentifier = false;
            _MappingIdentifier = consumer;
            State = TaskState.Queued;
            Operation = TaskOperation.Transfer;
            m_QueueIdentifier = def;
            _ContextIdentifier = cont;

            // Source and Destination hold path strings for the two folders; Save stores these, and
            // CollectComparator uses them to find the folders again after a restore.
            Source = def.OrderBatchCreator();
            Destination = cont.OrderBatchCreator();

            RateReg();
            Size = def.Size;

            composerIdentifier = updatelast3;
            visitorIdentifier = evaluatevar14;
            configurationIdentifier = v5open;
            eventIdentifier = includex6;
            
            // An explicit password takes priority; otherwise the destination account's stored
            // password is used, and the field stays null when visitor2 or its Account is null.
            if (string.IsNullOrEmpty(reference7))
            {
                if (visitor2 != null && visitor2.Account != null)
                {
                    m_ConsumerIdentifier = visitor2.Account.Password;
                }
            }
            else
            {
                m_ConsumerIdentifier = reference7;
            }
            
            // The source account object is derived from the source folder, so that Save and
            // RemoveComparator can reach that account.
            _ContainerIdentifier = PredicateCandidateProperty.PublishConfig().ChangeConfig(m_QueueIdentifier);
        }

        public PropertyIdentifier(XmlNode instance)
            : base(null, null)
        {
            _ExceptionIdentifier = false;
            string state = instance.SelectSingleNode("property/@State").Value;
            string dest = instance.SelectSingleNode("property/@Destination").Value;
            string name = instance.SelectSingleNode("property/@Source").Value;
            string sourceacc = instance.SelectSingleNode("property/@SourceAccount").Value;
            string sourceprovider = instance.SelectSingleNode("property/@SourceProvider").Value;
            string size = instance.SelectSingleNode("property/@Size").Value;
            string destacc = instance.SelectSingleNode("property/@DestAccount").Value;
            string destprovider = instance.SelectSingleNode("property/@DestProvider").Value;
            dest = FacadeIdentifier.CompareStub(destprovider, dest);
            name = FacadeIdentifier.CompareStub(sourceprovider, name);

            // The destination account is set through ReflectReg and the source account is kept in
            // _ContainerIdentifier, the reverse of how Save reads them.
            ReflectReg(PredicateCandidateProperty.PublishConfig().OrderConfig(destprovider, destacc));
            _ContainerIdentifier = PredicateCandidateProperty.PublishConfig().OrderConfig(sourceprovider, sourceacc);
            State = (TaskState)Enum.Parse(typeof(TaskState), state, true);
            // A restored task always gets a fresh conflict object with no source list and
            // NotSelected, so CollectComparator never replaces it.
            this._MappingIdentifier = new IssuerObserverSchema(null, new List<PrototypeCode>(), ConflictOptions.NotSelected);
            this._MappingIdentifier.ConnectParser(true);
            XmlNodeList nodes = instance.SelectNodes("Subtasks/*");
            InsertReg(new List<InitializerBaseExpression>());
            List<InitializerBaseExpression> inittasks = new List<InitializerBaseExpression>();
            // A subtask element that fails to load is silently dropped, so a partly broken save
            // still restores the rest.
            foreach (XmlNode node in nodes)
            {
                try
                {
                    ClientIdentifier client = new ClientIdentifier(node, this, this._MappingIdentifier);
                    inittasks.Add(client);
                }
                catch { }
            }
            
            PredicateCandidateProperty.PublishConfig().Tasks.PrepareComparator(inittasks);
            // A task saved while getting a link or running is set back to Queued if its subtask
            // list ended up empty, so it can be started again.
            if (State == TaskState.GettingLink || State == TaskState.Running)
            {
                if (CloneReg().Count == 0)
                {
                    State = TaskState.Queued;
                }
            }
            Operation = TaskOperation.Transfer;
            Destination = dest;
            Source = name;
            Size = long.Parse(size);
            composerIdentifier = false;
            // A completed task shows 100% progress and passes its full Size to PrintReg.
            if (State == CloudClient.TaskState.Completed)
            {
                Progress = 100;
                PrintReg(Size);
            }
            RateReg();
        }

        /// <summary>
        /// Marks the task cancelled before touching the children, so worker loops that check State
        /// stop at their next check; a null subtask list ends it there.
        /// </summary>
        public override void Cancel()
        {
            _ExceptionIdentifier = true;
            State = CloudClient.TaskState.Cancelled;
            RateReg();
            if (CloneReg() == null)
            {
                return;
            }
            lock (CloneReg())
            {
                foreach (InitializerBaseExpression task in CloneReg())
                {
                    task.Cancel();
                }
            }
        }

        /// <summary>
        /// The encryption dialog appears only when encryption and encrypted folder names are both
        /// on and no password is known yet.
        /// </summary>
        public override void Start()
        {            
            _ExceptionIdentifier = false;

            if (visitorIdentifier && eventIdentifier && string.IsNullOrEmpty(m_ConsumerIdentifier))
            {
                FormEncryptionSettings conf = new FormEncryptionSettings(CalcReg().Account.Password, configurationIdentifier, eventIdentifier, CalcReg().Account.PushMock(),false);
                // On OK the chosen password and save choice go onto the destination account, and
                // both name-encryption flags are taken from the dialog; an empty password or a
                // cancelled dialog turns encryption off, and the transfer still goes ahead.
                if (conf.ShowDialog() == DialogResult.OK)
                {
                    CalcReg().Account.Password = conf.Password;
                    CalcReg().Account.PrepareMock(conf.GetSavePassword());
                    configurationIdentifier = conf.EncryptFileNames;
                    eventIdentifier = conf.EncryptFolderNames;
                    m_ConsumerIdentifier = conf.Password;
                    if (string.IsNullOrEmpty(conf.Password))
                    {
                        visitorIdentifier = false;
                    }
                }
                else
                {
                    visitorIdentifier = false;
                }
                conf.Dispose();
                
            }

 
            
            // The folder scan and the queuing of child tasks run on a pool thread in
            // CollectComparator, so Start returns straight away.
            State = TaskState.GettingLink;
            RateReg();         
            ThreadPool.QueueUserWorkItem(CollectComparator, _ContextIdentifier);
        }

        /// <summary>
        /// Refreshes the whole source tree before files are listed. It pushes the root, starts up
        /// to 8 refreshes, then polls every 300 ms until the stack is empty and no refresh is still
        /// running. Example: the root starts one refresh (counter 1, stack 0); when it finishes it
        /// pushes two children, drops to 0 and starts both, so the loop keeps waiting on the
        /// counter even while the stack is empty.
        /// </summary>
        private void ComputeComparator(AccountTokenList setup)
        {
            Stack<AccountTokenList> cafe = new Stack<AccountTokenList>();
            cafe.Push(setup);
            _PrinterIdentifier = 0;
            CancelComparator(cafe);
            int count = cafe.Count;
            while (count > 0 || _PrinterIdentifier > 0)
            {
                lock (cafe)
                {
                    count = cafe.Count;
                }
                // Cancel only ends the wait; refreshes already running finish on their own and
                // check State themselves.
                if (State == CloudClient.TaskState.Cancelled)
                {
                    return;
                }
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// The counter goes up before the work is queued, so ComputeComparator cannot see zero
        /// in-flight work and stop waiting too early.
        /// </summary>
        private void ReadComparator(AccountTokenList task, Stack<AccountTokenList> cont)
        {
            Interlocked.Increment(ref _PrinterIdentifier);
            ThreadPool.QueueUserWorkItem(
                delegate
                {
                    bool success = false;
                    // Up to "MaxRetries" attempts (6 by default). After each failed attempt n it
                    // waits 3^n × 300 ms: 900 ms, then 2700 ms, then 8100 ms and so on.
                    int retries = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("MaxRetries", 6);
                    int count = 1;
                    while (!success)
                    {
                        if (count > retries)
                        {
                            break;
                        }
                        SetReg(RuleListenerFilter.MoveTest().InterruptTest("CALCULATING") + " - " + task.Name);
                        RateReg();
                        if (!(success = task.Refresh()))
                        {
                            Thread.Sleep((int)Math.Pow(3, count) * 300);
                        }
                        count++;
                    }
                    // A folder whose refreshes all fail pushes no children, so its subtree is not
                    // scanned any further.
                    if (success)
                    {
                        // On cancel the worker leaves without pushing children or starting more
                        // work, so the stack drains and the wait loop ends.
                        if (State == TaskState.Cancelled)
                        {
                            Interlocked.Decrement(ref _PrinterIdentifier);
                            return;
                        }
                        else
                        {
                            lock (cont)
                            {
                                foreach (AccountTokenList cr in task.DestroyMap())
                                {
                                    cont.Push(cr);
                                }
                            }
                        }
                    }
                    // Every exit path lowers the counter; the worker then calls CancelComparator
                    // again to use the slot it just freed on queued folders.
                    Interlocked.Decrement(ref _PrinterIdentifier);
                    CancelComparator(cont);
                });
        }

        /// <summary>
        /// Pops folders while fewer than 8 refreshes are running. A folder for which PatchMap is
        /// true gets an async refresh; other folders have their known children pushed at once, and
        /// the loop goes on without waiting.
        /// </summary>
        private void CancelComparator(Stack<AccountTokenList> i)
        {
            lock (i)
            {
                while (_PrinterIdentifier < 8)
                {
                    if (i.Count <= 0)
                    {
                        break;
                    }
                    AccountTokenList held = i.Pop();
                    if (held != null)
                    {
                        if (held.PatchMap())
                        {
                            ReadComparator(held, i);
                            continue;
                        }
                        else
                        {
                            foreach (AccountTokenList folder in held.DestroyMap())
                            {
                                // Locking the stack again here is allowed because C# monitors are
                                // reentrant on the same thread.
                                lock (i)
                                {
                                    i.Push(folder);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans the tree, then builds subtasks; _AttrIdentifier is reset first so that empty
        /// folders from an earlier run are not created again.
        /// </summary>
        private void RunComparator(string asset, AccountTokenList selection, List<ClientIdentifier> field)
        {
            try
            {
                _AttrIdentifier = new List<string>();
                ComputeComparator(selection);
                SetReg("");
                RateReg();
                if (State == CloudClient.TaskState.Cancelled)
                {
                    return;
                }
                WriteComparator(asset, selection, field);
            }
            catch (Exception ex)
            {
                SetReg(ex.ToString());
                State = CloudClient.TaskState.Error;
            }
        }

        /// <summary>
        /// Walks one source folder and its subfolders depth first, adding a child file task for
        /// each file to c and growing Size by each file's size. Example: v "/dst" and folder "docs"
        /// give the target "/dst/docs".
        /// </summary>
        private void WriteComparator(string v, AccountTokenList attr, List<ClientIdentifier> c)
        {

            try
            {
                if (State == CloudClient.TaskState.Cancelled)
                {
                    return;
                }
                string destination = v + '/' + attr.Name;
                // Looks for a destination folder that already exists. If it is null, child tasks
                // get the path string instead, and the subfolders below it are built from that
                // string too.
                AccountTokenList folder = CalcReg().PushAuthentication(destination);
                // A false result from PopMap on the source folder sets the whole task to Error.
                if (!attr.PopMap())
                {
                    State = CloudClient.TaskState.Error;
                    RateReg();
                    return;
                }
                bool hasItemsInFolder = false;
                List<MapperCode> localFiles;
                // The file list is copied under its lock so that the loop is not affected by
                // changes made by other threads.
                lock (attr.Files)
                {
                    localFiles = new List<MapperCode>(attr.Files); 
                }

                // Upload local files
                foreach (MapperCode file in localFiles)
                {
                    hasItemsInFolder = true;
                    if (State == CloudClient.TaskState.Cancelled)
                    {
                        return;
                    }
                    if (State == CloudClient.TaskState.Error)
                    {
                        return;
                    }
                    ClientIdentifier info;
                    if (folder != null)
                    {
                        info = new ClientIdentifier(file, folder, _MappingIdentifier, CalcReg(), this, composerIdentifier,
                            visitorIdentifier, configurationIdentifier, eventIdentifier, null, m_ConsumerIdentifier);
                    }
                    else
                    {
                        info = new ClientIdentifier(file, null, _MappingIdentifier, CalcReg(), this, composerIdentifier,
                           visitorIdentifier, configurationIdentifier, eventIdentifier, destination, m_ConsumerIdentifier);
                    }
                    // ExcludeComparator is hooked to each child file task so that the handlers in
                    // m_RulesIdentifier get called for it.
                    info.MapReg(ExcludeComparator);
                    c.Add(info);
                    Size += info.Size;
                }
                RateReg();

                List<AccountTokenList> localSubfolders;
                lock (attr.DestroyMap())
                {
                    localSubfolders = new List<AccountTokenList>(attr.DestroyMap());
                }

                // Upload subfolders recursively
                if (localSubfolders.Count > 0)
                {
                    foreach (AccountTokenList folderc in localSubfolders)
                    {
                        hasItemsInFolder = true;
                        if (State == CloudClient.TaskState.Cancelled)
                        {
                            return;
                        }
                        if (State == CloudClient.TaskState.Error)
                        {
                            return;
                        }
                        if (folder != null)
                        {
                            // If the remote folder exists, its own path becomes the parent for the
                            // subfolders; if not, the path built here is used.
                            WriteComparator(folder.OrderBatchCreator(), folderc, c);
                        }
                        else
                        {
                            WriteComparator(destination, folderc, c);
                        }

                    }
                }
                else
                {
                    if(folder!=null){
                        // The existing destination folder is refreshed only when the source folder
                        // has no subfolders.
                        folder.Refresh();
                    }
                }
                // A folder with no files and no subfolders would get no child task that creates
                // it, so its path is kept for CheckComparator.
                if (!hasItemsInFolder)
                {
                    _AttrIdentifier.Add(destination);
                }
            }
            catch (Exception ex)
            {
                SetReg(ex.ToString());
                State = CloudClient.TaskState.Error;
            }
        }

        private void CheckComparator()
        {
            bool success = false;
            // Allows "Retries" + 1 attempts (7 by default). count goes up before the wait, so the
            // first failure waits 3^2 × 300 = 2700 ms and the next 8100 ms; 333 ms is added after
            // every attempt, even a successful one.
            int retries = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("Retries", 6) + 1;
            int count = 1;
            foreach (string s in _AttrIdentifier)
            {
                count = 1;
                success = false;
                while (!success)
                {
                    if (count > retries)
                        break;
                    if (State == CloudClient.TaskState.Cancelled)
                    {
                        return;
                    }
                    if (State == CloudClient.TaskState.Error)
                    {
                        return;
                    }
                    SetReg(RuleListenerFilter.MoveTest().ViewTest("CREATINGFOLDER", s));
                    RateReg();
                    // Paths ending in ".cl2" are always created with the plain call, even when
                    // encrypted folder names are on.
                    if (eventIdentifier && !string.IsNullOrEmpty(m_ConsumerIdentifier) && !s.EndsWith(".cl2"))
                    {
                        success = CalcReg().CallAuthentication(s, m_ConsumerIdentifier) != null;
                    }
                    else
                    {
                        success = CalcReg().PrintAuthentication(s) != null;
                    }
                    count++;

                    if (!success && count <= retries)
                    {
                        Thread.Sleep((int)Math.Pow(3, count) * 300);
                    }
                    Thread.Sleep(333);
                }
            }
        }

        private void ExcludeComparator(InitializerBaseExpression def)
        {
            // Passes the child's ForgotComparator value, with null and true, to every handler in
            // m_RulesIdentifier; when no handler is added nothing is called.
            ClientIdentifier file = (def as ClientIdentifier);
            if (m_RulesIdentifier != null)
            {
                m_RulesIdentifier(file.ForgotComparator(), null, true);
            }
        }

        /// <summary>
        /// Pool thread body started by Start; the state argument is not read here.
        /// </summary>
        private void CollectComparator(object task)
        {
            // A restored task has no source folder object, so it is looked up by the saved Source
            // path in the source account.
            if (m_QueueIdentifier == null)
            {
                m_QueueIdentifier = _ContainerIdentifier.PushAuthentication(Source);
            }

            if (m_QueueIdentifier == null)
            {
                State = CloudClient.TaskState.Error;
                return;
            }

            if (_ContextIdentifier == null)
            {
                // If the destination folder is not found, PrintAuthentication is called with the
                // path, the same call CheckComparator makes under its creating-folder status.
                _ContextIdentifier = CalcReg().PushAuthentication(Destination);
                if (_ContextIdentifier == null)
                {
                    _ContextIdentifier = CalcReg().PrintAuthentication(Destination);
                }
            }

            if (_MappingIdentifier == null)
            {
                _MappingIdentifier = new IssuerObserverSchema(_ContextIdentifier,new List<PrototypeCode>(){m_QueueIdentifier},ConflictOptions.NotSelected);
            }

            if (_ContextIdentifier == null)
            {
                State = CloudClient.TaskState.Error;
                return;
            }
            if (State != CloudClient.TaskState.Cancelled)
            {
                if (State == CloudClient.TaskState.Error)
                {
                    return;
                }
                else
                {
                    List<ClientIdentifier> files = new List<ClientIdentifier>();
                    SetReg(RuleListenerFilter.MoveTest().InterruptTest("CALCULATING"));
                    RateReg();
                    // Size is set back to 0 because WriteComparator adds up the sizes of the files
                    // it actually finds.
                    Size = 0;

                    RunComparator(_ContextIdentifier.OrderBatchCreator(), m_QueueIdentifier, files);
                    if (State != CloudClient.TaskState.Cancelled)
                    {
                        if (State == CloudClient.TaskState.Error)
                        {
                            return;
                        }
                        // Empty folders are created before the file tasks are registered, and the
                        // subtask list is cleared first so that each file is added to it once,
                        // with this task as parent.
                        CheckComparator();
                        SetReg("");
                        RateReg();
                        InsertReg(new List<InitializerBaseExpression>());
                        foreach (ClientIdentifier file in files)
                        {
                            PredicateCandidateProperty.PublishConfig().Tasks.LoginComparator(file, this);
                        }
                        State = CloudClient.TaskState.Running;
                        RateReg();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when there are no subtasks or when any subtask returns true; it is false
        /// only if every subtask returns false.
        /// </summary>
        public override bool ManageBatchProxy()
        {
            if (CloneReg() == null || CloneReg().Count == 0)
            {
                return true;
            }
            lock (CloneReg())
            {
                foreach (InitializerBaseExpression cl in CloneReg())
                {
                    if (cl.ManageBatchProxy())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool ResolveBatchProxy()
        {
            return false;
        }

        /// <summary>
        /// Calling DeleteBatchProxy restarts the whole task, with the dialog and the full rescan.
        /// </summary>
        public override void DeleteBatchProxy()
        {
            Start();
        }

        /// <summary>
        /// True only while the task is Running, which is the state Stop requires.
        /// </summary>
        public override bool ChangeBatchProxy()
        {
            if (State != CloudClient.TaskState.Running)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only while the task is Paused, which is the state Resume requires.
        /// </summary>
        public override bool PopBatchProxy()
        {
            if (State == CloudClient.TaskState.Paused)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stops only the children that are running; this task's own State is not changed here.
        /// </summary>
        public override void Stop()
        {
            _ExceptionIdentifier = true;
            if (ChangeBatchProxy())
            {
                lock (CloneReg())
                {
                    foreach (InitializerBaseExpression ft in CloneReg())
                    {
                        if (ft.ChangeBatchProxy())
                        {
                            ft.Stop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resumes only when this task is Paused, and then only the children that are paused
        /// themselves.
        /// </summary>
        public override void Resume()
        {
            _ExceptionIdentifier = false;
            if (PopBatchProxy())
            {
                lock (CloneReg())
                {
                    foreach (InitializerBaseExpression ft in CloneReg())
                    {
                        if (ft.PopBatchProxy())
                        {
                            ft.Resume();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one property element per value; the account and provider for each side share an
        /// element, which still matches the constructor's first-match queries.
        /// </summary>
        public override void Save(XmlElement tasks)
        {
            XmlDocument doc = tasks.OwnerDocument;
            XmlElement task = doc.CreateElement("Task");
            XmlAttribute taskType = doc.CreateAttribute("type");
            taskType.Value = "TransferFolder";
            task.Attributes.Append(taskType);
            XmlElement prop = doc.CreateElement("property");
            XmlAttribute stateProp = doc.CreateAttribute("State");
            stateProp.Value = this.State.ToString();
            prop.Attributes.Append(stateProp);
            task.AppendChild(prop);
            prop = doc.CreateElement("property");
            XmlAttribute destProp = doc.CreateAttribute("Destination");
            destProp.Value = Destination;
            prop.Attributes.Append(destProp);
            task.AppendChild(prop);
            prop = doc.CreateElement("property");
            XmlAttribute nameProp = doc.CreateAttribute("Source");
            nameProp.Value = Source;
            prop.Attributes.Append(nameProp);
            task.AppendChild(prop);
            prop = doc.CreateElement("property");
            XmlAttribute sizeProp = doc.CreateAttribute("Size");
            sizeProp.Value = Size.ToString();
            prop.Attributes.Append(sizeProp);
            task.AppendChild(prop);
            prop = doc.CreateElement("property");
            XmlAttribute detinationAccount = doc.CreateAttribute("DestAccount");
            // The destination account comes from CalcReg and the source account from
            // _ContainerIdentifier, the pairs the XmlNode constructor passes to OrderConfig.
            detinationAccount.Value = this.CalcReg().Account.Name;
            prop.Attributes.Append(detinationAccount);
            XmlAttribute detinationProvider = doc.CreateAttribute("DestProvider");
            detinationProvider.Value = this.CalcReg().Account.Provider;
            prop.Attributes.Append(detinationProvider);
            task.AppendChild(prop);
            prop = doc.CreateElement("property");
            XmlAttribute sourceAccount = doc.CreateAttribute("SourceAccount");
            sourceAccount.Value = _ContainerIdentifier.Account.Name;
            prop.Attributes.Append(sourceAccount);
            XmlAttribute sourceProvider = doc.CreateAttribute("SourceProvider");
            sourceProvider.Value = _ContainerIdentifier.Account.Provider;
            prop.Attributes.Append(sourceProvider);
            task.AppendChild(prop);
            XmlElement subtasks = doc.CreateElement("Subtasks");
            // Each child writes its own element under Subtasks, which the XmlNode constructor
            // loads back through ClientIdentifier.
            if (CloneReg() != null)
            {
                lock (CloneReg())
                {
                    foreach (InitializerBaseExpression task2 in CloneReg())
                    {
                        task2.Save(subtasks);
                    }
                }
            }
            task.AppendChild(subtasks);
            tasks.AppendChild(task);
        }

        /// <summary>
        /// Image from the destination provider, or null when there is no destination object.
        /// </summary>
        public override Image DisableBatchProxy()
        {
            if (CalcReg() != null)
            {
                return CalcReg().Provider.PublishMap();
            }
            return null;
        }

        /// <summary>
        /// Image from the source provider, or null when there is no source object.
        /// </summary>
        public override Image IncludeBatchProxy()
        {
            if (_ContainerIdentifier != null)
            {
                return _ContainerIdentifier.Provider.PublishMap();
            }
            return null;
        }

        /// <summary>
        /// Display name of the destination account; empty string when there is no destination
        /// object.
        /// </summary>
        public override string CustomizeBatchProxy()
        {
            if (CalcReg() != null)
            {
                return CalcReg().Account.DisplayName;
            }
            return "";
        }

        /// <summary>
        /// Display name of the source account; null, not empty, when there is no source object.
        /// </summary>
        public override string NewBatchProxy()
        {
            if (_ContainerIdentifier != null)
            {
                return _ContainerIdentifier.Account.DisplayName;
            }
            return null;
        }

        /// <summary>
        /// Works from the bottom up: the subfolders are handled before this folder, and the folder
        /// goes to ViewGetter only when DefineMap is true. The child list is copied so that changes
        /// to it during the recursion do not break the loop, and any error from ViewGetter is
        /// ignored.
        /// </summary>
        private void RemoveComparator(AccountTokenList info)
        {
            info.PopMap();
            foreach (AccountTokenList subfolder in new List<AccountTokenList>(info.DestroyMap()))
            {
                RemoveComparator(subfolder);
            }
            if (info.DefineMap())
            {
                try
                {
                    CountComparator().ViewGetter(info);                    
                }
                catch { }
            }

        }

        /// <summary>
        /// Runs only when the updatelast3 flag was set and the task was not cancelled or stopped.
        /// It polls PostConfig on the source account once a second, gives up after 15 polls (about
        /// 15 seconds), and then runs RemoveComparator on the source tree; all exceptions are
        /// swallowed.
        /// </summary>
        public void ResolveComparator()
        {
            if (composerIdentifier && _ExceptionIdentifier == false)
            {
                try
                {
                    int iterations = 15;
                    while (PredicateCandidateProperty.PublishConfig().PostConfig(this.CountComparator()) > 0)
                    {
                        Thread.Sleep(1000);
                        iterations -= 1;
                        if (iterations <= 0)
                            break;
                    }
                    RemoveComparator(m_QueueIdentifier);
                }
                catch { }
            }
        }
    }
}
