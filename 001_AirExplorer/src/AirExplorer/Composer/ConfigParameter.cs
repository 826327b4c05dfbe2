using System;
using System.Collections.Generic;

using AirExplorer.Lists;
using AirExplorer.Serialization;

namespace AirExplorer.Composer
{
	internal class ConfigParameter : ClassClassComp
	{
		private string m_RegParameter;
		public ConfigParameter(Dictionary<string, object> i, MapperCode map)
		{
			OrderCallback(false);
			Name = i["name"] as string;
			
			// Content and summary documents are always saved with a .pdf extension, which is added
			// unless it is already present.
			bool isPDF = Name.ToUpper().EndsWith(".PDF");
			string type = i["type"] as string;
			if ("content".Equals(type) || "summary".Equals(type))
			{
				if (!isPDF)
				{
					Name += ".pdf";
				}
			}
			// This check is case-sensitive, unlike the PDF one, so "A.ZIP" becomes "A.ZIP.zip".
			if ("zip".Equals(type) && !Name.EndsWith(".zip"))
			{
				Name += ".zip";
			}
			
			Id = i["documentId"] as string;
			m_RegParameter = i["uri"] as string;
		}
	}
}
