// The part's resources are missing (no .resx, no Designer): the provider's icons are blank placeholders.
using System.Drawing;

namespace CloudDropBox.Properties
{
    internal class Resources
    {
        internal static Bitmap _16dropbox { get { return new Bitmap(16, 16); } }
        internal static Bitmap _32dropbox { get { return new Bitmap(32, 32); } }
        internal static Bitmap _48dropbox { get { return new Bitmap(48, 48); } }
    }
}
