/*
 * Converts an Icon to a WPF ImageSource by first rendering it to a Bitmap, then going through a
 * temporary GDI bitmap handle that is deleted once the WPF image exists.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AirExplorer.ImageConversion
{
    internal static class IconExtensions
    {
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject", SetLastError = true)]
        private static extern bool DeleteObject(System.IntPtr hObject);

        public static ImageSource ToImageSource(this Icon icon)
        {
            Bitmap bitmap = icon.ToBitmap();
            System.IntPtr intPtr = bitmap.GetHbitmap();
            ImageSource imageSource = Imaging.CreateBitmapSourceFromHBitmap(intPtr, System.IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // The handle is freed only after CreateBitmapSourceFromHBitmap has returned, and a
            // failed delete throws using the error SetLastError recorded.
            if (!DeleteObject(intPtr))
            {
                throw new Win32Exception();
            }

            return imageSource;
        }
    }
}
