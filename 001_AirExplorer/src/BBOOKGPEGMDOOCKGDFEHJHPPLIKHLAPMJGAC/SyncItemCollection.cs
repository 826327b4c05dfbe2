using CloudClient.Model;
using System.Collections.Generic;

namespace BBOOKGPEGMDOOCKGDFEHJHPPLIKHLAPMJGAC
{
    /// <summary>
    /// Keyed by the string from GNBDKOEMMEJNNLGHBCHJGHIEGNGJPAPCPDLL, so entries stay sorted by
    /// that key and each key appears once across both sides.
    /// </summary>
    class SyncItemCollection : SortedDictionary<string, PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA>
    {
        void AddLeftItem(IFileSystemItem item, IFileSystemItem baseFolder)
        {
            PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA syncItem = new PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA(item, true, baseFolder);
            // An empty key is skipped, and a second left item with the same key is dropped, so the
            // first one added wins.
            if (syncItem.GNBDKOEMMEJNNLGHBCHJGHIEGNGJPAPCPDLL().Length > 0 && !ContainsKey(syncItem.GNBDKOEMMEJNNLGHBCHJGHIEGNGJPAPCPDLL()))
            {
                Add(syncItem.GNBDKOEMMEJNNLGHBCHJGHIEGNGJPAPCPDLL(), syncItem);
            }
        }
        void AddRightItem(IFileSystemItem item, IFileSystemItem baseFolder)
        {
            PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA syncItem = new PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA(item, false, baseFolder);

            PBLGAIGAGKIOICBAAMCKNBIAFCOLDFJGEDOA existing;
            // A right item whose key is already present is merged into that entry instead of
            // adding a new one, so left items should be added before their right counterparts.
            if (TryGetValue(syncItem.GNBDKOEMMEJNNLGHBCHJGHIEGNGJPAPCPDLL(), out existing))
            {
                existing.IMIHODNJMMKJHLAPAOKDCIHHCGMPDOAPDNEA(item, baseFolder);
                return;
            }

            if (syncItem.GNBDKOEMMEJNNLGHBCHJGHIEGNGJPAPCPDLL().Length > 0)
            {
                Add(syncItem.GNBDKOEMMEJNNLGHBCHJGHIEGNGJPAPCPDLL(), syncItem);
            }
        }
        /// <summary>
        /// isLeft picks the side; left and right items are handled differently on key clashes.
        /// </summary>
        public void AddItem(IFileSystemItem item, IFileSystemItem baseFolder, bool isLeft)
        {
            if (isLeft)
            {
                AddLeftItem(item, baseFolder);
                return;
            }
            AddRightItem(item, baseFolder);
        }
    }
}
