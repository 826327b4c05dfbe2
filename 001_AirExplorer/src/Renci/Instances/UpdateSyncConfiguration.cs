/*
 * Presets an additive one-way sync: left-only or left-newer files are copied right, and right-only
 * or right-newer files are left alone, so nothing is deleted.
 */
using CloudClient.Sync;
using Renci.Common;
using Renci.Instances;

namespace Renci.Instances
{
	internal class UpdateSyncConfiguration : SyncConfiguration
	{
		public UpdateSyncConfiguration()
		{
			this.OnlyExistsOnLeft = SyncAction.CopyToRight;
			this.OnlyExistsOnRight = SyncAction.NoAction;
			this.LeftIsNewer = SyncAction.CopyToRight;
			this.RightIsNewer = SyncAction.NoAction;
			this.Description = AirExplorer.Filter.RuleListenerFilter.MoveTest().InterruptTest("UPDATEDESC");
			this.Name = AirExplorer.Filter.RuleListenerFilter.MoveTest().InterruptTest("UPDATE");
			this.m_SyncType = "Update";
			this.CompareHash = false;
			this.Filter = new PropertyUtilsInstance();
			this.EncryptionLevel = 0;
			this.EncryptionPassword = "";
		}
	}
}
