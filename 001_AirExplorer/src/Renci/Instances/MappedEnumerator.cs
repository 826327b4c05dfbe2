namespace Renci.Instances
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    internal class MappedEnumerator<T, TT> : IEnumerator<TT>
    {
        internal MappedEnumerator(MappedEnumerable<T, TT> init)
        {
            this._AccountRegistry = init._RepositoryRegistry.GetEnumerator();
            this._PoolRegistry = init.connectionRegistry;
        }

        public bool MoveNext()
        {
            // Clearing the flag before advancing makes the next Current read map the new source
            // item instead of returning the previous result.
            this._PublisherRegistry = false;
            this.infoRegistry = default(TT);
            return this._AccountRegistry.MoveNext();
        }

        public void Reset()
        {
            this._PublisherRegistry = false;
            this.infoRegistry = default(TT);
            this._AccountRegistry.Reset();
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
                // The mapping runs at most once per position; repeated reads return the cached
                // value, and items never read are never mapped.
                if (!this._PublisherRegistry)
                {
                    this.infoRegistry = this._PoolRegistry(this._AccountRegistry.Current);
                    this._PublisherRegistry = true;
                }

                return this.infoRegistry;
            }
        }

        public void Dispose()
        {
        }

        internal static bool ReadReflectiveConsumer()
        {
            return CalculateReflectiveConsumer == null;
        }

        private Func<T, TT> _PoolRegistry;

        private IEnumerator<T> _AccountRegistry;

        private bool _PublisherRegistry;

        private TT infoRegistry;

        internal static object CalculateReflectiveConsumer;
    }
}
