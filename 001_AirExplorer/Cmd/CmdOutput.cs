using System;
using System.IO;
using AirExplorer.Core;
using CloudClient.CmdLine;

// What the command handlers call that writes to the dispatcher's output (AirExplorer/Resolver/CommandLineDispatcher),
// which only this program holds; taken out of CmdSession.cs, which the program's cloud pane shares.
internal static class CommandOutput
{
    /// <summary>The account's manager, logged in; null when no plug-in holds its provider or the login fails.</summary>
    public static AccountManager ConnectConfig(this Kernel kernel, string provider, string name, string displayName)
    {
        AccountManager manager = kernel.GetManager(provider, name);
        try
        {
            return manager != null && manager.Connect() ? manager : null;
        }
        catch (Exception e)
        {
            AirExplorer.Resolver.CommandLineDispatcher.PrepareItem(e.Message);
            return null;
        }
    }
}

namespace CloudSyncCli
{
    /// <summary>
    /// What "startsync" (CloudSyncCli/SyncCommand) calls to write its report and its result, on the sync task's own
    /// report (FolderSyncTask.CreateReport) and statistics: an error when an item failed.
    /// </summary>
    internal static class ReportWriter
    {
        /// <summary>Writes the report; the path's macros {DATE}, {DATETIME} and {DATETIMESECONDS} expand as /logfile's do.</summary>
        public static void SaveReport(string path, FolderSync.FolderSyncTask session)
        {
            File.WriteAllText(AirExplorer.Resolver.CommandLineDispatcher.ExpandDateMacros(path), session.CreateReport());
        }

        /// <summary>
        /// What /compareonly and /compareonlydiff print from the comparison: one line per compared item (for
        /// /compareonlydiff only those that differ), its path and the action the comparison chose.
        /// </summary>
        public static void PrintComparison(FolderSync.FolderSyncTask session, CloudClient.Sync.LogCompareEvents compare)
        {
            foreach (CloudSync.ViewModels.SyncItemViewModel item in session.Items.Values)
            {
                if (compare == CloudClient.Sync.LogCompareEvents.ShowAll || !item.Equal)
                {
                    AirExplorer.Resolver.CommandLineDispatcher.PrepareItem(item.GetRelativePath() + "\t" + item.GetSyncActionName(), false);
                }
            }
        }

        public static CmdError ToExitCode(FolderSync.SyncStatistics statistics)
        {
            return statistics.FailedFiles + statistics.FailedFolders > 0 ? CmdError.ERROR : CmdError.OK;
        }
    }
}
