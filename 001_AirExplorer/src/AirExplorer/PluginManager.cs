/*
 * Discovers cloud provider plugins in DLLs one folder level below a Plugins directory beside the
 * executable. The constructor builds a sorted name-to-description map from each type's plugin
 * attributes. CreateProvider rescans the same files and instantiates the first type whose name
 * attribute matches. Assemblies that fail to load or reflect are skipped silently.
 */
using CloudClient.Model;
using CloudClient.Plugins;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace AirExplorer
{
	internal class PluginManager
	{
		public PluginManager()
		{
			this.Plugins = new SortedDictionary<string, string>();
			string path = Path.Combine(Application.StartupPath, "Plugins");
			if (!Directory.Exists(path))
			{
				return;
			}
			// Only subdirectories are searched, so DLLs placed directly in Plugins are not
			// scanned.
			foreach (string text in Directory.GetDirectories(path, "*"))
			{
				foreach (string assemblyFile in Directory.GetFiles(text, "*.dll"))
				{
					try
					{
						Assembly assembly = Assembly.LoadFile(assemblyFile);
						foreach (Type type in assembly.GetTypes())
						{
							if (type.IsSubclassOf(typeof(ICloudProvider)))
							{
								string key = null;
								string value = null;
								object[] customAttributes = type.GetCustomAttributes(typeof(PluginNameAttribute), false);
								if (customAttributes != null && customAttributes.Length > 0)
								{
									key = customAttributes[0].ToString();
								}
								customAttributes = type.GetCustomAttributes(typeof(PluginDescriptionAttribute), false);
								if (customAttributes != null && customAttributes.Length > 0)
								{
									value = customAttributes[0].ToString();
								}
								// Types without a name attribute are ignored, and when two plugins
								// share a name the first one found wins; the description may stay
								// null.
								if (key != null && !this.Plugins.ContainsKey(key))
								{
									this.Plugins.Add(key, value);
								}
							}
						}
					}
					catch { }
				}
			}
		}

		public ICloudProvider CreateProvider(string name)
		{
			string path = Path.Combine(Application.StartupPath, "Plugins");
			if (!Directory.Exists(path))
			{
				return null;
			}
			foreach (string text in Directory.GetDirectories(path, "*"))
			{
				foreach (string assemblyFile in Directory.GetFiles(text, "*.dll"))
				{
					try
					{
						Assembly assembly = Assembly.LoadFile(assemblyFile);
						foreach (Type type in assembly.GetTypes())
						{
							if (type.IsSubclassOf(typeof(ICloudProvider)))
							{
								object[] customAttributes = type.GetCustomAttributes(typeof(PluginNameAttribute), false);
								if (customAttributes != null && customAttributes.Length > 0)
								{
									if (customAttributes[0].ToString() == name)
									{
										// Activator needs a public parameterless constructor; if
										// it throws, the catch moves on to the next file.
										return (ICloudProvider)Activator.CreateInstance(type);
									}
								}
							}
						}
					}
					catch { }
				}
			}
			return null;
		}

		public SortedDictionary<string, string> Plugins;
	}
}
