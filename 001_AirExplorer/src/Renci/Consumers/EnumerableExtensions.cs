namespace Renci.Consumers {
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Some linqish-helpers.
    /// </summary>
    internal static class EnumerableExtensions
    {
		#region Metodos

        /// <summary>
        /// Gets an enumerable of <typeparamref name="T" /> the given IEnumerable
        /// </summary>
        /// <typeparam name="T">IEnumerable Type</typeparam>
        /// <param name="v">IEnumerable instance</param>
        /// <returns>IEnumberable of type T</returns>
        /// <exception cref="System.ArgumentNullException">instance is <c>null</c></exception>
        /// <exception cref="System.InvalidCastException">an item in the enumeration cannot be cast to <typeparamref name="T" />.</exception>
        public static IEnumerable<T> InvokeDispatcher<T>(this IEnumerable v)
        {
            #region " contracts "
			// This check sits outside the iterator, so a null source throws at the call and not at
			// first enumeration.
			if (v == null)
            {
                throw new ArgumentNullException("source");
            }
            #endregion // contracts
            // Only non-nullable value types pass this test. A source that already implements
            // IEnumerable<T> is then returned as the same object. Reference and Nullable types
            // always get a new lazy sequence.
            if ((default(T) != null))
            {
                if (v is IEnumerable<T>)
                    return (IEnumerable<T>)v;
            }
            return ChangeDispatcher<T>(v);
        }

        private static IEnumerable<T> ChangeDispatcher<T>(IEnumerable instance)
        {
            foreach (var t in instance)
            {
                // Cast failures surface only while enumerating. A null item also throws here when
                // T is a non-nullable value type.
                yield return (T)t;
            }
        }

        /// <summary>
        /// Gets an enumerable of <typeparamref name="T" /> the given IEnumerable
        /// casting only the represents instances of the given Type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T">IEnumerable Type</typeparam>
        /// <param name="value">IEnumerable instance</param>
        /// <returns>IEnumberable of type T</returns>
        /// <exception cref="System.ArgumentNullException">instance is <c>null</c></exception>
        public static IEnumerable<T> MapDispatcher<T>(this IEnumerable value)
        {
            #region " contracts "

			if (value == null)
            {
                throw new ArgumentNullException("source");
            }
            #endregion // contracts
            if ((default(T) != null))
            {
                if (value is IEnumerable<T>)
                    return (IEnumerable<T>)value;
            }
            return FlushDispatcher<T>(value);
        }

        private static IEnumerable<T> FlushDispatcher<T>(IEnumerable info)
        {
            foreach (var o in info)
            {
                // Null items never match this test, so they are dropped.
                if (o is T)
                {
                    yield return (T)o;
                }
            }
        }

		#endregion // Metodos

		#region Metodos de la interface IEnumerable

        /// <summary>
        /// Returns an hash code for the enumeration items.
        /// </summary>
        /// <typeparam name="T">Item type.</typeparam>
        /// <param name="param">The items for which to return the hash code.</param>
        /// <returns>The hash code.</returns>
        public static int AddDispatcher<T>(this IEnumerable<T> param)
        {
            if (param != null)
            {
                int i = 17;
                foreach (var r in param)
                {
                    unchecked
                    {
                        // Items hashing to 1 then 2 give 17*23+1=392, then 392*23+2=9018. Order
                        // changes the result, and a null item still shifts it. Overflow wraps
                        // silently.
                        i = i * 23 + (r != null ? r.GetHashCode() : 0);
                    }
                }
                // An empty sequence returns 17, which differs from the 0 returned for a null one.
                return i;
            }
            return 0;
        }

		#endregion // Metodos de la interface IEnumerable

		#region Operaciones extendidas a la interface IList

        /// <summary>
        /// Compares two lists for equality.
        /// </summary>
        /// <typeparam name="T">The generic parameter type for the list item.</typeparam>
        /// <param name="i">The first array.</param>
        /// <param name="pred">The second array.</param>
        /// <returns>true if the arrays are equals.</returns>
        public static bool ListDispatcher<T>(this T[] i, T[] pred)
        {
	 return PublishDispatcher<T>(i, pred);
        }

        /// <summary>
        /// Compares two lists for equality.
        /// </summary>
        /// <typeparam name="T">The generic parameter type for the list item.</typeparam>
        /// <param name="config">The first list.</param>
        /// <param name="ord">The second list.</param>
        /// <returns>true if the lists are equals.</returns>
        public static bool PublishDispatcher<T>(this IList<T> config, IList<T> ord)
        {
            // Two null references, or the same instance, count as equal.
            if ((object)config == (object)ord)
                return true;
            if ((object)config == null || (object)ord == null || config.Count != ord.Count)
                return false;
            int i = 0;
            for (i = 0; i < config.Count; i++)
            {
                // object.Equals tolerates null items on either side.
                if (!object.Equals(config[i], ord[i]))
                    break;
            }
            // This holds only if no mismatch broke the loop. Two empty lists are equal.
            return (i == config.Count);
        }
		#endregion // Operaciones extendidas a la interface IList
    }
}
