/*
 * Copies one cloud item into a destination folder as a queued operation. Start marks it Copying
 * and queues RunCopy on the thread pool. RunCopy calls the item's Copy, sets Done or Failed, and
 * sets Progress to 100. The source's parent is captured at construction, before the copy runs.
 */
using System;
using System.Drawing;
using System.Threading;
using arCeUXvLeBSh5FfZtWq;
using CloudClient;
using CloudClient.Model;
using VOa3Efv6ktEcZP9AvA8;
using y8496pv9QpmYrLfwuTo;

namespace CloudTransfers
{
	internal class CloudCopyOperation : CloudOperation
	{
		private ICloudItem sourceItem;
		private ICloudFolder destinationFolder;

		public ICloudItem GetSourceItem()
		{
			return sourceItem;
		}

		private ICloudFolder sourceParent;

		public ICloudFolder GetDestinationFolder()
		{
			return destinationFolder;
		}

		public ICloudFolder GetSourceParent()
		{
			return sourceParent;
		}

		private	void SetSourceParent(ICloudFolder folder)
		{
			sourceParent = folder;
		}

		public	CloudCopyOperation(ICloudItem item, ICloudFolder destination, CloudApi.AccountInfo account) : base(account, null)
		{
			Operation = AsluPDvyeSHXVe6GSjn.Copy;

			sourceItem = item;
			SetSourceParent(item.Parent);
			destinationFolder = destination;

			Destination = destination.FullPath;
			Source = sourceItem.FullPath;

			State = OperationState.Waiting;

			Size = 0;

			ohIjKOJREs();
		}

		public override void Start()
		{
			Retries++;

			State = OperationState.Copying;
			ohIjKOJREs();

			ThreadPool.QueueUserWorkItem(new WaitCallback(RunCopy));
		}

		public override void Cancel()
		{
		}

		private	void RunCopy(object state)
		{
			State = OperationState.Running;
			ohIjKOJREs();

			try
			{
				CloudResult result = sourceItem.Copy(destinationFolder);

				if ((bool)result)
				{
					State = OperationState.Done;
				}
				else
				{
					qZ6Lw4BVOg(result.ResultInfo);
					State = OperationState.Failed;

					// After a reported failure, Retries becomes the "Retries" setting plus 2, so
					// the default of 6 gives 8, above the configured value. A thrown exception
					// leaves the count unchanged and records its message instead.
					Retries = AppServices.AppContext.uHpFD5mwYW().WKeFC9sTpq.KAgFz4dl3b("Retries", 6) + 2;
				}
			}
			catch (System.Exception ex)
			{
				qZ6Lw4BVOg(ex.Message);

				State = OperationState.Failed;
			}

			Progress = 100;

			ohIjKOJREs();

			V8Gj8wYsi8();
		}

		public override	bool CanRetry()
		{
			// Returns false while the state is Done, Running or Copying; Failed or Waiting allow
			// another Start.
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

		public override	Image GetIcon()
		{
			return f1o1mmCJyMl();
		}
	}
}
