/*
 * Builds a file version entry from a JSON dictionary, taking the name and size from the given
 * MapperCode when those keys are absent.
 */
using System;
using System.Collections.Generic;
using AirExplorer.Lists;
using AirExplorer.Composer;
using System.Globalization;

namespace Renci.Instances
{
    class FieldUtilsInstance : ClassClassComp
    {
        public FieldUtilsInstance(Dictionary<string, object> first, MapperCode selection) {
			OrderCallback ( true ) ;
			if ( first.ContainsKey ( "name" ) ) {
				Name = first [ "name" ] as string ;
			}
			else {
				Name = selection.Name ;
			}
			Id = first[ "id" ] as string;
            if (first.ContainsKey("size")) {
                Size = long.Parse(first["size"].ToString());
            }
            else {
                Size = selection.Size;
            }
            DateTime value;
			// A null or unparseable modified_at leaves Date at DateTime.MinValue, but a missing
			// modified_at or modified_by key throws.
			DateTime.TryParse ( (string)first["modified_at"] , null , DateTimeStyles.RoundtripKind , out value );
			Date = value ;
			// modified_by must be a dictionary holding a name key, or the next line throws.
			first = (first["modified_by"] as Dictionary<String, Object>);
			User = first[ "name" ] as String;
		}
	}
}
