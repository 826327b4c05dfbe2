/*
 * Fills a collaborators list view from a list of Collaborator objects. The constructor passes the
 * cloud item to the inherited _initialize. The overridden _addCollaboratorsToList adds one row per
 * collaborator and keeps the model object on the row. GetRoleDisplayName turns a role string into
 * a localized label by testing it against five fixed values in turn.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using CloudClient.Model;
using CloudClient.Export;
using KS;

namespace CollaboratorsUi
{
    internal class CollaboratorsPageView : CloudClient.Model.CollaboratorsPage
    {
        // The role names this page offers are hidden strings (see GetRoleDisplayName), so _roles stays empty.
        public CollaboratorsPageView(CloudClient.Model.ICloudItem cloudItem)
        {
            // The inherited _initialize receives the item as given; nothing is checked or stored
            // in this class.
            _initialize(cloudItem);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void _addCollaboratorsToList(List<CloudClient.Model.Collaborator> collaboratorList)
        {
            foreach (CloudClient.Model.Collaborator collaborator in collaboratorList)
            {
                // The cells are name, email, role label, and an empty string that fills the fourth
                // column.
                ListViewItem listViewItem = new ListViewItem(new string[]
                {
                    collaborator.Name,
                    collaborator.Email,
                    this.GetRoleDisplayName(collaborator.Role),
                    ""
                });
                // Tag keeps the Collaborator itself, so code that handles a selected row can reach
                // the model object.
                listViewItem.Tag = collaborator;
                // Existing items are not cleared, so calling this twice with the same list adds
                // each collaborator twice.
                this.listViewCollaboratos.Items.Add(listViewItem);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetRoleDisplayName(string pRole)
        {
            // The tests run in order and the first match returns. Each matched role gets its label
            // from Utils.GetGlobalizationString.
            if (pRole == AppStrings.GetString(9534))
            {
                return Utils.GetGlobalizationString(AppStrings.GetString(9548));
            }
            if (pRole == AppStrings.GetString(9490))
            {
                return Utils.GetGlobalizationString(AppStrings.GetString(9512));
            }
            if (pRole == AppStrings.GetString(9562))
            {
                return Utils.GetGlobalizationString(AppStrings.GetString(9578));
            }
            if (pRole == AppStrings.GetString(9594))
            {
                return Utils.GetGlobalizationString(AppStrings.GetString(9616));
            }
            if (pRole == AppStrings.GetString(3396))
            {
                return Utils.GetGlobalizationString(AppStrings.GetString(9638));
            }
            // A role that matches none of the five, including null, is returned unchanged, so it
            // shows as its raw value.
            return pRole;
        }
    }
}
