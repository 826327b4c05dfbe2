/*
 * Declares shared types with no behaviour of their own: plain enums, COM interop interfaces,
 * managed interfaces, a delegate and a one-field struct, spread over several namespaces in one
 * file. The COM interfaces fix a binary layout that a native object must match, so their member
 * order and marshaling attributes form a contract and are not just style. The large managed
 * interface pairs most synchronous calls with a callback-based start method and a matching finish
 * method that takes the returned IAsyncResult. Several enums give explicit numeric values, and
 * some of those values form bit masks that can be combined with bitwise OR.
 */
using AirExplorer.Services;
using AirExplorer.Structs;
using CloudClient;
using CloudClient.CmdLine;
using CloudClient.Model;
using CloudClient.Sync;
using Microsoft.Win32.TaskScheduler;
using Renci.Consumers;
using Renci.Schemes;
using System;
using System.Net.FtpClient;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml;
using static AirExplorer.Licensing.BridgeTokenLicense;
namespace Amazon.S3.IO
{
    /// <summary>
    /// Implicitly numbered from 0, so Directory is the value of an uninitialised field of this
    /// type.
    /// </summary>
    public enum FileSystemType
    {
        Directory,
        File
    }
}
namespace AirExplorer.Services
{
    /// <summary>
    /// ComImport binds this interface to an existing COM type whose IID is the Guid. With
    /// InterfaceIsDual, calls go through vtable slots in declaration order, so inserting, removing
    /// or reordering members shifts every later slot and calls the wrong native method. Each
    /// property's get and set counts as a slot. SuppressUnmanagedCodeSecurity skips the code access
    /// security stack walk on each call under .NET Framework.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [SuppressUnmanagedCodeSecurity]
    [Guid("416D8B73-CB41-4EA1-805C-9BE9A5AC4A74")]
    interface StateObserver
    {
        /// <summary>
        /// BStr makes strings cross as COM BSTRs in both directions, and In on the setter passes
        /// the value one way only.
        /// </summary>
        string CheckBatchFilter
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set;
        }

        /// <summary>
        /// This get/set-shaped pair is declared as two plain methods, so it takes two vtable slots
        /// at exactly this position, just as a property would.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        string CollectBatchFilter();

        void AwakeBatchFilter([In][MarshalAs(UnmanagedType.BStr)] string value);
        string InstantiateBatchFilter
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set;
        }
        string LoginBatchFilter
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set;
        }
        string SearchBatchPool
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set;
        }

        [return: MarshalAs(UnmanagedType.BStr)]
        string PublishProc();

        void DefineProc([MarshalAs(UnmanagedType.BStr)][In] string value);
        string ResolveBatchPool
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set;
        }
        /// <summary>
        /// MarshalAs Struct on an object marshals it as a COM VARIANT, so the value can be any type
        /// a VARIANT carries, and a null crosses as VT_EMPTY.
        /// </summary>
        object StartBatchPool
        {
            [return: MarshalAs(UnmanagedType.Struct)]
            get; [param: In] [param: MarshalAs(UnmanagedType.Struct)] set;
        }
        string ComputeBatchPool
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set;
        }
    }
}
namespace AirExplorer.Structs
{
    [ComImport]
    [SuppressUnmanagedCodeSecurity]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("7FB9ACF1-26BE-400E-85B5-294B9C75DFD6")]
    interface DecoratorClassStruct
    {
        string InvokeBatchPool
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set;
        }

        string PushBatchPool
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set;
        }

        /// <summary>
        /// With no MarshalAs, a bool in a COM interface uses the default VARIANT_BOOL mapping,
        /// where true crosses as -1 and false as 0.
        /// </summary>
        bool ValidateBatchPool();

        void SelectBatchPool([In] bool value);
    }
}
namespace AirExplorer.Structs
{
    /// <summary>
    /// Any void method taking (LogImportance, string) can be passed here, and invoking a null
    /// instance throws NullReferenceException.
    /// </summary>
    delegate void CallbackClassStruct(LogImportance importance, string message);
    /// <summary>
    /// Adds one byte-array method to IDisposable, so an implementation can sit in a using statement
    /// that releases it after the bytes are read.
    /// </summary>
    interface InstanceError : IDisposable
    {
        byte[] SetupBatchSpecification();
    }
    /// <summary>
    /// One unsigned 16-bit field with range 0 to 65535, which is 0 in a default instance.
    /// </summary>
    struct ManagerClassStruct
    {
        public ushort m_ClassModel;
    }
    [ComImport]
    [Guid("77D025A3-90FA-43AA-B52E-CDA5499B946A")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [SuppressUnmanagedCodeSecurity]
    interface CustomerClassStruct : VisitorObserverSchema
    {
        /// <summary>
        /// Declared with only a getter, so it occupies a single vtable slot, while each get/set
        /// property after it takes two.
        /// </summary>
        TaskTriggerType AssetProc { get; }

        string TestProc
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set;
        }

        /// <summary>
        /// UnmanagedType.Interface passes a COM interface pointer, which the runtime wraps as
        /// DecoratorClassStruct on get.
        /// </summary>
        DecoratorClassStruct RemoveProc
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get; [param: In] [param: MarshalAs(UnmanagedType.Interface)] set;
        }

