/*
 * Turns integer metadata tokens into runtime type and field handles. Both methods resolve the
 * token against one shared module handle, which is taken from this assembly and stored in a static
 * field.
 */
using System;
using System.Security.Cryptography;
using System.Reflection;
using System.Web;
using System.Runtime.CompilerServices;

namespace Metadata
{
	internal class MetadataHandles
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public MetadataHandles()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static RuntimeTypeHandle GetTypeHandle(int token)
		{
			return CurrentModuleHandle.GetRuntimeTypeHandleFromMetadataToken(token);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static RuntimeFieldHandle GetFieldHandle(int token)
		{
			return CurrentModuleHandle.GetRuntimeFieldHandleFromMetadataToken(token);
		}

		/// <summary>
		/// This is set once, by the static initializer, before either method first reads it; it
		/// uses the first module that GetModules returns.
		/// </summary>
		internal static ModuleHandle CurrentModuleHandle = typeof(MetadataHandles).Assembly.GetModules()[0].ModuleHandle;
	}
}
