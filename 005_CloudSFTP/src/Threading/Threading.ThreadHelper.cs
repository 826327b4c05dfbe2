/*
 * Thin wrappers to sleep, to run an action on a new dedicated thread, or to queue it on the thread
 * pool. Each run path stores the action in a small runner object whose Run method has the delegate
 * shape the threading API expects.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Threading
{
	internal static class ThreadHelper
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Sleep(int millisecondsTimeout)
		{
            Thread.Sleep(millisecondsTimeout);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RunInNewThread(Action action)
		{
			ThreadActionRunner runner = new ThreadActionRunner();
			runner.action = action;
            Thread thread = new Thread(new ThreadStart(runner.Run));
            thread.Start();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RunOnThreadPool(Action action)
		{
			ThreadPoolActionRunner runner = new ThreadPoolActionRunner();
			runner.action = action;
			// Only the thread-pool path rejects a null action, and it does so before queuing, so
			// the exception reaches the caller's thread and not a pool thread.
			if (runner.action == null)
			{
				throw new ArgumentNullException(Dbu.StringLookup.GetString(2760));
			}
			ThreadPool.QueueUserWorkItem(runner.Run);
		}

		private sealed class ThreadActionRunner
		{
			public Action action;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void Run()
			{
				action();
            }
		}

		private sealed class ThreadPoolActionRunner
		{
			public Action action;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void Run(object state)
			{
				action();
            }
		}
    }
}
