/*
 * Runs the app's background task engine as a process-wide singleton. Start loads the saved task
 * list on a thread-pool thread and starts a dedicated "Kernel" thread whose loop starts queued or
 * retryable tasks while capping simultaneous downloads and uploads. The loop does nothing until
 * loading finishes. Stop only sets a flag, and the loop then saves tasks, accounts and settings on
 * its own thread. Account managers are created lazily, one per account, through the plugin
 * manager's providers, and are cached in a list.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Net;
using global::System.Threading;
using global::AppConfiguration;
using global::CloudClient;
using global::CloudClient.Model;

namespace AirExplorer.Core
{
	internal class Kernel
	{
		/// <summary>
		/// Created once by the static constructor and exposed through Instance.
		/// </summary>
		private static Kernel instance;

		/// <summary>
		/// Cache of managers built by GetOrCreateManager; it is only ever added to.
		/// </summary>
		private List<AccountManager> managers;

		private Thread kernelThread;

		/// <summary>
		/// Set by Stop and polled by Run; the loop sees it after at most one sleep.
		/// </summary>
		private bool stopRequested;

		private PluginManager plugins;

		/// <summary>
		/// Saved in Stop and passed to Tasks.Save when the loop ends, so it decides whether the
		/// task list is kept on shutdown.
		/// </summary>
		private bool keepTasks;

		/// <summary>
		/// True until LoadTasks returns; while it is set, Run only sleeps.
		/// </summary>
		private bool loading;

		private TaskList tasks;

		public static Kernel Instance
		{
			get
			{
				return instance;
			}
		}

		public TaskList Tasks
		{
			get
			{
				return tasks;
			}
			private set
			{
				tasks = value;
			}
		}

		internal PluginManager Plugins
		{
			get
			{
				return plugins;
			}
		}

		static Kernel()
		{
			instance = new Kernel();
		}

		public Kernel()
		{
			loading = true;
			keepTasks = true;
			managers = new List<AccountManager>();
			Tasks = new TaskList();
			plugins = new PluginManager();
			// Any exception from raising the connection limit is ignored.
			try
			{
				ServicePointManager.DefaultConnectionLimit = 300;
			}
			catch
			{
			}
		}

		public void Start()
		{
			ThreadPool.QueueUserWorkItem(LoadTasks);
			kernelThread = new Thread(Run);
			kernelThread.Name = "Kernel";
			kernelThread.Start();
		}

		public void Stop(bool keepTasks)
		{
			// The scheduler is stopped at once, but the kernel thread only stops at its next check
			// of stopRequested.
			Scheduler.Instance.Stop();
			this.keepTasks = keepTasks;
			stopRequested = true;
		}

		/// <summary>
		/// Counts every transfer in the list, whatever the manager argument; a CloudTransferTask
		/// counts as both a download and an upload.
		/// </summary>
		private int CountDownloadingTasks(AccountManager manager)
		{
			lock (Tasks.GetList())
			{
				return Tasks.GetList().Count(task => (task is DownloadTask || task is CloudTransferTask) && (task.State == TaskState.GettingLink || task.State == TaskState.Running));
			}
		}

		private int CountUploadingTasks(AccountManager manager)
		{
			lock (Tasks.GetList())
			{
				return Tasks.GetList().Count(task => (task is UploadTask || task is CloudTransferTask) && (task.State == TaskState.GettingLink || task.State == TaskState.Running));
			}
		}

		/// <summary>
		/// Each pass starts at most one task, the first match in list order, then refreshes the
		/// list.
		/// </summary>
		public void Run()
		{
			ThreadSetup.Initialize();
			Thread.Sleep(1500);
			// The normal pause in milliseconds; after a pass in which Update reports changes it
			// drops to 15 ms, so that queued work starts quickly.
			int delay = 333;
			int countdown = 0;
			while (!stopRequested)
			{
				CloudTask task;
				// Limits are read again on every pass, so changes to the settings take effect
				// without a restart.
				StartFilter filter = new StartFilter();
				Thread.Sleep(delay);
				if (!loading)
				{
					delay = 333;
					filter.downloadingTasks = CountDownloadingTasks(null);
					filter.uploadingTasks = CountUploadingTasks(null);
					filter.maxdownloads = AppSettings.GetInstance().configStore.GetInt("SimultaneousDownloads", 5);
					filter.maxuploads = AppSettings.GetInstance().configStore.GetInt("SimultaneousUploads", 5);
					filter.maxretries = AppSettings.GetInstance().configStore.GetInt("Retries", 6);
					lock (Tasks.GetList())
					{
						task = Tasks.GetList().Find(filter.Matches);
					}
					if (task != null)
					{
						// A transfer's exception fails that transfer, not the kernel's thread.
						try
						{
							task.Start();
						}
						catch (Exception e)
						{
							task.Fail(e.Message);
						}
					}
					// The ClearCompleted setting equal to 1 is passed as the flag for Update.
					int changed = Tasks.Update(AppSettings.GetInstance().configStore.GetInt("ClearCompleted") == 1);
					if (changed > 0)
					{
						delay = 15;
					}
					// The bandwidth schedule's limits are read for the current hour: about once a minute.
					if (countdown-- <= 0)
					{
						// 180 passes at 333 ms each come to roughly 60 s.
						countdown = 180;
						Renci.Instances.BandwidthScheduler.GetInstance().ApplyLimits();
					}
				}
			}
			// Runs once the stop flag is set: a last update, then the task list, the accounts and
			// the settings are saved.
			Tasks.Update(false);
			Tasks.Save(!keepTasks);
			ZALRIZO.AccountManager.GetInstance().Save();
			AppSettings.GetInstance().configStore.Save();
		}

		public AccountManager GetOrCreateManager(Account account)
		{
			foreach (AccountManager manager in managers)
			{
				if (manager.Account == account)
				{
					return manager;
				}
			}
			ICloudProvider provider = plugins.CreateProvider(account.Provider);
			if (provider != null)
			{
				AccountManager manager = new AccountManager(provider, account);
				managers.Add(manager);
				return manager;
			}
			return null;
		}

		public AccountManager GetManager(string provider, string accountName)
		{
			Account account = ZALRIZO.AccountManager.GetInstance().GetAccount(provider, accountName);
			if (account == null)
			{
				return null;
			}
			return GetOrCreateManager(account);
		}

		public AccountManager GetManager(ICloudProvider provider)
		{
			ProviderFilter filter = new ProviderFilter();
			filter.provider = provider;
			return managers.Find(filter.Matches);
		}

		public AccountManager GetManager(ICloudItem item)
		{
			if (item == null)
			{
				return null;
			}
			return GetManager(item.CloudProvider);
		}

		/// <summary>
		/// Runs the delegate on the UI thread of the first main window, and directly when the
		/// caller is already on it.
		/// </summary>
		public object Invoke(Delegate method)
		{
			AppForms.MainForm form = ApplicationLauncher.MainApplicationContext.GetInstance().GetFirstWindow();
			if (form.InvokeRequired)
			{
				return form.Invoke(method);
			}
			return method.DynamicInvoke();
		}

		private void LoadTasks(object state)
		{
			Tasks.Load();
			loading = false;
		}

		/// <summary>
		/// Decides which task may start. Queued copy, move, folder, rename, delete, server-copy and
		/// share-link tasks start with no limit. Queued transfers need a free download or upload
		/// slot. Failed tasks retry while Retries &lt; maxretries once more than 40 × Retries
		/// seconds have passed since the error. For example, with Retries = 2 the wait is over 80
		/// s.
		/// </summary>
		private sealed class StartFilter
		{
			public bool Matches(CloudTask task)
			{
				bool result;
				if (task.State == TaskState.Queued && (task is CopyTask || task is MoveTask || task is CreateFolderTask || task is RenameTask || task is DeleteTask || task is ServerCopyTask || task is ShareLinkTask))
				{
					result = true;
				}
				else if ((task.State == TaskState.Queued && downloadingTasks < maxdownloads && (task is DownloadTask || task is CloudTransferTask)) || (task.State == TaskState.Queued && uploadingTasks < maxuploads && (task is UploadTask || task is CloudTransferTask)) || (task.State == TaskState.Error && task.Retries < maxretries && DateTime.UtcNow - task.GetErrorTime() > new TimeSpan(0, 0, 40 * task.Retries) && (task is CopyTask || task is MoveTask || task is DeleteTask || task is ServerCopyTask)) || (task.State == TaskState.Error && downloadingTasks < maxdownloads && task.Retries < maxretries && DateTime.UtcNow - task.GetErrorTime() > new TimeSpan(0, 0, 40 * task.Retries) && (task is DownloadTask || task is CloudTransferTask)))
				{
					result = true;
				}
				else
				{
					result = (task.State == TaskState.Error && uploadingTasks < maxuploads && task.Retries < maxretries && DateTime.UtcNow - task.GetErrorTime() > new TimeSpan(0, 0, 40 * task.Retries) && (task is UploadTask || task is CloudTransferTask));
				}
				return result;
			}

			public int downloadingTasks;

			public int uploadingTasks;

			public int maxdownloads;

			public int maxuploads;

			public int maxretries;
		}

		private sealed class ProviderFilter
		{
			public bool Matches(AccountManager manager)
			{
				return manager.Provider == provider;
			}

			public ICloudProvider provider;
		}
	}
}
