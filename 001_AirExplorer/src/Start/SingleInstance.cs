using System;
using System.Runtime.InteropServices;

namespace AppForms
{
    /// <summary>
    /// Marks the main window with the single-instance property that Program looks for, and the
    /// WM_COPYDATA shapes the window reads the forwarded arguments from.
    /// </summary>
    internal static class SingleInstance
    {
        public enum WindowMessage
        {
            WM_COPYDATA = 0x004A
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CopyDataStruct
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        public static void Register(IntPtr handle, string name, int value)
        {
            SetProp(handle, name, (IntPtr)value);
        }

        [DllImport("user32.dll")]
        static extern bool SetProp(IntPtr hWnd, string lpString, IntPtr hData);
    }
}
