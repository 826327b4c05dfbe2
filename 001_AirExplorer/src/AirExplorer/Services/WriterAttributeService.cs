using Renci.Common;
using Renci.Instances;

namespace AirExplorer.Services
{
    #region WriterAttributeService
    class WriterAttributeService
    {
        long refAdvisor;
        Renci.Schemes.ConnectionObserverSchema _CollectionAdvisor;

        #region Singleton 

        internal static WriterAttributeService CheckAdvisableStrategy;

        public long LogoutReader() {
            return refAdvisor;
        }

        private static WriterAttributeService methodAdvisor = new WriterAttributeService();

        public static WriterAttributeService CompareReader() { return methodAdvisor; }

        private WriterAttributeService()
        {
            var brs = CustomerClient.CheckBroadcaster();
            long vstart = brs.CollectBroadcaster();
            _CollectionAdvisor = new Renci.Schemes.ConnectionObserverSchema(vstart, 40960);
        }

        internal static bool PostAdvisableStrategy() {
            return WriterAttributeService.CheckAdvisableStrategy == null;
        }

        #endregion

        public void RestartReader(int info_Position) {
            _CollectionAdvisor.CloneReader(info_Position);
        }

        public void AssetReader(bool isdef, int vis_start) {
            refAdvisor = vis_start;
            if (!isdef) refAdvisor = 0;
            _CollectionAdvisor.DefineReader(refAdvisor);
        }
    }

    #endregion
}
