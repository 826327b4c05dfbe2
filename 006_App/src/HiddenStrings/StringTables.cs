using System;

// The obfuscator's string table that the part's files call. Its text is hidden and is NOT decoded
// here: each lookup only compiles and refuses, so a job that needs one of these strings stops at
// that call.
namespace a6
{
    internal static class ResourceStrings
    {
        internal static string fgX(int id) { throw new NotSupportedException("hidden string " + id); }

        internal static bool vgs(int id) { throw new NotSupportedException("hidden string " + id); }
    }
}

// A namespace that the part's files import; nothing of it is called.
namespace AirExplorer.CloudEngine { }
