using System.Drawing;

namespace CloudClient.Properties
{
    /// <summary>
    /// Blank placeholder images of the activation dialog (the tree holds no image resources).
    /// </summary>
    internal static partial class Resources
    {
        internal static Bitmap GetActivationImage() { return Blank(32); }
    }
}
