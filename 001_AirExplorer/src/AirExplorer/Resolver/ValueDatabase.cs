/*
 * Decides what to do when items being placed into a destination folder collide with files already
 * there. The constructor stores the destination path, the item list and an optional preset choice.
 * The first VisitParser call builds the collision list by checking each file item and walking
 * folder lists recursively. Each collision starts as NotSelected and is then settled by the
 * preset, by a prompt from AwakeParser, or by that prompt's apply-to-all checkbox. CalculateParser
 * and StopParser add or retarget entries directly, and VisitParser does its work while holding a
 * lock on the instance.
 */
using sysIO = System.IO;
using System.Linq;
using System.Collections.Generic;
using AirExplorer.Annotations;
using Renci.Common;
using Renci.Writers;
using AirExplorer.Lists;
using System.Windows.Forms;
using AirExplorer.Listeners;
using AirExplorer.Filter;
using AirExplorer.Roles;
using PSTaskDialog;

namespace AirExplorer.Resolver
{
    class ValueDatabase
    {
        #region VARIABLES

        /// <summary>
        /// Collision entries. This stays null until SetParser, CalculateParser or StopParser
        /// creates it, and VisitParser only runs SetParser while it is null.
        /// </summary>
        private List<ValueObserverWriter> _WrapperDatabase;
        /// <summary>
        /// Destination folder that item names are combined with to find existing files.
        /// </summary>
        private string definitionDatabase;
        /// <summary>
        /// Items being placed. MapperCode entries are checked as single files, and AccountTokenList
        /// entries are walked as folders.
        /// </summary>
        private List<PrototypeCode> _RoleDatabase;
        /// <summary>
        /// When this is not NotSelected, it is copied onto every matched collision, so no prompt is
        /// shown.
        /// </summary>
        private CloudClient.ConflictOptions m_RecordDatabase;

        #endregion

        public ValueDatabase(string def, List<PrototypeCode> cont, CloudClient.ConflictOptions template = CloudClient.ConflictOptions.NotSelected)
        {
            definitionDatabase = def;
            _RoleDatabase = cont;
            m_RecordDatabase = template;
        }

        #region PRIVATES

        /// <summary>
        /// Rebuilds the list from scratch. An entry is added only when the combined target path
        /// already exists, so an item with no file at the destination gets no entry. Items of any
        /// other type are ignored.
        /// </summary>
        private void SetParser()
        {
            _WrapperDatabase = new List<ValueObserverWriter>();

            foreach (var packer in _RoleDatabase)
                if (packer is MapperCode)
                {
                    if (!sysIO.File.Exists(sysIO.Path.Combine(definitionDatabase, packer.Name)))
                        continue;
                    var factory = new ValueObserverWriter(definitionDatabase, packer);
                    _WrapperDatabase.Add(factory);
                }
                else if (packer is AccountTokenList)
                {
                    DefinitionTokenizer.RateAuthentication(packer as AccountTokenList, false);
                    ValidateParser(definitionDatabase, packer as AccountTokenList);
                }
        }

        /// <summary>
        /// Each level adds the list's Name to the parent path, so a list "A" inside list "B" under
        /// destination D is checked at D\B\A. Any exception silently ends this branch, and entries
        /// added before it remain.
        /// </summary>
        private void ValidateParser(string config, AccountTokenList cust)
        {
            try
            {
                var infoReflection = sysIO.Path.Combine(config, cust.Name);

                // If the folder is absent, nothing inside it can collide, so the whole subtree is
                // skipped.
                if (!sysIO.Directory.Exists(infoReflection))
                    return;

                foreach (var packer in cust.Files)
                    if (sysIO.File.Exists(sysIO.Path.Combine(infoReflection, packer.Name)))
                    {
                        var accept = new ValueObserverWriter(infoReflection, packer);
                        _WrapperDatabase.Add(accept);
                    }

                // Recurses into each child list, using this folder as its base.
                foreach (var accept in cust.DestroyMap())
                    ValidateParser(infoReflection, accept);
            }
            catch
            {
                // Continue
            }
        }

