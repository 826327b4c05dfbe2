using System.Drawing;

namespace CloudBaidu.Properties
{
    /// <summary>The part's images; the originals are missing, so these are blank placeholders.</summary>
    internal static class Resources
    {
        internal static Bitmap Baidu { get { return new Bitmap(16, 16); } }

        internal static Bitmap BaiduLarge { get { return new Bitmap(32, 32); } }
    }
}
