// Written for the build only: the obfuscator's string table (PFMLOB….MKOLEE….BGHLCE…(n)) that the
// uploader (WebDavUploader) calls for its HTTP verbs, headers and content type is missing, and its
// data is not in the tree. Nothing is decoded here: every lookup fails, so the upload stops at it.
using System;

namespace PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE
{
    internal static class MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC
    {
        internal static string BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(int index)
        {
            throw new NotSupportedException("Hidden string " + index + " is not available");
        }
    }
}
