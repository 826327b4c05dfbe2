/*
 * Runs the startsync command. It resolves a source folder and a destination folder, each either a
 * local directory or a folder in a saved cloud account. It then builds a sync job for that one
 * pair with the chosen sync type and optional hash, size and name filters, and runs it. The job is
 * kept in the static filterRequest so the progress callback RegisterItem and the completion
 * callback NewItem can read its counters. InitItem blocks on the static m_ExporterRequest until
 * NewItem sets it, then it can write an HTML report and send an email, and it derives the exit
 * code from the job's results. The session service is stopped on every path that leaves the try
 * block.
 */
using AirExplorer.Expressions;
using AirExplorer.Filter;
using AirExplorer.Lists;
using AirExplorer.Listeners;
using AirExplorer.Resolver;
using AirExplorer.Serialization;
using AirExplorer.Services;
using AirExplorer.Structs;
using CloudClient;
using CloudClient.CmdLine;
using CloudClient.Sync;
using Renci.Common;
using Renci.Consumers;
using Renci.Instances;
using Renci.Schemes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading;
using AirExplorer.Properties;

namespace Renci.Consumers
{
    class MapModelConsumer
    {
        public static string Description = "Starts a synchronization of two folders";
        public static string Name = "startsync";
        /// <summary>
        /// The job is shared with RegisterItem and NewItem, which run as callbacks and read its
        /// counters. It is replaced on every InitItem call that gets past argument resolution.
        /// </summary>
        private static QueueMethod filterRequest;
        /// <summary>
        /// NewItem signals this event and InitItem waits on it after starting the job. It is static
        /// and created once, so every call in the process shares it.
        /// </summary>
        private static ManualResetEvent m_ExporterRequest = new ManualResetEvent(false);

