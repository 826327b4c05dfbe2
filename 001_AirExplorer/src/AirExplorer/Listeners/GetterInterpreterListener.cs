/*
 * Turns a GDI+ Bitmap into a WPF ImageSource by going through a native GDI bitmap handle, which is
 * freed once the WPF image has been built.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AirExplorer.Listeners
{
    static class GetterInterpreterListener
    {
        [DllImport("gdi32.dll", SetLastError = true)]
        static extern bool DeleteObject(IntPtr hObject);
        public static ImageSource StopStub(this Bitmap info)
        {
            IntPtr handle = info.GetHbitmap();
            ImageSource convert = null;
            convert = Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // A Win32Exception built with no argument reads the last error, which SetLastError on
            // the import preserves.
            if (!DeleteObject(handle)) { throw new Win32Exception(); }
            return convert;
        }
    }
}
