using System;

// The obfuscator's string tables that the part's files call. Their text is hidden and is NOT
// decoded here: each lookup only compiles and refuses, so a job that needs one of these strings
// stops at that call.
namespace ui
{
    internal static class StringLookup
    {
        internal static string GetString(int id) { throw new NotSupportedException("hidden string " + id); }
    }
}

namespace PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE
{
    internal static class MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC
    {
        internal static string BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(int id) { throw new NotSupportedException("hidden string " + id); }
    }
}

// Namespaces that the obfuscated copies import; nothing of theirs is called.
namespace qx { }
namespace t3 { }
namespace WV { }
