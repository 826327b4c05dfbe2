namespace CloudClient.Model
{
    /// <summary>
    /// An entry of a recycle bin that can be put back where it was deleted from.
    /// </summary>
    public interface RecycleBinItem
    {
        CloudResult Restore();
    }
}
