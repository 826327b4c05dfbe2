using System.Drawing;

namespace CloudClient.Properties
{
    /// <summary>
    /// Blank placeholder images of the activation and about dialogs (the tree holds no image resources).
    /// </summary>
    internal static partial class Resources
    {
        internal static Bitmap GetActivationImage() { return Blank(32); }

        internal static Bitmap airexplorer_acercade { get { return new Bitmap(500, 301); } }
    }
}
