using System;
using System.IO;
using System.Linq;
using CloudCrypto;

namespace BG
{
    /// <summary>
    /// Decrypts a download as it is read and, at its end, checks the file's meta-MAC (written from
    /// the downloader's call).
    /// </summary>
    internal class MegaDecryptStream : AesCtrStream
    {
        private readonly byte[] expectedMac;

        public MegaDecryptStream(Stream input, long size, byte[] mac, byte[] key, byte[] iv)
            : base(input, size, PFPNLMKBPDPNHLGPLGPCEAMEFEMCAPIPGNGM.Decrypt, key, iv)
        {
            expectedMac = mac;
        }

        protected override void OnStreamFinished()
        {
            if (!metaMac.SequenceEqual(expectedMac))
                throw new IOException("The downloaded file does not match its checksum.");
        }
    }
}
