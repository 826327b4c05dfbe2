/*
 * Keeps one shared list of DefinitionInstance entries built from paths, and either opens or sorts
 * each entry when it is added. RunParser prunes the list at most once every three seconds: it
 * calls ForgotAttr on every entry, then drops the entries whose CheckAttr returns true.
 * ExcludeParser tries to delete each entry's file and then removes empty subfolders of a temp
 * folder. All of this works through the instance that ResolveParser returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AirExplorer.Properties;
using AirExplorer.Lists;
using AirExplorer.Listeners;


namespace AirExplorer.Composer
{
    internal class BaseClassComp
    {
        private List<DefinitionInstance> m_ClientDatabase;
        internal static BaseClassComp NewAdvisableManager;

        internal static bool UpdateAdvisableManager() {
            return NewAdvisableManager == null;
        }

        public static BaseClassComp ResolveParser() {
            return _RequestDatabase;
        }
        static BaseClassComp _RequestDatabase = new BaseClassComp();

        private DateTime _SystemDatabase = DateTime.MinValue;

        public BaseClassComp() {
            m_ClientDatabase = new List<DefinitionInstance>();
        }

        public void RunParser() {
            try {
                // Throttle: a call within three seconds of the last pass returns without touching
                // any entry. The first call always passes, because _SystemDatabase starts at
                // DateTime.MinValue.
                if (DateTime.Now - _SystemDatabase < new TimeSpan(0, 0, 3))
                {
                    return;
                }

                _SystemDatabase = DateTime.Now;

                foreach (DefinitionInstance pp in m_ClientDatabase) {
                    pp.ForgotAttr();
                }
                // Removal happens after the loop, because changing the list inside the foreach
                // would throw and the catch would swallow the whole pass.
                m_ClientDatabase.RemoveAll(delegate (DefinitionInstance p) { return p.CheckAttr(); });
            } catch {
            }
        }

        public void WriteParser(string param, MapperCode caller, bool allowcontrol) {
            DefinitionInstance f = new DefinitionInstance(param, false, caller);
            // When allowcontrol is false the entry is opened, and when it is true SortAttr runs
            // instead; in both cases the entry is tracked.
            if (!allowcontrol) {
                f.Open();
            } else {
                f.SortAttr();
            }

            m_ClientDatabase.Add(f);
        }

        public void CheckParser(string i) {
            // Entries added here get true as their second argument and no caller, and they are
            // always opened.
            DefinitionInstance f = new DefinitionInstance(i, true, null);
            f.Open();

            m_ClientDatabase.Add(f);
        }

        public void ExcludeParser() {
            foreach (DefinitionInstance path in m_ClientDatabase) {
                try {
                    FileInfo f = new FileInfo(path.Path);
                    // Clearing the read-only flag lets File.Delete remove read-only files. Each
                    // failure is swallowed, so one locked file does not stop the others, and the
                    // entries stay in the list.
                    f.IsReadOnly = false;
                    File.Delete(path.Path);
                } catch {
                }
            }

            CollectParser();
        }

        private void CollectParser() {
            try {
                foreach (string dir in System.IO.Directory.GetDirectories(Path.Combine(Path.GetTempPath(), FacadeIdentifier.CreateStub() + "Temp"))) {
                    // A non-recursive Delete throws on any folder that is not empty. Because the
                    // try wraps the whole loop, the first such folder stops the remaining
                    // deletions.
                    Directory.Delete(dir, false);
                }
            } catch {
            }
        }
    }
}
