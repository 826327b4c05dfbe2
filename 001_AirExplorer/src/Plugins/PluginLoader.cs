/*
 * Finds cloud provider plugins in DLLs one folder below the Plugins directory beside the
 * executable. Both members rescan that tree and load every DLL they find. They keep types deriving
 * from ICloudProvider in assemblies whose public key token is non-null. The constructor records
 * the name and description attributes of those types, and CreateProviderByName instantiates the
 * first type whose name attribute matches, or returns null. Any exception while handling a DLL
 * skips the rest of that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CloudClient.Model;
using CloudClient.Plugins;

namespace Plugins
{
	internal class PluginLoader
	{
		/// <summary>
		/// Maps plugin name to description, sorted by name; the description is null when the
		/// attribute is missing.
		/// </summary>
		public SortedDictionary<string, string> PluginDescriptions;

		public PluginLoader()
		{
			PluginDescriptions = new SortedDictionary<string, string>();
			string path = Path.Combine(Application.StartupPath, "Plugins");
			if (!Directory.Exists(path))
			{
				return;
			}
			string[] directories = Directory.GetDirectories(path, "*");
			foreach (string text in directories)
			{
				string[] files = Directory.GetFiles(text, "*.dll");
				foreach (string text2 in files)
				{
					try
					{
						Assembly assembly = Assembly.LoadFile(text2);
						Type[] types = assembly.GetTypes();
						foreach (Type type in types)
						{
							if (!type.IsSubclassOf(typeof(ICloudProvider)))
							{
								continue;
							}
							string value = null;
							string value2 = null;
							object[] customAttributes = type.GetCustomAttributes(typeof(PluginNameAttribute), false);
							if (customAttributes != null && customAttributes.Length > 0)
							{
								value = customAttributes[0].ToString();
							}
							object[] customAttributes2 = type.GetCustomAttributes(typeof(PluginDescriptionAttribute), false);
							if (customAttributes2 != null && customAttributes2.Length > 0)
							{
								value2 = customAttributes2[0].ToString();
							}
							// The first type seen with a given name wins, and types without a name
							// attribute are left out.
							if (value != null && !PluginDescriptions.ContainsKey(value) && assembly.GetName().GetPublicKeyToken() != null)
							{
								PluginDescriptions.Add(value, value2);
							}
						}
					}
					catch
					{
					}
				}
			}
		}

		public ICloudProvider CreateProviderByName(string a)
		{
			string path = Path.Combine(Application.StartupPath, "Plugins");
			if (!Directory.Exists(path))
			{
				return null;
			}
			string[] directories = Directory.GetDirectories(path, "*");
			foreach (string text in directories)
			{
				string[] files = Directory.GetFiles(text, "*.dll");
				foreach (string text2 in files)
				{
					try
					{
						Assembly assembly = Assembly.LoadFile(text2);
						Type[] types = assembly.GetTypes();
						foreach (Type type in types)
						{
							if (!type.IsSubclassOf(typeof(ICloudProvider)) || !(assembly.GetName().GetPublicKeyToken() != null))
							{
								continue;
							}
							object[] customAttributes = type.GetCustomAttributes(typeof(PluginNameAttribute), false);
							if (customAttributes != null && customAttributes.Length > 0 && customAttributes[0].ToString() == a)
							{
								// Needs a public parameterless constructor; if creation throws,
								// the catch below moves on to the next DLL.
								object obj = Activator.CreateInstance(type);
								ICloudProvider result = (ICloudProvider)obj;
								return result;
							}
						}
					}
					catch
					{
					}
				}
			}
			return null;
		}
	}
}
