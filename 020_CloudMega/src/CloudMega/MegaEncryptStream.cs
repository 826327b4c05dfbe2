using System.IO;
using CloudCrypto;
using MegaCrypto;

namespace CloudMega
{
    /// <summary>Encrypts an upload as it is read, under a new random file key and nonce (written from the uploader's calls).</summary>
    internal class MegaEncryptStream : AesCtrCryptoStream
    {
        public MegaEncryptStream(Stream input)
            : base(input, input.Length, CryptoHelper.prepare_key(), Extensions.EncodingHelper.SubArray(CryptoHelper.prepare_key(), 8, 0))
        {
        }
    }
}
