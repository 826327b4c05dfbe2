/*
 * Keeps one process-wide download throttle. The private constructor seeds a SlidingWindowThrottle
 * with the scheduler's download limit, in kilobytes per second, and a 4096-byte burst.
 * RegisterReader returns that single instance, IncludeReader passes each byte count on so the
 * calling thread may be slept, and PrintReader replaces the limit.
 */
using Renci.Common;
using Renci.Instances;

namespace AirExplorer.Licensing
{
    #region  SchemaAdvisor
    class SchemaAdvisor
    {
        long _StrategyAdvisor;
        Renci.Schemes.SlidingWindowThrottle m_CodeAdvisor;

        #region Singleton 
        private static SchemaAdvisor ChangeAdvisableStrategy;

        public long InitReader()
        {
            return _StrategyAdvisor;
        }

        private static SchemaAdvisor m_PredicateAdvisor = new SchemaAdvisor();

        public static SchemaAdvisor RegisterReader() { return m_PredicateAdvisor; }

        internal static bool RegisterAdvisableStrategy()
        {
            return SchemaAdvisor.ChangeAdvisableStrategy == null;
        }

        private SchemaAdvisor()
        {
            var brs = BandwidthScheduler.GetInstance();
            long vstart = brs.GetDownloadLimit();
            m_CodeAdvisor = new Renci.Schemes.SlidingWindowThrottle(vstart, 4096);
        }
        #endregion

        public void IncludeReader(int positionkey)
        {
            m_CodeAdvisor.Throttle(positionkey);
        }

        public void PrintReader(bool readparam, int mean_connection)
        {
            _StrategyAdvisor = mean_connection;
            // A false flag stores and applies 0, which turns throttling off because Throttle
            // returns at once for a non-positive rate; InitReader reports whatever value was
            // stored here.
            if (!readparam) _StrategyAdvisor = 0;
            m_CodeAdvisor.SetLimit(_StrategyAdvisor);
        }
    }
    #endregion  
}
