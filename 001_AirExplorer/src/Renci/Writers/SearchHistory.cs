/*
 * Keeps recent search strings, newest first, and copies every change into the "CacheSearchs" entry
 * of the application settings store. The shared instance is created once, when the type is first
 * used, and loads any saved list. Add, Clear and RemoveAt each write the whole list back and save
 * at once.
 */
using System.Collections.Generic;
using AppConfiguration;

namespace Renci.Writers
{
    /// <summary>
    /// Search history
    /// </summary>
    internal class SearchHistory
    {
        /// <summary>
        /// Index 0 holds the most recent query.
        /// </summary>
        private List<string> m_Items;
        internal static SearchHistory TestAdvisableParameter;
        private static SearchHistory s_Instance = new SearchHistory();
        internal static bool RemoveAdvisableParameter()
        {
            return TestAdvisableParameter == null;
        }

        public static SearchHistory GetInstance()
        {
            return s_Instance;
        }

        public SearchHistory()
        {
            this.m_Items = new List<string>(AppSettings.GetInstance().configStore.GetStrings("CacheSearchs", new string[] {}));
        }

        public List<string> Items
        {
            get
            {
                // Returns the live list, so edits made through it are saved only by the next Add,
                // Clear or RemoveAt.
                return m_Items;
            }
        }

        /// <summary>
        /// add one search key
        /// </summary>
        /// <param name="query">query key</param>
        public void Add(string query)
        {
            // A repeated query is moved to the front instead of being duplicated; the match is
            // case-sensitive.
            if (this.m_Items.Contains(query))
            {
                this.m_Items.Remove(query);
            }

            this.m_Items.Insert(0, query);

            // Caps the list at 15. Adding a new query to a full list gives 16 items and drops the
            // oldest, the last one.
            if (this.m_Items.Count > 15)
            {
                this.m_Items.RemoveAt(this.m_Items.Count - 1);
            }

            //save to settings
            AppSettings.GetInstance().configStore.SetValue("CacheSearchs", this.m_Items.ToArray());
            AppSettings.GetInstance().configStore.Save();
        }

        public void Clear()
        {
            this.m_Items.Clear();
            AppSettings.GetInstance().configStore.SetValue("CacheSearchs", this.m_Items.ToArray());
            AppSettings.GetInstance().configStore.Save();
        }

        public void RemoveAt(int index)
        {
            // An out-of-range index throws here, before anything is saved.
            this.m_Items.RemoveAt(index);

            //save to settings
            AppSettings.GetInstance().configStore.SetValue("CacheSearchs", this.m_Items.ToArray());
            AppSettings.GetInstance().configStore.Save();
        }
    }
}
