using System;
using System.Collections.Generic;
using System.Globalization;
using AirExplorer.Composer;
using AirExplorer.Lists;

namespace AirExplorer.Structs
{
    /// <summary>
    /// One version of a file from Graph's version list. Name and size fall back to the live item
    /// when the version does not carry them.
    /// </summary>
    internal class InitializerClassStruct : ClassClassComp
    {
        public InitializerClassStruct(Dictionary<string, object> config, MapperCode map)
        {
            OrderCallback(true);
            if (config.ContainsKey("originalFilename"))
            {
                Name = (config["originalFilename"] as string);
            }
            else
            {
                Name = map.Name;
            }
            Id = (config["id"] as string);
            if (config.ContainsKey("size"))
            {
                Size = long.Parse(config["size"].ToString());
            }
            else
            {
                Size = map.Size;
            }
            DateTime dateTime;
            // If the date fails to parse, Date stays DateTime.MinValue. The RoundtripKind style
            // keeps the UTC kind of an ISO string.
            DateTime.TryParse((string)config["lastModifiedDateTime"], null, DateTimeStyles.RoundtripKind, out dateTime);
            Date = dateTime;
            object value;
            Dictionary<string, object> dictionary = config.TryGetValue("lastModifiedBy", out value) ? value as Dictionary<string, object> : null;
            dictionary = (dictionary != null && dictionary.TryGetValue("user", out value)) ? value as Dictionary<string, object> : null;
            if (dictionary != null && dictionary.TryGetValue("displayName", out value))
            {
                User = (value as string);
            }
        }
    }
}
