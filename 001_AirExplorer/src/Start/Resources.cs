using System.Drawing;

namespace CloudClient.Properties
{
    /// <summary>
    /// Blank placeholder images for the program's image resources, which are not in the tree: the
    /// toolbar's at 32 pixels, the menus' and buttons' at 16. Only the members the code calls.
    /// </summary>
    internal static partial class Resources
    {
        static Bitmap Blank(int size)
        {
            return new Bitmap(size, size);
        }

        internal static Bitmap Explore() { return Blank(32); }
        internal static Bitmap Accounts() { return Blank(32); }
        internal static Bitmap Options() { return Blank(32); }
        internal static Bitmap Search() { return Blank(32); }
        internal static Bitmap View() { return Blank(32); }
        internal static Bitmap Help() { return Blank(32); }
        internal static Bitmap Pro() { return Blank(32); }
        internal static Bitmap Synchronize() { return Blank(32); }
        internal static Bitmap Schedule() { return Blank(32); }
        internal static Bitmap About() { return Blank(16); }
        internal static Bitmap ArrowDown() { return Blank(16); }
        internal static Bitmap ArrowUp() { return Blank(16); }
        internal static Bitmap CommandLine() { return Blank(16); }
        internal static Bitmap CurrentFolders() { return Blank(16); }
        internal static Bitmap Facebook() { return Blank(16); }
        internal static Bitmap HelpWeb() { return Blank(16); }
        internal static Bitmap Licence() { return Blank(16); }
        internal static Bitmap LoadSync() { return Blank(16); }
        internal static Bitmap Logs() { return Blank(16); }
        internal static Bitmap NewWindow() { return Blank(16); }
        internal static Bitmap OnePanel() { return Blank(16); }
        internal static Bitmap Premium() { return Blank(16); }
        internal static Bitmap Suggestions() { return Blank(16); }
        internal static Bitmap Twitter() { return Blank(16); }
        internal static Bitmap TwoPanels() { return Blank(16); }
        internal static Bitmap Updates() { return Blank(16); }
        internal static Bitmap User() { return Blank(16); }
        internal static Bitmap WinLep() { return Blank(16); }
        internal static Bitmap GetAddAccountImage() { return Blank(32); }
        internal static Bitmap GetArrowDown() { return Blank(16); }
        internal static Bitmap GetArrowUp() { return Blank(16); }
        internal static Bitmap pro32x32 { get { return Blank(32); } }
        internal static Bitmap LinkOn { get { return Blank(16); } }
        internal static Bitmap LinkOff { get { return Blank(16); } }
        internal static Bitmap ArrowLeft { get { return Blank(16); } }
        internal static Bitmap ArrowRight { get { return Blank(16); } }
        internal static Bitmap Bookmarks { get { return Blank(16); } }
        internal static Bitmap Edit { get { return Blank(16); } }
    }
}
