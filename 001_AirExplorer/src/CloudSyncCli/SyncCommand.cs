/*
 * Runs the "startsync" command-line command, which synchronizes two folders. It validates the
 * arguments and resolves source and target, each either a local directory or a path under a saved
 * account. It builds the sync configuration for the chosen type, runs a comparison, prints a
 * summary, and may stop there in compare-only mode. Otherwise it starts the sync and blocks on the
 * static finishedEvent until OnSyncFinished sets it, then saves the report, computes the exit code
 * and optionally sends an email. The static session field is shared with the progress and finish
 * handlers, and the Kernel is stopped on every return after it is started.
 */
using System;
using System.IO;
using System.Threading;
using AirExplorer.Core;
using AirExplorer.Resolver;
using AirExplorer.Synchronization;
using FolderSync;
using CloudClient.CmdLine;
using CloudClient.Sync;
using Localization2;

namespace CloudSyncCli
{
    internal class SyncCommand
    {
        /// <summary>
        /// Created unsignaled. OnSyncFinished sets it, and StartSync waits on it after Start2, so
        /// the command returns only once the run has finished.
        /// </summary>
        private static ManualResetEvent finishedEvent;
        /// <summary>
        /// Kept static so that OnSyncProgress, which ignores its own argument, can read the live
        /// counters. StartSync assigns it before either handler is attached.
        /// </summary>
        private static FolderSyncTask session;

        public static string Description;

        public static string CommandName;

