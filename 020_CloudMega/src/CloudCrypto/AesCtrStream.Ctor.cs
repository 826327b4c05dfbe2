using System.IO;

namespace CloudCrypto
{
    /// <summary>Whether the stream's checksum is taken over its input (encrypting) or its output (decrypting).</summary>
    internal enum AesCtrMode
    {
        Encrypt,
        Decrypt
    }

    internal partial class AesCtrStream
    {
        protected AesCtrStream(Stream innerStream, long streamLength, AesCtrMode mode, byte[] key, byte[] nonce)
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

        /// <summary>Where the file's chunks start after the first (the MAC's chunks, which the uploader sends one by one).</summary>
        internal long[] ChunkBoundaries
        {
            get { return chunkBoundaries; }
        }
    }

    internal partial class AesCtrCryptoStream
    {
        protected AesCtrCryptoStream(Stream innerStream, long streamLength, byte[] key, byte[] nonce)
            : base(innerStream, streamLength, AesCtrMode.Encrypt, key, nonce)
        {
        }
    }
}
