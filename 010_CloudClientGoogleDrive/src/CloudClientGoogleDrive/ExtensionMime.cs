/*
 * Maps a file name to a MIME type by looking up its lowercased extension under the registry's
 * classes root and reading that key's "Content Type" value, returning "unknown/unknown" when the
 * key or value is absent.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Runtime.CompilerServices;

namespace CloudClientGoogleDrive
{
    class ExtensionMime
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMimeType(string filename)
        {
            // Used to get MIME TYPE by key -> Windows Registry
            string mimeType = "unknown/unknown";
            string ext = Path.GetExtension(filename).ToLower();

            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(ext);
            if (regKey != null && regKey.GetValue("Content Type") != null)
                mimeType = regKey.GetValue("Content Type").ToString();
            return mimeType;
        }
    }
}
