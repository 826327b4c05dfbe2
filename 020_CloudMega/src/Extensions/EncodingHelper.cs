using System;
using MegaCrypto;

namespace Extensions
{
    /// <summary>
    /// Encodings of the service's API (written from the provider's and the folder's calls): URL-safe
    /// base64 without padding, MPI numbers, Unix timestamps.
    /// </summary>
    internal static class EncodingHelper
    {
        internal static byte[] FromUrlSafeBase64(string data)
        {
            data = data.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(data + new string('=', (4 - data.Length % 4) % 4));
        }

        internal static string ToUrlSafeBase64(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>An MPI: two bytes of bit length, then the number big-endian.</summary>
        internal static BigNumber ToMpi(byte[] data)
        {
            return new BigNumber(SubArray(data, data.Length - 2, 2));
        }

        internal static T[] SubArray<T>(T[] data, int length, int offset)
        {
            var result = new T[length];
            Array.Copy(data, offset, result, 0, length);
            return result;
        }

        internal static DateTime timestamp_to_datetime(int timestamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timestamp).ToLocalTime();
        }
    }
}
