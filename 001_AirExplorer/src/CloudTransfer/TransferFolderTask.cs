/*
 * Copies a whole cloud folder tree from one account to another as a parent task that owns one file
 * job per source file. Start sets the state to Preparing and runs setup on a thread pool thread.
 * Setup resolves both folders and lists the source tree with up to eight parallel listing workers
 * that share a stack of pending folders. It then walks the listed tree recursively to build file
 * jobs and record empty folders. Empty folders are created at the destination, the file jobs are
 * registered as subtasks, and the state becomes Running. Cancel, Stop and Resume pass through to
 * the subtasks, and the task and its subtasks can be saved to XML and rebuilt from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using CloudClient.Model;
using RaZEqEhRIT0iR7DEtxl;
using MfuZtpXHUIWiphiSkgx;
using lE93NQXRplbOgkSJ4TD;
using CloudClient;
using GcgRXDXj2uIoSsE2RC6;
using jTTiHVXCFga5rIcAcOR;
using FolderCallbacks;
using k2en2jhoCOrqyur97iZ;
using WDMTw0OA5VWYbgItIoC;
using System.Xml;
using System.Drawing;
using SwNMQyhC107hQ86LnwJ;
using xR4LHMq2e85jRch5xvt;
using ksSnFrXfDL4xWYhKSq0;
using aHa56MXIc8CqbaYEptu;
using oaMp5OO5rnWtFsENyZK;
using System.Runtime.CompilerServices;
 
namespace CloudTransfer
{
        /// <summary>
        /// Parent task for a folder copy. Its own State moves through values such as Queued,
        /// Preparing, Running, Cancelled and Error, while FileUploadJob subtasks do the per-file
        /// work.
        /// </summary>
        class TransferFolderTask : CloudTask
        {
                /// <summary>
                /// Root of the source tree. It is null after loading from XML until the setup
                /// thread looks it up by the Source path.
                /// </summary>
                private ICloudFolder sourceFolder;
                /// <summary>
                /// Root of the destination. After loading from XML it is null until the setup
                /// thread finds it, or creates it, from the Destination path.
                /// </summary>
                private ICloudFolder destinationFolder;
                /// <summary>
                /// Raised for each finished file job, with that job's destination folder as the
                /// first argument.
                /// </summary>
                public event FolderCompletedHandler TaskUpdated;
                /// <summary>
                /// Handed to every file job this task creates. If it is null at setup, a Copy job
                /// for the source folder is created in its place.
                /// </summary>
                private TransferJob transferJob;
                private CloudAccount sourceAccount;
                /// <summary>
                /// Passed to each FileUploadJob. It is always false for a task rebuilt from XML.
                /// </summary>
                private bool searchDestination;

                /// <summary>
                /// Returns the account that holds the source folder, as resolved at construction or
                /// at XML load.
                /// </summary>
                public CloudAccount GetSourceDrive()
                {
                        return sourceAccount;
                }

                /// <summary>
                /// Builds a new transfer before any scanning happens. Size starts at the folder's
                /// own reported size and is recomputed from the files once the scan runs. The
                /// source account is looked up from the folder item through the host, not taken
                /// from _srcClient.
                /// </summary>
                public TransferFolderTask(CloudClient.Model.ICloudFolder source, CloudClient.Model.ICloudFolder destination, TransferJob conflictManager, CloudAccount _srcClient, bool _searchDest)
                        : base(_srcClient, null)
                {
                        transferJob = conflictManager;

                        State = TaskState.Queued;

                        Operation = TaskOperation.Transfer;

                        sourceFolder = source;
                        destinationFolder = destination;
                       
                        Source = source.FullPath;
                        Destination = destination.FullPath;

                        DestinationReport();

                        Size = source.Size;
                        searchDestination = _searchDest;
                        sourceAccount = AppHost.GetInstance().GetAccountForItem(sourceFolder);
                        
                }

                /// <summary>
                /// Rebuilds a saved task from the element that SaveTo writes. Every property
                /// attribute read here must exist, or the Value access on a null node throws. The
                /// folders stay unresolved and are looked up by path when the task starts.
                /// </summary>
                public TransferFolderTask(XmlNode node)
                        : base(null, null)
                {
                        //read the attributes
                         string state = node.SelectSingleNode("property/@State").Value;
                         string destination = node.SelectSingleNode("property/@Destination").Value;
                         string source = node.SelectSingleNode("property/@Source").Value;
                         string sourceAccountName = node.SelectSingleNode("property/@SourceAccount").Value;
                         string sourceAccountProvider = node.SelectSingleNode("property/@SourceProvider").Value;
                         string srcFolderSize = node.SelectSingleNode("property/@Size").Value;
                         string destAccountName = node.SelectSingleNode("property/@DestAccount").Value;
                         string destAccountProvider = node.SelectSingleNode("property/@DestProvider").Value;
                         // Paths are normalized per provider before the accounts are looked up,
                         // because the source and destination may use different providers.
                         destination = PathHelper.NormalizePath(destAccountProvider, destination);
                         source = PathHelper.NormalizePath(sourceAccountProvider, source);
                         SetDestinationAccount(AppHost.GetInstance().FindAccount(destAccountProvider, destAccountName));
                         // The saved State string is parsed case-insensitively after this, so any
                         // TaskState name in any case is accepted.
                         sourceAccount = AppHost.GetInstance().FindAccount(sourceAccountProvider, sourceAccountName);

                        //parse the state
                        State = (TaskState)Enum.Parse(typeof(TaskState), state, true);

                        //get the tasks
                        XmlNodeList xml_Tasks = node.SelectNodes("Subtasks/*");
                        // The subtask list is reset to empty first. Each saved child is rebuilt as
                        // a FileUploadJob with this task as its parent, and a child that fails to
                        // parse is skipped silently.
                        SubTasks(new List<CloudTask>());
                        List<CloudTask> loadedTasks = new List<CloudTask>();
                        foreach (XmlNode xml_Task in xml_Tasks)
                        {
                                //parse the task
                                try
                                {
                                        FileUploadJob task = new FileUploadJob(xml_Task, this);

                                        //add to queue
                                        loadedTasks.Add(task);
                                }
                                catch
                                {
                                }
                        }

                        // All rebuilt jobs join the host's task list in a single call.
                        AppHost.GetInstance().Tasks.AddTasks(loadedTasks);
                        // A task saved while Preparing or Running whose subtask list is empty here
                        // falls back to Queued, so it shows as not yet started.
                        if (this.State == TaskState.Preparing || this.State == TaskState.Running)
                        {
                                if (this.GetSubTasks().Count == 0)
                                        this.State = TaskState.Queued;
                        }

                        Operation = TaskOperation.Transfer;

                        Destination = destination;
                        Source = source;
                        // long.Parse throws on a missing or non-numeric value, which fails the
                        // whole load.
                        Size = long.Parse(srcFolderSize);
                        searchDestination = false;

                        // A completed task shows full progress and counts all of its bytes as
                        // transferred.
                        if (State == TaskState.Completed)
                        {
                                Progress = 100;
                                SetTransferredBytes(Size);
                        }

                        DestinationReport();
                }

                /// <summary>
                /// The task is marked cancelled before its subtasks are touched. The scan workers
                /// and BuildFileTasks poll State, so they stop too. Each subtask is then cancelled
                /// under the list lock.
                /// </summary>
                public override void Cancel()
                {
                        State = TaskState.Cancelled;

                        DestinationReport();

                        // If the subtask list does not exist yet, only the state changes.
                        if (GetSubTasks() == null)
                                return;

                        lock (GetSubTasks())
                        {
                                foreach (CloudTask task in GetSubTasks())
                                {
                                        task.Cancel();
                                }
                        }
                }

                /// <summary>
                /// Returns at once; the scan and job creation run in InitializeFileLoadThreadFunc
                /// on a pool thread. The destinationFolder passed as state is not read there,
                /// because that method uses the fields directly.
                /// </summary>
                public override void Start()
                {
                        State = TaskState.Preparing;
                        DestinationReport();
                        ThreadPool.QueueUserWorkItem(new WaitCallback(InitializeFileLoadThreadFunc), destinationFolder);
                }
                /// <summary>
                /// Number of listing workers that are queued or running. It is changed only through
                /// Interlocked and compared against the limit of 8 in ThreadsSpawner.
                /// </summary>
                int activeWorkers;

                /// <summary>
                /// Lists the whole tree below folder so the later recursion can read cached
                /// contents. It seeds the shared stack, starts workers, and polls every 300 ms
                /// until the stack is empty and no worker is active, or until the task is
                /// cancelled. Workers that are still running after a cancel finish their current
                /// listing, see the cancelled state and exit.
                /// </summary>
                private void ScanFolderTree(ICloudFolder folder)
                {
                        Stack<ICloudFolder> pending = new Stack<ICloudFolder>();

                        //add folder
                        pending.Push(folder);

                        // Reset for each scan; the wait loop below relies on it starting at zero.
                        activeWorkers = 0;

                        ThreadsSpawner(pending);
                        // If the root needed no listing and had no subfolders, the pending count
                        // and the worker count are both zero and the loop is skipped.
                        int nPendingCount = pending.Count;

                        while (nPendingCount > 0 || activeWorkers > 0)
                        {
                                lock (pending) //this has to be locked before accessing Count
                                {
                                        nPendingCount = pending.Count;
                                }

                                //If cancelled => terminate
                                if (State == TaskState.Cancelled)
                                        break;

                                //wait for threads to complete
                                Thread.Sleep(300);
                        }
                }

                /// <summary>
                /// Starts one listing worker for cloudFolder. The counter is raised before queuing
                /// so ScanFolderTree never sees zero workers while an item is off the stack but not
                /// yet listed.
                /// </summary>
                private void QueueFolderScan(ICloudFolder cloudFolder, Stack<ICloudFolder> pending)
                {
                        Interlocked.Increment(ref activeWorkers);

                        ThreadPool.QueueUserWorkItem(delegate(object x)
                        {
                                //we need to try this a few times (API sometimes fails)
                                bool bSuccess = false;
                                // Retry limit read from the MaxRetries setting, 6 by default, so a
                                // folder gets at most that many listing tries.
                                int maxRetries = AppConfig.GetInstance().Settings.GetInt("MaxRetries", 6);
                                int retryIndex = 1;

                                while (!bSuccess)
                                {
                                        if (retryIndex > maxRetries)
                                                break;

                                        //display it
                                        SetStatus(Localizer.GetInstance().GetString("CALCULATING") + " - " + cloudFolder.Name);
                                        DestinationReport();

                                        //get list
                                        bSuccess = cloudFolder.Refresh();
                                        // The wait is 3^retryIndex × 300 ms: 900 ms after the
                                        // first failure, 2,700 ms after the second, and up to
                                        // 218,700 ms after the sixth with the default limit. The
                                        // wait also happens after the last failed try.
                                        if (!bSuccess)
                                        {
                                                //wait a bit, we have to exponentially add wait time between retries
                                                Thread.Sleep((int)Math.Pow(3, retryIndex) * 300);
                                        }
                       
                                        retryIndex = retryIndex + 1;
                                }

                                //well process the result, we want to process even if after we retried maxRetries times
                                if (bSuccess)
                                {
                                        //terminate ?
                                        if (State == TaskState.Cancelled)
                                        {
                                                // A cancelled scan keeps the counter balanced and
                                                // skips both pushing subfolders and spawning new
                                                // workers.
                                                Interlocked.Decrement(ref activeWorkers);
                                                return;
                                        }

                                        //add all directories to pending
                                        foreach (ICloudFolder item in cloudFolder.SubDirectories)
                                        {
                                                // Subfolders go on the shared stack whether or not
                                                // they still need listing; ThreadsSpawner decides
                                                // for each item.
                                                lock (pending)
                                                {
                                                        pending.Push(item);
                                                }
                                        }
                                }

                                // This runs whether or not listing succeeded. A folder that failed
                                // every retry adds no subfolders to the stack. The worker then
                                // fills the free slots itself, which is how the scan keeps going
                                // without a central dispatch loop.
                                Interlocked.Decrement(ref activeWorkers);
                                ThreadsSpawner(pending);
                        });
                }

                /// <summary>
                /// Pops folders until 8 workers are active or the stack is empty. A folder that
                /// needs listing gets a worker. A folder that is already listed has its subfolders
                /// pushed at once and the loop continues, so a fully cached tree is walked in this
                /// call with no workers. The inner locks on pending are re-entered on the same
                /// thread, which C# lock allows.
                /// </summary>
                private void ThreadsSpawner(Stack<ICloudFolder> pending)
                {
                        lock (pending) //begin lock
                        {
                                //true if more items
                                bool moreToPop = false;

                                //spawn maximum nWorkerThreads threads
                                while (activeWorkers < 8)
                                {
                                        //Get an element from the queue
                                        moreToPop = pending.Count > 0;
                                        if (!moreToPop)
                                                return;

                                        // The stack is LIFO, so the most recently found subfolder
                                        // is taken first and the scan goes depth-first.
                                        ICloudFolder item = pending.Pop();
                                        if (item.RefreshNeeded())
                                        {
                                                QueueFolderScan(item, pending);
                                        }
                                        else
                                        {
                                                foreach (ICloudFolder dir in item.SubDirectories)
                                                {
                                                        lock (pending)
                                                        {
                                                                pending.Push(dir);
                                                        }
                                                }
                                        }
                                }
                        }//end lock
                }

                /// <summary>
                /// Runs the parallel listing, then builds the file jobs from the listed tree.
                /// emptyFolders is reset here, so it holds only folders found in this run. Any
                /// exception sets Error, with the exception text as the status.
                /// </summary>
                private void CollectFileTasks(string destName, ICloudFolder folder, List<FileUploadJob> transferFileTasks)
                {
                        try
                        {
                                emptyFolders = new List<string>();
                                ScanFolderTree(folder);
                                SetStatus("");
                                DestinationReport();
                                // A cancelled scan may have left parts of the tree unlisted, so no
                                // jobs are built.
                                if (State == TaskState.Cancelled)
                                        return;

                                BuildFileTasks(destName, folder, transferFileTasks);
                        }
                        catch (Exception ex)
                        {
                                SetStatus(ex.ToString());
                                State = TaskState.Error;
                        }
                }

                /// <summary>
                /// Recursive step that makes one file job per file in folder, adds each job's size
                /// to Size, then recurses into each subfolder. The destination path adds the
                /// folder's own name, so copying Photos into /Backup targets /Backup/Photos, and
                /// its subfolder 2020 targets /Backup/Photos/2020.
                /// </summary>
                private void BuildFileTasks(string destName, ICloudFolder folder, List<FileUploadJob> transferFileTasks)
                {
                        try
                        {
                                if (State == TaskState.Cancelled)
                                        return;

                                //create dest name based on current source destination
                                string currDestName = destName + "/" + folder.Name;

                                //get folder destination
                                ICloudFolder destFolder = GetDestinationAccount().GetFolder(currDestName);

                                // Lists the folder if the scan did not. A failure here stops the
                                // whole transfer with Error instead of skipping only this folder.
                                if (!folder.RefreshIfNeeded())
                                {
                                        State = TaskState.Error;
                                        DestinationReport();
                                        return;
                                }

                                //parse files
                                //
                                bool bAtLeast1File = false;

                                List<ICloudFile> folderFiles;
                                List<ICloudFolder> folderSubDirs;
                                // The files are copied out under the folder's lock, so the loop
                                // below works on a private snapshot.
                                lock (folder.Files)
                                {
                                        folderFiles = new List<ICloudFile>(folder.Files);
                                }
                                foreach (ICloudFile file in folderFiles)
                                {
                                        bAtLeast1File = true;

                                        if (State == TaskState.Cancelled)
                                                return;

                                        if (State == TaskState.Error)
                                                return;

                                        FileUploadJob task;

                                        // When the destination folder does not exist yet, the job
                                        // gets a null folder plus its target path, currDestName.
                                        if (destFolder != null)
                                        {
                                                task = new FileUploadJob(file, destFolder, transferJob, GetDestinationAccount(), this, searchDestination);
                                        }
                                        else
                                        {
                                                 task = new FileUploadJob(file, null, transferJob, GetDestinationAccount(), this, searchDestination, currDestName);
                                        }
                                        // Each job reports back through OnFileTaskFinished, which
                                        // raises TaskUpdated.
                                        task.Finished += new FileTaskEventHandler(this.OnFileTaskFinished);

                                        transferFileTasks.Add(task);

                                        // Size was reset to zero before the scan, so once the
                                        // recursion ends it equals the sum of all file job sizes
                                        // found.
                                        Size += task.Size;
                                }
                                DestinationReport();

                                lock (folder.SubDirectories)
                                {
                                        folderSubDirs = new List<ICloudFolder>(folder.SubDirectories);
                                }
                                if (folderSubDirs.Count > 0)
                                {
                                        //parse dirs
                                        //
                                        foreach (ICloudFolder dir in folderSubDirs)
                                        {
                                                // A subfolder also counts, so only folders with
                                                // neither files nor subfolders are recorded as
                                                // empty.
                                                bAtLeast1File = true;

                                                if (State == TaskState.Cancelled)
                                                        break;

                                                if (State == TaskState.Error)
                                                        break;

                                                if (destFolder != null)
                                                {
                                                        // When the destination exists, its real FullPath
                                                        // becomes the parent path for the child; otherwise
                                                        // the computed path is passed down.
                                                        BuildFileTasks(destFolder.FullPath, dir, transferFileTasks);
                                                }
                                                else
                                                {
                                                        BuildFileTasks(currDestName, dir, transferFileTasks);
                                                }
                                        }
                                }
                                else
                                {
                                        //folder is empty, request folders get updated
                                        if (destFolder != null)
                                                destFolder.Refresh();
                                }

                                // Empty folders get no file job. Without this record,
                                // CreateEmptyFolders would not make them at the destination.
                                if (!bAtLeast1File)
                                {
                                        emptyFolders.Add(currDestName);
                                }
                        }
                        catch (Exception ex)
                        {
                                SetStatus(ex.ToString());
                                State = TaskState.Error;
                        }
                }

                /// <summary>
                /// Destination paths of source folders that have no files and no subfolders.
                /// BuildFileTasks fills it and CreateEmptyFolders reads it.
                /// </summary>
                List<string> emptyFolders;

                /// <summary>
                /// Creates each recorded empty folder on the destination account, retrying each
                /// folder up to the Retries setting (6 by default) and giving up on that folder
                /// when the tries run out. Cancel or Error stops work on the current folder, but
                /// the outer loop moves on to the next one, which stops at the same check.
                /// </summary>
                private void CreateEmptyFolders()
                {
                        //we need to try this a few times (API sometimes fails)
                        bool bSuccess = false;
                        int maxRetries = AppConfig.GetInstance().Settings.GetInt("Retries", 6);
                        int retryIndex = 1;

                        foreach (string folder in emptyFolders)
                        {
                                retryIndex = 1;
                                bSuccess = false;
                                while (!bSuccess)
                                {
                                        if (retryIndex > maxRetries)
                                                break;

                                        if (State == TaskState.Cancelled)
                                                break;

                                        if (State == TaskState.Error)
                                                break;

                                        SetStatus(Localizer.GetInstance().Format("CREATINGFOLDER", new object[] { folder }));
                                        DestinationReport();

                                        //No folder destination found; create it
                                        bSuccess = (GetDestinationAccount().CreateFolder(folder) != null);
                                        // retryIndex is raised before the backoff, so the first
                                        // failure waits 3^2 × 300 = 2,700 ms, the second waits
                                        // 8,100 ms, and no backoff follows the last try. The 333
                                        // ms pause follows every try, whether it succeeded or not.
                                        retryIndex++;

                                        //wait a bit, we have to exponentially add wait time between retries
                                        if (!bSuccess && retryIndex <= maxRetries)
                                                Thread.Sleep((int)Math.Pow(3, retryIndex) * 300);

                                        Thread.Sleep(333);
                                }
                        }
                }

                /// <summary>
                /// The cast relies on the handler being attached only to FileUploadJob instances in
                /// BuildFileTasks.
                /// </summary>
                private void OnFileTaskFinished(CloudTask x)
                {
                        FileUploadJob task = x as FileUploadJob;
                        if (TaskUpdated != null)
                                TaskUpdated(task.GetDestinationFolder(), null, true);
                }

                /// <summary>
                /// Setup that Start runs on a pool thread. It resolves the source folder by path if
                /// needed, and finds or creates the destination. It then lists the tree and builds
                /// the jobs, creates the empty folders, and registers each file job with the host
                /// as a subtask of this task. Every failure point sets Error, or returns on
                /// Cancelled, before Running is set, so Running is reached only after all jobs have
                /// been handed over.
                /// </summary>
                private void InitializeFileLoadThreadFunc(object threadContext)
                {
                        if (sourceFolder == null)
                                sourceFolder =  sourceAccount.GetFolder(this.Source);

                        if (sourceFolder == null)
                        {
                                State = TaskState.Error;
                                return;
                        }

                        if (destinationFolder == null)
                        {
                                //try get the folder
                                destinationFolder = GetDestinationAccount().GetFolder(Destination);

                                //folder doesnt exist
                                if (destinationFolder == null)
                                {
                                        destinationFolder = GetDestinationAccount().CreateFolder(Destination);
                                }
                        }

                        if (transferJob == null)
                        {
                                transferJob = new TransferJob(destinationFolder, new List<ICloudItem>() { sourceFolder }, TransferMode.Copy);
                        }

                        if (destinationFolder == null)
                        {
                                State = TaskState.Error;
                                return;
                        }

                        if (State == TaskState.Cancelled)
                                return;

                        if (State == TaskState.Error)
                                return;

                        List<FileUploadJob> fileTasks = new List<FileUploadJob>();

                        //check file size
                        SetStatus(Localizer.GetInstance().GetString("CALCULATING"));
                        DestinationReport();

                        // Discards the size set at construction or XML load; BuildFileTasks sums
                        // it again from the files.
                        Size = 0;

                        // Starting from the destination root means the source folder itself is
                        // recreated beneath it.
                        CollectFileTasks(destinationFolder.FullPath, sourceFolder, fileTasks);

                        //terminate ?
                        if (State == TaskState.Cancelled)
                                return;

                        //terminate ?
                        if (State == TaskState.Error)
                                return;

                        //process folders now
                        CreateEmptyFolders();

                        //spawn tasks files tasks
                        SetStatus("");
                        DestinationReport();

                        //reset subtaks
                        SubTasks(new List<CloudTask>());

                        // The subtask list was replaced with an empty one just before this, and
                        // each new job is then added through the host.
                        foreach (FileUploadJob task in fileTasks)
                        {
                                AppHost.GetInstance().Tasks.AddSubTask(task, this);
                        }

                        State = TaskState.Running;
                        DestinationReport();
                }

                /// <summary>
                /// With no subtask list, or an empty one, the task counts as ready, which lets a
                /// queued transfer start its scan. Once jobs exist, it is ready only while at least
                /// one of them is ready.
                /// </summary>
                public override bool IsReadyToRun()
                {
                        //ready if any subtask is ready
                        if (GetSubTasks() != null && GetSubTasks().Count > 0)
                        {
                                lock (GetSubTasks())
                                {
                                        foreach (CloudTask task in GetSubTasks())
                                        {
                                                if (task.IsReadyToRun())
                                                        return true;
                                        }
                                }
                                return false;
                        }
                        return true;
                }

                public override bool SupportsPause()
                {
                        return false;
                }

                public override void Restart()
                {
                        this.Start();
                }

                /// <summary>
                /// Returns true exactly when State is Running; Stop uses this as its guard.
                /// </summary>
                public override bool IsCompleted()
                {
                        if (State == TaskState.Running)
                                return true;

                        return false;
                }

                public override bool IsPaused()
                {
                        if (State == TaskState.Paused)
                                return true;

                        return false;
                }

                /// <summary>
                /// Acts only while this task is Running. It then calls Stop on each subtask whose
                /// IsCompleted returns true, under the list lock.
                /// </summary>
                public override void Stop()
                {
                        //run only if you can stop
                        if (IsCompleted())
                        {
                                lock (GetSubTasks())
                                {
                                        //stop all subtasks
                                        foreach (CloudTask task in GetSubTasks())
                                        {
                                                if (task.IsCompleted())
                                                {
                                                        task.Stop();
                                                }
                                        }
                                }
                        }
                }

                /// <summary>
                /// Acts only while this task is Paused, and then resumes each paused subtask under
                /// the list lock.
                /// </summary>
                public override void Resume()
                {
                        //run only if you can resume
                        if (IsPaused())
                        {
                                lock (GetSubTasks())
                                {
                                        //resume all subtasks
                                        foreach (CloudTask task in GetSubTasks())
                                        {
                                                if (task.IsPaused())
                                                {
                                                        task.Resume();
                                                }
                                        }
                                }
                        }
                }

                public override void SaveTo(XmlElement node)
                {
                        //create doc
                        //
                        XmlDocument doc = node.OwnerDocument;

                        XmlElement xml_Task = doc.CreateElement("Task");
                        XmlAttribute type = doc.CreateAttribute("type");
                        type.Value = "TransferFolder";
                        xml_Task.Attributes.Append(type);

                        XmlElement xml_State = doc.CreateElement("property");
                        XmlAttribute xml_Statetype = doc.CreateAttribute("State");
                        xml_Statetype.Value = State.ToString();
                        xml_State.Attributes.Append(xml_Statetype);
                        xml_Task.AppendChild(xml_State);

                        XmlElement xml_Dest = doc.CreateElement("property");
                        XmlAttribute xml_Desttype = doc.CreateAttribute("Destination");
                        xml_Desttype.Value = Destination;
                        xml_Dest.Attributes.Append(xml_Desttype);
                        xml_Task.AppendChild(xml_Dest);

                        XmlElement xml_Src = doc.CreateElement("property");
                        XmlAttribute xml_Srctype = doc.CreateAttribute("Source");
                        xml_Srctype.Value = Source;
                        xml_Src.Attributes.Append(xml_Srctype);
                        xml_Task.AppendChild(xml_Src);

                        XmlElement xml_Size = doc.CreateElement("property");
                        XmlAttribute xml_Sizetype = doc.CreateAttribute("Size");
                        xml_Sizetype.Value = Size.ToString();
                        xml_Size.Attributes.Append(xml_Sizetype);
                        xml_Task.AppendChild(xml_Size);

                        XmlElement xml_DAcc = doc.CreateElement("property");
                        XmlAttribute xml_DAcctype = doc.CreateAttribute("DestAccount");
                        xml_DAcctype.Value = GetDestinationAccount().Account.Name;
                        xml_DAcc.Attributes.Append(xml_DAcctype);
                        xml_DAcctype = doc.CreateAttribute("DestProvider");
                        xml_DAcctype.Value = GetDestinationAccount().Account.Provider;
                        xml_DAcc.Attributes.Append(xml_DAcctype);
                        xml_Task.AppendChild(xml_DAcc);

                        XmlElement xml_SAcc = doc.CreateElement("property");
                        XmlAttribute xml_SAcctype = doc.CreateAttribute("SourceAccount");
                        xml_SAcctype.Value = sourceAccount.Account.Name;
                        xml_SAcc.Attributes.Append(xml_SAcctype);
                        xml_SAcctype = doc.CreateAttribute("SourceProvider");
                        xml_SAcctype.Value = sourceAccount.Account.Provider;
                        xml_SAcc.Attributes.Append(xml_SAcctype);
                        xml_Task.AppendChild(xml_SAcc);

                        XmlElement xml_Tasks = doc.CreateElement("Subtasks");
                        if (GetSubTasks() != null)
                        {
                                lock (GetSubTasks())
                                {
                                        foreach (CloudTask task in GetSubTasks())
                                                task.SaveTo(xml_Tasks);
                                }
                        }
                        xml_Task.AppendChild(xml_Tasks);

                        node.AppendChild(xml_Task);
                }

                /// <summary>
                /// Returns null when no destination account is set.
                /// </summary>
                public override System.Drawing.Image GetDestinationIcon()
                {
                        if (GetDestinationAccount() != null)
                                return GetDestinationAccount().Provider.Icon16x16;

                        return null;
                }

                /// <summary>
                /// Returns null when the source account could not be resolved.
                /// </summary>
                public override System.Drawing.Image GetSourceIcon()
                {
                        if (sourceAccount != null)
                                return sourceAccount.Provider.Icon16x16;

                        return null;
                }
        }
}
