/*
 * Puts cloud items on the clipboard or into a drag operation, and pastes or drops them back. Two
 * RecordAdvisor data objects are reused: codeDatabase for dragging (ForgotParser) and
 * _TemplateDatabase for Copy and Cut. Each list of items is turned by GetParser into a
 * ProductAnnotationRole holding every item's path and account name, provider and display name,
 * stored under "cloudfiles". The callbacks registered in the constructor, InterruptParser and
 * ComputeParser, rebuild the item list and hand it to DefinitionTokenizer.ComputeGetter with the
 * destination string and a move flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using AirExplorer.Annotations;
using AirExplorer.Properties;
using AirExplorer.Listeners;
using Renci.Common;
using Renci.Schemes;
using Renci.Writers;


namespace AirExplorer.Roles
{
    // Provides methods for cut, copy, paste and drag&drop of items in the cloud storage explorer
    /// <summary>
    /// Outils permettant de réaliser des opérations sur l'ensemble des items dans l'explorer : cut, copy, paste, drag&drop.
    /// </summary>
    internal class StrategyDatabase
    {
        /// <summary>
        /// codeDatabase carries drag data; _TemplateDatabase carries the clipboard data.
        /// </summary>
        private RecordAdvisor codeDatabase;
        private RecordAdvisor _TemplateDatabase;
        internal static StrategyDatabase ResetAdvisableManager;
        internal static bool DisableAdvisableManager()
        {
            return ResetAdvisableManager == null;
        }

        public static StrategyDatabase ReadParser() {
            return predicateDatabase;
        }
        /// <summary>
        /// Created once when the type is initialised; ReadParser returns this shared instance.
        /// </summary>
        static StrategyDatabase predicateDatabase = new StrategyDatabase();

        public StrategyDatabase() {
            codeDatabase = new RecordAdvisor();
            _TemplateDatabase = new RecordAdvisor();

            // Each data object gets its own callback. The string the callback receives is passed
            // on as the destination argument of ComputeGetter.
            _TemplateDatabase.ResolveStruct(new WorkerIdentifier(ComputeParser));
            codeDatabase.ResolveStruct(new WorkerIdentifier(InterruptParser));
        }

        /// <summary>
        /// Returns null for a null or empty list and on any exception. It also returns null, rather
        /// than a partial result, when any one item's account cannot be resolved.
        /// </summary>
        private static ProductAnnotationRole GetParser(List<PrototypeCode> value) {
            try {
                if (value != null && value.Count > 0) {
                    ProductAnnotationRole d = new ProductAnnotationRole();

                    foreach (PrototypeCode gg in value) {
                        ErrorDatabase i = new ErrorDatabase();
                        i.m_AnnotationDatabase = gg.OrderBatchCreator();

                        DefinitionTokenizer ss = PredicateCandidateProperty.PublishConfig().ChangeConfig(gg);
                        if (ss == null || ss.Account == null) {
                            return null;
                        }

                        i._DispatcherDatabase = ss.Account.Name;
                        i.Provider = ss.Account.Provider;
                        i.m_BaseDatabase = ss.Account.DisplayName;

                        d.interpreterDatabase.Add(i);
                    }

                    return d;
                } else {
                    return null;
                }
            } catch {
                return null;
            }
        }

        public object ForgotParser(List<PrototypeCode> spec) {
            if (spec != null && spec.Count > 0) {
                codeDatabase.CheckStruct();
                // The same object is reused for every drag, so these formats are reset to null
                // before the new items are stored.
                codeDatabase.SetData("FileGroupDescriptorW", null);
                codeDatabase.SetData("FileContents", null);
                codeDatabase.SetData("Performed DropEffect", null);
                // The live list is stored under its type, which InterruptParser reads back with
                // typeof; "cloudfiles" holds the account-qualified form.
                codeDatabase.SetData(spec);
                codeDatabase.SetData("cloudfiles", GetParser(spec));
                return codeDatabase;
            } else {
                return null;
            }
        }

        private void InterruptParser(object ident, string ord) {
            // Reads the live list, not "cloudfiles", and always passes false as the move flag, so
            // a drag handled here is treated as a copy.
            List<PrototypeCode> fileEntries = codeDatabase.GetData(typeof(List<PrototypeCode>)) as List<PrototypeCode>;
            if (fileEntries != null && fileEntries.Count > 0) {
                RoleObserverWriter.VerifyStruct().UpdateStruct().CustomizeMerchant();
                DefinitionTokenizer.ComputeGetter(fileEntries, ord, false, CloudClient.ConflictOptions.NotSelected);
            }
        }

        public void Copy(List<PrototypeCode> items) {
            if (items != null && items.Count > 0) {
                // "Preferred DropEffect" is a 4-byte little-endian DWORD. 5 is
                // DROPEFFECT_COPY|DROPEFFECT_LINK (1|4), and Cut writes 2, DROPEFFECT_MOVE.
                byte[] dropEffect = new byte[] { 0x05, 0x00, 0x00, 0x00 };

                MemoryStream dropEffectStream = new MemoryStream();
                dropEffectStream.Write(dropEffect, 0, dropEffect.Length);

                _TemplateDatabase.CheckStruct();
                _TemplateDatabase.SetData("FileGroupDescriptorW", null);
                _TemplateDatabase.SetData("FileContents", null);
                _TemplateDatabase.SetData("Performed DropEffect", null);
                _TemplateDatabase.SetData("cloudfiles", GetParser(items));

                try {
                    string copyText = "";
                    // The plain-text form has one item path per line, the same value that
                    // GetParser stores. If building it fails, the text is skipped but the
                    // clipboard is still set.
                    foreach (PrototypeCode item in items) {
                        if (copyText.Length > 0) {
                            copyText += Environment.NewLine;
                        }

                        copyText += item.OrderBatchCreator();
                    }

                    _TemplateDatabase.SetText(copyText);
                } catch { }

                _TemplateDatabase.SetData("Preferred DropEffect", dropEffectStream);

                // Passing false means the data is not kept on the clipboard after the application
                // exits.
                Clipboard.SetDataObject(_TemplateDatabase, false);
            }
        }

        public void Cut(List<PrototypeCode> items) {
            // Unlike Copy, Cut sets the clipboard even for a null or empty list. "cloudfiles" is
            // then null, and a later paste does nothing.
            byte[] moveEffect = new byte[] { 0x02, 0x00, 0x00, 0x00 };

            MemoryStream dropEffectStream = new MemoryStream();
            dropEffectStream.Write(moveEffect, 0, moveEffect.Length);

            _TemplateDatabase.CheckStruct();
            _TemplateDatabase.SetData("FileGroupDescriptorW", null);
            _TemplateDatabase.SetData("FileContents", null);
            _TemplateDatabase.SetData("cloudfiles", GetParser(items));
            _TemplateDatabase.SetData("Preferred DropEffect", dropEffectStream);

            Clipboard.SetDataObject(_TemplateDatabase, false);
        }

        private void ComputeParser(object last, string selection) {
            ProductAnnotationRole listfileEntries = (ProductAnnotationRole)_TemplateDatabase.GetData("cloudfiles");
            // Only a DWORD exactly equal to 2 counts as a move. The 5 written by Copy, or a
            // missing stream, gives a copy.
            MemoryStream dropEffectStream = _TemplateDatabase.GetData("Preferred DropEffect", true) as MemoryStream;

            bool moveEffect = false;
            if (dropEffectStream != null) {
                byte[] dropEffect = new byte[4];
                dropEffectStream.Seek(0, SeekOrigin.Begin);
                dropEffectStream.Read(dropEffect, 0, 4);
                moveEffect = dropEffect[0] == 0x02 && dropEffect[1] == 0x00 && dropEffect[2] == 0x00 && dropEffect[3] == 0x00;
            }

            List<PrototypeCode> fileEntries = new List<PrototypeCode>();
            if (listfileEntries != null) {
                RoleObserverWriter.VerifyStruct().UpdateStruct().CustomizeMerchant();

                foreach (ErrorDatabase item in listfileEntries.interpreterDatabase) {
                    PrototypeCode file = null;

                    // An item whose account or file cannot be resolved is dropped silently; the
                    // remaining items are still pasted.
                    DefinitionTokenizer account = PredicateCandidateProperty.PublishConfig().ConnectConfig(item.Provider, item._DispatcherDatabase, item.m_BaseDatabase);
                    if (account != null) {
                        file = account.LoginAuthentication(item.m_AnnotationDatabase);
                    }

                    if (file != null) {
                        fileEntries.Add(file);
                    }
                }

                // ComputeGetter is not called when nothing could be resolved.
                if (fileEntries.Count > 0) {
                    DefinitionTokenizer.ComputeGetter(fileEntries, selection, moveEffect, CloudClient.ConflictOptions.NotSelected);
                }
            }
        }
    }
}
