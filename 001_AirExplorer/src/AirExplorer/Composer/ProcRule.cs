/*
 * Extension methods move UTF-16 text between SecureString, plain strings and unmanaged memory.
 * InitRules copies out through a temporary buffer that is wiped before returning; the others build
 * read-only SecureStrings.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Windows;

namespace AirExplorer.Composer {
    static class ProcRule {
        public static string InitRules(this SecureString setup) {
            IntPtr buffer = IntPtr.Zero;
            try {
                // If this call throws, buffer stays IntPtr.Zero and the finally block frees
                // nothing; otherwise the copy is zeroed and freed even if PtrToStringUni throws.
                buffer = Marshal.SecureStringToCoTaskMemUnicode(setup);
                return Marshal.PtrToStringUni(buffer);
            } finally { if (buffer != IntPtr.Zero) Marshal.ZeroFreeCoTaskMemUnicode(buffer); }
        }

        public static SecureString NewRules(this IntPtr res) {
            var result = new SecureString();
            int index = 0;
            char character;
            while ((character = (char)(ushort)Marshal.ReadInt16(res, (index++) * 2)) != 0) result.AppendChar(character);
            result.MakeReadOnly();
            return result;
        }

        public static SecureString RegisterRules(this IntPtr pointer, int length) {
            var result = new SecureString();
            for (int index = 0; index < length; ++index)
                result.AppendChar((char)Marshal.ReadInt16(pointer, index * 2));
            result.MakeReadOnly();
            return result;
        }
        /// <summary>
        /// 由字符串转换得到
        /// </summary>
        public static SecureString SelectRules(this string init) {
            var result = new SecureString();
            string text = init;
            for (int index = 0; index < text.Length; index++) {
                char character = text[index];

                result.AppendChar(character);
            }

            // The result is read-only, so callers cannot append to it.
            result.MakeReadOnly();
            return result;
        }
    }
}
