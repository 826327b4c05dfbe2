using CloudClient.Model;
using System;
using System.Collections.Generic;

namespace FileVersions
{
    /// <summary>
    /// Metadata for a file version. Name and size fall back to the owning file when the entry lacks
    /// them.
    /// The part lacks this class (FileVersions/FileVersionWithUrl.cs was written from its callers);
    /// this is the plain copy, moved here from the program's filler (001
    /// AirExplorer/Licensing/DefinitionTokenLicense.cs) onto the shared model's and the part's names.
    /// </summary>
    class FileVersionWithUrl : FileVersion
    {
        private string downloadUrl;
        
        public string GetDownloadUrl()
        {
            return this.downloadUrl;
        }

        private void SetDownloadUrl(string value)
        {
            this.downloadUrl = value;
        }

        public FileVersionWithUrl(Dictionary<string, object> item, ICloudFile file) : base()
        {
            RestoreSupported = false;

            if (item.ContainsKey("originalFilename"))
                Name = item["originalFilename"] as string;
            else
                Name = file.Name;

            Id = item["id"] as string;

            if (item.ContainsKey("fileSize"))
                Size = long.Parse(item["fileSize"].ToString());
            else Size = file.Size;

            DateTime d;
            // An unparseable date leaves the default DateTime value.
            DateTime.TryParse((string)item["modifiedDate"], null, System.Globalization.DateTimeStyles.RoundtripKind, out d);
            Date = d;

            User = item["lastModifyingUserName"] as string;

            // The download URL stays null when the entry has no downloadUrl.
            if (item.ContainsKey("downloadUrl"))
                this.SetDownloadUrl(item["downloadUrl"] as string);
        }
    }
}
