using System.Drawing;

namespace CloudOneDrive.Properties
{
    /// <summary>
    /// The part's images. No image files came with the part: blank placeholders.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap icon16x16 { get { return new Bitmap(16, 16); } }

        internal static Bitmap icon32x32 { get { return new Bitmap(32, 32); } }
    }
}
