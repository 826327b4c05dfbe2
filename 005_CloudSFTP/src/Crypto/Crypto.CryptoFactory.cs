/*
 * Creates hashing, keyed-hashing and random-number primitives. Most come from
 * System.Security.Cryptography; the truncated keyed-hash variants come from the SSH.NET library.
 * One random generator is built in the static constructor and shared by every FillRandomBytes
 * call. Every other method allocates a new instance on each call, and that instance belongs to the
 * caller.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Crypto
{
	internal static class CryptoFactory
	{
		/// <summary>
		/// Created once, when the class is first used, and kept for the rest of the process;
		/// FillRandomBytes draws from this instance instead of creating a generator per call.
		/// </summary>
		private static readonly RandomNumberGenerator RandomGenerator;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static CryptoFactory()
		{
			RandomGenerator = CreateRandomGenerator();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void FillRandomBytes(byte[] data)
		{
			RandomGenerator.GetBytes(data);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static RandomNumberGenerator CreateRandomGenerator()
		{
			return RandomNumberGenerator.Create();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static MD5 CreateMd5()
		{
			return MD5.Create();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static SHA1 CreateSha1()
		{
			return SHA1.Create();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static SHA256 CreateSha256()
		{
			return SHA256.Create();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static SHA384 CreateSha384()
		{
			return SHA384.Create();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static SHA512 CreateSha512()
		{
			return SHA512.Create();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static RIPEMD160 CreateRipemd160()
		{
			return RIPEMD160.Create();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static HMACMD5 CreateHmacMd5(byte[] key)
		{
			return new HMACMD5(key);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Renci.SshNet.Security.Cryptography.HMACMD5 CreateTruncatedHmacMd5(byte[] key, int hashSize)
		{
			return new Renci.SshNet.Security.Cryptography.HMACMD5(key, hashSize);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static HMACSHA1 CreateHmacSha1(byte[] key)
		{
			return new HMACSHA1(key);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Renci.SshNet.Security.Cryptography.HMACSHA1 CreateTruncatedHmacSha1(byte[] key, int hashSize)
		{
			return new Renci.SshNet.Security.Cryptography.HMACSHA1(key, hashSize);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static HMACSHA256 CreateHmacSha256(byte[] key)
		{
			return new HMACSHA256(key);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Renci.SshNet.Security.Cryptography.HMACSHA256 CreateTruncatedHmacSha256(byte[] key, int hashSize)
		{
			return new Renci.SshNet.Security.Cryptography.HMACSHA256(key, hashSize);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static HMACSHA384 CreateHmacSha384(byte[] key)
		{
			return new HMACSHA384(key);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Renci.SshNet.Security.Cryptography.HMACSHA384 CreateTruncatedHmacSha384(byte[] key, int hashSize)
		{
			return new Renci.SshNet.Security.Cryptography.HMACSHA384(key, hashSize);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static HMACSHA512 CreateHmacSha512(byte[] key)
		{
			return new HMACSHA512(key);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Renci.SshNet.Security.Cryptography.HMACSHA512 CreateTruncatedHmacSha512(byte[] key, int hashSize)
		{
			return new Renci.SshNet.Security.Cryptography.HMACSHA512(key, hashSize);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static HMACRIPEMD160 CreateHmacRipemd160(byte[] key)
		{
			return new HMACRIPEMD160(key);
		}
	}
}
