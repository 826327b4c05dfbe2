/*
 * Presets a one-way sync like Mirror, except that nothing happens when the right copy is newer.
 * Newer right-side files survive, while right-only files are still deleted.
 */
using CloudClient.Sync;
using Renci.Common;
using Renci.Instances;

namespace AirExplorer.Lists
{
	internal class MirrorUpdateSyncConfiguration : SyncConfiguration
	{
		public MirrorUpdateSyncConfiguration()
		{
			this.OnlyExistsOnLeft = SyncAction.CopyToRight;
			this.OnlyExistsOnRight = SyncAction.DeleteRight;
			this.LeftIsNewer = SyncAction.CopyToRight;
			this.RightIsNewer = SyncAction.NoAction;
			this.Description = AirExplorer.Filter.RuleListenerFilter.MoveTest().InterruptTest("MIRRORUPDATEDESC");
			this.Name = AirExplorer.Filter.RuleListenerFilter.MoveTest().InterruptTest("MIRRORUPDATE");
			// Load recognizes this exact Type string when it rebuilds this class from XML.
			this.m_SyncType = "MirrorUpdate";
			this.CompareHash = false;
			this.Filter = new PropertyUtilsInstance();
			this.EncryptionLevel = 0;
			this.EncryptionPassword = "";
		}
	}
}
