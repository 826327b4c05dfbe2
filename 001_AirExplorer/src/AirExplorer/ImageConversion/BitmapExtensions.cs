/*
 * Converts a GDI+ Bitmap to a WPF ImageSource through a temporary GDI bitmap handle, which is
 * deleted after the WPF image is built.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AirExplorer.ImageConversion
{
    internal static class BitmapExtensions
    {
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject", SetLastError = true)]
        private static extern Boolean DeleteObject(IntPtr hObject);

        public static ImageSource ToImageSource(this Bitmap bitmap)
        {
            // The caller owns this new GDI handle and must delete it.
            IntPtr intPtr = bitmap.GetHbitmap();
            ImageSource imageSource = Imaging.CreateBitmapSourceFromHBitmap(intPtr, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // A failed delete throws with the last Win32 error, which SetLastError keeps.
            if (!DeleteObject(intPtr))
            {
                throw new Win32Exception();
            }

            return imageSource;
        }
    }
}
