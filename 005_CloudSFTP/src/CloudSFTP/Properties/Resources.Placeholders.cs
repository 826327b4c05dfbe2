// The icons the provider reads: the images are not among the files, so these are blank
// placeholders of 16, 32 and 48 pixels.
using System.Drawing;

namespace CloudSFTP.Properties
{
    internal partial class Resources
    {
        internal static Bitmap img1 => new Bitmap(16, 16);
        internal static Bitmap img2 => new Bitmap(32, 32);
        internal static Bitmap img3 => new Bitmap(48, 48);
    }
}
