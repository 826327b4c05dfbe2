using System;
using System.Collections.Generic;

namespace CloudClient.Model
{
    /// <summary>
    /// Carries one search's text and cancel flag, and passes batches of results to listeners.
    /// </summary>
    public class SearchHandler
    {
        public class ItemsListEventArgs : EventArgs
        {
            private readonly List<ICloudItem> m_items;
            private readonly bool m_searchEnded;

            public List<ICloudItem> CloudItems
            {
                get
                {
                    return m_items;
                }
            }

            public bool SearchEnded
            {
                get
                {
                    return m_searchEnded;
                }
            }

            public ItemsListEventArgs(List<ICloudItem> items, bool searchEnded)
            {
                m_items = items;
                m_searchEnded = searchEnded;
            }
        }

        /// <summary>
        /// May fire several times per search; SearchEnded marks the last batch.
        /// </summary>
        public event EventHandler<ItemsListEventArgs> ResultsFound;

        private readonly string m_searchText;
        private readonly string m_searchTextLower;
        private bool m_cancelled;

        public string Text
        {
            get
            {
                return m_searchText;
            }
        }

        public string TextLower
        {
            get
            {
                return m_searchTextLower;
            }
        }

        /// <summary>
        /// Set from outside; code doing the search is expected to check it and stop.
        /// </summary>
        public bool Cancelled
        {
            get
            {
                return m_cancelled;
            }
            set
            {
                m_cancelled = value;
            }
        }

        /// <summary>
        /// A null SearchString throws here, because ToLower is called on it.
        /// </summary>
        public SearchHandler(string SearchString)
        {
            m_searchText = SearchString;
            // Kept lower-cased once so case-insensitive comparisons need not convert it each time.
            m_searchTextLower = SearchString.ToLower();
            Cancelled = false;
        }

        /// <summary>
        /// Results arrive in batches; each batch is raised as its own event.
        /// </summary>
        public void InvokeResultsFound(List<ICloudItem> results, bool searchEnded)
        {
            if (ResultsFound != null)
            {
                ResultsFound(this, new ItemsListEventArgs(results, searchEnded));
            }
        }
    }
}
