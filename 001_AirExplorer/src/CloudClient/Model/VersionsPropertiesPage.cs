/*
 * A properties page with id VERSIONS that shows a VersionsPage for the given file; it has nothing
 * to save, so SavePage always succeeds.
 */
using System;
using System.Windows.Forms;
using CloudClient.Model;

namespace CloudClient.Model
{
    public class VersionsPropertiesPage : PropertiesPage
    {
        public const String PAGEIDVERSIONS = "VERSIONS";

        #region Constructors

        public VersionsPropertiesPage(String PageName, ICloudFile cloudItem, bool anyVersion = false)
            : base()
        {

            this.PageId = VersionsPropertiesPage.PAGEIDVERSIONS;
            this.PageName = PageName;
            // anyVersion is passed through and folds the list into a single column.
            this.UserControl = new VersionsPage(cloudItem, anyVersion);
        }

        #endregion

        #region IPage Members

        public override CloudResult SavePage()
        {
            return true;
        }

        #endregion
    }
}
