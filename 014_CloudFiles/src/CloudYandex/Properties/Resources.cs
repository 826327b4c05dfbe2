using System.Drawing;

namespace CloudYandex.Properties
{
    /// <summary>
    /// The part's images. No image files came with the part: blank placeholders.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap _16x16 { get { return new Bitmap(16, 16); } }

        internal static Bitmap _32x32 { get { return new Bitmap(32, 32); } }

        internal static Bitmap _48x48 { get { return new Bitmap(48, 48); } }

        internal static Icon loginico { get { return null; } }
    }
}
