using AirExplorer.Composer;
using AirExplorer.Lists;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Renci.Common
{
	/// <summary>
	/// Basic information about a OneDrive For Business File
	/// </summary>
	internal class PropertyRole : ClassClassComp
	{
		public PropertyRole(Dictionary<String, Object> last, MapperCode visitor)
		{
			OrderCallback(true);
			//Required fields
			//file name
			if (last.ContainsKey("originalFilename"))
			{
				// The original file name takes precedence; otherwise the name from the existing
				// item is kept.
				Name = last["originalFilename"] as String;
			}
			else
			{
				Name = visitor.Name;
			}
			Id = last["id"] as String;

			//file size
			if (last.ContainsKey("size"))
			{
				Size = Int64.Parse(last["size"].ToString());
			}
			else
			{
				Size = visitor.Size;
			}

			//last modified date
			DateTime.TryParse((String)last["lastModifiedDateTime"], null, DateTimeStyles.RoundtripKind, out DateTime d);
			Date = d;

			//The account that made the last modification
			Dictionary<String, Object> u = last["lastModifiedBy"] as Dictionary<String, Object>;
			// The modifier may have no user entry, for example when the change was made by an
			// application.
			if (u.ContainsKey("user"))
			{
				u = u["user"] as Dictionary<String, Object>;
				User = u["displayName"] as String;
			}
		}
	}
}
