// Written for the build only: the obfuscator's start-up hook that the folder, uploader and
// downloader constructors call. Its class is missing; it does nothing for any job.
namespace CIKHJOLDBCODKICGBGKNIHMABJDLMNHFAKKI
{
    internal static class FAIKHEOGDDINKEFFNIHMNECOFEHAKFHCENIP
    {
        internal static void KLCFGEHMHHFMLHCDGLLEMGFIHJKFFGALDNMO()
        {
        }
    }
}
