using System;
using System.Collections.Generic;

namespace AirExplorer.Transfers
{
    internal abstract class TransferItem
    {
        #region Variables
        private TransferState state;                  // Holds the state of the transfer

        #region Speed
        protected SortedList<DateTime, long> speedSamples;
        protected DateTime lastSampleTime;
        protected long transferredBytes;
        #endregion

        #region Transfer variables

        // Allows for Events
        public event TransferItemHandler RequestUpdate;
        public event TransferItemHandler ProcessingStarted;

        private string source;                      // Holds the source for the transfer
        private string destination;                 // Holds the destination for the transfer
        private int progress;                     // Holds the progress percentage for the transfer
        private TransferOperation operation;                 // Holds the current operation for the transfer
        private long size;                        // Holds the length of the file currently being downloaded
        private long sizeProgress;                      // Holds the the number of bytes currently downloaded
        private double speed;                         // Holds the average bytes per second for the whole transfer
        private TimeSpan estimated; 					// Holds the estimated elapsed time
        private List<TransferItem> items;                // Holds a list of all the items of this transfer
        private bool isBatch;                         // Checks if we are running a batch transfer
        private TransferBank bank;                       // Holds a bank reference
        private TransferItem parent;                      // Holds a parent reference (if we are running a batch transfer)
        private string hash;                    // Hash of this file(this may be null, if one isn't received)
        private bool overwrite;                     // Handler will check this to see if this file should be overwritten in downlading
        private int retries;                        // This is how many times we have retried this operation
        private DateTime failureTime;                      // This holds the time of the last failure, DateTime.MinValue if there was none
        private bool isProcessing;                     // This holds if this transfer is currently being processed
        #endregion
        #endregion

        #region Send/Get/Pause/Cancel/Advanced

        // Cancels the transfer
        public abstract void Cancel();

        public abstract bool Pause();

        // Stops or Stops and Removes the file depending on if its uploaded or downloaded
        public abstract void Stop();

        // Starts or Resumes the currently paused operation
        public abstract bool Start();

        public abstract void Reset();
        #endregion

        #region Special Variables

        #region Operation
        // Gets the current operation
        public TransferOperation Operation
        {
            get { return operation; }
            protected set { operation = value; }
        }
        #endregion
        #region Source
        // Gets the source (url/path) for this transfer
        public string Source
        {
            get { return source; }
            protected set { source = value; }
        }
        #endregion
        #region Destination
        // Gets the destination(path/url) for this transfer
        public string Destination
        {
            get { return destination; }
            protected set { destination = value; }
        }
        #endregion
        #region Progress
        // Gets the current progress of the transfer
        public int Progress
        {
            get { return progress; }
            protected set { progress = value; }
        }
        #endregion
        #region Size
        // Gets the current size of the file currently being transferred
        public long Size
        {
            get { return size; }
            protected set { size = value; }
        }
        #endregion
        #region Size Progress
        // The size in bytes of the total progress(useful to see the progress for a bacth transfer)
        public long GetSizeProgress()
        {
            return sizeProgress;
        }
        protected void SetSizeProgress(long value)
        {
            sizeProgress = value;
        }
        #endregion
        #region Speed
        // Gets the average speed for the transfer
        public double Speed
        {
            get { return speed; }
            protected set { speed = value; }
        }
        #endregion
        #region Etimated
        // Gets the estimated elapsed time for the transfer
        public TimeSpan Estimated
        {
            get { return estimated; }
            protected set { estimated = value; }
        }
        #endregion
        #region Handles
        public List<TransferItem> GetItems()
        {
            return items;
        }
        protected void SetItems(List<TransferItem> value)
        {
            items = value;
        }
        // Gets a value indication if we are currently in a batch transfer
        public bool GetIsBatch()
        {
            return isBatch;
        }
        public void SetIsBatch(bool value)
        {
            isBatch = value;
        }
        // Gets the bank
        public TransferBank GetBank()
        {
            return bank;
        }
        protected void SetBank(TransferBank value)
        {
            bank = value;
        }
        // Get the parent
        public TransferItem GetParent()
        {
            return parent;
        }
        private void SetParent(TransferItem value)
        {
            parent = value;
        }
        // Gets the hash of this download
        public string GetHash()
        {
            return hash;
        }
        protected void SetHash(string value)
        {
            hash = value;
        }
        // Gets a value indication if this file should be overwritten in downloads
        public bool GetOverwrite()
        {
            return overwrite;
        }
        public void SetOverwrite(bool value)
        {
            overwrite = value;
        }
        // Gets the number of retries for the operation
        public int Retries
        {
            get { return retries; }
            protected set { retries = value; }
        }
        // Gets the time of the last failure
        public DateTime GetFailureTime()
        {
            return failureTime;
        }
        protected void SetFailureTime(DateTime value)
        {
            failureTime = value;
        }
        // Gets a value indication if this transfer is currently being processed
        public bool GetIsProcessing()
        {
            return isProcessing;
        }
        private void SetIsProcessing(bool value)
        {
            isProcessing = value;
        }
        #endregion
        #region State
        // Gets the state for the action
        public TransferState State
        {
            get { return state; }
            // Setting Error also stamps the failure time in UTC. When a parent exists, the
            // parent's state is re-derived here. Because the parent's own setter
            // runs the same check, a change can travel up through each ancestor in turn.
            protected set
            {
                // The field is written before the parent is re-derived, because UpdateParentState
                // reads this item's State back through the parent's list.
                state = value;

                // Set the time of failure
                if (value == TransferState.Error)
                    SetFailureTime(DateTime.UtcNow);

                // Check the states of this items parent
                if (GetParent() != null)
                    UpdateParentState(GetParent());
            }
        }
        /// <summary>
        /// Derives a batch state from its children. The order of priority is busy (Running, Queued
        /// or GettingLink), then Paused, then Error, then Completed. If every child is Cancelled,
        /// or a child has a state not counted here, the parent keeps its current state. A null or
        /// empty list changes nothing.
        /// </summary>
        protected static void UpdateParentState(TransferItem parentItem)
        {
            if (parentItem != null && parentItem.GetItems() != null && parentItem.GetItems().Count > 0)
            {
                // Get the number of each state
                int busy = 0, completed = 0, failed = 0, paused = 0, cancelled = 0;
                // Locks on the list object itself, the same object UpdateBatchProgress locks. The
                // parent's State is assigned only after the lock is released.
                lock (parentItem.GetItems())
                {
                    foreach (TransferItem item in parentItem.GetItems())
                    {
                        switch (item.State)
                        {
                            case TransferState.Paused:
                                paused++;
                                break;
                            case TransferState.Error:
                                failed++;
                                break;
                            case TransferState.Completed:
                                completed++;
                                break;
                            case TransferState.Running:
                            case TransferState.Queued:
                            case TransferState.GettingLink:
                                busy++;
                                break;
                            case TransferState.Cancelled:
                                cancelled++;
                                break;
                        }
                    }
                }
                // Update parent state
                if (busy > 0)
                {
                    // One or more items are busy, show as running
                    parentItem.State = TransferState.Running;
                }
                else if (paused > 0)
                {
                    // One or more items are paused, show as paused
                    parentItem.State = TransferState.Paused;
                }
                else if (failed > 0)
                {
                    // One or more items have failed, show as failed
                    parentItem.State = TransferState.Error;
                }
                else if (completed > 0)
                {
                    // Items are completed, show as completed
                    parentItem.State = TransferState.Completed;
                    // A batch whose children are all Completed, or Completed and Cancelled, is
                    // shown as 100 percent whatever the byte totals say.
                    parentItem.Progress = 100;
                }
            }
        }
        #endregion


