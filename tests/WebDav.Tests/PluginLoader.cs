using System;
using System.IO;
using System.Reflection;
using CloudClient.Model;
using CloudClient.Plugins;

namespace WebDav.Tests
{
    /// <summary>Creates a provider the way the program's PluginManager does: from the DLLs one folder below Plugins.</summary>
    static class PluginLoader
    {
        public static ICloudProvider CreateProvider(string name)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
            foreach (string folder in Directory.GetDirectories(path, "*"))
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
            return null;
        }
    }
}
