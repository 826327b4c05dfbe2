/*
 * Downloads a remote cloud folder into a local destination by expanding it into one file-download
 * subtask per remote file. Finish queues PrepareDownload on a pool thread. PrepareDownload
 * resolves the source folder, loads the remote tree with up to eight folder refreshes in parallel,
 * then walks the loaded tree to build file tasks and a list of folders that need to be created
 * empty. The task and its subtasks are written to XML by LoadFrom and rebuilt by the XmlNode
 * constructor, and the two must use the same element and attribute names.
 */
using CloudClient.Model;
using Common.Utilities;
using Localization2;
using NjuoeEpjESmKdPsqOPa;
using p3siOfI31KQ33OYWHGH;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Xml;

namespace CloudDownloads
{
    internal class DownloadFolderTask : TransferTask
    {
        /// <summary>
        /// Resolved lazily from sourcePath in PrepareDownload; when set, LoadFrom saves its
        /// FullPath instead of sourcePath.
        /// </summary>
        private ICloudFolder sourceFolder;
        /// <summary>
        /// Shared by every FileDownloadTask built in CollectFilesRecursive; Run clears it so
        /// PrepareDownload builds a new one.
        /// </summary>
        private DownloadJob downloadJob;
        private string sourcePath;
        private bool overwrite;
        /// <summary>
        /// Local paths of remote folders that have no files and no subfolders; they are filled
        /// during the tree walk and created by CreateEmptyFolders.
        /// </summary>
        private List<string> emptyFolders;
        /// <summary>
        /// Number of folder-refresh workers that are queued or running. It is changed only through
        /// Interlocked, and ScanFolderTree waits for it to drop to zero.
        /// </summary>
        private int activeScans;
        /// <summary>
        /// Rebuilds a saved task from the element that LoadFrom writes. A missing property
        /// attribute makes SelectSingleNode return null, so reading Value throws.
        /// </summary>
        public DownloadFolderTask(XmlNode e)
            : base(null, null)
        {
            string text = e.SelectSingleNode("property/@State").Value;
            string text2 = e.SelectSingleNode("property/@Destination").Value;
            string text3 = e.SelectSingleNode("property/@Source").Value;
            string text4 = e.SelectSingleNode("property/@Account").Value;
            string text5 = e.SelectSingleNode("property/@Provider").Value;
            string s = e.SelectSingleNode("property/@Size").Value;
            // The source path is resolved against the provider name before it is stored in both
            // Source and sourcePath.
            text3 = CommonUtilities.ResolveSourcePath(text5, text3);
            emptyFolders = new List<string>();
            SetProvider(AppContext.GetInstance().FindProvider(text5, text4));
            Operation = FileOperation.Download;
            Destination = text2;
            Source = text3;
            Size = long.Parse(s);
            sourceFolder = null;
            sourcePath = text3;
            overwrite = false;
            base.State = (TaskState)Enum.Parse(typeof(TaskState), text, true);
            XmlNodeList xmlNodeList = e.SelectNodes("Subtasks/*");
            SetChildren(new List<TransferTask>());
            List<TransferTask> list = new List<TransferTask>();
            // Each saved subtask is rebuilt as a file download owned by this task; a subtask whose
            // node cannot be parsed is dropped silently.
            foreach (XmlNode item in xmlNodeList)
            {
                try
                {
                    FileDownloadTask item2 = new FileDownloadTask(item, this);
                    list.Add(item2);
                }
                catch
                {
                }
            }
            AppContext.GetInstance().Tasks.AddTasks(list);
            // A task saved while still scanning, or in an unknown state, whose child list is empty
            // has nothing left to resume, so it goes back to Queued.
            if (base.State == TaskState.GettingLink || base.State == TaskState.Unknown)
            {
                if (GetChildren().Count == 0)
                {
                    base.State = TaskState.Queued;
                }
            }
            Pause();
        }
        public override void Cancel()
        {
            base.State = TaskState.Cancelled;
            Pause();
            if (GetChildren() == null)
            {
                return;
            }
            // Locking the child list keeps it from being enumerated while other code that locks on
            // the same list changes it.
            lock (GetChildren())
            {
                foreach (TransferTask item in GetChildren())
                {
                    item.Cancel();
                }
            }
        }
        public override void Finish()
        {
            base.State = TaskState.GettingLink;
            Pause();
            // The tree scan can take a long time and sleeps between retries, so it runs on a pool
            // thread and the caller is not blocked.
            ThreadPool.QueueUserWorkItem(PrepareDownload, sourceFolder);
        }
        /// <summary>
        /// Blocks until the whole tree under e has been loaded. It polls every 300 ms until the
        /// stack is empty and no refresh worker is active, or until the task is cancelled.
        /// </summary>
        private void ScanFolderTree(ICloudFolder e)
        {
            Stack<ICloudFolder> stack = new Stack<ICloudFolder>();
            stack.Push(e);
            // Reset before the first dispatch so that a count left over from an earlier scan
            // cannot keep the wait loop running.
            activeScans = 0;
            ProcessPendingFolders(stack);
            int num = stack.Count;
            while (num > 0 || activeScans > 0)
            {
                lock (stack)
                {
                    num = stack.Count;
                }
                if (base.State == TaskState.Cancelled)
                {
                    break;
                }
                Thread.Sleep(300);
            }
        }
        /// <summary>
        /// Refreshes one folder on a pool thread and retries on failure. The wait after failed
        /// attempt n is 3^n × 300 ms: 900 ms after the first, 2700 ms after the second, and with
        /// the default 6 retries up to 218,700 ms after the sixth.
        /// </summary>
        private void QueueFolderRefresh(ICloudFolder cloudFolder, Stack<ICloudFolder> pending)
        {
            // Incremented before the work item is queued, so the wait loop in ScanFolderTree
            // already sees work in flight while the stack is empty.
            Interlocked.Increment(ref activeScans);
            ThreadPool.QueueUserWorkItem(delegate
            {
                bool flag = false;
                int num = SettingsProvider.GetInstance().Settings.GetInt("MaxRetries", 6);
                int num2 = 1;
                while (!flag && num2 <= num)
                {
                    SetErrorMessage(string.Concat(Localizer.GetInstance().Translate("CALCULATING"), " - ", cloudFolder.Name));
                    Pause();
                    if (!(flag = cloudFolder.Refresh()))
                    {
                        Thread.Sleep((int)Math.Pow(3.0, num2) * 300);
                    }
                    num2++;
                }
                // If every attempt fails, the subfolders are not pushed and this branch stays
                // unloaded here; CollectFilesRecursive tries Refresh on it once more later.
                if (flag)
                {
                    if (base.State == TaskState.Cancelled)
                    {
                        // The counter is decremented even on this early return, or ScanFolderTree
                        // would wait forever for a worker that has ended.
                        Interlocked.Decrement(ref activeScans);
                        return;
                    }
                    foreach (ICloudFolder subDirectory in cloudFolder.SubDirectories)
                    {
                        lock (pending)
                        {
                            pending.Push(subDirectory);
                        }
                    }
                }

                // The decrement comes before the call below, so this worker's slot is free when
                // the next folders are dispatched.
                Interlocked.Decrement(ref activeScans);
                ProcessPendingFolders(pending);
            });
        }
        /// <summary>
        /// Takes folders off the stack until eight refreshes are in flight. A folder whose files
        /// are already loaded is expanded inline without a worker, and only unloaded folders use a
        /// slot. The nested lock on pending is allowed because Monitor locks are re-entrant.
        /// </summary>
        private void ProcessPendingFolders(Stack<ICloudFolder> pending)
        {
            lock (pending)
            {
                while (activeScans < 8)
                {
                    if (pending.Count <= 0)
                    {
                        break;
                    }
                    ICloudFolder cloudFolder = pending.Pop();
                    if (cloudFolder.Files != null)
                    {
                        foreach (ICloudFolder subDirectory in cloudFolder.SubDirectories)
                        {
                            lock (pending)
                            {
                                pending.Push(subDirectory);
                            }
                        }
                    }
                    else
                    {
                        QueueFolderRefresh(cloudFolder, pending);
                    }
                }
            }
        }
        /// <summary>
        /// Runs in two phases: first the tree is loaded in parallel, then it is walked in order to
        /// build the tasks. Exceptions are swallowed, so the caller sees only the resulting State.
        /// </summary>
        private void CollectFiles(string e, ICloudFolder f, List<FileDownloadTask> downloadFileTasks)
        {
            try
            {
                if (base.State != TaskState.Cancelled)
                {
                    ScanFolderTree(f);
                    SetErrorMessage("");
                    Pause();
                    if (base.State != TaskState.Cancelled)
                    {
                        CollectFilesRecursive(e, f, downloadFileTasks);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Maps folder f to the local path e/f.Name and adds one FileDownloadTask per file,
        /// recursing into each subfolder. Size grows by each task's size. Any exception sets State
        /// to Error, and PrepareDownload checks for that.
        /// </summary>
        private void CollectFilesRecursive(string e, ICloudFolder f, List<FileDownloadTask> downloadFileTasks)
        {
            string result;
            try
            {
                if (base.State != TaskState.Cancelled)
                {
                    result = Path.Combine(e, f.Name);
                    // A folder name that resolves outside the parent path, for example "..\x", is
                    // skipped together with its whole subtree.
                    if (!IsInsideFolder(e, result))
                    {
                        return;
                    }
                    // A folder still not loaded after the parallel scan gets one more Refresh; if
                    // that fails, the folder is skipped without an error.
                    if ((f.Files == null || f.SubDirectories == null) && !f.Refresh())
                    {
                        return;
                    }

                    if (base.State != TaskState.Cancelled)
                    {
                        List<ICloudFile> list;
                        // Copying under lock lets the loop run without holding the folder's list
                        // while the tasks are built.
                        lock (f.Files)
                        {
                            list = new List<ICloudFile>(f.Files);
                        }
                        bool flag = false;
                        foreach (ICloudFile item in list)
                        {
                            flag = true;
                            FileDownloadTask fileDownloadTask = new FileDownloadTask(item, result, downloadJob, this, overwrite);
                            downloadFileTasks.Add(fileDownloadTask);
                            Size += fileDownloadTask.Size;
                            if (base.State == TaskState.Cancelled)
                            {
                                return;
                            }
                        }
                        Pause();
                        List<ICloudFolder> list2;
                        lock (f.SubDirectories)
                        {
                            list2 = new List<ICloudFolder>(f.SubDirectories);
                        }
                        foreach (ICloudFolder item2 in list2)
                        {
                            flag = true;
                            CollectFilesRecursive(result, item2, downloadFileTasks);
                            if (base.State == TaskState.Cancelled)
                            {
                                break;
                            }
                        }
                        // A folder that has at least one file or subfolder gets its path from the
                        // file downloads, so only folders that are fully empty are recorded.
                        if (!flag)
                        {
                            emptyFolders.Add(result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SetErrorMessage(ex.ToString());
                base.State = TaskState.Error;
            }
        }
        /// <summary>
        /// Adds a trailing separator to the root so that "C:\dl2\a" does not match root "C:\dl". An
        /// empty base means the current directory. Comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        private void CreateEmptyFolders()
        {
            foreach (string item in emptyFolders)
            {
                if (!Directory.Exists(item))
                {
                    Directory.CreateDirectory(item);
                }
            }
        }
        /// <summary>
        /// Runs on a pool thread from Finish. It builds the subtasks, creates empty folders, prunes
        /// finished children, adds new file tasks and sets State to Running.
        /// </summary>
        private void PrepareDownload(object e)
        {
            if (sourceFolder == null)
            {
                sourceFolder = GetProvider().GetFolder(sourcePath);
            }
            if (downloadJob == null)
            {
                downloadJob = new DownloadJob(base.Destination, new List<ICloudItem>
                {
                    sourceFolder
                }, ConflictPolicy.Ask);
            }
            if (sourceFolder == null)
            {
                base.State = TaskState.Error;
                return;
            }
            SetErrorMessage(Localizer.GetInstance().Translate("CALCULATING"));
            Pause();
            List<FileDownloadTask> list = new List<FileDownloadTask>();
            // Size is cleared because CollectFilesRecursive adds each collected file to it.
            Size = 0L;
            CollectFiles(base.Destination, sourceFolder, list);
            if (base.State == TaskState.Cancelled || base.State == TaskState.Error)
            {
                return;
            }
            try
            {
                CreateEmptyFolders();
            }
            catch (Exception ex)
            {
                SetErrorMessage(ex.ToString());
                base.State = TaskState.Error;
                return;
            }
            SetErrorMessage("");
            Pause();
            if (GetChildren() == null)
            {
                SetChildren(new List<TransferTask>());
            }
            else
            {
                // Finished children are collected first and removed after the lock, so no task is
                // removed while the child list is being enumerated.
                List<TransferTask> list2 = new List<TransferTask>();
                lock (GetChildren())
                {
                    foreach (TransferTask item in GetChildren())
                    {
                        if (item.State == TaskState.Cancelled || item.State == TaskState.Completed || item.State == TaskState.Error)
                        {
                            list2.Add(item);
                        }
                    }
                }
                foreach (TransferTask item2 in list2)
                {
                    AppContext.GetInstance().Tasks.RemoveTask(item2);
                }
            }
            // A file task whose Destination matches an existing child is skipped, so tasks kept
            // from an earlier run are not added twice.
            foreach (FileDownloadTask item3 in list)
            {
                bool flag = false;
                lock (GetChildren())
                {
                    foreach (TransferTask item4 in GetChildren())
                    {
                        if (item4.Destination == item3.Destination)
                        {
                            flag = true;
                        }
                    }
                }
                if (!flag)
                {
                    AppContext.GetInstance().Tasks.AddSubtask(item3, this);
                }
            }
            base.State = TaskState.Running;
            Pause();
        }
        /// <summary>
        /// Only a task in the Unknown state can be retried.
        /// </summary>
        public override bool CanRetry()
        {
            if (base.State == TaskState.Unknown)
            {
                return true;
            }
            return false;
        }
        public override bool CanCancel()
        {
            if (base.State == TaskState.Paused)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Forwards to children only when this task can retry, and resets only the children that
        /// report CanRetry.
        /// </summary>
        public override void Reset()
        {
            if (CanRetry())
            {
                lock (GetChildren())
                {
                    foreach (TransferTask item in GetChildren())
                    {
                        if (item.CanRetry())
                        {
                            item.Reset();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Forwards to children only while this task is Paused, and cleans up only the children
        /// whose CanCancel is true.
        /// </summary>
        public override void Cleanup()
        {
            if (CanCancel())
            {
                lock (GetChildren())
                {
                    foreach (TransferTask item in GetChildren())
                    {
                        if (item.CanCancel())
                        {
                            item.Cleanup();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true as soon as any child's Prepare returns true; the children after it are not
        /// called. It also returns true when there are no children, and false only when every child
        /// returns false.
        /// </summary>
        public override bool Prepare()
        {
            if (GetChildren() != null && GetChildren().Count != 0)
            {
                lock (GetChildren())
                {
                    foreach (TransferTask item in GetChildren())
                    {
                        if (item.Prepare())
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
            return true;
        }
        public override bool Validate()
        {
            return false;
        }
        /// <summary>
        /// When Validate passes, the job is cleared so PrepareDownload rebuilds it with the current
        /// Destination.
        /// </summary>
        public override void Run()
        {
            if (Validate())
            {
                downloadJob = null;
                Finish();
            }
        }
        /// <summary>
        /// Writes this task as a Task element of type "DownloadFolder" into e, with one property
        /// element per value. Account and Provider share one property element. The children are
        /// written under Subtasks, which the XmlNode constructor reads back.
        /// </summary>
        public override void LoadFrom(XmlElement e)
        {
            XmlDocument ownerDocument = e.OwnerDocument;
            XmlElement xmlElement = ownerDocument.CreateElement("Task");
            XmlAttribute xmlAttribute = ownerDocument.CreateAttribute("type");
            xmlAttribute.Value = "DownloadFolder";
            xmlElement.Attributes.Append(xmlAttribute);
            XmlElement xmlElement2 = ownerDocument.CreateElement("property");
            xmlAttribute = ownerDocument.CreateAttribute("State");
            xmlAttribute.Value = base.State.ToString();
            xmlElement2.Attributes.Append(xmlAttribute);
            xmlElement.AppendChild(xmlElement2);
            xmlElement2 = ownerDocument.CreateElement("property");
            xmlAttribute = ownerDocument.CreateAttribute("Destination");
            xmlAttribute.Value = base.Destination;
            xmlElement2.Attributes.Append(xmlAttribute);
            xmlElement.AppendChild(xmlElement2);
            xmlElement2 = ownerDocument.CreateElement("property");
            xmlAttribute = ownerDocument.CreateAttribute("Source");
            // The resolved folder's FullPath is preferred, so the saved path matches the folder
            // that was actually scanned.
            if (sourceFolder != null)
            {
                xmlAttribute.Value = sourceFolder.FullPath;
            }
            else
            {
                xmlAttribute.Value = sourcePath;
            }
            xmlElement2.Attributes.Append(xmlAttribute);
            xmlElement.AppendChild(xmlElement2);
            xmlElement2 = ownerDocument.CreateElement("property");
            xmlAttribute = ownerDocument.CreateAttribute("Size");
            xmlAttribute.Value = Size.ToString();
            xmlElement2.Attributes.Append(xmlAttribute);
            xmlElement.AppendChild(xmlElement2);
            xmlElement2 = ownerDocument.CreateElement("property");
            xmlAttribute = ownerDocument.CreateAttribute("Account");
            xmlAttribute.Value = GetProvider().Account.Name;
            xmlElement2.Attributes.Append(xmlAttribute);
            xmlAttribute = ownerDocument.CreateAttribute("Provider");
            xmlAttribute.Value = GetProvider().Account.Provider;
            xmlElement2.Attributes.Append(xmlAttribute);
            xmlElement.AppendChild(xmlElement2);
            XmlElement xmlElement3 = ownerDocument.CreateElement("Subtasks");
            if (GetChildren() != null)
            {
                lock (GetChildren())
                {
                    foreach (TransferTask item in GetChildren())
                    {
                        item.LoadFrom(xmlElement3);
                    }
                }
            }
            xmlElement.AppendChild(xmlElement3);
            e.AppendChild(xmlElement);
        }
        /// <summary>
        /// Returns the large icon stored under the ".MYCOMPUTER" key as a bitmap.
        /// </summary>
        public override Image GetLargeIcon()
        {
            return IconProvider.GetInstance().GetIcon(".MYCOMPUTER", IconSize.Large).ToBitmap();
        }
    }
}
