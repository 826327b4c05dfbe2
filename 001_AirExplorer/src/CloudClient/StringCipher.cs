#region

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

#endregion

namespace CloudClient
{
/// <summary>
///   This class uses a symmetric key algorithm (Rijndael/AES) to encrypt and
///   decrypt strings.
///   Assumptions:
///   <list type="bullet">
///     <item>Encoding used is <b>UTF8</b></item>
///     <item>Cipher mode used is <b>CBC</b>, <c>PaddingMode.PKCS7</c></item>
///   </list>
/// </summary>
public static class StringCipher
{
    /// <summary>
    /// Encrypt and Decrypt must use this same vector. With it and the phrase fixed, equal
    /// plaintexts give equal ciphertexts.
    /// </summary>
    private static readonly byte[] Vector = Encoding.ASCII.GetBytes("za893eji340y89hn");

    /// <summary>
    ///   Encrypts a string using the supplied key. Encoding is done using
    ///   RijndaelManaged with CBC cipher mode.
    /// </summary>
    /// <param name="plainText">The text to encrypt. </param>
    /// <param name="phrase">
    ///   A password used to generate a key for encryption.
    /// </param>
    public static string Encrypt(string plainText, string phrase)
    {
        byte[] plaindata = Encoding.UTF8.GetBytes(plainText);

        // With no salt, a phrase always derives the same 32-byte key, which selects AES-256.
        // Decrypt relies on deriving it the same way.
        PasswordDeriveBytes password = new PasswordDeriveBytes(phrase, null);
        byte[]
              keyBytes = password.GetBytes(32);

        using (RijndaelManaged RMCrypto = new RijndaelManaged())
        {
            RMCrypto.Mode = CipherMode.CBC;
            using (ICryptoTransform ct = RMCrypto.CreateEncryptor(keyBytes, Vector))
            {
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, ct, CryptoStreamMode.Write))
                    {
                        // Write all data to the stream.
                        csEncrypt.Write(plaindata, 0, plaindata.Length);
                        // Writes the PKCS7-padded last block. It must come before ToArray, or the
                        // final block is missing.
                        csEncrypt.FlushFinalBlock();

                        byte[] encryptedData = msEncrypt.ToArray();
                        return Convert.ToBase64String(encryptedData);
                    }
                }
            }
        }
    }

    /// <summary>
    ///   Decrypts a string using the supplied key. Encoding is done using
    ///   RijndaelManaged with CBC cipher mode.
    /// </summary>
    /// <param name="encodedText">The encoded text to decrypt. </param>
    /// <param name="phrase">The password used for encryption. </param>
    public static string Decrypt(string encodedText, string phrase)
    {
        // Throws FormatException when the input is not valid Base64.
        byte[] encryptedData = Convert.FromBase64String(encodedText);

        PasswordDeriveBytes password = new PasswordDeriveBytes(phrase, null);
        byte[]
              keyBytes = password.GetBytes(32);

        using (RijndaelManaged RMCrypto = new RijndaelManaged())
        {
            RMCrypto.Mode = CipherMode.CBC;
            // A wrong phrase usually surfaces as a CryptographicException from the padding check.
            using (ICryptoTransform ct = RMCrypto.CreateDecryptor(keyBytes, Vector))
            {
                using (MemoryStream msDecrypt = new MemoryStream(encryptedData))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, ct, CryptoStreamMode.Read))
                    {
                        // Padding only adds bytes, so the plaintext never exceeds the ciphertext
                        // length.
                        byte[] decryptedData = new byte[encryptedData.Length];

                        int decryptedCount = csDecrypt.Read(decryptedData, 0, decryptedData.Length);

                        return Encoding.UTF8.GetString(decryptedData, 0, decryptedCount);
                    }
                }
            }
        }
    }
}
}
