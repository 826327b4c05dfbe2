using System;
using System.IO;
using Renci.Common;
using System.ComponentModel;
using System.Collections.Generic;
using AirExplorer.Items;
using AirExplorer.Roles;
using AirExplorer.Lists;
using CloudClient;
using Renci.Writers;
using AirExplorer.Classes;
using AirExplorer.Listeners;
using AirExplorer.Licensing;
using AirExplorer.Expressions;

namespace AirExplorer.Structs
{
    /// <summary>
    /// Class GetFilesTask.
    /// </summary>
    /// <seealso cref="AirExplorer.Expressions.SetterBaseExpression" />
    internal class ConfigurationInstance : SetterBaseExpression
    {
        /// <summary>
        /// The compress
        /// </summary>
        private Zipper _EventInstance;
        /// <summary>
        /// The temporary information
        /// </summary>
        private string _ConsumerInstance;
        private ZipOptions printerInstance;

        /// <summary>
        /// Gets the compression settings.
        /// </summary>
        /// <returns>ZipOptions.</returns>
        public ZipOptions ManageException()
        {
            return printerInstance;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationInstance" /> class.
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <param name="attr">The attribute.</param>
        /// <param name="dir">The dir.</param>
        /// <param name="var12">The tokenizer.</param>
        /// <param name="caller3">The caller.</param>
        /// <param name="ispol4">if set to <c>true</c> [ispol4].</param>
        /// <param name="isinit5">if set to <c>true</c> [isinit5].</param>
        /// <param name="isinstance6">if set to <c>true</c> [isinstance6].</param>
        /// <param name="isvisitor7">if set to <c>true</c> [isvisitor7].</param>
        /// <param name="ident8">The ident8.</param>
        /// <param name="setup9">The setup9.</param>
        /// <param name="ivk10">The compression settings.</param>
        public ConfigurationInstance(AccountTokenList asset, string attr, AdvisorDatabase dir, DefinitionTokenizer var12, InitializerBaseExpression caller3, bool ispol4, bool isinit5, bool isinstance6, bool isvisitor7, string ident8, string setup9, ZipOptions ivk10)
                 : base(asset, attr, dir, var12, caller3, ispol4, isinit5, isinstance6, isvisitor7, ident8, setup9)
        {
            Operation = TaskOperation.ZipUpload;
            printerInstance = ivk10;

            // A null argument is replaced with default settings, so ManageException never returns
            // null.
            if (printerInstance == null)
                printerInstance = new ZipOptions();

            // These two fields are filled only when Source is an existing directory.
            if (Directory.Exists(Source))
            {
                DirectoryInfo sourceDirectory = new DirectoryInfo(Source);
                m_FilterIdentifier = DirectoryInfoExtensions.VisitStub(sourceDirectory);
                exporterIdentifier = DirectoryInfoExtensions.AwakeStub(sourceDirectory);
            }
        }

        /// <summary>
        /// Calculates this instance.
        /// </summary>
        private void CalculateException()
        {
            // A new compressor is made for each compression run. Its progress events feed the task
            // through StopException.
            _EventInstance = new Zipper();
            _EventInstance.AddProgressHandler(StopException);
        }

        private void StopException(object spec, CustomerSchema connection)
        {
            Progress = connection._MessageSchema;
            RateReg();
        }

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        public override void Cancel()
        {
            // _EventInstance is set only around the compression step, so Cancel and Stop reach the
            // compressor only while it runs.
            _EventInstance?.Cancel();
            // A paused task will upload nothing more, so its temporary archive is deleted before
            // the base cancel.
            if (State == CloudClient.TaskState.Paused)
                StartException();

            base.Cancel();
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public override void Stop()
        {
            _EventInstance?.Cancel();

            base.Stop();
        }

        /// <summary>
        /// Runs the task.
        /// </summary>
        /// <param name="first">The asynchronous arguments.</param>
        protected override void CloneBatchProxy(object first)
        {
            try
            {
                // A task already cancelled does no work.
                if (State == CloudClient.TaskState.Cancelled)
                    return;

                // For example, Source "C:\Data\Photos" gives "Photos.zip".
                m_IndexerIdentifier = Path.GetFileName(Source) + ".zip";

                // With encryption the remote name gets a suffix. The second form runs the name
                // through Encrypt with "-vrfy-" appended, then maps '+' to '_' and '/' to '-'
                // so the result holds no path separator.
                if (readerIdentifier && !string.IsNullOrEmpty(comparatorIdentifier))
                {
                    if (!_ConfigIdentifier)
                        m_IndexerIdentifier += ".cloudencoded";
                    else
                    {
                        m_IndexerIdentifier = StringEncryption.Encrypt(m_IndexerIdentifier + "-vrfy-", comparatorIdentifier).Replace("+", "_").Replace("/", "-") + ".cloudencoded2";
                    }
                }
                // The destination is resolved only once. Later runs of the same task reuse
                // _AuthenticationIdentifier.
                if (_AuthenticationIdentifier == null && Destination != null)
                {
                    lock (CalcReg())
                    {


                        // The second call runs only when the first returns null. The encrypted
                        // variant passes comparatorIdentifier to both.
                        if (readerIdentifier && regIdentifier && !string.IsNullOrEmpty(comparatorIdentifier))
                        {
                            _AuthenticationIdentifier = CalcReg().AssetAuthentication(Destination, comparatorIdentifier);
                            if (_AuthenticationIdentifier == null)
                                _AuthenticationIdentifier = CalcReg().CallAuthentication(Destination, comparatorIdentifier);
                        }
                        else
                        {
                            _AuthenticationIdentifier = CalcReg().PushAuthentication(Destination);
                            if (_AuthenticationIdentifier == null)
                                _AuthenticationIdentifier = CalcReg().PrintAuthentication(Destination);
                        }
                    }

                    // Conflicts are keyed by Source + ".zip", and the same key is used in the
                    // lookup below. An existing list is only pointed at the new destination.
                    if (invocationIdentifier == null)
                        invocationIdentifier = new AdvisorDatabase(_AuthenticationIdentifier, new List<string>() { Source + ".zip" }, ConflictOptions.NotSelected);
                    else
                        invocationIdentifier.MapParser(_AuthenticationIdentifier);
                }

                if (_AuthenticationIdentifier != null)
                {

                    var conflictResolution = invocationIdentifier.TestParser(Source + ".zip");

                    // Cancel or Skip ends the task as Cancelled. Rename swaps in a name from
                    // RemoveIndexer. Any other choice uploads under the computed name.
                    if (conflictResolution != ConflictOptions.Cancel && conflictResolution != ConflictOptions.Skip)
                    {
                        if (conflictResolution == ConflictOptions.Rename)
                            m_IndexerIdentifier = FacadeIdentifier.RemoveIndexer(_AuthenticationIdentifier, m_IndexerIdentifier);

                        if (State != CloudClient.TaskState.Paused && State != CloudClient.TaskState.Cancelled && !m_GetterIdentifier)
                        {
                            // File.Exists is false for null, so the first run always compresses. A
                            // later run reuses an archive that still exists.
                            if (!File.Exists(_ConsumerInstance))
                            {
                                State = CloudClient.TaskState.Compressing;

                                CalculateException();
                                _ConsumerInstance = _EventInstance.ZipToTempFile(Source, printerInstance);
                                // Cleared after compression, so Cancel or Stop no longer reaches
                                // the finished compressor.
                                _EventInstance = null;

                                State = CloudClient.TaskState.GettingLink;
                            }

                            if (!m_GetterIdentifier)
                            {
                                FileStream fs = new FileStream(_ConsumerInstance, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                                if (readerIdentifier && !string.IsNullOrEmpty(comparatorIdentifier))
                                {


                                    m_StubIdentifier = new EncryptingStream(fs, readerIdentifier, comparatorIdentifier);
                                }
                                else
                                    m_StubIdentifier = fs;


                                // Size is taken from the stream actually uploaded, including the
                                // encrypting wrapper when one is used.
                                Size = m_StubIdentifier.Length;


                                _ParserIdentifier = _AuthenticationIdentifier.CompareBatchCreator(m_StubIdentifier, m_IndexerIdentifier, Size, m_FilterIdentifier, exporterIdentifier, _ValIdentifier);
                                if (_ParserIdentifier != null)
                                {
                                    _ParserIdentifier.RegisterCallback(StartBatchProxy);
                                    _ParserIdentifier.UpdateCallback(PrepareIndexer);
                                    if (!_ParserIdentifier.SortBatchCreator())
                                    {
                                        // Uses DisableReg() when it holds a message, otherwise the
                                        // localized "ERRORCONNECTING" text.
                                        string error = string.IsNullOrEmpty(DisableReg()) ? Filter.RuleListenerFilter.MoveTest().InterruptTest("ERRORCONNECTING") : DisableReg();

                                        QueryIndexer(error);
                                    }
                                    else
                                    {
                                        // State may change while SortBatchCreator runs. It is set
                                        // to Running only if neither cancel nor a completion
                                        // callback has already settled it. A cancel ends with an
                                        // empty message.
                                        if (State == CloudClient.TaskState.Cancelled)
                                            QueryIndexer("");
                                        else if (State != CloudClient.TaskState.Completed && State != CloudClient.TaskState.Error)
                                        {
                                            State = CloudClient.TaskState.Running;
                                            RateReg();
                                        }
                                    }
                                }
                                else
                                    QueryIndexer("Destination folder not found");
                            }
                        }
                    }
                    else
                    {
                        State = CloudClient.TaskState.Cancelled;

                        RemoveConfig();

                    }
                }
                else
                {
                    QueryIndexer("Destination folder not found");
                }
            }
            catch (Exception exc)
            {
                QueryIndexer(exc.Message);
            }
        }

        /// <summary>
        /// Deletes the temporary archive. Failures are ignored, so cleanup never throws out of
        /// Cancel or the completion handler.
        /// </summary>
        private void StartException()
        {
            try
            {
                if (_ConsumerInstance != null)
                    File.Delete(_ConsumerInstance);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Uploads the asynchronous completed.
        /// </summary>
        /// <param name="info">The sender.</param>
        /// <param name="cust">The <see cref="AsyncCompletedEventArgs" /> instance containing the event data.</param>
        protected override void StartBatchProxy(object info, AsyncCompletedEventArgs cust)
        {
            // The base handler runs first so State holds the outcome. The archive is deleted only
            // on Cancelled or Completed and kept otherwise for a later run to reuse.
            base.StartBatchProxy(info, cust);

            if (State == CloudClient.TaskState.Cancelled || State == CloudClient.TaskState.Completed)
                StartException();
        }
    }
}
