using CloudClient.Export;
using CloudClient.Model;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CollaboratorsUi
{
    /// <summary>
    /// Sharing dialog listing who has access and with which role.
    /// The part's own copy (CollaboratorsUi/CollaboratorsPageView.cs) reads its role names from
    /// hidden strings; this is the plain copy, moved here from the program's filler (001
    /// AirExplorer/Properties/MethodCandidateProperty.cs) onto the shared model's and the part's names.
    /// </summary>
    class CollaboratorsPageView : CollaboratorsPage
    {
        public CollaboratorsPageView(ICloudItem item)
        {
            // Maps API role keys to their display text.
            _roles.Add(new KeyValuePair<string, string>("organizer", Utils.GetGlobalizationString("ORGANIZER")));
            _roles.Add(new KeyValuePair<string, string>("owner", Utils.GetGlobalizationString("OWNER")));
            _roles.Add(new KeyValuePair<string, string>("writer", Utils.GetGlobalizationString("WRITER")));
            _roles.Add(new KeyValuePair<string, string>("commenter", Utils.GetGlobalizationString("COMMENTER")));
            _roles.Add(new KeyValuePair<string, string>("reader", Utils.GetGlobalizationString("READER")));

            this._initialize(item);
        }

        protected override void _addCollaboratorsToList(List<Collaborator> collaboratorList)
        {
            foreach (Collaborator collaborator in collaboratorList)
            {
                ListViewItem lvi = new ListViewItem(new string[] { collaborator.Name, collaborator.Email, GetRoleText(collaborator.Role), "" });
                lvi.Tag = collaborator;
                this.listViewCollaboratos.Items.Add(lvi);
            }
        }

        /// <summary>
        /// Gives the display text for a known role; an unknown role is shown as given.
        /// </summary>
        private string GetRoleText(string role)
        {
            switch (role)
            {
                case "owner":
                    return Utils.GetGlobalizationString("OWNER");
                case "organizer":
                    return Utils.GetGlobalizationString("ORGANIZER");
                case "writer":
                    return Utils.GetGlobalizationString("WRITER");
                case "commenter":
                    return Utils.GetGlobalizationString("COMMENTER");
                case "reader":
                    return Utils.GetGlobalizationString("READER");
                default:
                    return role;
            }
        }
    }
}
