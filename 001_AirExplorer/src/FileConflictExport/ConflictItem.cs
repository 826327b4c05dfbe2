namespace FileConflictExport
{
    /// <summary>
    /// One cloud file whose copy meets a file of the same name in the target cloud folder, with the user's
    /// answer (written from its caller, ConflictResolver).
    /// </summary>
    class ConflictItem
    {
        public CloudClient.Model.ICloudFolder dest;
        public CloudClient.Model.ICloudItem source;
        public CloudClient.ConflictOptions result = CloudClient.ConflictOptions.NotSelected;

        public ConflictItem(CloudClient.Model.ICloudFolder dest, CloudClient.Model.ICloudItem source)
        {
            this.dest = dest;
            this.source = source;
        }
    }
}
