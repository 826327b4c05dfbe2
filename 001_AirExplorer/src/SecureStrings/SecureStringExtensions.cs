/*
 * Converts between SecureString, plain strings and unmanaged UTF-16 buffers, and each method that
 * builds a SecureString makes it read-only before returning it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace SecureStrings
{
    internal static class SecureStringExtensions
    {
        public static string ToPlainString(this SecureString value)
        {
            // Starts at zero so the finally block frees only a buffer that was actually allocated.
            IntPtr zero = IntPtr.Zero;
            string result;
            try
            {
                zero = Marshal.SecureStringToCoTaskMemUnicode(value);
                result = Marshal.PtrToStringUni(zero);
            }
            finally
            {
                if (zero != IntPtr.Zero)
                {
                    Marshal.ZeroFreeCoTaskMemUnicode(zero);
                }
            }
            return result;
        }

        public static SecureString PtrToSecureString(this IntPtr pointer)
        {
            SecureString secureString = new SecureString();
            int i = 0;
            char c;
            // Reads two-byte characters until it reaches a zero character, which is not appended,
            // so the pointer must reference a null-terminated buffer.
            while ((c = (char)Marshal.ReadInt16(pointer, i++ * 2)) != '\0')
            {
                secureString.AppendChar(c);
            }
            secureString.MakeReadOnly();
            return secureString;
        }

        public static SecureString PtrToSecureStringLength(this IntPtr pointer, int length)
        {
            SecureString secureString = new SecureString();
            // Reads exactly length characters at byte offset i*2, so embedded zero characters are
            // kept.
            for (int i = 0; i < length; i++)
            {
                char c2 = (char)Marshal.ReadInt16(pointer, i*2);
                secureString.AppendChar(c2);
            }
            secureString.MakeReadOnly();
            return secureString;
        }

        public static SecureString ToSecureString(this string value)
        {
            SecureString secureString = new SecureString();
            // Copies one character at a time, and a null value throws before anything is appended.
            foreach (char c in value)
            {
                secureString.AppendChar(c);
            }
            secureString.MakeReadOnly();
            return secureString;
        }
    }
}
