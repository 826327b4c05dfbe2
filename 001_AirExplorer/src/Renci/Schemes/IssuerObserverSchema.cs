/*
 * Resolves name collisions for a list of PrototypeCode source items being placed into a target
 * AccountTokenList, asking the user through a command box when no choice is set. On the first
 * ResetParser call, StartParser builds the entries: each MapperCode is kept when the target holds
 * its name, and each AccountTokenList is walked recursively by ManageParser against the same-named
 * target child. ResetParser finds the entry for an item and returns its stored choice, a preset
 * choice, or the answer from SetupParser. EnableParser can add entries directly. When the flag
 * read by OrderParser is set, a "for all" answer also becomes the preset for later items.
 */
using System.Collections.Generic;
using AirExplorer.Annotations;
using AirExplorer.Filter;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Serialization;
using CloudClient;
using PSTaskDialog;

namespace Renci.Schemes
{
    internal class IssuerObserverSchema
    {
        /// <summary>
        /// Collision entries; null until first needed, and reset to null when a build fails, so the
        /// next ResetParser rebuilds them.
        /// </summary>
        private List<PrinterDispatcherSerializer> _InterceptorDatabase;

        private AccountTokenList parameterDatabase;

        private List<PrototypeCode> _RegistryDatabase;

        /// <summary>
        /// Preset choice; when not NotSelected, it is applied to every matched entry without a
        /// dialog.
        /// </summary>
        private ConflictOptions _WatcherDatabase;

        /// <summary>
        /// Read by OrderParser and set by ConnectParser. When true, the "for all" text is shown
        /// even with one pending entry, and a checked "for all" answer becomes the preset.
        /// </summary>
        private bool _InstanceDatabase;

