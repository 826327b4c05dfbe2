/*
 * Fills Id, Role, Name and Email from a parsed JSON dictionary; "id" and "role" are read
 * unconditionally, while the other keys are checked first.
 */
using AirExplorer.Composer;
using System;
using System.Collections.Generic;

namespace AirExplorer.Classes
{
    class VisitorRule : GetterPredicate
    {
        public VisitorRule(Dictionary<string, Object> asset)
        {
            Id = asset["id"] as string;
            Role = asset["role"] as string;

            // Name prefers "name" and falls back to "type"; if neither key exists, Name is not
            // assigned here.
            if (asset.ContainsKey("name"))
                Name = asset["name"] as string;
            else if (asset.ContainsKey("type")) Name = asset["type"] as string;

            if (asset.ContainsKey("emailAddress"))
                Email = asset["emailAddress"] as string;
        }
    }
}