        /// <summary>
        /// Counts the entries that are still undecided, including the one currently being prompted.
        /// </summary>
        private int CustomizeParser()
        {
            var _VaryingExpression = 0;

            foreach (var pass in _WrapperDatabase)
                if (pass.m_ClassDatabase == CloudClient.ConflictOptions.NotSelected)
                    _VaryingExpression++;

            return _VaryingExpression;
        }

        /// <summary>
        /// Returns the choice for one item and prompts when none has been made. Only the first
        /// entry whose Source equals the item is used.
        /// </summary>
        public CloudClient.ConflictOptions VisitParser(PrototypeCode last)
        {
            lock (this)
            {
                if (_WrapperDatabase == null)
                    SetParser();

                foreach (var pass in _WrapperDatabase)
                    if (pass.Source == last)
                    {
                        if (m_RecordDatabase != CloudClient.ConflictOptions.NotSelected)
                            pass.m_ClassDatabase = m_RecordDatabase;

                        if (pass.m_ClassDatabase == CloudClient.ConflictOptions.NotSelected)
                        {
                            try
                            {
                                // The delegate goes to
                                // AuthenticationInterpreterListener.RemoveSetter. If that throws,
                                // it is retried with ForceEmulationMode on. The value returned
                                // afterwards is whatever m_ClassDatabase holds once RemoveSetter
                                // returns.
                                AuthenticationInterpreterListener.RemoveSetter(delegate
                                { AwakeParser(pass, false); });
                            }
                            catch
                            {
                                AuthenticationInterpreterListener.RemoveSetter(delegate
                                { AwakeParser(pass, true); });
                            }
                            return pass.m_ClassDatabase;
                        }
                        else return pass.m_ClassDatabase;
                    }

                // No entry means no same-named file exists at the destination.
                return CloudClient.ConflictOptions.NoConflict;
            }
        }

