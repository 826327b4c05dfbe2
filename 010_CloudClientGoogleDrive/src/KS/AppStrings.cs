// The obfuscator's string table of this part (KS.AppStrings) is missing. This class holds only what
// the callers need to compile: it decodes nothing and holds no text, so every lookup gives null and
// every flag false. The jobs that need one of these strings stop there (see README).
namespace KS
{
    internal static class AppStrings
    {
        internal static string oCQ(int index) { return null; }
        internal static string GetString(int index) { return null; }
        internal static bool oWz(int index) { return false; }
        internal static bool CheckFlag(int index) { return false; }
    }
}
