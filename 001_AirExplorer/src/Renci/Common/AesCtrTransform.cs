/*
 * Encrypts or decrypts with AES in counter mode. Each counter block is encrypted in ECB mode and
 * XORed with the data, so the same call does both directions. The counter is a field that keeps
 * advancing across Transform calls, so consecutive calls continue one keystream.
 */
using System;
using System.Security.Cryptography;

namespace Renci.Common
{
    class AesCtrTransform
    {
        /// <summary>
        /// Advances once per block, including a partial final block, and is never reset within an
        /// instance.
        /// </summary>
        private long _counter;
        byte[] _key, _nonce;

        public AesCtrTransform(byte[] key, byte[] nonce)
        {
            _key = key;
            _nonce = nonce;
        }

        public byte[] Transform(byte[] data)
        {
            var result = new byte[data.Length];

            using (var aes = Aes.Create("AesManaged"))
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.Key = _key;

                var blockSize = aes.BlockSize / 8;
                var nonce = _nonce;

                using (var encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                    for (long i = (data.Length / blockSize) + ((data.Length % blockSize) > 0 ? 1 : 0), j = 0L; j < i; j++)
                    {
                        var keystream = new byte[blockSize];
                        var counterBlock = new byte[blockSize];

                        nonce.CopyTo(counterBlock, 0);
                        var counterBytes = BitConverter.GetBytes(_counter);

                        // On little-endian machines, reversing the bytes puts the counter
                        // big-endian into the last 8 bytes of the counter block, over the nonce.
                        Array.Reverse(counterBytes);
                        counterBytes.CopyTo(counterBlock, blockSize - 8);

                        encryptor.TransformBlock(counterBlock, 0, blockSize, keystream, 0);

                        var offset = (int)j * blockSize;
                        // For a partial final block, Xor returns only the remaining bytes. With 40
                        // bytes, the third block yields 8.
                        Xor(data, offset, keystream).CopyTo(result, offset);
                        _counter++;
                    }

                aes.Clear();
            }

            return result;
        }

        private static byte[] Xor(byte[] input, int offset, byte[] keystream)
        {
            var result = new byte[Math.Min(input.Length - offset, keystream.Length)];

            var i = 0;
            for (var length = result.Length; i < length; i++)
                result[i] = (byte)(input[offset + i] ^ keystream[i]);

            return result;
        }
    }
}
