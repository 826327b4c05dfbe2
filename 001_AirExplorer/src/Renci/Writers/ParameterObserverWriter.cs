using AirExplorer.Annotations;
using Renci.Consumers;
using System.Collections.Generic;

namespace Renci.Writers
{
    /// <summary>
    /// Base for a menu action. The first string is the icon file name and the second is the
    /// caption.
    /// </summary>
    public abstract class ParameterObserverWriter
    {
        private string m_PropertyPredicate;
        private string queuePredicate;
        /// <summary>
        /// Says whether the action applies to the selection. The out flag is a second result whose
        /// meaning is set by each subclass.
        /// </summary>
        public abstract bool CollectBatchInfo(List<PrototypeCode> key, out bool result);
        public abstract bool ResetBatchInfo(List<PrototypeCode> asset, out bool attr);
        public abstract ServerModelConsumer RunBatchInfo(List<PrototypeCode> def);

        public string AssetMock()
        {
            return m_PropertyPredicate;
        }

        protected void LogoutMock(string res)
        {
            m_PropertyPredicate = res;
        }

        public string CompareMock()
        {
            return queuePredicate;
        }

        public void CallMock(string setup)
        {
            queuePredicate = setup;
        }
    }
}
