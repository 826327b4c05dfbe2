/*
 * Pairs a cloud item with the local folder where a same-named file exists, plus the chosen action,
 * which starts as NotSelected.
 */
using CloudClient.Model;
using System;

namespace ZALRIZO
{
	internal class ConflictItem
	{
		public ICloudItem Item;
		public String LocalFolder;
		public CloudClient.ConflictOptions Action;
		public ConflictItem(String localFolder, ICloudItem item)
		{
			this.Item = item;
			this.LocalFolder = localFolder;
			this.Action = CloudClient.ConflictOptions.NotSelected;
		}
	}
}
