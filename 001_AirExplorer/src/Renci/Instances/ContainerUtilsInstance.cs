using AirExplorer.Annotations;
using AirExplorer.Dictionaries;
using AirExplorer.Filter;
using AirExplorer.Lists;
using Renci.Consumers;
using Renci.Writers;
using System.Collections.Generic;
using System.Linq;

namespace Renci.Instances
{
    /// <summary>
    /// Version history action. It is offered when the selection contains a MapperCode and applies
    /// to one item only.
    /// </summary>
    class ContainerUtilsInstance : ParameterObserverWriter
    {
        public ContainerUtilsInstance()
        {
            CallMock(RuleListenerFilter.MoveTest().InterruptTest("VERSIONSHISTORY"));
            LogoutMock("revisons16x16.png");
        }

        public override ServerModelConsumer RunBatchInfo(List<PrototypeCode> task)
        {
            ParserPredicate parser = new ParserPredicate();
            // The caption key is VERSIONSHISTORY, but the parser is given VERSIONS.
            parser.ValidateMock("VERSIONS");
            return parser;

        }

        private bool InitMock(List<PrototypeCode> param)
        {
            return param.Any(item => item is MapperCode);
        }


        public override bool ResetBatchInfo(List<PrototypeCode> item, out bool vis)
        {
            vis = false;
            // Exactly one item is required, and a null list throws.
            return item.Count == 1;
        }

        public override bool CollectBatchInfo(List<PrototypeCode> param, out bool second)
        {
            second = false;
            // Null or empty input gives false without calling InitMock.
            return (param != null && param.Count > 0 ? InitMock(param) : false);
        }
    }
}
