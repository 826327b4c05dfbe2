/*
 * Wraps Marshal calls that read structures, arrays and UTF-16 strings from unmanaged memory and
 * that manage HGlobal blocks held as a pointer plus size pair, which FreeBuffer resets to zero
 * together.
 */
using System;
using System.Runtime.InteropServices;
namespace NativeInterop
{
    internal static class MarshalHelper
    {
        public static T ReadStructure<T>(IntPtr ptr) { return (T)Marshal.PtrToStructure(ptr, typeof(T)); }
        /// <summary>
        /// The returned block belongs to the caller and must be released with FreeHGlobal.
        /// </summary>
        public static IntPtr AllocStructure(object value) { IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(value)); Marshal.StructureToPtr(value, ptr, false); return ptr; }
        public static void EnsureBuffer(ref IntPtr ptr, ref uint size) { FreeBuffer(ref ptr, ref size); if (size == 0) size = 256; ptr = Marshal.AllocHGlobal((int)size); }
        public static void FreeBuffer(ref IntPtr ptr, ref uint size) { if (ptr != IntPtr.Zero) { Marshal.FreeHGlobal(ptr); ptr = IntPtr.Zero; size = 0; } }
        public static string ReadUnicodeString(IntPtr ptr) { return Marshal.PtrToStringUni(ptr); }
        /// <summary>
        /// Replaces the string only when it differs; empty is treated like null, so null or empty
        /// against a zero pointer returns false. On a change the old block is freed and size
        /// becomes the character count plus the terminator, so "abc" gives 4.
        /// </summary>
        public static bool UpdateUnicodeString(ref IntPtr ptr, ref uint size, string value = null)
        {
            string s = Marshal.PtrToStringUni(ptr);
            if (value == string.Empty) value = null;
            if (string.CompareOrdinal(s, value) != 0)
            {
                FreeBuffer(ref ptr, ref size);
                if (value != null)
                {
                    ptr = Marshal.StringToHGlobalUni(value);
                    size = (uint)(value.Length + 1);
                }
                return true;
            }
            return false;
        }
        public static T[] ReadConvertedArray<TS, T>(IntPtr ptr, int count) where TS : IConvertible
        {
            T[] array = new T[count];
            int size = Marshal.SizeOf(typeof(TS));
            for (int i = 0; i < count; i++)
            {
                // Element i sits at ptr + i * SizeOf(TS), and each value read is then converted to
                // T with Convert.ChangeType.
                TS small = ReadStructure<TS>(new IntPtr(ptr.ToInt64() + i * size));
                array[i] = (T)Convert.ChangeType(small, typeof(T));
            }
            return array;
        }
        public static T[] ReadArray<T>(IntPtr ptr, int count)
        {
            T[] array = new T[count];
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < count; i++)
            {
                IntPtr lParam = new IntPtr(ptr.ToInt64() + i * size);
                array[i] = ReadStructure<T>(lParam);
            }
            return array;
        }
    }
}
