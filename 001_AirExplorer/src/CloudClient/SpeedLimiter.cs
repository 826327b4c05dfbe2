/*
 * Recomputes per-task transfer throttles from the configured limit and the current total speed,
 * separately for downloads and uploads. Each method reads the setting and current speed, then,
 * under a lock on the shared task list, derives one value and applies it to every running task of
 * the matching kind. OneStepTask is throttled in both directions. When the limit is disabled, each
 * such task gets 0.
 */
namespace CloudClient
{
	using System.Linq;

	internal static class SpeedLimiter
	{
		public static void UpdateDownloadSpeedLimit()
		{
			var isDownloadSpeedLimit = AppSettings.GetInstance().Options.GetBool("EnableDownloadSpeedLimit");
			double currentDownloadSpeed = TaskManager.GetInstance().Tasks.GetDownloadSpeed();
			double limit = 1024 * AppSettings.GetInstance().Options.GetInt("DownloadSpeedLimit");

			// Counting and applying share one lock on the list object, so writers that take the
			// same lock cannot change the set of tasks in between.
			lock (TaskManager.GetInstance().Tasks.GetTaskList())
			{
				var countRunningDownloadAndOneStepTask = TaskManager.GetInstance().Tasks.GetTaskList().Count(e => (e is DownloadTask || e is OneStepTask) && e.State == TaskState.Running);

				// The value is inversely proportional to the limit; e.g. a setting of 100 gives
				// limit 102400 and 4096000 / 102400 = 40.
				var defaultDownloadSpeed = (int)(4096000d / limit);

				// When the current speed trails the limit by more than 2048, the shortfall is
				// added to the divisor, which lowers the value; e.g. speed 50 gives a shortfall of
				// 51200, and 4096000 / 153600 truncates to 26.
				if (currentDownloadSpeed * 1024d < limit - 2048d)
				{
					var newWeightedLimit = limit - currentDownloadSpeed * 1024d;
					defaultDownloadSpeed = (int)(4096000d / (limit + newWeightedLimit));
				}

				foreach (var task in TaskManager.GetInstance().Tasks.GetTaskList().Where(e => (e is DownloadTask || e is OneStepTask) && e.State == TaskState.Running))
				{
					if (isDownloadSpeedLimit)
					{
						// The value is scaled by the running count, so with 2 tasks each gets 26 *
						// 2 = 52.
						task.SetDownloadSpeedLimit(defaultDownloadSpeed * countRunningDownloadAndOneStepTask);
					}
					else
					{
						task.SetDownloadSpeedLimit(0);
					}
				}
			}
		}

		public static void UpdateUploadSpeedLimit()
		{
			var isUploadSpeedLimit = AppSettings.GetInstance().Options.GetBool("EnableUploadSpeedLimit");
			double currentUploadSpeed = TaskManager.GetInstance().Tasks.GetUploadSpeed();
			double limit = 1024 * AppSettings.GetInstance().Options.GetInt("UploadSpeedLimit");

			lock (TaskManager.GetInstance().Tasks.GetTaskList())
			{
				var countRunningUploadAndOneStepTask = TaskManager.GetInstance().Tasks.GetTaskList().Count(e => (e is UploadTask || e is OneStepTask) && e.State == TaskState.Running);

				var defaultUploadSpeed = (int)(4096000d / limit);

				// This follows the same rule as the download side, using the upload speed and
				// upload setting.
				if (currentUploadSpeed * 1024d < limit - 2048d)
				{
					var newWeightedLimit = limit - currentUploadSpeed * 1024d;
					defaultUploadSpeed = (int)(4096000d / (limit + newWeightedLimit));
				}

				foreach (var task in TaskManager.GetInstance().Tasks.GetTaskList().Where(e => (e is UploadTask || e is OneStepTask) && e.State == TaskState.Running))
				{
					if (isUploadSpeedLimit)
					{
						task.SetUploadSpeedLimit(defaultUploadSpeed * countRunningUploadAndOneStepTask);
					}
					else
					{
						task.SetUploadSpeedLimit(0);
					}
				}
			}
		}
	}
}
