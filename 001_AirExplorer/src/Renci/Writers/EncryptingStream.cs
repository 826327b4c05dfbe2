/*
 * Read-only stream that, with encrypt on, returns a 96-byte header and then the source bytes
 * passed through AesCtrTransform. With encrypt off, it reads straight from the source. The key
 * comes from the password via PasswordDeriveBytes, and the nonce is built from key bytes. Rewind
 * restarts both the source and the cipher.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Renci.Writers
{
    class EncryptingStream : Stream
    {
        private Stream _source;
        private bool _encrypt;
        private string _password;
        private byte[] _key;
        private MemoryStream _header;
        /// <summary>
        /// One cipher serves the header and then the data. The header's 64 random bytes use 4
        /// blocks, so the first data block is encrypted with counter 4.
        /// </summary>
        private Common.AesCtrTransform _cipher;

        public override bool CanRead => true;

        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override long Length
        {
            // 96 is the header size, 8 + 8 + 64 + 16 bytes.
            get { return 96L + _source.Length; }
        }

        public override void Flush()
        {
            throw new NotImplementedException();
        }

        public override long Position
        {
            get
            {
                long position = 0;

                if (_header != null)
                    position = _header.Position;

                if (_source != null)
                    position += _source.Position;

                return position;
            }
            set { throw new NotImplementedException(); }
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Needs a seekable source; see CanRewind. InitCipher builds a fresh cipher at counter 0
        /// and a new header with new random bytes.
        /// </summary>
        public void Rewind()
        {
            _source.Seek(0, SeekOrigin.Begin);

            InitCipher();
        }

        public bool CanRewind()
        {
            return _source?.CanSeek ?? false;
        }

        public EncryptingStream(Stream source, bool encrypt, string password)
        {
            _source = source;
            _encrypt = encrypt;
            _password = password;

            InitCipher();
        }

        /// <summary>
        /// When encrypt is off, nothing is built, _header stays null and Read passes straight
        /// through.
        /// </summary>
        private void InitCipher()
        {
            if (_encrypt)
            {
                var salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

                var keyDerivation = new PasswordDeriveBytes(_password, salt);
                _key = keyDerivation.GetBytes(32);

                // Eight key bytes, reordered, followed by 8 zero bytes that AesCtrTransform
                // overwrites with its counter.
                var nonce = new byte[] { _key[2], _key[1], _key[4], _key[3], _key[5], _key[6], _key[7], _key[8], 0, 0, 0, 0, 0, 0, 0, 0 };

                _cipher = new Common.AesCtrTransform(_key, nonce);

                WriteHeader();
            }
        }

        private void WriteHeader()
        {
            _header = new MemoryStream();
            var writer = new BinaryWriter(_header);

            const long magic = 58261948629778432L;
            writer.Write(magic);

            writer.Write(1L);

            var rng = RandomNumberGenerator.Create();
            var provider = new byte[64];
            rng.GetBytes(provider);

            // Encrypted before any data, so it consumes the first keystream blocks.
            var encrypted = _cipher.Transform(provider);
            writer.Write(encrypted);

            // The MD5 is taken over the unencrypted random bytes.
            var md5 = new MD5CryptoServiceProvider();
            var hash = md5.ComputeHash(provider, 0, provider.Length);

            writer.Write(hash);

            // Rewinds the header so Read serves it from byte 0.
            _header.Seek(0L, SeekOrigin.Begin);
        }

        /// <summary>
        /// Serves the header first. When a request runs past its end, the recursive call fills the
        /// rest from the source. For example, a first Read of 100 returns 96 header bytes plus 4
        /// encrypted source bytes.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!_encrypt)
                return _source.Read(buffer, offset, count);

            int read;

            if (_header != null && (_header.Position < _header.Length))
            {
                read = _header.Read(buffer, offset, count);

                if ((_header.Position >= _header.Length) && (read < count))
                    return read + Read(buffer, offset + read, (count - read));

                return read;
            }

            var provider = new byte[count];
            byte[] copyArray;

            // A short read trims the buffer, so the cipher output length equals the bytes read. A
            // read of 0 returns 0.
            if ((read = _source.Read(provider, 0, count)) < count)
            {
                copyArray = new byte[read];

                Buffer.BlockCopy(provider, 0, copyArray, 0, read);

                provider = copyArray;
            }

            copyArray = _cipher.Transform(provider);

            Buffer.BlockCopy(copyArray, 0, buffer, offset, read);

            return read;
        }

        public override void Close()
        {
            if (_header != null)
                _header.Close();

            if (_source != null)
                _source.Close();
        }
    }
}
