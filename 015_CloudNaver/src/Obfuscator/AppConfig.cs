// The obfuscator's hidden-flag table. Its data is not in the files and nothing is decoded:
// this class holds only what compiles, and every flag gives the default (false).
namespace ge
{
    internal static class AppConfig
    {
        internal static bool HBi(int n) { return false; }
    }
}
