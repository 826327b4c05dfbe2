/*
 * Keeps the in-memory list of cloud accounts and mirrors it to Accounts.xml in the user's
 * application-data folder. A static instance is built when the class is first used, and its
 * constructor reads the file once. MoveAccount, Remove and Import change the list and then rewrite
 * the whole file through Save. Export and Import exchange the list with a file whose text goes
 * through XmlCrypto together with a password. Several members lock on the instance around list
 * access.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Xml;
using System.IO;
using CloudClient.Model;

namespace AccountStore
{
    class AccountStore2
    {
        protected String FolderPath;
        protected String FileName;
        protected String FileVersion;
        protected String DocumentVersion;
        protected String RootElementName;

        /// <summary>
        /// Created during type initialization, so the file is already read when GetInstance first
        /// returns. The constructor is public, and any other instance reads the file again on its
        /// own.
        /// </summary>
        private static AccountStore2 instance = new AccountStore2();
        public static AccountStore2 GetInstance()
        {
            return instance;
        }

        private List<Account> accounts;
        public List<Account> List { get { return accounts; } private set { accounts = value; } }

        public AccountStore2()
        {
            FolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                + System.IO.Path.DirectorySeparatorChar + Common.Utilities.CommonUtilities.AppFolderName()
                + System.IO.Path.DirectorySeparatorChar;
            FileName = "Accounts.xml";
            FileVersion = "1.0";
            DocumentVersion = "1.0";
            RootElementName = "CloudAccounts";
            List = new List<Account>();
            Load();
        }

        private void Load()
        {
            // Creating the folder here lets Save write later. A missing file is left to
            // LoadAccounts, whose false result is ignored, so the list starts empty.
            if (FolderPath.Length > 0 && !Directory.Exists(FolderPath))
            {
                System.IO.Directory.CreateDirectory(FolderPath);
            }
            LoadAccounts(Path.Combine(FolderPath, FileName));
        }

        public int CountByProvider(string cloud)
        {
            lock (this)
            {
                return List.Count(account => account.Provider == cloud);
            }
        }

        /// <summary>
        /// Returns false on any exception, such as a missing file, malformed XML, a root with no
        /// version attribute (Attributes[...] gives null) or no accounts element. Accounts added
        /// before the exception stay in the list.
        /// </summary>
        protected bool LoadAccounts(string configFile)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(configFile);
                DocumentVersion = xmlDoc.DocumentElement.Attributes["version"].InnerText;

                XmlElement elmAccounts = xmlDoc.DocumentElement["accounts"];

                // The foreach casts every child node to XmlElement, so a comment node ends the
                // load through the catch. An Account is kept only for elements named account for
                // which EMjZ69BgjD returns true; other elements are dropped silently.
                foreach (XmlElement child in elmAccounts.ChildNodes)
                {
                    if (child.Name == "account")
                    {
                        Account act = new Account();
                        if (act.EMjZ69BgjD(child))
                        {
                            List.Add(act);
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public void Save()
        {
            if (FolderPath.Length > 0 && !Directory.Exists(FolderPath))
            {
                System.IO.Directory.CreateDirectory(FolderPath);
            }

            // The lock covers building and writing the document, so locking members cannot change
            // the list while it is written. Any exception is swallowed and the caller gets no
            // signal.
            lock (this)
            try
            {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml("<?xml version=\"1.0\"?>\n" +
                        "<" + RootElementName + " version = \"" + FileVersion + "\" />");

                    XmlElement elmAccounts = xmlDoc.CreateElement("accounts");
                    foreach (Account act in List)
                    {
                        // A null result from TBEZ8Vg58t leaves that account out of the file.
                        XmlElement child = act.TBEZ8Vg58t(elmAccounts);
                        if (child != null)
                        {
                            elmAccounts.AppendChild(child);
                        }
                    }

                    xmlDoc.DocumentElement.AppendChild(elmAccounts);
                    // Serializing to Accounts.xml.backup and then copying it over Accounts.xml
                    // means a failure while writing leaves the existing Accounts.xml unchanged.
                    // The backup file stays on disk afterwards.
                    xmlDoc.Save(Path.Combine(FolderPath, FileName + ".backup"));
                    File.Copy(Path.Combine(FolderPath, FileName + ".backup"), Path.Combine(FolderPath, FileName), true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds the same document shape as Save, but calls RggZOd7siJ for each account. The whole
        /// XML text and the password then go through XmlCrypto.x8oBh21Tyy, and the result
        /// overwrites sFile. Success and failure are both reported by message box.
        /// </summary>
        public void Export(string sFile, string password)
        {
            lock (this)
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml("<?xml version=\"1.0\"?>\n" +
                        "<" + RootElementName + " version = \"" + FileVersion + "\" />");

                    XmlElement elmAccounts = xmlDoc.CreateElement("accounts");
                    foreach (Account act in List)
                    {
                        XmlElement child = act.RggZOd7siJ(elmAccounts);
                        if (child != null)
                        {
                            elmAccounts.AppendChild(child);
                        }
                    }

                    xmlDoc.DocumentElement.AppendChild(elmAccounts);
                    string sXml = xmlDoc.OuterXml;
                    sXml = aOvb53INLrWiq6EUjYE.XmlCrypto.x8oBh21Tyy(sXml, password);
                    File.WriteAllText(sFile, sXml);

                    System.Windows.MessageBox.Show(Localization2.Localizer.GetInstance().Translate("ACCOUNTSEXPORTED"), Common.Utilities.CommonUtilities.AppName(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(Localization2.Localizer.GetInstance().Translate("EXPORTERROR") + ": " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// The file text passes through XmlCrypto.IIfBgQhjT6 with the password before it is parsed.
        /// Accepted accounts are appended after the existing ones without any comparison against
        /// them. DocumentVersion takes the imported value, and Save then rewrites Accounts.xml. A
        /// CryptographicException gets the password message, and any other exception gets the
        /// generic error with details.
        /// </summary>
        internal void Import(string sFile, string password)
        {
            try
            {
                string sXml = File.ReadAllText(sFile);
                sXml = aOvb53INLrWiq6EUjYE.XmlCrypto.IIfBgQhjT6(sXml, password);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(sXml);
                DocumentVersion = xmlDoc.DocumentElement.Attributes["version"].InnerText;
                XmlElement elmAccounts = xmlDoc.DocumentElement["accounts"];

                foreach (XmlElement child in elmAccounts.ChildNodes)
                {
                    if (child.Name == "account")
                    {
                        Account act = new Account();
                        if (act.EMjZ69BgjD(child))
                        {
                            List.Add(act);
                        }
                    }
                }

                this.Save();
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                System.Windows.MessageBox.Show(Localization2.Localizer.GetInstance().Translate("IMPORTINVALIDPASSWORD"), Common.Utilities.CommonUtilities.AppName(), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Localization2.Localizer.GetInstance().Translate("IMPORTERROR") + ": " + ex.ToString());
            }
        }

        /// <summary>
        /// With [A, B, C], moving B up removes index 1 and inserts at 0, giving [B, A, C]. Moving A
        /// up (target -1) or C down (target 3) returns without saving. The target is checked
        /// against Count before RemoveAt, so any accepted target is still a valid insert index
        /// afterwards.
        /// </summary>
        public void MoveAccount(Account act, bool moveUp)
        {
            if (act == null)
                return;
            int pos1 = this.List.IndexOf(act);
            if (pos1 >= 0)
            {
                int pos2 = moveUp ? pos1 - 1 : pos1 + 1;
                if (pos2 < 0)
                    return;
                if (pos2 >= this.List.Count)
                    return;
                this.List.RemoveAt(pos1);
                this.List.Insert(pos2, act);
                Save();//Save accounts
            }
        }
        /// <summary>
        /// Save runs even when act was not in the list, so the file is rewritten either way. The
        /// return value only reports whether anything was removed.
        /// </summary>
        public bool Remove(Account act)
        {
            bool bRemoved;
            lock (this)
            {
                bRemoved = this.List.Remove(act);
            }
            Save();//Save accounts
            return bRemoved;
        }

        /// <summary>
        /// Returns the first account in list order whose Name and Provider both match exactly
        /// (case-sensitive), or null when none does.
        /// </summary>
        public Account Find(string provider, string name)
        {
            lock (this)
                foreach (Account act in this.List)
                    if (act.Name == name && act.Provider == provider)
                        return act;
            return null;
        }

        /// <summary>
        /// Matches on DisplayName rather than Name. FindAll returns a new list, which is empty when
        /// nothing matches.
        /// </summary>
        public List<Account> FindByAlias(string alias)
        {
            lock (this)
            {
                List<Account> actsFound = new List<Account>();
                actsFound = this.List.FindAll(account => account.DisplayName == alias);
                return actsFound;
            }
        }
    }
}
