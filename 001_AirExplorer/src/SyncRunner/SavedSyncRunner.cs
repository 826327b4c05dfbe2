using System;
using System.IO;
using System.Threading;
using SyncEngine;
using SyncModel;
using SyncRegistry;
using LocalStorage;
using Support;
using Localization;
using Session;
using CloudClient.Model;
using Accounts;
using SyncEvents;
using CloudAccounts;

namespace SyncRunner
{
	internal class SavedSyncRunner
	{
		static SavedSyncRunner()
		{
			Description = "Loads and runs a saved synchronization.";
			CommandName = "runsavedsync";
		}

		public static void Run(string syncName)
		{
			// A null or empty name prints usage instead of running anything.
			if (string.IsNullOrEmpty(syncName))
			{
				Output.Console.WriteLine(Description);
				Output.Console.WriteLine(Output.Console.ExecutableName + " runsavedsync syncname");
				Output.Console.WriteLine("\tsyncname\tName of a synchronization task as saved in Air Explorer GUI");
				return;
			}
			SavedSync savedSync = Registry.GetInstance().FindByName(syncName);
			if (savedSync != null)
			{
				SavedSyncRunner runner = new SavedSyncRunner(savedSync);
				runner.Execute();
				return;
			}
			Output.Console.WriteLineFormat("Saved syncrhonization {0} not found", new object[]{syncName});
		}

		public SavedSyncRunner(SavedSync savedSync)
		{
			finishedEvent = new ManualResetEvent(false);
			this.savedSync = savedSync;
		}

		public void Execute()
		{
			// On every early return below, Begin is never matched by End; only a sync that reaches
			// the wait calls End.
			ActivityTracker.GetInstance().Begin();
			string text = null;
			IFileSystemItem fileSystemItem = null;
			IFileSystemItem fileSystemItem2 = null;
			// Provider "Local" means a plain directory path; any other value is looked up as a
			// cloud account by provider, account and key.
			if (savedSync.SourceProvider == "Local")
			{
				if (Directory.Exists(savedSync.SourcePath))
				{
					fileSystemItem = new ExplorerItem(savedSync.SourcePath, null);
				}
				else
				{
					text = "Folder not found " + savedSync.SourcePath;
				}
			}
			else
			{
				CloudAccount sourceAccount = AccountManager.GetInstance().FindAccount(savedSync.SourceProvider, savedSync.SourceAccount, savedSync.SourceAccountKey);
				if (sourceAccount == null)
				{
					text = string.Concat(new string[]{"Saved hoster or account not found: ", savedSync.SourceProvider, " - ", savedSync.SourceAccount});
				}
				else
				{
					fileSystemItem = sourceAccount.GetFolder(savedSync.SourcePath);
					if (fileSystemItem == null)
					{
						text = "Folder not found " + savedSync.SourcePath;
					}
				}
			}
			// Target resolution runs only when the source resolved, so just the first error is
			// reported.
			if (text == null)
			{
				if (savedSync.TargetProvider == "Local")
				{
					if (Directory.Exists(savedSync.TargetPath))
					{
						fileSystemItem2 = new ExplorerItem(savedSync.TargetPath, null);
					}
					else
					{
						text = "Folder not found " + savedSync.TargetPath;
					}
				}
				else
				{
					CloudAccount targetAccount = AccountManager.GetInstance().FindAccount(savedSync.TargetProvider, savedSync.TargetAccount, savedSync.TargetAccountKey);
					if (targetAccount == null)
					{
						text = string.Concat(new string[]{"Saved hoster or account not found: ", savedSync.TargetProvider, " - ", savedSync.TargetAccount});
					}
					else
					{
						fileSystemItem2 = targetAccount.GetFolder(savedSync.TargetPath);
						if (fileSystemItem2 == null)
						{
							text = "Folder not found " + savedSync.TargetPath;
						}
					}
				}
			}
			if (text != null)
			{
				Output.Console.WriteLine(text);
				return;
			}
			syncJob = new SyncJob(fileSystemItem, fileSystemItem2);
			syncJob.ApplySettings(savedSync.SyncSettings, true);
			// An aborted job returns before Start, so finishedEvent is never awaited.
			if (syncJob.IsAborted())
			{
				return;
			}
			if (syncJob != null)
			{
				// Compare fills the task list and byte totals that the summary line and progress
				// output read.
				syncJob.Compare(null);
				Output.Console.WriteLine("Sync tasks: " + syncJob.GetTaskCount().ToString() + " " + LocalizationHost.GetInstance().Translate("SYNCTASKS") + ". " + AppInfo.FormatSize(syncJob.GetTotalBytes()));
			}
			// Handlers are attached before Start so no Finished or ProgressChanged raised early is
			// missed.
			syncJob.Finished += SyncJob_Finished;
			syncJob.ProgressChanged += SyncJob_ProgressChanged;
			syncJob.Start();
			// Blocks the calling thread until SyncJob_Finished sets the event; if Finished never
			// fires this never returns.
			finishedEvent.WaitOne();
			ActivityTracker.GetInstance().End();
		}

		private void SyncJob_Finished(SyncJob job)
		{
			// Fewer completed than counted tasks is reported as an error ending.
			if (job.GetCompletedCount() >= job.GetTaskCount())
			{
				Output.Console.WriteLine(LocalizationHost.GetInstance().Translate("SYNCENEDOK"));
			}
			else
			{
				Output.Console.WriteLine(LocalizationHost.GetInstance().Translate("SYNCENEDERROR"));
			}
			// Set last, so the result line is printed before Execute continues.
			finishedEvent.Set();
		}

		private void SyncJob_ProgressChanged(SyncJob job)
		{
			// Reads the syncJob field rather than the job argument; both refer to the one job this
			// runner starts.
			Output.Console.WriteLine(string.Concat(new object[]{syncJob.GetCompletedCount().ToString(), "/", syncJob.GetTaskCount(), " ", LocalizationHost.GetInstance().Translate("SYNCTASKS"), ". ", AppInfo.FormatSize(syncJob.GetTransferredBytes()), "/", AppInfo.FormatSize(syncJob.GetTotalBytes())}));
		}

		public static string Description;

		public static string CommandName;

		private SyncJob syncJob;

		private SavedSync savedSync;

		private ManualResetEvent finishedEvent;
	}
}
