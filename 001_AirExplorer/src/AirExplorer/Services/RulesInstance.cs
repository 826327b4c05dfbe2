using System;
using System.Threading;
using AirExplorer.Lists;
using AirExplorer.Licensing;
using AirExplorer.Expressions;

namespace AirExplorer.Services
{
    /// <summary>
    /// Class CreateFolderRemoteItem.
    /// </summary>
    /// <seealso cref="AirExplorer.Expressions.InitializerBaseExpression" />
    internal class RulesInstance : InitializerBaseExpression
    {
        private bool _MappingInstance;
        /// <summary>
        /// The parent item
        /// </summary>
        private AccountTokenList containerInstance;
        /// <summary>
        /// The parent identifier
        /// </summary>
        private string _ComposerInstance;
        /// <summary>
        /// The folder
        /// </summary>
        private string _VisitorInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="RulesInstance"/> class.
        /// </summary>
        /// <param name="task">The parent item.</param>
        /// <param name="ivk">The folder name.</param>
        /// <param name="util">The util.</param>
        /// <param name="x2">The source used when there is no parent item.</param>
        public RulesInstance(AccountTokenList task, string ivk, Renci.Common.DefinitionTokenizer util, string x2 = null)
            : base(util, null)
        {
            Operation = CloudClient.TaskOperation.NewFolder;
            Destination = "";
            State = CloudClient.TaskState.Queued;
            // With no parent item, Source comes from x2 and containerInstance stays null. The run
            // step then looks the parent up from _ComposerInstance or fails with "Parent folder
            // not found".
            if (task == null)
            {
                Source = x2;
                _ComposerInstance = x2;
            }
            else {
                // Joins the parent's OrderBatchCreator value and the folder name with '/'. For
                // example, "A" and "B" give "A/B".
                Source = task.OrderBatchCreator() + "/" + ivk;
            }

            containerInstance = task;
            _VisitorInstance = ivk;

            // Creating a folder transfers no bytes.
            Size = 0;

            RateReg();
        }

        /// <summary>
        /// Determines whether the instance was Processing.
        /// </summary>
        /// <returns><c>true</c> if the instance is Processing, otherwise <c>false</c>.</returns>
        public override bool ManageBatchProxy()
        {
            // Counts as busy in every state except Completed, the default state and GettingLink.
            if (State != CloudClient.TaskState.Completed && State != default(CloudClient.TaskState) && State != CloudClient.TaskState.GettingLink)
                return true;
            return false;
        }

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        public override void Cancel()
        {
            _MappingInstance = true;
        }

        /// <summary>
        /// Determines whether this instance can be started.
        /// </summary>
        /// <returns><c>true</c> if this instance can be started; otherwise, <c>false</c>.</returns>
        public override bool ResolveBatchProxy()
        {
            // True for every state except the default one and GettingLink.
            if (State != default(CloudClient.TaskState) && State != CloudClient.TaskState.GettingLink)
                return true;
            return false;
        }

        /// <summary>
        /// Deletes this instance.
        /// </summary>
        public override void DeleteBatchProxy()
        {
            // Delegates to Start, so each call also counts a retry.
            Start();
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public override void Start()
        {
            // Each start counts as a retry. The task shows GettingLink until the pool thread
            // switches it to Running.
            Retries++;
            State = CloudClient.TaskState.GettingLink;
            RateReg();
            // The work runs on a thread-pool thread, so Start returns at once.
            ThreadPool.QueueUserWorkItem(AwakeException);
        }

        /// <summary>
        /// Runs the task.
        /// </summary>
        /// <param name="res">The state object.</param>
        private void AwakeException(object res)
        {
            State = CloudClient.TaskState.Running;
            RateReg();

            try
            {
                if (containerInstance == null && _ComposerInstance != null)
                {
                    // Lookups on the CalcReg() object run under its lock; the zip upload task
                    // locks it the same way.
                    lock (CalcReg())
                    {
                        containerInstance = CalcReg().PushAuthentication(_ComposerInstance);

                    }
                }


                if (containerInstance != null)
                {
                    // The folder is created only when PrintMap finds nothing under that name. An
                    // existing folder counts as success, not as an error.
                    if (containerInstance.PrintMap(_VisitorInstance) == null)
                    {
                        var act = CalcReg().InitAuthentication(containerInstance, _VisitorInstance);

                        if (act)
                            State = CloudClient.TaskState.Completed;
                        else
                        {
                            // On failure the result's SetMock text becomes the error, or "" when
                            // that is null.
                            SetReg(act.SetMock() ?? "");
                            State = CloudClient.TaskState.Error;
                        }
                    }
                    else {
                        BridgeTokenLicense.CalcProducer().UpdateProducer(BridgeTokenLicense.LogImportance.Detailed, "CreateFolderRemoteItem", AirExplorer.Listeners.FacadeIdentifier.DeleteIndexer(CloudClient.TaskState.Completed), "Folder already exists", _VisitorInstance, "");
                        State = CloudClient.TaskState.Completed;
                        Progress = 100;
                        RateReg();
                        // Returns early because progress, state notification and RemoveConfig are
                        // already done here. Falling through would repeat them.
                        RemoveConfig();
                        return;
                    }

                }
                else
                {
                    SetReg("Parent folder not found");
                    State = CloudClient.TaskState.Error;
                }
            }
            catch (Exception ex)
            {
                SetReg(ex.Message);
                State = CloudClient.TaskState.Error;
            }

            // Every path except the early return ends here with progress at 100.
            Progress = 100;
            RateReg();

            RemoveConfig();
        }
    }
}
