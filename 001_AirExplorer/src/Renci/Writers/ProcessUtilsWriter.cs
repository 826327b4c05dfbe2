/*
 * COM dual collection interface that extends IEnumerable, so foreach works on it, while
 * DefaultMember("Item") names Item as the default member for reflection and late-bound callers.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using AirExplorer.Properties;

namespace Renci.Writers
{
    [ComImport, SuppressUnmanagedCodeSecurity, InterfaceType(ComInterfaceType.InterfaceIsDual), DefaultMember("Item"), Guid("6A67614B-6828-4FEC-AA54-6D52E8F1F2DB")]
    interface ProcessUtilsWriter : System.Collections.IEnumerable
    {
        int CallProc { get; }

        /// <summary>
        /// The object argument is marshalled as a VARIANT, so the COM side receives both its value
        /// and its type.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        [return: MarshalAs(UnmanagedType.Interface)]
        WatcherCandidateProperty ReadProc(object v);

        /// <summary>
        /// The enumerator is returned as an IEnumVARIANT pointer and wrapped by the marshaler.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler))]
        System.Collections.IEnumerator GetEnumerator();
    }
}
