/*
 * Keeps the bookmark list in memory and saves it to Bookmarks.xml in an application folder under
 * the user's application-data directory. The single shared instance, created by the static
 * initializer, loads the file in its constructor. ChangeAttr and PublishAttr save after changing
 * the list, while InvokeAttr and ListAttr change it only in memory. Bookmarks are matched on
 * provider, account and path together.
 */
namespace Bookmarks
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    internal class BookmarkStore
    {
        static private BookmarkStore _value = new BookmarkStore();
        static private BookmarkStore TestAdvisableDispatcher;
        static public BookmarkStore GetInstance()
        {
            return _value;
        }
        static internal bool RemoveAdvisableDispatcher()
        {
            return TestAdvisableDispatcher == null;
        }
        private List<Bookmark> dispatcherInstance;
        public List<Bookmark> List 
        {
            get { return dispatcherInstance; }
            private set { dispatcherInstance = value; }
        }

        /// <summary>
        /// Folder path, ending with a directory separator.
        /// </summary>
        protected string annotationInstance;

        protected string m_BaseInstance;

        /// <summary>
        /// Version written into the root element on save.
        /// </summary>
        protected string m_InterpreterInstance;

        /// <summary>
        /// Version read from the file's root element on load.
        /// </summary>
        protected string m_CandidateInstance;

        /// <summary>
        /// Root element name used when saving.
        /// </summary>
        protected string m_ClassInstance;

        public BookmarkStore()
        {
            annotationInstance = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + AppInfo.GetAppFolderName() + Path.DirectorySeparatorChar;
            m_BaseInstance = "Bookmarks.xml";
            m_InterpreterInstance = "1.0";
            m_CandidateInstance = "1.0";
            m_ClassInstance = "Bookmarks";
            List = new List<Bookmark>();
            EnableAttr();
        }

        /// <summary>
        /// Creates the folder if needed. A missing Bookmarks.xml makes the load fail quietly,
        /// leaving the list empty.
        /// </summary>
        private void EnableAttr()
        {
            if (annotationInstance.Length > 0 && !Directory.Exists(annotationInstance))
            {
                Directory.CreateDirectory(annotationInstance);
            }
            OrderAttr(Path.Combine(annotationInstance, m_BaseInstance));
        }

        /// <summary>
        /// Expects a root element with a version attribute and a bookmarks child holding Bookmark
        /// elements; the root's name is not checked. Any error returns false, and bookmarks added
        /// before the error stay in the list.
        /// </summary>
        protected bool OrderAttr(string key)
        {
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(key);
                m_CandidateInstance = xmlDocument.DocumentElement.Attributes["version"].InnerText;
                foreach (XmlElement element in xmlDocument.DocumentElement["bookmarks"].ChildNodes)
                {
                    if (element.Name == "Bookmark")
                    {
                        Bookmark bookmark = new Bookmark();
                        bool blRet = bookmark.LoadFromXml(element);
                        if (blRet)
                        {
                            List.Add(bookmark);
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

        /// <summary>
        /// Writes the full list to Bookmarks.xml.backup and then copies it over Bookmarks.xml. A
        /// failure during the write therefore leaves the previous file unchanged. Errors are
        /// swallowed.
        /// </summary>
        public void ConnectAttr()
        {
            if (annotationInstance.Length > 0 && !Directory.Exists(annotationInstance))
            {
                Directory.CreateDirectory(annotationInstance);
            }
            lock (this)
            {
                try
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    xmlDocument.LoadXml("<?xml version=\"1.0\"?>\n<" + m_ClassInstance + " version = \"" + m_InterpreterInstance + "\" />");
                    var pubRoot = xmlDocument.CreateElement("bookmarks");
                    foreach (var bookmark in List)
                    {
                        // Bookmarks whose ToXml returns null are left out of the saved file.
                        var element = bookmark.ToXml(pubRoot);
                        if (element != null)
                        {
                            pubRoot.AppendChild(element);
                        }
                    }
                    xmlDocument.DocumentElement.AppendChild(pubRoot);
                    xmlDocument.Save(Path.Combine(annotationInstance, m_BaseInstance + ".backup"));
                    File.Copy(Path.Combine(annotationInstance, m_BaseInstance + ".backup"), Path.Combine(annotationInstance, m_BaseInstance), true);
                }
                catch 
                {
                    return;
                }
            }
        }
        /// <summary>
        /// All four strings must be non-empty. Duplicates are not checked, and nothing is saved.
        /// </summary>
        public bool InvokeAttr(string value, string attr, string serv, string map2)
        {
            if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(attr) && !string.IsNullOrEmpty(serv) && !string.IsNullOrEmpty(map2))
            {
                Bookmark bookmarkItem = new Bookmark(value, attr, serv, map2);
                List.Add(bookmarkItem);
                return true;
            }
            return false;
        }
        /// <summary>
        /// If a bookmark matches, only its DisplayName is updated; otherwise the given object
        /// itself is added. Either way the list is saved.
        /// </summary>
        public void ChangeAttr(Bookmark reference)
        {
            var item = List.Find(bookmark => bookmark.Provider == reference.Provider && bookmark.Account == reference.Account && bookmark.Path == reference.Path);
            if (item != null)
            {
                item.DisplayName = reference.DisplayName;
            }
            else
            {
                List.Add(reference);
            }

            ConnectAttr();
        }

        public bool MapAttr(string task, string ivk, string field)
        {
            var listenerItem = List.Find(bookmark => bookmark.Provider == task && bookmark.Account == ivk && bookmark.Path == field);
            return listenerItem != null;
        }
        /// <summary>
        /// Returns the stored bookmark, or a new one with an empty fourth argument that is not
        /// added to the list.
        /// </summary>
        public Bookmark FlushAttr(string reference, string vis, string role)
        {
            var auxiliaryItem = List.Find(bookmark => bookmark.Provider == reference && bookmark.Account == vis && bookmark.Path == role);
            if (auxiliaryItem == null)
            {
                auxiliaryItem = new Bookmark(reference, vis, role, "");
            }
            return auxiliaryItem;
        }
        /// <summary>
        /// Returns the first bookmark whose DisplayName matches exactly, or null.
        /// </summary>
        public Bookmark AddAttr(string asset)
        {
            return List.Find(bookmark => bookmark.DisplayName == asset);
        }
        /// <summary>
        /// Removes the first matching bookmark without saving.
        /// </summary>
        public void ListAttr(Bookmark setup)
        {
            var listenerItem = List.Find(bookmark => bookmark.Provider == setup.Provider && bookmark.Account == setup.Account && bookmark.Path == setup.Path);
            if (listenerItem != null)
            {
                List.Remove(listenerItem);
            }
        }

        /// <summary>
        /// Moves the bookmark one place toward index 0 when ivkclose is true, and one place toward
        /// the end otherwise, then saves. In a list of 3, index 0 moving up or index 2 moving down
        /// does nothing, while index 1 moving up ends at 0.
        /// </summary>
        public void PublishAttr(Bookmark instance, bool ivkclose)
        {
            if (instance == null)
            {
                return;
            }
            int index;
            if ((index = List.IndexOf(instance)) >= 0)
            {
                int newIndex = ivkclose ? index - 1 : index + 1;
                if (newIndex < 0)
                {
                    return;
                }
                if (newIndex < List.Count)
                {
                    List.RemoveAt(index);
                    List.Insert(newIndex, instance);
                    ConnectAttr();
                }
                else
                {
                    return;
                }
            }
        }
    }
}
