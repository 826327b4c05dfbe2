/*
 * A delegate type for callbacks that receive a cloud item, a success flag and a tag object.
 */
using CloudClient.Model;

namespace ItemCallbacks
{
    internal delegate void ItemCompletedHandler(ICloudItem item, bool success, object tag);
}
