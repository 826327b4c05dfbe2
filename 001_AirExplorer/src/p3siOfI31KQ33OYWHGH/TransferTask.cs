/*
 * Abstract base for a transfer task that can sit in a parent/child tree. Subclasses supply Cancel,
 * Prepare, Run, Validate and Finish, and the base keeps source, destination, size, bytes done,
 * speed and state. Assigning State logs the change, records the time of an error and, unless the
 * parent is locked, recomputes the parent's state from its children. RefreshProgress either
 * samples speed from bytesTransferred for a leaf task or sums the children's figures for a group
 * task. Both walks over the children hold a lock on the children list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using CloudClient;
using txKmydi0PK0spo4iRrU;
using VFkxuCp9Eh9rBvoleVa;
using System.Drawing;
using gfKSObpmMvf42cJFeB5;
using Common.Utilities;
using sRYtLHpkvMPkWvhHWHm;

namespace p3siOfI31KQ33OYWHGH
{
    abstract class TransferTask
    {
		public abstract void Cancel();

		public abstract bool Prepare ();

		public abstract void Run ();

		public abstract bool Validate ();

		public abstract void Finish ();

        public TaskState State {
            get { return state; }
            // The parent recompute and the error timestamp run on every assignment, even when the
            // value is unchanged, so re-setting Error refreshes the last error time.
            protected set {
                if (state != value) {
                    state = value;

                    // Moving into Queued is not logged. Every other change is logged.
                    if (state != TaskState.Queued)
                        LogState ();
                }

                if (value == TaskState.Error) {
                    SetLastErrorTime (DateTime.UtcNow);
                }

                // UpdateParentState assigns the parent's State, which runs this setter on the
                // parent, so a change climbs the tree until it reaches a locked parent or the
                // root.
                if (GetParent () != null && !GetParent ().GetLocked ()) {
                    UpdateParentState (GetParent ());
                }
            }
        }

        public string Source { get; protected set; }
        public string Destination { get; protected set; }

        /// <summary>
        /// Holds 0 to 100. Group tasks derive it from their children's bytes.
        /// </summary>
        public int Progress { get; protected set; } //: percentage of task operation

        public long Size { get; protected set; } // total size transfered by operation

        /// <summary>
        /// For a group task this is overwritten with the sum of the children's bytes done on each
        /// summary refresh.
        /// </summary>
        private long bytesDone;

        public long GetBytesDone ()
        {
            return bytesDone;
        }

        protected void SetBytesDone (long value)
        {
            bytesDone = value;
        }

        public double Speed { get; protected set; }

        public TimeSpan Estimated { get; protected set; }
       
		public FileOperation Operation { get; protected set; }

        /// <summary>
        /// Null marks a leaf task. RefreshProgress uses null versus non-null to choose between
        /// speed sampling and summarising.
        /// </summary>
        private List<TransferTask> children;

        public List<TransferTask> GetChildren ()
        {
            return children;
        }

        protected void SetChildren (List<TransferTask> value)
        {
            children = value;
        }

        private bool marked;

        public bool GetMarked ()
        {
            return marked;
        }

        public void SetMarked (bool value)
        {
            marked = value;
        }

        private CloudSession session;

        public CloudSession GetProvider ()
        {
            return session;
        }

        protected void SetProvider (CloudSession value)
        {
            session = value;
        }

        private TransferTask parent;

        public TransferTask GetParent ()
        {
            return parent;
        }

        private void SetParent (TransferTask value)
        {
            parent = value;
        }

        private string errorMessage;

        public string GetErrorMessage ()
        {
            return errorMessage;
        }

        protected void SetErrorMessage (string value)
        {
            errorMessage = value;
        }

        /// <summary>
        /// While a task is locked, its children's state changes do not recompute its state.
        /// </summary>
        private bool locked;

        public bool GetLocked ()
        {
            return locked;
        }

        public void SetLocked (bool value)
        {
            locked = value;
        }

        public int Retries { get; protected set; }

        /// <summary>
        /// DateTime.MinValue, set in the constructor, means no error has been recorded yet.
        /// </summary>
        private DateTime lastErrorTime;

        public DateTime GetLastErrorTime ()
        {
            return lastErrorTime;
        }

        protected void SetLastErrorTime (DateTime value)
        {
            lastErrorTime = value;
        }

        public virtual void
            LoadFrom (XmlElement el)
        {
        }

        public virtual void Reset ()
        {
        }

        public virtual void Cleanup ()
        {
        }

        /// <summary>
        /// Defaults to false, so a task is not retryable unless a subclass overrides this.
        /// </summary>
        public virtual bool CanRetry ()
        {
            return false;
        }

        private bool isPaused;

        public bool GetIsPaused ()
        {
            return isPaused;
        }

        private void SetIsPaused (bool value)
        {
            isPaused = value;
        }

        public event TransferEventHandler Updated;

        public event TransferEventHandler Paused;

        /// <summary>
        /// Builds one tab-separated line: operation, status text, the error message only in the
        /// Error state, then source and destination when present.
        /// </summary>
        private void LogState ()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Task: ");
            sb.Append(Operation.ToString());

            sb.Append("\tState: ");
            sb.Append(CommonUtilities.GetStatusText(state));
			if (state == TaskState.Error && !String.IsNullOrEmpty(GetErrorMessage()))
            {
                sb.Append(" : ");
                sb.Append(GetErrorMessage());
            }

            if (!String.IsNullOrEmpty(Source))
            {
                sb.Append("\tSource: ");
                sb.Append(Source);
            }

            if (!String.IsNullOrEmpty(Destination))
            {
                sb.Append("\tDestination: ");
                sb.Append(Destination);
            }

            // Intermediate states are logged as Detailed. Only Error and Completed are raised to
            // Normal importance.
            CloudClient.Export.Log.LogImportance logimp = CloudClient.Export.Log.LogImportance.Detailed;

			if (state == TaskState.Error || state == TaskState.Completed)
            {
                logimp = CloudClient.Export.Log.LogImportance.Normal;
            }

            CloudClient.Export.Log.Instance.DoLog(logimp, sb.ToString());
        }

        private TaskState state;

        /// <summary>
        /// Tallies child states, then picks the parent state by priority: in progress, then paused,
        /// then error, then completed. For example, children {Completed, Error, Paused} give
        /// Paused.
        /// </summary>
        protected static void UpdateParentState (TransferTask e)
        {
            if (e != null && e.GetChildren () != null && e.GetChildren ().Count > 0) {
                int inProgress = 0;
                int completed = 0;
                int error = 0;
                int paused = 0;
                int canceled = 0;

                // Locks the same list object that RefreshSummaryProgress locks, so counting and
                // summarising don't run over the children at the same time.
                lock (e.GetChildren ()) {
                    foreach (TransferTask child in e.GetChildren ()) {
                        switch (child.State) {
                            case TaskState.Paused:
                                paused++;
                                break;
                            case TaskState.Error:
                                error++;
                                break;
                            case TaskState.Completed:
                                completed++;
                                break;
                            // Queued and GettingLink count as in progress along with Running, so a
                            // parent with only queued children reports Running.
                            case TaskState.Running:
                            case TaskState.Queued:
                            case TaskState.GettingLink:
                                inProgress++;
                                break;
                            case TaskState.Cancelled:
                                canceled++;
                                break;

                        }
                    }
                }

                if (inProgress > 0) {
                    e.State = TaskState.Running;
                    return;
                }

                if (paused > 0) {
                    e.State = TaskState.Paused;
                    return;
                }

                if (error > 0) {
                    e.State = TaskState.Error;
                    return;
                }

                // When every child is cancelled, or in a state not counted above, none of these
                // branches fire and the parent keeps its current state.
                if (completed > 0) {
                    e.State = TaskState.Completed;
                    e.Progress = 100;
                }
            }
        }
		
		public virtual bool CanCancel () {
            return false;
        }

		/// <summary>
		/// The parent is only stored here. The parent's children list is set separately through
		/// SetChildren.
		/// </summary>
		public TransferTask (CloudSession session, TransferTask parent)
        {
			Retries = 0;
			SetLocked (false);

            SetLastErrorTime (DateTime.MinValue);

            SetProvider (session);

            // The sample list must exist before SampleSpeed runs, which returns early if it is
            // null.
            speedSamples = new SortedList<DateTime, long>();

            SetParent (parent);
        }

        public bool HasChildren ()
        {
            // Treats an empty list as having no children. RefreshProgress, however, treats any
            // non-null list as a group.
            return GetChildren () != null && GetChildren ().Count > 0;
        }

        protected void RaiseUpdated ()
        {
            if (Updated != null) {
                Updated (this);
            }
        }

        public void RefreshProgress ()
        {
            // Does nothing unless the task is Running.
            if (State == TaskState.Running) {
                if (GetChildren () == null) {
                    SampleSpeed ();
                } else {
                    RefreshSummaryProgress ();
                }
            }
        }

        /// <summary>
        /// Sums size and bytes of all children and speed of running children only. With an empty
        /// list, allComplete stays true and the task becomes Completed at 100.
        /// </summary>
        private void RefreshSummaryProgress ()
        {
            long totalSize = 0;
            long totalSizeTransf = 0;
            double speed = 0;

            bool allComplete = true;
            bool hasError = false;

            lock (GetChildren ()) {
                foreach (TransferTask subTask in GetChildren ()) {
                    totalSize += subTask.Size;
                    totalSizeTransf += subTask.GetBytesDone ();

                    if (subTask.State == TaskState.Running) {
                        speed += subTask.Speed;
                    }

                    // An errored child counts as finished, so the group settles once each child is
                    // Completed or in Error.
                    allComplete = allComplete && (subTask.State == TaskState.Completed || subTask.State == TaskState.Error);
                    hasError = hasError || subTask.State == TaskState.Error;
                }
            }

            Speed = speed;

            if (totalSize > 0) {
                // The float cast avoids integer division, and the int cast truncates. For example,
                // 300 of 1200 bytes gives 25.
                Progress = (int) (totalSizeTransf / (float) totalSize * 100);
            } else {
                Progress = 0;
            }

            SetBytesDone (totalSizeTransf);
            Size = totalSize;

            // If any child errored, the group ends in Error instead of Completed. In both cases
            // the speed is reset to 0.
            if (allComplete) {
                if (!hasError) {                   
                    Progress = 100;
                    State = TaskState.Completed;
                } else {
                    State = TaskState.Error;
                }

                Speed = 0;
            }
        }
        #region Speed
        /// <summary>
        /// Keyed by UTC sample time, with bytesTransferred at that moment as the value. Old entries
        /// are pruned in SampleSpeed.
        /// </summary>
        protected SortedList <DateTime, long> speedSamples;

        protected DateTime startedAt;
        protected long bytesTransferred;

        /// <summary>
        /// Reports KB/s over roughly the last 7 seconds. It records the current byte count, then
        /// uses the newest sample at least 7 s old. For example, 1,000,000 bytes 8 s ago and
        /// 1,819,200 now give 819200/8/1024 = 100.
        /// </summary>
        protected void
        SampleSpeed ()
        {
            try {
                // Serializes concurrent sampling of this task's list.
                lock (this) {
                    DateTime timestampNow = DateTime.UtcNow;

                    if (speedSamples == null) {
                        return;
                    }

                    // Indexer assignment, so two samples with the same timestamp overwrite each
                    // other instead of throwing.
                    speedSamples[timestampNow] = bytesTransferred;

                    long deltaBytes = 0;
                    double speed = 0;
                    List<DateTime> toRemove = new List<DateTime> ();

                    for (int i = speedSamples.Count - 1; i >= 0; i--) {
                        DateTime timestamp = speedSamples.Keys [i];
                        TimeSpan dt = timestampNow - timestamp;

                        if (dt.TotalSeconds >= 7.0) {
                            long bytes = speedSamples.Values [i];

                            deltaBytes = bytesTransferred - bytes;

                            // A zero speed means not yet computed. Only the first old sample met
                            // while walking newest to oldest is used, though every old sample is
                            // queued for removal.
                            if (speed == 0) {
								speed = deltaBytes / dt.TotalSeconds / 1024.0;
                            }

                            toRemove.Add (timestamp);
                        }
                    }

                    // A real zero rate over 7 s also lands here. Without an old sample, it uses
                    // the oldest and newest samples if they span at least 1 s, and otherwise keeps
                    // the previous Speed.
                    if (speed == 0) {
                        TimeSpan deltaTime = speedSamples.Keys [speedSamples.Count - 1] - speedSamples.Keys [0];

                        if (deltaTime.TotalSeconds >= 1.0) {
                            long newBytes = speedSamples.Values [speedSamples.Count - 1];
                            long oldBytes = speedSamples.Values [0];

                            speed = (newBytes - oldBytes) / deltaTime.TotalSeconds / 1024.0;
                        } else {
                            speed = Speed;
                        }
                    }

                    // Skips an infinite result so the last finite Speed stays visible.
                    if (!Double.IsInfinity (speed)) {
						Speed = speed;
                    }

                    // Removal happens after the scan because the loop indexes Keys and Values by
                    // position.
                    foreach (DateTime time in toRemove) {
                        speedSamples.Remove (time);
                    }
                }
            } catch {
            }
        }
        #endregion

        /// <summary>
        /// Only sets the flag and raises Paused. State is left unchanged.
        /// </summary>
        public void Pause ()
        {
            SetIsPaused (true);
            if (Paused != null) {
                Paused (this);
            }
        }

        public void Resume ()
        {
            // Clears the flag without raising any event.
            SetIsPaused (false);
        }

        public virtual Image GetIcon ()
        {
            // Uses the session's provider 16x16 icon, or null when the task has no session.
            if (GetProvider () != null) {
                return GetProvider ().Provider.Icon16x16;
            }
            return null;
        }

        public virtual Image GetLargeIcon ()
        {
            return null;
        }

        internal virtual void NotifyRetry (int value)
        {
        }

        internal virtual void NotifyProgress (int value)
        {
        }
    }
}
