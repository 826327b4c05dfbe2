/*
 * Merges file system items from the left and right sides of a sync into one entry per relative
 * path. AddItem sends each item to a side-specific method. Left items are added only when their
 * path is new. A right item whose path already exists updates that entry instead of adding
 * another. Items with an empty relative path are dropped.
 */
using CloudClient.Model;
using System.Collections.Generic;
using CloudSync.ViewModels;

namespace SyncTasks
{
    /// <summary>
    /// Keyed by the string from GetRelativePath, so entries stay sorted by
    /// that key and each key appears once across both sides.
    /// </summary>
    class SyncItemCollection : SortedDictionary<string, SyncItemViewModel>
    {
        void AddLeftItem(IFileSystemItem item, IFileSystemItem baseFolder)
        {
            SyncItemViewModel syncItem = new SyncItemViewModel(item, true, baseFolder);
            // A left item whose path is already present is ignored, so the first one added wins.
            if (syncItem.GetRelativePath().Length > 0 && !ContainsKey(syncItem.GetRelativePath()))
            {
                Add(syncItem.GetRelativePath(), syncItem);
            }
        }
        void AddRightItem(IFileSystemItem item, IFileSystemItem baseFolder)
        {
            SyncItemViewModel syncItem = new SyncItemViewModel(item, false, baseFolder);

            SyncItemViewModel existing;
            // The lookup runs before the length check; no empty key is ever added, so an empty
            // path finds nothing and is skipped below.
            if (TryGetValue(syncItem.GetRelativePath(), out existing))
            {
                // Merging into the existing entry keeps a single entry that covers both sides of
                // that path.
                existing.UpdateRight(item, baseFolder);
                return;
            }

            if (syncItem.GetRelativePath().Length > 0)
            {
                Add(syncItem.GetRelativePath(), syncItem);
            }
        }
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
