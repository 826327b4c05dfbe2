// The obfuscator's string table used by the forms and the resource class (AppFeatures.LookupHelper)
// is missing. This class holds only what the callers need to compile: it decodes nothing and holds no
// text, so every lookup gives null.
namespace AppFeatures
{
    internal static class LookupHelper
    {
        internal static string MMJ(int index) { return null; }
    }
}
