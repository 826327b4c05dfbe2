namespace CloudClient.Model
{
    public enum HashEnum
    {
        SHA1,
        MD5,
        SHA256,
        SHADROPBOX,
        CRC32
    }
    public enum CustomIcons
    {
        None,
        Locked,
        SharedFolderYellow,
        SharedFolderGrey,
        SharedFolderBlue,
    }
    public enum CloudFeatures
    {
        OpenFileInBrowser,
        PlayVideo,
        ContinueDownload,
        ContinueUpload,
        ShowSizeInFolders,
        CreateSharedLink,
        EditParameters,
        NeedsFullDownload,
        CaseInsensitive
    }
}
