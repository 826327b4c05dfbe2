/*
 * Turns raw metadata tokens into runtime type and field handles, resolving each token against one
 * module of the assembly that declares this class. Both resolve methods share one static module
 * handle, set during type initialization, so callers need no setup call first.
 */
namespace CloudBoxcom.Metadata
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;   

    internal class MetadataTokenResolver
    {
        // Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static RuntimeTypeHandle ResolveTypeHandle(int token)
        {
            return CurrentModule.GetRuntimeTypeHandleFromMetadataToken(token);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static RuntimeFieldHandle ResolveFieldHandle(int token)
        {
            return CurrentModule.GetRuntimeFieldHandleFromMetadataToken(token);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MetadataTokenResolver()
        {
        }

        /// <summary>
        /// Index 0 takes the first module that GetModules returns, and every token is resolved in
        /// that module's scope.
        /// </summary>
        internal static ModuleHandle CurrentModule = typeof(MetadataTokenResolver).Assembly.GetModules()[0].ModuleHandle;
    }

}
