/*
 * Orders list-view rows by the cloud item stored in each row's Tag. SortColumn picks the field to
 * compare and Ascending picks the direction.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using CloudClient.Model;

namespace ItemComparers
{
	/// <summary>
	/// Model item sorter
	/// </summary>
	class CloudItemComparer : IComparer
	{
		public int SortColumn;
		public bool Ascending;

		public CloudItemComparer()
		{
			this.Ascending = true;
		}

		/// <summary>
		/// Sorting procedure.
		/// </summary>
		public int Compare(object x, object y)
		{
			// Both arguments must be ListViewItems whose Tag is an ICloudItem, otherwise these
			// casts throw.
			ICloudItem i1 = (CloudClient.Model.ICloudItem)((ListViewItem)x).Tag;
			ICloudItem i2 = (ICloudItem)((ListViewItem)y).Tag;

			// Get order
			if (this.Ascending == false)
			{
				ICloudItem ci = i1;
				i1 = i2;
				i2 = ci;
			}

			// A SortColumn outside 0 to 5 leaves this at 1 for every pair.
			int intOrder = 1;
			int intSortBy = this.SortColumn;

			// Do sort
			switch (intSortBy)
			{
				case 0:
					intOrder = i1.Name.CompareTo(i2.Name);
					break;
				case 1:
					intOrder = i1.Size.CompareTo(i2.Size);
					break;
				case 2:
					intOrder = i1.UpdatedTime.CompareTo(i2.UpdatedTime);
					break;
				case 3: // Full path
					// Any exception while comparing full paths, for example a null FullPath on the
					// first item, makes the pair compare as equal.
					try
					{
						intOrder = i1.FullPath.CompareTo(i2.FullPath);
					}
					catch
					{
						intOrder = 0;
					}
					break;
				case 4: // Display name
					{
						string s1 = ShellIcons.ShellIconCache.Instance().GetDisplayName(i1.Name);
						string s2 = ShellIcons.ShellIconCache.Instance().GetDisplayName(i2.Name);

						intOrder = s1.CompareTo(s2);
						break;
					}
				case 5: // Provider
					{
						intOrder = i1.CloudProvider.Name.CompareTo(i2.CloudProvider.Name);
						break;
					}
			}

			return intOrder;
		}
	}
}
