/*
 * Presets a one-way sync that makes the right side match the left: left-only files are copied
 * right, right-only files are deleted, and a newer file on either side is copied right.
 */
using CloudClient.Sync;
using Renci.Common;
using Renci.Instances;

namespace AirExplorer.Expressions
{
	internal class MirrorSyncConfiguration : SyncConfiguration
	{
		public MirrorSyncConfiguration()
		{
			this.OnlyExistsOnLeft = SyncAction.CopyToRight;
			this.OnlyExistsOnRight = SyncAction.DeleteRight;
			this.LeftIsNewer = SyncAction.CopyToRight;
			this.RightIsNewer = SyncAction.CopyToRight;
			this.Description = AirExplorer.Filter.RuleListenerFilter.MoveTest().InterruptTest("MIRRORDESC");
			this.Name = AirExplorer.Filter.RuleListenerFilter.MoveTest().InterruptTest("MIRROR");
			// Must equal the string that SyncConfiguration.Load matches to recreate this class.
			this.m_SyncType = "Mirror";
			this.CompareHash = false;
			this.Filter = new PropertyUtilsInstance();
			this.EncryptionLevel = 0;
			this.EncryptionPassword = "";
		}
	}
}
