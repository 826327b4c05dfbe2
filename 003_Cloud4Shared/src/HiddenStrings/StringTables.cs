using System;

// The obfuscator's string table that the part's files call. Its text is hidden and is NOT decoded
// here: each lookup only compiles and refuses, so a job that needs one of these strings stops at
// that call.
namespace yb
{
    internal static class StringResolver
    {
        internal static string M50(int id) { throw new NotSupportedException("hidden string " + id); }

        internal static bool L5G(int id) { throw new NotSupportedException("hidden string " + id); }
    }
}

// Namespaces that the part's files import; nothing of theirs is called.
namespace AirExplorer { }
namespace CloudClient.IO { }
namespace CloudClient.View { }
namespace CloudClient.ViewModel { }
