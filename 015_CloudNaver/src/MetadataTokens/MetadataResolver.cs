using System;
using System.Runtime.CompilerServices;

namespace MetadataTokens
{
	internal class MetadataResolver
	{
		/// <summary>
		/// Only the first module is used, so every token passed in must come from its metadata.
		/// </summary>
		internal static ModuleHandle CurrentModuleHandle = typeof(MetadataResolver).Assembly.GetModules()[0].ModuleHandle;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static RuntimeTypeHandle ResolveTypeHandle(int token)
		{
			// An out-of-range token throws rather than returning an empty handle.
			return MetadataResolver.CurrentModuleHandle.GetRuntimeTypeHandleFromMetadataToken(token);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static RuntimeFieldHandle ResolveFieldHandle(int token)
		{
			return MetadataResolver.CurrentModuleHandle.GetRuntimeFieldHandleFromMetadataToken(token);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public MetadataResolver()
		{
		}
	}
}
