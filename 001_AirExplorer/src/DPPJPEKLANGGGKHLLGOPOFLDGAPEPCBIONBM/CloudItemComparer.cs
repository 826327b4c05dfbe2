/*
 * Orders pairs of cloud items and their list view rows for a sortable list, looking only at the
 * item in each pair. Items of different kinds are grouped with folders first, and only then does
 * the selected column decide. A descending sort is made by swapping the two items before any test,
 * so callers set SortColumn and Ascending before sorting.
 */
namespace DPPJPEKLANGGGKHLLGOPOFLDGAPEPCBIONBM
{
    using CloudClient.Model;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    internal class CloudItemComparer : IComparer<KeyValuePair<ICloudItem, ListViewItem>>
    {
        /// <summary>
        /// Column 0 compares names, 1 sizes, 2 update times, and 3 compares each name after a
        /// helper call. Any other value returns 1.
        /// </summary>
        public int SortColumn;
        public bool Ascending;
        
        public int Compare(KeyValuePair<ICloudItem, ListViewItem> xpar, KeyValuePair<ICloudItem, ListViewItem> ypar)
        {
            try
            {
                ICloudItem file1 = xpar.Key;
                ICloudItem file2 = ypar.Key;
                // The swap also reverses the folder-before-file rule, so descending lists put
                // files above folders.
                if (!this.Ascending)
                {
                    ICloudItem item3 = file1;
                    file1 = file2;
                    file2 = item3;
                }
                int num = 1;
                if ((file1 is ICloudFolder) && (file2 is ICloudFile))
                {
                    return -1;
                }
                if ((file2 is ICloudFolder) && (file1 is ICloudFile))
                {
                    return 1;
                }
                switch (this.SortColumn)
                {
                    case 0:
                        num = file1.Name.CompareTo(file2.Name);
                        break;

                    case 1:
                        num = file1.Size.CompareTo(file2.Size);
                        break;

                    case 2:
                        num = file1.UpdatedTime.CompareTo(file2.UpdatedTime);
                        break;

                    case 3:
                        {
                            string text1 = ZALRIZO.NFIBCBEAKNHFCILACOGNIFMNGJELOIFFGGOE.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().PDJCMGKFLNAGLIIIKKOMLDAHIECHEIDGNBNJ(file1.Name);
                            string text2 = ZALRIZO.NFIBCBEAKNHFCILACOGNIFMNGJELOIFFGGOE.KBLMMEDIFIHELEJMOIOCLPIHHMOPLBIEMHOD().PDJCMGKFLNAGLIIIKKOMLDAHIECHEIDGNBNJ(file2.Name);
                            num = text1.CompareTo(text2);
                            break;
                        }
                }
                return num;
            }
            catch
            {
                return 0;
            }
        }
        public CloudItemComparer()
        {
            CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI.FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP.FHDHCNPBDGBIPPDPBNLGPPFHAEJOALEEIOCK();
            // The sort is ascending until changed, and SortColumn starts at 0, which sorts by
            // name.
            this.Ascending = true;
        }
    }
}
