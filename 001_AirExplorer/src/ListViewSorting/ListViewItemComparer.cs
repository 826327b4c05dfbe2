/*
 * Orders ListView rows for sorting by comparing the ICloudItem stored in each row's Tag, picking
 * the property from SortColumn and reversing the order when Ascending is false.
 */
using System.Collections;
using System.Windows.Forms;
using uEsAR3vEtagyD4hAxuU;

namespace ListViewSorting
{
    class ListViewItemComparer : IComparer
    {
        #region Fields

        private const int ColumnName = 0;
        private const int ColumnSize = 1;
        private const int ColumnModified = 2;
        private const int ColumnType = 3;
        private const int ColumnCloudProvider = 4;
        private const int ColumnText = 5;

        /// <summary>
        /// Column index that picks the comparison in Compare; 0 to 5 map to the constants above,
        /// and any other value makes every pair compare as 1.
        /// </summary>
        public int SortColumn;
        public bool Ascending;

        #endregion

        #region Methods

        public ListViewItemComparer()
        {
            this.Ascending = true;
        }

        public int Compare(object x, object y)
        {
            // Swapping the arguments reverses the result of every branch below, so descending
            // order needs no separate negation.
            if (!this.Ascending)
            {
                object swap = x;
                x = y;
                y = swap;
            }

            CloudClient.Model.ICloudItem cloudItemX = (CloudClient.Model.ICloudItem)((ListViewItem)x).Tag;
            CloudClient.Model.ICloudItem cloudItemY = (CloudClient.Model.ICloudItem)((ListViewItem)y).Tag;

            int returnVal = 1;
            switch (this.SortColumn)
            {
                case ColumnName: returnVal = cloudItemX.Name.CompareTo(cloudItemY.Name); break;
                case ColumnSize: returnVal = cloudItemX.Size.CompareTo(cloudItemY.Size); break;
                case ColumnModified: returnVal = cloudItemX.UpdatedTime.CompareTo(cloudItemY.UpdatedTime); break;
                case ColumnType:
                    {
                        // Both names go through the same IconProvider call and the resulting
                        // strings are compared, so rows sort by that derived string rather than by
                        // the name itself.
                        string s1 = IconProvider.skPK251dSf().wGpKcZ8ETG(cloudItemX.Name); string s2 = IconProvider.skPK251dSf().wGpKcZ8ETG(cloudItemY.Name);
                        returnVal = s1.CompareTo(s2);
                        break;
                    }
                case ColumnCloudProvider: returnVal = cloudItemX.CloudProvider.Name.CompareTo(cloudItemY.CloudProvider.Name); break;
                case ColumnText:
                    {
                        // Compares the text of sub-item 5 taken straight from the rows; a row with
                        // fewer sub-items throws here and the pair is reported as equal.
                        try { returnVal = ((ListViewItem)x).SubItems[this.SortColumn].Text.CompareTo(((ListViewItem)y).SubItems[this.SortColumn].Text); }
                        catch { return 0; }
                        break;
                    }
            }

            return returnVal;
        }

        #endregion
    }
}
