/*
 * Copies a folder tree from one cloud account into a folder of another by expanding it into
 * per-file transfer subtasks. Run sets the GettingLink state and hands the work to a thread-pool
 * worker, which resolves the source and destination folders, recreates the folder hierarchy under
 * the destination and builds a TransferFileTask for each file it finds. Those file tasks are
 * registered with the task manager under this task, after which it reports Running. Cancel, Pause,
 * Resume and IsActive act on the subtask list while holding a lock on it. The task writes itself
 * and its subtasks to XML and can be rebuilt from that XML.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml;
using CloudClient.Model;
using CloudClient.Delegates;
using CloudClient.Enums;
using System;
using System.Drawing;
using System.Resources;
using System.Threading;

namespace CloudClient.Odyssey.Tasks
{
    /// <summary>
    /// Represents transferring a folder from one cloud account to another.
    /// </summary>
    internal class TransferFolderTask : CloudTask
    {
        /// <summary>
        /// Null after restoring from XML; createFolder then looks it up by the Source path in the
        /// source account.
        /// </summary>
        private ICloudFolder sourceFolder;
        /// <summary>
        /// Null after restoring from XML; createFolder then looks it up by the Destination path or
        /// creates that path.
        /// </summary>
        private ICloudFolder destinationFolder;
        /// <summary>
        /// One resolver is shared by every file subtask this task creates; createFolder builds it
        /// when none was supplied.
        /// </summary>
        private NameConflictResolver nameConflictResolver;
        /// <summary>
        /// Account that owns the source folder; the destination account is held by the base class.
        /// </summary>
        private CloudAccountContext sourceAccount;
        /// <summary>
        /// Handed to each file subtask; it is not serialized, so a restored task uses false.
        /// </summary>
        private bool forceShared;

        /// <summary>
        /// Raised when CreateFolderStructure succeeds in creating a destination folder, and again
        /// when each file subtask completes.
        /// </summary>
        public event CreateFolderCompletedDelegate CreateFolderTaskCompleted;

        /// <summary>
        /// Initializes a new instance of TransferFolderTask.
        /// </summary>
        /// <param name="sourceFolder">Folder to process.</param>
        /// <param name="destination">Destination folder.</param>
        public TransferFolderTask(ICloudFolder sourceFolder, ICloudFolder destination, NameConflictResolver nameConflictResolver,
            CloudAccountContext destinationAccount, bool forceShared)
            : base(destinationAccount, null)
        {
            this.nameConflictResolver = nameConflictResolver;
            State = TaskState.Queued;
            Operation = TaskOperation.Transfer;
            this.sourceFolder = sourceFolder;
            destinationFolder = destination;

            Source = sourceFolder.FullPath;
            Destination = destinationFolder.FullPath;

            UpdateView();
            Size = sourceFolder.Size;

            this.forceShared = forceShared;
            // The source account is looked up from the folder itself, while the destination
            // account comes in as a parameter.
            this.sourceAccount = CloudTaskManager.GetInstance().GetAccount(this.sourceFolder);
        }

        /// <summary>
        /// Initializes a new instance of TransferFolderTask from serialized task.
        /// </summary>
        /// <param name="task">Serialized task.</param>
        public TransferFolderTask(XmlNode task)
            : base(null, null)
        {
            // Each attribute is read with .Value straight away, so a node missing any one of them
            // throws and the task is not built.
            string state = task.SelectSingleNode("property/@State").Value;
            string destination = task.SelectSingleNode("property/@Destination").Value;
            string source = task.SelectSingleNode("property/@Source").Value;
            string sourceAccount = task.SelectSingleNode("property/@SourceAccount").Value;
            string sourceProvider = task.SelectSingleNode("property/@SourceProvider").Value;
            string size = task.SelectSingleNode("property/@Size").Value;
            string destAccount = task.SelectSingleNode("property/@DestAccount").Value;
            string destProvider = task.SelectSingleNode("property/@DestProvider").Value;

            // Stored Source and Destination values go through IDManager with their own provider to
            // give the paths used later by createFolder.
            destination = IDManager.GetPathFromID(destProvider, destination);
            source = IDManager.GetPathFromID(sourceProvider, source);

            SetAccount(CloudTaskManager.GetInstance().GetAccount(destProvider, destAccount));
            this.sourceAccount = CloudTaskManager.GetInstance().GetAccount(sourceProvider, sourceAccount);

            // Case-insensitive parse; a state name that does not match TaskState throws.
            State = (TaskState)Enum.Parse(typeof(TaskState), state, true);
            XmlNodeList subTasks = task.SelectNodes("Subtasks/*");
            SetInternalTasks(new List<CloudTask>());
            List<CloudTask> subtasks = new List<CloudTask>();
            // Each child of Subtasks is rebuilt as a file task parented to this one; a child that
            // fails to load is skipped, so fewer subtasks than were saved may come back.
            foreach (XmlNode t in subTasks)
            {
                try
                {
                    TransferFileTask trfm = new TransferFileTask(t, this);
                    subtasks.Add(trfm);
                }
                catch
                {
                    //file upload task is not vald, ignore
                }
            }
            CloudTaskManager.GetInstance().Tasks.AddTasks(subtasks);
            // A task saved while in progress but with an empty internal subtask list goes back to
            // Queued instead of keeping an in-progress state.
            if (State == TaskState.GettingLink || State == TaskState.Transferring)
            {
                if (GetInternalTasks().Count == 0)
                {
                    State = TaskState.Queued;
                }
            }

            Operation = TaskOperation.Transfer;
            Destination = destination;
            Source = source;
            Size = long.Parse(size);
            this.forceShared = false;
            // A completed task shows full progress and reports its whole size as transferred.
            if (State == TaskState.Completed)
            {
                Progress = 100;
                RaiseTransferredSizeChangeEvent(Size);
            }
            UpdateView();
        }

        /// <summary>
        /// Does nothing when no subtask list exists yet, and changes only the subtasks, not this
        /// task's own State.
        /// </summary>
        public override void Cancel()
        {
            if (GetInternalTasks() == null) return;
            lock (GetInternalTasks())
            {
                foreach (CloudTask t in GetInternalTasks())
                {
                    t.Cancel();
                }
            }
        }

        public override void Run()
        {
            // Returns at once; later state changes come from the pool thread running createFolder.
            State = TaskState.GettingLink;
            UpdateView();

            ThreadPool.QueueUserWorkItem(createFolder, destinationFolder);
        }

        private void createFolder(object state)
        {
            // A restored task arrives here with null folders, so both are resolved by path before
            // any work.
            if (sourceFolder == null) sourceFolder = (ICloudFolder)sourceAccount.GetItemByPath(Source);

            if (sourceFolder == null)
            {
                State = TaskState.Error;
                return;
            }

            if (destinationFolder == null)
            {
                destinationFolder = (ICloudFolder)GetAccount().GetItemByPath(Destination);

                if (destinationFolder == null)
                {
                    destinationFolder = GetAccount().CreateFolderWithPathIfNeccessary(Destination);
                }

            }

            // With no resolver supplied, one is made from the destination folder and the single
            // top-level source folder.
            if (nameConflictResolver == null)
            {
                nameConflictResolver = new NameConflictResolver(destinationFolder, new List<ICloudItem>() { sourceFolder });
            }

            // Reached when the path lookup and the creation both gave no folder.
            if (destinationFolder == null)
            {
                State = TaskState.Error;
                return;
            }

            List<TransferFileTask> fileTasks = new List<TransferFileTask>();
            // If any level of the recursion fails it sets Error; the return below then drops every
            // file task collected, so nothing is registered.
            CreateFolderStructure(destinationFolder, sourceFolder, fileTasks);
            if (State == TaskState.Error)
            {
                return;
            }
            // A fresh list replaces any previous one before each file task is handed to the
            // manager with this task as parent.
            SetInternalTasks(new List<CloudTask>());
            foreach (TransferFileTask t in fileTasks)
            {
                CloudTaskManager.GetInstance().Tasks.AddSubtask(t, this);
            }
            // Running is set only after all file tasks are registered.
            State = TaskState.Running;
            UpdateView();
            CloudTaskManager.GetInstance().Tasks.NotifyStarted(this);
        }

        /// <summary>
        /// Depth-first: ensure parent has a subfolder named like folder, queue one task per file
        /// into it, then recurse with that subfolder as the new parent. Example: source A holding
        /// file f and subfolder B with file g, under D, yields D/A, a task for f into D/A, then
        /// D/A/B and a task for g into D/A/B.
        /// </summary>
        private void CreateFolderStructure(ICloudFolder parent, ICloudFolder folder, List<TransferFileTask> transferFileTasks)
        {
            try
            {
                bool created;
                if (parent.GetSubfolderByName(folder.Name) == null)
                {
                    created = parent.CreateSubfolder(folder.Name);
                    if (CreateFolderTaskCompleted != null)
                    {
                        if (created)
                        {
                            // Only a creation that reports success raises the event, and it passes
                            // the parent, not the new folder.
                            CreateFolderTaskCompleted(parent, null, created);
                        }
                    }
                }

                // A null SubDirectories means the contents are not loaded; a failed Refresh marks
                // the whole task as Error.
                if (folder.SubDirectories == null && !folder.Refresh())
                {
                    State = TaskState.Error;
                    UpdateView();
                    return;
                }

                // Looked up again by name so both an existing folder and one just created are
                // found.
                ICloudFolder target = parent.GetSubfolderByName(folder.Name);
                foreach (ICloudFile file in folder.Files)
                {
                    TransferFileTask fileTask = new TransferFileTask(file, target, nameConflictResolver, GetAccount(), this, forceShared);
                    fileTask.TaskCompleted += OnFileTaskCompleted;
                    transferFileTasks.Add(fileTask);
                }

                foreach (ICloudFolder subfolder in folder.SubDirectories)
                {
                    CreateFolderStructure(target, subfolder, transferFileTasks);
                }
            }
            catch
            {
                // Any exception marks Error; callers higher in the recursion keep looping, but
                // createFolder discards the results.
                State = TaskState.Error;
                UpdateView();
            }
        }

        private void OnFileTaskCompleted(CloudTask task)
        {
            TransferFileTask fileTask = task as TransferFileTask;
            if (CreateFolderTaskCompleted != null)
            {
                // Forwards completion with the folder the file was sent to and true as the created
                // flag.
                CreateFolderTaskCompleted(fileTask.GetDestinationFolder(), null, true);
            }
        }

        public override bool IsActive()
        {
            // With no subtasks yet the task counts as active; with subtasks it is active while at
            // least one is. Example: three subtasks, none active, gives false.
            if (GetInternalTasks() != null && GetInternalTasks().Count > 0)
            {
                lock (GetInternalTasks())
                {
                    foreach (CloudTask ut in GetInternalTasks())
                    {
                        if (ut.IsActive())
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            return true;
        }

        public override bool CanRetry()
        {
            // Folder transfers are never offered for retry.
            return false;
        }

        public override void ProcessingHasCompleted()
        {
            // Calls Run, which starts the folder-creation pass again.
            Run();
        }

        /// <summary>
        /// Returns true if the task can be paused, otherwise false.
        /// </summary>
        public override bool CanPause()
        {
            // Only Transferring allows pausing; GettingLink and Running do not.
            if (State == TaskState.Transferring)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if current state is Paused, otherwise false.
        /// </summary>
        public override bool IsPaused()
        {
            if (State == TaskState.Paused)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pauses the subtasks that can be paused.
        /// </summary>
        public override void Pause()
        {
            // Only subtasks that report CanPause are paused; this task's own State is not changed
            // here.
            if (CanPause())
            {
                lock (GetInternalTasks())
                {
                    foreach (CloudTask ut in GetInternalTasks())
                    {
                        if (ut.CanPause())
                        {
                            ut.Pause();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resumes task.
        /// </summary>
        public override void Resume()
        {
            // Requires this task's own State to be Paused; subtasks that are not paused are left
            // alone.
            if (IsPaused())
            {
                lock (GetInternalTasks())
                {
                    foreach (CloudTask ut in GetInternalTasks())
                    {
                        if (ut.IsPaused())
                        {
                            ut.Resume();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one property element per value, with account and provider sharing one element,
        /// matching the XPath reads of the XML constructor.
        /// </summary>
        public override void ToXmlElement(XmlElement element)
        {
            XmlAttribute a;
            XmlElement node;
            XmlDocument doc = element.OwnerDocument;
            XmlElement t = doc.CreateElement("Task");
            a = doc.CreateAttribute("type");
            a.Value = "TransferFolder";
            t.Attributes.Append(a);

            node = doc.CreateElement("property");
            a = doc.CreateAttribute("State");
            a.Value = State.ToString();
            node.Attributes.Append(a);
            t.AppendChild(node);

            node = doc.CreateElement("property");
            a = doc.CreateAttribute("Destination");
            a.Value = Destination;
            node.Attributes.Append(a);
            t.AppendChild(node);

            node = doc.CreateElement("property");
            a = doc.CreateAttribute("Source");
            a.Value = Source;
            node.Attributes.Append(a);
            t.AppendChild(node);

            node = doc.CreateElement("property");
            a = doc.CreateAttribute("Size");
            a.Value = Size.ToString();
            node.Attributes.Append(a);
            t.AppendChild(node);


            node = doc.CreateElement("property");
            a = doc.CreateAttribute("DestAccount");
            // Requires both accounts to be set; a null account throws here.
            a.Value = GetAccount().Account.Name;
            node.Attributes.Append(a);
            a = doc.CreateAttribute("DestProvider");
            a.Value = GetAccount().Account.Provider;
            node.Attributes.Append(a);
            t.AppendChild(node);


            node = doc.CreateElement("property");
            a = doc.CreateAttribute("SourceAccount");
            a.Value = sourceAccount.Account.Name;
            node.Attributes.Append(a);
            a = doc.CreateAttribute("SourceProvider");
            a.Value = sourceAccount.Account.Provider;
            node.Attributes.Append(a);
            t.AppendChild(node);

            XmlElement subTasks = doc.CreateElement("Subtasks");
            if (GetInternalTasks() != null)
            {
                lock (GetInternalTasks())
                {
                    foreach (CloudTask u in GetInternalTasks())
                    {
                        u.ToXmlElement(subTasks);
                    }
                }
            }
            t.AppendChild(subTasks);
            element.AppendChild(t);
        }

        public override Image GetDestinationIcon()
        {
            // Returns no icon while no destination account is set.
            if (GetAccount() == null)
            {
                return null;
            }
            else
            {
                return GetAccount().Provider.Icon16x16;
            }
        }

        public override Image GetSourceIcon()
        {
            // Returns no icon while no source account is set.
            if (sourceAccount == null)
            {
                return null;
            }
            else
            {
                return sourceAccount.Provider.Icon16x16;
            }
        }
    }
}
