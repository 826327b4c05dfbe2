using System;

namespace CloudClient
{
    internal enum StateAction
    {
        Ignore,
        Verify,
        Close,
        AutoCache,
        AutoCacheFlush
    }
    /// <summary>
    /// Notset is 0, so a field that was never assigned reads as Notset rather than as a real view
    /// mode.
    /// </summary>
    internal enum ListViewMode
    {
        Notset = 0,
        Details,
        List,
        Small,
        Medium,
        Large,
        VeryLarge
    }
    internal enum SegmentState
    {
        Idle,
        Downloading,
        Success,
        Paused,
        Failed,
        Cancelled,
        Error,
        Complete
    }
    public enum MoveDirection { Up, Down, First, Last };
    /// <summary>
    /// The low values are plain codes 0 to 3, not separate bits, and Special is the sign bit
    /// (0x80000000). A value can therefore hold at most one code plus Special. For example, Special
    /// | IPC is int.MinValue + 3. Read the code by masking with 3. HasFlag(Disk) is true for every
    /// value because Disk is 0.
    /// </summary>
    [Flags]
    internal enum ShareType
    {
        Disk = 0x00000000,
        Printer = 0x00000001,
        Device = 0x00000002,
        IPC = 0x00000003,
        Special = int.MinValue,
    }
    /// <summary>
    /// Running is 0, so default(TaskState) and an uninitialised field read as Running.
    /// </summary>
    internal enum TaskState
    {
        Running = 0,
        Paused,
        Error,
        Completed,
        Queued,
        GettingLink,
        Cancelled,
        Compressing,
        Completing
    }
    internal enum TaskOperation
    {
        Download = 0,
        Upload,
        Delete,
        Rename,
        Copy,
        Transfer,
        Move,
        Restore,
        ZipUpload,
        NewFolder
    }
    /// <summary>
    /// Numbering starts at 1, so 0, the default value, is not a named member.
    /// </summary>
    internal enum UiChoice
    {
        All = 1,
        NoUI,
        NoBad,
        NoGood
    }
    internal enum RevocationCheckFlags
    {
        None = 0,
        WholeChain = 1
    }
    /// <summary>
    /// Starts at 1 like UiChoice, so default(UnionChoice) is not a named member.
    /// </summary>
    internal enum UnionChoice
    {
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    }
    internal enum UIContext
    {
        Execute = 0,
        Install
    }
    internal enum ThumbSize
    {
        VeryLarge,
        Large,
        Medium,
        Small
    }
    internal enum AllocMethod
    {
        HGlobal,
        CoTaskMem
    }
    /// <summary>
    /// NotSelected comes first, so a default value means no choice has been made yet.
    /// </summary>
    internal enum ConflictOptions
    {
        NotSelected,
        Overwrite,
        Skip,
        Rename,
        NoConflict,
        Cancel,
        OnlyNewer
    }
}
