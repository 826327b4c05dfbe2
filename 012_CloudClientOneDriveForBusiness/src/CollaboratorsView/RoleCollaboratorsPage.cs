/*
 * Lists the collaborators of a cloud item with localized role names. The constructor fills the
 * inherited role list with owner and user entries before handing the item to the base
 * initialization. Each collaborator then becomes one list row whose role column is translated by
 * GetRoleName.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


using CloudClient.Export;
using CloudClient.Model;

namespace CollaboratorsView
{
    internal class RoleCollaboratorsPage : CollaboratorsPage
    {
        public RoleCollaboratorsPage(ICloudItem item) : base()
        {
            // Set roles
            _roles.Add(new KeyValuePair<string, string>("owner", Utils.GetGlobalizationString("lang_Owner") ));
            _roles.Add(new KeyValuePair<string, string>("user", Utils.GetGlobalizationString("lang_User") ));
            
            // The roles are added before this call, so they are already present when the base
            // initialization runs.
            base._initialize(item);
        }

        protected override void _addCollaboratorsToList(System.Collections.Generic.List<Collaborator> collaboratorList)
        {
            foreach (var collaborator in collaboratorList)
            {
                // The fourth column is left empty.
                var row = new ListViewItem(new String[]{collaborator.Name, 
                collaborator.Email, GetRoleName(collaborator.Role), "" });
                // The row keeps its Collaborator in Tag, so a selected row can be traced back to
                // its source object.
                row.Tag = collaborator;
                this.listViewCollaboratos.Items.Add(row);
            }
        }
        
        private String GetRoleName(string role)
        {
            switch (role)
            {
                case "owner":
                    return Utils.GetGlobalizationString("lang_Owner");

                case "user":
                    return Utils.GetGlobalizationString("lang_User");
                    
                // guestUser gets a label here but is not one of the roles offered in the
                // constructor.
                case "guestUser":
                    return Utils.GetGlobalizationString("lang_GuestUser");

                // Unrecognized roles are shown as their raw string.
                default:
                    return role;
            }
        }

    }
}
