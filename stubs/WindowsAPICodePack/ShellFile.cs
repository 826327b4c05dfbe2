// Stand-in for the Windows API Code Pack's shell part (Microsoft.WindowsAPICodePack.Shell), which
// no package registry serves. Only the members the program calls: ShellFile.FromFilePath(path)
// and its Thumbnail's Small/Medium/Large/ExtraLargeIcon. Without the Windows shell, a thumbnail is
// the file's associated icon (Icon.ExtractAssociatedIcon) at the asked size, or null when the
// file is missing or has none.
using System.Drawing;
using System.IO;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellFile
    {
        private ShellFile(string path)
        {
            Path = path;
            Thumbnail = new ShellThumbnail(path);
        }

        public string Path { get; private set; }

        public ShellThumbnail Thumbnail { get; private set; }

        public static ShellFile FromFilePath(string path)
        {
            return new ShellFile(path);
        }
    }

    public class ShellThumbnail
    {
        private readonly string path;

        internal ShellThumbnail(string path)
        {
            this.path = path;
        }

        public Icon SmallIcon { get { return IconOfSize(16); } }

        public Icon MediumIcon { get { return IconOfSize(32); } }

        public Icon LargeIcon { get { return IconOfSize(48); } }

        public Icon ExtraLargeIcon { get { return IconOfSize(256); } }

        private Icon IconOfSize(int size)
        {
            Icon icon = File.Exists(path) ? Icon.ExtractAssociatedIcon(path) : null;
            return icon == null ? null : new Icon(icon, size, size);
        }
    }
}
