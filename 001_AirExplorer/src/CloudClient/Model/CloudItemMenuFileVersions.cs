/*
 * Adds a version-history entry to the item menu. The entry is visible when the selection holds at
 * least one file and enabled only when exactly one item is selected. Executing it does no work
 * itself: it returns a success result tagged "VERSIONS" for the caller to act on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CloudClient.Model
{
    public class CloudItemMenuFileVersions : CloudItemMenu
    {
        public CloudItemMenuFileVersions()
        {
            Caption = Localization2.Localizer.GetInstance().Translate("VERSIONSHISTORY");
            IconId = "revisons16x16.png";
        }
        public override CloudResult ExecuteFor(List<ICloudItem> cloudItems)
        {
            return new CloudResultOk() { ResultInfo = "VERSIONS" };
        }

        private bool ContainsCloudFile(List<ICloudItem> cloudItems)
        {
            return cloudItems.Any(item => item is ICloudFile);
        }

        public override bool IsEnabledFor(List<ICloudItem> cloudItems, out bool isCached)
        {
            isCached = false;
            // Only the count is checked here, so a multi-selection that contains a file shows the
            // entry but greys it out.
            return cloudItems.Count == 1;
        }
        public override bool IsVisibleFor(List<ICloudItem> cloudItems, out bool isCached)
        {
            isCached = false;
            return (cloudItems != null && cloudItems.Count != 0 && ContainsCloudFile(cloudItems));
        }
    }
}
