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
        private string printerRule;
        
        public string GetDownloadUrl()
        {
            return this.printerRule;
        }

        private void ComputeProperty(string value)
        {
            this.printerRule = value;
        }

        public FileVersionWithUrl(Dictionary<string, object> spec, ICloudFile pred) : base()
        {
            RestoreSupported = false;

            if (spec.ContainsKey("originalFilename"))
                Name = spec["originalFilename"] as string;
            else
                Name = pred.Name;

            Id = spec["id"] as string;

            if (spec.ContainsKey("fileSize"))
                Size = long.Parse(spec["fileSize"].ToString());
            else Size = pred.Size;

            DateTime d;
            // An unparseable date leaves the default DateTime value.
            DateTime.TryParse((string)spec["modifiedDate"], null, System.Globalization.DateTimeStyles.RoundtripKind, out d);
            Date = d;

            User = spec["lastModifyingUserName"] as string;

            // The download URL stays null when the entry has no downloadUrl.
            if (spec.ContainsKey("downloadUrl"))
                this.ComputeProperty(spec["downloadUrl"] as string);
        }
    }
}
