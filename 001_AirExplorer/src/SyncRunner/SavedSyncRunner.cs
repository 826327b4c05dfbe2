/*
 * Runs a stored folder synchronization from the command line. Run looks the entry up by name, and
 * Execute resolves its left and right sides to folders, either local directories or folders in
 * connected cloud accounts. Execute then builds a FolderSyncTask and compares. It either prints
 * the comparison and stops, or starts the sync and blocks on finishedEvent until the Finished
 * handler sets it. The job and the event are shared between Execute and both handlers; the
 * statistics become an exit code that can be emailed.
 */
using System;
using System.IO;
using System.Threading;
using AirExplorer.Core;
using AirExplorer.Resolver;
using AppConfiguration;
using CloudClient.Sync;
using CloudClient.CmdLine;
using SyncTasks;
using CloudClient.Model;
using CloudSync.ViewModels;
using FolderSync;
using Localization2;
using SyncModel;

namespace SyncRunner
{
	internal class SavedSyncRunner
	{
		static SavedSyncRunner()
		{
			Description = "Loads and runs a saved synchronization.";
			CommandName = "runsavedsync";
		}

		public static CmdError Run(string syncName, bool emailResult, LogCompareEvents compareOnly)
		{
			// An empty or null name prints usage help and counts as success rather than an error.
			if (string.IsNullOrEmpty(syncName))
			{
				CommandLineDispatcher.PrepareItem(Description);
				CommandLineDispatcher.PrepareItem(CommandLineDispatcher.m_InvocationRequest + " runsavedsync syncname [/compareonly|/compareonlydiff]");
				CommandLineDispatcher.PrepareItem("\tsyncname\tName of a synchronization task as saved in Air Explorer GUI");
				CommandLineDispatcher.PrepareItem("\t/compareonly\t Do not synchronize, only compare and show the comparison results");
				CommandLineDispatcher.PrepareItem("\t/compareonlydiff\t Do not synchronize, only compare and show the differences");
				return CmdError.OK;
			}
			SyncEntry savedSync = SyncTaskManager.Instance.FindByName(syncName);
			if (savedSync != null)
			{
				SavedSyncRunner runner = new SavedSyncRunner(savedSync);
				return runner.Execute(emailResult, compareOnly);
			}
			CommandLineDispatcher.PushItem("Saved syncrhonization {0} not found", new object[]{syncName});
			return CmdError.ERROR;
		}

		public SavedSyncRunner(SyncEntry savedSync)
		{
			// Starts unsignaled, so the wait after starting the job blocks until SyncJob_Finished
			// sets it.
			finishedEvent = new ManualResetEvent(false);
			this.savedSync = savedSync;
		}

