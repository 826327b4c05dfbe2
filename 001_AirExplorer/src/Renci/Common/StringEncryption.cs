/*
 * Encrypts and decrypts strings with Rijndael in CBC mode and carries the ciphertext as Base64.
 * The 256-bit key is derived from a passphrase through PasswordDeriveBytes with no salt, and one
 * fixed IV is shared by both directions. The same phrase therefore gives the same key in Encrypt
 * and Decrypt. Encrypt turns UTF-8 text into cipher bytes and then Base64, and Decrypt reverses
 * those steps.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Renci.Common
{
    internal static class StringEncryption
    {
        static readonly byte[] Vector = Encoding.ASCII.GetBytes("PLACEHOLDER_IV16");

        public static string Encrypt(string plainText, string phrase)
        {
            byte[] pwd = System.Text.Encoding.UTF8.GetBytes(plainText);
            PasswordDeriveBytes pwdDB = new PasswordDeriveBytes(phrase, null);
            byte[] key = pwdDB.GetBytes(32);
            using (RijndaelManaged aes = new RijndaelManaged())
            {
                aes.Mode = CipherMode.CBC;
                using (var encryptor = aes.CreateEncryptor(key, Vector))
                using (var ms = new MemoryStream())
                using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    cs.Write(pwd, 0, pwd.Length);
                    // FlushFinalBlock writes the padded last block into the memory stream before
                    // ToArray reads it; without this the output would lack its final block.
                    cs.FlushFinalBlock();
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public static string Decrypt(string encodedText, string phrase, bool throwOnError = false)
        {

            try
            {
                byte[] encryptedData = System.Convert.FromBase64String(encodedText);
                PasswordDeriveBytes pwdDB = new PasswordDeriveBytes(phrase, null);
                byte[] decryptKey = pwdDB.GetBytes(32);
                using (RijndaelManaged aes = new RijndaelManaged())
                {
                    aes.Mode = CipherMode.CBC;
                    using (var decryptor = aes.CreateDecryptor(decryptKey, Vector))
                    using (var ms = new MemoryStream(encryptedData))
                    using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        // A padded ciphertext is never shorter than its plaintext, so a buffer of
                        // encryptedData.Length is large enough; decryptCout limits decoding to the
                        // bytes actually read.
                        byte[] plainByteArray = new byte[encryptedData.Length];
                        int decryptCout = cs.Read(plainByteArray, 0, plainByteArray.Length);
                        return Encoding.UTF8.GetString(plainByteArray, 0, decryptCout);
                    }
                }
            }
            catch
            {
                // On any failure, such as malformed Base64 or a padding error, the input string
                // comes back unchanged unless throwOnError is set.
                if (throwOnError) throw;
                return encodedText;
            }
        }
    }
}
