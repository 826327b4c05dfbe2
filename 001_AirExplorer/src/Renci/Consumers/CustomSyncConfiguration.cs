/*
 * Supplies default actions for a user-defined sync. Load overwrites all four with the stored
 * values, so these defaults matter only when the class is constructed directly.
 */
using CloudClient.Sync;
using Renci.Common;
using Renci.Instances;

namespace Renci.Consumers
{
	internal class CustomSyncConfiguration : SyncConfiguration
	{
		public CustomSyncConfiguration()
		{
			this.OnlyExistsOnLeft = SyncAction.CopyToRight;
			this.OnlyExistsOnRight = SyncAction.DeleteRight;
			this.LeftIsNewer = SyncAction.CopyToRight;
			this.RightIsNewer = SyncAction.NoAction;
			this.Description = AirExplorer.Filter.RuleListenerFilter.MoveTest().InterruptTest("CUSTOMDESC");
			this.Name = AirExplorer.Filter.RuleListenerFilter.MoveTest().InterruptTest("CUSTOM");
			// Load has no branch for this string; its fallback branch builds this class instead.
			this.m_SyncType = "Custom";
			this.CompareHash = false;
			this.Filter = new PropertyUtilsInstance();
			this.EncryptionLevel = 0;
			this.EncryptionPassword = "";
		}
	}
}
