/*
 * A queued task that moves one item into a target folder on a pool thread and reports the outcome
 * through State. The constructor records the item, the target and their paths, sets the state to
 * Queued, and calls base RateReg, which follows every state change here. Start sets GettingLink
 * and queues RunReg. RunReg runs GetBatchCreator and ends in Completed or Error with Progress at
 * 100. The overrides at the end let callers decide whether the task can be retried, and
 * DeleteBatchProxy simply calls Start again.
 */
using System;
using System.Threading;
using Renci.Common;
using Renci.Consumers;
using AirExplorer.Annotations;
using AirExplorer.Lists;
using AirExplorer.Expressions;

namespace AirExplorer.Services
{
    class ParameterIdentifier : InitializerBaseExpression
    {
        public PrototypeCode WriteReg()
        {
            return m_RegistryIdentifier;
        }

        public AccountTokenList ExcludeReg()
        {
            return _WatcherIdentifier;
        }

        public AccountTokenList RemoveReg()
        {
            return m_InstanceIdentifier;
        }

        private void ResolveReg(AccountTokenList item)
        {
            m_InstanceIdentifier = item;
        }

        private PrototypeCode m_RegistryIdentifier;
        private AccountTokenList _WatcherIdentifier;
        private AccountTokenList m_InstanceIdentifier;

        public ParameterIdentifier(PrototypeCode param, AccountTokenList pol, DefinitionTokenizer state)
            : base(state, null)
        {
            this.Operation = CloudClient.TaskOperation.Move;
            this.m_RegistryIdentifier = param;
            // Keeps the value param.PostMap() has at construction, before the move runs; RemoveReg
            // returns it.
            this.ResolveReg(param.PostMap());
            this._WatcherIdentifier = pol;
            this.Destination = pol.OrderBatchCreator();
            this.Source = this.m_RegistryIdentifier.OrderBatchCreator();
            this.State = CloudClient.TaskState.Queued;
            this.Size = 0;
            base.RateReg();
        }

        public override void Start()
        {
            // Retries counts every Start, including restarts made through DeleteBatchProxy.
            this.Retries++;
            this.State = CloudClient.TaskState.GettingLink;
            base.RateReg();

            // Start returns right away with the state at GettingLink; the move itself runs in
            // RunReg on a thread-pool thread.
            ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.RunReg));
        }

        public override void Cancel()
        {
        }

        private void RunReg(object info)
        {
            this.State = CloudClient.TaskState.Running;

            base.RateReg();

            try
            {
                ServerModelConsumer rule = this.m_RegistryIdentifier.GetBatchCreator(this._WatcherIdentifier);
                // The consumer result is cast to bool for success; on failure its SetMock() text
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
                // An exception gives Error without setting a message, unlike the failed-result
                // branch.
                this.State = CloudClient.TaskState.Error;
            }

            // Progress reaches 100 and RemoveConfig runs whether the move succeeded, failed or
            // threw.
            this.Progress = 100;
            base.RateReg();

            base.RemoveConfig();
        }

        /// <summary>
        /// ManageBatchProxy is true for every state except Completed, Queued and GettingLink.
        /// ResolveBatchProxy also allows Completed, so it is false only before the task has reached
        /// Running.
        /// </summary>
        public override bool ManageBatchProxy() { if(this.State != CloudClient.TaskState.Completed && this.State != CloudClient.TaskState.Queued && this.State != CloudClient.TaskState.GettingLink) { return true;} return false; }
        public override bool ResolveBatchProxy() { if(this.State != CloudClient.TaskState.Queued && this.State != CloudClient.TaskState.GettingLink) { return true; } return false; }

        /// <summary>
        /// Restarts the same move and adds another retry to the count.
        /// </summary>
        public override void DeleteBatchProxy()
        {
            this.Start();
        }

        public override System.Drawing.Image DisableBatchProxy()
        {
            return this.IncludeBatchProxy();
        }

        public override string CustomizeBatchProxy()
        {
            return this.NewBatchProxy();
        }
    }
}
