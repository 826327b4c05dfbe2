namespace CloudClient.Model
{
    /// <summary>
    /// A folder holding deleted items that can be emptied all at once.
    /// </summary>
    public abstract class RecycleBin : ICloudFolder
    {
        public abstract CloudResult Empty();
    }
}