        [System.Runtime.CompilerServices.SpecialName]
        public bool OrderParser()
        {
            return this._InstanceDatabase;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void ConnectParser(bool setdef)
        {
            this._InstanceDatabase = setdef;
        }

        public IssuerObserverSchema(AccountTokenList spec, List<PrototypeCode> visitor, ConflictOptions template = ConflictOptions.NotSelected)
        {
            this.parameterDatabase = spec;
            this._RegistryDatabase = visitor;
            this._WatcherDatabase = template;
            this.ConnectParser(false);
        }

        /// <summary>
        /// Builds the entry list from the source items; items that are neither MapperCode nor
        /// AccountTokenList are ignored.
        /// </summary>
        private void StartParser()
        {
            this._InterceptorDatabase = new List<PrinterDispatcherSerializer>();
            foreach (PrototypeCode p in this._RegistryDatabase)
            {
                if (p is MapperCode)
                {
                    string b = p.Name;
                    if (this.parameterDatabase.InitMap(b) != null)
                    {
                        PrinterDispatcherSerializer printerDispatcherSerializer = new PrinterDispatcherSerializer(this.parameterDatabase, p);
                        this._InterceptorDatabase.Add(printerDispatcherSerializer);
                    }
                }
                else if (p is AccountTokenList)
                {
                    this.ManageParser(this.parameterDatabase, p as AccountTokenList);
                }
            }
        }

        /// <summary>
        /// Pairs source folder visitor with the same-named child of item, adds an entry for each of
        /// its files that the child already holds, then recurses into the subfolders from
        /// DestroyMap. A missing child skips the subtree.
        /// </summary>
        private void ManageParser(AccountTokenList item, AccountTokenList visitor)
        {
            try
            {
                item.PopMap();
                AccountTokenList accountTokenList = item.PrintMap(visitor.Name);
                if (accountTokenList == null)
                {
                    return;
                }
                accountTokenList.PopMap();
                foreach (MapperCode mapperCode3 in visitor.Files)
                {
                    if (accountTokenList.InitMap(mapperCode3.Name) != null)
                    {
                        PrinterDispatcherSerializer item2 = new PrinterDispatcherSerializer(accountTokenList, mapperCode3);
                        this._InterceptorDatabase.Add(item2);
                    }
                }
                foreach (AccountTokenList visitor2 in visitor.DestroyMap())
                {
                    // item.PrintMap(visitor.Name) is the same child searched above, so each
                    // subfolder is looked up one level deeper.
                    this.ManageParser(item.PrintMap(visitor.Name), visitor2);
                }
            }
            catch
            {
                // On any failure the partial list is dropped and the exception rethrown; it leaves
                // ResetParser with the lock released, and the next call starts over.
                this._InterceptorDatabase = null;
                throw;
            }
        }

        /// <summary>
        /// Counts entries still without a choice, for the "for all" label.
        /// </summary>
        private int PostParser()
        {
            int num = 0;
            foreach (PrinterDispatcherSerializer printerDispatcherSerializer in this._InterceptorDatabase)
            {
                if (printerDispatcherSerializer.ruleDatabase == ConflictOptions.NotSelected)
                {
                    num++;
                }
            }
            return num;
        }

        /// <summary>
        /// The lock serializes callers, so the list is built once and one dialog runs at a time.
        /// The first entry whose Source equals asset under == is used; an item with no entry gets
        /// NoConflict.
        /// </summary>
        public ConflictOptions ResetParser(PrototypeCode asset)
        {
            ConflictOptions result;
            lock (this)
            {
                if (this._InterceptorDatabase == null)
                {
                    this.StartParser();
                }
                foreach (PrinterDispatcherSerializer m_CollectionParam in this._InterceptorDatabase)
                {
                    if (m_CollectionParam.Source == asset)
                    {
                        if (this._WatcherDatabase != ConflictOptions.NotSelected)
                        {
                            m_CollectionParam.ruleDatabase = this._WatcherDatabase;
                        }
                        // If the dialog call throws, it is repeated with true, which SetupParser
                        // assigns to cTaskDialog.ForceEmulationMode.
                        if (m_CollectionParam.ruleDatabase == ConflictOptions.NotSelected)
                        {
                            try
                            {
                                AuthenticationInterpreterListener.RemoveSetter(() => this.SetupParser(m_CollectionParam, false));
                            }
                            catch
                            {
                                AuthenticationInterpreterListener.RemoveSetter(() => this.SetupParser(m_CollectionParam, true));
                            }
                        }
                        // Still NotSelected when the dialog returns an index outside -1 to 3.
                        return m_CollectionParam.ruleDatabase;
                    }
                }
                result = ConflictOptions.NoConflict;
            }
            return result;
        }

        /// <summary>
        /// Describes the source item and the same-named target entry, shows the four-option command
        /// box, and stores the mapped answer on v.
        /// </summary>
        private void SetupParser(PrinterDispatcherSerializer v, bool requirescust)
        {
            MapperCode mapperCode = v.bridgeDatabase.InitMap(v.Source.Name);
            string text = string.Empty;
            string text2 = string.Empty;
            string text3 = string.Empty;
            string text4 = string.Empty;
            // The "BIGGER" marker goes to whichever side is larger: text for the source, text2 for
            // the target; equal sizes mark neither.
            if (v.Source.Size <= mapperCode.Size)
            {
                if (v.Source.Size < mapperCode.Size)
                {
                    text2 = " (" + RuleListenerFilter.MoveTest().InterruptTest("BIGGER") + ")";
                }
            }
            else
            {
                text = " (" + RuleListenerFilter.MoveTest().InterruptTest("BIGGER") + ")";
            }
            // Dates are compared exactly, with no sub-second trimming, so a difference of a
            // fraction of a second still sets a "NEWER" marker.
            if (v.Source.WriteMock() > mapperCode.WriteMock())
            {
                text3 = " (" + RuleListenerFilter.MoveTest().InterruptTest("NEWER") + ")";
            }
            else if (v.Source.WriteMock() < mapperCode.WriteMock())
            {
                text4 = " (" + RuleListenerFilter.MoveTest().InterruptTest("NEWER") + ")";
            }
            string text5 = v.Source.Name + "\n" + v.Source.OrderBatchCreator() + "\n" + RuleListenerFilter.MoveTest().InterruptTest("FILESIZE") + ": " + FacadeIdentifier.FillIndexer(v.Source.Size) + text + "\n" + RuleListenerFilter.MoveTest().InterruptTest("FILEDATE") + ": " + v.Source.WriteMock().ToString() + text3;
            string text6 = mapperCode.Name + "\n" + mapperCode.OrderBatchCreator() + "\n" + RuleListenerFilter.MoveTest().InterruptTest("FILESIZE") + ": " + FacadeIdentifier.FillIndexer(mapperCode.Size) + text2 + "\n" + RuleListenerFilter.MoveTest().InterruptTest("FILEDATE") + ": " + mapperCode.WriteMock().ToString() + text4;
            // text7 is the name offered in the rename option.
            string text7 = FacadeIdentifier.RemoveIndexer(v.bridgeDatabase, v.Source.Name);
            cTaskDialog.ForceEmulationMode = requirescust;
            ReponseObserverSchema ownerForm = Renci.Writers.RoleObserverWriter.VerifyStruct().UpdateStruct();
            string pszInstruction = RuleListenerFilter.MoveTest().InterruptTest("COPYFILE");
            string pszText = RuleListenerFilter.MoveTest().InterruptTest("ALREADYCONTAINS");
            string pszText2 = RuleListenerFilter.MoveTest().InterruptTest("CLICKKEEP");
            string pszText3 = "";
            string pszVerificationText = "";
            // With the flag set, the "for all" text is shown even with one pending entry and gets
            // an empty count; without it, e.g. two pending gives DOACTIONFORALL filled with "2".
            string pszExpandedInformation = ((this.PostParser() <= 1 && !this.OrderParser()) ? "" : RuleListenerFilter.MoveTest().ViewTest("DOACTIONFORALL", new object[]
            {
                (!this.OrderParser()) ? this.PostParser().ToString() : ""
            }));
            int num;
            // Option order sets the index mapping below: 0 Overwrite, 1 or -1 Cancel, 2 Rename, 3
            // OnlyNewer.
            if ((num = cTaskDialog.ShowCommandBox(ownerForm, pszInstruction, pszText, pszText2, pszText3, pszVerificationText, pszExpandedInformation, string.Concat(new string[]
            {
                RuleListenerFilter.MoveTest().InterruptTest("COPYANDREPLACE"),
                "\n",
                text5,
                "|",
                RuleListenerFilter.MoveTest().InterruptTest("DONTCOPY"),
                "\n",
                text6,
                "|",
                RuleListenerFilter.MoveTest().InterruptTest("COPYKEEP"),
                "\n",
                RuleListenerFilter.MoveTest().ViewTest("COPYRENAMETO", new object[]
                {
                    text7
                }),
                "|",
                RuleListenerFilter.MoveTest().InterruptTest("UPDATEDESCMOBILE"),
                "\n",
                RuleListenerFilter.MoveTest().InterruptTest("SKIPOLDER")
            }), true, (eSysIcons)4, eSysIcons.Warning)) == 0)
            {
                v.ruleDatabase = ConflictOptions.Overwrite;
            }
            else
            {
                if (num != 1 && num != -1)
                {
                    if (num == 2)
                    {
                        v.ruleDatabase = ConflictOptions.Rename;
                    }
                    else if (num == 3)
                    {
                        v.ruleDatabase = ConflictOptions.OnlyNewer;
                    }
                }
                else
                {
                    v.ruleDatabase = ConflictOptions.Cancel;
                }
            }
            if (cTaskDialog.VerificationChecked)
            {
                foreach (PrinterDispatcherSerializer printerDispatcherSerializer in this._InterceptorDatabase)
                {
                    if (printerDispatcherSerializer.ruleDatabase == ConflictOptions.NotSelected)
                    {
                        printerDispatcherSerializer.ruleDatabase = v.ruleDatabase;
                    }
                }
                // Storing the answer as the preset also covers entries added later through
                // EnableParser or built after this call.
                if (this.OrderParser())
                {
                    this._WatcherDatabase = v.ruleDatabase;
                }
            }
        }

        /// <summary>
        /// Adds an entry only when UpdateMap accepts b's name. If this creates the list, a later
        /// ResetParser will not run StartParser, so the source items are not added.
        /// </summary>
        internal void EnableParser(AccountTokenList spec, MapperCode b)
        {
            if (spec.UpdateMap(b.Name))
            {
                PrinterDispatcherSerializer item = new PrinterDispatcherSerializer(spec, b);
                if (this._InterceptorDatabase == null)
                {
                    this._InterceptorDatabase = new List<PrinterDispatcherSerializer>();
                }
                this._InterceptorDatabase.Add(item);
            }
        }
    }
}
