using System.Drawing;

namespace CloudMega.Properties
{
    /// <summary>The part's images; the originals are missing, so these are blank placeholders.</summary>
    internal static class Resources
    {
        internal static Bitmap logo16x16 { get { return new Bitmap(16, 16); } }

        internal static Bitmap logo32x32 { get { return new Bitmap(32, 32); } }

        internal static Bitmap logo48x48 { get { return new Bitmap(48, 48); } }
    }
}
