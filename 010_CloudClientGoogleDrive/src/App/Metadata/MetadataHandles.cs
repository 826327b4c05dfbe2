/*
 * Turns metadata tokens into runtime type and field handles, resolving each one against the first
 * module of this assembly, whose handle is read once into a static field.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using App.Metadata;

namespace App.Metadata
{
	internal class MetadataHandles
	{
		internal static ModuleHandle AssemblyModule = typeof(MetadataHandles).Assembly.GetModules()[0].ModuleHandle;

		/// <summary>
		/// NoInlining keeps each lookup its own method call instead of letting it merge into
		/// callers.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static RuntimeTypeHandle GetTypeHandle(int token)
		{
			return AssemblyModule.GetRuntimeTypeHandleFromMetadataToken(token);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static RuntimeFieldHandle GetFieldHandle(int token)
		{
			return AssemblyModule.GetRuntimeFieldHandleFromMetadataToken(token);
		}
	}
}
