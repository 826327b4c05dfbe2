/*
 * A selection command labelled through CheckSetter("TAGS") with a tag icon. Running it does no
 * work on the items and only hands back a result marked "TAGS". One check accepts exactly one
 * selected item, and the other accepts any non-null, non-empty selection.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using AirExplorer.Annotations;
using System.Linq;
using Renci.Consumers;
using AirExplorer.Base;
using AirExplorer.Dictionaries;
using AirExplorer.Resolver;
using Renci.Exceptions;
using Renci.Common;
using Renci.Writers;

namespace AirExplorer.Expressions
{
    class WriterBaseExpression : ParameterObserverWriter
    {
        public WriterBaseExpression()
        {
            this.CallMock(AirExplorer.Listeners.AuthenticationInterpreterListener.CheckSetter("TAGS"));
            this.LogoutMock("tag16x16.png");
        }

        /// <summary>
        /// The selection is ignored. A fresh ParserPredicate is returned, marked with "TAGS"
        /// through ValidateMock.
        /// </summary>
        public override ServerModelConsumer RunBatchInfo(List<PrototypeCode> first)
        {
            ParserPredicate reg = new ParserPredicate();
            reg.ValidateMock("TAGS");
            return reg;
        }
        private bool SortVisitor(List<PrototypeCode> value)
        {
            return value.Any(item => item is TokenRegistry);
        }
        /// <summary>
        /// Returns true only when the list holds exactly one item, of any type, and caller is
        /// always false.
        /// </summary>
        public override bool ResetBatchInfo(List<PrototypeCode> item, out bool caller)
        {
            caller = false;

            return item.Count == 1;
        }
        /// <summary>
        /// Null and empty lists give false, and one or more items give true; ord is always false.
        /// </summary>
        public override bool CollectBatchInfo(List<PrototypeCode> value, out bool ord)
        {
            ord = false;
            if (value == null) return false;
            if (value.Count == 0) return false;
            return true;
        }
    }
}
