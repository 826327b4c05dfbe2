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
    }
}
