namespace Renci.Instances
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Lazily mapped sequence: each enumeration starts a fresh pass over source, and selector runs only
    /// when an item's Current is read.
    /// </summary>
    internal class MappedEnumerable<T, TT> : IEnumerable<TT>
    {
        internal MappedEnumerable(IEnumerable<T> source, Func<T, TT> selector)
        {
            this.source = source;
            this.selector = selector;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerator<TT> GetEnumerator()
        {
            return new MappedEnumerator<T, TT>(this);
        }

        internal IEnumerable<T> source;

        internal Func<T, TT> selector;
    }
}
