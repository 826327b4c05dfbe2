// Stands in for the part's missing Properties.Resources: the icon images are not among the
// files, so these are blank placeholders of the sizes the names give.
using System.Drawing;

namespace CloudFTP.Properties
{
    internal static class Resources
    {
        internal static Bitmap ftp16 => new Bitmap(16, 16);
        internal static Bitmap icon32x32 => new Bitmap(32, 32);
        internal static Bitmap icon48x48 => new Bitmap(48, 48);
    }
}
