/*
 * Keeps one process-wide upload throttle. The private constructor seeds a SlidingWindowThrottle
 * with the scheduler's upload limit, in kilobytes per second, and a 40960-byte burst.
 * CompareReader returns the single instance, RestartReader feeds byte counts to it, and
 * AssetReader sets a new limit.
 */
using Renci.Common;
using Renci.Instances;

namespace AirExplorer.Services
{
    #region WriterAttributeService
    class WriterAttributeService
    {
        long refAdvisor;
        Renci.Schemes.SlidingWindowThrottle _CollectionAdvisor;

        #region Singleton 

        internal static WriterAttributeService CheckAdvisableStrategy;

        public long LogoutReader() {
            return refAdvisor;
        }

        private static WriterAttributeService methodAdvisor = new WriterAttributeService();

        public static WriterAttributeService CompareReader() { return methodAdvisor; }

        private WriterAttributeService()
        {
            var brs = BandwidthScheduler.GetInstance();
            long vstart = brs.GetUploadLimit();
            _CollectionAdvisor = new Renci.Schemes.SlidingWindowThrottle(vstart, 40960);
        }

        internal static bool PostAdvisableStrategy() {
            return WriterAttributeService.CheckAdvisableStrategy == null;
        }

        #endregion

        public void RestartReader(int info_Position) {
            _CollectionAdvisor.Throttle(info_Position);
        }

        public void AssetReader(bool isdef, int vis_start) {
            refAdvisor = vis_start;
            // With isdef false the limit becomes 0, which disables throttling because Throttle
            // returns immediately for a non-positive rate; LogoutReader returns this stored value.
            if (!isdef) refAdvisor = 0;
            _CollectionAdvisor.SetLimit(refAdvisor);
        }
    }

    #endregion
}
