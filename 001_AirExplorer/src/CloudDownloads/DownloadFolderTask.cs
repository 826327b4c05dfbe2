/*
 * Restores, runs, saves and controls a cloud-folder download task made of per-file child tasks.
 * When started, Run executes on a thread pool thread: it resolves the source folder, and ScanTree
 * refreshes the folder tree with up to 8 FolderScanWorker threads at once. CollectFolder then
 * walks the refreshed tree into DownloadFileTask objects, and those tasks are registered unless a
 * child with the same Destination already exists. The pending stack and the activeScans counter
 * are shared between ScanTree, DispatchPending and the workers. Cancel, Stop, Resume and SaveToXml
 * each lock the child list returned by S79DZL8kZA() before touching the children.
 */
using aHa56MXIc8CqbaYEptu;
using FJpsMhXvS4nkQjO77b6;
using frW5evX8nuavPVZny3O;
using k2en2jhoCOrqyur97iZ;
using ksSnFrXfDL4xWYhKSq0;
using lE93NQXRplbOgkSJ4TD;
using MfuZtpXHUIWiphiSkgx;
using RaZEqEhRIT0iR7DEtxl;
using s3S2RvObBFcxcudVrOF;
using WDMTw0OA5VWYbgItIoC;
using WoVgjfXFcRlLdqeHEol;
using xR4LHMq2e85jRch5xvt;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace CloudDownloads
{
    internal class DownloadFolderTask : CloudTask
    {
        /// <summary>
        /// Rebuilds a saved task from the element that SaveToXml writes. Each property attribute
        /// must be present, because calling .Value on the null result of a missed SelectSingleNode
        /// throws. State is parsed ignoring case. sourceFolder stays null, so Run resolves it later
        /// from the stored path.
        /// </summary>
        public DownloadFolderTask(XmlNode node) : base(null, null)
        {
            string state = node.SelectSingleNode("property/@State").Value;
            string destination = node.SelectSingleNode("property/@Destination").Value;
            string source = node.SelectSingleNode("property/@Source").Value;
            string account = node.SelectSingleNode("property/@Account").Value;
            string provider = node.SelectSingleNode("property/@Provider").Value;
            string size = node.SelectSingleNode("property/@Size").Value;
            source = PathHelper.x9jUOlbdJm(provider, source);
            this.emptyFolders = new List<string>();
            this.YxVDh01qHq(AppHost.YWN3Iv4PS2().dH33ey4PPA(provider, account));
            this.Operation = TaskOperation.Download;
            this.Destination = destination;
            this.Source = source;
            this.Size = long.Parse(size);
            this.sourceFolder = null;
            this.sourcePath = source;
            this.fileTaskFlag = false;
            this.State = (TaskState)Enum.Parse(typeof(TaskState), state, true);
            XmlNodeList xmlNodeList = node.SelectNodes("Subtasks/*");
            this.QiNDExviZ6(new List<CloudTask>());
            List<CloudTask> list = new List<CloudTask>();
            // A subtask node that makes the DownloadFileTask constructor throw is dropped without
            // notice, so a partly unreadable file restores with fewer children.
            foreach (object obj in xmlNodeList)
            {
                XmlNode subtaskNode = (XmlNode)obj;
                try
                {
                    DownloadFileTask item = new DownloadFileTask(subtaskNode, this);
                    list.Add(item);
                }
                catch
                {
                }
            }
            AppHost.YWN3Iv4PS2().Tasks.SgeeGWTtNt(list);
            // A task saved as Running or Waiting whose child list ends up empty is marked Skipped
            // rather than being restarted with nothing to do.
            if (this.State == TaskState.Running || this.State == TaskState.Waiting)
            {
                if (this.S79DZL8kZA().Count == 0)
                {
                    this.State = TaskState.Skipped;
                }
            }
            this.DMWDFj1Xed();
        }

        public override void Cancel()
        {
            // Canceling is set before the children are touched, because ScanTree, CollectFolder
            // and the workers poll State and stop once they see it.
            this.State = TaskState.Canceling;
            this.DMWDFj1Xed();
            if (this.S79DZL8kZA() == null)
            {
                return;
            }
            List<CloudTask> list = this.S79DZL8kZA();
            Monitor.Enter(list);
            try
            {
                foreach (CloudTask task in this.S79DZL8kZA())
                {
                    task.Cancel();
                }
            }
            finally
            {
                Monitor.Exit(list);
            }
        }

        public override void Start()
        {
            this.State = TaskState.Running;
            this.DMWDFj1Xed();
            // Run does the slow listing and scanning on a thread pool thread, so Start returns at
            // once.
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.Run), this.sourceFolder);
        }

        /// <summary>
        /// Blocks until the whole tree under root has been refreshed or cancellation is seen. It
        /// polls every 300 ms and reads the stack size and activeScans together under the stack
        /// lock. Ending needs both to be zero: with an empty stack but 3 scans in flight, count is
        /// 3, and the loop keeps waiting for those workers to push subfolders or finish.
        /// </summary>
        private void ScanTree(CloudClient.Model.ICloudFolder root)
        {
            Stack<CloudClient.Model.ICloudFolder> stack = new Stack<CloudClient.Model.ICloudFolder>();
            stack.Push(root);
            this.activeScans = 0;
            this.DispatchPending(stack);
            int count = stack.Count;
            while (count > 0 || this.activeScans > 0)
            {
                Stack<CloudClient.Model.ICloudFolder> obj = stack;
                Monitor.Enter(obj);
                try
                {
                    count = stack.Count + this.activeScans;
                }
                finally
                {
                    Monitor.Exit(obj);
                }
                if (this.State == TaskState.Canceling)
                {
                    break;
                }
                Thread.Sleep(300);
            }
        }

        private void QueueFolderScan(CloudClient.Model.ICloudFolder folder, Stack<CloudClient.Model.ICloudFolder> pending)
        {
            FolderScanWorker worker = new FolderScanWorker();
            worker.Owner = this;
            worker.cloudFolder = folder;
            worker.pending = pending;
            // The counter is raised before the work item is queued, so DispatchPending's limit of
            // 8 also counts scans that are queued but not yet started, and ScanTree cannot see
            // zero before the worker runs.
            Interlocked.Increment(ref this.activeScans);
            ThreadPool.QueueUserWorkItem(new WaitCallback(worker.ScanFolder));
        }

        /// <summary>
        /// Moves folders from the shared stack into scans until 8 are active or the stack is empty.
        /// A folder whose RefreshNeeded() is false is not scanned; its SubDirectories are pushed
        /// straight back and handled in the same loop. Workers call this again when they finish,
        /// which is how the next folders get scanned.
        /// </summary>
        private void DispatchPending(Stack<CloudClient.Model.ICloudFolder> pending)
        {
            Stack<CloudClient.Model.ICloudFolder> obj = pending;
            Monitor.Enter(obj);
            try
            {
                while (this.activeScans < 8)
                {
                    if (pending.Count <= 0)
                    {
                        break;
                    }
                    CloudClient.Model.ICloudFolder item = pending.Pop();
                    if (item.RefreshNeeded())
                    {
                        this.QueueFolderScan(item, pending);
                    }
                    else
                    {
                        foreach (CloudClient.Model.ICloudFolder item2 in item.SubDirectories)
                        {
                            Stack<CloudClient.Model.ICloudFolder> obj2 = pending;
                            // Monitor locks are reentrant, so taking the stack lock again here
                            // while it is already held does not deadlock.
                            Monitor.Enter(obj2);
                            try
                            {
                                pending.Push(item2);
                            }
                            finally
                            {
                                Monitor.Exit(obj2);
                            }
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        /// <summary>
        /// Runs in two phases: first ScanTree refreshes every folder in parallel, then
        /// CollectFolder walks the tree on this thread to build file tasks. An exception thrown
        /// here outside CollectFolder's own handler is swallowed, which leaves the task list short.
        /// </summary>
        private void CollectTasks(string parentPath, CloudClient.Model.ICloudFolder folder, List<DownloadFileTask> downloadFileTasks)
        {
            try
            {
                if (this.State == TaskState.Canceling)
                {
                    return;
                }
                this.ScanTree(folder);
                this.WHcDrJTg3H("");
                this.DMWDFj1Xed();
                if (this.State == TaskState.Canceling)
                {
                    return;
                }
                this.CollectFolder(parentPath, folder, downloadFileTasks);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Recurses depth first and adds one DownloadFileTask per file, using the local folder path
        /// as the file's target directory. For example, with parentPath "C:\dl" and a folder named
        /// "Photos", the files go under "C:\dl\Photos", and a subfolder "2020" is handled with
        /// parentPath "C:\dl\Photos". Size grows by each file task's Size, which is why Run resets
        /// it to zero first.
        /// </summary>
        private void CollectFolder(string parentPath, CloudClient.Model.ICloudFolder folder, List<DownloadFileTask> downloadFileTasks)
        {
            try
            {
                if (this.State == TaskState.Canceling)
                {
                    return;
                }
                string text = Path.Combine(parentPath, folder.Name);
                // If the folder cannot be refreshed, it and everything below it are skipped
                // without an error state.
                if (!folder.RefreshIfNeeded())
                {
                    return;
                }
                if (this.State == TaskState.Canceling)
                {
                    return;
                }
                List<CloudClient.Model.ICloudFile> list;
                // Both the Files and SubDirectories lists are copied under their own locks, so the
                // loops below work on snapshots while other threads may change the originals.
                lock (folder.Files)
                {
                    list = new List<CloudClient.Model.ICloudFile>(folder.Files);
                }
                bool hasContent = false;
                foreach (CloudClient.Model.ICloudFile file in list)
                {
                    hasContent = true;
                    DownloadFileTask item = new DownloadFileTask(file, text, this.downloadJob, this, this.fileTaskFlag);
                    downloadFileTasks.Add(item);
                    this.Size += item.Size;
                    if (this.State == TaskState.Canceling)
                    {
                        return;
                    }
                }
                this.DMWDFj1Xed();
                List<CloudClient.Model.ICloudFolder> list2;
                lock (folder.SubDirectories)
                {
                    list2 = new List<CloudClient.Model.ICloudFolder>(folder.SubDirectories);
                }
                foreach (CloudClient.Model.ICloudFolder subFolder in list2)
                {
                    hasContent = true;
                    this.CollectFolder(text, subFolder, downloadFileTasks);
                    if (this.State == TaskState.Canceling)
                    {
                        return;
                    }
                }
                // Only a folder with no files and no subfolders is recorded, so a folder holding
                // only empty subfolders is created through those subfolders rather than listed
                // itself.
                if (!hasContent)
                {
                    this.emptyFolders.Add(text);
                }
            }
            catch (Exception ex)
            {
                this.WHcDrJTg3H(ex.ToString());
                this.State = TaskState.Error;
            }
        }

        /// <summary>
        /// Creates local directories for the empty remote folders that collection found, because no
        /// file task exists that would create them. Existing directories are left untouched.
        /// </summary>
        private void CreateEmptyFolders()
        {
            foreach (string text in this.emptyFolders)
            {
                if (!Directory.Exists(text))
                {
                    Directory.CreateDirectory(text);
                }
            }
        }

        private void Run(object state)
        {
            // A restored task only has its path, so the folder object is looked up from it the
            // first time Run executes.
            if (this.sourceFolder == null)
            {
                this.sourceFolder = this.VJrDP5ihuy().B0epSlEmlH(this.sourcePath);
            }
            if (this.downloadJob == null)
            {
                this.downloadJob = new DownloadJob(this.Destination, new List<CloudClient.Model.ICloudItem>
                {
                    this.sourceFolder
                }, TransferMode.Undefined);
            }
            // If the path cannot be resolved, the task fails here before any scanning starts.
            if (this.sourceFolder == null)
            {
                this.State = TaskState.Error;
                return;
            }
            this.WHcDrJTg3H(Localizer.DEB9PNn6qi().KjC9VROrg2("CALCULATING"));
            this.DMWDFj1Xed();
            List<DownloadFileTask> list = new List<DownloadFileTask>();
            this.Size = 0L;
            this.CollectTasks(this.Destination, this.sourceFolder, list);
            try
            {
                this.CreateEmptyFolders();
            }
            catch (Exception ex)
            {
                this.WHcDrJTg3H(ex.Message);
                this.State = TaskState.Error;
            }
            // Run stops here if the task was canceled or failed during collection or folder
            // creation, so no child tasks are added or removed.
            if (this.State == TaskState.Canceling || this.State == TaskState.Error)
            {
                return;
            }
            this.WHcDrJTg3H("");
            this.DMWDFj1Xed();
            if (this.S79DZL8kZA() == null)
            {
                this.QiNDExviZ6(new List<CloudTask>());
            }
            else
            {
                // Children in the Canceling, Finished or Error state are gathered under the lock
                // and removed afterwards through Tasks.BlGPOccY8K, outside the lock. That way the
                // list is not changed while it is being enumerated.
                List<CloudTask> list2 = new List<CloudTask>();
                List<CloudTask> list3 = this.S79DZL8kZA();
                Monitor.Enter(list3);
                try
                {
                    foreach (CloudTask task in this.S79DZL8kZA())
                    {
                        if (task.State == TaskState.Canceling || task.State == TaskState.Finished || task.State == TaskState.Error)
                        {
                            list2.Add(task);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(list3);
                }
                foreach (CloudTask finishedTask in list2)
                {
                    AppHost.YWN3Iv4PS2().Tasks.BlGPOccY8K(finishedTask);
                }
            }
            // Skips a new file task when a remaining child already has the same Destination. For
            // example, a restored unfinished child for "C:\dl\Photos\a.jpg" keeps its place
            // instead of being added twice. The check scans every child for every file, so its
            // cost grows with their product.
            foreach (DownloadFileTask fileTask in list)
            {
                bool exists = false;
                List<CloudTask> list4 = this.S79DZL8kZA();
                Monitor.Enter(list4);
                try
                {
                    foreach (CloudTask existingTask in this.S79DZL8kZA())
                    {
                        if (existingTask.Destination == fileTask.Destination)
                        {
                            exists = true;
                            break;
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(list4);
                }
                if (!exists)
                {
                    AppHost.YWN3Iv4PS2().Tasks.KmmeiLnTXM(fileTask, this);
                }
            }
            // Waiting marks that scanning is finished and that the added children now do the
            // transfer work.
            this.State = TaskState.Waiting;
            this.DMWDFj1Xed();
        }

        public override bool IsWaiting()
        {
            return this.State == TaskState.Waiting;
        }

        /// <summary>
        /// Returns true only in the Paused state, and Resume uses it as its guard.
        /// </summary>
        public override bool dO6PyAsgudr()
        {
            return this.State == TaskState.Paused;
        }

        /// <summary>
        /// Acts only while this task is Waiting, and then stops only the children that are
        /// themselves waiting.
        /// </summary>
        public override void Stop()
        {
            if (this.IsWaiting())
            {
                List<CloudTask> list = this.S79DZL8kZA();
                Monitor.Enter(list);
                try
                {
                    foreach (CloudTask task in this.S79DZL8kZA())
                    {
                        if (task.IsWaiting())
                        {
                            task.Stop();
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(list);
                }
            }
        }

        /// <summary>
        /// Resumes only when this task is Paused, and then only the children that report being
        /// paused.
        /// </summary>
        public override void Resume()
        {
            if (this.dO6PyAsgudr())
            {
                List<CloudTask> list = this.S79DZL8kZA();
                Monitor.Enter(list);
                try
                {
                    foreach (CloudTask task in this.S79DZL8kZA())
                    {
                        if (task.dO6PyAsgudr())
                        {
                            task.Resume();
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(list);
                }
            }
        }

        /// <summary>
        /// A task with no children, or with a null list, counts as runnable. Otherwise the result
        /// is true as soon as one child reports true. Returning from inside the loop still releases
        /// the lock through the finally block.
        /// </summary>
        public override bool HasRunnableChild()
        {
            if (this.S79DZL8kZA() == null || this.S79DZL8kZA().Count == 0)
            {
                return true;
            }
            List<CloudTask> list = this.S79DZL8kZA();
            Monitor.Enter(list);
            bool result;
            try
            {
                foreach (CloudTask task in this.S79DZL8kZA())
                {
                    if (task.HasRunnableChild())
                    {
                        return true;
                    }
                }
                result = false;
            }
            finally
            {
                Monitor.Exit(list);
            }
            return result;
        }

        public override bool CanRetry()
        {
            return false;
        }

        public override void Retry()
        {
            if (this.CanRetry())
            {
                this.downloadJob = null;
                this.Start();
            }
        }

        public override void SaveToXml(XmlElement parent)
        {
            XmlDocument ownerDocument = parent.OwnerDocument;
            XmlElement xmlElement = ownerDocument.CreateElement("Task");
            XmlAttribute xmlAttribute = ownerDocument.CreateAttribute("type");
            xmlAttribute.Value = "DownloadFolder";
            xmlElement.Attributes.Append(xmlAttribute);
            XmlElement xmlElement2 = ownerDocument.CreateElement("property");
            xmlAttribute = ownerDocument.CreateAttribute("State");
            xmlAttribute.Value = this.State.ToString();
            xmlElement2.Attributes.Append(xmlAttribute);
            xmlElement.AppendChild(xmlElement2);
            xmlElement2 = ownerDocument.CreateElement("property");
            xmlAttribute = ownerDocument.CreateAttribute("Destination");
            xmlAttribute.Value = this.Destination;
            xmlElement2.Attributes.Append(xmlAttribute);
            xmlElement.AppendChild(xmlElement2);
            xmlElement2 = ownerDocument.CreateElement("property");
            xmlAttribute = ownerDocument.CreateAttribute("Source");
            // The resolved folder's FullPath is preferred when it exists. Otherwise the path
            // restored or given at creation is saved, so a task that never ran keeps its source.
            if (this.sourceFolder != null)
            {
                xmlAttribute.Value = this.sourceFolder.FullPath;
            }
            else
            {
                xmlAttribute.Value = this.sourcePath;
            }
            xmlElement2.Attributes.Append(xmlAttribute);
            xmlElement.AppendChild(xmlElement2);
            xmlElement2 = ownerDocument.CreateElement("property");
            xmlAttribute = ownerDocument.CreateAttribute("Size");
            xmlAttribute.Value = this.Size.ToString();
            xmlElement2.Attributes.Append(xmlAttribute);
            xmlElement.AppendChild(xmlElement2);
            xmlElement2 = ownerDocument.CreateElement("property");
            xmlAttribute = ownerDocument.CreateAttribute("Account");
            xmlAttribute.Value = this.VJrDP5ihuy().Account.Name;
            xmlElement2.Attributes.Append(xmlAttribute);
            xmlAttribute = ownerDocument.CreateAttribute("Provider");
            xmlAttribute.Value = this.VJrDP5ihuy().Account.Provider;
            xmlElement2.Attributes.Append(xmlAttribute);
            xmlElement.AppendChild(xmlElement2);
            XmlElement xmlElement3 = ownerDocument.CreateElement("Subtasks");
            if (this.S79DZL8kZA() != null)
            {
                List<CloudTask> list = this.S79DZL8kZA();
                Monitor.Enter(list);
                try
                {
                    foreach (CloudTask task in this.S79DZL8kZA())
                    {
                        task.SaveToXml(xmlElement3);
                    }
                }
                finally
                {
                    Monitor.Exit(list);
                }
            }
            xmlElement.AppendChild(xmlElement3);
            parent.AppendChild(xmlElement);
        }

        public override Image GetIcon()
        {
            return FileIconResolver.ImhEMSLIrw().re6EQpMr7Z(".MYCOMPUTER", IconSize.Large).ToBitmap();
        }

        /// <summary>
        /// Null until Run resolves it from sourcePath.
        /// </summary>
        private CloudClient.Model.ICloudFolder sourceFolder;

        private DownloadJob downloadJob;

        private string sourcePath;

        /// <summary>
        /// Passed unchanged to every DownloadFileTask that CollectFolder creates. It is set to
        /// false in the constructor.
        /// </summary>
        private bool fileTaskFlag;

        /// <summary>
        /// Local paths of remote folders with no content, filled by CollectFolder and used by
        /// CreateEmptyFolders.
        /// </summary>
        private List<string> emptyFolders;

        /// <summary>
        /// Number of scans that are queued or running. Workers change it with Interlocked, and
        /// ScanTree and DispatchPending read it alongside the pending stack.
        /// </summary>
        private int activeScans;

        /// <summary>
        /// Carries one folder scan to a thread pool thread, together with the owning task and the
        /// shared pending stack.
        /// </summary>
        private sealed class FolderScanWorker
        {
            public DownloadFolderTask Owner;
            public CloudClient.Model.ICloudFolder cloudFolder;
            public Stack<CloudClient.Model.ICloudFolder> pending;

            /// <summary>
            /// Retries Refresh up to MaxRetries times (6 unless configured), waiting 3^attempt ×
            /// 300 ms after each failure: 900 ms, 2700 ms, 8100 ms, and so on. It also waits after
            /// the last failed attempt. If every attempt fails, the folder's subfolders are never
            /// queued.
            /// </summary>
            internal void ScanFolder(object state)
            {
                bool refreshed = false;
                int maxRetries = AppConfig.QkONQLwvb8().hxrNeL94U9.ngNNmE2wmQ("MaxRetries", 6);
                for (int attempt = 1; attempt <= maxRetries; attempt++)
                {
                    this.Owner.WHcDrJTg3H(Localizer.DEB9PNn6qi().KjC9VROrg2("CALCULATING") + " - " + this.cloudFolder.Name);
                    this.Owner.DMWDFj1Xed();
                    refreshed = this.cloudFolder.Refresh();
                    if (refreshed)
                    {
                        break;
                    }
                    Thread.Sleep((int)Math.Pow(3.0, (double)attempt) * 300);
                }
                if (refreshed)
                {
                    // On cancel the counter is still lowered so that ScanTree can finish, but
                    // DispatchPending is not called, so no further scans start.
                    if (this.Owner.State == TaskState.Canceling)
                    {
                        Interlocked.Decrement(ref this.Owner.activeScans);
                        return;
                    }
                    foreach (CloudClient.Model.ICloudFolder item in this.cloudFolder.SubDirectories)
                    {
                        Stack<CloudClient.Model.ICloudFolder> obj = this.pending;
                        Monitor.Enter(obj);
                        try
                        {
                            this.pending.Push(item);
                        }
                        finally
                        {
                            Monitor.Exit(obj);
                        }
                    }
                }
                // This decrement must happen before the dispatch so that the finished scan frees a
                // slot for the next folder on the stack.
                Interlocked.Decrement(ref this.Owner.activeScans);
                this.Owner.DispatchPending(this.pending);
            }
        }
    }
}
