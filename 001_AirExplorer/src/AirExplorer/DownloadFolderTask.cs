/*
 * Starts or restores the download of a whole cloud folder as a parent task, with one file download
 * for each file. The constructor rebuilds a saved task and its saved file subtasks from XML, and
 * Save writes the same layout back. Start sets GettingLink and hands LoadFolderAndQueue to the
 * thread pool. That method resolves the folder and walks it through CollectFileTasks to create
 * local directories and file tasks. It then removes finished subtasks from Core's task list and
 * registers the new ones with Core. Cancel, Pause, Resume and IsBusy forward to or poll the
 * subtask list, locking it each time.
 */
using CloudClient.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Xml;

namespace AirExplorer
{
    class DownloadFolderTask : TransferTask
    {

        /// <summary>
        /// The cloud folder being downloaded. It stays null until LoadFolderAndQueue resolves it
        /// from sourcePath, and once set Save uses it in place of sourcePath.
        /// </summary>
        ICloudFolder folder;

        /// <summary>
        /// Shared by every file task built in one LoadFolderAndQueue run. It is created there on
        /// first use and cleared by Retry, so that a new run builds a new one.
        /// </summary>
        DownloadBatch batch;

        /// <summary>
        /// The cloud path read from the saved Source attribute, after provider-specific
        /// normalization.
        /// </summary>
        string sourcePath;
        /// <summary>
        /// Set to false by the constructor and handed to each DownloadFileTask that
        /// CollectFileTasks creates.
        /// </summary>
        bool overwrite;

        /// <summary>
        /// Each lookup reads .Value straight off SelectSingleNode, so a node that lacks one of
        /// these attributes makes construction throw.
        /// </summary>
        public DownloadFolderTask(XmlNode node)
            : base(null, null)
        {
            Settings.Default.Load();
            string state = node.SelectSingleNode("property/@State").Value;
            string destination = node.SelectSingleNode("property/@Destination").Value;
            string source = node.SelectSingleNode("property/@Source").Value;
            string account = node.SelectSingleNode("property/@Account").Value;
            string provider = node.SelectSingleNode("property/@Provider").Value;
            string size = node.SelectSingleNode("property/@Size").Value;
            source = Utils.NormalizePath(provider, source);
            SetDrive(Core.GetInstance().GetDrive(provider, account));
            Operation = TaskOperation.Download;
            Destination = destination;
            Source = source;
            Size = long.Parse(size);
            folder = null;
            sourcePath = source;
            overwrite = false;
            // The state name is parsed case-insensitively, so "running" and "Running" give the
            // same state; an unknown name throws.
            State = (TaskState)Enum.Parse(typeof(TaskState), state, true);
            XmlNodeList subtaskNodes = node.SelectNodes("Subtasks/*");
            SetSubtasks(new List<TransferTask>());
            // Rebuilt children go into a local list first and are handed to Core in one AddRange
            // call.
            List<TransferTask> subtasks = new List<TransferTask>();
            foreach (XmlNode subtaskNode in subtaskNodes)
            {
                // A child node that fails to load is skipped silently, so one unreadable entry
                // does not lose the whole folder task.
                try
                {
                    DownloadFileTask subtask = new DownloadFileTask(subtaskNode, (TransferTask)this);
                    subtasks.Add(subtask);
                }
                catch { }
            }
            Core.GetInstance().Tasks.AddRange(subtasks);
            // A task saved while GettingLink or Running that has no subtasks is put back to Queued
            // rather than left active with nothing to transfer.
            if (State == TaskState.GettingLink || State == TaskState.Running)
            {
                if (GetSubtasks().Count == 0)
                {
                    State = TaskState.Queued;
                }
            }
            NotifyChanged();
        }

        /// <summary>
        /// Cancelled is set before the children are cancelled, because LoadFolderAndQueue checks
        /// for Cancelled between steps and stops adding file tasks once it sees it.
        /// </summary>
        public override void Cancel()
        {
            State = TaskState.Cancelled;
            NotifyChanged();
            if (GetSubtasks() != null)
            {
                lock (GetSubtasks())
                {
                    foreach (TransferTask subtask in GetSubtasks())
                    {
                        subtask.Cancel();
                    }
                }
            }
        }

        public override void Start()
        {
            State = TaskState.GettingLink;
            NotifyChanged();
            // The listing runs off the calling thread. The folder passed as state is not read,
            // because LoadFolderAndQueue uses the field.
            ThreadPool.QueueUserWorkItem(new WaitCallback(LoadFolderAndQueue), folder);
        }

