/*
 * Compares two folder trees (left and right, each a local folder or a cloud folder), runs the
 * resulting copy and delete jobs, and writes an HTML report of the run. RunComparison comes first.
 * It scans the left side, then the right side, into the shared Items index. Then UpdateStatistics
 * has every entry work out its sync action and totals what is pending. Start2 then runs
 * RunSyncLoop on its own thread, which starts queued items up to a concurrency limit and retries
 * failed ones; OnItemStateChanged counts each completion. The cancelRequested flag is read by
 * every scan, worker and loop, and Items, the pending stack and activeItems serve as locks across
 * thread-pool workers.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading;
using System.Web;

using CloudClient.Model;
using CloudClient.Export;

using SyncModel;
using SyncSettings;
using AirExplorer.Synchronization;
using CloudClient;
using CloudClient.Sync;
using CloudSync.ViewModels;
using SyncTasks;
using AirExplorer.Core;

using LogImportance = CloudClient.Export.Log.LogImportance;

namespace FolderSync {
    internal class FolderSyncTask {
        private IFileSystemItem leftItem;
        private IFileSystemItem rightItem;
        /// <summary>
        /// Normalized forms of the two roots, computed once in the constructor and used only in the
        /// start and end log entries of RunSyncLoop.
        /// </summary>
        private string leftName;
        private string rightName;

        /// <summary>
        /// Comparison, filter and report settings. Starts as DefaultSyncOptions, is replaced by
        /// SetOptions, and is read by SkipFolder, UpdateStatistics and CreateReport.
        /// </summary>
        private SyncConfig options;
        /// <summary>
        /// Set by CancelTransfers; cleared again by RunComparison, Start2 and ResetSyncState.
        /// Scans, refresh workers, UpdateStatistics and RunSyncLoop poll it and stop when it is
        /// set.
        /// </summary>
        private bool cancelRequested;
        /// <summary>
        /// Items whose job has been started and not yet completed or given up. Stays null until the
        /// first Start2, and also serves as the lock around the completed-count and
        /// transferred-bytes updates.
        /// </summary>
        private List<SyncItemViewModel> activeItems;
        /// <summary>
        /// Number of cloud-folder refresh workers queued and not yet finished. It only changes
        /// through Interlocked; ProcessPendingFolders caps it at 8, and ScanSide waits for it to
        /// reach zero.
        /// </summary>
        private int runningRefreshes;
        private string title;

        /// <summary>
        /// Index of both sides' entries, keyed by relative path (MarkChildrenCompleted and
        /// PropagateActionToParents look entries up by GetRelativePath). RunComparison and
        /// ResetSyncState each replace it with a new instance.
        /// </summary>
        public SyncItemCollection Items;

        /// <summary>
        /// True from Start2 until RunSyncLoop exits. CancelTransfers only cancels jobs while it is
        /// set, and ResetSyncState refuses to run while it is set.
        /// </summary>
        private bool isRunning;
        public bool GetIsRunning() {
            return isRunning;
        }
        private void SetIsRunning(bool value) {
            isRunning = value;
        }

        private bool isComparing;
        public bool GetIsComparing() {
            return isComparing;
        }
        private void SetIsComparing(bool value) {
            isComparing = value;
        }

        /// <summary>
        /// While set, RunSyncLoop only sleeps in 333 ms steps and starts no new jobs; jobs already
        /// running are left alone here.
        /// </summary>
        private bool isPaused;
        public bool GetIsPaused() {
            return isPaused;
        }
        public void SetIsPaused(bool value) {
            isPaused = value;
        }

        /// <summary>
        /// Sum of GetActionSize over the entries whose action is CopyToLeft or CopyToRight, as last
        /// computed by UpdateStatistics; delete actions add nothing.
        /// </summary>
        private Int64 pendingBytes;
        public Int64 GetPendingBytes() {
            return pendingBytes;
        }
        private void SetPendingBytes(Int64 value) {
            pendingBytes = value;
        }

        /// <summary>
        /// Number of entries with any action other than NoAction, as last computed by
        /// UpdateStatistics.
        /// </summary>
        private int pendingCount;
        public int GetPendingCount() {
            return pendingCount;
        }
        private void SetPendingCount(int value) {
            pendingCount = value;
        }

        /// <summary>
        /// Raised under the activeItems lock, once for each item that OnItemStateChanged sees
        /// completed and once for each child that MarkChildrenCompleted marks.
        /// </summary>
        private int completedCount;
        public int GetCompletedCount() {
            return completedCount;
        }
        private void SetCompletedCount(int value) {
            completedCount = value;
        }

        /// <summary>
        /// Adds the action size of each item that OnItemStateChanged sees completed. Children
        /// marked through MarkChildrenCompleted add nothing.
        /// </summary>
        private Int64 transferredBytes;
        public Int64 GetTransferredBytes() {
            return transferredBytes;
        }
        private void SetTransferredBytes(Int64 value) {
            transferredBytes = value;
        }

        /// <summary>
        /// Raised at the end of RunSyncLoop, and only when the loop was not cancelled.
        /// </summary>
        public event FinishedHandler Finished;

        private DateTime startTime;
        public DateTime GetStartTime() {
            return startTime;
        }
        private void SetStartTime(DateTime value) {
            startTime = value;
        }

        private DateTime transferStartTime;
        public DateTime GetTransferStartTime() {
            return transferStartTime;
        }
        private void SetTransferStartTime(DateTime value) {
            transferStartTime = value;
        }
        /// <summary>
        /// Set when RunSyncLoop exits, whether or not it was cancelled.
        /// </summary>
        private DateTime finishTime;
        public DateTime GetFinishTime() {
            return finishTime;
        }
        private void SetFinishTime(DateTime value) {
            finishTime = value;
        }
        /// <summary>
        /// Recorded only when RunComparison finishes without being cancelled; a cancelled
        /// comparison leaves the earlier value.
        /// </summary>
        private TimeSpan comparisonDuration;
        public TimeSpan GetComparisonDuration() {
            return comparisonDuration;
        }
        private void SetComparisonDuration(TimeSpan value) {
            comparisonDuration = value;
        }
        /// <summary>
        /// Only meaningful once RunSyncLoop has exited. Until then the finish time is the default
        /// value or left over from an earlier run.
        /// </summary>
        public TimeSpan GetTransferDuration() {
            return GetFinishTime() - GetTransferStartTime();
        }
        public string GetTitle() {
            // With no title set, falls back to "Sync_" followed by the comparison start time in
            // the current culture's default format.
            return title ?? "Sync_" + GetStartTime().ToString();
        }

        /// <summary>
        /// Raised from OnItemStateChanged after every job-change callback, not only completions,
        /// and also for each child marked by MarkChildrenCompleted.
        /// </summary>
        public event ItemCompletedHandler ItemCompleted;

        public FolderSyncTask(IFileSystemItem left, IFileSystemItem right, string title = null) {
            this.title = title;
            this.leftItem = left;
            this.rightItem = right;
            leftName = SyncItemViewModel.NormalizePath(left);
            rightName = SyncItemViewModel.NormalizePath(right);
            Items = new SyncItemCollection();
            options = new DefaultSyncOptions();
            cancelRequested = false;
            SetIsRunning(false);
            SetIsPaused(false);
        }
        /// <summary>
        /// Also overwrites the task title with name. A side that is a LocalFolder is recorded with
        /// provider and account "Local" and no alias. Any other side is cast to ICloudItem, and its
        /// provider, account name and display name come from the account manager that Kernel
        /// returns for it.
        /// </summary>
        public SyncEntry CreateSyncSummary(string name) {
            this.title = name;
            SyncEntry entry = new SyncEntry(name);
            entry.LeftPath = leftItem.FullPath;
            entry.RightPath = rightItem.FullPath;
            if (leftItem is LocalFolder) {
                entry.LeftProvider = "Local";
                entry.LeftAccount = "Local";
            } else {
                AccountManager cloudacc = Kernel.Instance.GetManager(leftItem as ICloudItem);
                entry.LeftProvider = cloudacc.Account.Provider;
                entry.LeftAccount = cloudacc.Account.Name;
                entry.LeftAlias = cloudacc.Account.DisplayName;
            }
            if (rightItem is LocalFolder) {
                entry.RightProvider = "Local";
                entry.RightAccount = "Local";
            } else {
                AccountManager cloudacc0 = Kernel.Instance.GetManager(rightItem as ICloudItem);
                entry.RightProvider = cloudacc0.Account.Provider;
                entry.RightAccount = cloudacc0.Account.Name;
                entry.RightAlias = cloudacc0.Account.DisplayName;
            }
            entry.Options = options;
            return entry;
        }
        /// <summary>
        /// Returns true when cancelled at any stage and false when the comparison finished. The
        /// left side is scanned completely before the right side starts, because each ScanSide call
        /// blocks until its side is done.
        /// </summary>
        public bool RunComparison() {
            SetStartTime(DateTime.Now);
            SetIsComparing(true);
            Items = new SyncItemCollection();
            cancelRequested = false;
            // ScanSide returns true only when a cancel was seen during the scan.
            if (ScanSide(true)) {
                SetIsComparing(false);
                return true;
            }
            if (ScanSide(false)) {
                SetIsComparing(false);
                return true;
            }
            // Passing a non-null config makes UpdateStatistics call Compare on every entry, so
            // each entry gets its action before the counts are taken.
            UpdateStatistics(options);
            if (cancelRequested) {
                SetIsComparing(false);
                return true;
            }
            SetIsComparing(false);
            SetComparisonDuration(DateTime.Now - GetStartTime());
            return false;
        }
        /// <summary>
        /// The flag is set first, so RunSyncLoop picks up no new items. The active list is copied
        /// under its lock so the lock is not held while jobs are cancelled; only jobs that report
        /// IsRunning get Cancel.
        /// </summary>
        public void CancelTransfers() {
            cancelRequested = true;
            if (GetIsRunning()) {
                List<SyncItemViewModel> activeItems_copy;
                lock (activeItems) {
                    activeItems_copy = new List<SyncItemViewModel>(activeItems);
                }
                foreach (SyncItemViewModel taskitem in activeItems_copy) {
                    if (taskitem.GetCurrentJob() != null && taskitem.GetCurrentJob().IsRunning()) {
                        taskitem.GetCurrentJob().Cancel();
                    }
                }
            }
        }
        /// <summary>
        /// With update false the config is only stored; each entry keeps the action set by the
        /// previous comparison until UpdateStatistics is called with a non-null argument.
        /// </summary>
        public void SetOptions(SyncConfig newOptions, bool update = true) {
            options = newOptions;
            if (update) {
                UpdateStatistics(newOptions);
            }
        }
        /// <summary>
        /// A null argument only recounts the current actions. A non-null one first makes each entry
        /// run Compare against the stored options field, which both callers here set before the
        /// call. Example: entries with CopyToRight of 100 bytes, DeleteLeft of 50 bytes and
        /// NoAction give a pending count of 2 and 100 pending bytes. A cancel stops the loop early,
        /// leaving partial totals.
        /// </summary>
        public void UpdateStatistics(SyncConfig newOptions = null) {
            int compareditems = 0;
            long totalsize = 0;

            foreach (KeyValuePair<string, SyncItemViewModel> keyval in Items) {
                if (newOptions != null) {
                    keyval.Value.Compare(options);
                }
                if (keyval.Value.SyncActionValue != SyncAction.NoAction) {
                    compareditems++;
                }
                if ((keyval.Value.SyncActionValue == SyncAction.CopyToLeft) || (keyval.Value.SyncActionValue == SyncAction.CopyToRight)) {
                    totalsize += keyval.Value.GetActionSize();
                }
                if (cancelRequested) {
                    break;
                }
            }

            SetPendingBytes(totalsize);
            SetPendingCount(compareditems);
        }
        public SyncConfig GetOptions() {
            return options;
        }
        /// <summary>
        /// The counter is raised before the work item is queued, so ScanSide and
        /// ProcessPendingFolders count this refresh at once. On success the worker indexes the
        /// folder and its files, pushes the subfolders that are not skipped, and then drains the
        /// stack again from the pool thread.
        /// </summary>
        private void QueueFolderRefresh(ICloudFolder folder, IFileSystemItem root, bool isLeft, Stack<ICloudFolder> pending) {
            Interlocked.Increment(ref this.runningRefreshes);
            ThreadPool.QueueUserWorkItem((x) => {
                bool refreshed = false;
                // The "MaxRetries" setting (default 6) is the number of refresh attempts. At 0 or
                // below no attempt is made and the folder is logged as failed.
                int max_retries = (int)AppServices.AppContext.Instance.Settings.GetInt("MaxRetries", 6);
                for (int i = 1; !refreshed; i++) {
                    if (i > max_retries) {
                        break;
                    }
                    if (!(refreshed = folder.Refresh())) {
                        // The wait after failed attempt i is 3^i × 300 ms, so the default 6
                        // attempts wait 900, 2700, 8100, 24300, 72900 and 218700 ms, about 328 s
                        // in all. A wait also follows the last failed attempt.
                        Thread.Sleep((int)(Math.Pow(3, i) * 300));
                    }
                }

                if (refreshed) {
                    // A cancel seen after a successful refresh releases the slot and returns
                    // without touching Items or the stack.
                    if (cancelRequested) {
                        Interlocked.Decrement(ref this.runningRefreshes);
                        return;
                    }

                    lock (Items) {
                        Items.AddItem(folder, root, isLeft);
                    }

                    foreach (ICloudFile file in folder.Files) {
                        lock (Items) {
                            Items.AddItem(file, root, isLeft);
                        }
                    }

                    foreach (ICloudFolder cloudFolder2 in folder.SubDirectories) {
                        if (SkipFolder(cloudFolder2, root)) {
                            continue;
                        }
                        lock (pending) {
                            pending.Push(cloudFolder2);
                        }
                    }
                } else {
                    Log.Instance.DoLog(LogImportance.Detailed, "Error refreshing folder " + folder.Name);
                }

                // The slot is released before the stack is drained, so the cap of 8 counts this
                // worker as free and the drain can queue a refresh in its place.
                Interlocked.Decrement(ref this.runningRefreshes);
                if (!cancelRequested) {
                    ProcessPendingFolders(root, isLeft, pending);
                }
            });
        }
        /// <summary>
        /// Pops folders from a LIFO stack, so the walk goes depth-first. A folder whose contents
        /// are already loaded is indexed on the spot and its subfolders pushed, so the loop keeps
        /// going into them. A folder that still needs a refresh goes to QueueFolderRefresh. The
        /// whole drain holds the pending lock; the nested lock on the same object from the same
        /// thread re-enters the monitor.
        /// </summary>
        private void ProcessPendingFolders(IFileSystemItem root, bool isLeft, Stack<ICloudFolder> pending) {
            lock (pending) {
                // Stops once 8 refreshes are in flight or the stack is empty. Any folders still on
                // the stack are picked up when a finishing worker calls this again.
                while (this.runningRefreshes < 8) {
                    if (pending.Count <= 0) {
                        break;
                    }

                    ICloudFolder cloudFolder = pending.Pop();
                    if (!cloudFolder.RefreshNeeded()) {
                        lock (Items) {
                            Items.AddItem(cloudFolder, root, isLeft);
                        }

                        foreach (ICloudFile file in cloudFolder.Files) {
                            lock (Items) {
                                Items.AddItem(file, root, isLeft);
                            }
                        }

                        foreach (ICloudFolder cloudFolder2 in cloudFolder.SubDirectories) {
                            if (SkipFolder(cloudFolder2, root)) {
                                continue;
                            }
                            lock (pending) {
                                pending.Push(cloudFolder2);
                            }
                        }
                    } else {
                        QueueFolderRefresh(cloudFolder, root, isLeft, pending);
                    }
                }
            }
        }
        /// <summary>
        /// A subfolder left unread and out of the index: every one with SyncOnlyRoot, and with
        /// FilterWhileComparing one whose path relative to the root the filter matches.
        /// </summary>
        private bool SkipFolder(IFileSystemItem folder, IFileSystemItem root) {
            // The filter sees the folder's path with the root's prefix removed. For a normalized
            // root "/Docs/" and folder "/Docs/Work", TrimEnd leaves "/Docs" (5 characters), so
            // "/Work" is matched. A new PathFilter is built on every call.
            return options.SyncOnlyRoot || (options.FilterWhileComparing && new PathFilter(options.Filter).Matches(SyncItemViewModel.NormalizePath(folder).Substring(SyncItemViewModel.NormalizePath(root).TrimEnd('/').Length)));
        }
        /// <summary>
        /// Returns true only when a cancel was seen. A cloud root is walked by pool workers while
        /// this thread polls; a local root is walked synchronously. A root of any other type adds
        /// nothing and returns false.
        /// </summary>
        private bool ScanSide(bool isLeft) {
            IFileSystemItem itembase = (isLeft ? this.leftItem : this.rightItem);
            if (itembase is ICloudFolder) {
                Stack<ICloudFolder> pending = new Stack<ICloudFolder>();
                ICloudFolder cloudFolder = (ICloudFolder)itembase;
                pending.Push(cloudFolder);
                // Reset for each side; the two sides never scan at the same time because
                // RunComparison calls this once per side in turn.
                this.runningRefreshes = 0;
                ProcessPendingFolders(itembase, isLeft, pending);

                int possible_threads;
                lock (pending) {
                    possible_threads = pending.Count;
                }
                // Polls every 300 ms until the stack is empty and no refresh worker is left. The
                // stack count is read again under its lock on each pass.
                while (possible_threads > 0 || this.runningRefreshes > 0) {
                    lock (pending) {
                        possible_threads = pending.Count;
                    }
                    if (cancelRequested) {
                        return true;
                    }
                    Thread.Sleep(300);
                }
                return false;
            } else if (itembase is LocalFolder) {
                // Walks the local tree depth-first with its own stack. The root folder itself is
                // indexed too, using itself as the root.
                Stack<LocalFolder> pending = new Stack<LocalFolder>();
                LocalFolder cloudloc = (LocalFolder)itembase;
                pending.Push(cloudloc);
                while (pending.Count > 0) {
                    cloudloc = pending.Pop();
                    lock (Items) {
                        Items.AddItem(cloudloc, itembase, isLeft);
                    }

                    // Checked once per folder, after that folder's own entry is added and before
                    // its files are added.
                    if (cancelRequested) {
                        return true;
                    }

                    foreach (LocalFile origin_file in cloudloc.GetFiles()) {
                        lock (Items) {
                            Items.AddItem(origin_file, itembase, isLeft);
                        }
                    }
                    foreach (LocalFolder dedest_folder in cloudloc.GetFolders()) {
                        if (!SkipFolder(dedest_folder, itembase)) {
                            pending.Push(dedest_folder);
                        }
                    }
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Resets the run counters and swaps in a fresh active list before the loop thread starts.
        /// isRunning is set before the start, so CancelTransfers already sees a running task. A new
        /// Thread is a foreground thread by default, so it keeps the process alive until the loop
        /// exits.
        /// </summary>
        public void Start2() {
            SetTransferStartTime(DateTime.Now);
            cancelRequested = false;
            SetCompletedCount(0);
            SetTransferredBytes(0);
            if (activeItems != null) {
                activeItems.Clear();
            }
            SetIsRunning(true);
            activeItems = new List<SyncItemViewModel>();
            Thread threadonthur = new Thread(RunSyncLoop);
            threadonthur.Start();
        }
        /// <summary>
        /// Each pass counts the running active items. Below the "SimultaneousUploads" limit
        /// (default 5) it starts the first Queued entry. When no entry is queued, it restarts a
        /// failed active item or drops one that is out of retries. It exits once nothing is queued
        /// and the active list is empty, or on cancel.
        /// </summary>
        public void RunSyncLoop() {
            Log.Instance.DoLog(LogImportance.Normal, "SyncTask", SyncText.StateName(TaskState.Running), "", leftName, rightName);
            while (!cancelRequested) {
                if (GetIsPaused()) {
                    Thread.Sleep(333);
                    continue;
                }

                Boolean idle = true;

                int runningCount;
                lock (activeItems) {
                    runningCount = activeItems.Count(delegate(SyncItemViewModel taskitem) {
                        return taskitem.State == TaskState.Running || taskitem.State == TaskState.Running;
                    });
                }

                // Finished, skipped and errored entries are never Queued, so only entries that
                // still await a job are picked here.
                if (runningCount < AppServices.AppContext.Instance.Settings.GetInt("SimultaneousUploads", 5)) {
                    SyncItemViewModel taskitem = Items.Values.FirstOrDefault(item => item.State == TaskState.Queued);
                    if (taskitem == null) {
                        lock (activeItems) {
                            taskitem = activeItems.FirstOrDefault(taskitem0 => taskitem0.State == TaskState.Error);
                        }
                        if (taskitem != null) {
                            int max_retries = AppServices.AppContext.Instance.Settings.GetInt("Retries", 6) + 1;
                            // "Retries" defaults to 6, plus one, so a failed job is restarted
                            // while its Retries counter is below 7. Otherwise the item leaves the
                            // active list and stays in Error.
                            if (taskitem.GetCurrentJob().Retries < max_retries) {
                                taskitem.State = TaskState.Running;
                                // Detaching before attaching leaves exactly one subscription.
                                // OnItemStateChanged detaches itself after each callback, so a
                                // retried item needs the handler again.
                                taskitem.JobChanged -= new JobEventHandler(OnItemStateChanged);
                                taskitem.JobChanged += new JobEventHandler(OnItemStateChanged);
                                taskitem.GetCurrentJob().Start();
                                // Skips the 333 ms sleep so the loop can go straight on to the
                                // next item.
                                continue;
                            } else {
                                lock (activeItems) {
                                    activeItems.Remove(taskitem);
                                }
                                taskitem = null;
                            }
                        }
                        // Items still Running stay in the list, so the loop keeps waiting while
                        // any job is unfinished.
                        if (activeItems.Count == 0) {
                            break;
                        }
                    }

                    if (taskitem != null) {
                        taskitem.JobChanged += new JobEventHandler(OnItemStateChanged);
                        // Execute may return no job. Then idle is cleared and the next pass starts
                        // at once without sleeping; when a job did start, the pass still ends with
                        // a sleep.
                        CloudTask task = taskitem.Execute(this.leftItem, this.rightItem);
                        taskitem.SetCurrentJob(task);
                        if (task != null) {
                            lock (activeItems) {
                                activeItems.Add(taskitem);
                            }
                            taskitem.State = TaskState.Running;
                            task.Start();
                        } else {
                            idle = false;
                        }
                    }
                }

                if (idle) {
                    Thread.Sleep(333);
                }
            }

            Log.Instance.DoLog(LogImportance.Normal, "SyncTask", this.cancelRequested ? SyncText.StateName(TaskState.Cancelled) : SyncText.StateName(TaskState.Completed), "", leftName, rightName);
            SetIsRunning(false);
            SetFinishTime(DateTime.Now);

            // A cancelled run logs as Cancelled and does not raise Finished.
            if (Finished != null && !cancelRequested) {
                Finished(this);
            }
        }
        /// <summary>
        /// Handles a JobChanged callback. On completion it removes the job from its group, counts
        /// the item's bytes and completion, and drops the item from the active list. A completed
        /// delete also completes the matching children. The handler always detaches itself and
        /// passes every state change, not only completions, on to ItemCompleted.
        /// </summary>
        private void OnItemStateChanged(SyncItemViewModel item) {
            if (item.State == TaskState.Completed) {
                if (item.GetCurrentJob() != null) {
                    item.GetCurrentJob().GetGroup().Remove(item.GetCurrentJob());
                    item.FinishJob();
                }
                lock (activeItems) {
                    SetTransferredBytes(GetTransferredBytes() + item.GetActionSize());
                    int completed = GetCompletedCount();
                    SetCompletedCount(completed + 1);

                    activeItems.Remove(item);
                }

                if (item.SyncActionValue == SyncAction.DeleteLeft || item.SyncActionValue == SyncAction.DeleteRight) {
                    MarkChildrenCompleted(item);
                }
            }

            item.JobChanged -= new JobEventHandler(OnItemStateChanged);

            if (ItemCompleted != null) {
                ItemCompleted(item);
            }
        }
        /// <summary>
        /// Example: a completed DeleteRight on "/Photos" marks "/Photos/a.jpg" and
        /// "/Photos/Trip/b.jpg" completed when they also carry DeleteRight, but not "/Photos2/x",
        /// because of the appended "/". Once Completed, those entries are never Queued, so
        /// RunSyncLoop starts no job for them.
        /// </summary>
        private void MarkChildrenCompleted(SyncItemViewModel item) {
            if (item.SyncActionValue != SyncAction.DeleteLeft && item.SyncActionValue != SyncAction.DeleteRight) {
                return;
            }

            string relativePath = item.GetRelativePath();

            foreach (KeyValuePair<string, SyncItemViewModel> keyval in Items.Where(keyval => keyval.Key.StartsWith(relativePath + "/") && keyval.Value.SyncActionValue == item.SyncActionValue)) {
                keyval.Value.State = TaskState.Completed;

                lock (activeItems) {
                    int completed = GetCompletedCount();
                    SetCompletedCount(completed + 1);
                }

                if (ItemCompleted != null) {
                    ItemCompleted(keyval.Value);
                }
            }
        }
        /// <summary>
        /// Gives the item and every entry below its relative path the item's own action; the
        /// appended "/" keeps siblings with the same prefix out.
        /// </summary>
        internal void SetChildrenAction(SyncItemViewModel item) {
            string relativePath = item.GetRelativePath();

            foreach (KeyValuePair<string, SyncItemViewModel> keyval in Items.Where(keyval => keyval.Key == relativePath || keyval.Key.StartsWith(relativePath + "/"))) {
                keyval.Value.SyncActionValue = item.SyncActionValue;
            }
        }
        /// <summary>
        /// Marks each ancestor with the same copy action. Example: CopyToRight on "/A/B/c.txt" sets
        /// "/A/B", then "/A"; the parent of "/A" is the empty string, which ends the walk.
        /// </summary>
        internal void PropagateActionToParents(SyncItemViewModel item) {
            if (item.SyncActionValue == SyncAction.CopyToLeft || item.SyncActionValue == SyncAction.CopyToRight) {
                string parentrelativepath = item.GetRelativePath().Substring(0, item.GetRelativePath().LastIndexOf('/'));

                if (parentrelativepath.Length > 0) {
                    SyncItemViewModel parentItem = Items[parentrelativepath];

                    if (parentItem != null) {
                        parentItem.SyncActionValue = item.SyncActionValue;

                        PropagateActionToParents(parentItem);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and changes nothing while a run is active. Otherwise it clears the cached
        /// contents of both roots, so the next comparison reads fresh listings, and empties the
        /// index; counters and times are kept.
        /// </summary>
        internal bool ResetSyncState() {
            if (GetIsRunning()) {
                return false;
            }

            if (leftItem is ICloudFolder) {
                (leftItem as ICloudFolder).ResetContent();
            }
            if (rightItem is ICloudFolder) {
                (rightItem as ICloudFolder).ResetContent();
            }

            if (leftItem is LocalFolder) {
                (leftItem as LocalFolder).ResetContent();
            }
            if (rightItem is LocalFolder) {
                (rightItem as LocalFolder).ResetContent();
            }

            Items = new SyncItemCollection();
            cancelRequested = false;
            return true;
        }
        internal SyncStatistics GetStatistics() {
            return new SyncStatistics(Items);
        }

        /// <summary>
        /// Each distinct &lt;%=LBL_name%&gt; placeholder is translated once. StringDictionary
        /// stores keys in lower case, so the placeholder is rebuilt with ToUpper. Example:
        /// "&lt;%=LBL_TOTAL%&gt;" is stored as key "total", translated from "TOTAL", and replaced
        /// through "&lt;%=LBL_TOTAL%&gt;". Only placeholders written in upper case are therefore
        /// replaced.
        /// </summary>
        private string LoadReportTemplate() {
            var sb = new StringBuilder(SyncText.ReportTemplate());

            var regex = new Regex("<%=LBL_(?<variable>.[^%]+)%>", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.Multiline);
            var match = regex.Match(sb.ToString());

            StringDictionary sd = new StringDictionary();
            while (match.Success) {
                var value = match.Groups["variable"].ToString();
                if (!sd.ContainsKey(value)) {
                    sd.Add(value, Localization2.Localizer.GetInstance().Translate(value));
                }
                match = match.NextMatch();
            }
            foreach (DictionaryEntry entry in sd) {
                sb.Replace("<%=LBL_" + ((string)entry.Key).ToUpper() + "%>", (string)entry.Value);
            }

            return sb.ToString();
        }

        private string FormatDuration(TimeSpan duration) {
            // Drops fractions of a second: 1 day, 2 h, 3 min and 4.567 s become "1.02:03:04".
            return new TimeSpan(duration.Days, duration.Hours, duration.Minutes, duration.Seconds).ToString();
        }

        /// <summary>
        /// Fills the template's fixed placeholders with the roots, options, times and statistics,
        /// HTML-encoding names, paths and the filter. It then builds one table row for each entry
        /// in Error state.
        /// </summary>
        public string CreateReport() {
            var html = LoadReportTemplate();

            html = html.Replace("<%=Title%>", HttpUtility.HtmlEncode(GetTitle()));

            var a0 = (leftItem is ICloudFolder ? (leftItem as ICloudFolder).CloudProvider.Name : "Local");
            var a1 = (rightItem is ICloudFolder ? (rightItem as ICloudFolder).CloudProvider.Name : "Local");

            // Account display names are looked up only for cloud folders; a local side shows "-".
            var a2 = leftItem is ICloudFolder ? Kernel.Instance.GetManager(leftItem as ICloudFolder).Account.DisplayName : "-";
            var a3 = rightItem is ICloudFolder ? Kernel.Instance.GetManager(rightItem as ICloudFolder).Account.DisplayName : "-";

            html = html.Replace("<%=Source%>", a0);
            html = html.Replace("<%=SourceAccount%>", HttpUtility.HtmlEncode(a2));
            html = html.Replace("<%=DestinationAccount%>", HttpUtility.HtmlEncode(a3));
            html = html.Replace("<%=Destination%>", HttpUtility.HtmlEncode(a1));

            html = html.Replace("<%=SourcePath%>", HttpUtility.HtmlEncode(leftItem.FullPath));
            html = html.Replace("<%=DestinationPath%>", HttpUtility.HtmlEncode(rightItem.FullPath));

            html = html.Replace("<%=SyncType%>", HttpUtility.HtmlEncode(options.DisplayName) + ": " + HttpUtility.HtmlEncode(options.Note));
            html = html.Replace("<%=HashEnabled%>", options.CompareHash.ToString());
            // The filter's lines are joined with "; " so they fit on one line.
            html = html.Replace("<%=Filter%>", HttpUtility.HtmlEncode(options.Filter.Replace(Environment.NewLine, "; ")));

            html = html.Replace("<%=Started%>", GetStartTime().ToString());
            html = html.Replace("<%=TransferStarted%>", GetTransferStartTime().ToString());
            html = html.Replace("<%=Finished%>", GetFinishTime().ToString());
            html = html.Replace("<%=TransferDuration%>", FormatDuration(GetTransferDuration()));
            html = html.Replace("<%=ComparisonDuration%>", FormatDuration(GetComparisonDuration()));

            SyncStatistics total_stats = GetStatistics();
            html = html.Replace("<%=TotalTasks%>", (total_stats.TotalFiles + total_stats.TotalFolders).ToString());
            html = html.Replace("<%=TotalSize%>", SyncText.FormatSize(total_stats.TotalFilesSize));
            // The transfer size counts the bytes of failed files as well as the downloaded and
            // uploaded bytes.
            html = html.Replace("<%=TransferSize%>", SyncText.FormatSize((total_stats.DownloadedFilesSize + total_stats.UploadedFilesSize + total_stats.FailedFilesSize)));

            html = html.Replace("<%=TotalErrors%>", (total_stats.FailedFolders + total_stats.FailedFiles).ToString());
            html = html.Replace("<%=TotalFolders%>", total_stats.TotalFolders.ToString());
            html = html.Replace("<%=IgnoredFolders%>", total_stats.IgnoredFolders.ToString());
            html = html.Replace("<%=ToRightFolders%>", total_stats.ToRightFolders.ToString());
            html = html.Replace("<%=ToLeftFolders%>", total_stats.ToLeftFolders.ToString());
            html = html.Replace("<%=DeletedFolders%>", total_stats.DeletedFolders.ToString());
            html = html.Replace("<%=FailedFolders%>", total_stats.FailedFolders.ToString());
            html = html.Replace("<%=TotalFiles%>", total_stats.TotalFiles.ToString());
            html = html.Replace("<%=UploadedFiles%>", total_stats.UploadedFiles.ToString());
            html = html.Replace("<%=DownloadedFiles%>", total_stats.DownloadedFiles.ToString());
            html = html.Replace("<%=IgnoredFiles%>", total_stats.IgnoredFiles.ToString());
            html = html.Replace("<%=DeletedFiles%>", total_stats.DeletedFiles.ToString());
            html = html.Replace("<%=FailedFiles%>", total_stats.FailedFiles.ToString());

            html = html.Replace("<%=TotalFilesSize%>", SyncText.FormatSize(total_stats.TotalFilesSize));
            html = html.Replace("<%=UploadedFilesSize%>", SyncText.FormatSize(total_stats.UploadedFilesSize));
            html = html.Replace("<%=DownloadedFilesSize%>", SyncText.FormatSize(total_stats.DownloadedFilesSize));
            html = html.Replace("<%=IgnoredFilesSize%>", SyncText.FormatSize(total_stats.IgnoredFilesSize));
            html = html.Replace("<%=DeletedFilesSize%>", SyncText.FormatSize(total_stats.DeletedFilesSize));
            html = html.Replace("<%=FailedFilesSize%>", SyncText.FormatSize(total_stats.FailedFilesSize));

            // The two placeholders take CSS display values, so the template shows either its error
            // block or its no-error block.
            if (total_stats.FailedFiles + total_stats.FailedFolders > 0) {
                html = html.Replace("<%=NOERRORS%>", "none");
                html = html.Replace("<%=ERRORS%>", "block");
            } else {
                html = html.Replace("<%=NOERRORS%>", "block");
                html = html.Replace("<%=ERRORS%>", "none");
            }

            StringBuilder sb = new StringBuilder();

            // Items is locked for the whole listing so that it is enumerated under its lock.
            lock (Items) {
                Boolean toggle_bgcolor = true;
                foreach (KeyValuePair<string, SyncItemViewModel> keyvalue in Items) {
                    if (keyvalue.Value.State == TaskState.Error) {
                        string row_template = @"
                <div class='row' style='background:<%=BACKCOLOR%>; display:table-row'>
                    <div class='cell' style='display:table-cell; margin-bottom:10px; padding:6px 12px'>
                        <%=Operation%>
                    </div>
                    <div class='cell_large' style='-moz-hyphens:auto; -ms-hyphens:auto; -ms-word-break:break-all; -webkit-hyphens:auto; display:table-cell; hyphens:auto; margin-bottom:10px; padding:6px 12px; width:300px; word-break:break-word' width='300'>
                        <%=Path%>
                    </div>
                    <div class='cell_large' style='-moz-hyphens:auto; -ms-hyphens:auto; -ms-word-break:break-all; -webkit-hyphens:auto; display:table-cell; hyphens:auto; margin-bottom:10px; padding:6px 12px; width:300px; word-break:break-word' width='300'>
                        <%=ErrorMessage%>
                    </div>
                    <div class='cell' style='display:table-cell; margin-bottom:10px; padding:6px 12px'>
                        <%=ErrorDate%>
                    </div>
                    <div class='cell' style='display:table-cell; margin-bottom:10px; padding:6px 12px'>
                        <%=ErrorSize%>
                    </div>
                </div>
";
                        // Uses the current job's operation name when a job exists, otherwise the
                        // item's planned action name.
                        row_template = row_template.Replace("<%=Operation%>", ((keyvalue.Value.GetCurrentJob() != null) ? SyncText.OperationName(keyvalue.Value.GetCurrentJob().Operation) : keyvalue.Value.GetSyncActionName()));
                        row_template = row_template.Replace("<%=Path%>", HttpUtility.HtmlEncode(keyvalue.Value.GetRelativePath()));
                        row_template = row_template.Replace("<%=ErrorMessage%>", HttpUtility.HtmlEncode(keyvalue.Value.StateStr));
                        // Error times are shown converted to local time; an item without a job
                        // shows "-".
                        row_template = row_template.Replace("<%=ErrorDate%>", ((keyvalue.Value.GetCurrentJob() != null) ? keyvalue.Value.GetCurrentJob().GetErrorTime().ToLocalTime().ToString() : "-"));
                        row_template = row_template.Replace("<%=ErrorSize%>", SyncText.FormatSize(keyvalue.Value.GetActionSize()));
                        // Rows alternate between a white and a light-blue background, counting
                        // error rows only.
                        row_template = row_template.Replace("<%=BACKCOLOR%>", toggle_bgcolor ? "#fff" : "#becfe0");

                        toggle_bgcolor = !toggle_bgcolor;

                        sb.Append(row_template);
                    }
                }
            }

            html = html.Replace("<%=ErrorsList%>", sb.ToString());

            return html;
        }
    }
}
