/*
 * Runs a single file upload task. The task is built either from explicit arguments or from a saved
 * "Task" XML element. Start may ask for an encryption password and then queues CloneBatchProxy on
 * the thread pool; that worker resolves or creates the destination folder, applies the conflict
 * choice, opens the source (wrapped in EncryptingStream when encrypting) and passes it to
 * CompareBatchCreator. The handle it returns reports progress to PrepareIndexer and completion to
 * AddBatchProxy and StartBatchProxy. The State property is the shared value that Cancel, Stop,
 * Resume, QueryIndexer and the query methods read and move, and Save writes the attributes the XML
 * constructor reads back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using CloudClient;
using Renci.Common;
using Renci.Instances;
using Renci.Writers;
using System.Xml;
using AirExplorer.Dictionaries;
using AirExplorer.Lists;
using AirExplorer.Roles;
using AirExplorer.Properties;
using System.Windows.Forms;
using AirExplorer.Items;
using AirExplorer.Listeners;
using AirExplorer.Filter;

namespace AirExplorer.Expressions
{
    /// <summary>
    /// Work for one task runs on several threads: Start runs on its caller, CloneBatchProxy on a
    /// thread-pool thread, and progress and completion arrive through callbacks attached to the
    /// upload handle.
    /// </summary>
    class SetterBaseExpression : InitializerBaseExpression
    {
        /// <summary>
        /// Upload handle returned by CompareBatchCreator. It is null before the upload is set up
        /// and is set back to null at the end of StartBatchProxy; Cancel and Stop abort through it
        /// while it exists.
        /// </summary>
        protected ProcessErrorDic _ParserIdentifier;
        /// <summary>
        /// Set by Start and after each accepted progress update. PrepareIndexer uses it for its 300
        /// ms throttle and UpdateBatchProxy for its stall check; DateTime.MinValue (never started)
        /// makes the stall check skip the task.
        /// </summary>
        private DateTime lastActivityUtc;
        /// <summary>
        /// Set by Cancel when a handle already exists while the task is still getting its link.
        /// CloneBatchProxy then does not open the stream, and QueryIndexer reports Cancelled
        /// instead of Error.
        /// </summary>
        protected bool m_GetterIdentifier = false;
        /// <summary>
        /// Destination folder; when null, CloneBatchProxy finds or creates it from the Destination
        /// text.
        /// </summary>
        protected AccountTokenList _AuthenticationIdentifier;
        /// <summary>
        /// Conflict resolver that CloneBatchProxy asks, through TestParser, how to treat an
        /// existing file with the same name.
        /// </summary>
        protected AdvisorDatabase invocationIdentifier;
        /// <summary>
        /// Always false for tasks rebuilt from XML, so reloading a saved task never deletes its
        /// source file.
        /// </summary>
        bool deleteSourceAfterUpload;
        /// <summary>
        /// Encrypt-content flag. It only takes effect together with a non-empty password in
        /// comparatorIdentifier, and Start clears it when the password dialog yields no password.
        /// </summary>
        protected bool readerIdentifier = false;
        protected bool _ConfigIdentifier;
        protected bool regIdentifier;
        /// <summary>
        /// Encryption password: the constructor argument first, else the account's saved password,
        /// else the one entered in Start's dialog.
        /// </summary>
        protected string comparatorIdentifier = null;
        /// <summary>
        /// Shared by every task rebuilt from XML without a resolver, keyed by Destination, so
        /// restored tasks that target the same folder reuse one AdvisorDatabase.
        /// </summary>
        private static Dictionary<string, AdvisorDatabase> conflictDatabases = new Dictionary<string, AdvisorDatabase>();
        /// <summary>
        /// Remote file name, computed at the start of CloneBatchProxy from the source name and the
        /// encryption settings.
        /// </summary>
        protected string m_IndexerIdentifier;
        /// <summary>
        /// Source stream, possibly encrypting. StartBatchProxy and QueryIndexer close it.
        /// </summary>
        protected Stream m_StubIdentifier;
        protected DateTime m_FilterIdentifier;
        protected DateTime exporterIdentifier;
        /// <summary>
        /// State text taken from the upload handle. It is saved as the TaskState attribute and
        /// passed back into CompareBatchCreator; success and DeleteBatchProxy clear it.
        /// </summary>
        protected string _ValIdentifier;


        public bool RestartIndexer()
        {
            return this.readerIdentifier;
        }
        /// <summary>
        /// Can return null until CloneBatchProxy has resolved the folder; StartBatchProxy calls
        /// Refresh on it after a successful upload.
        /// </summary>
        public AccountTokenList LogoutIndexer()
        {
            return this._AuthenticationIdentifier;
        }

        public SetterBaseExpression(AccountTokenList folder, string sourcePath, AdvisorDatabase conflicts, DefinitionTokenizer connection, InitializerBaseExpression parent, bool deleteSource,
            bool encrypt, bool encryptFileNames, bool encryptFolderNames, string destinationPath, string password)
            : base(connection, parent)
        {
            this.invocationIdentifier = conflicts;
            this.Operation = TaskOperation.Upload;
            this.State = TaskState.Queued;
            this.deleteSourceAfterUpload = deleteSource;
            // The destination text comes from the folder object when one is given, otherwise from
            // destinationPath; with neither, Destination keeps whatever the base constructor left
            // there.
            if (folder != null)
            {
                this.Destination = folder.OrderBatchCreator();
            }
            else if (!string.IsNullOrEmpty(destinationPath))
            {
                this.Destination = destinationPath;
            }
            this.Source = sourcePath;
            this._AuthenticationIdentifier = folder;
            this.readerIdentifier = encrypt;
            this._ConfigIdentifier = encryptFileNames;
            this.regIdentifier = encryptFolderNames;
            if (!string.IsNullOrEmpty(password))
            {
                this.comparatorIdentifier = password;
            }
            else if ((connection != null) && (connection.Account != null))
            {
                this.comparatorIdentifier = connection.Account.Password;
            }
            this._ValIdentifier = "";
            // When the source does not exist yet, Size keeps its default until CloneBatchProxy
            // replaces it with the opened stream's length.
            if (File.Exists(sourcePath))
            {
                FileInfo info = new FileInfo(sourcePath);
                this.Size = info.Length;
                this.m_FilterIdentifier = FileInfoExtensions.ValidateStub(info);
                this.exporterIdentifier = FileInfoExtensions.CustomizeStub(info);
                // Encrypted uploads are expected to be 96 bytes longer than the file;
                // CloneBatchProxy later replaces this estimate with the actual stream length.
                if (this.readerIdentifier)
                {
                    this.Size += 96L;
                }
            }
            this.RateReg();
        }

        public SetterBaseExpression(XmlNode taskNode, InitializerBaseExpression parent, AdvisorDatabase conflicts)
            : base(null, parent)
        {
            // State, Destination, Source, Account, Provider, Size, Ciphered and TaskState must all
            // be present: a missing one makes SelectSingleNode return null and the .Value access
            // throw. The two name-encryption attributes are optional and default to false.
            string stateText = taskNode.SelectSingleNode("property/@State").Value;
            string destination1 = taskNode.SelectSingleNode("property/@Destination").Value;
            string source = taskNode.SelectSingleNode("property/@Source").Value;
            string name = taskNode.SelectSingleNode("property/@Account").Value;
            string provider = taskNode.SelectSingleNode("property/@Provider").Value;
            string sizeText = taskNode.SelectSingleNode("property/@Size").Value;
            string cipheredText = taskNode.SelectSingleNode("property/@Ciphered").Value;
            XmlNode node = taskNode.SelectSingleNode("property/@EncryptFileNames");
            if (node != null)
            {
                this._ConfigIdentifier = bool.Parse(node.Value);
            }
            else
            {
                this._ConfigIdentifier = false;
            }
            XmlNode node2 = taskNode.SelectSingleNode("property/@EncryptFolderNames");
            if (node2 != null)
            {
                this.regIdentifier = bool.Parse(node2.Value);
            }
            else
            {
                this.regIdentifier = false;
            }
            this._ValIdentifier = taskNode.SelectSingleNode("property/@TaskState").Value;
            // The saved destination text is passed through CompareStub with the provider before it
            // is used.
            destination1 = FacadeIdentifier.CompareStub(provider, destination1);
            // The account is looked up by provider and account name, as written together in one
            // property element by Save.
            this.ReflectReg(PredicateCandidateProperty.PublishConfig().OrderConfig(provider, name));
            // Parsing ignores case; text that names no TaskState member throws ArgumentException.
            this.State = (TaskState)Enum.Parse(typeof(TaskState), stateText, true);
            // A task caught mid-link, mid-transfer or with no state at save time cannot continue
            // that step, so it goes back to the queue.
            if ((this.State == TaskState.GettingLink) || (this.State == TaskState.None) || (this.State == TaskState.Running) || (this.State == TaskState.Completing))
            {
                this.State = TaskState.Queued;
            }
            this.Operation = TaskOperation.Upload;
            this.Destination = destination1;
            this.Source = source;
            this.Size = long.Parse(sizeText);
            this.readerIdentifier = bool.Parse(cipheredText);
            this.invocationIdentifier = conflicts;
            // Without a resolver from the caller, tasks share one per destination through the
            // static dictionary, creating it on first use.
            if (conflicts == null)
            {
                if (conflictDatabases.ContainsKey(this.Destination))
                {
                    this.invocationIdentifier = conflictDatabases[this.Destination];
                }
                else
                {
                    this.invocationIdentifier = new AdvisorDatabase(this.Destination);
                    conflictDatabases[this.Destination] = this.invocationIdentifier;
                }
            }
            this.invocationIdentifier.ChangeParser(this.Source);
            // When the file still exists, its current length and timestamps replace the saved
            // Size; when it is missing, the saved Size remains.
            if (File.Exists(this.Source))
            {
                FileInfo info = new FileInfo(this.Source);
                this.Size = info.Length;
                this.m_FilterIdentifier = info.CreationTime;
                this.exporterIdentifier = info.LastWriteTime;
                if (this.readerIdentifier)
                {
                    this.Size += 96L;
                }
            }
            this.deleteSourceAfterUpload = false;
            // A finished task is restored with full progress, and PrintReg is given the whole
            // size.
            if (this.State == TaskState.Completed)
            {
                this.Progress = 100;
                this.PrintReg(this.Size);
            }
            this.RateReg();
        }

        /// <summary>
        /// Retries grows on every start, including restarts through DeleteBatchProxy.
        /// </summary>
        public override void Start()
        {
            this.lastActivityUtc = DateTime.UtcNow;
            this.Retries++;
            this.State = TaskState.GettingLink;
            // Encryption was requested but there is no password. When the paramsTokenizer setting
            // is on, the task is cancelled with a message; otherwise a dialog asks for the
            // password and name options.
            if (this.readerIdentifier && ((this.comparatorIdentifier == null) || (this.comparatorIdentifier.Length == 0)))
            {
                if (StrategyCandidateProperty.AddAuthentication().paramsTokenizer)
                {
                    ContainerStrategy.ShowMessage("Encryption password not specified, the file can not be encrypted. Please save the encryption password in the account with the user interface or include the encryption password in the command line", "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    this.State = TaskState.Cancelled;
                }
                else
                {
                    FormEncryptionSettings database = new FormEncryptionSettings(this.CalcReg().Account.Password, this._ConfigIdentifier, this.regIdentifier, this.CalcReg().Account.PushMock(), false);
                    if (database.ShowDialog() == DialogResult.OK)
                    {
                        this.CalcReg().Account.Password = database.Password;
                        this.CalcReg().Account.PrepareMock(database.GetSavePassword());
                        this._ConfigIdentifier = database.EncryptFileNames;
                        this.regIdentifier = database.EncryptFolderNames;
                        this.comparatorIdentifier = database.Password;
                        // Confirming the dialog with an empty password, or closing it any other
                        // way, turns encryption off, so the upload goes ahead unencrypted rather
                        // than being cancelled.
                        if ((string.IsNullOrEmpty(database.Password)))
                        {
                            this.readerIdentifier = false;
                        }
                    }
                    else
                    {
                        this.readerIdentifier = false;
                    }
                    database.Dispose();
                }
            }
            this.RateReg();
            // The worker is queued even after cancellation above; CloneBatchProxy returns at once
            // when State is Cancelled.
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.CloneBatchProxy), this._AuthenticationIdentifier);
        }

        protected virtual void CloneBatchProxy(object state)
        {
            try
            {
                if (this.State == TaskState.Cancelled)
                {
                    return;
                }
                this.m_IndexerIdentifier = Path.GetFileName(this.Source);
                // Example: "report.pdf" becomes "report.pdf.cloudencoded" without name encryption.
                // With name encryption, the name plus "-vrfy-" is encrypted with the password,
                // each '+' and '/' in the result becomes '_' and '-' ('/' cannot appear in a file
                // name), and ".cloudencoded2" is appended.
                if (this.readerIdentifier && !string.IsNullOrEmpty(this.comparatorIdentifier))
                {
                    if (!this._ConfigIdentifier)
                    {
                        this.m_IndexerIdentifier = this.m_IndexerIdentifier + ".cloudencoded";
                    }
                    else
                    {
                        this.m_IndexerIdentifier = StringEncryption.Encrypt(this.m_IndexerIdentifier + "-vrfy-", this.comparatorIdentifier).Replace("+", "_").Replace("/", "-") + ".cloudencoded2";
                    }
                }
                if (this._AuthenticationIdentifier == null)
                {
                    if (this.Destination != null)
                    {
                        // The lock on the shared account object serializes the look-up-then-create
                        // pair among tasks on that account, so two of them cannot both miss the
                        // folder and both create it.
                        lock (this.CalcReg())
                        {
                            // With folder-name encryption, the password-taking pair of calls is
                            // used; in both branches the second call runs only when the first
                            // returns null.
                            if ((this.readerIdentifier && this.regIdentifier) && !string.IsNullOrEmpty(this.comparatorIdentifier))
                            {
                                this._AuthenticationIdentifier = this.CalcReg().AssetAuthentication(this.Destination, this.comparatorIdentifier);
                                if (this._AuthenticationIdentifier == null)
                                {
                                    this._AuthenticationIdentifier = this.CalcReg().CallAuthentication(this.Destination, this.comparatorIdentifier);
                                }
                            }
                            else
                            {
                                this._AuthenticationIdentifier = this.CalcReg().PushAuthentication(this.Destination);
                                if (this._AuthenticationIdentifier == null)
                                {
                                    this._AuthenticationIdentifier = this.CalcReg().PrintAuthentication(this.Destination);
                                }
                            }
                        }
                        // Without a resolver, one is built for this folder holding only this
                        // source with ConflictOptions.NotSelected; an existing one is handed the
                        // resolved folder.
                        if (this.invocationIdentifier == null)
                        {
                            this.invocationIdentifier = new AdvisorDatabase(this._AuthenticationIdentifier, new List<string> { this.Source }, ConflictOptions.NotSelected);
                        }
                        else
                        {
                            this.invocationIdentifier.MapParser(this._AuthenticationIdentifier);
                        }
                    }
                    else
                    {
                        this.QueryIndexer("Destination folder not found");
                        return;
                    }
                }
                if (this._AuthenticationIdentifier == null)
                {
                    this.QueryIndexer("Destination folder not found");
                }
                else
                {
                    // Cancel and Skip end the task as Cancelled, Rename picks a new remote name,
                    // and OnlyNewer compares timestamps below; other answers upload under the
                    // computed name.
                    ConflictOptions conflict = this.invocationIdentifier.TestParser(this.Source);
                    if ((conflict == ConflictOptions.Cancel) || (conflict == ConflictOptions.Skip))
                    {
                        this.State = TaskState.Cancelled;
                        this.RemoveConfig();
                        return;
                    }
                    if (conflict == ConflictOptions.Rename)
                    {
                        this.m_IndexerIdentifier = FacadeIdentifier.RemoveIndexer(this._AuthenticationIdentifier, this.m_IndexerIdentifier);
                    }
                    else if (conflict == ConflictOptions.OnlyNewer)
                    {
                        // A null result means no remote file of that name exists, and the upload
                        // proceeds.
                        MapperCode remoteFile = this._AuthenticationIdentifier.InitMap(this.m_IndexerIdentifier);
                        if (remoteFile != null)
                        {
                            // Both times drop their sub-second part (Ticks modulo 10,000,000) and
                            // are compared in local time; the upload happens only when the local
                            // file is strictly newer. Example: local 12:00:05.7 and remote
                            // 12:00:05.2 both become 12:00:05, so the file is skipped.
                            FileInfo custSource = new FileInfo(this.Source);
                            DateTime time = FileInfoExtensions.CustomizeStub(custSource);
                            time = time.AddTicks(-(FileInfoExtensions.CustomizeStub(custSource).Ticks % 0x989680L));
                            DateTime time2 = time.ToLocalTime();
                            time = remoteFile.WriteMock();
                            time = time.AddTicks(-(remoteFile.WriteMock().Ticks % 0x989680L));
                            if (time2 <= time.ToLocalTime())
                            {
                                this.State = TaskState.Cancelled;
                                this.RemoveConfig();
                                return;
                            }
                        }
                    }
                    // A Stop or Cancel that arrived while the folder and conflict were being
                    // resolved prevents the file from being opened.
                    if ((this.State != TaskState.Paused) && (this.State != TaskState.Cancelled) && !this.m_GetterIdentifier)
                    {
                        // FileShare.ReadWrite lets the file be opened while other processes still
                        // hold it open for writing.
                        FileStream source = new FileStream(this.Source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        this.m_StubIdentifier = this.readerIdentifier && !string.IsNullOrEmpty(this.comparatorIdentifier) ? new EncryptingStream(source, this.readerIdentifier, this.comparatorIdentifier) : (Stream)source;
                        // Size becomes the real stream length, which for an encrypted stream
                        // replaces the estimate made in the constructors.
                        this.Size = this.m_StubIdentifier.Length;
                        // The saved handle state text is passed back here; a null handle is
                        // reported as the folder-not-found error.
                        this._ParserIdentifier = this._AuthenticationIdentifier.CompareBatchCreator(this.m_StubIdentifier, this.m_IndexerIdentifier, this.Size, this.m_FilterIdentifier, this.exporterIdentifier, this._ValIdentifier);
                        if (this._ParserIdentifier != null)
                        {
                            this._ParserIdentifier.RegisterCallback(new System.ComponentModel.AsyncCompletedEventHandler(this.StartBatchProxy));
                            this._ParserIdentifier.CloneCallback(new System.ComponentModel.AsyncCompletedEventHandler(this.AddBatchProxy));
                            this._ParserIdentifier.UpdateCallback(new DecoratorObject(this.PrepareIndexer));
                            // After a successful start, a cancel that came in meanwhile is
                            // reported through QueryIndexer, which also closes the stream. A
                            // Completed or Error state already set by the callbacks is not
                            // overwritten with Running.
                            if (this._ParserIdentifier.SortBatchCreator())
                            {
                                if (this.State == TaskState.Cancelled)
                                {
                                    this.QueryIndexer("");
                                    return;
                                }
                                if ((this.State != TaskState.Completed) && (this.State != TaskState.Error))
                                {
                                    this.State = TaskState.Running;
                                    this.RateReg();
                                }
                            }
                            else
                            {
                                // The task's last message is shown when there is one; otherwise
                                // the localized "ERRORCONNECTING" text is used.
                                string message = string.IsNullOrEmpty(this.DisableReg()) ? RuleListenerFilter.MoveTest().InterruptTest("ERRORCONNECTING") : this.DisableReg();
                                this.QueryIndexer(message);
                                this.RemoveConfig();
                            }
                            return;
                        }
                        this.QueryIndexer("Destination folder not found");
                        this.RemoveConfig();
                    }
                }
            }
            catch (Exception exception)
            {
                this.QueryIndexer(exception.Message);
                this.RemoveConfig();
            }
        }

        /// <summary>
        /// Receives progress from the upload handle and records the time of the first report in
        /// _ListenerIdentifier.
        /// </summary>
        protected void PrepareIndexer(object task, CustomerSchema progress)
        {
            if (this._ListenerIdentifier == DateTime.MinValue)
            {
                this._ListenerIdentifier = DateTime.UtcNow;
            }
            // Updates are throttled to one per 300 ms, but a report of 100 always passes, so the
            // final value is never dropped.
            if ((DateTime.UtcNow - this.lastActivityUtc > new TimeSpan(0, 0, 0, 0, 300)) || (progress._MessageSchema == 100))
            {
                this.Progress = progress._MessageSchema;
                this.Size = progress.managerSchema;
                this.PrintReg(progress.m_DecoratorSchema);
                this._ErrorIdentifier = progress.writerSchema;
                this.RateReg();
                this.RevertConfig();
                this.lastActivityUtc = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Called when the transfer reaches its completing step, before StartBatchProxy reports the
        /// result.
        /// </summary>
        protected virtual void AddBatchProxy(object sender, AsyncCompletedEventArgs result)
        {
            this.State = TaskState.Completing;
            this.RateReg();
        }

        /// <summary>
        /// Completion callback, also called directly by UpdateBatchProxy with a made-up error. The
        /// stream is closed and the handle's state text kept before the result is examined, so
        /// every outcome releases the file.
        /// </summary>
        protected virtual void StartBatchProxy(object task, AsyncCompletedEventArgs e)
        {
            if (this.m_StubIdentifier != null)
            {
                this.m_StubIdentifier.Close();
            }
            this.m_StubIdentifier = null;
            if (this._ParserIdentifier != null)
            {
                this._ValIdentifier = this._ParserIdentifier.State;
            }
            this._ErrorIdentifier = 0L;
            this.expressionIdentifier.Clear();
            this.Speed = 0.0;
            if (!e.Cancelled)
            {
                if (e.Error == null)
                {
                    this._ParserIdentifier.PostBatchDescriptor(this);
                    this.Progress = 100;
                    // The folder's Refresh is called only when PrintCallback on the handle returns
                    // true.
                    if (this._ParserIdentifier.PrintCallback())
                    {
                        this.LogoutIndexer().Refresh();
                    }
                    this._ValIdentifier = "";
                    if (this.deleteSourceAfterUpload)
                    {
                        // Deletion happens only after success; failures are ignored, so the task
                        // still completes.
                        this.DeleteSourceFile();
                    }
                    this.State = TaskState.Completed;
                    this.RateReg();
                    // The account is passed the uploaded size once the task is marked Completed.
                    this.CalcReg().UpdateAuthentication(this.Size);
                }
                else
                {
                    this.QueryIndexer(e.Error.Message);
                }
                this.RemoveConfig();
            }
            else
            {
                // A cancellation caused by Stop leaves the task Paused, so Resume can queue it
                // again; any other cancellation ends as Cancelled.
                if (this.State != TaskState.Paused)
                {
                    this.State = TaskState.Cancelled;
                }
                this.RateReg();
            }
            // Cleared last because the success path above still calls methods on the handle.
            this._ParserIdentifier = null;
        }

        private void DeleteSourceFile()
        {
            try
            {
                File.Delete(this.Source);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Records a failure. Paused and Cancelled tasks keep their state and drop the message, and
        /// a cancel requested during link setup ends as Cancelled instead of Error.
        /// </summary>
        protected void QueryIndexer(string message)
        {
            // A message containing "413" sets Retries to the configured maximum plus two; for
            // example, with the default of 6 it becomes 8.
            if (message.Contains("413"))
            {
                this.Retries = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("Retries", 6) + 2;
            }
            if (((this.State == TaskState.Queued) || (this.State == TaskState.GettingLink)) && this.m_GetterIdentifier)
            {
                this.State = TaskState.Cancelled;
                this.RateReg();
            }
            else if ((this.State != TaskState.Paused) && (this.State != TaskState.Cancelled))
            {
                this.SetReg(message);
                this.State = TaskState.Error;
                this.RateReg();
            }
            // The stream is closed but the field keeps its reference; StartBatchProxy clears it
            // later if it runs.
            if (this.m_StubIdentifier != null)
            {
                this.m_StubIdentifier.Close();
            }
        }

        public override void Cancel()
        {
            // Tasks that have not started, have failed or are paused are cancelled outright.
            if (((this.State == TaskState.Queued) || (this.State == TaskState.Error)) || (this.State == TaskState.Paused))
            {
                this.State = TaskState.Cancelled;
            }
            if (this.State != TaskState.Completed)
            {
                // While the link is being obtained without a handle, cancelling is immediate. With
                // a handle, the flag stops the worker from opening the file, and the handle's
                // cancel reaches StartBatchProxy.
                if ((this.State == TaskState.GettingLink) || (this.State == TaskState.None))
                {
                    if (this._ParserIdentifier == null)
                    {
                        this.State = TaskState.Cancelled;
                        this.RateReg();
                    }
                    else
                    {
                        this.m_GetterIdentifier = true;
                        this._ParserIdentifier.Cancel();
                    }
                }
                else if (this.State == TaskState.Error)
                {
                    this.State = TaskState.Paused;
                }
                else if (((this.State == TaskState.Running) || (this.State == TaskState.Completing)) && (this._ParserIdentifier != null))
                {
                    this._ParserIdentifier.Cancel();
                }
                this.RateReg();
            }
        }

        public override bool ManageBatchProxy()
        {
            return (this.State != TaskState.Completed);
        }

        /// <summary>
        /// True once the task has left the link-fetching step or the empty state.
        /// </summary>
        public override bool ResolveBatchProxy()
        {
            return ((this.State != TaskState.None) && (this.State != TaskState.GettingLink));
        }

        /// <summary>
        /// Clears the saved handle state so the restart does not pass it back into
        /// CompareBatchCreator.
        /// </summary>
        public override void DeleteBatchProxy()
        {
            this._ValIdentifier = "";
            this.Start();
        }

        public override bool ChangeBatchProxy()
        {
            return ((((this.State == TaskState.None) || (this.State == TaskState.GettingLink)) || (this.State == TaskState.Queued)));
        }

        public override bool PopBatchProxy()
        {
            return ((this.State == TaskState.Paused) || (this.State == TaskState.Error));
        }

        /// <summary>
        /// Only tasks that are queued, getting their link or without a state can be stopped. Paused
        /// is set before the handle is cancelled, so StartBatchProxy keeps Paused instead of
        /// Cancelled.
        /// </summary>
        public override void Stop()
        {
            if (this.ChangeBatchProxy())
            {
                this.State = TaskState.Paused;
                this.RateReg();
                if (this._ParserIdentifier != null)
                {
                    this._ParserIdentifier.Cancel();
                }
            }
        }

        /// <summary>
        /// Only queues the task again; it does not call Start.
        /// </summary>
        public override void Resume()
        {
            if (this.PopBatchProxy())
            {
                this.State = TaskState.Queued;
                this.RateReg();
            }
        }

        /// <summary>
        /// Writes one "property" element per attribute, except Account and Provider, which share
        /// one. These are the attribute names the XML constructor reads, and CalcReg() must return
        /// an account here.
        /// </summary>
        public override void Save(XmlElement tasks)
        {
            XmlDocument ownerDocument = tasks.OwnerDocument;
            XmlElement newChild = ownerDocument.CreateElement("Task");
            XmlAttribute node = ownerDocument.CreateAttribute("type");
            node.Value = "Upload";
            newChild.Attributes.Append(node);
            XmlElement element = ownerDocument.CreateElement("property");
            node = ownerDocument.CreateAttribute("State");
            node.Value = this.State.ToString();
            element.Attributes.Append(node);
            newChild.AppendChild(element);
            element = ownerDocument.CreateElement("property");
            node = ownerDocument.CreateAttribute("Destination");
            node.Value = this.Destination;
            element.Attributes.Append(node);
            newChild.AppendChild(element);
            element = ownerDocument.CreateElement("property");
            node = ownerDocument.CreateAttribute("Source");
            node.Value = this.Source;
            element.Attributes.Append(node);
            newChild.AppendChild(element);
            element = ownerDocument.CreateElement("property");
            node = ownerDocument.CreateAttribute("Ciphered");
            node.Value = this.readerIdentifier.ToString();
            element.Attributes.Append(node);
            newChild.AppendChild(element);
            element = ownerDocument.CreateElement("property");
            node = ownerDocument.CreateAttribute("Size");
            node.Value = this.Size.ToString();
            element.Attributes.Append(node);
            newChild.AppendChild(element);
            element = ownerDocument.CreateElement("property");
            node = ownerDocument.CreateAttribute("TaskState");
            // A live handle's state text is preferred to the one stored at completion.
            node.Value = this._ParserIdentifier == null ? this._ValIdentifier : this._ParserIdentifier.State;
            element.Attributes.Append(node);
            newChild.AppendChild(element);
            element = ownerDocument.CreateElement("property");
            node = ownerDocument.CreateAttribute("EncryptFileNames");
            node.Value = this._ConfigIdentifier.ToString();
            element.Attributes.Append(node);
            newChild.AppendChild(element);
            element = ownerDocument.CreateElement("property");
            node = ownerDocument.CreateAttribute("EncryptFolderNames");
            node.Value = this.regIdentifier.ToString();
            element.Attributes.Append(node);
            newChild.AppendChild(element);
            element = ownerDocument.CreateElement("property");
            node = ownerDocument.CreateAttribute("Account");
            node.Value = this.CalcReg().Account.Name;
            element.Attributes.Append(node);
            node = ownerDocument.CreateAttribute("Provider");
            node.Value = this.CalcReg().Account.Provider;
            element.Attributes.Append(node);
            newChild.AppendChild(element);
            tasks.AppendChild(newChild);
        }

        /// <summary>
        /// Returns null when the task has no account.
        /// </summary>
        public override System.Drawing.Image DisableBatchProxy()
        {
            if (this.CalcReg() != null)
            {
                return this.CalcReg().Provider.PublishMap();
            }
            return null;
        }

        public override System.Drawing.Image IncludeBatchProxy()
        {
            return HelperAdvisor.VisitReader().VerifyReader(".MYCOMPUTER", ThumbSize.Small).ToBitmap();
        }

        public override string CustomizeBatchProxy()
        {
            if (this.CalcReg() != null)
            {
                return this.CalcReg().Account.DisplayName;
            }
            return "";
        }

        public override string NewBatchProxy()
        {
            return "Local";
        }

        /// <summary>
        /// Detects a task stuck getting its link: started, in GettingLink or None, and without
        /// activity for more than 0x13 (19) minutes. It then returns true, otherwise false.
        /// </summary>
        public override bool UpdateBatchProxy()
        {
            TimeSpan timeout = new TimeSpan(0, 0x13, 0);
            if (((this.lastActivityUtc != DateTime.MinValue) && ((DateTime.UtcNow - this.lastActivityUtc) > timeout)) && ((this.State == TaskState.GettingLink) || (this.State == TaskState.None)))
            {
                this.SetReg("Task dead timeout, progress: " + this.Progress.ToString() + ", state:" + FacadeIdentifier.DeleteIndexer(this.State) + ", last reception: " + this.lastActivityUtc.ToLocalTime().ToString());
                try
                {
                    // Retries is raised to at least the configured maximum (default 6), then the
                    // timeout is fed through StartBatchProxy as an error, so the task ends as
                    // Error with the timeout message.
                    int maxRetries = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("Retries", 6);
                    if (this.Retries < maxRetries)
                    {
                        this.Retries = maxRetries;
                    }
                    this.StartBatchProxy(this, new AsyncCompletedEventArgs(new Exception(this.DisableReg()), false, null));
                }
                catch
                {
                    // If that completion path throws, Retries is set two above the maximum and the
                    // task is marked Error directly.
                    this.Retries = StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("Retries", 6) + 2;
                    this.State = TaskState.Error;
                    this.RateReg();
                }
                return true;
            }
            return false;
        }
    }
}