        string ReflectBatchUtils
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set;
        }

        string DeleteBatchUtils
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set;
        }

        string ConcatBatchUtils
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set;
        }

        bool SetBatchUtils { get; [param: In] set; }

        /// <summary>
        /// These three are signed 16-bit values with range -32768 to 32767, so an int must be cast,
        /// and an unchecked cast of 40000 wraps to 40000 - 65536 = -25536.
        /// </summary>
        short ConcatBatchFilter { get; [param: In] set; }

        short SetBatchFilter { get; [param: In] set; }

        short VerifyBatchFilter { get; [param: In] set; }

        bool ViewBatchFilter { get; [param: In] set; }

        string VisitBatchUtils
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set;
        }
    }
    /// <summary>
    /// A managed interface, not a COM one, so member order here has no binary meaning. Its
    /// signatures use System.Net.FtpClient types (FtpDataType, FtpListOption, FtpHashAlgorithm,
    /// FtpCapability) for transfer mode, listing options, hashing and server capabilities.
    /// </summary>
    public interface ResolverClassStruct : IDisposable
    {
        bool MapBatchDescriptor();

        bool FillBatchQueue { get; }

        string PatchBatchCreator { get; set; }

        int CheckBatchCreator { get; set; }

        FtpHashAlgorithm LogoutBatchPage();

        string SortBatchPage();

        void IncludeBatchPage(FactoryInterceptor interceptor);

        void NewBatchPage(FactoryInterceptor interceptor);
        bool UpdateBatchPage(FtpCapability capability);
        /// <summary>
        /// When a call passes only a command, it binds to the single-string overload below rather
        /// than to this params form with an empty array.
        /// </summary>
        AirExplorer.Composer.ErrorClassComp Execute(string command, params object[] args);
        AirExplorer.Composer.ErrorClassComp Execute(string command);
        /// <summary>
        /// This starts the usual Begin/End pattern: the method takes a callback and caller state
        /// and returns an IAsyncResult. That IAsyncResult is later handed to the paired method,
        /// FlushBatchPage here, which returns the same type as the synchronous Execute.
        /// </summary>
        IAsyncResult AddBatchPage(string command, AsyncCallback callback, object state);
        AirExplorer.Composer.ErrorClassComp FlushBatchPage(IAsyncResult ar);
        void Connect();
        IAsyncResult FillBatchPage(AsyncCallback callback, object state);
        void CountBatchPage(IAsyncResult ar);
        void ForgotBatchQueue();
        IAsyncResult CallBatchPage(AsyncCallback callback, object state);
        void ConnectBatchPage(IAsyncResult ar);
        /// <summary>
        /// Four overloads cover the path alone and the path with a transfer type, a start offset,
        /// or both. PostBatchPage repeats the same four shapes asynchronously and finishes at
        /// CreateBatchPage.
        /// </summary>
        System.IO.Stream AwakeBatchParameter(string path);
        System.IO.Stream AwakeBatchParameter(string path, FtpDataType type);
        System.IO.Stream AwakeBatchParameter(string path, long offset);
        System.IO.Stream AwakeBatchParameter(string path, FtpDataType type, long offset);
        IAsyncResult PostBatchPage(string path, AsyncCallback callback, object state);
        IAsyncResult PostBatchPage(string path, FtpDataType type, AsyncCallback callback, object state);
        IAsyncResult PostBatchPage(string path, long offset, AsyncCallback callback, object state);
        IAsyncResult PostBatchPage(string path, FtpDataType type, long offset, AsyncCallback callback, object state);
        System.IO.Stream CreateBatchPage(IAsyncResult ar);
        System.IO.Stream InterruptBatchParameter(string path);
        System.IO.Stream InterruptBatchParameter(string path, FtpDataType type);
        IAsyncResult EnableBatchPage(string path, AsyncCallback callback, object state);
        IAsyncResult EnableBatchPage(string path, FtpDataType type, AsyncCallback callback, object state);
        System.IO.Stream CalculateBatchPage(IAsyncResult ar);
        System.IO.Stream ReadBatchPage(string path);
        System.IO.Stream ReadBatchPage(string path, FtpDataType type);
        IAsyncResult ForgotBatchPage(string path, AsyncCallback callback, object state);
        IAsyncResult ForgotBatchPage(string path, FtpDataType type, AsyncCallback callback, object state);
        System.IO.Stream StopBatchPage(IAsyncResult ar);
        /// <summary>
        /// MapBatchPage, DestroyBatchPage and PublishBatchPage form a sync and async trio over the
        /// same item-and-int arguments, and the async start also has an item-only overload.
        /// </summary>
        Roles.WorkerAnnotationRole MapBatchPage(Roles.WorkerAnnotationRole item);
        Roles.WorkerAnnotationRole MapBatchPage(Roles.WorkerAnnotationRole item, int value);
        IAsyncResult DestroyBatchPage(Roles.WorkerAnnotationRole item, int value, AsyncCallback callback, object state);
        IAsyncResult DestroyBatchPage(Roles.WorkerAnnotationRole item, AsyncCallback callback, object state);
        Roles.WorkerAnnotationRole PublishBatchPage(IAsyncResult ar);
        Roles.WorkerAnnotationRole DefineBatchPage(string path);
        IAsyncResult PrintBatchPage(string path, AsyncCallback callback, object state);
        Roles.WorkerAnnotationRole RestartBatchPage(IAsyncResult ar);
        /// <summary>
        /// The listing overloads go from no path to path plus FtpListOption. PrepareBatchPage
        /// mirrors all three asynchronously, and CheckBatchPage returns the same array type.
        /// </summary>
        Roles.WorkerAnnotationRole[] PatchBatchPage();
        Roles.WorkerAnnotationRole[] PatchBatchPage(string path);
        Roles.WorkerAnnotationRole[] PatchBatchPage(string path, FtpListOption options);
        IAsyncResult PrepareBatchPage(AsyncCallback callback, object state);
        IAsyncResult PrepareBatchPage(string path, AsyncCallback callback, object state);
        IAsyncResult PrepareBatchPage(string path, FtpListOption options, AsyncCallback callback, object state);
        Roles.WorkerAnnotationRole[] CheckBatchPage(IAsyncResult ar);
        string[] CalcBatchPage();
        string[] CalcBatchPage(string path);
        IAsyncResult RunBatchPage(string path, AsyncCallback callback, object state);
        IAsyncResult RunBatchPage(AsyncCallback callback, object state);
        string[] ResetBatchPage(IAsyncResult ar);
        void InitBatchReader(string path);
        IAsyncResult CollectBatchPage(string path, AsyncCallback callback, object state);
        void AwakeBatchPage(IAsyncResult ar);
        string DisableBatchReader();
        IAsyncResult InstantiateBatchPage(AsyncCallback callback, object state);
        string InterruptBatchPage(IAsyncResult ar);
        /// <summary>
        /// Each synchronous query in this run returns a long, a DateTime or nothing, and its async
        /// finish (RegisterBatchPage, ReflectBatchInfo, ResolveBatchInfo) returns the same type.
        /// </summary>
        long RemoveBatchPage(string path);
        IAsyncResult LoginBatchPage(string path, AsyncCallback callback, object state);
        long RegisterBatchPage(IAsyncResult ar);
        DateTime RevertBatchPage(string path);
        IAsyncResult SearchBatchInfo(string path, AsyncCallback callback, object state);
        DateTime ReflectBatchInfo(IAsyncResult ar);
        void MapBatchParameter(string path);
        IAsyncResult ManageBatchInfo(string path, AsyncCallback callback, object state);
        void ResolveBatchInfo(IAsyncResult ar);
        void StopBatchParameter(string path);
        void StopBatchParameter(string path, bool flag);
        void StopBatchParameter(string path, bool flag, FtpListOption options);
        IAsyncResult DeleteBatchInfo(string path, AsyncCallback callback, object state);
        IAsyncResult DeleteBatchInfo(string path, bool flag, AsyncCallback callback, object state);
        IAsyncResult DeleteBatchInfo(string path, bool flag, FtpListOption options, AsyncCallback callback, object state);
        void CloneBatchInfo(IAsyncResult ar);
        bool StartBatchInfo(string path);
        IAsyncResult ConcatBatchInfo(string path, AsyncCallback callback, object state);
        bool QueryBatchInfo(IAsyncResult ar);
        bool ComputeBatchInfo(string path);
        bool ComputeBatchInfo(string path, FtpListOption options);
        IAsyncResult SetBatchInfo(string path, AsyncCallback callback, object state);
        IAsyncResult SetBatchInfo(string path, FtpListOption options, AsyncCallback callback, object state);
        bool SetupBatchInfo(IAsyncResult ar);
        void ReadBatchParameter(string path);
        void ReadBatchParameter(string path, bool flag);
        IAsyncResult InvokeBatchInfo(string path, AsyncCallback callback, object state);
        IAsyncResult InvokeBatchInfo(string path, bool flag, AsyncCallback callback, object state);
        void VerifyBatchInfo(IAsyncResult ar);
        /// <summary>
        /// Takes a source path and a destination. MoveBatchInfo and PushBatchInfo are its async
        /// start and finish.
        /// </summary>
        void Rename(string path, string dest);
        IAsyncResult MoveBatchInfo(string path, string dest, AsyncCallback callback, object state);
        void PushBatchInfo(IAsyncResult ar);
        FtpHashAlgorithm ViewBatchInfo();
        IAsyncResult RateBatchInfo(AsyncCallback callback, object state);
        FtpHashAlgorithm ExcludeBatchInfo(IAsyncResult ar);
        /// <summary>
        /// Both the setter-style call and its async start, SelectBatchInfo, take an
        /// FtpHashAlgorithm; ViewBatchInfo and ExcludeBatchInfo read one back.
        /// </summary>
        void ValidateBatchInfo(FtpHashAlgorithm algorithm);
        IAsyncResult SelectBatchInfo(FtpHashAlgorithm algorithm, AsyncCallback callback, object state);
        void WriteBatchInfo(IAsyncResult ar);
        Renci.Common.MethodInterceptor LogoutBatchCreator(string command);
        IAsyncResult VisitBatchInfo(string path, AsyncCallback callback, object state);
        void GetBatchInfo(IAsyncResult ar);
        void FindBatchInfo();
    }
    /// <summary>
    /// Adds three XmlDocument-returning methods and disposal to the ServerTokenList base.
    /// FlushBatchVisitor takes an existing document and a flag.
    /// </summary>
    interface MessageClassStruct : Lists.ServerTokenList, IDisposable
    {
        XmlDocument SortBatchVisitor();
        XmlDocument AddBatchVisitor();
        XmlDocument FlushBatchVisitor(XmlDocument document, bool flag);
    }
}
namespace CloudClient.CmdLine
{
    /// <summary>
    /// The nonzero values are distinct bits (1, 2, 4, 8), so any combination has a unique sum; for
    /// example 1 | 8 = 9 can only mean OKSOMEFILESIGNORED with PARTIALERROR.
    /// </summary>
    internal enum CmdError
    {
        OK = 0,
        OKSOMEFILESIGNORED = 1,
        NOCOPYDONE = 2,
        ERROR = 4,
        PARTIALERROR = 8
    }
}
namespace CloudClient.Sync
{
    /// <summary>
    /// The enums in this namespace without explicit values number their members from 0 in order, so
    /// the first member is each one's default.
    /// </summary>
    internal enum DatePeriodType
    {
        SpecifyPeriod,
        SpecifyDate,
        ThisMonth,
        ThisYear
    }
    internal enum TimeUnits
    {
        Days,
        Hours,
        Minutes
    }
    internal enum SizeUnits
    {
        bytes,
        KB,
        MB
    }
    internal enum LogCompareEvents
    {
        No,
        ShowAll,
        ShowDifferences
    }
    /// <summary>
    /// Values are fixed from 0 to 5, so persisted or cast integers keep their meaning if members
    /// are reordered, and Undetermined is the default.
    /// </summary>
    internal enum SyncAction
    {
        Undetermined = 0,
        CopyToRight = 1,
        CopyToLeft = 2,
        DeleteRight = 3,
        DeleteLeft = 4,
        NoAction = 5
    }
}
namespace Microsoft.Win32.TaskScheduler
{
    /// <summary>
    /// Never is 0, so Enum.HasFlag(Never) returns true for every value, and a test for "no version"
    /// must compare against 0 instead. All is 1 | 2 = 3.
    /// </summary>
    [Flags]
    public enum PowerShellActionPlatformOption
    {
        Never = 0,
        Version1 = 1,
        Version2 = 2,
        All = Version1 | Version2
    }
    public enum QuickTriggerType
    {
        Boot,
        Idle,
        Logon,
        TaskRegistration,
        Hourly,
        Daily,
        Weekly,
        Monthly
    }
    public enum FullDateTimePickerTimeFormat
    {
        LongTime,
        ShortTime,
        Hidden
    }
    /// <summary>
    /// Explicit values are listed out of numeric order. 1 to 4 have no member, so a cast such as
    /// (TaskActionType)3 gives an unnamed value.
    /// </summary>
    public enum TaskActionType
    {
        ComHandler = 5,
        Execute = 0,
        SendEmail = 6,
        ShowMessage = 7
    }
    /// <summary>
    /// The values run in order from 0 to 5, so a numeric comparison such as &gt;= V2 holds for V2,
    /// V2_1, V2_2 and V2_3.
    /// </summary>
    public enum TaskCompatibility
    {
        AT = 0,
        V1 = 1,
        V2 = 2,
        V2_1 = 3,
        V2_2 = 4,
        V2_3 = 5
    }
    /// <summary>
    /// Each value is a bit, apart from CreateOrUpdate, which equals Create 0x02 | Update 0x04 =
    /// 0x06.
    /// </summary>
    public enum TaskCreation
    {
        Create = 0x02,
        CreateOrUpdate = 0x06,
        Disable = 0x08,
        DontAddPrincipalAce = 0x10,
        IgnoreRegistrationTriggers = 0x20,
        Update = 0x04,
        ValidateOnly = 0x01
    }
    /// <summary>
    /// Implicitly numbered, so Parallel is 0 and is the default.
    /// </summary>
    public enum TaskInstancesPolicy
    {
        Parallel,
        Queue,
        IgnoreNew,
        StopExisting
    }
    /// <summary>
    /// None is 0 and is the default.
    /// </summary>
    public enum TaskProcessTokenSidType
    {
        None,
        Unrestricted,
        Default,
    }
    /// <summary>
    /// The composite members are ORs of the single rights below. Read is 0x120089 and Execute is
    /// 0x1200A0 (FILE_GENERIC_EXECUTE). Write is 0x120116.
    /// </summary>
    [Flags]
    public enum TaskRights
    {
        /// <summary>
        /// The single rights below OR to 0x1F0000 in the high bits and 0x1FF in the low bits,
        /// giving 0x1F01FF, so FullControl grants every one of them. Of the composites, only
        /// FullControl includes Delete, DeleteChild, ChangePermissions and TakeOwnership.
        /// </summary>
        FullControl = 0x1F01FF,
        Write = Synchronize | WriteExtendedAttributes | WriteAttributes | AppendData | WriteData | ReadPermissions,
        Read = Synchronize | ReadExtendedAttributes | ReadAttributes | ReadData | ReadPermissions,
        Execute = Synchronize | ReadAttributes | ExecuteFile | ReadPermissions,
        /// <summary>
        /// Synchronize and ReadPermissions appear in all three of Read, Write and Execute, so
        /// removing either bit changes every composite.
        /// </summary>
        Synchronize = 0x100000,
        TakeOwnership = 0x80000,
        ChangePermissions = 0x40000,
        ReadPermissions = 0x20000,
        Delete = 0x10000,
        WriteAttributes = 0x100,
        ReadAttributes = 0x80,
        DeleteChild = 0x40,
        ExecuteFile = 0x20,
        WriteExtendedAttributes = 0x10,
        ReadExtendedAttributes = 0x08,
        AppendData = 0x04,
        WriteData = 0x02,
        ReadData = 0x01
    }
}
