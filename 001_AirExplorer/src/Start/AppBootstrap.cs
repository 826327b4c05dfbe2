namespace AppBootstrap
{
    /// <summary>
    /// The obfuscator's start-up hook that XmlSettings calls; it does nothing for any job, so it
    /// holds only what compiles.
    /// </summary>
    internal static class Loader
    {
        public static void Initialize()
        {
        }
    }
}
