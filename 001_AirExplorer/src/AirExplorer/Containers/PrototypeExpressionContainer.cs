/*
 * Decrypts a file in place when its name ends with .cloudencoded or .cloudencoded2, then renames
 * it to its plain name. MoveAttr reads a fixed header, derives an AES-CTR key and counter block
 * from a password, and checks the password against a stored MD5 digest of a 64-byte block. It then
 * streams the rest of the file through the same transform, writes the plaintext back from the
 * start of the file, and truncates the file. The password comes from the caller's ref argument or,
 * when that is empty, from ServiceDatabase.ReflectMerchant. Progress percentages go to the
 * consumer callback.
 */
namespace AirExplorer.Containers
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Windows.Forms;
    using Filter;
    using Listeners;
    using Renci.Common;
    internal class PrototypeExpressionContainer
    {
        /// <summary>
        /// Shared lock object that serialises the password lookup and check across concurrent
        /// MoveAttr calls.
        /// </summary>
        internal static object _WrapperInstance = new object();
        /// <summary>
        /// Returns true for files without either suffix, for files without the leading marker (left
        /// untouched), and after a successful decryption. Returns false for an unsupported version,
        /// when no password is available, or when any exception is thrown.
        /// </summary>
        internal static bool MoveAttr(string ident, ref string cont, Action<int> consumer)
        {
            if (!ident.EndsWith(".cloudencoded") && !ident.EndsWith(".cloudencoded2"))
            {
                return true;
            }

            try
            {
                FileStream encrypFileStream = new FileStream(ident, FileMode.Open, FileAccess.ReadWrite);
                string shortFileName = Path.GetFileName(ident);

                BinaryReader binaryReader = new BinaryReader(encrypFileStream);
                // The first 8 bytes are a marker. A file that lacks it is treated as not encrypted
                // and reported as success.
                var flag = binaryReader.ReadInt64();
                if (flag != 58261948629778432L)
                {
                    encrypFileStream.Close();
                    return true;
                }

                // Only header version 1 is handled; any other version fails without changing the
                // file.
                var ver = binaryReader.ReadInt64();
                if (ver != 1)
                {
                    encrypFileStream.Close();
                    return false;
                }

                // The header is 8 + 8 + 64 + 16 = 96 bytes. The 64-byte block is decrypted and its
                // MD5 is compared with the 16 bytes that follow, so a wrong password is caught
                // before any content is overwritten.
                byte[] encryFileLength = binaryReader.ReadBytes(64);

                byte[] hash = binaryReader.ReadBytes(16);
                byte[] saltValue = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                string PassWord = cont;
                AesCtrTransform transform = null;
                byte[] plainTextBlob = null;
                byte[] hashBytes = null;
                lock (_WrapperInstance)
                {
                    // Loops until a password yields a matching digest or none is left. An empty
                    // password is refilled from ReflectMerchant. A wrong one shows INVALIDPASSWORD
                    // and clears both cont and PassWord, so the next pass looks it up again.
                    while (true)
                    {
                        if (PassWord == null || PassWord.Length == 0)
                        {
                            PassWord = Renci.Consumers.ServiceDatabase.ReflectMerchant("");
                            cont = PassWord;
                        }

                        if (PassWord == null || PassWord.Length == 0)
                        {
                            break;
                        }
                        // Takes 32 key bytes. The 16-byte counter block reuses key bytes 2, 1, 4,
                        // 3, 5, 6, 7, 8 in that order, followed by eight zero bytes.
                        PasswordDeriveBytes derivedPassword = new PasswordDeriveBytes(PassWord, saltValue);

                        byte[] key = derivedPassword.GetBytes(32);
                        byte[] ivKey = new byte[] { key[2], key[1], key[4], key[3], key[5], key[6], key[7], key[8], 0, 0, 0, 0, 0, 0, 0, 0 };

                        transform = new AesCtrTransform(key, ivKey);
                        plainTextBlob = transform.Transform(encryFileLength);
                        var md5Hash = new MD5CryptoServiceProvider();

                        // Hashes only as many bytes as ReadBytes actually returned for the block.
                        hashBytes = md5Hash.ComputeHash(plainTextBlob, 0, encryFileLength.Length);
                        bool headerFlag;
                        if (!(headerFlag = hashBytes.SequenceEqual(hash)))
                        {
                            MessageBox.Show(RuleListenerFilter.MoveTest().ViewTest("INVALIDPASSWORD", new object[] { shortFileName }), FacadeIdentifier.CalcStub());
                            cont = null;
                            PassWord = null;
                        }

                        if (headerFlag)
                        {
                            break;
                        }
                    }

                    if (PassWord == null || PassWord.Length == 0)
                    {
                        encrypFileStream.Close();
                        MessageBox.Show(RuleListenerFilter.MoveTest().ViewTest("UNECRYPTERROR", new object[] { shortFileName }), FacadeIdentifier.CalcStub(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }

                // Final guard that the digest matched before any file bytes are overwritten.
                if (!hashBytes.SequenceEqual(hash))
                {
                    encrypFileStream.Close();
                    return false;
                }

                // Reading starts after the 96-byte header while writing starts at offset 0. Each
                // chunk is read, transformed, written at sourcepos, and then the stream seeks back
                // to where reading left off.
                int cryTotalBytes = 0;
                long sourcepos = 0;
                byte[] plainBytes = new byte[8192];
                while ((cryTotalBytes = encrypFileStream.Read(plainBytes, 0, plainBytes.Length)) > 0)
                {
                    long sourcePositionIndex = encrypFileStream.Position;
                    // A short final chunk is copied into an exactly sized array so Transform sees
                    // only the bytes that were read.
                    if (cryTotalBytes < plainBytes.Length)
                    {
                        byte[] temp = new byte[cryTotalBytes];
                        Buffer.BlockCopy(plainBytes, 0, temp, 0, cryTotalBytes);
                        plainBytes = temp;
                    }

                    plainTextBlob = transform.Transform(plainBytes);

                    encrypFileStream.Seek(sourcepos, SeekOrigin.Begin);
                    encrypFileStream.Write(plainTextBlob, 0, plainTextBlob.Length);
                    sourcepos = sourcepos + plainTextBlob.Length;

                    encrypFileStream.Seek(sourcePositionIndex, SeekOrigin.Begin);

                    // The percentage is based on the read position; for example, position 5000 in
                    // a 10000-byte file reports 50.
                    int progress = (int)((sourcePositionIndex * 100) / encrypFileStream.Length);
                    consumer(progress);
                }

                // Cuts off the stale tail that is left because the plaintext was shifted down over
                // the header.
                encrypFileStream.SetLength(sourcepos);
                encrypFileStream.Close();

                string newFileName = null;
                // For .cloudencoded the suffix is removed. For .cloudencoded2 the name is itself
                // an encrypted string in a form where '_' and '-' stand for '+' and '/'. It is
                // decrypted with the same password and used only if it ends with the 6-character
                // "-vrfy-" marker; otherwise the suffix is simply removed.
                if (ident.EndsWith(".cloudencoded"))
                {
                    newFileName = ident.Replace(".cloudencoded", "");
                }
                else if (ident.EndsWith(".cloudencoded2"))
                {
                    string folderPath = Path.GetDirectoryName(ident);
                    shortFileName = shortFileName.Replace("_", "+").Replace("-", "/").Replace(".cloudencoded2", "");
                    shortFileName = Renci.Common.StringEncryption.Decrypt(shortFileName, PassWord, false);
                    if (shortFileName.EndsWith("-vrfy-"))
                    {
                        shortFileName = shortFileName.Remove(shortFileName.Length - 6);
                        newFileName = Path.Combine(folderPath, shortFileName);
                    }
                    else
                    {
                        newFileName = ident.Replace(".cloudencoded2", "");
                    }
                }
                if (newFileName != null)
                {
                    // File.Move throws when the destination exists, so any file already at the
                    // target name is deleted first.
                    if (File.Exists(newFileName))
                    {
                        File.Delete(newFileName);
                    }
                    File.Move(ident, newFileName);
                }
            }
            catch 
            {
                return false;
            }
            return true;
        }
    }
}
