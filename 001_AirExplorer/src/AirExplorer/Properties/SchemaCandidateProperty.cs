/*
 * Keeps the program's single in-memory list of cloud accounts and user categories, and stores them
 * as an XML file under the user's application data folder. The static instance is built when the
 * type is first used. Its constructor runs an integrity routine over the assembly file, then loads
 * the accounts file. Public methods change the lists, and most of them call CollectException to
 * rewrite the file. A FileSystemWatcher started by InterruptException calls RunException to merge
 * in edits made by another process. Most members lock on the instance itself, and a save pauses
 * the watcher so the program's own writes are not read back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;

namespace AirExplorer.Properties {/// <summary>Describes the Accounts.xml schema</summary>
    /// <summary>
    /// The instance is created eagerly, so the constructor, with its integrity check and first file
    /// load, runs during type initialization; an exception thrown there reaches callers as a
    /// TypeInitializationException on first use of the type.
    /// </summary>
    internal class SchemaCandidateProperty {static SchemaCandidateProperty producerInstance = new SchemaCandidateProperty();

        internal static SchemaCandidateProperty CompareAdvisableModel;

        /// <summary>Gets the list of registered cloud accounts</summary>
        public ReadOnlyCollection<AirExplorer.Items.SerializerPredicate> List {
            // List and Categories are read-only wrappers made once in the constructor over
            // _CustomerInstance and m_ManagerInstance, so callers see every later change to those
            // lists but cannot modify them directly.
            get { return this.m_DecoratorInstance; }
            private set { this.m_DecoratorInstance = value; }
        }

        /// <summary>Gets the user account categories</summary>
        public ReadOnlyCollection<string> Categories {
            get { return this._MessageInstance; }
            private set { this._MessageInstance = value; }
        }

        /// <summary>Gets the Singleton intance of the Accounts object. The Accounts.xml file is loaded</summary>
        [System.Runtime.CompilerServices.SpecialName]
        public static SchemaCandidateProperty InitParser() => producerInstance;

        /// <summary>
        /// Backing list for List; its order is the order written to the file and shown to callers,
        /// and RevertException and RateParser rearrange it in place.
        /// </summary>
        private readonly List<AirExplorer.Items.SerializerPredicate> _CustomerInstance;

        private ReadOnlyCollection<AirExplorer.Items.SerializerPredicate> m_DecoratorInstance;

        /// <summary>
        /// Backing list for Categories; the Contains checks before each Add keep names unique
        /// (case-sensitive).
        /// </summary>
        private readonly List<string> m_ManagerInstance;

        private ReadOnlyCollection<string> _MessageInstance;
        /// <summary>
        /// Folder holding the accounts file, built with a trailing separator and created on demand
        /// before each load or save.
        /// </summary>
        protected string m_WriterInstance;
        /// <summary>
        /// File name inside that folder, also used as the watcher's filter so only this file raises
        /// change events.
        /// </summary>
        protected string processInstance;
        /// <summary>
        /// Version written into the root element on save and export.
        /// </summary>
        protected string _TestsInstance;
        /// <summary>
        /// Version read from the most recently loaded or imported file; each load overwrites it.
        /// </summary>
        protected string _InitializerInstance;
        /// <summary>
        /// Root element name used when building a new document for save or export.
        /// </summary>
        protected string setterInstance;
        /// <summary>
        /// Null until InterruptException runs; ComputeException resets it to null so a later
        /// InterruptException can create a fresh watcher.
        /// </summary>
        private FileSystemWatcher statusInstance;

        /// <summary>
        /// Constructor. Loads the accounts from accounts.xml
        /// </summary>
        public SchemaCandidateProperty() {
                // The folder is the roaming application data path, then the segment from
                // CreateStub, then a separator, so Path.Combine with the file name yields the full
                // file path.
                this.m_WriterInstance = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + AirExplorer.Listeners.FacadeIdentifier.CreateStub() + Path.DirectorySeparatorChar;
                this.processInstance = "Accounts.xml";
                this._TestsInstance = "1.0";
                this._InitializerInstance = "1.0";
                this.setterInstance = "CloudAccounts";
                // Both lists must exist before CancelException runs, because the load at its end
                // passes every account through Add.
                this._CustomerInstance = new List<AirExplorer.Items.SerializerPredicate>();
                this.List = this._CustomerInstance.AsReadOnly();
                this.m_ManagerInstance = new List<string>();
                this.Categories = this.m_ManagerInstance.AsReadOnly();
                // Loading runs last; if the integrity routine throws, construction fails and no
                // instance exists.
                this.CancelException();
}

        /// <summary>
        /// Invokes the Accounts file system watcher to start listening for changes
        /// </summary>
        public void InterruptException() {
            // The null check makes repeated calls harmless: only one watcher exists at a time.
            if (this.statusInstance == null) {
                this.statusInstance = new FileSystemWatcher(this.m_WriterInstance);
                this.statusInstance.Filter = this.processInstance;

                // Only last-write changes trigger a reload; one external save can raise several
                // Changed events, each causing its own reload.
                this.statusInstance.NotifyFilter = NotifyFilters.LastWrite;

                // Changed is raised on a thread-pool thread, which is why the handler and the
                // reload take the instance lock.
                this.statusInstance.Changed += this.ReadException;
                this.statusInstance.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Disposes the accounts file system watcher, if listening
        /// </summary>
        public void ComputeException() {
            // If Dispose throws, the assignment below is skipped, the old watcher stays in the
            // field and the error is only logged.
            try {
                if (this.statusInstance != null) {
                    this.statusInstance.Dispose();
                }

                this.statusInstance = null;
            } catch (Exception ex) {
                Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(Licensing.BridgeTokenLicense.LogImportance.Detailed, string.Format("Error disposing the file system watcher: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Redirects changed event from the accoutns file system watcher
        /// </summary>
        private void ReadException(object value, FileSystemEventArgs vis) {
            // Monitor locks are reentrant, so RunException taking the same lock inside this one
            // does not block.
            lock (this) {
                Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(AirExplorer.Licensing.BridgeTokenLicense.LogImportance.Detailed, string.Format("accounts.xml file has been modified externally, reloading it"));

                this.RunException();
            }
        }

        /// <summary>
        /// Verifies that the current assembly has not been modified, then loads the accounts
        /// </summary>
        private void CancelException() {
            // The shared provider doubles as a run-once flag: it is assigned before any checking,
            // so this block runs only for the first construction in the process.
            if (AirExplorer.Resolver.IssuerIssuer.m_TokenIssuer == null) {
                // UseMachineKeyStore is a process-wide static setting that affects every
                // RSACryptoServiceProvider created afterwards, not just this one.
                RSACryptoServiceProvider.UseMachineKeyStore = true;
                AirExplorer.Resolver.IssuerIssuer.m_TokenIssuer = new RSACryptoServiceProvider();
                string assemblyPath = typeof(SchemaCandidateProperty).Assembly.Location;

                // An assembly loaded without a file has an empty Location, in which case the whole
                // check is skipped and loading proceeds.
                if (assemblyPath != null && assemblyPath.Length > 0) {
                    SHA1 hash = null;
                    bool canVerify;
                    // If SHA1 cannot be created or the assembly file does not exist, canVerify is
                    // false and the check is skipped without error.
                    try {
                        hash = SHA1.Create();
                        CryptoConfig.MapNameToOID("SHA1");
                        canVerify = File.Exists(assemblyPath);
                    } catch {
                        canVerify = false;
                    }

                    if (canVerify) {
                        bool failed = false;
                        try {
                            // Reads an embedded resource through helper types, decrypts it in CBC
                            // mode with the algorithm from CreateJmsManager, and parses the UTF-8
                            // result as an XML-form RSA key into the shared provider; any
                            // exception in this chain sets failed, which later throws.
                            var resourceReader = new AirExplorer.Resolver.IssuerIssuer.ReaderIssuer(AirExplorer.Resolver.IssuerIssuer.m_SystemIssuer.GetManifestResourceStream("ManagerOrder.TestsOrder"));
                            resourceReader.g38PJ8K3c0().Position = 0L;
                            byte[] encryptedKey = resourceReader.ResetJmsManager((int)resourceReader.g38PJ8K3c0().Length);
                            byte[] key = new byte[32];
                            byte[] iv = new byte[16];
                            SymmetricAlgorithm symmetricAlgorithm = AirExplorer.Resolver.IssuerIssuer.CreateJmsManager();
                            symmetricAlgorithm.Mode = CipherMode.CBC;
                            ICryptoTransform cryptoTransform = symmetricAlgorithm.CreateDecryptor(key, iv);
                            Stream output = AirExplorer.Resolver.IssuerIssuer.ListJmsManager();
                            var cryptoStream = new CryptoStream(output, cryptoTransform, CryptoStreamMode.Write);
                            cryptoStream.Write(encryptedKey, 0, encryptedKey.Length);
                            cryptoStream.FlushFinalBlock();
                            AirExplorer.Resolver.IssuerIssuer.m_TokenIssuer.FromXmlString(Encoding.UTF8.GetString(AirExplorer.Resolver.IssuerIssuer.StopJmsManager(output)));
                            output.Close();
                            cryptoStream.Close();
                            resourceReader.NewJmsManager();
                        } catch {
                            failed = true;
                        }

                        if (!failed) {
                            BinaryReader reader = null;
                            try {
                                var stream = new FileStream(assemblyPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                                reader = new BinaryReader(stream);
                                byte[] buffer = new byte[65536];
                                // Hands the hash, the file stream, a count of 152 and a scratch
                                // buffer to RateJmsManager, which starts the running hash over the
                                // file's leading bytes.
                                AirExplorer.Resolver.IssuerIssuer.RateJmsManager(hash, stream, 152u, buffer);
                                // The 16-bit value read here decides whether the header copy below
                                // is 96 or 112 bytes long.
                                bool isPe32 = reader.ReadUInt16() != 523;
                                int headerLength = isPe32 ? 96 : 112;
                                // Rewinds to offset 152 so the header bytes are read into the
                                // buffer whatever position the previous calls left.
                                stream.Position = 152L;
                                stream.Read(buffer, 0, headerLength);
                                // Bytes 64 to 67 of this header copy are zeroed before hashing, so
                                // their value in the file has no effect on the hash.
                                buffer[64] = 0;
                                buffer[65] = 0;
                                buffer[66] = 0;
                                buffer[67] = 0;
                                AirExplorer.Resolver.IssuerIssuer.InvokeJmsManager(hash, buffer, 0, headerLength);
                                // The next 128 bytes follow the header directly; bytes 32 to 39 of
                                // this block are zeroed before hashing for the same reason.
                                stream.Read(buffer, 0, 128);
                                buffer[32] = 0;
                                buffer[33] = 0;
                                buffer[34] = 0;
                                buffer[35] = 0;
                                buffer[36] = 0;
                                buffer[37] = 0;
                                buffer[38] = 0;
                                buffer[39] = 0;
                                AirExplorer.Resolver.IssuerIssuer.InvokeJmsManager(hash, buffer, 0, 128);
                                // The position after these two reads is taken as the start of the
                                // section table, whose entries are 40 bytes each.
                                long sectionTable = stream.Position;
                                stream.Position = 134L;
                                // Reads the section count at offset 134, then returns to the table
                                // so RateJmsManager hashes count × 40 bytes of it.
                                int sectionCount = reader.ReadUInt16();
                                stream.Position = sectionTable;
                                AirExplorer.Resolver.IssuerIssuer.RateJmsManager(hash, stream, (uint)(sectionCount * 40), buffer);
                                long afterSectionTable = stream.Position;
                                if (isPe32) {
                                    stream.Position = 360L;
                                } else {
                                    stream.Position = 376L;
                                }
                                // The 32-bit value at offset 360 or 376, chosen by the earlier
                                // header length, is mapped through PatchJmsManager with the
                                // section table; the two values read 32 bytes past the result give
                                // the address and size of the region to skip.
                                uint directoryOffset = AirExplorer.Resolver.IssuerIssuer.PatchJmsManager(reader.ReadUInt32(), sectionCount, sectionTable, reader);
                                stream.Position = directoryOffset + 32;
                                uint signatureAddress = reader.ReadUInt32();
                                uint signatureSize = reader.ReadUInt32();
                                ulong signatureOffset = AirExplorer.Resolver.IssuerIssuer.PatchJmsManager(signatureAddress, sectionCount, sectionTable, reader);
                                long signatureStart = (long)signatureOffset;
                                long signatureEnd = (long)signatureOffset + signatureSize;
                                stream.Position = afterSectionTable;
                                // Each section's size and file offset come from bytes 16 to 23 of
                                // its table entry. The loop hashes the section but skips the range
                                // [signatureStart, signatureEnd). Example: a 500-byte section at
                                // 1000 with the range 1200 to 1300 hashes 200 bytes, skips 100 to
                                // reach 1300, then hashes the last 200.
                                for (int section = 0; section < sectionCount; section++) {
                                    stream.Position = sectionTable + section * 40 + 16;
                                    uint remaining = reader.ReadUInt32();
                                    uint rawOffset = reader.ReadUInt32();
                                    stream.Position = rawOffset;
                                    while (remaining > 0) {
                                        long position = stream.Position;
                                        if (signatureStart <= position && position < signatureEnd) {
                                            uint skip = (uint)(signatureEnd - position);
                                            // If the skipped range covers the rest of the section,
                                            // nothing more of it is hashed.
                                            if (skip >= remaining) {
                                                break;
                                            }
                                            remaining -= skip;
                                            stream.Position += skip;
                                        } else if (position >= signatureEnd) {
                                            AirExplorer.Resolver.IssuerIssuer.RateJmsManager(hash, stream, remaining, buffer);
                                            break;
                                        } else {
                                            uint chunk = (uint)Math.Min(signatureStart - position, (long)remaining);
                                            AirExplorer.Resolver.IssuerIssuer.RateJmsManager(hash, stream, chunk, buffer);
                                            remaining -= chunk;
                                        }
                                    }
                                }
                                // Finalizes the running hash with an empty block after the last
                                // section.
                                hash.TransformFinalBlock(new byte[0], 0, 0);
                                stream.Position = signatureStart;
                                byte[] signature = reader.ReadBytes((int)signatureSize);
                                Array.Reverse(signature);
                                failed = false;
                            } catch {
                                failed = true;
                            }
                            // Errors while closing are ignored; closing the BinaryReader also
                            // closes the file stream under it.
                            try {
                                if (reader != null) {
                                    reader.Close();
                                }
                            } catch {
                            }
                        }

                        // Any failure in the key or hashing stage aborts the constructor with an
                        // exception carrying the assembly name.
                        if (failed) {
                            throw new Exception(typeof(SchemaCandidateProperty).Assembly.GetName().Name + " ");
                        }
                    }
                }
            }

            // The folder is created before loading so a first run starts with an empty but
            // existing folder.
            if (this.m_WriterInstance.Length > 0 && !Directory.Exists(this.m_WriterInstance))
                Directory.CreateDirectory(this.m_WriterInstance);
            // Loaded accounts pass through Add, which gives an id to any account read without one.
            foreach (var account in this.CheckException(Path.Combine(this.m_WriterInstance, this.processInstance)))
                this.Add(account);
        }

        /// <summary>
        /// Reloads the list of accounts after an external change
        /// </summary>
        private void RunException() {
            if (this.m_WriterInstance.Length > 0 && !Directory.Exists(this.m_WriterInstance)) {
                Directory.CreateDirectory(this.m_WriterInstance);
            }

            lock (this) {
                var loaded = new List<AirExplorer.Items.SerializerPredicate>();
                // Up to four reads, each after a 700 ms pause, stopping at the first one that
                // returns any account. The pauses give the writing process time to finish. If all
                // four come back empty, loaded stays empty and nothing changes.
                for (int i = 0; i < 4; i++) {
                    Thread.Sleep(0x2bc);
                    loaded = this.CheckException(Path.Combine(this.m_WriterInstance, this.processInstance));
                    if (loaded.Count > 0) {
                        break;
                    }
                }

                // The reload only merges: file entries are matched to existing accounts by Id.
                // Entries with no Id or an unknown Id are skipped, and in-memory accounts absent
                // from the file are kept.
                foreach (var acc in loaded) {
                    if (!acc.Id.HasValue) {
                        continue;
                    }

                    var curr_acc = this.AssetParser(acc.Id.Value);
                    if (curr_acc == null) {
                        continue;
                    }

                    // Descriptive fields and the password are always taken from the file, whatever
                    // the provider.
                    curr_acc.Description = acc.Description;
                    curr_acc.DisplayName = acc.DisplayName;
                    curr_acc.Name = acc.Name;
                    curr_acc.Password = acc.Password;

                    // For Box accounts, Properties are replaced only when the file holds a newer
                    // token, so a stale external copy cannot overwrite a refreshed one.
                    if (curr_acc.Provider == "Box") {
                        var curr_box_expire_time = (DateTime)curr_acc.TestServer("Box.ExpireTime", DateTime.MinValue);
                        var new_box_expire_time = (DateTime)acc.TestServer("Box.ExpireTime", DateTime.MinValue);
                        var curr_box_expire_time_token = (DateTime)curr_acc.TestServer("Box.TokenTime", DateTime.MinValue);
                        var new_box_expire_time_token = (DateTime)acc.TestServer("Box.TokenTime", DateTime.MinValue);

                        DateTime curr_box_expire;
                        DateTime new_box_expire;

                        // TokenTime is compared only when both sides have one; otherwise
                        // ExpireTime is used. Example: current token 10:00 and file token 10:05
                        // means the file wins. Equal times match neither branch below, so nothing
                        // is copied or logged.
                        if ((new_box_expire_time_token != DateTime.MinValue) && (curr_box_expire_time_token != DateTime.MinValue))
                        {
                            curr_box_expire = curr_box_expire_time_token;
                            new_box_expire = new_box_expire_time_token;
                        }
                        else
                        {
                            curr_box_expire = curr_box_expire_time;
                            new_box_expire = new_box_expire_time;
                        }

                        if (new_box_expire > curr_box_expire)
                        {
                            curr_acc.Properties = acc.Properties;
                            curr_acc.RateMock(true);
                            Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(Licensing.BridgeTokenLicense.LogImportance.Detailed, $@"Box account {curr_acc.DisplayName} token updated externally, old expire time: {curr_box_expire_time.ToString()} new expire time {new_box_expire_time.ToString()} ,old token time: {curr_box_expire_time_token.ToString()} new token time {new_box_expire_time_token.ToString()}");
                        }
                        else if (new_box_expire < curr_box_expire)
                        {
                            Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(Licensing.BridgeTokenLicense.LogImportance.Detailed, $@"Box account {curr_acc.DisplayName} exteral token update is older, ignored, old expire time: {curr_box_expire_time.ToString()} new expire time {new_box_expire_time.ToString()} ,old token time: {curr_box_expire_time_token.ToString()} new token time {new_box_expire_time_token.ToString()}");
                        }
                    }
                    else {
                        // Non-Box accounts always take the file's Properties.
                        curr_acc.Properties = acc.Properties;
                        curr_acc.RateMock(true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of accounts based on the provider type
        /// </summary>
        /// <returns>The number of accounts of the specified provider</returns>
        public int WriteException(string var1) {
            lock (this) {
                // Counts under the lock with an exact, case-sensitive provider match; an unknown
                // provider gives 0.
                return this.List.Count(account => { return account.Provider == var1; });
            }
        }

        /// <summary>
        /// Loads accounts from accounts.xml
        /// </summary>
        /// <returns>A list of cloud accounts read from accounts.xml</returns>
        protected List<AirExplorer.Items.SerializerPredicate> CheckException(string last) {
            // Accounts parsed before an error stay in the returned list, so a failing file yields
            // a partial or empty list. A missing file, a missing version attribute or a missing
            // accounts element is logged and gives an empty list.
            var tagger = new List<AirExplorer.Items.SerializerPredicate>();
            XmlDocument document;

            try {
                document = new XmlDocument();
                // A null resolver stops the load from fetching any external resource the XML
                // refers to.
                document.XmlResolver = null;

                document.Load(last);

                this._InitializerInstance = document.DocumentElement.Attributes["version"].InnerText;

                // read user accounts
                foreach (XmlElement node in document.DocumentElement["accounts"].ChildNodes) {
                    // The foreach casts every child to XmlElement, so a comment or text node
                    // throws; the catch below then returns the accounts read so far. Elements not
                    // named account are skipped, and accounts whose MoveServer returns false are
                    // dropped.
                    if (node.Name == "account") {
                        var account = new AirExplorer.Items.SerializerPredicate();
                        if (account.MoveServer(node)) {
                            tagger.Add(account);
                        }
                    }
                }

                // The categories element is optional, and its names are added to the existing ones
                // rather than replacing them.
                var categoriesNode = document.DocumentElement["categories"];
                if (categoriesNode != null) {
                    this.ExcludeException(categoriesNode);
                }
            } catch (Exception ex) {
                Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(AirExplorer.Licensing.BridgeTokenLicense.LogImportance.Detailed, string.Format("Could not load accounts.xml: {0}", ex.Message));

                return tagger;
            }

            return tagger;
        }

        /// <summary>
        /// Reads accounts categories
        /// </summary>
        private void ExcludeException(XmlElement value) {
            // Categories are matched by element name and added only if not already present, so
            // loading the same file twice creates no duplicates.
            foreach (XmlElement node in value.ChildNodes) {
                if (node.Name == "category") {
                    var categoryName = node.GetAttribute("Name");
                    if (!this.m_ManagerInstance.Contains(categoryName)) {
                        this.m_ManagerInstance.Add(categoryName);
                    }
                }
            }
        }

        /// <summary>
        /// Writes accounts.xml file to disk
        /// </summary>
        public void CollectException() {
            if (this.m_WriterInstance.Length > 0 && !Directory.Exists(this.m_WriterInstance)) {
                Directory.CreateDirectory(this.m_WriterInstance);
            }

            lock (this) {
                // Events are turned off during the write so this process's own save does not
                // trigger RunException; they are turned back on after all attempts.
                if (this.statusInstance != null) {
                    this.statusInstance.EnableRaisingEvents = false;
                }

                // Up to six attempts with a one-second pause after each failure. After the sixth
                // failure the method returns without throwing, and only the log records the error.
                for (int i = 0; i < 6; i++) {
                    try {
                        var document = new XmlDocument();
                        document.XmlResolver = null;

                        // Each attempt builds a fresh document whose root element is named by
                        // setterInstance and carries the version in _TestsInstance.
                        document.LoadXml("<?xml version=\"1.0\"?>\n<" + this.setterInstance + " version = \"" + this._TestsInstance + "\" />");

                        var accountsNode = document.CreateElement("accounts");
                        foreach (var acc in this.List) {
                            // Accounts for which SortServer returns null are left out of the file.
                            var accNode = acc.SortServer(accountsNode);
                            if (accNode != null) {
                                accountsNode.AppendChild(accNode);
                            }
                        }

                        document.DocumentElement.AppendChild(accountsNode);

                        var categoriesNode = document.CreateElement("categories");
                        this.RemoveException(categoriesNode);
                        document.DocumentElement.AppendChild(categoriesNode);

                        // FileMode.Create truncates any existing file, and FileShare.None keeps
                        // other processes out during the write; a sharing violation here is one of
                        // the failures that is retried.
                        var stream = new FileStream(Path.Combine(this.m_WriterInstance, this.processInstance),
                            FileMode.Create, FileAccess.Write, FileShare.None);
                        document.Save(stream);
                        stream.Close();

                        try {
                            // The backup is overwritten after every successful save, and a failed
                            // copy does not count as a failed save.
                            File.Copy(Path.Combine(this.m_WriterInstance, this.processInstance), Path.Combine(this.m_WriterInstance, this.processInstance) + ".backup", true);
                        } catch {
                        }

                        Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(Licensing.BridgeTokenLicense.LogImportance.OnlyToFile, "accounts.xml saved");

                        break;
                    } catch (Exception ex) {
                        Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(Licensing.BridgeTokenLicense.LogImportance.Detailed, string.Format("Could not save accounts.xml: {0}", ex.Message));
                        Thread.Sleep(1000);
                    }
                }

                if (this.statusInstance != null) {
                    this.statusInstance.EnableRaisingEvents = true;
                }
            }
        }

        /// <summary>
        /// Writes accounts categories to disk
        /// </summary>
        private void RemoveException(XmlElement init) {
            // Writes each category as a category element with a Name attribute, the form
            // ExcludeException reads back.
            foreach (var t in this.Categories) {
                var categoryNode = init.OwnerDocument.CreateElement("category");
                var nameAttribute = init.OwnerDocument.CreateAttribute("Name");
                nameAttribute.Value = t;
                categoryNode.Attributes.Append(nameAttribute);
                init.AppendChild(categoryNode);
            }
        }

        /// <summary>
        /// Export accounts to file
        /// </summary>
        public void ResolveException(string init, string ord, List<AirExplorer.Items.SerializerPredicate> serv) {
            // A null serv exports every account; otherwise only accounts contained in serv are
            // exported, in the order of List. Categories are not exported. Each account goes
            // through GetServer, the whole document is encrypted with the password in ord, and any
            // error is shown to the user instead of thrown.
            lock (this) {
                try {
                    var document = new XmlDocument();
                    document.XmlResolver = null;
                    document.LoadXml("<?xml version=\"1.0\"?>\n<" + this.setterInstance + " version = \"" + this._TestsInstance + "\" />");
                    XmlElement accountsNode = document.CreateElement("accounts");

                    foreach (var acc in this.List) {
                        if ((serv != null) && (!serv.Contains(acc))) {
                            continue;
                        }

                        var accNode = acc.GetServer(accountsNode);
                        if (accNode != null) {
                            accountsNode.AppendChild(accNode);
                        }
                    }

                    document.DocumentElement.AppendChild(accountsNode);

                    string output = document.OuterXml;

                    output = Renci.Common.StringEncryption.Encrypt(output, ord);

                    File.WriteAllText(init, output);

                    MessageBox.Show(Filter.RuleListenerFilter.MoveTest().InterruptTest("ACCOUNTSEXPORTED"), Listeners.FacadeIdentifier.CalcStub(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                } catch (Exception ex) {
                    MessageBox.Show(Filter.RuleListenerFilter.MoveTest().InterruptTest("EXPORTERROR") + ": " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Imports accounts from file
        /// </summary>
        /// <returns>True if import was success or false if not. Visually communicates success or failure</returns>
        internal bool CountException(string ident, string cont) {
            // A CryptographicException from decryption is reported as a wrong password. Imported
            // accounts are appended through Add, so they keep any id they carry, then everything
            // is saved. Categories in the imported file are not read. Accounts added before a
            // later error stay in memory unsaved.
            string output;
            XmlDocument document;

            try {
                output =
                    Renci.Common.StringEncryption.Decrypt(File.ReadAllText(ident), cont, true);

                document = new XmlDocument();
                document.XmlResolver = null;
                document.LoadXml(output);

                this._InitializerInstance = document.DocumentElement.Attributes["version"].InnerText;

                foreach (XmlElement node in document.DocumentElement["accounts"].ChildNodes) {
                    if (node.Name == "account") {
                        var account = new AirExplorer.Items.SerializerPredicate();
                        if (account.MoveServer(node))
                        {
                            this.Add(account);
                        }
                    }
                }

                this.CollectException();
            } catch (CryptographicException) {
                MessageBox.Show(Filter.RuleListenerFilter.MoveTest().InterruptTest("IMPORTINVALIDPASSWORD"), Listeners.FacadeIdentifier.CalcStub(), MessageBoxButton.OK, MessageBoxImage.Warning);

                return false;
            } catch (Exception ex) {
                MessageBox.Show(Filter.RuleListenerFilter.MoveTest().InterruptTest("IMPORTERROR") + ": " + ex.ToString());

                return false;
            }

            return true;
        }

        /// <summary>
        /// Moves an account up or down in the accounts list
        /// </summary>
        public void RevertException(AirExplorer.Items.SerializerPredicate value, bool setattr) {
            // setattr true moves the account one place up, false one place down. Example: index 0
            // moved up gives −1 and returns; the last index moved down gives Count and nothing
            // moves. An account not in the list is ignored, and only a real move triggers a save.
            if (value == null) {
                return;
            }

            int index;
            if ((index = this.List.IndexOf(value)) >= 0) {
                int newIndex = setattr ? index - 1 : index + 1;

                if (newIndex < 0) {
                    return;
                }

                if (newIndex < this.List.Count) {
                    this._CustomerInstance.RemoveAt(index);
                    this._CustomerInstance.Insert(newIndex, value);

                    this.CollectException();
                }
            }
        }

        /// <summary>
        /// Reorganizes the list of accounts when doing a drag&amp;drop operation
        /// </summary>
        public void RateParser(int start_item, int counter_Position) {
            // RepositoryTokenList.MapStub receives the backing list and both positions, then the
            // new order is saved.
            AirExplorer.Lists.RepositoryTokenList.MapStub(this._CustomerInstance, start_item, counter_Position);

            this.CollectException();
        }

        /// <summary>
        /// Adds a new account to the accounts list (in memory only!)
        /// </summary>
        public void Add(AirExplorer.Items.SerializerPredicate account) {
            // Adds in memory only, without locking or saving; callers must call CollectException
            // to make the change persist.
            if (!account.Id.HasValue) {
                account.Id = this.RestartParser();
            }

            this._CustomerInstance.Add(account);
        }

        /// <summary>
        /// Removes an account from the accounts list and saves the list
        /// </summary>
        public bool Remove(AirExplorer.Items.SerializerPredicate account) {
            // The list is saved even when the account was not found; the return value says whether
            // it was.
            bool removed;
            lock (this) {
                removed = this._CustomerInstance.Remove(account);
            }

            this.CollectException();

            return removed;
        }

        /// <summary>
        /// Gets an account by provider and user name
        /// </summary>
        /// <returns>An account with the specified provider and user name. null if no account matches</returns>
        public AirExplorer.Items.SerializerPredicate ConcatParser(string asset, string connection) {
            // Returns the first match in list order; both comparisons are exact and
            // case-sensitive.
            lock (this) {
                foreach (AirExplorer.Items.SerializerPredicate account in this.List) {
                    if (account.Name == connection && account.Provider == asset) {
                        return account;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets an account by provider, user name and account name
        /// </summary>
        /// <returns>An account with the specified provider, user name and account name. If no such account exists, returns the first account with the specified provider and user name or null if no account matches</returns>
        public AirExplorer.Items.SerializerPredicate PushParser(string last, string selection, string res) {
            // An empty or null display name means a provider and user-name lookup. Example: two
            // Box accounts named a with display names Work and Home: asking for Home returns the
            // second, and asking for Other returns the first.
            if (string.IsNullOrEmpty(res)) {
                return this.ConcatParser(last, selection);
            }

            lock (this) {
                AirExplorer.Items.SerializerPredicate fallback = null;
                foreach (var account in this.List) {
                    if (account.Name == selection && account.Provider == last) {
                        if (account.DisplayName == res) {
                            return account;
                        }

                        if (fallback == null) {
                            fallback = account;
                        }
                    }
                }

                return fallback;
            }
        }

        /// <summary>
        /// Returns a list of accounts by display name
        /// </summary>
        /// <returns>A list of accounts which display name matches the specified string</returns>
        public List<AirExplorer.Items.SerializerPredicate> PrepareParser(string task) {
            lock (this) {
                // FindAll returns a new list, so callers may change it without affecting the
                // account list.
                return this._CustomerInstance.FindAll(account => {
                    return account.DisplayName == task;
                });
            }
        }

        /// <summary>
        /// Returns a list of accounts by Id
        /// </summary>
        /// <returns>A list of accounts with the specified id</returns>
        public List<AirExplorer.Items.SerializerPredicate> LoginParser(uint end_param) {
            lock (this) {
                // Ids are meant to be unique, but the result is a list so any duplicates read from
                // a file are all returned.
                return this._CustomerInstance.FindAll(account => {
                    return account.Id == end_param;
                });
            }
        }

        /// <summary>
        /// Returns a list of accounts by display name or, if none matches, by Id
        /// </summary>
        /// <returns>The accounts which display name matches the specified string, otherwise the account with that Id, if any</returns>
        public List<AirExplorer.Items.SerializerPredicate> QueryParser(string task) {
            // A display-name match always wins. Example: for the text 42, the id 42 is tried only
            // if no account has the display name 42. Text that is not a number gives an empty
            // list.
            var accounts = this.PrepareParser(task);
            if (accounts.Count > 0) {
                return accounts;
            }

            var result = new List<AirExplorer.Items.SerializerPredicate>();
            uint id;
            if (uint.TryParse(task, out id)) {
                var account = this.AssetParser(id);
                if (account != null) {
                    result.Add(account);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a unique id to be assigned to a new account
        /// </summary>
        /// <returns>An account unique identifier</returns>
        private uint RestartParser() {
            // A new Random seeded from the clock is made on each call. Candidates lie between 100
            // and int.MaxValue − 1, so ids below 100 are never generated, and the loop repeats
            // until the id is unused.
            var random = new Random();
            lock (this) {
                uint id;
                do {
                    id = (uint)random.Next(100, int.MaxValue);
                } while (this._CustomerInstance.Any(account => {
                    return account.Id == id;
                }));

                return id;
            }
        }

        /// <summary>
        /// Returns an account by Id
        /// </summary>
        /// <returns>The first account with a particular Id. Null if no account matches</returns>
        public AirExplorer.Items.SerializerPredicate AssetParser(uint init_count) {
            lock (this) {
                // Returns the first account with that id, or null if none has it.
                return this._CustomerInstance.FirstOrDefault(account => {
                    return account.Id == init_count;
                });
            }
        }

        /// <summary>
        /// Adds an account category
        /// </summary>
        /// <returns>True if category added. False otherwise (e.g. if there's already a category with that name)</returns>
        public bool LogoutParser(string i) {
            // The name match is case-sensitive, and the file is saved only when a new category is
            // actually added.
            if (!this.m_ManagerInstance.Contains(i)) {
                this.m_ManagerInstance.Add(i);

                this.CollectException();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes an account category
        /// </summary>
        /// <returns>True if category deleted. False otherwise</returns>
        public bool InstantiateParser(string i) {
            // Removes from memory only, with no save; the removal reaches the file at the next
            // CollectException.
            return this.m_ManagerInstance.Remove(i);
        }
    
/// <summary>
/// Returns true while the static CompareAdvisableModel field is null.
/// </summary>
internal static bool VerifyAdvisableModel() {return CompareAdvisableModel == null;}}
}
