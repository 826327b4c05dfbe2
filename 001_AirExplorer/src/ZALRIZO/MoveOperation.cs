/*
 * Moves one cloud item into a target folder as a queued operation that runs off the calling
 * thread. The constructor records the item, the item's parent at that moment and the target
 * folder. It fills Source and Destination with full paths and starts in Queued.
 * EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI moves to GettingLink and hands RunMove to the thread pool.
 * RunMove sets Running, calls the item's Move and ends in Completed or Error, calling
 * BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI after each state change.
 */
using System;
using System.Drawing;
using System.Threading;
using CloudClient.Model;

namespace ZALRIZO
{
	internal class MoveOperation : MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB
	{
		public MoveOperation(CloudClient.Model.ICloudItem item, CloudClient.Model.ICloudFolder targetFolder, LCCGNLPGHGNCIKDCEOJJBEOMKJAILKBIKDFL transferManager) : base(transferManager, null)
		{
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
			this.Operation = ACIOANGPMJHFHICIANAANNCAOBANBIIBAAFJ.Move;
			this.item = item;
			// Read once here and never reassigned, so GetSourceFolder returns the parent the item
			// had when the operation was created.
			this.SetSourceFolder(item.Parent);
			this.targetFolder = targetFolder;
			// Destination holds the target folder's path, not the path the item will have after
			// the move.
			this.Destination = targetFolder.FullPath;
			this.Source = this.item.FullPath;
			this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued;
			this.Size = 0L;
			this.BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
		}

		public CloudClient.Model.ICloudItem GetItem()
		{
			return this.item;
		}

		public CloudClient.Model.ICloudFolder GetTargetFolder()
		{
			return this.targetFolder;
		}

		public CloudClient.Model.ICloudFolder GetSourceFolder()
		{
			return this.sourceFolder;
		}

		private void SetSourceFolder(CloudClient.Model.ICloudFolder folder)
		{
			this.sourceFolder = folder;
		}

		public override void EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI()
		{
			// Each start adds one to Retries, including a restart through
			// NLAILDPJKJEOINGCKFFBKENEPAHABPKGLDBP.
			this.Retries++;
			this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink;
			this.BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.RunMove));
		}

		public override void Cancel()
		{
		}

		private void RunMove(object state)
		{
			this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running;
			this.BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
			try
			{
				// A false return and any exception both end in Error. Either way, Progress is then
				// set to 100 before KIIGOBHNHPCMKNJKEACGHEMFCJNEPDJDGPHC runs.
				if (this.item.Move(this.targetFolder))
				{
					this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed;
				}
				else
				{
					this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error;
				}
			}
			catch
			{
				this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Error;
			}
			this.Progress = 100;
			this.BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
			this.KIIGOBHNHPCMKNJKEACGHEMFCJNEPDJDGPHC();
		}

		public override bool LIDHKEJHBAIEFLKLLDCGJAFIOMGNIDAACOFP()
		{
			// False while Queued, GettingLink or Completed, so both a move that has not started
			// and one that succeeded are excluded.
			return this.State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed && this.State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued && this.State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink;
		}

		public override bool HAGGCIGBNEPHKMHFKCMGOLEJGFHMJCLCIMCI()
		{
			// Unlike the check above, this is also true after Completed, since only the two
			// pre-run states are excluded.
			return this.State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued && this.State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink;
		}

		public override void NLAILDPJKJEOINGCKFFBKENEPAHABPKGLDBP()
		{
			this.EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI();
		}

		public override Image LFNDHINIEANALPOBDJAONMAHAKPLDLLIEHHL()
		{
			return this.IPPANHBJFBJKPIEFOFOGMBPLELAJMIBEBIBK();
		}

		private CloudClient.Model.ICloudItem item;

		private CloudClient.Model.ICloudFolder targetFolder;

		private CloudClient.Model.ICloudFolder sourceFolder;
	}
}