        #endregion

        #region Constructor
        // Standard constructor
        // Parent - The parent of this item
        public TransferItem(TransferBank transferBank, TransferItem parentItem)
        {
            Common.DispatcherHelper.Initialize();
            // Set default states
            Retries = 0;
            SetOverwrite(false);
            SetFailureTime(DateTime.MinValue);

            // Set the tranfer bank and parent
            SetBank(transferBank);
            speedSamples = new SortedList<DateTime, long>();
            SetParent(parentItem);
        }
        #endregion

        #region Public Functions
        // Gets a value indicating if this is a batch job
        public bool IsBatchJob()
        {
            // This differs from GetIsBatch. It is true only when the item list is non-null and has
            // at least one entry, while GetIsBatch just returns the stored flag.
            return GetItems() != null && GetItems().Count > 0;
        }
        #endregion

        #region Transfer Events

        // Calls the RequestUpdate event
        protected void OnRequestUpdate()
        {
            if (RequestUpdate != null)
                RequestUpdate(this);
        }

        // Calculates progress data
        public void UpdateProgress()
        {
            // Progress is recomputed only while Running. A null item list uses the single-item
            // speed path. A non-null list, even an empty one, uses the batch path.
            if (State == TransferState.Running)
            {
                if (GetItems() == null)
                    UpdateSpeed();
                else
                    UpdateBatchProgress();
            }
        }
        /// <summary>
        /// Sums size and bytes done over the children. For example, 300 bytes done out of 1200
        /// gives Progress 25. The float math is truncated by the int cast. An empty list leaves
        /// allFinished true, so the batch becomes Completed at 100.
        /// </summary>
        private void UpdateBatchProgress()
        {
            // Get the progress data
            long totalSize = 0, totalProgress = 0;
            double totalSpeed = 0;
            // Paused, Cancelled, Queued and Running children all keep this false. Only a mix of
            // Completed and Error children finishes the batch.
            bool allFinished = true;
            bool anyFailed = false;
            lock (GetItems())
            {
                foreach (TransferItem item in GetItems())
                {
                    // Update Size
                    totalSize += item.Size;

                    // Update Size Progress
                    totalProgress += item.GetSizeProgress();

                    // Update speed
                    if (item.State == TransferState.Running)
                        totalSpeed += item.Speed;

                    // Check state
                    allFinished = allFinished && (item.State == TransferState.Completed || item.State == TransferState.Error);
                    // A single Error child makes the whole batch Error once every child has
                    // finished.
                    anyFailed = anyFailed || item.State == TransferState.Error;
                }
            }
            // Update the download speed
            Speed = totalSpeed;

            // Update the progress percentage
            if (totalSize > 0)
                Progress = (int)(((float)totalProgress / (float)totalSize) * 100);
            else
                Progress = 0;

            // Update the progress
            SetSizeProgress(totalProgress);

            // Update the size
            Size = totalSize;

            // Check if we completed the transfer
            if (allFinished)
            {
                if (!anyFailed)
                {
                    Progress = 100;
                    State = TransferState.Completed;
                }
                else
                {
                    State = TransferState.Error;
                }
                // A finished batch shows no speed, even though running children's speeds were
                // summed above.
                Speed = 0;
            }
        }
        /// <summary>
        /// Records one sample of transferredBytes per call. Speed is set from the newest sample
        /// that is at least 7 seconds old, divided by 1024. For example, 7168 bytes over 7 seconds
        /// gives 1. Any exception is swallowed, which leaves Speed unchanged.
        /// </summary>
        protected void UpdateSpeed()
        {
            #region Update Speed, based on progress
            try
            {
                // Serialises callers that update the same item, since the sample list is changed
                // while it is read.
                lock (this)
                {
                    DateTime now = DateTime.UtcNow;
                    if (speedSamples == null)
                        return;

                    // The indexer overwrites an existing sample with the same timestamp rather
                    // than throwing on a duplicate key.
                    speedSamples[now] = transferredBytes;
                    long transferred = 0;
                    double newSpeed = 0;
                    List<DateTime> expired = new List<DateTime>();
                    // Walks from newest to oldest, so the first sample at least 7 seconds old is
                    // the one nearest to 7 seconds. Every sample that old is queued for removal,
                    // which keeps the window short.
                    for (int index = speedSamples.Count - 1; index >= 0; index--)
                    {
                        DateTime sampleTime = speedSamples.Keys[index];
                        TimeSpan elapsed = now - sampleTime;

                        // Check if this progress was at least seven seconds ago
                        if (elapsed.TotalSeconds >= 7)
                        {
                            // Get the start amount
                            long startBytes = speedSamples.Values[index];
                            transferred = transferredBytes - startBytes;
                            // A window that measured zero progress leaves newSpeed at 0, so the
                            // fallback below also runs in that case.
                            if (newSpeed == 0)
                                newSpeed = ((double)transferred / elapsed.TotalSeconds) / 1024;

                            // Add to the list of items that should be removed
                            expired.Add(sampleTime);
                        }
                    }

                    // Check if nothing was added
                    if (newSpeed == 0)
                    {
                        // With no sample old enough, the oldest and newest samples still present
                        // are used instead. Because the list is sorted, index 0 is the oldest.
                        TimeSpan span = speedSamples.Keys[speedSamples.Count - 1] - speedSamples.Keys[0];
                        // Spans under one second keep the previous Speed, which avoids dividing by
                        // a tiny or zero interval.
                        if (span.TotalSeconds >= 1)
                        {
                            // Use the start and end time of all the progress data we currently have
                            long lastBytes = speedSamples.Values[speedSamples.Count - 1], firstBytes = speedSamples.Values[0];
                            // The long difference is divided by a double, so the result keeps its
                            // fraction. For example, 2048 bytes over 2 seconds gives 1.
                            newSpeed = ((lastBytes - firstBytes) / span.TotalSeconds) / 1024;
                        }
                        else
                            newSpeed = Speed;
                    }

                    // Store the transfer speed
                    if (!double.IsInfinity(newSpeed))
                        Speed = newSpeed;

                    // Remove all values
                    foreach (DateTime d in expired)
                        speedSamples.Remove(d);

                }
            }
            catch
            {
            }
            #endregion
        }
        #endregion

