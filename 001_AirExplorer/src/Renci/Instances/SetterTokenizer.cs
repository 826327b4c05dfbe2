using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace Renci.Instances
{
	internal static partial class SetterTokenizer
	{
		/// <summary>
		/// Verifies the signature of a file and compares the public key of its signing certificate.
		/// </summary>
		/// <param name="res">Path of the signed file</param>
		/// <param name="selection">Expected public key string</param>
		/// <returns></returns>
		internal static bool InitStruct(string res, string selection)
		{
			// Check for the first time
			try
			{
				// WinVerifyTrust returns 0 only when the signature chain verifies. The public key
				// is also checked, so a file validly signed by someone else fails.
				bool result1 = PrintStruct(res) == 0;

				// Check for the second time
				X509Certificate2 cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(res).Handle);

				// Both checks must pass. Any exception, such as an unsigned file, ends in false.
				return result1 && cert.GetPublicKeyString() == selection;
			}
			catch
			{
				// An unreadable or unsigned file counts as not trusted, not as an error.
				return false;
			}
		}

		/// <summary>
		/// The caller passes the three pointers in WinVerifyTrust order: window handle, action
		/// GUID, then WINTRUST_DATA.
		/// </summary>
		[DllImport("Wintrust.dll", EntryPoint = "WinVerifyTrust")]
		private static extern uint IncludeStruct(IntPtr spec, IntPtr pol, IntPtr util);
	}
}