        private void AwakeParser(ValueObserverWriter info, bool isselection)
        {
            // The existing file at the destination that the incoming item would replace.
            var _ReferenceInstance = new sysIO.FileInfo(sysIO.Path.Combine(info.m_CandidateDatabase, info.Source.Name));

            var params_id = "";
            var _PredicateInstance = "";
            var inject_data = "";
            var _ManagerInstance = "";

            // Marks whichever side is larger. For example, an incoming size of 2000 against an
            // existing 1500 puts the suffix on the incoming description. Equal sizes leave both
            // suffixes empty.
            if (info.Source.Size > _ReferenceInstance.Length)
                params_id = $" ({RuleListenerFilter.MoveTest().InterruptTest("BIGGER")})";
            else if (info.Source.Size < _ReferenceInstance.Length)
                _PredicateInstance = $" ({RuleListenerFilter.MoveTest().InterruptTest("BIGGER")})";

            // Marks whichever side has the later timestamp, in the same way as the size check.
            if (info.Source.WriteMock() > FileInfoExtensions.CustomizeStub(_ReferenceInstance))
                inject_data = $" ({RuleListenerFilter.MoveTest().InterruptTest("NEWER")})";
            else if (info.Source.WriteMock() < FileInfoExtensions.CustomizeStub(_ReferenceInstance))
                _ManagerInstance = $" ({RuleListenerFilter.MoveTest().InterruptTest("NEWER")})";

            // Description of the incoming item. params_db below describes the existing file.
            var of_status =
                $"{info.Source.Name}\n{info.Source.OrderBatchCreator()}\n{RuleListenerFilter.MoveTest().InterruptTest("FILESIZE")}: {FacadeIdentifier.FillIndexer(info.Source.Size)}{params_id}\n{RuleListenerFilter.MoveTest().InterruptTest("FILEDATE")}: {info.Source.WriteMock()}{inject_data}";

            var params_db =
                $"{_ReferenceInstance.Name}\n{_ReferenceInstance.Directory.FullName}\n{RuleListenerFilter.MoveTest().InterruptTest("FILESIZE")}: {FacadeIdentifier.FillIndexer(_ReferenceInstance.Length)}{_PredicateInstance}\n{RuleListenerFilter.MoveTest().InterruptTest("FILEDATE")}: {FileInfoExtensions.CustomizeStub(_ReferenceInstance)}{_ManagerInstance}";

            // The file name produced by FacadeIdentifier.WriteIndexer, inserted into the
            // COPYRENAMETO button text.
            var params_arr = sysIO.Path.GetFileName(FacadeIdentifier.WriteIndexer(_ReferenceInstance.FullName));

            cTaskDialog.ForceEmulationMode = isselection;

            // Buttons are separated by '|', and their order gives the indices handled below. The
            // verification checkbox text is only supplied when more than one entry is undecided.
            switch (cTaskDialog.ShowCommandBox(RoleObserverWriter.VerifyStruct().UpdateStruct(),
                RuleListenerFilter.MoveTest().InterruptTest("COPYFILE"),
                RuleListenerFilter.MoveTest().InterruptTest("ALREADYCONTAINS"),
                RuleListenerFilter.MoveTest().InterruptTest("CLICKKEEP"), "", "",
                CustomizeParser() > 1
                    ? RuleListenerFilter.MoveTest().ViewTest("DOACTIONFORALL", CustomizeParser().ToString())
                    : "",
                $"{RuleListenerFilter.MoveTest().InterruptTest("COPYANDREPLACE")}\n{of_status}|{RuleListenerFilter.MoveTest().InterruptTest("DONTCOPY")}\n{params_db}|{RuleListenerFilter.MoveTest().InterruptTest("COPYKEEP")}\n{RuleListenerFilter.MoveTest().ViewTest("COPYRENAMETO", params_arr)}|{RuleListenerFilter.MoveTest().InterruptTest("UPDATEDESCMOBILE")}\n{RuleListenerFilter.MoveTest().InterruptTest("SKIPOLDER")}",
                true, eSysIcons.None, eSysIcons.Warning))
            {
                case 0:
                    info.m_ClassDatabase = CloudClient.ConflictOptions.Overwrite;
                    break;
                case 1:
                // -1 is handled as Cancel, the same as button 1. Any unlisted result leaves the
                // entry NotSelected.
                case -1:
                    info.m_ClassDatabase = CloudClient.ConflictOptions.Cancel;
                    break;
                case 2:
                    info.m_ClassDatabase = CloudClient.ConflictOptions.Rename;
                    break;
                case 3:
                    info.m_ClassDatabase = CloudClient.ConflictOptions.OnlyNewer;
                    break;
            }
            // When the checkbox is ticked, this choice is copied to every still-undecided entry,
            // so later VisitParser calls return it without prompting.
            if (cTaskDialog.VerificationChecked)
                foreach (var accept in _WrapperDatabase)
                    if (accept.m_ClassDatabase == CloudClient.ConflictOptions.NotSelected)
                        accept.m_ClassDatabase = info.m_ClassDatabase;
        }

        #endregion

        #region INTERNALS

        /// <summary>
        /// Adds an entry for a full path with a null Source. Because this creates the list, calling
        /// it before the first VisitParser stops SetParser from ever running.
        /// </summary>
        internal void CalculateParser(string spec)
        {
            if (!sysIO.File.Exists(spec))
                return;

            var ownerDefault = new ValueObserverWriter(spec, null);

            if (_WrapperDatabase == null)
                _WrapperDatabase = new List<ValueObserverWriter>();

            _WrapperDatabase.Add(ownerDefault);
        }

        /// <summary>
        /// Records a new item, then points the first entry whose folder equals second at folder
        /// state and at that item. This also creates the list if needed, which likewise suppresses
        /// SetParser. All exceptions are swallowed.
        /// </summary>
        internal void StopParser(PrototypeCode instance, string second, string state)
        {
            try
            {

                if (_RoleDatabase == null)
                    _RoleDatabase = new List<PrototypeCode>();
                _RoleDatabase.Add(instance);


                if (_WrapperDatabase == null)
                    _WrapperDatabase = new List<ValueObserverWriter>();

                var neighbor = _WrapperDatabase.FirstOrDefault(c => c.m_CandidateDatabase == second);

                if (neighbor != null)
                {
                    neighbor.m_CandidateDatabase = state;
                    neighbor.Source = instance;
                }
            }
            catch
            {
            }

        }

        #endregion
    }
}
