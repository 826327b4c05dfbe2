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
        CaseInsensitive,
        // Named by the plug-ins 012, 014 and 018 in their SupportsFeature (the program asks only the ones above).
        FullTextSearch, PathSearch, Collaborators, Versions, PublicURL, FileUpload, MD5, Sha256, CloudFileLink, DistributiveItemLink, OpenInWebBrowser, ShareLink, COPY, DELETE, MOVE, RENAME, SEARCH
    }
}