		public CmdError Execute(bool emailResult, LogCompareEvents compareOnly)
		{
			AppSettings.GetInstance().IsBusy = true;
			// Holds the first resolution error; staying null means both sides were found.
			string text = null;
			IFileSystemItem fileSystemItem = null;
			IFileSystemItem fileSystemItem2 = null;
			// A provider equal to Local in any letter case means a directory on disk. Anything
			// else is connected by provider, account and alias, and the folder is then looked up
			// in that account.
			if (string.Equals(savedSync.LeftProvider, "Local", StringComparison.OrdinalIgnoreCase))
			{
				if (Directory.Exists(savedSync.LeftPath))
				{
					fileSystemItem = new LocalFolder(savedSync.LeftPath);
				}
				else
				{
					text = "Folder not found " + savedSync.LeftPath;
				}
			}
			else
			{
				AccountManager sourceAccount = Kernel.Instance.ConnectConfig(savedSync.LeftProvider, savedSync.LeftAccount, savedSync.LeftAlias);
				if (sourceAccount == null)
				{
					text = string.Concat(new string[]{"Saved hoster or account not found: ", savedSync.LeftProvider, " - ", savedSync.LeftAccount});
				}
				else
				{
					fileSystemItem = sourceAccount.GetFolder(savedSync.LeftPath);
					if (fileSystemItem == null)
					{
						text = "Folder not found " + savedSync.LeftPath;
					}
				}
			}
			// The right side is resolved only when the left one succeeded, so at most one error is
			// printed.
			if (text == null)
			{
				if (string.Equals(savedSync.RightProvider, "Local", StringComparison.OrdinalIgnoreCase))
				{
					if (Directory.Exists(savedSync.RightPath))
					{
						fileSystemItem2 = new LocalFolder(savedSync.RightPath);
					}
					else
					{
						text = "Folder not found " + savedSync.RightPath;
					}
				}
				else
				{
					AccountManager targetAccount = Kernel.Instance.ConnectConfig(savedSync.RightProvider, savedSync.RightAccount, savedSync.RightAlias);
					if (targetAccount == null)
					{
						text = string.Concat(new string[]{"Saved hoster or account not found: ", savedSync.RightProvider, " - ", savedSync.RightAccount});
					}
					else
					{
						fileSystemItem2 = targetAccount.GetFolder(savedSync.RightPath);
						if (fileSystemItem2 == null)
						{
							text = "Folder not found " + savedSync.RightPath;
						}
					}
				}
			}
			if (text != null)
			{
				CommandLineDispatcher.PrepareItem(text);
				return CmdError.ERROR;
			}
			syncJob = new FolderSyncTask(fileSystemItem, fileSystemItem2);
			syncJob.SetOptions(savedSync.Options, true);
			// A true result from the comparison is treated as failure and ends the command with
			// ERROR.
			if (syncJob.RunComparison())
			{
				return CmdError.ERROR;
			}
			if (syncJob != null)
			{
				syncJob.UpdateStatistics(null);
				CommandLineDispatcher.PrepareItem("Sync tasks: " + syncJob.GetPendingCount().ToString() + " " + Localizer.GetInstance().Translate("SYNCTASKS") + ". " + AppInfo.FormatSize(syncJob.GetPendingBytes()));
				// Compare only: the compared items and the summary are printed and the command returns without synchronizing.
				if (compareOnly != LogCompareEvents.No)
				{
					CloudSyncCli.ReportWriter.PrintComparison(syncJob, compareOnly);
					return CmdError.OK;
				}
			}
			// Handlers are attached before Start2, so they are in place when the job starts
			// reporting.
			syncJob.Finished += SyncJob_Finished;
			syncJob.ItemCompleted += SyncJob_ProgressChanged;
			syncJob.Start2();
			finishedEvent.WaitOne();
			AppSettings.GetInstance().IsBusy = false;
			// The exit code comes from the final statistics, not from the completed-versus-pending
			// test in SyncJob_Finished.
			CmdError result = CloudSyncCli.ReportWriter.ToExitCode(syncJob.GetStatistics());
			if (emailResult)
			{
				string message;
				// The subject combines the sync name with the text for the exit code; the message
				// returned by SendEmail is printed either way.
				AirExplorer.Listeners.FacadeIdentifier.SendEmail("Synchronization report " + savedSync.Name + " - " + CommandLineDispatcher.CancelSpecification(result), syncJob.CreateReport(), true, out message);
				CommandLineDispatcher.PrepareItem(message);
			}
			return result;
		}

		private void SyncJob_Finished(FolderSyncTask job)
		{
			// At least as many completed as pending items counts as success; for example, 8
			// completed of 10 pending prints the error text. The event is set in both cases.
			if (job.GetCompletedCount() >= job.GetPendingCount())
			{
				CommandLineDispatcher.PrepareItem(Localizer.GetInstance().Translate("SYNCENEDOK"));
			}
			else
			{
				CommandLineDispatcher.PrepareItem(Localizer.GetInstance().Translate("SYNCENEDERROR"));
			}
			finishedEvent.Set();
		}

		private void SyncJob_ProgressChanged(SyncItemViewModel job)
		{
			// Prints completed/pending, the translated task word, then transferred/pending sizes;
			// for example, 3/10, the task word, and the two formatted sizes.
			CommandLineDispatcher.PrepareItem(string.Concat(new object[]{syncJob.GetCompletedCount().ToString(), "/", syncJob.GetPendingCount(), " ", Localizer.GetInstance().Translate("SYNCTASKS"), ". ", AppInfo.FormatSize(syncJob.GetTransferredBytes()), "/", AppInfo.FormatSize(syncJob.GetPendingBytes())}));
		}

		public static string Description;

		public static string CommandName;

		private FolderSyncTask syncJob;

		private SyncEntry savedSync;

		private ManualResetEvent finishedEvent;
	}
}
