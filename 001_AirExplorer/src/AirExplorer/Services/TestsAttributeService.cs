/*
 * Keeps the ordered list of sync tasks in memory and mirrors it to synctasks.xml in the folder
 * returned by GlobalUtilsInstance.PublishAuthentication(). PushProcess loads the file on
 * construction. LoginProcess, Remove, a successful Rename and a QueryProcess move each rewrite the
 * whole file through PrepareProcess straight after changing the list. RestartProcess hands out one
 * shared instance, created when the class is first used.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using AirExplorer.Filter;
using Renci.Common;
using Renci.Instances;

namespace AirExplorer.Services
{
    internal class TestsAttributeService
    {
        #region Fields
        private static readonly TestsAttributeService _GlobalCollection = new TestsAttributeService();

        List<RegistryListenerFilter> _IteratorCollection;

        #endregion

        #region Properties

        public List<RegistryListenerFilter> List
        {
            get { return _IteratorCollection; }
        }
        #endregion
        public TestsAttributeService()
        {
            PushProcess();
        }
        public static TestsAttributeService RestartProcess()
        {
            return _GlobalCollection;
        }
        /// <summary>
        /// Returns the first task whose Name matches exactly, or null when none does.
        /// </summary>
        public RegistryListenerFilter ConcatProcess(string instance)
        {
            return _IteratorCollection.Find(delegate(RegistryListenerFilter item)
                                                    {
                                                        return item.Name == instance;
                                                    });
        }
        /// <summary>
        /// The list is replaced before reading, so a missing file gives an empty list, and a parse
        /// error leaves only the tasks read before the failure; exceptions are swallowed.
        /// </summary>
        public void PushProcess()
        {
            _IteratorCollection = new List<RegistryListenerFilter>();
            string cloudSyncTasksXmlFile = Path.Combine(GlobalUtilsInstance.PublishAuthentication(), "synctasks.xml");
            if (!File.Exists(cloudSyncTasksXmlFile)) return;
            try
            {
                XmlDocument doc = new XmlDocument {XmlResolver = null};
                doc.Load(cloudSyncTasksXmlFile);
                // Every child of SyncTasks becomes a task, whatever its element name.
                foreach (XmlNode node in doc.SelectNodes("//SyncTasks/*"))
                {
                    RegistryListenerFilter task = new RegistryListenerFilter(node);
                    _IteratorCollection.Add(task);
                }

            }
            catch
            {
            }

        }
        public void PrepareProcess()
        {
            lock (this)
            {
                try
                {
                    XmlDocument doc = new XmlDocument {XmlResolver = null};
                    doc.LoadXml("<?xml version=\"1.0\"?>\n<CloudSyncTasks version = \"1.0\" />");
                    XmlElement tasks = doc.CreateElement("SyncTasks");
                    foreach (RegistryListenerFilter task in _IteratorCollection)
                    {
                        task.Save(tasks);
                    }
                    doc.DocumentElement.AppendChild(tasks);

                    // FileMode.Create truncates an existing file, so the saved document replaces
                    // the old contents instead of appending to them.
                    FileStream file = new FileStream(Path.Combine(GlobalUtilsInstance.PublishAuthentication(), "synctasks.xml"), FileMode.Create);
                    doc.Save(file);
                    file.Close();
                }
                catch (System.Exception ex)
                {
                    AirExplorer.Licensing.BridgeTokenLicense.CalcProducer().SearchProducer(AirExplorer.Licensing.BridgeTokenLicense.LogImportance.Normal, "Sync tasks could not be saved: " + ex.ToString());
                }


            }

        }
        /// <summary>
        /// Adds or replaces a task by name and puts it at the front. For example, with tasks [A, B]
        /// and a new B, the list becomes [B, A] and is saved.
        /// </summary>
        public void LoginProcess(RegistryListenerFilter setup)
        {
            foreach (RegistryListenerFilter S in _IteratorCollection)
            {
                if (S.Name == setup.Name)
                {
                    _IteratorCollection.Remove(S);
                    // Leaving the loop right after Remove is required: continuing a foreach over a
                    // modified List throws InvalidOperationException.
                    break;
                }
            }
            _IteratorCollection.Insert(0, setup);
            PrepareProcess();
        }
        public void Remove(string name)
        {
            // Removes every task with that name, not just the first one.
            _IteratorCollection.RemoveAll(delegate(RegistryListenerFilter saved)
                                             {
                                                 return saved.Name == name;
                                             });
            PrepareProcess();
        }
        public bool Rename(string oldName, string newName)
        {
            RegistryListenerFilter item = _IteratorCollection.Find(delegate(RegistryListenerFilter entry) { return entry.Name == oldName; });
            RegistryListenerFilter exists = _IteratorCollection.Find(delegate(RegistryListenerFilter entry) { return entry.Name == newName; });

            // Renaming to a name already in use fails. Renaming a task to its own name also
            // returns false, because the second search finds the task itself.
            if (item != null && exists == null)
            {
                item.Name = newName;
                PrepareProcess();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves the named task one place up when iscont is true, otherwise one place down. With
        /// [A, B, C], moving B up targets index 0 and gives [B, A, C]; moving C down targets index
        /// 3, which is not below Count, so nothing changes and nothing is saved.
        /// </summary>
        public void QueryProcess(string task, bool iscont)
        {
            if (string.IsNullOrEmpty(task)) return;
            RegistryListenerFilter value = _IteratorCollection.Find(delegate(RegistryListenerFilter item) { return item.Name == task; });
            if (value != null)
            {
                int pos = _IteratorCollection.IndexOf(value);
                if (pos >= 0)
                {
                    int newPos = iscont ? pos - 1 : pos + 1;
                    int currentPos = newPos;
                    if (newPos < 0) return;
                    if (currentPos < List.Count)
                    {
                        // RemoveAt followed by Insert at the target index works in both
                        // directions: moving B down in [A, B, C] leaves [A, C], then inserting at
                        // 2 gives [A, C, B].
                        List.RemoveAt(pos);
                        List.Insert(currentPos, value);
                        PrepareProcess();
                    }
                    else return;
                }
            }
        }
    }
}
