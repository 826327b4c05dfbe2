/*
 * A lock/unlock command for the TokenRegistry items in a selection; other item types are skipped.
 * ResetBatchInfo switches the label between LOCK and UNLOCK depending on whether any selected
 * TokenRegistry reports DestroyVisitor() as true. RunBatchInfo makes the same test: if it holds,
 * it calls VerifyVisitor on every TokenRegistry. Otherwise it shows a FormLock dialog and, on OK,
 * locks each one with the chosen duration and download setting. The first failing result is
 * returned at once, and otherwise a ParserPredicate.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Renci.Writers;
using AirExplorer.Annotations;
using Renci.Consumers;
using Renci.Instances;
using AirExplorer.Resolver;
using AirExplorer.Dictionaries;
using Renci.Exceptions;

namespace Renci.Common
{
    class RuleRegistry : ParameterObserverWriter
    {
        public RuleRegistry()
        {
            this.CallMock(AirExplorer.Listeners.AuthenticationInterpreterListener.CheckSetter("LOCK"));
            this.LogoutMock("lockfile16x16.png");
        }

        /// <summary>
        /// In a mixed selection, one item with DestroyVisitor() true sends every TokenRegistry
        /// through VerifyVisitor, including those for which it is false.
        /// </summary>
        public override ServerModelConsumer RunBatchInfo(List<PrototypeCode> spec)
        {
            if (ViewVisitor(spec))
            {
                foreach (PrototypeCode item in spec)
                {
                    if (item is TokenRegistry)
                    {
                        ServerModelConsumer resAux = (item as TokenRegistry).VerifyVisitor();
                        // The bool conversion of the result is its success flag. On the first
                        // failure the remaining items are not processed.
                        if (!(bool)resAux) return resAux;
                    }
                }
            }
            else
            {
                // The dialog is disposed after use. Cancelling it does nothing and still returns a
                // ParserPredicate.
                using (FormLock frmLocker = new FormLock())
                {
                    if (frmLocker.ShowDialog() == DialogResult.OK)
                    {
                        foreach (PrototypeCode item in spec)
                        {
                            if (item is TokenRegistry)
                            {
                                // All items get the same duration and download flag read from the
                                // one dialog.
                                ServerModelConsumer resAux = (item as TokenRegistry).Lock(frmLocker.GetDuration(), frmLocker.GetDisableDownload());
                                if (!(bool)resAux) return resAux;
                            }
                        }
                    }
                }
            }

            return new ParserPredicate();
        }

        private bool ViewVisitor(List<PrototypeCode> info)
        {
            return info.Any(item => item is TokenRegistry && (item as TokenRegistry).DestroyVisitor());
        }
        private bool DeleteVisitor(List<PrototypeCode> def)
        {
            return def.Any(item => item is TokenRegistry);
        }
        /// <summary>
        /// Returns false when no TokenRegistry is selected. Otherwise it sets the label, UNLOCK if
        /// any item reports DestroyVisitor() true and LOCK if none does, and sets b to true.
        /// </summary>
        public override bool ResetBatchInfo(List<PrototypeCode> setup, out bool b)
        {
            b = false;

            if (!DeleteVisitor(setup)) return false;

            if (ViewVisitor(setup))
            {
                this.CallMock(AirExplorer.Listeners.AuthenticationInterpreterListener.CheckSetter("UNLOCK"));
            }
            else
            {
                this.CallMock(AirExplorer.Listeners.AuthenticationInterpreterListener.CheckSetter("LOCK"));
            }
            b = true;
            return true;
        }
        public override bool CollectBatchInfo(List<PrototypeCode> first, out bool vis)
        {
            vis = false;
            // Null and empty lists give false, and any non-empty list gives true regardless of
            // item types.
            if (first == null) return false;
            if (first.Count == 0) return false;
            // We just need to check that there's at least one selection.
            return true;
        }
    }
}
