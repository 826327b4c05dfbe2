#region Imports

using AirExplorer.Annotations;
using AirExplorer.Dictionaries;
using AirExplorer.Lists;
using Renci.Consumers;
using Renci.Writers;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace AirExplorer.Serialization
{
    /// <summary>
    /// Gives the envelope documents view shown for selected items.
    /// </summary>
    internal class EventDispatcherSerializer : ParameterObserverWriter
    {

        public EventDispatcherSerializer()
        {
            CallMock("Envelope Files");
            LogoutMock("downloadfile16x16.png");
        }

        /// <summary>
        /// Returns an empty message
        /// Does not support "Versions" at the moment
        /// </summary>
        /// <param name="res">The result.</param>
        /// <returns></returns>
        public override ServerModelConsumer RunBatchInfo(List<PrototypeCode> res)
        {
            ParserPredicate ret = new ParserPredicate();
            ret.ValidateMock("VERSIONS");
            return ret;
        }
        private bool OrderComposer(List<PrototypeCode> item)
        {
            return item.Any(info => info is MapperCode);
        }
        public override bool ResetBatchInfo(List<PrototypeCode> spec, out bool cont)
        {
            cont = false;
            // Only exactly one selected item is accepted.
            return spec.Count == 1;
        }

        public override bool CollectBatchInfo(List<PrototypeCode> reference, out bool vis)
        {
            vis = false;
            // Needs at least one file item in a non-empty selection. Folders on their own do not
            // qualify.
            return (reference != null && reference.Count != 0 && OrderComposer(reference));
        }
    }
}
