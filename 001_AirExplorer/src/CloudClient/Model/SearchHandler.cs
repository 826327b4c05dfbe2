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

        /// <summary>The search view's filters: the range chosen (All, a folder type, Custom) or what the Custom dialog gave.</summary>
        public enum DateRanges { All, Custom }
        public enum SizeRanges { All, Custom }
        public enum TypeRanges { All, Folder, Custom }

        private readonly object m_date, m_type, m_size;

        public SearchHandler(string SearchString, object date, object type, object size) : this(SearchString)
        {
            m_date = date;
            m_type = type;
            m_size = size;
        }

        /// <summary>
        /// An item matches when its name holds the search text, whatever the case, and it passes the filters: an
        /// extension string (".jpg..png") takes files with one of those extensions, Folder takes folders; a size
        /// {min, max} and a date {from, to} (either end null, the last day included) bound its size and modification date.
        /// </summary>
        public bool Matches(ICloudItem item)
        {
            if (item.Name == null || !item.Name.ToLower().Contains(m_searchTextLower)) return false;
            if (m_type is string && (item is ICloudFolder || Array.IndexOf(((string)m_type).ToLower().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries), System.IO.Path.GetExtension(item.Name).TrimStart('.').ToLower()) < 0)) return false;
            if (m_type is TypeRanges && (TypeRanges)m_type == TypeRanges.Folder && !(item is ICloudFolder)) return false;
            long?[] size = m_size as long?[];
            if (size != null && (item.Size < (size[0] ?? long.MinValue) || item.Size > (size[1] ?? long.MaxValue))) return false;
            DateTime?[] date = m_date as DateTime?[];
            return date == null || (item.UpdatedTime >= (date[0] ?? DateTime.MinValue) && (date[1] == null || item.UpdatedTime < date[1].Value.Date.AddDays(1)));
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
