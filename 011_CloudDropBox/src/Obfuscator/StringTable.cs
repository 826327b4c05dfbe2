// The obfuscator's string table of this part (PFMLOB….MKOLEE…) is missing. This class holds only what
// the callers need to compile: it decodes nothing and holds no text, so every lookup gives null and
// every check false. The jobs that need one of these strings stop there (see README).
namespace PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE
{
    internal static class MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC
    {
        internal static string BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(int index) { return null; }
        internal static bool GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(int index) { return false; }
    }
}
