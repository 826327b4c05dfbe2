/*
 * Returns the files in a single directory that match a search pattern, throwing
 * ArgumentNullException for a null directory before the file system is touched.
 */
using System;
using System.Runtime.CompilerServices;

namespace FileSystem
{
	internal class FileEnumerator
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static System.Collections.Generic.IEnumerable<System.IO.FileInfo> GetMatchingFiles(System.IO.DirectoryInfo directory, string searchPattern)
		{
			if (directory == null)
			{
				throw new ArgumentNullException(Dbu.StringLookup.GetString(6804));
			}
			return directory.GetFiles(searchPattern);
		}
	}
}
