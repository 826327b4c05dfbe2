/*
 * Transforms an inner stream in counter mode as it is read forward, while building a chained MAC
 * over chunks of the data. Read walks the requested range in 16-byte blocks. For each block it
 * passes the nonce plus a big-endian counter through encrypt_key to get keystream, XORs that with
 * the inner bytes, and folds one side into chunkMac. At each chunk boundary chunkMac goes into
 * fileMac, and after the last byte fileMac is condensed into metaMac and OnStreamFinished runs.
 * Seeking, writing and flushing throw, so reads must be strictly sequential.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.IO;

namespace CloudCrypto
{
    abstract internal partial class AesCtrStream : Stream
    {
        protected readonly byte[] key;
        protected readonly byte[] nonce;
        protected readonly long streamLength;
        protected long position;
        protected byte[] metaMac;
        private readonly Stream innerStream;
        private readonly AesCtrMode mode;
        /// <summary>
        /// Offsets where a new MAC chunk starts, as built by GetChunkBoundaries; offset 0 is not
        /// listed and Read handles it separately.
        /// </summary>
        private readonly long[] chunkBoundaries;
        private readonly byte[] counterBytes;
        private long counter;
        /// <summary>
        /// MAC of the current chunk; fileMac chains the MACs of the finished chunks.
        /// </summary>
        private byte[] chunkMac;
        private byte[] fileMac;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int Read(byte[] buffer, int offset, int requested)
        {
            // Returning early at the end keeps the last chunk from being folded into fileMac a
            // second time.
            if (this.position == this.streamLength)
                return 0;

            // Example: with streamLength 20 and requested 32 the loop visits pos 0 and pos 16.
            for (long pos = this.position; pos < Math.Min(this.position + requested, this.streamLength); pos += 16)
            {
                // Before a new chunk starts, the finished chunk's MAC goes into fileMac, and
                // chunkMac restarts as nonce bytes 0-7 written twice.
                if (this.chunkBoundaries.Any(chunk => chunk == pos) || pos == 0)
                {
                    if (pos != 0)
                        this.AccumulateChunkMac();
                    for (int i = 0; i < 8; i++)
                    {
                        this.chunkMac[i] = this.nonce[i];
                        this.chunkMac[i + 8] = this.nonce[i];
                    }
                }

                // Stores the counter value from before the increment, so each block gets its own
                // counter.
                this.IncrementCounter();

                byte[] input = new byte[16];
                byte[] output = new byte[input.Length];
                int read = this.innerStream.Read(input, 0, input.Length);
                // A short read is retried once; at the end of the inner stream read can stay below
                // 16, and only those bytes are XORed and fed to the MAC.
                if (read != input.Length)
                    read += this.innerStream.Read(input, read, input.Length - read);
                byte[] counterBlock = new byte[16];
                Array.Copy(this.nonce, counterBlock, 8);
                Array.Copy(this.counterBytes, 0, counterBlock, 8, 8);

                byte[] keystream = MegaCrypto.CryptoHelper.encrypt_key(counterBlock, this.key);
                for (int i = 0; i < read; i++)
                {
                    output[i] = (byte)(keystream[i] ^ input[i]);
                    // In the default mode the MAC covers the bytes read from the inner stream,
                    // otherwise the XOR result.
                    this.chunkMac[i] ^= this.mode == default(AesCtrMode) ? input[i] : output[i];
                }
                // For pos 16 with streamLength 20, only 4 bytes land in buffer, at offset + 16.
                Array.Copy(output, 0, buffer, offset + pos - this.position, Math.Min(output.Length, this.streamLength - pos));
                // Encrypting chunkMac after every block chains the blocks in CBC-MAC style.
                this.chunkMac = MegaCrypto.CryptoHelper.encrypt_key(this.chunkMac, this.key);
            }

            // The read count is clamped to the bytes left: requested 32 with 20 left returns 20.
            long count = Math.Min(requested, this.streamLength - this.position);
            this.position += count;
            if (this.position == this.streamLength)
            {
                // The last chunk has no boundary after it, so it is folded in here.
                this.AccumulateChunkMac();
                for (int i = 0; i < 4; i++)
                {
                    // Condenses the 16-byte fileMac to 8 bytes by XORing its 4-byte words in
                    // pairs: words 0 and 1, then words 2 and 3.
                    this.metaMac[i] = (byte)(this.fileMac[i] ^ this.fileMac[i + 4]);
                    this.metaMac[i + 4] = (byte)(this.fileMac[i + 8] ^ this.fileMac[i + 12]);
                }

                this.OnStreamFinished();
            }
            return (int)count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Flush()
        {
            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override bool CanRead { [MethodImpl(MethodImplOptions.NoInlining)] get { return true; } }

        public override bool CanSeek { [MethodImpl(MethodImplOptions.NoInlining)] get { return false; } }

        public override bool CanWrite { [MethodImpl(MethodImplOptions.NoInlining)] get { return false; } }

        public override long Length { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.streamLength; } }

        public override long Position
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.position; }
            // Only the current value is accepted; any other value throws because the stream cannot
            // seek.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { if (this.position != value) throw new NotSupportedException(PFMLOBGADFNADABGDNPCLBMNFOCCPNDHMAPE.MKOLEEFLKFCEGENGHNLAICIFIAEFLIIBAEAC.BGHLCEILAKPBHKFFFMHFAGFBALLHJNHGGCBG(4892)); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnStreamFinished()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IncrementCounter()
        {
            byte[] bigEndian;
            long current;
            this.counter = (current = this.counter) + 1L;
            bigEndian = BitConverter.GetBytes(current);
            // BitConverter uses machine byte order, so little-endian hosts reverse the bytes to
            // get big-endian.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bigEndian);
            Array.Copy(bigEndian, this.counterBytes, 8);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AccumulateChunkMac()
        {
            for (int i = 0; i < 16; i++)
            {
                this.fileMac[i] ^= this.chunkMac[i];
            }
            this.fileMac = MegaCrypto.CryptoHelper.encrypt_key(this.fileMac, this.key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private long[] GetChunkBoundaries(long length)
        {
            List<long> boundaries = new List<long>();
            long pos = 0;

            // The step grows by 131072 each time, for at most eight steps, and a boundary is added
            // only while it stays below length. Example: length 500000 gives 131072 and 393216.
            for (int i = 1; i <= 8 && pos < length - i * 131072; i++)
            {
                pos += i * 131072;
                boundaries.Add(pos);
            }

            // After that, boundaries come every 1048576 bytes, still strictly below length.
            while (pos + 1048576 < length)
            {
                pos += 1048576;
                boundaries.Add(pos);
            }
            return boundaries.ToArray();
        }
    }
}
