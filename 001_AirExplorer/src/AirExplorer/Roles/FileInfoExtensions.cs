/*
 * Reads a file's creation or last-write time and returns DateTime.MinValue instead of throwing
 * when the time cannot be read.
 */
using System;
using System.IO;

namespace AirExplorer.Roles
{
    static class FileInfoExtensions
    {
        public static DateTime ValidateStub(this FileInfo ident)
        {
            try { return ident.CreationTime; }
            catch { return DateTime.MinValue; }
        }

        public static DateTime CustomizeStub(this FileInfo asset)
        {
            try { return asset.LastWriteTime; }
            catch { return DateTime.MinValue; }
        }
    }
}
