namespace Renci.Instances
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Lazily mapped sequence: each enumeration starts a fresh pass over init, and token runs only
    /// when an item's Current is read.
    /// </summary>
    internal class MappedEnumerable<T, TT> : IEnumerable<TT>
    {
        internal MappedEnumerable(IEnumerable<T> init, Func<T, TT> token)
        {
            this._RepositoryRegistry = init;
            this.connectionRegistry = token;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerator<TT> GetEnumerator()
        {
            return new MappedEnumerator<T, TT>(this);
        }

        internal IEnumerable<T> _RepositoryRegistry;

        internal Func<T, TT> connectionRegistry;
    }
}
