namespace Initialization
{
    /// <summary>
    /// The obfuscator's start-up hook that the segment downloader calls; it does nothing for any
    /// job, so it holds only what compiles.
    /// </summary>
    internal static class StartupHelper
    {
        public static void EnsureInitialized()
        {
        }
    }
}
