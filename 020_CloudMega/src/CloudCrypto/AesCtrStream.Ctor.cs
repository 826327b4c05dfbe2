using System.IO;

namespace CloudCrypto
{
    /// <summary>Whether the stream's checksum is taken over its input (encrypting) or its output (decrypting).</summary>
    internal enum PFPNLMKBPDPNHLGPLGPCEAMEFEMCAPIPGNGM
    {
        Encrypt,
        Decrypt
    }

    internal partial class AesCtrStream
    {
        protected AesCtrStream(Stream innerStream, long streamLength, PFPNLMKBPDPNHLGPLGPCEAMEFEMCAPIPGNGM mode, byte[] key, byte[] nonce)
        {
            this.innerStream = innerStream;
            this.streamLength = streamLength;
            this.mode = mode;
            this.key = key;
            this.nonce = nonce;
            this.chunkBoundaries = GetChunkBoundaries(streamLength);
            this.counterBytes = new byte[8];
            this.chunkMac = new byte[16];
            this.fileMac = new byte[16];
            this.metaMac = new byte[8];
        }
    }

    internal partial class AesCtrCryptoStream
    {
        protected AesCtrCryptoStream(Stream innerStream, long streamLength, byte[] key, byte[] nonce)
            : base(innerStream, streamLength, PFPNLMKBPDPNHLGPLGPCEAMEFEMCAPIPGNGM.Encrypt, key, nonce)
        {
        }
    }
}
