/*
 * Turns integer metadata tokens into runtime type or field handles. Both lookups go through one
 * static handle for the first module of the assembly that declares this class.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security;

namespace CloudMailRu.Metadata
{
	internal class MetadataTokenResolver
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static RuntimeTypeHandle ResolveTypeHandle(int token) { return MainModuleHandle.GetRuntimeTypeHandleFromMetadataToken(token); }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static RuntimeFieldHandle ResolveFieldHandle(int token) { return MainModuleHandle.GetRuntimeFieldHandleFromMetadataToken(token); }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public MetadataTokenResolver()
		{
		}

		/// <summary>
		/// The static initializer sets this before either resolver method first reads it, so
		/// callers need no setup call.
		/// </summary>
		internal static ModuleHandle MainModuleHandle = typeof(MetadataTokenResolver).Assembly.GetModules()[0].ModuleHandle;
	}
}
