/*
 * Turns one revision dictionary into a FileVersion that also keeps a download address.
 * FileDownloader reads that address through GetDownloadUrl.
 */
using System.Runtime.CompilerServices;
using KS;
using CloudClient.Model;

namespace FileVersions
{
    internal class FileVersionWithUrl : CloudClient.Model.FileVersion
    {
        private string downloadUrl;

        // Missing in the part: built by GoogleDriveFile.GetVersions from one revision entry.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FileVersionWithUrl(System.Collections.Generic.Dictionary<string, object> revision, CloudClient.Model.ICloudFile file)
        {
            // The id and modifiedTime entries are required. If either key is missing,
            // KeyNotFoundException is thrown.
            Id = (string)revision["id"];
            Name = file.Name;
            // RoundtripKind keeps the zone marker of the text, so a value ending in Z is parsed as
            // a UTC time.
            Date = System.DateTime.Parse((string)revision["modifiedTime"], null, System.Globalization.DateTimeStyles.RoundtripKind);
            // Size is set only when the revision has a size entry; otherwise it keeps its default
            // value.
            if (revision.ContainsKey("size"))
                Size = long.Parse(revision["size"].ToString());
            SetDownloadUrl(GoogleDriveFiles.GoogleDriveFile.ReadStringValue("downloadUrl", revision));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetDownloadUrl()
        {
            return this.downloadUrl;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetDownloadUrl(string value)
        {
            this.downloadUrl = value;
        }
    }
}
