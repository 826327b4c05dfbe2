using System;
using System.IO;
using System.Threading;

namespace CloudSyncCli
{
    /// <summary>
    /// Static entry point for the "startsync" console command; one sync runs per process, since the
    /// session and the completion event are shared statics.
    /// </summary>
    internal class SyncCommand
    {
        private static ManualResetEvent finishedEvent;
        private static SyncSession session;

        public static string Description;

        public static string CommandName;

        static SyncCommand()
        {
            Description = "Starts a synchronization of two folders";
            CommandName = "startsync";
            // Created unsignalled and never reset, so WaitOne blocks only on the first run; a
            // second StartSync in the same process would return before its sync finishes.
            finishedEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Returns Error on bad arguments, unknown accounts or missing folders; if any of the five
        /// required arguments is null or empty, it prints usage and returns Success.
        /// </summary>
        public static ExitCode StartSync(string sourceAccount, string sourcePath, string targetAccount, string targetPath, string syncType, string hashOption, string filterOption, string reportOption)
        {
            ExitCode result = ExitCode.Success;
            if (!string.IsNullOrEmpty(sourcePath) && !string.IsNullOrEmpty(sourceAccount) && !string.IsNullOrEmpty(targetAccount) && !string.IsNullOrEmpty(targetPath) && !string.IsNullOrEmpty(syncType))
            {
                // Only the exact, case-sensitive token "/enablehash" turns hashing on; any other
                // value leaves it off.
                bool enableHash = !string.IsNullOrEmpty(hashOption) && hashOption == "/enablehash";
                // Checked before AppHost is initialized, so this early return has nothing to
                // close.
                if (syncType != "Mirror" && syncType != "MirrorUpdate" && syncType != "Bidirectional" && syncType != "Update")
                {
                    ApplicationContext.WriteConsole("Invalid synchronization type {0}, it must be Mirror, Bidirectional, MirrorUpdate or Update", new object[]
                    {
                        syncType
                    });
                    return ExitCode.Error;
                }
                AppHost.GetInstance().Initialize();
                string error = null;
                CloudClient.Model.IFileSystemItem ftSource = null;
                CloudClient.Model.IFileSystemItem fsTarget = null;
                // "Local" is matched case-sensitively, so "local" (as in the usage example) is
                // looked up as a saved account name instead.
                if (sourceAccount == "Local")
                {
                    if (Directory.Exists(sourcePath))
                    {
                        ftSource = new LocalFolder(sourcePath, null);
                    }
                    else
                    {
                        error = "Folder not found " + sourcePath;
                    }
                }
                else
                {
                    CloudAccount saccount = ApplicationContext.FindAccount(sourceAccount);
                    if (saccount == null)
                    {
                        error = "Saved hoster or account not found: " + sourceAccount;
                    }
                    else
                    {
                        ftSource = saccount.GetItemByPath(sourcePath);
                        if (ftSource == null)
                        {
                            error = "Folder not found " + sourcePath;
                        }
                    }
                }
                // The target is resolved only if the source resolved, so just the first error is
                // reported.
                if (error == null)
                {
                    if (targetAccount == "Local")
                    {
                        if (Directory.Exists(targetPath))
                        {
                            fsTarget = new LocalFolder(targetPath, null);
                        }
                        else
                        {
                            error = "Folder not found " + targetPath;
                        }
                    }
                    else
                    {
                        CloudAccount account = ApplicationContext.FindAccount(targetAccount);
                        if (account == null)
                        {
                            error = "Saved hoster or account not found: " + targetAccount;
                        }
                        else
                        {
                            fsTarget = account.GetItemByPath(targetPath);
                            if (fsTarget == null)
                            {
                                error = "Folder not found " + targetPath;
                            }
                        }
                    }
                }
                // AppHost was initialized above, so every exit from here on must close it.
                if (error != null)
                {
                    ApplicationContext.WriteConsole(error, false);
                    AppHost.GetInstance().Close(false);
                    return ExitCode.Error;
                }
                session = new SyncSession(ftSource, fsTarget, null);
                CompareOptions synchronizationMethod = null;
                string text = syncType;
                if (text != "Mirror")
                {
                    if (text != "MirrorUpdate")
                    {
                        if (text != "Bidirectional")
                        {
                            if (text == "Update")
                            {
                                synchronizationMethod = new UpdateOnlyStrategy();
                            }
                        }
                        else
                        {
                            synchronizationMethod = new BidirectionalStrategy();
                        }
                    }
                    else
                    {
                        synchronizationMethod = new MirrorUpdateStrategy();
                    }
                }
                else
                {
                    synchronizationMethod = new MirrorStrategy();
                }
                // Unreachable while the type check above lists the same four names; it guards
                // against the two lists drifting apart.
                if (synchronizationMethod == null)
                {
                    ApplicationContext.WriteConsole("Invalid synchronization configuration", false);
                    AppHost.GetInstance().Close(false);
                    return ExitCode.Error;
                }
                synchronizationMethod.UseHash = enableHash;
                if (!string.IsNullOrEmpty(filterOption) && filterOption.StartsWith("/filter="))
                {
                    // Drops the 8-character "/filter=" prefix and turns each ';' into a line
                    // break, so "/filter=*.tmp;*.jpg" becomes "*.tmp" and "*.jpg" on separate
                    // lines.
                    filterOption = filterOption.Substring(8).Replace(";", Environment.NewLine);
                    // Strips one pair of surrounding quotes, e.g. "\"*.tmp\"" becomes "*.tmp". A
                    // lone "\"" starts and ends with a quote, and trimming it would throw.
                    if (filterOption.StartsWith("\"") && filterOption.EndsWith("\""))
                    {
                        filterOption = filterOption.Substring(1);
                        filterOption = filterOption.Substring(0, filterOption.Length - 1);
                    }
                    synchronizationMethod.ExcludeFilter = filterOption;
                }
                session.SetStrategy(synchronizationMethod, true);
                if (session.HasFailed())
                {
                    AppHost.GetInstance().Close(false);
                    return ExitCode.Error;
                }
                // Analysis runs before the handlers are attached, so no progress lines are printed
                // during analysis.
                if (session != null)
                {
                    session.Analyze(null);
                    ApplicationContext.WriteConsole("Sync tasks: " + session.GetTaskCount().ToString() + " " + Localizer.GetInstance().GetString("SYNCTASKS") + ". " + PathHelper.FormatSize(session.GetTotalSize()), false);
                }
                // Handlers are attached before Start so an early Finished event still signals the
                // wait below.
                session.Finished += new SyncSessionHandler(OnSyncFinished);
                session.ProgressChanged += new SyncSessionHandler(OnSyncProgress);
                session.Start();
                // Blocks this thread until OnSyncFinished sets the event; if Finished never fires,
                // the command hangs.
                finishedEvent.WaitOne();
                if (!string.IsNullOrEmpty(reportOption) && reportOption.StartsWith("/reportfile="))
                {
                    // Drops the 12-character "/reportfile=" prefix; any surrounding quotes are
                    // left in the path.
                    reportOption = reportOption.Substring(12);
                    ReportWriter.SaveReport(reportOption, session);
                }
                result = ReportWriter.ToExitCode(session.GetResult());
                AppHost.GetInstance().Close(false);
            }
            else
            {
                ApplicationContext.WriteConsole(Description, false);
                ApplicationContext.WriteConsole(ApplicationContext.ExecutableName + " startsync {Local | sourceCloud} sourcePath {Local | destinationCloud} destinationPath {Mirror | Bidirectional | MirrorUpdate | Update} [/enablehash] [/reportfile=<ReportFilePath>]", false);
                ApplicationContext.WriteConsole("\tLocal | sourceCloud\tChoose Local Computer or Source " + ApplicationContext.AccountDescription, false);
                ApplicationContext.WriteConsole("\tsourcePath\tPath to the source folder or file in the cloud", false);
                ApplicationContext.WriteConsole("\tLocal | destinationCloud\tChoose Local Computer or Destination " + ApplicationContext.AccountDescription, false);
                ApplicationContext.WriteConsole("\tdestinationPath\tTarget directory in the destination cloud", false);
                ApplicationContext.WriteConsole("\tsyncType\t Synchronization type, can be: Mirror Bidirectional MirrorUpdate or Update.", false);
                ApplicationContext.WriteConsole("\t/enablehash\t Enable hash comparison", false);
                ApplicationContext.WriteConsole("\t/filter=\t Do not sync some files, for example /filter=*.tmp;*.jpg will exclued .tmp and .jpg files", false);
                ApplicationContext.WriteConsole("\t/reportfile=<ReportFilePath>\tSave in a file an HTML synchronization report. It can include the macros {DATE} or {DATETIME} to include the current date in the log file name", false);
                ApplicationContext.WriteConsole("\tEXAMPLE: startsync local \"C:\\MyLocalFolder\" MyBoxAccount \"MyBoxFolder\" Mirror /enablehash /reportfile=\"c:\\Logs\\MySavedSync_report_{DATE}.html\"", false);
            }
            return result;
        }

        /// <summary>
        /// Reports success only if every counted task completed; it must always set the event, or
        /// StartSync stays blocked.
        /// </summary>
        private static void OnSyncFinished(SyncSession finishedSession)
        {
            if (finishedSession.GetCompletedTaskCount() >= finishedSession.GetTaskCount())
            {
                ApplicationContext.WriteConsole(Localizer.GetInstance().GetString("SYNCENEDOK"), false);
            }
            else
            {
                ApplicationContext.WriteConsole(Localizer.GetInstance().GetString("SYNCENEDERROR"), false);
            }
            finishedEvent.Set();
        }

        /// <summary>
        /// Reads the static session rather than the argument; both refer to the same session while
        /// only one sync runs.
        /// </summary>
        private static void OnSyncProgress(SyncSession progressSession)
        {
            ApplicationContext.WriteConsole(session.GetCompletedTaskCount().ToString() + "/" + session.GetTaskCount() + " " + Localizer.GetInstance().GetString("SYNCTASKS") + ". " + PathHelper.FormatSize(session.GetProcessedSize()) + "/" + PathHelper.FormatSize(session.GetTotalSize()), false);
        }
    }
}
