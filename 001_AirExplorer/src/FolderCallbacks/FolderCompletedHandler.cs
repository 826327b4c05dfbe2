/*
 * A delegate type for callbacks that receive a cloud folder, a tag object and a success flag.
 */
using CloudClient.Model;

namespace FolderCallbacks
{
    internal delegate void FolderCompletedHandler(ICloudFolder folder, object tag, bool success);
}
