using System;

namespace Support
{
    /// <summary>
    /// The part's hidden string table. Its data is not in the files and is not decoded: this class
    /// holds only what compiles, and every lookup stops the job that needs the string.
    /// </summary>
    internal static class StringTable
    {
        internal static string UFU(int index)
        {
            throw new NotSupportedException("Hidden string " + index + " is not available.");
        }
    }
}
