/*
 * Decides, for each source path to be copied into a target AccountTokenList, what to do when the
 * target already holds an entry with the same name. The first TestParser call builds the entry
 * list once through FlushParser. FlushParser walks each path that FacadeIdentifier.ComputeIndexer
 * accepts as a directory with the recursive ListParser, and keeps any other path only if the
 * target already holds its file name. TestParser then returns a stored choice or a preset choice,
 * or shows a command box through FillParser; paths with no entry get NoConflict. Paths added with
 * ChangeParser after the list is built are not picked up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AirExplorer.Classes;
using AirExplorer.Filter;
using AirExplorer.Listeners;
using AirExplorer.Lists;
using AirExplorer.Roles;
using PSTaskDialog;
using CloudClient;
using Renci.Schemes;

namespace Renci.Common
{
    internal class AdvisorDatabase
    {
        /// <summary>
        /// Collision entries; null until the first TestParser call builds them, so the build
        /// happens once per instance.
        /// </summary>
        private List<RefAnnotationClass> _IdentifierDatabase;

        /// <summary>
        /// Target list the source names are looked up in; the string constructor leaves it null
        /// until MapParser sets it, and it must be set before the first TestParser.
        /// </summary>
        private AccountTokenList _ObjectDatabase;

        /// <summary>
        /// Source paths, each either a directory to walk or a single file path.
        /// </summary>
        private List<string> paramsDatabase;

        private string refDatabase;

        /// <summary>
        /// Preset choice; when not NotSelected, TestParser writes it onto every matched entry, so
        /// no dialog appears.
        /// </summary>
        private ConflictOptions _MethodDatabase;

        public AdvisorDatabase(AccountTokenList key, List<string> visitor, ConflictOptions pool = ConflictOptions.NotSelected)
        {
            this._ObjectDatabase = key;
            this.paramsDatabase = visitor;
            this._MethodDatabase = pool;
        }

        /// <summary>
        /// Starts with an empty path list and no target; paths come from ChangeParser and the
        /// target from MapParser.
        /// </summary>
        public AdvisorDatabase(string value)
        {
            this.refDatabase = value;
            this.paramsDatabase = new List<string>();
        }

        public void ChangeParser(string item)
        {
            this.paramsDatabase.Add(item);
        }

        /// <summary>
        /// Sets the target only while none is set; once a target exists, later calls are ignored.
        /// </summary>
        public void MapParser(AccountTokenList setup)
        {
            if (this._ObjectDatabase == null)
            {
                this._ObjectDatabase = setup;
            }
        }

        private void FlushParser()
        {
            this._IdentifierDatabase = new List<RefAnnotationClass>();
            using (List<string>.Enumerator enumerator = this.paramsDatabase.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string text = enumerator.Current;
                    bool flag = false;
                    // An exception from ComputeIndexer leaves flag false, so the path is then
                    // handled as a single file.
                    try
                    {
                        flag = FacadeIdentifier.ComputeIndexer(text);
                    }
                    catch
                    {
                    }
                    if (flag)
                    {
                        this.ListParser(this._ObjectDatabase, text);
                    }
                    else
                    {
                        // Only the last path part is looked up in the target, e.g. "C:\a\b.txt" is
                        // checked as "b.txt", while the entry keeps the full original string for
                        // matching in TestParser.
                        string fileName = Path.GetFileName(text);
                        if (this._ObjectDatabase.InitMap(fileName) != null)
                        {
                            RefAnnotationClass item = new RefAnnotationClass(this._ObjectDatabase, text);
                            this._IdentifierDatabase.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a local directory with the same-named child of init and adds an entry for each
        /// local file whose name that child already holds, then recurses into subdirectories. Any
        /// exception is swallowed, which ends the walk of that branch but keeps the entries already
        /// added.
        /// </summary>
        private void ListParser(AccountTokenList init, string counter)
        {
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(counter);
                init.PopMap();
                AccountTokenList accountTokenList = init.PrintMap(directoryInfo.Name);
                // With no same-named folder in the target, nothing below this directory can
                // collide, so the whole subtree is skipped.
                if (accountTokenList != null)
                {
                    accountTokenList.PopMap();
                    foreach (FileInfo fileInfo in directoryInfo.GetFiles())
                    {
                        if (accountTokenList.InitMap(fileInfo.Name) != null)
                        {
                            RefAnnotationClass item = new RefAnnotationClass(accountTokenList, fileInfo.FullName);
                            this._IdentifierDatabase.Add(item);
                        }
                    }
                    DirectoryInfo[] directories = directoryInfo.GetDirectories();
                    for (int i = 0; i < directories.Length; i++)
                    {
                        DirectoryInfo directoryInfo2 = directories[i];
                        // The parent passed down is init.PrintMap of this directory's name, the
                        // same child searched above, so each subdirectory is looked up one level
                        // deeper in the target.
                        this.ListParser(init.PrintMap(directoryInfo.Name), directoryInfo2.FullName);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Counts entries still without a choice; FillParser uses the count only to label the
        /// expanded text when more than one is pending.
        /// </summary>
        private int PublishParser()
        {
            int num = 0;
            foreach (RefAnnotationClass classB in this._IdentifierDatabase)
            {
                if (classB._TokenizerDatabase == ConflictOptions.NotSelected)
                {
                    num++;
                }
            }
            return num;
        }

        /// <summary>
        /// The lock serializes callers, so the list is built once and only one dialog runs at a
        /// time. The first entry whose stored path equals param by ordinal string equality is used:
        /// a full file name for files found in a walked directory, the original string for
        /// top-level files.
        /// </summary>
        public ConflictOptions TestParser(string param)
        {
            ConflictOptions result;
            lock (this)
            {
                if (this._IdentifierDatabase == null)
                {
                    this.FlushParser();
                }
                foreach (RefAnnotationClass m_StrategyParam in this._IdentifierDatabase)
                {
                    if (m_StrategyParam.m_DatabaseDatabase == param)
                    {
                        // The preset replaces any choice the entry already had.
                        if (this._MethodDatabase != ConflictOptions.NotSelected)
                        {
                            m_StrategyParam._TokenizerDatabase = this._MethodDatabase;
                        }
                        if (m_StrategyParam._TokenizerDatabase == ConflictOptions.NotSelected)
                        {
                            // The dialog runs through
                            // AuthenticationInterpreterListener.RemoveSetter; if that throws, it
                            // runs again with true, which FillParser assigns to
                            // cTaskDialog.ForceEmulationMode.
                            try
                            {
                                AuthenticationInterpreterListener.RemoveSetter(() => this.FillParser(m_StrategyParam, false));
                            }
                            catch
                            {
                                AuthenticationInterpreterListener.RemoveSetter(() => this.FillParser(m_StrategyParam, true));
                            }
                        }
                        // Can still be NotSelected when the dialog returns an index other than -1
                        // to 3, since FillParser then leaves the choice unchanged.
                        return m_StrategyParam._TokenizerDatabase;
                    }
                }
                result = ConflictOptions.NoConflict;
            }
            return result;
        }

        /// <summary>
        /// Builds two option texts, one for the local file and one for the existing target entry,
        /// each with size and date markers, shows a four-option command box and turns the chosen
        /// index into a ConflictOptions value on spec.
        /// </summary>
        private void FillParser(RefAnnotationClass spec, bool isvis)
        {
            FileInfo fileInfo = new FileInfo(spec.m_DatabaseDatabase);
            // The entry was only created after InitMap found this name, so mapperCode is the
            // same-named target entry.
            MapperCode mapperCode = spec.singletonDatabase.InitMap(fileInfo.Name);
            string text = string.Empty;
            string text2 = string.Empty;
            string text3 = string.Empty;
            string text4 = string.Empty;
            string text5;
            DateTime d;
            // If the local file is gone, its option shows only the name and full path, with no
            // size or date.
            if (!fileInfo.Exists)
            {
                text5 = fileInfo.Name + "\n" + fileInfo.FullName;
            }
            else
            {
                // Both size markers use the "BIGGER" text: text marks the local side when the
                // local file is larger, text2 marks the target side when the target is larger, and
                // equal sizes mark neither.
                if (fileInfo.Length > mapperCode.Size)
                {
                    text = " (" + RuleListenerFilter.MoveTest().InterruptTest("BIGGER") + ")";
                }
                else if (fileInfo.Length < mapperCode.Size)
                {
                    text2 = " (" + RuleListenerFilter.MoveTest().InterruptTest("BIGGER") + ")";
                }
                d = FileInfoExtensions.CustomizeStub(fileInfo);
                // Strips the sub-second remainder before comparing (10,000,000 ticks is one
                // second): 10:00:00.7 becomes 10:00:00, so stamps within the same second compare
                // as equal in local time. The remainder comes from LastWriteTime here and from
                // WriteMock for the target.
                d = d.AddTicks(-fileInfo.LastWriteTime.Ticks % 10000000L);
                DateTime dateTime = d.ToLocalTime();
                d = mapperCode.WriteMock();
                d = d.AddTicks(-mapperCode.WriteMock().Ticks % 10000000L);
                if (dateTime > d.ToLocalTime())
                {
                    text3 = " (" + RuleListenerFilter.MoveTest().InterruptTest("NEWER") + ")";
                }
                else if (FileInfoExtensions.CustomizeStub(fileInfo) < mapperCode.WriteMock())
                {
                    text4 = " (" + RuleListenerFilter.MoveTest().InterruptTest("NEWER") + ")";
                }
                // Local text: name, full path, size with its marker, date with its marker. The
                // date shown is read again, unstripped.
                string[] array = new string[13];
                array[0] = fileInfo.Name;
                array[1] = "\n";
                array[2] = fileInfo.FullName;
                array[3] = "\n";
                array[4] = RuleListenerFilter.MoveTest().InterruptTest("FILESIZE");
                array[5] = ": ";
                array[6] = FacadeIdentifier.FillIndexer(fileInfo.Length);
                array[7] = text;
                array[8] = "\n";
                array[9] = RuleListenerFilter.MoveTest().InterruptTest("FILEDATE");
                array[10] = ": ";
                d = FileInfoExtensions.CustomizeStub(fileInfo);
                array[11] = d.ToString();
                array[12] = text3;
                text5 = string.Concat(array);
            }
            // Target text, built even when the local file is missing; its second line comes from
            // OrderBatchCreator instead of a full path.
            string[] array2 = new string[13];
            array2[0] = mapperCode.Name;
            array2[1] = "\n";
            array2[2] = mapperCode.OrderBatchCreator();
            array2[3] = "\n";
            array2[4] = RuleListenerFilter.MoveTest().InterruptTest("FILESIZE");
            array2[5] = ": ";
            array2[6] = FacadeIdentifier.FillIndexer(mapperCode.Size);
            array2[7] = text2;
            array2[8] = "\n";
            array2[9] = RuleListenerFilter.MoveTest().InterruptTest("FILEDATE");
            array2[10] = ": ";
            d = mapperCode.WriteMock();
            array2[11] = d.ToString();
            array2[12] = text4;
            string text6 = string.Concat(array2);
            // text7 is the name offered in the rename option.
            string text7 = FacadeIdentifier.RemoveIndexer(spec.singletonDatabase, fileInfo.Name);
            cTaskDialog.ForceEmulationMode = isvis;
            ReponseObserverSchema ownerForm = Renci.Writers.RoleObserverWriter.VerifyStruct().UpdateStruct();
            string pszInstruction = RuleListenerFilter.MoveTest().InterruptTest("COPYFILE");
            string pszText = RuleListenerFilter.MoveTest().InterruptTest("ALREADYCONTAINS");
            string pszText2 = RuleListenerFilter.MoveTest().InterruptTest("CLICKKEEP");
            string pszText3 = "";
            string pszVerificationText = "";
            // The "for all" text appears only when more than one entry is pending, e.g. three
            // pending gives DOACTIONFORALL filled with "3".
            string pszExpandedInformation = (this.PublishParser() <= 1) ? "" : RuleListenerFilter.MoveTest().ViewTest("DOACTIONFORALL", new object[]
            {
                this.PublishParser().ToString()
            });
            int num;
            // The options are separated by "|", each a title, "\n", then detail; their order makes
            // index 0 Overwrite, 1 or -1 Cancel, 2 Rename and 3 OnlyNewer in the mapping below.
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
                spec._TokenizerDatabase = ConflictOptions.Overwrite;
            }
            else
            {
                if (num != 1 && num != -1)
                {
                    if (num == 2)
                    {
                        spec._TokenizerDatabase = ConflictOptions.Rename;
                    }
                    else if (num == 3)
                    {
                        spec._TokenizerDatabase = ConflictOptions.OnlyNewer;
                    }
                }
                else
                {
                    spec._TokenizerDatabase = ConflictOptions.Cancel;
                }
            }
            // A checked verification box copies this answer to every entry still without a choice,
            // so later TestParser calls for them return without a dialog.
            if (cTaskDialog.VerificationChecked)
            {
                using (List<RefAnnotationClass>.Enumerator enumerator = this._IdentifierDatabase.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        RefAnnotationClass item = enumerator.Current;
                        if (item._TokenizerDatabase == ConflictOptions.NotSelected)
                        {
                            item._TokenizerDatabase = spec._TokenizerDatabase;
                        }
                    }
                }
            }
        }
    }
}
