/*
 * Builds a one-time summary of a sync run by walking every item in a SetterModelConsumer and
 * tallying counts and sizes into read-only properties. Items are split by CompareWriter into a
 * folder group (counts only) and a file group (counts plus byte sizes). Each group is then tallied
 * by task state and, for completed items, by sync action. All totals are fixed once the
 * constructor returns, because every setter is private.
 */
using Renci.Consumers;
using Renci.Instances;

namespace Renci.Writers {
    #region EventCollection
    internal class EventCollection {
        /// <summary>
        /// Locks on the source for the whole enumeration so that other code locking the same object
        /// cannot change it mid-count. A null source throws when the lock is taken.
        /// </summary>
        public EventCollection(SetterModelConsumer first, int toggle) {
            lock (first) {
                Id = toggle;
                // Every item bumps ItemCount before branching, so ItemCount always equals
                // FileCount plus FolderCount.
                foreach (QueueUtilsInstance data in first) {
                    int totalLine = ItemCount;
                    ItemCount = totalLine + 1;
                    // A false result sends the item to the file tallies. A true result sends it to
                    // the folder tallies, which never add a size.
                    if (!data.CompareWriter()) {
                        totalLine = FileCount;
                        FileCount = totalLine + 1;
                        // Sizes are summed as long, so totals beyond the int range do not wrap in
                        // these properties.
                        FileSize = FileSize + data.Size;
                        // Only Error and Completed items reach a sub-tally; any other state counts
                        // toward FileCount and FileSize alone. For example, with sizes 10 (Error),
                        // 20 (Completed, NoAction) and 30 (another state): FileCount is 3,
                        // FileSize 60, FailedFileSize 10, UnchangedFileSize 20.
                        if (data.State == CloudClient.TaskState.Error) {
                            totalLine = FailedFileCount;
                            FailedFileCount = totalLine + 1;
                            FailedFileSize = FailedFileSize + data.Size;
                        } else if (data.State == CloudClient.TaskState.Completed) {
                            // A completed item whose action matches none of these branches still
                            // counts in the totals but in no action tally.
                            if (data.SyncActionValue == CloudClient.Sync.SyncAction.NoAction) {
                                totalLine = UnchangedFileCount;
                                UnchangedFileCount = totalLine + 1;
                                UnchangedFileSize = UnchangedFileSize + data.Size;

                            } else if (data.SyncActionValue == CloudClient.Sync.SyncAction.DeleteLeft || data.SyncActionValue == CloudClient.Sync.SyncAction.DeleteRight) {
                                totalLine = DeletedFileCount;
                                DeletedFileCount = totalLine + 1;
                                DeletedFileSize = DeletedFileSize + data.Size;
                            } else if (data.SyncActionValue == CloudClient.Sync.SyncAction.CopyToLeft) {
                                totalLine = LeftCopiedFileCount;
                                LeftCopiedFileCount = totalLine + 1;
                                LeftCopiedFileSize = LeftCopiedFileSize + data.Size;
                            } else if (data.SyncActionValue == CloudClient.Sync.SyncAction.CopyToRight) {
                                totalLine = RightCopiedFileCount;
                                RightCopiedFileCount = totalLine + 1;
                                RightCopiedFileSize = RightCopiedFileSize + data.Size;
                            }
                        }

                    } else {
                        // The folder branch mirrors the file branch, including the merged delete
                        // tally and the skipping of other states.
                        totalLine = FolderCount;
                        FolderCount = totalLine + 1;
                        if (data.State == CloudClient.TaskState.Error) {
                            totalLine = FailedFolderCount;
                            FailedFolderCount = totalLine + 1;
                        } else if (data.State == CloudClient.TaskState.Completed) {
                            if (data.SyncActionValue == CloudClient.Sync.SyncAction.NoAction) {
                                totalLine = UnchangedFolderCount;
                                UnchangedFolderCount = totalLine + 1;
                            } else if (data.SyncActionValue == CloudClient.Sync.SyncAction.DeleteLeft || data.SyncActionValue == CloudClient.Sync.SyncAction.DeleteRight) {
                                totalLine = DeletedFolderCount;
                                DeletedFolderCount = totalLine + 1;
                            } else if (data.SyncActionValue == CloudClient.Sync.SyncAction.CopyToLeft) {
                                totalLine = LeftCopiedFolderCount;
                                LeftCopiedFolderCount = totalLine + 1;
                            } else if (data.SyncActionValue == CloudClient.Sync.SyncAction.CopyToRight) {
                                totalLine = RightCopiedFolderCount;
                                RightCopiedFolderCount = totalLine + 1;
                            }
                        }
                    }
                }
            }
        }

        public int ItemCount { get; private set; }

        public int FolderCount { get; private set; }

        public int UnchangedFolderCount { get; private set; }

        public int DeletedFolderCount { get; private set; }

        public int FailedFolderCount { get; private set; }

        public int LeftCopiedFolderCount { get; private set; }

        public int RightCopiedFolderCount { get; private set; }

        public int FileCount { get; private set; }

        public long FileSize { get; private set; }

        public int UnchangedFileCount { get; private set; }

        public long UnchangedFileSize { get; private set; }

        public int RightCopiedFileCount { get; private set; }

        public long RightCopiedFileSize { get; private set; }

        public int LeftCopiedFileCount { get; private set; }

        public long LeftCopiedFileSize { get; private set; }

        public int FailedFileCount { get; private set; }

        public long FailedFileSize { get; private set; }

        public int DeletedFileCount { get; private set; }

        public long DeletedFileSize { get; private set; }

        /// <summary>
        /// Holds the constructor's toggle argument unchanged; nothing in the counting reads it.
        /// </summary>
        public int Id { get; private set; }
    }
    #endregion EventCollection
}
