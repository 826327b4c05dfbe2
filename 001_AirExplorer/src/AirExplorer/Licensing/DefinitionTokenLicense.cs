using AirExplorer.Composer;
using AirExplorer.Serialization;
using System;
using System.Collections.Generic;

namespace AirExplorer.Licensing
{
    /// <summary>
    /// Metadata for a file version. Name and size fall back to the owning file when the entry lacks
    /// them.
    /// </summary>
    class DefinitionTokenLicense : ClassClassComp
    {
        private string printerRule;
        
        public string InterruptProperty()
        {
            return this.printerRule;
        }

        private void ComputeProperty(string value)
        {
            this.printerRule = value;
        }

        public DefinitionTokenLicense(Dictionary<string, object> spec, AirExplorer.Lists.MapperCode pred) : base()
        {
            OrderCallback(false);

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
