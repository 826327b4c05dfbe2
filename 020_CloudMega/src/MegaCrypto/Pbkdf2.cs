using System.Security.Cryptography;

namespace MegaCrypto
{
    /// <summary>Key derivation of accounts with salt (written from the provider's call): PBKDF2 with HMAC-SHA512.</summary>
    internal static class Pbkdf2
    {
        internal static byte[] DeriveBytes(int length, byte[] password, byte[] salt, int iterations)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations, HashAlgorithmName.SHA512))
                return pbkdf2.GetBytes(length);
        }
    }
}
