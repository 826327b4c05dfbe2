using AirExplorer.Composer;
using System.Collections.Generic;
using AirExplorer.Listeners;

namespace AirExplorer.Dictionaries
{
    /// <summary>
    /// Builds a collaborator from a shared-folder member entry. The role is access_type[.tag].
    /// </summary>
    class DecoratorErrorDic : CloudClient.Model.Collaborator
    {
        public DecoratorErrorDic(Dictionary<string, object> res)
        {
            Dictionary<string, object> access_typeValue = res["access_type"] as Dictionary<string, object>;
            Role = access_typeValue[".tag"] as string;

            Dictionary<string, object> userValue = res["user"] as Dictionary<string, object>;
            Email = userValue["email"] as string;
            if (userValue.ContainsKey("display_name"))
            {
                Name = userValue["display_name"] as string;
            }
            else
            {
                // Members without a display name are shown by their email address.
                Name = Email;
            }
        }
    }
}
