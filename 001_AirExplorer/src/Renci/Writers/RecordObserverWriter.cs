/*
 * A queued task that renames one item on a pool thread and reports the outcome through State. The
 * constructor stores the item and the new name, which also serves as Destination, and sets the
 * state to Queued. Start queues RevertReg, which ends in Completed or Error with Progress at 100.
 * DeleteBatchProxy calls Start again to retry.
 */
using System;
using System.Threading;
using Renci.Common;
using Renci.Consumers;
using AirExplorer.Annotations;
using AirExplorer.Expressions;

namespace Renci.Writers
{
    class RecordObserverWriter : InitializerBaseExpression
    {
        public PrototypeCode RateComparator()
        {
            return this._DatabaseIdentifier;
        }

        private PrototypeCode _DatabaseIdentifier;
        private string _SingletonIdentifier;

        public RecordObserverWriter(PrototypeCode v, string connection, DefinitionTokenizer rule)
            : base(rule, null)
        {
            this.Operation = CloudClient.TaskOperation.Rename;
            this._SingletonIdentifier = connection;
            this.Destination = this._SingletonIdentifier;
            this.State = CloudClient.TaskState.Queued;
            this.Source = v.OrderBatchCreator();
            this.Size = 0;
            this._DatabaseIdentifier = v;

            base.RateReg();
        }

        public override void Start()
        {
            // Retries counts every Start, including restarts made through DeleteBatchProxy.
            this.Retries++;
            this.State = CloudClient.TaskState.GettingLink;
            base.RateReg();

            // Start returns with the state at GettingLink; the rename itself runs in RevertReg on
            // a thread-pool thread.
            ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.RevertReg));
        }

        public override void Cancel()
        {
        }

        private void RevertReg(object res)
        {
            this.State = CloudClient.TaskState.Running;

            base.RateReg();

            try
            {
                ServerModelConsumer rule = this._DatabaseIdentifier.Rename(this._SingletonIdentifier);
                // The rename result is cast to bool for success; on failure its SetMock() text
                // becomes the task message.
                if ((bool)rule)
                {
                    this.State = CloudClient.TaskState.Completed;
                }
                else
                {
                    this.SetReg(rule.SetMock());
                    this.State = CloudClient.TaskState.Error;
                }
            }
            catch
            {
                // An exception gives Error without a message, unlike the failed-result branch.
                this.State = CloudClient.TaskState.Error;
            }

            // Progress reaches 100 and RemoveConfig runs whatever the outcome.
            this.Progress = 100;
            base.RateReg();

            base.RemoveConfig();
        }

        /// <summary>
        /// ManageBatchProxy is true for every state except Completed, Queued and GettingLink.
        /// ResolveBatchProxy is false only before the task reaches Running.
        /// </summary>
        public override bool ManageBatchProxy() { if(this.State != CloudClient.TaskState.Completed && this.State != CloudClient.TaskState.Queued && this.State != CloudClient.TaskState.GettingLink) { return true;} return false; }
        public override bool ResolveBatchProxy() { if(this.State != CloudClient.TaskState.Queued && this.State != CloudClient.TaskState.GettingLink) { return true; } return false; }

        public override void DeleteBatchProxy()
        {
            this.Start();
        }
    }
}