        /// <summary>
        /// Depth-first: a folder's files become tasks before its subfolders are visited. For
        /// Destination D:\Dl and a cloud folder Photos holding a.jpg and a subfolder Trips with
        /// b.jpg, it creates D:\Dl\Photos and D:\Dl\Photos\Trips and yields the task for a.jpg,
        /// then the one for b.jpg.
        /// </summary>
        void CollectFileTasks(string parentPath, ICloudFolder cloudFolder, List<DownloadFileTask> downloadFileTasks)
        {
            try
            {
                // The name is checked before Path.Combine so that a cloud folder name cannot move
                // the local path outside parentPath.
                if (!IsLocalFolderName(cloudFolder.Name))
                {
                    throw new IOException("Invalid folder name: " + cloudFolder.Name);
                }
                var localPath = Path.Combine(parentPath, cloudFolder.Name);
                if (!Directory.Exists(localPath))
                {
                    Directory.CreateDirectory(localPath);
                }

                foreach (ICloudFile file in cloudFolder.Files)
                {
                    var fileTask = new DownloadFileTask(file, localPath, batch, (TransferTask)this, overwrite);
                    downloadFileTasks.Add(fileTask);
                }

                foreach (ICloudFolder subFolder in cloudFolder.SubDirectories)
                {
                    CollectFileTasks(localPath, subFolder, downloadFileTasks);
                }
            }
            catch
            {
                // Any failure in this folder, such as a rejected name or a directory that cannot
                // be created, sets Error without throwing. Sibling folders are still walked, and
                // LoadFolderAndQueue checks the state after the walk.
                State = TaskState.Error;
            }
        }

