/*
 * Orders ListView rows by the ICloudItem in each row's Tag, on the column given in SortColumn;
 * descending order swaps the two items before comparing.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using CloudClient.Model;

namespace Sorting
{
	internal class ListViewItemSorter : IComparer
	{
		public int SortColumn;

		public bool Ascending;

		public int Compare(object a, object c)
		{
			ICloudItem cloudItem = (ICloudItem)((ListViewItem)a).Tag;
			ICloudItem cloudItem2 = (ICloudItem)((ListViewItem)c).Tag;
			if (!Ascending)
			{
				ICloudItem cloudItem3 = cloudItem;
				cloudItem = cloudItem2;
				cloudItem2 = cloudItem3;
			}
			// Only columns 3 to 5 assign this, so any column outside 0 to 5 compares as 1, and a
			// FullPath comparison that throws counts as equal.
			int num = 1;
			switch (SortColumn)
			{
			case 0:
				return cloudItem.Name.CompareTo(cloudItem2.Name);
			case 1:
				return cloudItem.Size.CompareTo(cloudItem2.Size);
			case 2:
				return cloudItem.UpdatedTime.CompareTo(cloudItem2.UpdatedTime);
			case 3:
				try
				{
					num = cloudItem.FullPath.CompareTo(cloudItem2.FullPath);
				}
				catch
				{
					return 0;
				}
				break;
			case 4:
				// Compares the type names that NameConverter derives from the item names.
				num = NameConverter.GetInstance().GetTypeName(cloudItem.Name).CompareTo(NameConverter.GetInstance().GetTypeName(cloudItem2.Name));
				break;
			case 5:
				num = cloudItem.CloudProvider.Name.CompareTo(cloudItem2.CloudProvider.Name);
				break;
			}
			return num;
		}

		public ListViewItemSorter()
		{
			Ascending = true;
		}
	}
}
