using CloudClient.Export;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SyncModel;

namespace SyncTasks
{
    class SyncTaskManager
    {
        /// <summary>
        /// Created when the class is first used, and the constructor loads the file at that point.
        /// </summary>
        static SyncTaskManager instance = new SyncTaskManager();
        public static SyncTaskManager Instance { get { return instance; } }

        List<SyncEntry> tasks;

        public List<SyncEntry> List
        {
            get { return tasks; }
        }

        public SyncTaskManager()
        {
            Load();
        }

        public SyncEntry FindByName(string name)
        {
            return tasks.Find(item => (item.Name == name));
        }

        public void Load()
        {
            // The list is replaced before reading, so a missing or unreadable file leaves it empty
            // rather than keeping earlier entries.
            tasks = new List<SyncEntry>();

            string path = Path.Combine(AppConfiguration.AppSettings.GetInstance().configStore.GetDataFolder(), "synctasks.xml");
            if (!File.Exists(path)) { return; }

            try
            {
                XmlDocument doc = new XmlDocument();
                // No resolver, so external entities and DTDs referenced by the file are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(path);

                // Selects all child nodes of <SyncTasks>
                XmlNodeList nodes = doc.SelectNodes("//SyncTasks/*");
                // Any error, such as a missing attribute in one entry, ends the loop silently,
                // keeping only the tasks read before it.
                foreach (XmlNode node in nodes)
                {
                    SyncEntry prop = new SyncEntry(node);
                    tasks.Add(prop);
                }
            }
            catch
            {
            }
        }

        public void Save()
        {
            // Serialises concurrent saves so two writers do not overwrite the file at once.
            lock (this)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml("<?xml version=\"1.0\"?>" +
                        "\n<CloudSyncTasks version = \"1.0\" />");

                    XmlElement host = doc.CreateElement("SyncTasks");
                    foreach (SyncEntry prop in tasks)
                    {
                        prop.WriteXml(host);
                    }
                    doc.DocumentElement.AppendChild(host);

                    // FileMode.Create truncates the file first; if writing fails the old contents
                    // are already gone.
                    FileStream sw = new FileStream(
                        Path.Combine(AppConfiguration.AppSettings.GetInstance().configStore.GetDataFolder(),
                        "synctasks.xml"), FileMode.Create);
                    doc.Save(sw);
                    sw.Close();
                }
                catch (Exception ex)
                {
                    Log.Instance.DoLog(Log.LogImportance.Normal, "Sync tasks could not be saved: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Only the first task with the same name is replaced; the new task always goes to the
        /// front of the list.
        /// </summary>
        public void AddOrReplace(SyncEntry task)
        {
            foreach (SyncEntry existing in tasks)
            {
                if (existing.Name == task.Name)
                {
                    tasks.Remove(existing);
                    break;
                }
            }

            tasks.Insert(0, task);
            Save();
        }

        /// <summary>
        /// Removes every task with this name, then rewrites the file even if none matched.
        /// </summary>
        public void Remove(string name)
        {
            tasks.RemoveAll(saved => (saved.Name == name));
            Save();
        }

        /// <summary>
        /// Fails when oldName is missing or newName is already taken; renaming to the same name
        /// therefore returns false.
        /// </summary>
        public bool Rename(string oldName, string newName)
        {
            SyncEntry item = FindByName(oldName);
            if (item != null && FindByName(newName) == null)
            {
                item.Name = newName;
                Save();
                return true;
            }
            return false;
        }

        /// <summary>
        /// up moves the task one place up, otherwise down one; moves past either end are ignored.
        /// </summary>
        public void Move(string name, bool up)
        {
            SyncEntry task = FindByName(name);
            int pos = tasks.IndexOf(task), newPos = up ? pos - 1 : pos + 1;
            if (task != null && newPos >= 0 && newPos < tasks.Count)
            {
                tasks.RemoveAt(pos);
                tasks.Insert(newPos, task);
                Save();
            }
        }
    }

#if SYNCTASK_COPY
    class SyncTask
    {
        public string Name, LeftPath, RightPath,
            LeftAccount, RightAccount, LeftProvider, RightProvider;

        public KFKENDCJIIOPFPOCMAOIPDLOOELJNMDCGADL Exclusions = null;

        /// <summary>
        /// Each listed attribute must exist, or Value on a null node throws; Load catches this and
        /// stops reading.
        /// </summary>
        public SyncTask(System.Xml.XmlNode node)
        {
            Name = node.SelectSingleNode("@Name").Value;
            LeftPath = node.SelectSingleNode("property/@LeftPath").Value;
            RightPath = node.SelectSingleNode("property/@RightPath").Value;
            LeftAccount = node.SelectSingleNode("property/@LeftAccount").Value;
            RightAccount = node.SelectSingleNode("property/@RightAccount").Value;
            LeftProvider = node.SelectSingleNode("property/@LeftProvider").Value;
            RightProvider = node.SelectSingleNode("property/@RightProvider").Value;

            Exclusions = KFKENDCJIIOPFPOCMAOIPDLOOELJNMDCGADL.HKPGFIONLDPPEDDLFDLOOMPAFGLKLKPCGNFP(node);

            // Paths are passed through JIIILKIGBMMHFEOHCAHJMJKNNANIFCEMPILF with their own
            // provider after reading, so the stored form may differ from what is used.
            RightPath = ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.JIIILKIGBMMHFEOHCAHJMJKNNANIFCEMPILF(RightProvider, RightPath);
            LeftPath = ZALRIZO.LOBMDNPEIHNELMNAJEKLLILPNNECEJPNLECG.JIIILKIGBMMHFEOHCAHJMJKNNANIFCEMPILF(LeftProvider, LeftPath);
        }

        public SyncTask(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Layout must match what the XML constructor reads: Name on the Sync element, each value
        /// as an attribute of a property child.
        /// </summary>
        public void WriteTo(System.Xml.XmlElement parent)
        {
            System.Xml.XmlDocument doc = parent.OwnerDocument;

            System.Xml.XmlElement host = doc.CreateElement("Sync");

            System.Xml.XmlAttribute attr = doc.CreateAttribute("Name");
            attr.Value = Name;
            host.Attributes.Append(attr);

            System.Xml.XmlElement prop = doc.CreateElement("property");
            attr = doc.CreateAttribute("LeftPath");
            attr.Value = LeftPath;
            prop.Attributes.Append(attr);
            host.AppendChild(prop);

            prop = doc.CreateElement("property");
            attr = doc.CreateAttribute("RightPath");
            attr.Value = RightPath;
            prop.Attributes.Append(attr);
            host.AppendChild(prop);

            prop = doc.CreateElement("property");
            attr = doc.CreateAttribute("LeftAccount");
            attr.Value = LeftAccount;
            prop.Attributes.Append(attr);

            attr = doc.CreateAttribute("LeftProvider");
            attr.Value = LeftProvider;
            prop.Attributes.Append(attr);
            host.AppendChild(prop);

            prop = doc.CreateElement("property");
            attr = doc.CreateAttribute("RightAccount");
            attr.Value = RightAccount;
            prop.Attributes.Append(attr);

            attr = doc.CreateAttribute("RightProvider");
            attr.Value = RightProvider;
            prop.Attributes.Append(attr);
            host.AppendChild(prop);

            // Exclusions must be set before saving; a task built with only a name has it null
            // here.
            Exclusions.FCKIFCEPFBIFEKINIIGIEHLEGDKONOFFKELJ(host);

            parent.AppendChild(host);
        }
    }
#endif
}
