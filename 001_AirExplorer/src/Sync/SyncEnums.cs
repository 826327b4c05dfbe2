// The sync action and time unit enums as Amazon/S3/IO/++.cs declares them in CloudClient.Sync. That file
// is a collection of enums of many namespaces beside interfaces that need the renamed classes, so it
// stays out of the build; these two are taken from it unchanged for the sync classes.
namespace CloudClient.Sync
{
    /// <summary>
    /// The values are explicit, so they stay stable if members are reordered. The default, 0, is
    /// Undetermined.
    /// </summary>
    internal enum SyncAction
    {
        Undetermined = 0,
        CopyToRight = 1,
        CopyToLeft = 2,
        DeleteRight = 3,
        DeleteLeft = 4,
        NoAction = 5
    }

    internal enum TimeUnits
    {
        Days,
        Hours,
        Minutes
    }
}
