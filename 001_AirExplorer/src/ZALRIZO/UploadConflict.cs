using CloudClient.Model;

namespace ZALRIZO
{
    /// <summary>
    /// One local file whose upload meets a file of the same name in the cloud folder, with the user's answer
    /// (written from its caller, UploadConflictResolver).
    /// </summary>
    internal class UploadConflict
    {
        public ICloudFolder Folder;
        public string LocalPath;
        public CloudClient.ConflictOptions Action;

        public UploadConflict(ICloudFolder folder, string path)
        {
            Folder = folder;
            LocalPath = path;
            Action = CloudClient.ConflictOptions.NotSelected;
        }
    }
}
