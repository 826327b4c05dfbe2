/*
 * Deletes a batch of cloud items one at a time on a thread pool thread and records which deletions
 * succeeded so they can be undone. As with copying, the constructor only queues the task, and
 * Retry or ResumeEdit starts Run. Cancel sets a flag that Run checks before each item, so the
 * current deletion still finishes and earlier ones stay done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Drawing;
using System.Windows;

using CloudClient;
using CloudClient.Support;
using CloudClient.Model;

namespace ZALRIZO
{
    /*
     * MBJNIAALLPFPGDOHOGIKICEIMAFBLPANEGHM.cs
     */
    class CloudDeleteTask : CloudTask
    {
        // Fields
        private ICloudItem[] items;
        private bool cancelled;
        // All the items we deleted. For undo
        private List<ICloudItem> 	deletedItems;

        // Properties
        public List<ICloudItem> DeletedItems { get { return deletedItems; } private set { deletedItems = value; } }
        public CloudDeleteTask(ICloudItem[] it, TaskController cc)
            : base(cc, null) {
            DebugHelper.Instance.Trace();
            Operation = TaskOperation.Delete;
            Destination = "";
            State = TaskState.Queued;
            // Needs at least one item, because an empty array throws here; Source later follows
            // the item currently being deleted.
            Source = it[0].FullPath;
            Size = 0;
            items = it;
            InvokeModified();
        } // CloudDeleteTask
        public override void Retry() {
            Retries += 1;
            cancelled = false;
            State = TaskState.GettingLink;
            InvokeModified();
            ThreadPool.QueueUserWorkItem(Run);
        } // Retry

        public override void Cancel() {
            cancelled = true;
        } // Cancel

        private void Run(object state) {
            State = TaskState.Running;
            InvokeModified();
            bool ok = true;
            try {
                Progress = 0;
                int i = 0;
                // Recreated on each run, so after a retry it holds only that run's successful
                // deletions.
                DeletedItems = new List<ICloudItem>();
                foreach (ICloudItem item in items) {
                    if (cancelled) break;
                    Source = item.FullPath;
                    bool o = item.Delete();
                    // One failed item makes the whole task end in Error, but the loop still tries
                    // the remaining items.
                    ok = ok && o;
                    if (o) { DeletedItems.Add(item); }
                    i++;
                    // Percentage of items handled, truncated: with 3 items, after the second it is
                    // (2/3)*100 = 66.67, stored as 66.
                    Progress = (int)((((float)i) / (float)items.Count()) * 100);
                    InvokeModified();
                }
            }
            catch (Exception e) {
                LogError(e.Message);
                State = TaskState.Error;
                ok = false;
            }
            // A cancelled run skips the final progress update and the copy-done notification.
            // Otherwise a caught exception has already set ok to false, so the state is written as
            // Error again here.
            if (!cancelled) {
                Progress = 100;
                InvokeModified();
                if (ok) State = TaskState.Completed;
                else State = TaskState.Error;
                InvokeCopyingDone();
            } else {
                State = TaskState.Cancelled;
            }
        } // Run

        public override bool CanCancel() {
            return ((State != TaskState.Completed) &&
                (State != TaskState.Cancelled) &&
                (State != TaskState.GettingLink));
        } // CanCancel

        public override bool CanRemove() {
            return ((State != TaskState.Cancelled) &&
                (State != TaskState.GettingLink));
        } // CanRemove

        public override void ResumeEdit() {
            Retry();
        } // ResumeEdit
    } // CloudDeleteTask
} // ZALRIZO
