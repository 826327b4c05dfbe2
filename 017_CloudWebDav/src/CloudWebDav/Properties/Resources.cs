using System.Drawing;

// Written for the build: the part's resources are not in the tree. The icon the Yandex.Disk
// variant shows is a blank placeholder.
namespace CloudWebDav.Properties
{
    internal static class Resources
    {
        internal static Bitmap yandex_webdav
        {
            get { return new Bitmap(32, 32); }
        }
    }
}
