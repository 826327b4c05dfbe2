// Written for the build only: the obfuscator's string table (PFMLOB….MKOLEE….BGHLCE…(n)) and its
// opaque predicate (GNLK…(n)) that the file class (MailRuFile, with its downloader) and the
// uploader (MailRuUploader) call are missing, and their data is not in the tree. Nothing is decoded
// here: every lookup fails, so each job that needs one of these strings (reading a file entry of a
// listing, renaming, moving, copying, deleting or sharing a file, thumbnails, opening a file in the
// browser, downloading, uploading) stops at it.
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
