/*
 * A selection command labelled through CheckSetter("METADATA") with a metadata icon. Running it
 * performs no action on the items and returns a result marked "METADATA". One check accepts
 * exactly one selected item, and the other accepts any non-null, non-empty selection.
 */
using AirExplorer.Base;
using System.Collections.Generic;
using AirExplorer.Annotations;
using System.Linq;
using Renci.Exceptions;
using Renci.Consumers;
using Renci.Writers;
using AirExplorer.Dictionaries;
using AirExplorer.Resolver;
using Renci.Common;

namespace Renci.Consumers
{
    class PageModelConsumer : ParameterObserverWriter
    {
        public PageModelConsumer()
        {
            this.CallMock(AirExplorer.Listeners.AuthenticationInterpreterListener.CheckSetter("METADATA"));
            this.LogoutMock("metadata16x16.png");
        }

        /// <summary>
        /// The selection is ignored. A fresh ParserPredicate is returned, marked with "METADATA"
        /// through ValidateMock.
        /// </summary>
        public override ServerModelConsumer RunBatchInfo(List<PrototypeCode> first)
        {
            ParserPredicate reg = new ParserPredicate();
            reg.ValidateMock("METADATA");
            return reg;
        }

        private bool MoveVisitor(List<PrototypeCode> asset)
        {
            return asset.Any(item => item is TokenRegistry);
        }
        /// <summary>
        /// Returns true only for a list of exactly one item, of any type, and attr is always false.
        /// </summary>
        public override bool ResetBatchInfo(List<PrototypeCode> item, out bool attr)
        {
            attr = false;

            return item.Count == 1;
        }
        /// <summary>
        /// Null and empty lists give false, and any other list gives true; b is always false.
        /// </summary>
        public override bool CollectBatchInfo(List<PrototypeCode> i, out bool b)
        {
            b = false;
            if (i == null) return false;
            if (i.Count == 0) return false;
            return true;
        }
    }
}
