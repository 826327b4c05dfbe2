/*
 * COM enumerator in the usual Next, Skip, Reset, Clone shape, reached by GUID through IUnknown
 * rather than IDispatch.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Renci.Writers
{
    [ComImport, SuppressUnmanagedCodeSecurity, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("148BD528-A2AB-11CE-B11F-00AA00530503")]
    interface IEnumWorkItems
    {
        /// <summary>
        /// PreserveSig hands back the raw HRESULT as an int, so end-of-list results arrive as a
        /// value instead of an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Next([In] uint lastY, out IntPtr cust, out uint comp);

        void Skip([In] uint info_high);

        void Reset();

        [return: MarshalAs(UnmanagedType.Interface)]
        IEnumWorkItems Clone();
    }
}