        static SyncCommand()
        {
            Description = "Starts a synchronization of two folders";
            CommandName = "startsync";
            finishedEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Returns CmdError.OK after a completed compare-only run, and also when arguments are
        /// missing and only the usage text is printed. It returns CmdError.ERROR for an invalid
        /// type, an unresolved folder or a failed comparison. After a real run it returns the code
        /// that ReportWriter derives from the session statistics.
        /// </summary>
        public static CmdError StartSync(string sourceAccount, string sourcePath, string targetAccount, string targetPath, string syncType, string hashOption, string filterOption, string reportOption, bool emailResult, LogCompareEvents compareOnly, bool doNotReadFiltered, bool syncRootOnly)
        {
            CmdError result = CmdError.OK;
            // All five positional values must be non-empty. If any one is missing, the else branch
            // prints usage and leaves result at OK.
            if (!string.IsNullOrEmpty(sourcePath) && !string.IsNullOrEmpty(sourceAccount) && !string.IsNullOrEmpty(targetAccount) && !string.IsNullOrEmpty(targetPath) && !string.IsNullOrEmpty(syncType))
            {
                // Hashing is enabled only for the exact, case-sensitive text "/enablehash".
                bool enableHash = !string.IsNullOrEmpty(hashOption) && hashOption == "/enablehash";
                // This check is case-sensitive and runs before Kernel.Instance.Start, so this
                // early return needs no Stop call.
                if (syncType != "Mirror" && syncType != "MirrorUpdate" && syncType != "Bidirectional" && syncType != "Update")
                {
                    CommandLineDispatcher.PushItem("Invalid synchronization type {0}, it must be Mirror, Bidirectional, MirrorUpdate or Update", new object[]
                    {
                        syncType
                    });
                    return CmdError.ERROR;
                }
                Kernel.Instance.Start();
                string error = null;
                CloudClient.Model.IFileSystemItem ftSource = null;
                CloudClient.Model.IFileSystemItem fsTarget = null;
                // "Local" in any letter case selects a LocalFolder, which needs Directory.Exists
                // to pass. Any other name is looked up as a saved account, and a null result from
                // PushAuthentication is reported as a missing folder.
                if (string.Equals(sourceAccount, "Local", StringComparison.OrdinalIgnoreCase))
                {
                    if (Directory.Exists(sourcePath))
                    {
                        ftSource = new LocalFolder(sourcePath);
                    }
                    else
                    {
                        error = "Folder not found " + sourcePath;
                    }
                }
                else
                {
                    AccountManager saccount = CommandLineDispatcher.CountSpecification(sourceAccount);
                    if (saccount == null)
                    {
                        error = "Saved hoster or account not found: " + sourceAccount;
                    }
                    else
                    {
                        ftSource = saccount.PushAuthentication(sourcePath);
                        if (ftSource == null)
                        {
                            error = "Folder not found " + sourcePath;
                        }
                    }
                }
                // The target is resolved only when the source succeeded, so error holds the first
                // failure.
                if (error == null)
                {
                    if (string.Equals(targetAccount, "Local", StringComparison.OrdinalIgnoreCase))
                    {
                        if (Directory.Exists(targetPath))
                        {
                            fsTarget = new LocalFolder(targetPath);
                        }
                        else
                        {
                            error = "Folder not found " + targetPath;
                        }
                    }
                    else
                    {
                        AccountManager account = CommandLineDispatcher.CountSpecification(targetAccount);
                        if (account == null)
                        {
                            error = "Saved hoster or account not found: " + targetAccount;
                        }
                        else
                        {
                            fsTarget = account.PushAuthentication(targetPath);
                            if (fsTarget == null)
                            {
                                error = "Folder not found " + targetPath;
                            }
                        }
                    }
                }
                if (error != null)
                {
                    CommandLineDispatcher.PrepareItem(error, false);
                    Kernel.Instance.Stop(false);
                    return CmdError.ERROR;
                }
                session = new FolderSyncTask(ftSource, fsTarget, null);
                SyncSettings.SyncConfig synchronizationMethod = null;
                string text = syncType;
                // Mirror maps to DefaultSyncOptions, and MirrorUpdate, Bidirectional and Update
                // each map to their own config class.
                if (text != "Mirror")
                {
                    if (text != "MirrorUpdate")
                    {
                        if (text != "Bidirectional")
                        {
                            if (text == "Update")
                            {
                                synchronizationMethod = new UpdateSyncConfig();
                            }
                        }
                        else
                        {
                            synchronizationMethod = new BidirectionalSyncConfig();
                        }
                    }
                    else
                    {
                        synchronizationMethod = new MirrorUpdateSyncConfig();
                    }
                }
                else
                {
                    synchronizationMethod = new DefaultSyncOptions();
                }
                if (synchronizationMethod == null)
                {
                    CommandLineDispatcher.PrepareItem("Invalid synchronization configuration", false);
                    Kernel.Instance.Stop(false);
                    return CmdError.ERROR;
                }
                synchronizationMethod.CompareHash = enableHash;
                if (!string.IsNullOrEmpty(filterOption) && filterOption.StartsWith("/filter="))
                {
                    // Substring(8) drops "/filter=" and semicolons become line breaks. For
                    // example, /filter="*.tmp;*.jpg" becomes "*.tmp" and "*.jpg" on separate lines
                    // once the quotes below are removed.
                    filterOption = filterOption.Substring(8).Replace(";", Environment.NewLine);
                    // Quotes are stripped only when both the first and last characters are quotes.
                    // A single leading or trailing quote is kept.
                    if (filterOption.StartsWith("\"") && filterOption.EndsWith("\""))
                    {
                        filterOption = filterOption.Substring(1);
                        filterOption = filterOption.Substring(0, filterOption.Length - 1);
                    }
                    synchronizationMethod.Filter = filterOption;
                    // /donotreadfiltered only takes effect together with a /filter argument.
                    synchronizationMethod.FilterWhileComparing = doNotReadFiltered;
                }
                synchronizationMethod.SyncOnlyRoot = syncRootOnly;
                session.SetOptions(synchronizationMethod, true);
                // A true result from RunComparison is treated as failure, so the kernel is stopped
                // and nothing is synchronized.
                if (session.RunComparison())
                {
                    Kernel.Instance.Stop(false);
                    return CmdError.ERROR;
                }
                if (session != null)
                {
                    // Statistics are refreshed before the pending count and byte total are read
                    // for the summary line.
                    session.UpdateStatistics(null);
                    CommandLineDispatcher.PrepareItem("Sync tasks: " + session.GetPendingCount().ToString() + " " + Localizer.GetInstance().Translate("SYNCTASKS") + ". " + AppInfo.FormatSize(session.GetPendingBytes()), false);
                    // Compare only: the compared items and the summary are printed and the command returns without synchronizing.
                    if (compareOnly != LogCompareEvents.No)
                    {
                        ReportWriter.PrintComparison(session, compareOnly);
                        Kernel.Instance.Stop(false);
                        return CmdError.OK;
                    }
                }
                // The handlers are attached after the comparison and before Start2, so only the
                // run itself produces progress lines and the finish signal.
                session.Finished += new FinishedHandler(OnSyncFinished);
                session.ItemCompleted += new ItemCompletedHandler(OnSyncProgress);
                session.Start2();
                finishedEvent.WaitOne();
                // The report is written only after WaitOne returns, so it reflects the finished
                // run. The "/reportfile=" prefix match is case-sensitive.
                if (!string.IsNullOrEmpty(reportOption) && reportOption.StartsWith("/reportfile="))
                {
                    // Drops the 12-character "/reportfile=" prefix and any surrounding quotes.
                    reportOption = reportOption.Substring(12).Trim('"');
                    ReportWriter.SaveReport(reportOption, session);
                }
                // The exit code comes from the final statistics and is also used, through
                // CancelSpecification, in the email subject.
                result = ReportWriter.ToExitCode(session.GetStatistics());
                if (emailResult)
                {
                    string message;
                    // The subject takes the form "Synchronization report <source> - <target> -
                    // <result text>", and the message returned through the out parameter is
                    // printed afterwards.
                    AirExplorer.Listeners.FacadeIdentifier.SendEmail("Synchronization report " + sourceAccount + " - " + targetAccount + " - " + CommandLineDispatcher.CancelSpecification(result), session.CreateReport(), true, out message);
                    CommandLineDispatcher.PrepareItem(message, false);
                }
                Kernel.Instance.Stop(false);
            }
            else
            {
                CommandLineDispatcher.PrepareItem(Description, false);
                CommandLineDispatcher.PrepareItem(CommandLineDispatcher.m_InvocationRequest + " startsync {Local | sourceCloud} sourcePath {Local | destinationCloud} destinationPath {Mirror | Bidirectional | MirrorUpdate | Update} [/enablehash] [/compareonly|/compareonlydiff] [/syncrootonly] [/reportfile=<ReportFilePath>]", false);
                CommandLineDispatcher.PrepareItem("\tLocal | sourceCloud\tChoose Local Computer or Source " + CommandLineDispatcher._AuthenticationRequest, false);
                CommandLineDispatcher.PrepareItem("\tsourcePath\tPath to the source folder or file in the cloud", false);
                CommandLineDispatcher.PrepareItem("\tLocal | destinationCloud\tChoose Local Computer or Destination " + CommandLineDispatcher._AuthenticationRequest, false);
                CommandLineDispatcher.PrepareItem("\tdestinationPath\tTarget directory in the destination cloud", false);
                CommandLineDispatcher.PrepareItem("\tsyncType\t Synchronization type, can be: Mirror Bidirectional MirrorUpdate or Update.", false);
                CommandLineDispatcher.PrepareItem("\t/enablehash\t Enable hash comparison", false);
                CommandLineDispatcher.PrepareItem("\t/compareonly\t Do not synchronize, only compare and show the comparison results", false);
                CommandLineDispatcher.PrepareItem("\t/compareonlydiff\t Do not synchronize, only compare and show the differences", false);
                CommandLineDispatcher.PrepareItem("\t/filter=\t Do not sync some files, for example /filter=*.tmp;*.jpg will exclued .tmp and .jpg files", false);
                CommandLineDispatcher.PrepareItem("\t/donotreadfiltered\t Do not read and compare folders that are filtered", false);
                CommandLineDispatcher.PrepareItem("\t/syncrootonly\t Synchronize only the root folder, do not synchronize the subfolders", false);
                CommandLineDispatcher.PrepareItem("\t/reportfile=<ReportFilePath>\tSave in a file an HTML synchronization report. It can include the macros {DATE} or {DATETIME} to include the current date in the log file name", false);
                CommandLineDispatcher.PrepareItem("\tEXAMPLE: startsync local \"C:\\MyLocalFolder\" MyBoxAccount \"MyBoxFolder\" Mirror /enablehash /reportfile=\"c:\\Logs\\MySavedSync_report_{DATE}.html\"", false);
            }
            return result;
        }

        /// <summary>
        /// A run counts as successful when the completed count is at least the pending count. The
        /// event is set last, so the outcome line is printed before StartSync resumes.
        /// </summary>
        private static void OnSyncFinished(FolderSyncTask finishedSession)
        {
            if (finishedSession.GetCompletedCount() >= finishedSession.GetPendingCount())
            {
                CommandLineDispatcher.PrepareItem(Localizer.GetInstance().Translate("SYNCENEDOK"), false);
            }
            else
            {
                CommandLineDispatcher.PrepareItem(Localizer.GetInstance().Translate("SYNCENEDERROR"), false);
            }
            finishedEvent.Set();
        }

        /// <summary>
        /// Prints a line such as "completed/pending &lt;tasks&gt;. transferred/pending", with both
        /// byte values formatted by AppInfo.FormatSize, and reads everything from the static
        /// session.
        /// </summary>
        private static void OnSyncProgress(CloudSync.ViewModels.SyncItemViewModel progressSession)
        {
            CommandLineDispatcher.PrepareItem(session.GetCompletedCount().ToString() + "/" + session.GetPendingCount() + " " + Localizer.GetInstance().Translate("SYNCTASKS") + ". " + AppInfo.FormatSize(session.GetTransferredBytes()) + "/" + AppInfo.FormatSize(session.GetPendingBytes()), false);
        }
    }
}
