/*
 * Derives a key of keyLength bytes from password and salt with PBKDF2 over HMAC-SHA512. Each block
 * XORs an iterated HMAC chain seeded with salt plus block counter. Blocks are buffered in a
 * stream, the leading bytes copied out, and the buffers zeroed.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Renci.Consumers {
	class Pbkdf2Sha512 {
		/// <summary>
		/// This is PBKDF2 with HMAC-SHA512 over password and salt for the given iteration count;
		/// keyLength is in bytes.
		/// </summary>
		public static byte[] DeriveKey(int keyLength, byte[] password, byte[] salt, int iterations) {
			using (HMACSHA512 hmac = new HMACSHA512(password)) {
				int blockSize = hmac.HashSize / 8;
				// Rounds a bit size that is not a multiple of 8 up to whole bytes; SHA-512's 512
				// bits give 64 exactly.
				if ((hmac.HashSize & 7) != 0)
					blockSize++;

				// Blocks are 64 bytes. For example, keyLength 100 gives 1 block, rounded up to 2
				// below; 128 bytes are produced and the first 100 are kept.
				int blockCount = keyLength / blockSize;
				// A negative length, or a length needing more than 2^32-1 blocks, throws.
				if (keyLength > (long)0xffffffffL * blockSize || keyLength < 0)
					throw new ArgumentOutOfRangeException("dklen");

				if (keyLength % blockSize != 0)
					blockCount++;
				byte[] saltBuffer = new byte[salt.Length + 4];
				Buffer.BlockCopy(salt, 0, saltBuffer, 0, salt.Length);

				using (MemoryStream output = new MemoryStream()) {
					int block;
					for (block = 0; block < blockCount; block++) {
						// The 1-based block number follows the salt big-endian, so block 0 hashes
						// the salt plus 00 00 00 01.
						saltBuffer[salt.Length] = (byte)(((block + 1) >> 24) & 0xFF);
						saltBuffer[salt.Length + 1] = (byte)(((block + 1) >> 16) & 0xFF);
						saltBuffer[salt.Length + 2] = (byte)(((block + 1) >> 8) & 0xFF);
						saltBuffer[salt.Length + 3] = (byte)((block + 1) & 0xFF);
						var hash = hmac.ComputeHash(saltBuffer);
						Array.Clear(saltBuffer, salt.Length, 4);
						var blockResult = hash;
						// With iterations of 1 or less the loop is skipped and the block is just
						// the first HMAC; otherwise each HMAC of the previous output is XORed into
						// blockResult.
						for (int iteration = 1; iteration < iterations; iteration++) {
							hash = hmac.ComputeHash(hash);
							for (int index = 0; index < blockResult.Length; index++) blockResult[index] ^= hash[index];
						}
						output.Write(blockResult, 0, blockResult.Length);
						Array.Clear(hash, 0, hash.Length);
						Array.Clear(blockResult, 0, blockResult.Length);
					}

					var derivedKey = new byte[keyLength];
					output.Position = 0;
					output.Read(derivedKey, 0, keyLength);

					output.Position = 0;
					// Zeroes every byte produced, including those past keyLength.
					for (long position = 0; position < output.Length; position++)
						output.WriteByte(((byte)0));

					Array.Clear(saltBuffer, 0, saltBuffer.Length);

					return derivedKey;
				}
			}
		}
	}
}
