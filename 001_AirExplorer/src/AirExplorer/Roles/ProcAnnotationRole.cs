#define TRACE
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using CloudClient;
using AirExplorer.Annotations;
using AirExplorer.Expressions;
using AirExplorer.Items;
using AirExplorer.Properties;
using AirExplorer.Lists;
using Renci.Common;
using Renci.Consumers;

namespace AirExplorer.Roles
{
    /// <summary>
    /// Background delete task for one or more items, reporting per-item progress and supporting
    /// cancellation between items.
    /// </summary>
    internal class ProcAnnotationRole : InitializerBaseExpression
    {
        private PrototypeCode[] m_QueueAdvisor = null;

        private bool _ContextAdvisor = false;

        private List<PrototypeCode> rulesAdvisor = null;

        private AccountTokenList mappingAdvisor = null;

        [System.Runtime.CompilerServices.SpecialName]
        public List<PrototypeCode> InvokeReader()
        {
            return this.rulesAdvisor;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void ChangeReader(List<PrototypeCode> item)
        {
            this.rulesAdvisor = item;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public AccountTokenList FlushReader()
        {
            return this.mappingAdvisor;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void AddReader(AccountTokenList config)
        {
            this.mappingAdvisor = config;
        }

        public ProcAnnotationRole(PrototypeCode[] asset, DefinitionTokenizer attr) : base(attr, null)
        {
            base.Operation = TaskOperation.Delete;
            base.Destination = "";
            base.State = TaskState.Queued;
            // Needs at least one item; an empty array throws here.
            base.Source = asset[0].OrderBatchCreator();
            this.AddReader(asset[0].PostMap());
            base.Size = 0L;
            this.m_QueueAdvisor = asset;
            this.RateReg();
        }

        public override void Start()
        {
            int retries = this.Retries;
            this.Retries = retries + 1;
            // The cancel flag is reset on every start, so an earlier Cancel does not carry over to
            // a retry.
            this._ContextAdvisor = false;
            base.State = TaskState.GettingLink;
            this.RateReg();
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.ConnectReader));
        }

        public override void Cancel()
        {
            // Only a flag read between items; the delete already in progress is not stopped.
            this._ContextAdvisor = true;
        }

        private void OrderReader()
        {
            this.ChangeReader(new List<PrototypeCode>());
            bool flag;
            try
            {
                // Single-item path: the item is emptied, not deleted, and counts as removed only
                // on success.
                flag = (bool)(this.m_QueueAdvisor[0] as ParamWrapperItem).Empty();
                bool flag2 = flag;
                if (flag2)
                {
                    this.InvokeReader().Add(this.m_QueueAdvisor[0]);
                }
            }
            catch (Exception mock)
            {
                flag = false;
                this.SetReg(mock.Message);
                base.State = TaskState.Error;
            }
            bool contextAdvisor = this._ContextAdvisor;
            if (contextAdvisor)
            {
                // A cancel still reported in time overrides any error state, and this return path
                // skips completion notification.
                base.State = TaskState.Cancelled;
            }
            else
            {
                base.Progress = 100;
                this.RateReg();
                bool flag3 = !flag;
                if (flag3)
                {
                    base.State = TaskState.Error;
                }
                else
                {
                    base.State = TaskState.Completed;
                }
                this.RemoveConfig();
                // Only this path calls PublishGetter after finishing.
                this.CalcReg().PublishGetter();
            }
        }

        private void ConnectReader(object info)
        {
            base.State = TaskState.Running;
            this.RateReg();
            // Exactly one item of type ParamWrapperItem goes to the empty path; anything else is
            // deleted item by item.
            bool flag = this.m_QueueAdvisor.Length == 1 && this.m_QueueAdvisor[0] is ParamWrapperItem;
            if (flag)
            {
                this.OrderReader();
            }
            else
            {
                bool flag2 = true;
                try
                {
                    base.Progress = 0;
                    int num = 0;
                    long num2 = 0L;
                    this.ChangeReader(new List<PrototypeCode>());
                    PrototypeCode[] queueAdvisor = this.m_QueueAdvisor;
                    int i = 0;
                    while (i < queueAdvisor.Length)
                    {
                        PrototypeCode roleManipulator = queueAdvisor[i];
                        bool contextAdvisor2 = this._ContextAdvisor;
                        if (contextAdvisor2)
                        {
                            break;
                        }
                        base.Source = roleManipulator.OrderBatchCreator();
                        ServerModelConsumer serverModelDescriptor = roleManipulator.Delete();
                        // One failed item marks the whole task as failed, but the loop keeps
                        // deleting the rest.
                        flag2 = (flag2 && (bool)serverModelDescriptor);
                        bool flag3 = (bool)serverModelDescriptor;
                        if (flag3)
                        {
                            this.InvokeReader().Add(roleManipulator);
                            // Only sizes of items that were really deleted are added up; the total
                            // is passed to UpdateAuthentication after the loop.
                            num2 += roleManipulator.Size;
                        }
                        else
                        {
                            this.SetReg(serverModelDescriptor.SetMock());
                        }
                        num++;
                        // Percent of items processed, e.g. 2 of 3 gives 66 after float-to-int
                        // truncation.
                        base.Progress = (int)((float)num / (float)queueAdvisor.Length * 100f);
                        this.RateReg();
                        i++;
                    }
                    this.CalcReg().UpdateAuthentication(num2);
                }
                catch (Exception mock)
                {
                    flag2 = false;
                    this.SetReg(mock.Message);
                    base.State = TaskState.Error;
                }
                bool contextAdvisor = this._ContextAdvisor;
                if (contextAdvisor)
                {
                    // On cancel the task ends as Cancelled without reaching 100 progress and
                    // without calling RemoveConfig.
                    base.State = TaskState.Cancelled;
                }
                else
                {
                    base.Progress = 100;
                    this.RateReg();
                    bool flag4 = flag2;
                    if (flag4)
                    {
                        base.State = TaskState.Completed;
                    }
                    else
                    {
                        base.State = TaskState.Error;
                    }
                    this.RemoveConfig();
                }
            }
        }

        public override bool ManageBatchProxy()
        {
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
    }
}
