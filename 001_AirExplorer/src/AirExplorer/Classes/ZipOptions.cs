/*
 * Holds the password and compression level for building a zip archive, and converts the level to
 * and from the digit text "1", "2" or "3". The constructor starts with an empty password and the
 * Normal level.
 */
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace AirExplorer.Classes
{
    class ZipOptions
    {
        private string m_Password;
        private CompressionLevels m_CompressionLevel;
        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }
        /// <summary>
        /// Each member's value is cast straight to the zip writer's level, so changing a value
        /// changes the compression applied.
        /// </summary>
        public enum CompressionLevels
        {
            None = Deflater.NO_COMPRESSION,
            BestSpeed = 1,
            Normal = Deflater.DEFAULT_COMPRESSION,
            BestCompression = Deflater.BEST_COMPRESSION,
        }
        public CompressionLevels GetCompressionLevel()
        { return m_CompressionLevel; }
        public void SetCompressionLevel(CompressionLevels reference)
        { m_CompressionLevel = reference; }
        /// <summary>
        /// Any text other than "1", "2" or "3", including null or empty, falls back to Normal. None
        /// is never produced here.
        /// </summary>
        internal static CompressionLevels ParseCompressionLevel(string res)
        {
            switch (res)
            {
                case "1":
                    return ZipOptions.CompressionLevels.BestSpeed;
                case "2":
                    return ZipOptions.CompressionLevels.Normal;
                case "3":
                    return ZipOptions.CompressionLevels.BestCompression;
            }
            return ZipOptions.CompressionLevels.Normal;
        }
        /// <summary>
        /// Inverse of ParseCompressionLevel, so every level round-trips through its stored text.
        /// </summary>
        internal static string FormatCompressionLevel(ZipOptions.CompressionLevels setup)
        {
            switch (setup)
            {
                case ZipOptions.CompressionLevels.BestCompression:
                    return "3";
                case ZipOptions.CompressionLevels.BestSpeed:
                    return "1";
                case ZipOptions.CompressionLevels.Normal:
                    return "2";
            }
            return "2";
        }
        public ZipOptions()
        {
            // An empty password means the archive is written without encryption.
            this.Password = "";
            this.SetCompressionLevel(CompressionLevels.Normal);
        }
    }
}
