/*
 * Runs one rename of a cloud item as a queued operation. The constructor stores the item and new
 * name in the Waiting state. Start marks it Copying and hands RunRename to the thread pool, which
 * calls the item's Rename and ends in Done or Failed.
 */
using System;
using System.Drawing;
using System.Threading;
using arCeUXvLeBSh5FfZtWq;
using CloudClient;
using CloudClient.Model;
using VOa3Efv6ktEcZP9AvA8;
using y8496pv9QpmYrLfwuTo;

namespace CloudRenames
{
	internal class CloudRenameOperation : CloudOperation
	{
		private ICloudItem item;

		public ICloudItem GetSourceItem()
		{
			return item;
		}

		private string newName;

		public	CloudRenameOperation(ICloudItem sourceItem, string name, CloudApi.AccountInfo account) : base(account, null)
		{
			Operation = AsluPDvyeSHXVe6GSjn.Rename;

			newName = name;
			Destination = newName;
			State = OperationState.Waiting;

			Source = sourceItem.FullPath;
			Size = 0;

			item = sourceItem;

			ohIjKOJREs();
		}

		public override void Start()
		{
			Retries++;

			// Copying is set before queuing, so CanRetry already returns false in the gap before
			// the worker sets Running.
			State = OperationState.Copying;
			ohIjKOJREs();

			ThreadPool.QueueUserWorkItem(new WaitCallback(RunRename));
		}

		public override void Cancel()
		{
		}

		private	void RunRename(object state)
		{
			State = OperationState.Running;
			ohIjKOJREs();

			try
			{
				CloudResult result = item.Rename(newName);

				if ((bool)result)
				{
					State = OperationState.Done;
				}
				else
				{
					qZ6Lw4BVOg(result.ResultInfo);
					State = OperationState.Failed;
				}
			}
			catch
			{
				State = OperationState.Failed;
			}

			// Progress reaches 100 whether the rename succeeded, reported failure or threw.
			Progress = 100;

			ohIjKOJREs();

			V8Gj8wYsi8();
		}

		public override	bool CanRetry()
		{
			return State != OperationState.Done && State != OperationState.Running && State != OperationState.Copying;
		}

		public override	bool HasStarted()
		{
			return State != OperationState.Waiting;
		}

		public override	void Resume()
		{
			Start();
		}
	}
}
