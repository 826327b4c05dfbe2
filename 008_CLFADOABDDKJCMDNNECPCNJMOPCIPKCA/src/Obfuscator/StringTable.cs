// Written for the build only: the obfuscator's string table (PFMLOB….MKOLEE….BGHLCE…(n)) and its
// opaque predicate (GNLK…(n)) that the folder, uploader and downloader call are missing, and their
// data is not in the tree. Nothing is decoded here: every lookup fails, so each job that needs one
// of these strings (listing a folder, creating, renaming, moving, copying, deleting or sharing a
// folder, uploading, downloading) stops at it.
using System;

namespace PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE
{
    internal static class MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC
    {
        internal static string BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(int index)
        {
            throw new NotSupportedException("Hidden string " + index + " is not available");
        }

        internal static bool GNLKGAFNEGNEKMEOPNEFCFOIJPOIKNDDEBOC(int index)
        {
            throw new NotSupportedException("Hidden value " + index + " is not available");
        }
    }
}
