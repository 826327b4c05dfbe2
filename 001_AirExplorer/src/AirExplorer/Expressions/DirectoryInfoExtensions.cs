/*
 * Reads a directory's creation or last-write time and returns DateTime.MinValue when reading
 * fails, so callers get a value instead of an exception.
 */
using System;
using System.IO;

namespace AirExplorer.Expressions
{
    static class DirectoryInfoExtensions
    {
        public static DateTime VisitStub(this DirectoryInfo info)
        {
            try { return info.CreationTime; }
            catch { return DateTime.MinValue; }
        }

        public static DateTime AwakeStub(this DirectoryInfo key)
        {
            try { return key.LastWriteTime; }
            catch { return DateTime.MinValue; }
        }
    }
}
