/*
 * Converts icons into WPF images and GDI+ bitmaps. ManageStub goes through a native bitmap handle
 * that is freed after the WPF image is made. PostStub round-trips the icon through its saved ICO
 * bytes. ResetStub picks an image for a requested size and reads the ICO directory itself for
 * sizes of 256 and above.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Renci.Common
{
    static class DispatcherObject
    {
        [DllImport("gdi32.dll", SetLastError = true)]
        static extern bool DeleteObject(IntPtr hObject);

        public static ImageSource ManageStub(this Icon init)
        {
            IntPtr handle = init.ToBitmap().GetHbitmap();
            ImageSource convert = null;
            convert = Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            if (!DeleteObject(handle))
                throw new Win32Exception();
            return convert;
        }

        public static Bitmap PostStub(this Icon v)
        {
            if (v == null) throw new ArgumentNullException("icon");

            // The image read from the stream is copied, so the stream can be disposed when the
            // method returns.
            using (MemoryStream stream = new MemoryStream())
            {
                v.Save(stream);
                using (Image image = Image.FromStream(stream))
                    return new Bitmap(image);
            }
        }

        internal static Image ResetStub(this Icon asset, int length_ivk)
        {
            Bitmap bitmap = null;
            try
            {
                // Below 256 the Icon constructor chooses the closest stored size; larger images
                // need the raw directory search below.
                if (length_ivk < 256)
                {
                    return new Icon(asset, length_ivk, length_ivk).ToBitmap();
                }

                byte[] array = null;
                using (MemoryStream stream = new MemoryStream())
                {
                    asset.Save(stream);
                    array = stream.ToArray();
                }

                // In the ICO layout, a 6-byte header holds the image count at offset 4, followed
                // by 16-byte entries; entry 1 starts at 22, with its bit depth at 28, size at 30
                // and data offset at 34.
                int iconCount = BitConverter.ToInt16(array, 4);
                for (int iterator = 0; iterator < iconCount; iterator++)
                {
                    byte width = array[6 + 16 * iterator];
                    byte height = array[6 + 16 * iterator + 1];
                    int bpp = BitConverter.ToInt16(array, 6 + 16 * iterator + 6);

                    // A width and height byte of 0 means 256 pixels, so only a 256-pixel 32-bit
                    // entry is taken; if none matches, bitmap stays null and null is returned.
                    if (width == 0 && height == 0 && bpp == 32)
                    {
                        int imageSize = BitConverter.ToInt32(array, 6 + 16 * iterator + 8);
                        int imageOffset = BitConverter.ToInt32(array, 6 + 16 * iterator + 12);
                        // The stream is left open because a Bitmap built from a stream needs it
                        // for the bitmap's whole lifetime.
                        MemoryStream memoryStream = new MemoryStream();
                        BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
                        binaryWriter.Write(array, imageOffset, imageSize);
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        bitmap = new Bitmap(memoryStream);
                        break;
                    }
                }
            }
            catch { return null; }
            return bitmap;
        }
    }
}