        #region QueueSwitches
        // This method will raise and event indicating that we are starting this item
        public void BeginProcessing()
        {
            // The flag is set before the event fires, so handlers already see the item as
            // processing.
            SetIsProcessing(true);

            if (ProcessingStarted != null)
                ProcessingStarted(this);
        }

        // This method marks that we have finished processing this item
        public void EndProcessing()
        {
            SetIsProcessing(false);
        }
        #endregion

        #region Virtual Function
        // Function for loading
        public virtual void Load(System.Xml.XmlElement element)
        {
        }
        // Function for saving
        public virtual void Save()
        {
        }
        // Function for recovering stopped tasks
        public virtual void Recover()
        {
        }
        // Function that checks if we can edit the list of items of this item
        public virtual bool CanEditItems()
        {
            return false;
        }
        // Function that checks if that item have been scheduled for deletion
        public virtual bool IsScheduledForDeletion()
        {
            return false;
        }
        // Gets the image for this item
        public virtual System.Drawing.Image GetImage()
        {
            // With no bank there is no provider icon, and null is returned.
            if (GetBank() != null)
                return GetBank().Provider.Icon16x16;

            return null;
        }
        // Gets the busy image for this item
        public virtual System.Drawing.Image GetBusyImage()
        {
            return null;
        }
        internal virtual void HandleCommand(int value)
        {
        }
        internal virtual void HandleResult(int value)
        {
        }
        #endregion
    }
}
