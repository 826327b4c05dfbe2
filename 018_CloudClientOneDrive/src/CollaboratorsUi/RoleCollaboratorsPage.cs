/*
 * Shows an item's collaborators in a list view with their roles turned into localized text, and
 * offers write and read as the roles that can be chosen.
 */
using System.Collections.Generic;
using CloudClientOneDrive;
using CloudClient.Model;
using CloudClient.Export;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using Microsoft.Win32;

namespace CollaboratorsUi
{
    class RoleCollaboratorsPage : CollaboratorsPage
    {
        public RoleCollaboratorsPage(ICloudItem item)
        {
            _roles.Add(new KeyValuePair<string, string>("write", Utils.GetGlobalizationString("WriteAccess")));
            _roles.Add(new KeyValuePair<string, string>("read", Utils.GetGlobalizationString("ReadAccess")));
            // Runs after the roles are added, so they are already in place when it runs.
            _initialize(item);
        }

        protected override void _addCollaboratorsToList(List<Collaborator> collaboratorList)
        {
            foreach (var item in collaboratorList)
            {
                // Columns are name, email and translated role, with the fourth left blank.
                ListViewItem li = new ListViewItem(new string[] { item.Name, item.Email, TranslateRole(item.Role), "" });
                // The row keeps its Collaborator so later handling can get it back from the
                // selected item.
                li.Tag = item;
                listViewCollaboratos.Items.Add(li);
            }
        }

        private string TranslateRole(string role)
        {
            switch (role)
            {
                case "write":
                    return Utils.GetGlobalizationString("WriteAccess");
                case "read":
                    return Utils.GetGlobalizationString("ReadAccess");
                case "owner":
                    return Utils.GetGlobalizationString("OnwerAccess");
            }

            // Unknown roles are shown as given; "owner" is translated but is not among the
            // selectable roles.
            return role;
        }
    }
}
