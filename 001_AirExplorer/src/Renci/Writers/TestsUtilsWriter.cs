/*
 * COM dual interface extending WorkerCandidateComp, reached by its GUID. Its members are mostly
 * getter and setter pairs over bools, BSTR strings, ints, TaskScheduler enums and interface
 * pointers. Many pairs are split into SpecialName methods, such as CheckBatchPool returning a bool
 * and CalcBatchPool taking one, while others are declared as ordinary properties.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using AirExplorer.Composer;
using AirExplorer.Containers;
using AirExplorer.Items;
using Microsoft.Win32.TaskScheduler;
using Renci.Consumers;

namespace Renci.Writers
{
    /// <summary>
    /// The runtime takes this interface's slot order from the members it declares, top to bottom,
    /// so inserting, removing or moving a member shifts every later call onto a different native
    /// method.
    /// </summary>
    [ComImport, SuppressUnmanagedCodeSecurity, InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("0AD9D0D7-0C7F-4EBB-9A5F-D1C648DCA528")]
    interface TestsUtilsWriter : WorkerCandidateComp
    {
        /// <summary>
        /// Each getter-style method sits directly before the setter for the same type, and each
        /// occupies its own slot, so a pair has to stay together and in this order.
        /// </summary>
        [SpecialName]
        bool CheckBatchPool();

        [SpecialName]
        void CalcBatchPool([In] bool createvalue);

        /// <summary>
        /// BStr marshalling copies the string across, and a null managed string crosses as a null
        /// BSTR.
        /// </summary>
        [SpecialName]
        [return: MarshalAs(UnmanagedType.BStr)]
        string ResetBatchPool();

        [SpecialName]
        void CollectBatchPool([In, MarshalAs(UnmanagedType.BStr)] string value);

        [SpecialName]
        int InstantiateBatchPool();

        [SpecialName]
        void InterruptBatchPool([In] int min_spec);

        /// <summary>
        /// TaskInstancesPolicy is an enum, so it crosses as its underlying integer value.
        /// </summary>
        [SpecialName]
        TaskInstancesPolicy LoginBatchPool();

        [SpecialName]
        void RegisterBatchPool([In] TaskInstancesPolicy instance);

        [SpecialName]
        bool SearchBatchCollection();

        [SpecialName]
        void ReflectBatchCollection([In] bool extractvalue);

        [SpecialName]
        bool ResolveBatchCollection();

        [SpecialName]
        void DeleteBatchCollection([In] bool isdef);

        bool CloneBatchCollection { get; [param: In] set; }

        bool QueryBatchCollection { get; [param: In] set; }

        [SpecialName]
        [return: MarshalAs(UnmanagedType.BStr)]
        string PublishProc();

        [SpecialName]
        void DefineProc([In, MarshalAs(UnmanagedType.BStr)] string v);

        [SpecialName]
        bool InvokeBatchCollection();

        [SpecialName]
        void VerifyBatchCollection([In] bool resstop);

        string ReflectBatchUtils { [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        bool SetBatchUtils { get; [param: In] set; }

        [SpecialName]
        [return: MarshalAs(UnmanagedType.BStr)]
        string PushBatchCollection();

        [SpecialName]
        void ViewBatchCollection([In, MarshalAs(UnmanagedType.BStr)] string ident);

        int RateBatchCollection { get; [param: In] set; }

        [SpecialName]
        TaskCompatibility WriteBatchCollection();

        [SpecialName]
        void VisitBatchCollection([In] TaskCompatibility v);

        bool GetBatchCollection { get; [param: In] set; }

        /// <summary>
        /// Interface-marshalled values cross as COM interface pointers, and the runtime wraps a
        /// returned one in a runtime callable wrapper.
        /// </summary>
        [SpecialName]
        [return: MarshalAs(UnmanagedType.Interface)]
        IdentifierWrapperItem OrderBatchCollection();

        [SpecialName]
        void LogoutBatchCollection([In, MarshalAs(UnmanagedType.Interface)] IdentifierWrapperItem item);

        [SpecialName]
        bool CompareBatchCollection();

        [SpecialName]
        void InitBatchCollection([In] bool value);

        [SpecialName]
        bool CustomizeBatchCollection();

        [SpecialName]
        void ChangeBatchCollection([In] bool writevalue);

        CodeExpressionContainer PopBatchCollection { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        bool TestBatchCollection { get; [param: In] set; }

        bool AddBatchCollection { get; [param: In] set; }

        RepositoryObserver FillBatchCollection { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        [return: MarshalAs(UnmanagedType.Interface)]
        RepositoryObserver ConnectBatchCollection();

        bool PostBatchCollection { get; [param: In] set; }
    }
}
