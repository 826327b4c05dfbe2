using System;
using System.Linq;
using System.Numerics;

namespace MegaCrypto
{
    /// <summary>A non-negative big integer read from big-endian bytes (written from the provider's RSA calls).</summary>
    internal class BigNumber
    {
        internal BigInteger Value { get; private set; }

        internal BigNumber(byte[] bigEndian)
        {
            Value = new BigInteger(Enumerable.Reverse(bigEndian).Concat(new byte[] { 0 }).ToArray());
        }

        internal static byte[] ToBytes(BigInteger value)
        {
            var bytes = Enumerable.Reverse(value.ToByteArray()).ToArray();
            return bytes.Length > 1 && bytes[0] == 0 ? bytes.Skip(1).ToArray() : bytes;
        }
    }
}
