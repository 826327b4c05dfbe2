/*
 * Exposes the stream's key, nonce and condensed MAC; the getters return the stream's own arrays,
 * not copies.
 */
using System;
using System.Runtime.CompilerServices;

namespace CloudCrypto
{
    internal partial class AesCtrCryptoStream : AesCtrStream
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] GetKey()
        {
            return this.key;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] GetNonce()
        {
            return this.nonce;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] GetMetaMac()
        {
            // Read fills metaMac only once position reaches streamLength, so earlier calls throw
            // instead of returning an unfinished MAC.
            if (this.position != this.streamLength)
                throw new NotSupportedException(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(4938));
            return this.metaMac;
        }
    }
}
