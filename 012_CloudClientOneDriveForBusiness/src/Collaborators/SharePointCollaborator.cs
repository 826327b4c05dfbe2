using System.Collections;
using System.Collections.Generic;
using CloudClient.Model;

namespace Collaborators
{
    /// <summary>
    /// One permission of an item ("value" entry of {item}/permissions): the user it is granted to
    /// and its first role. Entries granted to nobody (links) keep a null Id.
    /// </summary>
    internal class SharePointCollaborator : Collaborator
    {
        public SharePointCollaborator(Dictionary<string, object> permission)
        {
            Dictionary<string, object> grantedTo = permission.ContainsKey("grantedTo") ? permission["grantedTo"] as Dictionary<string, object> : null;
            if (grantedTo == null || !grantedTo.ContainsKey("user"))
            {
                return;
            }
            Dictionary<string, object> user = (Dictionary<string, object>)grantedTo["user"];
            Id = permission["id"] as string;
            Name = user.ContainsKey("displayName") ? user["displayName"] as string : null;
            Email = user.ContainsKey("email") ? user["email"] as string : null;
            ArrayList roles = permission["roles"] as ArrayList;
            Role = roles != null && roles.Count > 0 ? roles[0] as string : null;
        }
    }
}
