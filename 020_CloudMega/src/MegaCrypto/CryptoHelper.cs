using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Extensions;

namespace MegaCrypto
{
    /// <summary>
    /// The service's key and attribute encryption (written from the provider's, the folder's, the
    /// file's and the downloader's calls): AES-128 in ECB for keys, AES-CBC with a zero IV for the
    /// "MEGA{...}" attribute text, RSA for the session id.
    /// </summary>
    internal static class CryptoHelper
    {
        private static ICryptoTransform Aes(byte[] key, bool encrypt, CipherMode mode = CipherMode.ECB)
        {
            var aes = new AesManaged { Mode = mode, Padding = PaddingMode.None, Key = key, IV = new byte[16] };
            return encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor();
        }

        /// <summary>Encrypts data, a multiple of 16 bytes, block by block with key.</summary>
        internal static byte[] encrypt_key(byte[] data, byte[] key)
        {
            using (var t = Aes(key, true)) return t.TransformFinalBlock(data, 0, data.Length);
        }

        internal static byte[] DecryptBlocks(byte[] data, byte[] key)
        {
            using (var t = Aes(key, false)) return t.TransformFinalBlock(data, 0, data.Length);
        }

        internal static byte[] decrypt_key_new(string data, byte[] key)
        {
            return DecryptBlocks(EncodingHelper.FromUrlSafeBase64(data), key);
        }

        /// <summary>A new random folder key.</summary>
        internal static byte[] prepare_key()
        {
            var key = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(key);
            return key;
        }

        /// <summary>Password key of accounts without salt: 65536 rounds of AES over the password's 16-byte blocks.</summary>
        internal static byte[] StretchKey(byte[] password)
        {
            byte[] pkey = { 0x93, 0xC4, 0x67, 0xE3, 0x7D, 0xB0, 0xC7, 0xA4, 0xD1, 0xBE, 0x3F, 0x81, 0x01, 0x52, 0xCB, 0x56 };
            for (int r = 0; r < 0x10000; r++)
                for (int j = 0; j < password.Length; j += 16)
                {
                    var block = new byte[16];
                    Array.Copy(password, j, block, 0, Math.Min(16, password.Length - j));
                    pkey = encrypt_key(pkey, block);
                }
            return pkey;
        }

        /// <summary>User hash of accounts without salt: the e-mail folded into 16 bytes, encrypted 16384 times.</summary>
        internal static string HashToken(string email, byte[] key)
        {
            var bytes = Encoding.UTF8.GetBytes(email);
            var h = new byte[16];
            for (int i = 0; i < bytes.Length; i++) h[i % 16] ^= bytes[i];
            for (int r = 0; r < 0x4000; r++) h = encrypt_key(h, key);
            return EncodingHelper.ToUrlSafeBase64(h.Take(4).Concat(h.Skip(8).Take(4)).ToArray());
        }

        /// <summary>Reads p, q and d (MPIs) from the private key, encrypted with the master key.</summary>
        internal static BigNumber[] ParseMpis(byte[] data, byte[] masterKey)
        {
            var plain = DecryptBlocks(data, masterKey);
            var result = new BigNumber[4];
            int offset = 0;
            for (int i = 0; i < result.Length; i++)
            {
                int length = (((plain[offset] << 8) | plain[offset + 1]) + 7) / 8;
                result[i] = EncodingHelper.ToMpi(EncodingHelper.SubArray(plain, length + 2, offset));
                offset += length + 2;
            }
            return result;
        }

        internal static byte[] ModularExponentiate(BigNumber data, BigNumber p, BigNumber q, BigNumber d)
        {
            return BigNumber.ToBytes(System.Numerics.BigInteger.ModPow(data.Value, d.Value, p.Value * q.Value));
        }

        /// <summary>A 32-byte file key folds to its 16-byte AES key; a folder key is used as it is.</summary>
        private static byte[] AttributeKey(byte[] key)
        {
            return key.Length == 32 ? Enumerable.Range(0, 16).Select(i => (byte)(key[i] ^ key[i + 16])).ToArray() : key;
        }

        internal static byte[] encrypt_attr(string attributes, byte[] key)
        {
            var text = Encoding.UTF8.GetBytes("MEGA" + attributes);
            var data = new byte[(text.Length + 15) / 16 * 16];
            Array.Copy(text, data, text.Length);
            using (var t = Aes(AttributeKey(key), true, CipherMode.CBC)) return t.TransformFinalBlock(data, 0, data.Length);
        }

        internal static byte[] encrypt_folder_attr(string attributes, byte[] key)
        {
            return encrypt_attr(attributes, key);
        }

        internal static string decrypt_attr(byte[] data, byte[] key)
        {
            using (var t = Aes(AttributeKey(key), false, CipherMode.CBC))
                return Encoding.UTF8.GetString(t.TransformFinalBlock(data, 0, data.Length)).TrimEnd('\0');
        }

        internal static string decrypt_attr(string attributes, string base64Key)
        {
            return decrypt_attr(EncodingHelper.FromUrlSafeBase64(attributes), Convert.FromBase64String(base64Key));
        }

        /// <summary>Splits a file key into its AES key, counter nonce and meta-MAC.</summary>
        internal static void split_file_key(byte[] fileKey, out byte[] key, out byte[] iv, out byte[] mac)
        {
            key = AttributeKey(fileKey);
            iv = EncodingHelper.SubArray(fileKey, 8, 16);
            mac = EncodingHelper.SubArray(fileKey, 8, 24);
        }
    }
}
