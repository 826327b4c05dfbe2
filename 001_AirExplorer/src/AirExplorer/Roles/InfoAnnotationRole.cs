using System.Collections;
using System.Collections.Generic;
using AirExplorer.Composer;

namespace AirExplorer.Roles
{
    /// <summary>
    /// One sharing permission read from a Graph permission object. Entries without grantedTo are
    /// skipped and leave every field unset.
    /// </summary>
    internal class InfoAnnotationRole : GetterPredicate
    {
        public InfoAnnotationRole(Dictionary<string, object> instance)
        {
            if (!instance.ContainsKey("grantedTo"))
            {
                return;
            }
            Id = (instance["id"] as string);
            // Only the first role is kept, which assumes "roles" is not empty.
            ArrayList arrayList = PublisherAnnotationRole.PrintOrder((ArrayList)instance["roles"]);
            Role = (arrayList[0] as string);
            Dictionary<string, object> dictionary = instance["grantedTo"] as Dictionary<string, object>;
            dictionary = (dictionary != null && dictionary.ContainsKey("user")) ? (dictionary["user"] as Dictionary<string, object>) : null;
            if (dictionary == null)
            {
                return;
            }
            if (dictionary.ContainsKey("displayName"))
            {
                Name = dictionary["displayName"].ToString();
                // No email is read, so Email repeats the display name. If there is no display
                // name, both fall back to the user id.
                Email = Name;
                return;
            }
            Name = dictionary["id"].ToString();
            Email = Name;
        }
    }
}
