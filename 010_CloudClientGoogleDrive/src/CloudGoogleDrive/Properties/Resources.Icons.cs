// The part's images are missing (no .resx): the provider's icons are blank placeholders.
using System.Drawing;

namespace CloudGoogleDrive.Properties {
    internal partial class Resources {
        internal static Bitmap GetBitmap1() { return new Bitmap(32, 32); }
        internal static Bitmap GetBitmap2() { return new Bitmap(16, 16); }
        internal static Bitmap GetBitmap3() { return new Bitmap(48, 48); }
        internal static Icon GetIcon() { return Icon.FromHandle(new Bitmap(16, 16).GetHicon()); }
    }
}
