/*
 * Enumerator behind MappedEnumerable that walks the source and applies the selector lazily, at
 * most once per position, caching the result until the next MoveNext or Reset.
 */
namespace Renci.Instances
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    internal class MappedEnumerator<T, TT> : IEnumerator<TT>
    {
        internal MappedEnumerator(MappedEnumerable<T, TT> enumerable)
        {
            // Takes a fresh source enumerator per instance, so separate enumerations never share
            // position.
            this._source = enumerable.source.GetEnumerator();
            this._selector = enumerable.selector;
        }

        public bool MoveNext()
        {
            // Clears the cache before advancing, so the selector never runs for items whose
            // Current is not read.
            this._mapped = false;
            this._current = default(TT);
            return this._source.MoveNext();
        }

        public void Reset()
        {
            this._mapped = false;
            this._current = default(TT);
            this._source.Reset();
        }

        object IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }

        public TT Current
        {
            get
            {
                // Reading Current twice at one position calls the selector once and returns the
                // cached value.
                if (!this._mapped)
                {
                    this._current = this._selector(this._source.Current);
                    this._mapped = true;
                }

                return this._current;
            }
        }

        public void Dispose()
        {
        }

        internal static bool ReadReflectiveConsumer()
        {
            // Each closed generic type has its own copy of this static field.
            return CalculateReflectiveConsumer == null;
        }

        private Func<T, TT> _selector;

        private IEnumerator<T> _source;

        private bool _mapped;

        private TT _current;

        internal static object CalculateReflectiveConsumer;
    }
}
