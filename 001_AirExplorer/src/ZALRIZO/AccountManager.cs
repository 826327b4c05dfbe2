/*
 * Keeps the user's list of cloud accounts, loaded from an XML file in the application-data folder
 * when the single static instance is built, and written back after changes. Loading and importing
 * both read a root element with a version attribute and an "accounts" child, and pass each valid
 * "account" element through Add, which gives each account an Id no other account in the list has.
 * Save writes the whole list to a ".backup" file first and then copies it over the main file.
 * Export encrypts the document with a password. Import decrypts it, skips accounts already present
 * by provider and name, and then saves.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using Localization2;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace ZALRIZO
{
	class AccountManager
	{
		protected string dataFolder;
		protected string fileName;
		protected string fileVersion;
		protected string loadedVersion;
		protected string rootNodeName;
		/// <summary>
		/// The one shared instance, built by the static constructor before any use; GetInstance
		/// only returns it.
		/// </summary>
		static AccountManager instance;

		private List<CloudClient.Model.Account> accounts;
		public List<CloudClient.Model.Account> List {
			get { return accounts; }
			private set { accounts = value; }
		}

		#region Singleton
		static AccountManager()
		{
			instance = new AccountManager();
		}

		public static AccountManager GetInstance()
	    {
	        return instance;
	    }
		#endregion

		public AccountManager()
		{
			dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + AppInfo.GetAppFolderName() + Path.DirectorySeparatorChar;
			fileName = @"Accounts.xml";
			fileVersion = @"1.0";
			// Overwritten by the version attribute of whichever file was last loaded or imported.
			loadedVersion = @"1.0";
			rootNodeName = @"CloudAccounts";

			List = new List<CloudClient.Model.Account>();

			// The list is filled from disk while the static constructor runs, so GetInstance never
			// hands out an unloaded manager.
			Load();
		}

		private void Load()
		{
		    // The folder is created here so that a later Save can write to it; if the file is
		    // missing, LoadAccounts fails and the list stays empty.
		    if (dataFolder.Length > 0) {
		        if (!Directory.Exists(dataFolder)) {
		            Directory.CreateDirectory(dataFolder);
		        }
		    }
			LoadAccounts(Path.Combine(dataFolder, fileName));
		}

		/// <summary>
		/// Matching is exact string equality on Provider.
		/// </summary>
		public int GetCountByCloudName(string cloudName)
		{
			lock (this) {
				return List.Count(account => account.Provider == cloudName);
			}
		}

		protected bool LoadAccounts(string AccountsPath)
		{
			// Any failure, such as a missing file, a missing version attribute or accounts
			// element, or malformed XML, makes this return false; accounts added before the
			// failure stay in the list.
			try {
				var doc = new XmlDocument();
				doc.Load(AccountsPath);
				loadedVersion = doc.DocumentElement.Attributes["version"].InnerText;
				XmlElement accountsNode = (XmlElement)doc.DocumentElement["accounts"];
				foreach (XmlElement accountNode in accountsNode.ChildNodes) {
					if (accountNode.Name == @"account") {
					    var account = new CloudClient.Model.Account();
					    // Only elements that InitFromXmlNode accepts are kept, and Add may give
					    // them a new Id.
					    if (account.InitFromXmlNode(accountNode))
					    {
					        Add(account);
					    }
					}
				}
			}
			catch {
			    return false;
			}
			return true;
		}

		public void Add(CloudClient.Model.Account account)
		{
			// A missing Id, or one another account has (an import, a hand-edited file), is filled in anew before the
			// account joins the list, so every stored account has one of its own.
			if (!account.Id.HasValue || List.Any(other => other.Id == account.Id)) {
				account.Id = NewId();
			}
			List.Add(account);
		}

		// An Id from 100 to int.MaxValue - 1 that no account of the list has.
		private uint NewId()
		{
			var random = new Random();
			lock (this) {
				uint id;
				do {
					id = (uint)random.Next(100, int.MaxValue);
				} while (List.Any(account => account.Id == id));
				return id;
			}
		}

		public void Save()
		{
		    if (dataFolder.Length > 0) {
		        if (!Directory.Exists(dataFolder)) {
		            Directory.CreateDirectory(dataFolder);
		        }
		    }
			try {
				lock (this) {
					var doc = new XmlDocument();
					// Builds the same shape LoadAccounts reads: the root element with a version
					// attribute, holding one "accounts" element.
					doc.LoadXml(@"<?xml version=""1.0""?>" + "\n" + @"<" + rootNodeName + @" version = """ + fileVersion + @""" />");
					var accountsNode = doc.CreateElement("accounts");
					foreach (CloudClient.Model.Account account in List) {
						// Accounts for which ExportToXmlElement returns null are left out of the
						// saved file.
						XmlElement accountElemenet = account.ExportToXmlElement(accountsNode);
						if (accountElemenet != null) {
							accountsNode.AppendChild(accountElemenet);
						}
					}
					doc.DocumentElement.AppendChild(accountsNode);
					// The main file is replaced only by copying a fully saved backup, so an error
					// before the copy leaves it untouched; every error here is swallowed.
					doc.Save(Path.Combine(dataFolder, fileName + @".backup"));
					File.Copy(Path.Combine(dataFolder, fileName + @".backup"), Path.Combine(dataFolder, fileName), true);
				}
			}
			catch {
			}
		}

		public void ExportAccounts(string ExportPath, string EncryptionPassword)
		{
			try {
				lock (this) {
					var doc = new XmlDocument();
					doc.LoadXml(@"<?xml version=""1.0""?>" + "\n" + @"<" + rootNodeName + @" version = """ + fileVersion + @""" />");
					var accountsNode = doc.CreateElement("accounts");
					foreach (CloudClient.Model.Account account in List) {
						// Export uses ExportToXmlElementRaw rather than ExportToXmlElement, and
						// the whole document text is then encrypted with the password.
						XmlElement accountElemenet = account.ExportToXmlElementRaw(accountsNode);
						if (accountElemenet != null) {
							accountsNode.AppendChild(accountElemenet);
						}
					}
					doc.DocumentElement.AppendChild(accountsNode);
					string data = doc.OuterXml;
					data = CloudClient.StringCipher.Encrypt(data,EncryptionPassword);
					File.WriteAllText(ExportPath, data);
					// Both success and failure are reported in a message box, so callers never see
					// an exception.
					MessageBox.Show(Localizer.GetInstance().Translate("ACCOUNTSEXPORTED"), AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			catch (Exception ee) {
				MessageBox.Show(Localizer.GetInstance().Translate("EXPORTERROR") + @": " + ee.ToString());
			}
		}

		internal void ImportAccounts(string ImportPath, string DecryptionPassword)
		{
			try {
				var data = File.ReadAllText(ImportPath);
				// A CryptographicException from anywhere in this block is reported as a wrong
				// password; any other exception is reported as an import error.
				var decryptedData = CloudClient.StringCipher.Decrypt(data, DecryptionPassword);
				var doc = new XmlDocument();
				doc.LoadXml(decryptedData);
				loadedVersion = doc.DocumentElement.Attributes["version"].InnerText;
				XmlElement accountsNode = (XmlElement)doc.DocumentElement["accounts"];
				foreach (XmlElement accountNode in accountsNode.ChildNodes) {
					if (accountNode.Name == @"account") {
						var account = new CloudClient.Model.Account();
						if (account.InitFromXmlNode(accountNode)) {
							// An account whose provider and name pair is already in the list is
							// skipped, so importing the same file twice adds nothing new; the rest
							// go through Add, which renumbers any clashing Ids.
							var accountDuplicate = GetAccount(account.Provider,account.Name);
							if (accountDuplicate == null) {
								Add(account);
							}
						}
					}
				}
				// Saves even if no account was added.
				Save();
			}
			catch (CryptographicException) {
				MessageBox.Show(Localizer.GetInstance().Translate("IMPORTINVALIDPASSWORD"), AppInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			catch (Exception ee) {
				MessageBox.Show(Localizer.GetInstance().Translate("IMPORTERROR") + @": " + ee.ToString());
			}
		}

		/// <summary>
		/// Swaps the account with its neighbour. For [A,B,C], moving B down removes index 1 and
		/// inserts at 2, which gives [A,C,B]; moving A up gives -1, so the method returns without
		/// saving.
		/// </summary>
		public void MoveAccount(string name, string provider, bool up) {
			var account = List.Find(item => item.Name == name && item.Provider == provider);
			if (account == null) {
				return;
			}
			int index = List.IndexOf(account);
			if (index >= 0) {
				int newIndex = up ? index - 1 : index + 1;
				if (newIndex < 0) {
					return;
				}
				if (newIndex >= List.Count) {
					return;
				}
				List.RemoveAt(index);
				List.Insert(newIndex, account);
				Save();
			}
		}

		public bool RemoveAccount(string name, string provider)
		{
			bool retVal;
			lock (this) {
				// Removes every account with this name and provider; Save runs even when none
				// matched.
				retVal = List.RemoveAll(account => account.Name == name && account.Provider == provider) > 0;
			}
			Save();
			return retVal;
		}

		/// <summary>
		/// The parameters are ordered provider then name, the reverse of MoveAccount and
		/// RemoveAccount; returns the first match or null.
		/// </summary>
		public CloudClient.Model.Account GetAccount(string provider, string name)
		{
			lock (this) {
				foreach (var account in List) {
					if (account.Name == name && account.Provider == provider) {
						return account;
					}
				}
				return null;
			}
		}
	}
}