        /// <summary>
        /// A null or empty name passes, and Path.Combine then returns the parent path unchanged.
        /// Otherwise "..", rooted names and names containing a directory or volume separator are
        /// rejected: "a/b" and "C:" fail, while "Photos" passes.
        /// </summary>
        private static bool IsLocalFolderName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return true;
            }
            return name != ".."
                && !Path.IsPathRooted(name)
                && name.IndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, Path.VolumeSeparatorChar }) < 0;
        }

        /// <summary>
        /// Runs on a thread-pool thread and reuses folder and batch if they are already set, so a
        /// rerun keeps the resolved folder.
        /// </summary>
        void LoadFolderAndQueue(object state)
        {
            if (folder == null)
            {
                folder = (ICloudFolder)GetDrive().GetItem(sourcePath);
            }

            if (batch == null)
            {
                batch = new DownloadBatch(Destination, new List<ICloudItem>() { folder });
            }

            // A path that cannot be resolved ends the run in Error.
            if (folder == null)
            {
                State = TaskState.Error;
                return;
            }

            // Contents are loaded before the walk, because CollectFileTasks reads Files and
            // SubDirectories.
            FolderLoader.LoadContents(folder, false);

            List<DownloadFileTask> tasks = new List<DownloadFileTask>();
            CollectFileTasks(Destination, folder, tasks);
            // A failure or cancel during the walk stops here, before any task is removed from or
            // added to Core's task list.
            if (State == TaskState.Error || State == TaskState.Cancelled)
            {
                NotifyChanged();
                return;
            }

            if (GetSubtasks() == null)
                SetSubtasks(new List<TransferTask>());
            else
            {
                // Subtasks that have ended (Cancelled, Completed or Error) are gathered under the
                // lock and removed from Core's task list after the lock is released.
                List<TransferTask> deletedTasks = new List<TransferTask>();
                lock (GetSubtasks())
                {
                    foreach (TransferTask subtask in GetSubtasks())
                    {
                        if ((subtask.State == TaskState.Cancelled || subtask.State == TaskState.Completed) || subtask.State == TaskState.Error) 
                        {
                            deletedTasks.Add(subtask);
                        }
                    }
                }

                foreach (TransferTask deletedTask in deletedTasks)
                    Core.GetInstance().Tasks.Remove(deletedTask);
            }

            // A new file task is registered only if no existing subtask targets the same local
            // Destination. A rerun over a partly finished folder therefore does not duplicate file
            // tasks that are still pending.
            foreach (DownloadFileTask fileTask in tasks)
            {
                // Cancel can arrive while tasks are being added; checking on each pass stops any
                // further registration.
                if (State == TaskState.Cancelled)
                    return;
                bool exists = false;
                lock (GetSubtasks())
                {
                    foreach (TransferTask subtask in GetSubtasks())
                    {
                        if (subtask.Destination == fileTask.Destination)
                        {
                            exists = true;
                        }
                    }
                }

                if (!exists)
                    Core.GetInstance().Tasks.Add(fileTask, this);
            }

            // Running is set only if no cancel has arrived, so a late Cancel is not overwritten.
            if (State == TaskState.Cancelled)
                return;
            State = TaskState.Running;
            NotifyChanged();
        }

        public override bool IsRunning()
        {
            if (State == TaskState.Running)
            {
                return true;
            }
            return false;
        }

        public override bool IsPaused()
        {
            if (State == TaskState.Paused)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Acts only while this task is Running, and forwards only to subtasks that are themselves
        /// running; Resume does the same for Paused.
        /// </summary>
        public override void Pause()
        {
            if (IsRunning())
            {
                lock (GetSubtasks())
                {
                    foreach (TransferTask subtask in GetSubtasks())
                    {
                        if (subtask.IsRunning())
                        {
                            subtask.Pause();
                        }
                    }
                }
            }
        }

        public override void Resume()
        {
            if (IsPaused())
            {
                lock (GetSubtasks())
                {
                    foreach (TransferTask subtask in GetSubtasks())
                    {
                        if (subtask.IsPaused())
                        {
                            subtask.Resume();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With a null or empty subtask list the task counts as busy. Otherwise it is busy only
        /// while at least one subtask reports busy.
        /// </summary>
        public override bool IsBusy()
        {
            if ((GetSubtasks() != null) && (GetSubtasks().Count != 0))
            {
                lock (GetSubtasks())
                {
                    foreach (TransferTask subtask in GetSubtasks())
                    {
                        if (subtask.IsBusy())
                            return true;
                    }
                }

                return false;
            }

            return true;
        }

        public override bool CanRetry()
        {
            return false;
        }

        public override void Retry()
        {
            if (CanRetry())
            {
                // Clearing batch makes the next LoadFolderAndQueue build a fresh DownloadBatch.
                batch = null;
                Start();
            }
        }

        public override void Save(XmlElement parent)
        {
            XmlAttribute attribute;
            XmlElement property;
            XmlDocument document = parent.OwnerDocument;
            XmlElement taskElement = document.CreateElement("Task");
            attribute = document.CreateAttribute("type");
            attribute.Value = "DownloadFolder";
            taskElement.Attributes.Append(attribute);
            property = document.CreateElement("property");
            attribute = document.CreateAttribute("State");
            attribute.Value = State.ToString();
            property.Attributes.Append(attribute);
            taskElement.AppendChild(property);

            property = document.CreateElement("property");
            attribute = document.CreateAttribute("Destination");
            attribute.Value = Destination;
            property.Attributes.Append(attribute);
            taskElement.AppendChild(property);

            property = document.CreateElement("property");
            attribute = document.CreateAttribute("Source");
            // Once the folder is resolved its FullPath is saved; before that, the path read at
            // load time is kept.
            if (folder != null)
            {
                attribute.Value = folder.FullPath;
            }
            else
            {
                attribute.Value = sourcePath;
            }
            property.Attributes.Append(attribute);
            taskElement.AppendChild(property);

            property = document.CreateElement("property");
            attribute = document.CreateAttribute("Size");
            attribute.Value = Size.ToString();
            property.Attributes.Append(attribute);
            taskElement.AppendChild(property);

            property = document.CreateElement("property");
            attribute = document.CreateAttribute("Account");
            attribute.Value = GetDrive().Account.Name;
            property.Attributes.Append(attribute);
            attribute = document.CreateAttribute("Provider");
            attribute.Value = GetDrive().Account.Provider;
            property.Attributes.Append(attribute);
            taskElement.AppendChild(property);

            XmlElement subtasksElement = document.CreateElement("Subtasks");
            if (GetSubtasks() != null)
            {
                lock (GetSubtasks())
                {
                    foreach (TransferTask subtask in GetSubtasks())
                    {
                        subtask.Save(subtasksElement);
                    }
                }
            }

            taskElement.AppendChild(subtasksElement);
            parent.AppendChild(taskElement);
        }

        public override Image GetIcon()
        {
            // The folder task shows the My Computer icon, converted to a bitmap.
            return IconCache.GetInstance().GetIcon(".MYCOMPUTER", IconKind.My_Computer).ToBitmap();
        }
    }
}
