namespace CloudClient.Model
{
    /// <summary>
    /// A folder holding deleted items that can be emptied all at once.
    /// The bin itself is not renamed, moved, deleted, shared, opened or written into; a subclass
    /// that can do one of these overrides it.
    /// </summary>
    public abstract class RecycleBin : ICloudFolder
    {
        public abstract CloudResult Empty();

        public override CloudResult Rename(string newName) { return false; }
        public override CloudResult Delete() { return false; }
        public override CloudResult Move(ICloudFolder destination) { return false; }
        public override CloudResult CreateSubfolder(string name) { return false; }
        public override IUploader CreateUploader(System.IO.Stream stream, string name, long size, System.DateTime created, System.DateTime modified, string extra = "") { return null; }
        public override string GetShareLink() { return ""; }
        public override void OpenInWebBrowser() { }
    }
}
