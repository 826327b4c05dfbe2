using CloudClient.Export;

namespace Folders
{
    /// <summary>
    /// The part's text resources. Its resource file did not come with the part: the texts are
    /// looked up by name in the program's language files.
    /// </summary>
    internal static class OneDriveResources
    {
        internal static string GetString(string name)
        {
            return Utils.GetGlobalizationString(name);
        }
    }
}