        /// <summary>
        /// By the code and the usage text: value and c are "Local" or an account name, ord and
        /// token2 are the source and destination paths, and init3 is the sync type. key4 is the
        /// /enablehash switch, setup5 the /filter= option and asset6 the /reportfile= option.
        /// wantdef7 requests the email report, init8 selects a compare-only mode when it is not
        /// None, isident9 enables FilterWhileComparing and isx10 enables SyncOnlyRoot.
        /// </summary>
        public static CmdError InitItem(string value, string ord, string c, string token2, string init3, string key4, string setup5, string asset6, bool wantdef7, LogCompareEvents init8, bool isident9, bool isx10)
        {
            var returnCode = CmdError.OK;
            if (!String.IsNullOrEmpty(ord) && !String.IsNullOrEmpty(value) && !String.IsNullOrEmpty(c) && !String.IsNullOrEmpty(token2) && !String.IsNullOrEmpty(init3))
            {
                // Only the exact, case-sensitive text "/enablehash" turns on hash comparison; any
                // other value in that position is ignored.
                bool enableHash = !String.IsNullOrEmpty(key4) && key4 == "/enablehash";

                // Sync type names are compared case-sensitively. This check runs before the
                // session service is started, so rejecting a bad type needs no cleanup.
                if (init3 != "Mirror" &&
                    init3 != "MirrorUpdate" &&
                    init3 != "Bidirectional" &&
                    init3 != "Update")
                {
                    CommandLineDispatcher.PushItem("Invalid synchronization type {0}, it must be Mirror, Bidirectional, MirrorUpdate or Update", init3);
                    return CmdError.ERROR;
                }

                PredicateCandidateProperty sessionService = PredicateCandidateProperty.PublishConfig();                
                sessionService.Start();

                try
                {
                    string errStr = null;
                    ExceptionDispatcherSerializer sourceCloudCode = null, destCloudCode = null;
                    DefinitionTokenizer sourceParser = null;
                    // Resolution stops at the first problem: the destination is examined only when
                    // the source produced no error, so errStr holds a single message.
                    if (value == "Local")
                    {
                        if (!Directory.Exists(ord))
                        {
                            errStr = "Folder not found " + ord;
                        }
                        else
                        {
                            // A local folder must already exist. It is wrapped directly instead of
                            // being looked up through an account.
                            sourceCloudCode = new InitializerAttributeService(ord);
                        }
                    }
                    else
                    {
                        sourceParser = CommandLineDispatcher.CountSpecification(value);
                        if (sourceParser != null)
                        {
                            sourceCloudCode = sourceParser.LoginAuthentication(ord);
                            if (sourceCloudCode == null)
                            {
                                errStr = "Folder not found " + ord;
                            }
                        }
                        else
                        {
                            errStr = "Saved hoster or account not found: " + value;
                        }
                    }

                    if (errStr == null)
                    {
                        if (c == "Local")
                        {
                            if (!Directory.Exists(token2))
                            {
                                errStr = "Folder not found " + token2;
                            }
                            else
                            {
                                destCloudCode = new InitializerAttributeService(token2);
                            }
                        }
                        else
                        {
                            DefinitionTokenizer destParser = CommandLineDispatcher.CountSpecification(c);
                            if (destParser == null)
                            {
                                errStr = "Saved hoster or account not found: " + c;
                            }
                            else
                            {
                                destCloudCode = destParser.LoginAuthentication(token2);
                                if (destCloudCode == null)
                                {
                                    errStr = "Folder not found " + token2;
                                }
                            }
                        }
                    }

                    // On a resolution error, the message is printed and the session is stopped.
                    // When a report file is requested, a report carrying the error is written
                    // before ERROR is returned.
                    if (errStr != null)
                    {
                        CommandLineDispatcher.PrepareItem(errStr);
                        sessionService.Stop();

                        if (!String.IsNullOrEmpty(asset6) && asset6.StartsWith("/reportfile="))
                        {
                            // 12 is the length of "/reportfile=", so "/reportfile=C:\Logs\r.html"
                            // leaves "C:\Logs\r.html".
                            asset6 = asset6.Substring(12);
                            ListClassStruct.ReflectItem(asset6, null, init3, setup5, value, c, ord, token2, errStr, errStr);
                        }
                        return CmdError.ERROR;
                    }
                    
                    // The job is built for exactly one source/destination pair, and init8 is
                    // passed in with it.
                    filterRequest = new QueueMethod(new List<KeyValuePair<ExceptionDispatcherSerializer, ExceptionDispatcherSerializer>>() { new KeyValuePair<ExceptionDispatcherSerializer, ExceptionDispatcherSerializer>(sourceCloudCode, destCloudCode) }, null, init8);

                    ValMethod testsBaseExpression = null;
                    if (init3 == "Mirror")
                    {
                        testsBaseExpression = new ResolverBaseExpression();
                    }
                    else if (init3 == "MirrorUpdate")
                    {
                        testsBaseExpression = new SetterMethod();
                    }
                    else if (init3 == "Bidirectional")
                    {
                        testsBaseExpression = new StatusMethod();
                    }
                    else if (init3 == "Update")
                    {
                        testsBaseExpression = new ProducerMethod();
                    }

                    if (testsBaseExpression == null)
                    {
                        CommandLineDispatcher.PrepareItem("Invalid synchronization configuration");
                        sessionService.Stop();

                        return CmdError.ERROR;
                    }

                    // m_WriterMethod carries the /enablehash choice into the selected sync
                    // strategy.
                    testsBaseExpression.m_WriterMethod = enableHash;

                    if (!String.IsNullOrEmpty(setup5) && setup5.StartsWith("/filter="))
                    {
                        // 8 is the length of "/filter=". Semicolons become line breaks before the
                        // surrounding quotes are stripped, so /filter="*.tmp;*.jpg;size>10MB"
                        // yields the lines *.tmp, *.jpg and size>10MB.
                        setup5 = setup5.Substring(8).Replace(";", Environment.NewLine);
                        if (setup5.StartsWith("\"") && setup5.EndsWith("\""))
                        {
                            setup5 = setup5.Substring(1);
                            setup5 = setup5.Substring(0, setup5.Length - 1);
                        }
                        List<string> filters = setup5.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        // The loop walks a copy so that size rules can be removed from filters
                        // during iteration. Each "size<N MB" or "size>N MB" entry, matched
                        // case-insensitively, becomes a size limit on the filter and is dropped
                        // from the name list. In the example, size>10MB goes through the > branch
                        // with 10 and MB, leaving *.tmp and *.jpg. A number too large for Int32
                        // makes Int32.Parse throw, and the outer catch turns that into ERROR.
                        foreach(string filter in new List<string>(filters))
                        {
                            Regex regExSize = new Regex(@"size\s*([<|>])\s*(\d+)\s*MB", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                            Match match = regExSize.Match(filter);
                            if (match.Success)
                            {
                                if (match.Groups[1].Value == "<")
                                {
                                    testsBaseExpression.Filter.StartMessage(Int32.Parse(match.Groups[2].Value));
                                    testsBaseExpression.Filter.OrderMessage(SizeUnits.MB);
                                    testsBaseExpression.Filter.ValidateMessage(true);
                                    filters.Remove(filter);
                                }
                                if (match.Groups[1].Value == ">")
                                {
                                    testsBaseExpression.Filter.ResetMessage(Int32.Parse(match.Groups[2].Value));
                                    testsBaseExpression.Filter.ChangeMessage(SizeUnits.MB);
                                    testsBaseExpression.Filter.AwakeMessage(true);
                                    filters.Remove(filter);
                                }
                            }
                        }
                        // The remaining name patterns are joined back with line breaks and passed
                        // to the filter as one text.
                        setup5 = String.Join(Environment.NewLine, filters);
                        // FilterWhileComparing is set only when a /filter= option is present,
                        // whereas SyncOnlyRoot below is applied whether or not there is a filter.
                        if (isident9)
                        {
                            testsBaseExpression.Filter.FilterWhileComparing = true;                            
                        }
                        testsBaseExpression.Filter.CreateMessage(setup5);                        
                    }

                    if (isx10)
                        testsBaseExpression.Filter.SyncOnlyRoot = true;

                    filterRequest.ForgotDecorator(testsBaseExpression, true);

                    // A true result from SortDecorator ends the command with ERROR before any
                    // handlers are attached or the wait begins.
                    if (filterRequest.SortDecorator())
                    {
                        sessionService.Stop();
                        return CmdError.ERROR;
                    }

                    if (filterRequest != null)
                    {
                        // The summary line shows the job's task count and a formatted size from
                        // PatchManager. In a compare-only mode (init8 not None), the command stops
                        // here with OK and no synchronization runs.
                        filterRequest.InterruptDecorator(null);
                        CommandLineDispatcher.PrepareItem("Sync tasks: " + filterRequest.ReflectManager() + " " + RuleListenerFilter.MoveTest().InterruptTest("SYNCTASKS") + ". " + FacadeIdentifier.FillIndexer(filterRequest.PatchManager()));
                        if (init8 != LogCompareEvents.None)
                        {
                            sessionService.Stop();
                            return CmdError.OK;
                        }
                    }

                    // Completion and progress handlers are attached before CancelDecorator is
                    // called. The thread then blocks, with no timeout, until NewItem signals
                    // m_ExporterRequest.
                    filterRequest.ComputeManager(new GlobalMethod(NewItem));
                    filterRequest.RunManager(new PublisherObserverSchema(RegisterItem));
                    filterRequest.CancelDecorator();

                    MapModelConsumer.m_ExporterRequest.WaitOne();
                    
                    // Save report file
                    if (!String.IsNullOrEmpty(asset6) && asset6.StartsWith("/reportfile="))
                    {
                        // The report is written from the finished job, after the wait; the same
                        // 12-character prefix is removed as on the error path.
                        asset6 = asset6.Substring(12);
                        ListClassStruct.CalcItem(asset6, filterRequest);
                    }

                    // The exit code comes from the job's results through
                    // ListClassStruct.UpdateItem and replaces the initial OK.
                    returnCode = ListClassStruct.UpdateItem(filterRequest.ConcatManager());

                    // Send email report file
                    if (wantdef7)
                    {
                        string resultHTMLBody;
                        // The email subject combines the source, the destination and the text for
                        // the exit code. The HTML body produced comes back through the out
                        // parameter and is printed.
                        FacadeIdentifier.SendEmail("Synchronization report " + value + " - " + c + " - " + CommandLineDispatcher.CancelSpecification(returnCode), filterRequest.QueryManager(), true, out resultHTMLBody);
                        CommandLineDispatcher.PrepareItem(resultHTMLBody);
                    }

                }
                catch
                {
                    // Any exception during resolution, filter parsing, the run, the report or the
                    // email stops the session and returns ERROR.
                    sessionService.Stop();
                    return CmdError.ERROR;
                }
                sessionService.Stop();
            }
            else
            {
                // If any of the five required arguments is missing, usage is printed and ERROR is
                // returned, unlike upload and transfer, which return OK here.
                CommandLineDispatcher.PrepareItem(Description);
                CommandLineDispatcher.PrepareItem(CommandLineDispatcher.m_InvocationRequest + " startsync {Local | sourceCloud} sourcePath {Local | destinationCloud} destinationPath {Mirror | Bidirectional | MirrorUpdate | Update} [/enablehash] [/compareonly|/compareonlydiff] [/syncrootonly] [/reportfile=<ReportFilePath>]");
                CommandLineDispatcher.PrepareItem("\tLocal | sourceCloud\tChoose Local Computer or Source " + CommandLineDispatcher._AuthenticationRequest);
                CommandLineDispatcher.PrepareItem("\tsourcePath\tPath to the source folder or file in the cloud");
                CommandLineDispatcher.PrepareItem("\tLocal | destinationCloud\tChoose Local Computer or Destination " + CommandLineDispatcher._AuthenticationRequest);
                CommandLineDispatcher.PrepareItem("\tdestinationPath\tTarget directory in the destination cloud");
                CommandLineDispatcher.PrepareItem("\tsyncType\t Synchronization type, can be: Mirror Bidirectional MirrorUpdate or Update.");
                CommandLineDispatcher.PrepareItem("\t/enablehash\t Enable hash comparison");
                CommandLineDispatcher.PrepareItem("\t/filter=\t Do not sync some files, for example /filter=\"*.tmp;*.jpg;size>10MB\" will exclude all the .tmp and .jpg files with a size larger than 10 MB");
                CommandLineDispatcher.PrepareItem("\t/donotreadfiltered\t Do not read and compare folders that are filtered");
                CommandLineDispatcher.PrepareItem("\t/compareonly\t Do not synchronize, only compare and show the comparison results");
                CommandLineDispatcher.PrepareItem("\t/compareonlydiff\t Do not synchronize, only compare and show the differences");
                CommandLineDispatcher.PrepareItem("\t/syncrootonly\t Synchronize only the root folder, do not synchronize the subfolders");
                CommandLineDispatcher.PrepareItem("\t/reportfile=<ReportFilePath>\tSave in a file an HTML synchronization report. It can include the macros {DATE} or {DATETIME} or {DATETIMESECONDS} to include the current date in the log file name");
                CommandLineDispatcher.PrepareItem("\tEXAMPLE: startsync Local \"C:\\MyLocalFolder\" MyBoxAccount \"MyBoxFolder\" Mirror /enablehash /reportfile=\"c:\\Logs\\MySavedSync_report_{DATE}.html\"");
                return CmdError.ERROR;
            }

            return returnCode;
        }

        /// <summary>
        /// Completion callback. It prints the localized success text when VerifyManager() is at
        /// least ReflectManager(), and the error text otherwise. For example, 5 against 5 prints
        /// success, while 4 against 5 prints the error text. Setting m_ExporterRequest afterwards
        /// releases the waiting InitItem.
        /// </summary>
        private static void NewItem(QueueMethod key)
        {
            if (key.VerifyManager() >= key.ReflectManager())
            {
                CommandLineDispatcher.PrepareItem(RuleListenerFilter.MoveTest().InterruptTest("SYNCENEDOK"));
            }
            else
            {
                CommandLineDispatcher.PrepareItem(RuleListenerFilter.MoveTest().InterruptTest("SYNCENEDERROR"));
            }

            m_ExporterRequest.Set();
        }

        /// <summary>
        /// Progress callback. It ignores its argument and reads the static job, printing
        /// VerifyManager()/ReflectManager(), the localized tasks text, and two formatted sizes
        /// separated by a slash.
        /// </summary>
        private static void RegisterItem(QueueUtilsInstance ident)
        {
            CommandLineDispatcher.PrepareItem(filterRequest.VerifyManager() + "/" + filterRequest.ReflectManager() + " " + RuleListenerFilter.MoveTest().InterruptTest("SYNCTASKS") + ". " + FacadeIdentifier.FillIndexer(filterRequest.SetManager()) + "/" + FacadeIdentifier.FillIndexer(filterRequest.PatchManager()));
        }
    }
}
