/*
 * Presets a two-way sync: a file missing on one side is copied there, and the side holding the
 * newer copy overwrites the other, so nothing is deleted.
 */
using CloudClient.Sync;
using Renci.Instances;

namespace Renci.Common
{
	internal class BidirectionalSyncConfiguration : SyncConfiguration
	{
		public BidirectionalSyncConfiguration()
		{
			this.OnlyExistsOnLeft = SyncAction.CopyToRight;
			this.OnlyExistsOnRight = SyncAction.CopyToLeft;
			this.LeftIsNewer = SyncAction.CopyToRight;
			this.RightIsNewer = SyncAction.CopyToLeft;
			this.Description = AirExplorer.Filter.RuleListenerFilter.MoveTest().InterruptTest("BIDIRECTIONALDESC");
			this.Name = AirExplorer.Filter.RuleListenerFilter.MoveTest().InterruptTest("BIDIRECTIONAL");
			// Written as the Type attribute, which Load matches to recreate this class.
			this.m_SyncType = "Bidirectional";
			this.CompareHash = false;
			this.Filter = new PropertyUtilsInstance();
			this.EncryptionLevel = 0;
			this.EncryptionPassword = "";
		}
	}
}
