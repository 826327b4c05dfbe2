using System;
using System.IO;
using System.Reflection;
using CloudClient.Model;
using CloudClient.Plugins;

namespace Tests.Common
{
    /// <summary>
    /// Creates a provider as the program's PluginManager does: the DLLs one folder below Plugins
    /// (the test run's folder here), the ICloudProvider subclass whose PluginName matches.
    /// </summary>
    internal static class PluginLoader
    {
        public static ICloudProvider CreateProvider(string name)
        {
            string plugins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
            foreach (string folder in Directory.GetDirectories(plugins))
            {
                foreach (string file in Directory.GetFiles(folder, "*.dll"))
                {
                    Type[] types;
                    try { types = Assembly.LoadFile(file).GetTypes(); }
                    catch { continue; }
                    foreach (Type type in types)
                    {
                        if (!type.IsSubclassOf(typeof(ICloudProvider))) continue;
                        object[] names = type.GetCustomAttributes(typeof(PluginNameAttribute), false);
                        if (names.Length > 0 && names[0].ToString() == name)
                            return (ICloudProvider)Activator.CreateInstance(type);
                    }
                }
            }
            return null;
        }
    }
}
