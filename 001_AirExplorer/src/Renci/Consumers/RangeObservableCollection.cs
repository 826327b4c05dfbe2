/*
 * Observable collection that can add many items while raising one set of change notifications
 * instead of one per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Renci.Consumers
{
    #region StealFocusObservableCollection
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        internal static object ComputeAdvisableSpecification;

        public RangeObservableCollection() : base() { }
        public RangeObservableCollection(IEnumerable<T> init) : base(init) { }
        public RangeObservableCollection(List<T> list) : base(list) { }

        /// <summary>
        /// Items go straight into the inner list, which raises no events, so one Count, one Item[]
        /// and one Reset notification follow, even for an empty range.
        /// </summary>
        public void AddRange(IEnumerable<T> range)
        {
            foreach (var item in range)
                this.Items.Add(item);

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Clearing Items raises nothing, so the single Reset from AddRange covers both the removal
        /// and the new items.
        /// </summary>
        public void ResolveResolver(IEnumerable<T> init)
        {
            Items.Clear();
            AddRange(init);
        }

        internal static bool InsertAdvisableSpecification() => ComputeAdvisableSpecification == null;
    }
    #endregion
}
