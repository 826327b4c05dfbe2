/*
 * Wraps a control as a properties page under the fixed id COLLABORATORS. SavePage does no work and
 * returns the CloudResult converted from true.
 */
using System.Windows.Forms;
using CloudClient.Export;

namespace CloudClient.Model
{
    public class CollaboratorsPropertiesPage : PropertiesPage
    {
        public const string PAGEIDCOLLABORATORS = "COLLABORATORS";

        public CollaboratorsPropertiesPage(string pageName, UserControl pageControl)
        {
            PageId = PAGEIDCOLLABORATORS;
            PageName = pageName;
            UserControl = pageControl;
        }

        public override CloudResult SavePage()
        {
            return (CloudResult)true;
        }
    }
}
