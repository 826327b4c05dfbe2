using System;

// The part's hidden string tables (three names for them in its files) and hidden-flag lookups. Their
// data is not in the files and is not decoded: these classes hold only what compiles, every string
// lookup stops the job that needs the string, and every flag gives the default (false).
namespace CloudClientOneDrive
{
    internal static class StringTable
    {
        internal static string Get(int index)
        {
            throw new NotSupportedException("Hidden string " + index + " is not available.");
        }
    }
}

namespace zl
{
    internal static class StringTable
    {
        internal static string J8m(int index)
        {
            throw new NotSupportedException("Hidden string " + index + " is not available.");
        }

        internal static bool H8V(int n) { return false; }
    }
}

namespace nH
{
    internal static class U4
    {
        internal static string qWy(int index)
        {
            throw new NotSupportedException("Hidden string " + index + " is not available.");
        }

        internal static bool gWF(int n) { return false; }
    }
}

// The obfuscator's start-up call in the login form: nothing is decoded, it does nothing.
namespace Vw
{
    internal static class Bc
    {
        internal static void pOKe4z() { }
    }
}
