using System;
using System.IO;
using System.Security.Cryptography;

namespace Renci.Consumers {
	class Pbkdf2Sha512 {
		/// <summary>
		/// This is PBKDF2 with HMAC-SHA512. cust keys the HMAC, comp is the salt, start_selection2
		/// the iteration count and nextlast the key length in bytes.
		/// </summary>
		public static byte[] DeriveKey(int nextlast, byte[] cust, byte[] comp, int start_selection2) {
			using (HMACSHA512 hmac = new HMACSHA512(cust)) {
				int blockSize = hmac.HashSize / 8;
				if ((hmac.HashSize & 7) != 0)
					blockSize++;

				// Blocks are 64 bytes. For example, nextlast 100 gives 1 block, rounded up to 2
				// below; 128 bytes are produced and the first 100 are kept.
				int blockCount = nextlast / blockSize;
				if (nextlast > (long)0xffffffffL * blockSize || nextlast < 0)
					throw new ArgumentOutOfRangeException("dklen");

				if (nextlast % blockSize != 0)
					blockCount++;
				byte[] saltBuffer = new byte[comp.Length + 4];
				Buffer.BlockCopy(comp, 0, saltBuffer, 0, comp.Length);

				using (MemoryStream output = new MemoryStream()) {
					int block;
					for (block = 0; block < blockCount; block++) {
						// Appends the 1-based block number after the salt as a big-endian 32-bit
						// integer.
						saltBuffer[comp.Length] = (byte)(((block + 1) >> 24) & 0xFF);
						saltBuffer[comp.Length + 1] = (byte)(((block + 1) >> 16) & 0xFF);
						saltBuffer[comp.Length + 2] = (byte)(((block + 1) >> 8) & 0xFF);
						saltBuffer[comp.Length + 3] = (byte)((block + 1) & 0xFF);
						var hash = hmac.ComputeHash(saltBuffer);
						Array.Clear(saltBuffer, comp.Length, 4);
						var blockResult = hash;
						// Each further HMAC output is XORed in. An iteration count of 1 or less
						// uses only the first hash.
						for (int iteration = 1; iteration < start_selection2; iteration++) {
							hash = hmac.ComputeHash(hash);
							for (int index = 0; index < blockResult.Length; index++) blockResult[index] ^= hash[index];
						}
						output.Write(blockResult, 0, blockResult.Length);
						Array.Clear(hash, 0, hash.Length);
						Array.Clear(blockResult, 0, blockResult.Length);
					}

					var derivedKey = new byte[nextlast];
					output.Position = 0;
					output.Read(derivedKey, 0, nextlast);

					// Overwrites the buffered output with zeros so the surplus bytes are not left
					// in memory.
					output.Position = 0;
					for (long position = 0; position < output.Length; position++)
						output.WriteByte(((byte)0));

					Array.Clear(saltBuffer, 0, saltBuffer.Length);

					return derivedKey;
				}
			}
		}
	}
}
