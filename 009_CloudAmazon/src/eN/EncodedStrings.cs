// Written for the build only: the obfuscator's string table that AmazonMultipartUploader calls
// (eN.EncodedStrings.qZH(n)) is missing and its data is not in the tree. It is not decoded here:
// every lookup fails, so the upload job stops at its first hidden string.
using System;

namespace eN
{
	internal static class EncodedStrings
	{
		internal static string qZH(int index)
		{
			throw new NotSupportedException("Hidden string " + index + " is not available");
		}
	}
}
