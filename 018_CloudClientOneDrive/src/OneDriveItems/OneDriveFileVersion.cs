using System;
using System.Collections.Generic;
using System.Globalization;
using CloudClient.Model;

namespace OneDriveItems
{
    /// <summary>
    /// One entry of a file's version list (id, lastModifiedDateTime, size, lastModifiedBy).
    /// </summary>
    internal class OneDriveFileVersion : FileVersion
    {
        public OneDriveFileVersion(Dictionary<string, object> version, OneDriveFile file)
        {
            Id = version["id"] as string;
            Name = file.Name;
            DateTime date;
            DateTime.TryParse(version["lastModifiedDateTime"] as string, null, DateTimeStyles.RoundtripKind, out date);
            Date = date;
            Size = version.ContainsKey("size") ? long.Parse(version["size"].ToString()) : 0;
            Dictionary<string, object> by = version.ContainsKey("lastModifiedBy") ? version["lastModifiedBy"] as Dictionary<string, object> : null;
            if (by != null && by.ContainsKey("user"))
            {
                User = ((Dictionary<string, object>)by["user"])["displayName"] as string;
            }
            RestoreSupported = true;
        }
    }
}
