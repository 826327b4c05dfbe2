using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace NativeIo
{
    internal static class FileHandles
    {
        private const uint FSCTL_SET_SPARSE = 0x000900C4;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize, IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// Marks a file sparse, so that the parts of a parallel download not yet written take no space.
        /// </summary>
        public static bool SetSparse(SafeFileHandle handle)
        {
            uint returned;
            return DeviceIoControl(handle, FSCTL_SET_SPARSE, IntPtr.Zero, 0, IntPtr.Zero, 0, out returned, IntPtr.Zero);
        }
    }
}
