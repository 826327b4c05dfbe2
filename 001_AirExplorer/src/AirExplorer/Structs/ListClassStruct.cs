/*
 * Runs a saved synchronization by name from the command line. SearchItem looks up the saved sync
 * and parses the report switch, then builds an instance whose Start method does the work. Start
 * turns each saved source/target pair into a local or cloud folder and builds a QueueMethod over
 * them. It attaches the PatchItem completion handler and the PopItem progress handler, then blocks
 * on _MessageRequest until PatchItem signals that the run has ended. Afterwards it may write an
 * HTML report, maps the run counts to an exit code with UpdateItem, and may send an email. Each
 * exit path of Start stops the component it started.
 */
using AirExplorer.Expressions;
using AirExplorer.Filter;
using AirExplorer.Listeners;
using AirExplorer.Properties;
using AirExplorer.ReportFile;
using AirExplorer.Resolver;
using AirExplorer.Serialization;
using AirExplorer.Services;
using CloudClient;
using CloudClient.CmdLine;
using CloudClient.Compare;
using CloudClient.Reports;
using CloudClient.Sync;
using Renci.Common;
using Renci.Instances;
using Renci.Logging;
using Renci.Schemes;
using Renci.Writers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace AirExplorer.Structs
{
    class ListClassStruct
    {
        /// <summary>
        /// Starts unsignalled. PatchItem sets it when the sync ends, and Start waits on it before
        /// reading results.
        /// </summary>
        private ManualResetEvent _MessageRequest = new ManualResetEvent(false);
        /// <summary>
        /// The running sync. PopItem reads it to print progress, and the error path of Start reads
        /// it to fill the failure report.
        /// </summary>
        private QueueMethod pageRequest;
        private RegistryListenerFilter _CreatorRequest;
        /// <summary>
        /// The report file path after the "/reportfile=" prefix is stripped. An empty value means
        /// no report is written.
        /// </summary>
        private string _CustomerRequest;
        /// <summary>
        /// When true, a report email is sent after the run.
        /// </summary>
        private bool m_DecoratorRequest;
        /// <summary>
        /// A value other than LogCompareEvents.None selects a compare-only mode, which prints a
        /// summary and returns without syncing.
        /// </summary>
        private LogCompareEvents managerRequest;

        public static string Name = "runsavedsync";
        public static string Description = "Loads and runs a saved synchronization.";

        /// <summary>
        /// An empty task prints usage and returns OK. reg is the optional report switch,
        /// excluderule becomes the email flag and value2 the compare mode.
        /// </summary>
        public static CmdError SearchItem(string task, string reg, bool excluderule, LogCompareEvents value2)
        {
            CmdError returnValue = CmdError.OK;
            if (string.IsNullOrEmpty(task))
            {
                CommandLineDispatcher.PrepareItem(Description, false);
                CommandLineDispatcher.PrepareItem(CommandLineDispatcher.m_InvocationRequest + " runsavedsync syncname [/compareonly|/compareonlydiff] [/reportfile=<ReportFilePath>]", false);
                CommandLineDispatcher.PrepareItem("\tsyncname\tName of a synchronization task as saved in " + FacadeIdentifier.CreateStub() + " GUI", false);
                CommandLineDispatcher.PrepareItem("\t/compareonly\t Do not synchronize, only compare and show the comparison results", false);
                CommandLineDispatcher.PrepareItem("\t/compareonlydiff\t Do not synchronize, only compare and show the differences", false);
                CommandLineDispatcher.PrepareItem("\t/reportfile=<ReportFilePath>\tSave in a file an HTML synchronization report. It can include the macros {DATE} or {DATETIME} or {DATETIMESECONDS} to include the current date (and time) in the log file name.", false);
                CommandLineDispatcher.PrepareItem("\tEXAMPLE: runsavedsync MySavedSync /reportfile=\"c:\\Logs\\MySavedSync_report_{DATE}.html\"", false);
            }
            else
            {
                RegistryListenerFilter value1 = TestsAttributeService.RestartProcess().ConcatProcess(task);
                if (value1 == null)
                {
                    CommandLineDispatcher.PushItem("Saved syncrhonization {0} not found", task);
                    returnValue = CmdError.ERROR;
                }
                else
                {
                    if (!string.IsNullOrEmpty(reg) && reg.StartsWith("/reportfile="))
                    {
                        // Twelve characters is the length of "/reportfile=", so
                        // "/reportfile=c:\r.html" becomes "c:\r.html". Any other value becomes "",
                        // which means no report.
                        reg = reg.Substring(12);
                    }
                    else
                    {
                        reg = "";
                    }

                    ListClassStruct sync = new ListClassStruct(value1, reg, excluderule, value2);
                    returnValue = sync.Start();
                }
            }
            return returnValue;
        }

        public ListClassStruct(RegistryListenerFilter res, string ord, bool istemp, LogCompareEvents ivk2)
        {
            _CreatorRequest = res;
            _CustomerRequest = ord;
            m_DecoratorRequest = istemp;
            managerRequest = ivk2;
        }

        public CmdError Start()
        {
            PredicateCandidateProperty.PublishConfig().Start();
            try
            {
                string error = null;
                List<KeyValuePair<ExceptionDispatcherSerializer, ExceptionDispatcherSerializer>> accounts = new List<KeyValuePair<ExceptionDispatcherSerializer, ExceptionDispatcherSerializer>>();
                // error is not reset between pairs. After the first failure no later pair is
                // added, and a later failing source lookup can replace the message.
                foreach (ServerBaseExpression resu in _CreatorRequest.InstantiateProcess())
                {
                    ExceptionDispatcherSerializer source = null;
                    ExceptionDispatcherSerializer target = null;
                    // A type of "Local" means the folder is a local directory that must already
                    // exist. Any other type is a saved hoster, looked up with its account and
                    // third field.
                    if (resu._RulesCollection == "Local")
                    {
                        if (Directory.Exists(resu.m_DicCollection))
                        {
                            source = new InitializerAttributeService(resu.m_DicCollection, null);
                        }
                        else
                        {
                            error = "Folder not found " + resu.m_DicCollection;
                        }
                    }
                    else
                    {
                        DefinitionTokenizer param = PredicateCandidateProperty.PublishConfig().ConnectConfig(resu._RulesCollection, resu.m_ServiceCollection, resu._PropertyCollection);
                        if (param == null)
                        {
                            error = "Saved hoster or account not found: " + resu._RulesCollection + " - " + resu.m_ServiceCollection;
                        }
                        else
                        {
                            source = param.LoginAuthentication(resu.m_DicCollection);
                            if (source == null)
                            {
                                error = "Folder not found " + resu.m_DicCollection;
                            }
                        }
                    }

                    // The target is resolved only when the source, and every earlier pair,
                    // succeeded.
                    if (error == null)
                    {
                        if (resu._MappingCollection == "Local")
                        {
                            if (Directory.Exists(resu._PrototypeCollection))
                            {
                                target = new InitializerAttributeService(resu._PrototypeCollection, null);
                            }
                            else
                            {
                                error = "Folder not found " + resu._PrototypeCollection;
                            }
                        }
                        else
                        {
                            DefinitionTokenizer param = PredicateCandidateProperty.PublishConfig().ConnectConfig(resu._MappingCollection, resu.m_QueueCollection, resu.contextCollection);
                            if (param == null)
                            {
                                error = "Saved hoster or account not found: " + resu._MappingCollection + " - " + resu.m_QueueCollection;
                            }
                            else
                            {
                                target = param.LoginAuthentication(resu._PrototypeCollection);
                                if (target == null)
                                {
                                    error = "Folder not found " + resu._PrototypeCollection;
                                }
                            }
                        }
                    }

                    if (error == null)
                    {
                        accounts.Add(new KeyValuePair<ExceptionDispatcherSerializer, ExceptionDispatcherSerializer>(source, target));
                    }
                }

                // The sync object is built even when a pair failed, because the error branch reads
                // its decorator name and filter for the failure report.
                pageRequest = new QueueMethod(accounts, _CreatorRequest?.Name, managerRequest);
                if (error == null)
                {
                    pageRequest.ForgotDecorator(_CreatorRequest.m_ConfigurationCollection, true);
                    // A true result from SortDecorator ends the command with ERROR and no message.
                    if (!pageRequest.SortDecorator())
                    {
                        if (pageRequest != null)
                        {
                            pageRequest.InterruptDecorator(null);
                            // Prints the number of sync tasks and the formatted PatchManager
                            // value. In a compare-only mode the command stops here and returns OK.
                            CommandLineDispatcher.PrepareItem("Sync tasks: " + pageRequest.ReflectManager() + " " + RuleListenerFilter.MoveTest().InterruptTest("SYNCTASKS") + ". " + FacadeIdentifier.FillIndexer(pageRequest.PatchManager()), false);

                            if (managerRequest != LogCompareEvents.None)
                            {
                                PredicateCandidateProperty.PublishConfig().Stop(false);
                                return CmdError.OK;
                            }
                        }

                        // Both handlers are attached before CancelDecorator is called. The thread
                        // then blocks until PatchItem sets _MessageRequest.
                        pageRequest.ComputeManager(new GlobalMethod(PatchItem));
                        pageRequest.RunManager(new PublisherObserverSchema(PopItem));
                        pageRequest.CancelDecorator();

                        _MessageRequest.WaitOne();

                        if (!string.IsNullOrEmpty(_CustomerRequest))
                        {
                            CalcItem(_CustomerRequest, pageRequest);
                        }

                        // The exit code comes from the run's counts, and it is also used in the
                        // email subject below.
                        CmdError returnValue = UpdateItem(pageRequest.ConcatManager());

                        if (m_DecoratorRequest)
                        {
                            string error2;
                            // The email body is the same report text that CalcItem writes, and any
                            // message left in error2 is printed.
                            FacadeIdentifier.SendEmail("Synchronization report " + _CreatorRequest.Name + " - " + CommandLineDispatcher.CancelSpecification(returnValue), pageRequest.QueryManager(), true, out error2);
                            CommandLineDispatcher.PrepareItem(error2, false);
                        }

                        PredicateCandidateProperty.PublishConfig().Stop(false);
                        return returnValue;
                    }
                    else
                    {
                        PredicateCandidateProperty.PublishConfig().Stop(false);
                        return CmdError.ERROR;
                    }
                }
                else
                {
                    CommandLineDispatcher.PrepareItem(error, false);
                    PredicateCandidateProperty.PublishConfig().Stop(false);

                    if (!string.IsNullOrEmpty(_CustomerRequest))
                    {
                        // The failure report uses the first saved pair's account and path fields,
                        // and the error text is passed for the last two arguments.
                        ReflectItem(_CustomerRequest, null, pageRequest.ComputeDecorator().Name, pageRequest.ComputeDecorator().Filter.ToString(), _CreatorRequest.InstantiateProcess()[0].m_ServiceCollection, _CreatorRequest.InstantiateProcess()[0].m_QueueCollection, _CreatorRequest.InstantiateProcess()[0].m_DicCollection, _CreatorRequest.InstantiateProcess()[0]._PrototypeCollection, error, error);
                    }

                    return CmdError.ERROR;
                }
            }
            catch
            {
                PredicateCandidateProperty.PublishConfig().Stop(false);
                return CmdError.ERROR;
            }
        }

        /// <summary>
        /// If the first three counts are all zero or less, it returns OK, NOCOPYDONE or
        /// OKSOMEFILESIGNORED. Otherwise it compares DeleteProcess plus PopProcess against
        /// ValidateProcess plus NewProcess. For example, 2+1 against 5+0 gives PARTIALERROR.
        /// Exclude=3 with every other count at zero gives 0&gt;=0, so ERROR. Start=4 with
        /// Validate=4, and the first three at zero, gives NOCOPYDONE.
        /// </summary>
        internal static CmdError UpdateItem(EventCollection res)
        {
            CmdError returnValue = CmdError.OK;

            if (res.DeleteProcess() <= 0 && res.PopProcess() <= 0 && res.ExcludeProcess() <= 0)
            {
                if (res.StartProcess() > 0)
                {
                    if (res.StartProcess() == res.ValidateProcess())
                    {
                        returnValue = CmdError.NOCOPYDONE;
                    }
                    else
                    {
                        returnValue = CmdError.OKSOMEFILESIGNORED;
                    }
                }
            }
            else if (res.DeleteProcess() + res.PopProcess() >= res.ValidateProcess() + res.NewProcess())
            {
                returnValue = CmdError.ERROR;
            }
            else
            {
                returnValue = CmdError.PARTIALERROR;
            }

            return returnValue;
        }

        private void PatchItem(QueueMethod value)
        {
            // The run counts as successful when VerifyManager is at least ReflectManager, as in 10
            // of 10.
            if (value.VerifyManager() >= value.ReflectManager())
            {
                CommandLineDispatcher.PrepareItem(RuleListenerFilter.MoveTest().InterruptTest("SYNCENEDOK"), false);
            }
            else
            {
                CommandLineDispatcher.PrepareItem(RuleListenerFilter.MoveTest().InterruptTest("SYNCENEDERROR"), false);
            }

            // Both branches reach this line. If it were skipped, Start would wait on
            // _MessageRequest forever.
            _MessageRequest.Set();
        }

        private void PopItem(QueueUtilsInstance v)
        {
            // Prints progress such as "3/10", followed by the tasks label and the formatted
            // SetManager and PatchManager values.
            CommandLineDispatcher.PrepareItem(pageRequest.VerifyManager().ToString() + "/" + pageRequest.ReflectManager().ToString() + " " + RuleListenerFilter.MoveTest().InterruptTest("SYNCTASKS") + ". " + FacadeIdentifier.FillIndexer(pageRequest.SetManager()) + "/" + FacadeIdentifier.FillIndexer(pageRequest.PatchManager()), false);
        }

        internal static void CalcItem(string task, QueueMethod vis)
        {
            try
            {
                string rep = vis.QueryManager();
                // The folder comes from the path before macro expansion. For a bare file name it
                // is "", CreateDirectory throws, and that error is swallowed here. Only a failure
                // in the write below is printed.
                string path = Path.GetDirectoryName(task);

                try
                {
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                catch
                {
                }

                // "yyy" prints the year with at least three digits, which gives the full
                // four-digit year. Replacing "{DATE}" first leaves "{DATETIME}" alone because the
                // closing brace must match too.
                string val = DateTime.Now.ToString("yyyMMdd", CultureInfo.InvariantCulture);

                task = task.Replace("{DATE}", val);

                val = DateTime.Now.ToString("yyyMMdd-HHmm", CultureInfo.InvariantCulture);

                task = task.Replace("{DATETIME}", val);

                val = DateTime.Now.ToString("yyyMMdd-HHmmss", CultureInfo.InvariantCulture);

                task = task.Replace("{DATETIMESECONDS}", val);

                File.WriteAllText(task, rep);
            }
            catch (Exception ex)
            {
                CommandLineDispatcher.PrepareItem("Synchronization report could not be saved to " + task + ": " + ex.Message, false);
            }
        }


        /// <summary>
        /// Does the same as CalcItem, except the report text is built by QueueMethod.RestartManager
        /// from the given names, paths and messages rather than taken from a finished run.
        /// </summary>
        internal static void ReflectItem(string last, string pol, string consumer, string visitor2, string setup3, string setup4, string asset5, string def6, string t7, string visitor8)
        {
            try
            {
                string reporter = QueueMethod.RestartManager(pol, consumer, visitor2, setup3, setup4, asset5, def6, t7, visitor8);

                string path = Path.GetDirectoryName(last);

                try
                {
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                catch
                {
                }

                string val = DateTime.Now.ToString("yyyMMdd", CultureInfo.InvariantCulture);

                last = last.Replace("{DATE}", val);

                val = DateTime.Now.ToString("yyyMMdd-HHmm", CultureInfo.InvariantCulture);

                last = last.Replace("{DATETIME}", val);

                val = DateTime.Now.ToString("yyyMMdd-HHmmss", CultureInfo.InvariantCulture);

                last = last.Replace("{DATETIMESECONDS}", val);

                File.WriteAllText(last, reporter);
            }
            catch (Exception ex)
            {
                CommandLineDispatcher.PrepareItem("Synchronization report could not be saved to " + last + ": " + ex.Message, false);
            }
        }

    }
}
