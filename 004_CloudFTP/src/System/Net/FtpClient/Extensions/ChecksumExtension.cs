using System;
using System.Collections.Generic;
using System.Net.FtpClient.Hash;
namespace System.Net.FtpClient.Extensions {
	/// <summary>
	/// Asynchronous Extensions for the Ftphash class
	/// </summary>
	public static class ChecksumExtension {
		private delegate FtpHash AsyncGetChecksum(string path);
        /// <summary>
        /// Maps each pending result to the delegate that began it. It is shared by all clients and
        /// threads, hence the lock. An entry is removed only by EndGetChecksum.
        /// </summary>
        private static Dictionary<IAsyncResult, AsyncGetChecksum> _asyncTasks = new Dictionary<IAsyncResult, AsyncGetChecksum>();

		#region FtpClient Extensions
		/// <summary>
		/// Common extention method to get the checksum of a file using the best available
		/// alternative. This method will attempt to get the hash in the following order:
		/// 
		/// 1. HASH command
		///     This is the perferred method of getting a checksum as it works for any file size
		/// 
		/// 2. MD5 command
		///     This is not as popular anymore and will fail on a large file >2GB.
		/// 
		/// 3. XMD5
		///     Not as popular anymore and will fail on a large file >2GB.
		/// 
		/// 4. XSHA1
		///     Works great for files >2GB
		/// 
		/// 5. XSHA256
		///     Works great for files >2GB
		/// 
		/// 6. XSHA512
		///     Works great for files >2GB
		/// 
		/// 7. XCRC
		/// 
		/// </summary>
		/// <param name="client"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		public static FtpHash GetChecksum(this FtpClient client, string path) {
			FtpHash hash = null;

			// HASH takes precedence and its result is returned directly.
			if (client.HasFeature(FtpCapability.HASH))
				return client.GetHash(path);

			// When no capability matches, this FtpHash is returned with Value and Algorithm unset,
			// never null.
			hash = new FtpHash();

			if (client.HasFeature(FtpCapability.MD5)) {
				hash.Value = MD5.GetMD5(client, path);
				hash.Algorithm = FtpHashAlgorithm.MD5;
			}
			else if (client.HasFeature(FtpCapability.XMD5)) {
				hash.Value = XMD5.GetXMD5(client, path);
				// XMD5 is reported as the same algorithm as MD5.
				hash.Algorithm = FtpHashAlgorithm.MD5;
			}
			else if (client.HasFeature(FtpCapability.XSHA1)) {
				hash.Value = XSHA1.GetXSHA1(client, path);
				hash.Algorithm = FtpHashAlgorithm.SHA1;
			}
			else if (client.HasFeature(FtpCapability.XSHA256)) {
				hash.Value = XSHA256.GetXSHA256(client, path);
				hash.Algorithm = FtpHashAlgorithm.SHA256;
			}
			else if (client.HasFeature(FtpCapability.XSHA512)) {
				hash.Value = XSHA512.GetXSHA512(client, path);
				hash.Algorithm = FtpHashAlgorithm.SHA512;
			}
			else if (client.HasFeature(FtpCapability.XCRC)) {
				hash.Value = XCRC.GetXCRC(client, path);
				hash.Algorithm = FtpHashAlgorithm.CRC;
			}

			return hash;
		}

		/// <summary>
		/// Async version of GetChecksum
		/// </summary>
		/// <param name="client"></param>
		/// <param name="path"></param>
		/// <param name="callback"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		public static IAsyncResult BeginGetChecksum(this FtpClient client, string path, AsyncCallback callback, object state) {
			// BeginInvoke runs GetChecksum on a thread-pool thread.
			AsyncGetChecksum d = new AsyncGetChecksum(client.GetChecksum);
			IAsyncResult r = d.BeginInvoke(path, callback, state);

			lock (_asyncTasks)
				_asyncTasks.Add(r, d);

			return r;
		}

		/// <summary>
		/// Async version of GetChecksum
		/// </summary>
		/// <param name="ar"></param>
		/// <returns></returns>
		public static FtpHash EndGetChecksum(IAsyncResult ar) {
			AsyncGetChecksum d = null;

			lock (_asyncTasks) {
				// A result from another Begin call, or one already ended, throws here. A second
				// End on the same result fails because the entry is gone.
				if (!_asyncTasks.ContainsKey(ar))
					throw new InvalidOperationException("This AR is invalid");
				
				d = _asyncTasks[ar];
				_asyncTasks.Remove(ar);
			}

			// Called outside the lock so a slow checksum does not block other callers. It rethrows
			// any exception from GetChecksum.
			return d.EndInvoke(ar);
		}
		#endregion
	}
}
