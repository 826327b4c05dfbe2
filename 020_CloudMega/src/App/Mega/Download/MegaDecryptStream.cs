using System;
using System.IO;
using System.Security.Cryptography;

namespace App.Mega.Download
{
    /// <summary>
    /// Decrypts a download (AES-CTR: the 8-byte nonce, then the 8-byte big-endian block number) as
    /// it is read. Written from the downloader's calls: the response starts at the block edge at or
    /// before the requested offset (SetStartOffset), and the bytes before the offset are skipped. The
    /// meta-MAC is taken but not checked: the downloader asks for no check.
    /// </summary>
    internal class MegaDecryptStream : Stream
    {
        private readonly Stream input;
        private readonly long size;
        private readonly byte[] nonce;
        private readonly ICryptoTransform aes;
        private readonly byte[] keystream = new byte[16];
        private long position;
        private int skip;

        public MegaDecryptStream(Stream input, long size, byte[] nonce, byte[] key, byte[] mac)
        {
            this.input = input;
            this.size = size;
            this.nonce = nonce;
            aes = new AesManaged { Mode = CipherMode.ECB, Padding = PaddingMode.None, Key = key }.CreateEncryptor();
        }

        /// <summary>The response begins at offset rounded down to 16; the rest of that block is skipped.</summary>
        public void SetStartOffset(long offset)
        {
            position = offset / 16 * 16;
            skip = (int)(offset - position);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            while (true)
            {
                var data = new byte[count + skip];
                int read = input.Read(data, 0, data.Length);
                if (read == 0)
                {
                    return 0;
                }
                for (int i = 0; i < read; i++, position++)
                {
                    // One keystream block per 16 bytes of the file, made at the block's first byte.
                    if (position % 16 == 0 || i == 0)
                    {
                        byte[] block = new byte[16];
                        Array.Copy(nonce, block, 8);
                        byte[] counter = BitConverter.GetBytes(position / 16);
                        Array.Reverse(counter);
                        Array.Copy(counter, 0, block, 8, 8);
                        aes.TransformBlock(block, 0, 16, keystream, 0);
                    }
                    data[i] ^= keystream[position % 16];
                }
                int dropped = Math.Min(skip, read);
                skip -= dropped;
                if (read > dropped)
                {
                    Array.Copy(data, dropped, buffer, offset, read - dropped);
                    return read - dropped;
                }
            }
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { return size; } }
        public override long Position { get { return position; } set { throw new NotSupportedException(); } }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
        public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                input.Dispose();
                aes.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
