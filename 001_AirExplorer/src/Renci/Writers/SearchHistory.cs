using System.Collections.Generic;
using AppConfiguration;

namespace Renci.Writers
{
    /// <summary>
    /// Search history
    /// </summary>
    internal class SearchHistory
    {
        private List<string> m_MockStrategy;
        internal static SearchHistory TestAdvisableParameter;
        /// <summary>
        /// This is a single shared instance, loaded from the "CacheSearchs" setting when the type
        /// is first used.
        /// </summary>
        private static SearchHistory m_ResolverStrategy = new SearchHistory();
        internal static bool RemoveAdvisableParameter()
        {
            return TestAdvisableParameter == null;
        }

        public static SearchHistory GetInstance()
        {
            return m_ResolverStrategy;
        }

        public SearchHistory()
        {
            // The saved array is copied into a new list, so edits reach the settings only through
            // the explicit save calls.
            this.m_MockStrategy = new List<string>(AppSettings.GetInstance().configStore.GetStrings("CacheSearchs", new string[] {}));
        }

        public List<string> Items
        {
            get
            {
                return m_MockStrategy;
            }
        }

        /// <summary>
        /// add one search key
        /// </summary>
        /// <param name="setup">query key</param>
        public void Add(string setup)
        {
            // Removing an existing copy first keeps entries distinct. A repeated query moves to
            // the front instead of appearing twice. The match is case-sensitive.
            if (this.m_MockStrategy.Contains(setup))
            {
                this.m_MockStrategy.Remove(setup);
            }

            this.m_MockStrategy.Insert(0, setup);

            // At most one entry is added per call, so dropping the last one (the oldest) is enough
            // to keep the limit of 15.
            if (this.m_MockStrategy.Count > 15)
            {
                this.m_MockStrategy.RemoveAt(this.m_MockStrategy.Count - 1);
            }

            //save to settings
            AppSettings.GetInstance().configStore.SetValue("CacheSearchs", this.m_MockStrategy.ToArray());
            // Writes the updated settings so the history survives a restart.
            AppSettings.GetInstance().configStore.Save();
        }

        public void Clear()
        {
            this.m_MockStrategy.Clear();
            AppSettings.GetInstance().configStore.SetValue("CacheSearchs", this.m_MockStrategy.ToArray());
            AppSettings.GetInstance().configStore.Save();
        }

        public void RemoveAt(int first_length)
        {
            // An index outside the list throws before anything is saved, so the stored settings
            // stay unchanged.
            this.m_MockStrategy.RemoveAt(first_length);

            //save to settings
            AppSettings.GetInstance().configStore.SetValue("CacheSearchs", this.m_MockStrategy.ToArray());
            AppSettings.GetInstance().configStore.Save();
        }
    }
}
