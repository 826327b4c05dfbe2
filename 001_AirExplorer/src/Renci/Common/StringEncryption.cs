using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Renci.Common
{
    internal static class StringEncryption
    {
        static readonly byte[] m_SerializerAdvisor = Encoding.ASCII.GetBytes("PLACEHOLDER_IV16");

        public static string Encrypt(string res, string visitor)
        {
            byte[] pwd = System.Text.Encoding.UTF8.GetBytes(res);
            PasswordDeriveBytes pwdDB = new PasswordDeriveBytes(visitor, null);
            byte[] key = pwdDB.GetBytes(32);
            using (RijndaelManaged aes = new RijndaelManaged())
            {
                aes.Mode = CipherMode.CBC;
                using (var encryptor = aes.CreateEncryptor(key, m_SerializerAdvisor))
                using (var ms = new MemoryStream())
                using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    cs.Write(pwd, 0, pwd.Length);
                    cs.FlushFinalBlock();
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public static string Decrypt(string key, string ord, bool isrule = false)
        {

            try
            {
                byte[] code = System.Convert.FromBase64String(key);
                PasswordDeriveBytes pwdDB = new PasswordDeriveBytes(ord, null);
                byte[] decryptKey = pwdDB.GetBytes(32);
                using (RijndaelManaged aes = new RijndaelManaged())
                {
                    aes.Mode = CipherMode.CBC;
                    using (var decryptor = aes.CreateDecryptor(decryptKey, m_SerializerAdvisor))
                    using (var ms = new MemoryStream(code))
                    using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        byte[] plainByteArray = new byte[code.Length];
                        int decryptCout = cs.Read(plainByteArray, 0, plainByteArray.Length);
                        return Encoding.UTF8.GetString(plainByteArray, 0, decryptCout);
                    }
                }
            }
            catch
            {
                if (isrule) throw;
                return key;
            }
        }
    }
}
