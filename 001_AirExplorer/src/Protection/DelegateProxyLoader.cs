/*
 * Fills the static fields of a type, found by metadata token, with delegates. Each delegate binds
 * a method resolved from that field's own token.
 */
using System;
using System.Reflection;

namespace Protection
{
	internal class DelegateProxyLoader
	{
		internal static System.Reflection.Module ManifestModule;
		
		internal static void LoadProxies(int typemdt)
		{
			Type type = ManifestModule.ResolveType(33554432 + typemdt);
			FieldInfo[] fields = type.GetFields();
			foreach (FieldInfo field in fields)
			{
				MethodInfo method = (MethodInfo)ManifestModule.ResolveMethod(field.MetadataToken + 100663296);
				field.SetValue(null, Delegate.CreateDelegate(type, method));
			}
		}
		
		/// <summary>
		/// This sets ManifestModule before LoadProxies can first run.
		/// </summary>
		static DelegateProxyLoader()
		{
			Bootstrap.ModuleInitializer.Initialize();
			ManifestModule = typeof(DelegateProxyLoader).Assembly.ManifestModule;
		}
		
		public DelegateProxyLoader()
		{
			Bootstrap.ModuleInitializer.Initialize();
		}
		
		internal delegate void ObjectCallback(object o);
	}
}
