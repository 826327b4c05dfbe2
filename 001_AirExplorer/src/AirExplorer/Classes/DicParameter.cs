using System;
using System.Globalization;
using System.Collections.Generic;
using AirExplorer.Classes;
using AirExplorer.Lists;
using AirExplorer.Composer;
using Renci.Consumers;
using Renci.Upstream;
using Renci.Instances;
namespace AirExplorer.Classes
{
    /// <summary>
    /// One file revision. Name and size fall back to the current file's values when the revision
    /// entry omits them.
    /// </summary>
    class DicParameter : ClassClassComp
    {
        public DicParameter(Dictionary<string, object> info, MapperCode counter)
        {
            OrderCallback(true);
            if (info.ContainsKey("name"))
            {
                Name = info["name"] as string;
            }
            else
            {
                Name = counter.Name;
            }
            Id = info["rev"] as string;
            if (info.ContainsKey("size"))
            {
                Size = long.Parse(info["size"].ToString());
            }
            else
            {
                Size = counter.Size;
            }
            DateTime time;
            // A missing or unparseable client_modified leaves Date at DateTime.MinValue. The UTC
            // "Z" kind is preserved.
            DateTime.TryParse(info.ContainsKey("client_modified") ? (string)info["client_modified"] : null, null, DateTimeStyles.RoundtripKind , out time);
            Date = time;
            User = "";
        }
    }
}
