/*
 * Copies one cloud item into a target folder as a background task. The constructor only records
 * the item, its original parent, the target and the display paths, and leaves the task Queued.
 * Retry, which ResumeEdit also calls, moves the task to GettingLink and queues Run on the thread
 * pool. Run calls the item's own Copy and turns its result, or any exception, into Completed or
 * Error. It then reports 100 percent and raises the copy-done notification in either case.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Windows;

using CloudClient;
using CloudClient.Support;
using CloudClient.Model;

namespace ZALRIZO
{
    /*
     * LKIIIBBHAJMJEGBPADNBEPPJIDJMEFEGFNON.cs
     */
    class CloudCopyTask : CloudTask
    {
        // Fields
        // - The file to copy
        private ICloudItem         item;
        // - The folder to copy it to
        private ICloudFolder       folder, oldParent;
        // Properties
        public 	ICloudItem 	 Item       { get { return item; } }
        public 	ICloudFolder Folder 	{ get { return folder; } }
        public 	ICloudFolder OldParent 	{ get { return oldParent; } private set { oldParent = value; } }
        public CloudCopyTask(ICloudItem it, ICloudFolder fo, TaskController cc)
            : base(cc, null) {
            DebugHelper.Instance.Trace();
            Operation = TaskOperation.Copy;
            item      = it;
            // Captured before any copy runs, so it keeps the parent the item had when the task was
            // created.
            OldParent = it.Parent;
            folder    = fo;
            Destination 	= folder.FullPath;
            Source 		= item.FullPath;
            State 		= TaskState.Queued;
            Size 		= 0;
            InvokeModified();
        } // CloudCopyTask
        public override void Retry() {
            // Counts every start, including the first, since the constructor never queues Run
            // itself.
            Retries += 1;
            State = TaskState.GettingLink;
            InvokeModified();
            ThreadPool.QueueUserWorkItem(Run);
        } // Retry

        public override void Cancel() {
        } // Cancel

        private void Run(object state) {
            State = TaskState.Running;
            InvokeModified();
            try {
                bool ok = item.Copy(folder);
                if (ok) {
                    State = TaskState.Completed;
                } else {
                    State = TaskState.Error;
                }
            }
            catch (Exception e) {
                LogError(e.Message);
                State = TaskState.Error;
            }
            // Set to 100 on success and on failure alike, so it marks that the attempt finished,
            // not that it succeeded.
            Progress = 100;
            InvokeModified();
            InvokeCopyingDone();
        } // Run

        public override bool CanCancel() {
            return ((State != TaskState.Completed) &&
                (State != TaskState.Cancelled) &&
                (State != TaskState.GettingLink));
        } // CanCancel

        public override bool CanRemove() {
            return ((State != TaskState.Cancelled) 
                && (State != TaskState.GettingLink));
        } // CanRemove

        public override void ResumeEdit() {
            Retry();
        } // ResumeEdit

        public override Image GetThumbnail()
        {
            return GetThumbnailFromSource();
        } // GetThumbnail
    } // CloudCopyTask
} // ZALRIZO
