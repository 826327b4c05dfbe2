#define TRACE
using System;
using System.Threading;
using CloudClient;
using Renci.Common;
using Renci.Consumers;
using AirExplorer;
using AirExplorer.Annotations;
using AirExplorer.Expressions;
using AirExplorer.Lists;
using System.Drawing;
using AirExplorer.Properties;

namespace Renci.Instances
{
    /// <summary>
    /// Background copy task for one item into the target account, reporting state and progress
    /// through the base task.
    /// </summary>
    internal class IteratorUtilsInstance : InitializerBaseExpression
    {
        private PrototypeCode _PrototypeAdvisor;

        private AccountTokenList m_ServiceAdvisor;

        private AccountTokenList m_PropertyAdvisor;

        [System.Runtime.CompilerServices.SpecialName]
        public PrototypeCode StopReader()
        {
            return this._PrototypeAdvisor;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public AccountTokenList ManageReader()
        {
            return this.m_ServiceAdvisor;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public AccountTokenList ResetReader()
        {
            return this.m_PropertyAdvisor;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetupReader(AccountTokenList item)
        {
            this.m_PropertyAdvisor = item;
        }

        public IteratorUtilsInstance(PrototypeCode first, AccountTokenList caller, DefinitionTokenizer helper) : base(helper, null)
        {
            base.Operation = TaskOperation.Copy;
            this._PrototypeAdvisor = first;
            // The source account is the item's own account, which is used in the same-account
            // check below.
            this.SetupReader(first.PostMap());
            this.m_ServiceAdvisor = caller;
            base.Destination = caller.OrderBatchCreator();
            base.Source = this._PrototypeAdvisor.OrderBatchCreator();
            base.State = TaskState.Queued;
            base.Size = 0L;
            this.RateReg();
        }

        public override void Start()
        {
            // Each start counts as one attempt.
            int retries = this.Retries;
            this.Retries = retries + 1;
            base.State = TaskState.GettingLink;
            this.RateReg();
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.CalculateReader));
        }

        /// <summary>
        /// Cancel does nothing, so a running copy always finishes.
        /// </summary>
        public override void Cancel()
        {
        }

        private void CalculateReader(object value)
        {
            base.State = TaskState.Running;
            this.RateReg();
            try
            {
                // Reference equality: when the target is the item's own account,
                // DisableBatchDescriptor is called in place of a cross-account Copy.
                bool flag = (object)this.m_ServiceAdvisor == (object)this._PrototypeAdvisor.PostMap();
                ServerModelConsumer serverModelDescriptor;
                if (flag)
                {
                    serverModelDescriptor = this._PrototypeAdvisor.DisableBatchDescriptor();
                }
                else
                {
                    serverModelDescriptor = this._PrototypeAdvisor.Copy(this.m_ServiceAdvisor);
                }
                bool flag2 = !(bool)serverModelDescriptor;
                if (flag2)
                {
                    this.SetReg(serverModelDescriptor.SetMock());
                    base.State = TaskState.Error;
                    // After a reported failure Retries is set to the configured value (default 6)
                    // plus 2. An exception takes the catch path, which leaves Retries unchanged.
                    this.Retries = AirExplorer.Properties.StrategyCandidateProperty.AddAuthentication()._TokenizerTokenizer.ReadAuthentication("Retries", 6) + 2;
                }
                else
                {
                    base.State = TaskState.Completed;
                }
            }
            catch (Exception mock)
            {
                this.SetReg(mock.Message);
                base.State = TaskState.Error;
            }
            // Progress is set to 100 for every outcome, so it does not tell success from failure.
            base.Progress = 100;
            this.RateReg();
            this.RemoveConfig();
        }

        public override bool ManageBatchProxy()
        {
            // Queued and GettingLink count as not started; Completed is also excluded here but
            // still accepted by ResolveBatchProxy.
            return this.State != TaskState.Completed && this.State != TaskState.Queued && this.State != TaskState.GettingLink;
        }

        public override bool ResolveBatchProxy()
        {
            return this.State != TaskState.Queued && this.State != TaskState.GettingLink;
        }

        public override void DeleteBatchProxy()
        {
            this.Start();
        }

        public override Image DisableBatchProxy()
        {
            return this.IncludeBatchProxy();
        }

        public override string CustomizeBatchProxy()
        {
            return this.NewBatchProxy();
        }
    }
}
