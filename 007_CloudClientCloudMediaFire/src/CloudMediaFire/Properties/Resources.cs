// Written for the build: the part's resources (the MediaFire icons) are missing from the tree,
// so the provider's icons are blank placeholders of the sizes it asks for.
using System.Drawing;

namespace CloudMediaFire.Properties
{
    internal class Resources
    {
        internal static Bitmap MediaFire16
        {
            get { return new Bitmap(16, 16); }
        }

        internal static Bitmap MediaFire32
        {
            get { return new Bitmap(32, 32); }
        }
    }
}
