using System;

// The part's hidden string tables (three names for them in its files). Their data is not in the
// files and is not decoded: these classes hold only what compiles, and every lookup stops the job
// that needs the string.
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
    }
}
