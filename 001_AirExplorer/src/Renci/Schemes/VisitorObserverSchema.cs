/*
 * Declares a COM dual interface that the runtime reaches by its GUID. It exposes BSTR string
 * properties, an interface-pointer property, a bool and a read-only TaskTriggerType from the
 * TaskScheduler library.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.TaskScheduler;
using AirExplorer.Structs;

namespace Renci.Schemes
{
    /// <summary>
    /// Slot order follows declaration order here, so reordering members changes which native
    /// accessor each call reaches.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity, InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("09941815-EA89-4B5B-89E0-2A773801FAC3")]
    interface VisitorObserverSchema
    {
        TaskTriggerType AssetProc { get; }
        string TestProc { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        DecoratorClassStruct RemoveProc { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }
        string ReflectBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        string DeleteBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        string ConcatBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        bool SetBatchUtils { get; [param: In] set; }
    }
}
