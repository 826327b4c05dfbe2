namespace Folders
{
    /// <summary>
    /// Fixed names the folders compare with: the name the service gives a drive's root item.
    /// </summary>
    internal static class Strings
    {
        internal const string idRoot = "root";
    }
}
