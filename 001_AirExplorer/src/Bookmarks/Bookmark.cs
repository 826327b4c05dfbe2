/*
 * Holds one saved location in a cloud account, given by provider, account and path plus a display
 * name, and converts it to and from a small XML element. ToXml writes a Bookmark element with four
 * property children of one attribute each, which is the shape LoadFromXml reads back. FindAccount
 * resolves the bookmark to a live account through the kernel's manager lookup.
 */
using CloudClient.Model;
using System;

namespace Bookmarks
{
    class Bookmark
    {
        private String provider;
        private String path;
        private String account;
        private String displayName;

        public String Provider { get { return provider; } set { provider = value; } }
        public String Path { get { return path; } set { path = value; } }
        public String Account { get { return account; } set { account = value; } }
        public String DisplayName { get { return displayName; } set { displayName = value; } }

        public Bookmark()
        {
            
        }

        /// <summary>
        /// With no display name, one is built from the last path segment: provider "ftp", account
        /// "user1" and path "/Docs/Report" give "ftp - user1 - Report". A path without '/' is used
        /// whole, and a trailing '/' gives an empty segment. A null path makes IndexOf throw, which
        /// is caught and leaves pathName null, so it adds nothing to the concatenation.
        /// </summary>
        public Bookmark(String provider, String account, String path, String displayName)
        {
            Provider = provider;
            Account = account;
            Path = path;
            if (!String.IsNullOrEmpty(displayName))
            {
                DisplayName = displayName;
            }
            else
            {
                String pathName = path;
                try
                {
                    if (path.IndexOf('/') > -1)
                    {
                        pathName = path.Substring(path.LastIndexOf('/') + 1);
                    }
                }
                catch
                {
                }
                DisplayName = provider + " - " + account + " - " + pathName;
            }
            
        }

        /// <summary>
        /// Each XPath takes the first property child that carries that attribute. A missing
        /// attribute gives null, and reading Value throws, so the method returns false with the
        /// properties read before it already assigned.
        /// </summary>
        internal bool LoadFromXml(System.Xml.XmlElement child)
        {
            try
            {
                Provider = child.SelectSingleNode("property/@Provider").Value;
                Path = child.SelectSingleNode("property/@Path").Value;
                Account = child.SelectSingleNode("property/@Account").Value;
                DisplayName = child.SelectSingleNode("property/@DisplayName").Value;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The new element is appended to xmlElement here and also returned to the caller.
        /// </summary>
        internal System.Xml.XmlElement ToXml(System.Xml.XmlElement xmlElement)
        {
            System.Xml.XmlElement child;
            System.Xml.XmlAttribute atr;
            System.Xml.XmlDocument doc = xmlElement.OwnerDocument;
            System.Xml.XmlElement bkmk = doc.CreateElement("Bookmark");
            atr = doc.CreateAttribute("type");
            atr.Value = "Bookmark";
            bkmk.Attributes.Append(atr);

            child = doc.CreateElement("property");
            atr = doc.CreateAttribute("Provider");
            atr.Value = Provider.ToString();
            child.Attributes.Append(atr);
            bkmk.AppendChild(child);

            child = doc.CreateElement("property");
            atr = doc.CreateAttribute("Path");
            atr.Value = Path;
            child.Attributes.Append(atr);
            bkmk.AppendChild(child);

            child = doc.CreateElement("property");
            atr = doc.CreateAttribute("Account");
            atr.Value = Account;
            child.Attributes.Append(atr);
            bkmk.AppendChild(child);

            child = doc.CreateElement("property");
            atr = doc.CreateAttribute("DisplayName");
            atr.Value = DisplayName.ToString();
            child.Attributes.Append(atr);
            bkmk.AppendChild(child);

            xmlElement.AppendChild(bkmk);
            return bkmk;
        }

        /// <summary>
        /// Returns the Account of the manager that Kernel.GetManager finds for this Provider and
        /// Account, or null when there is none.
        /// </summary>
        public Account FindAccount()
        {
            AirExplorer.Core.AccountManager mgr = AirExplorer.Core.Kernel.Instance.GetManager(Provider, Account);
            if (mgr != null)
            {
                return mgr.Account;
            }
            return null;
        }
    }
}
