using System.Reflection;

namespace StringUtils
{
    /// <summary>
    /// The program's names and version as shown to the user, read from the assembly.
    /// </summary>
    internal static class SizeFormatter
    {
        public static string ProgramNameLong
        {
            get { return ((AssemblyTitleAttribute)typeof(SizeFormatter).Assembly.GetCustomAttribute(typeof(AssemblyTitleAttribute))).Title; }
        }

        public static string ProgramNameShort
        {
            get { return ((AssemblyProductAttribute)typeof(SizeFormatter).Assembly.GetCustomAttribute(typeof(AssemblyProductAttribute))).Product; }
        }

        public static string ProgramVersion
        {
            get { return typeof(SizeFormatter).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// A saved sync path read back with its provider (SyncModel/SyncEntry). No file says more than
        /// the name and the callers: the path is returned as it was saved.
        /// </summary>
        public static string Combine(string provider, string path)
        {
            return path;
        }
    }
}
