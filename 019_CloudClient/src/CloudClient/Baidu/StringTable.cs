using System;

namespace CloudClient.Baidu
{
    /// <summary>
    /// The obfuscator's string table that the uploader and the login form call. Its text is hidden
    /// and is NOT decoded here: each lookup only compiles and refuses, so a job that needs one of
    /// these strings stops at that call.
    /// </summary>
    internal class StringTable
    {
        internal static readonly StringTable Default = new StringTable();

        internal string Get(int id) { throw new NotSupportedException("hidden string " + id); }

        internal bool Check(int id) { throw new NotSupportedException("hidden string " + id); }
    }

    /// <summary>The obfuscator's start-up hook that the uploader and the form call; it does nothing for any job.</summary>
    internal class RuntimeInit
    {
        internal static readonly RuntimeInit Default = new RuntimeInit();

        internal void Run() { }
    }
}
