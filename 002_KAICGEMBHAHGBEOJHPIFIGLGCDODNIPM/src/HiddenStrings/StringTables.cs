using System;

// The obfuscator's string tables and runtime hook that the part's files call. Their text is hidden
// and is NOT decoded here: each lookup only compiles and refuses, so a job that needs one of these
// strings stops at that call.
namespace StringProtection
{
    internal static class StringTable
    {
        internal static string Get(int id) { throw new NotSupportedException("hidden string " + id); }
    }
}

namespace PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE
{
    internal static class MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC
    {
        internal static string BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(int id) { throw new NotSupportedException("hidden string " + id); }

        internal static bool GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(int id) { throw new NotSupportedException("hidden string " + id); }
    }
}

// The obfuscator's runtime hook: it does nothing for any job.
namespace CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI
{
    internal static class FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP
    {
        internal static void HBHGGJJFLGPBFPDLEBOHGDPILGNMOGMKAMPN() { }
    }
}

// Namespaces that the part's files import; nothing of theirs is called.
namespace AirExplorerSDK { }
namespace CloudClient.Error { }
