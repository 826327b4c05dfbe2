using AirExplorer.Annotations;
using AirExplorer.Dictionaries;
using AirExplorer.Filter;
using AirExplorer.Lists;
using Renci.Consumers;
using Renci.Writers;
using System.Collections.Generic;
using System.Linq;

namespace AirExplorer.Classes
{
    /// <summary>
    /// Collaborators action. It is offered when the selection contains an AccountTokenList and
    /// applies to one item only.
    /// </summary>
    class StrategyAnnotationClass : ParameterObserverWriter
    {
        public StrategyAnnotationClass()
        {
            CallMock(RuleListenerFilter.MoveTest().InterruptTest("COLLABORATORS"));
            LogoutMock("collaborators16x16.png");
        }

        public override ServerModelConsumer RunBatchInfo(List<PrototypeCode> spec)
        {
            ParserPredicate parser = new ParserPredicate();
            parser.ValidateMock("COLLABORATORS");
            return parser;

        }

        private bool PrintMock(List<PrototypeCode> def)
        {
            return def.Any(item => item is AccountTokenList);
        }

        public override bool ResetBatchInfo(List<PrototypeCode> reference, out bool attr)
        {
            attr = false;
            // Enabled only for exactly one selected item. A null list throws here, unlike
            // CollectBatchInfo.
            return reference.Count == 1;
        }

        public override bool CollectBatchInfo(List<PrototypeCode> setup, out bool result)
        {
            result = false;
            // A null or empty selection returns false before Any is reached.
            return (setup != null && setup.Count > 0 ? PrintMock(setup) : false);
        }
    }
}
