/*
 * Orders ListView rows by the cloud items stored in their Tag, using the column index in
 * SortColumn and the direction in Ascending; descending order comes from swapping the two items
 * before comparing.
 */
using CloudClient.Model;
using System;
using System.Collections;
using System.Windows.Forms;

namespace AirExplorer
{
	internal class CloudItemComparer : IComparer
	{
		public CloudItemComparer()
		{
			this.Ascending = true;
		}

		public int Compare(object e, object f)
		{
			ICloudItem o = (ICloudItem)((ListViewItem)e).Tag;
			ICloudItem t = (ICloudItem)((ListViewItem)f).Tag;
			if (!this.Ascending)
			{
				ICloudItem x = o;
				o = t;
				t = x;
			}
			// An unknown column leaves result at 1, so the first argument always sorts after the
			// second.
			int result = 1;
			switch (this.SortColumn)
			{
				case 0:
					result = o.Name.CompareTo(t.Name);
					break;
				case 1:
					result = o.Size.CompareTo(t.Size);
					break;
				case 2:
					result = o.UpdatedTime.CompareTo(t.UpdatedTime);
					break;
				case 3:
					try { result = o.FullPath.CompareTo(t.FullPath); }
					catch { return 0; } 
					break;
				case 4:
                    string a = FileTypeRegistry.Instance.GetTypeName(o.Name), b = FileTypeRegistry.Instance.GetTypeName(t.Name);
					result = a.CompareTo(b);
					break;
				case 5:
					result = o.CloudProvider.Name.CompareTo(t.CloudProvider.Name);
					break;
			}
			return result;
		}

		public int SortColumn;

		public bool Ascending;
	}
}
