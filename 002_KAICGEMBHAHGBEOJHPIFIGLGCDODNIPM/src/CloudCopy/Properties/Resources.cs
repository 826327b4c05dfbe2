// The part's images are missing: the provider's icons are blank placeholders.
using System.Drawing;

namespace CloudCopy.Properties
{
    internal class Resources
    {
        internal static Bitmap copy_16x16 { get { return new Bitmap(16, 16); } }

        internal static Bitmap copy_32x32 { get { return new Bitmap(32, 32); } }
    }
}
