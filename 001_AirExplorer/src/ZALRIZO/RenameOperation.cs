/*
 * Renames one cloud item as a queued operation that runs on a thread-pool thread. The constructor
 * stores the item and the new name. It sets Source to the item's full path and Destination to the
 * bare new name, and starts in Queued. EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI moves to GettingLink
 * and queues RunRename. RunRename sets Running, calls the item's Rename and ends in Completed or
 * Error.
 */
using System;
using System.Threading;
using CloudClient.Model;

namespace ZALRIZO
{
	internal class RenameOperation : MPJMKLAPFGHOAHGJOKBDOIPJJGJHLACOPGOB
	{
		public RenameOperation(CloudClient.Model.ICloudItem item, string newName, LCCGNLPGHGNCIKDCEOJJBEOMKJAILKBIKDFL transferManager) : base(transferManager, null)
		{
			CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
			this.Operation = ACIOANGPMJHFHICIANAANNCAOBANBIIBAAFJ.Rename;
			this.newName = newName;
			// Destination is only the new name, not a path, unlike Source.
			this.Destination = this.newName;
			this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued;
			this.Source = item.FullPath;
			this.Size = 0L;
			this.item = item;
			this.BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
		}

		public CloudClient.Model.ICloudItem GetItem()
		{
			return this.item;
		}

		public override void EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI()
		{
			this.Retries++;
			this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink;
			this.BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.RunRename));
		}

		public override void Cancel()
		{
		}

		private void RunRename(object state)
		{
			this.State = HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Running;
			this.BBMPKAMMKFHAMPCGOJAOEJMENPHIFMGLCGBI();
			try
			{
				// Any exception from Rename is swallowed and recorded only as Error. Progress
				// reaches 100 whether or not the rename succeeded.
				if (this.item.Rename(this.newName))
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
			return this.State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Completed && this.State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued && this.State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink;
		}

		public override bool HAGGCIGBNEPHKMHFKCMGOLEJGFHMJCLCIMCI()
		{
			// True once the operation has left Queued and GettingLink, whatever the outcome.
			return this.State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.Queued && this.State != HHGKJGMGLIEBLAJPPJFNNNPKMCCLOOHPEGAA.GettingLink;
		}

		public override void NLAILDPJKJEOINGCKFFBKENEPAHABPKGLDBP()
		{
			// Restarting goes through the normal start path, so Retries grows by one on each call.
			this.EKKOHMNKJBKFLBFIDMJLBEAHLJBODNFACDHI();
		}

		private CloudClient.Model.ICloudItem item;

		private string newName;
	}
}
