/*
 * Pairs a name with a cloud item and a state that starts as Pending; all three fields remain
 * publicly writable.
 */
namespace CloudItems
{
    internal class PendingCloudItem
    {
        public CloudClient.Model.ICloudItem Item;

        public string Name;

        public tQKGhbNg9FIttqraehH.CloudItemState State;

        public PendingCloudItem(string name, CloudClient.Model.ICloudItem item)
        {
            Item = item;
            Name = name;
            State = tQKGhbNg9FIttqraehH.CloudItemState.Pending;
        }
    }
}
