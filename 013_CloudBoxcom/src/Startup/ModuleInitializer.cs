/*
 * Offers an Initialize method whose body is empty, so calling it has no effect, next to a private
 * static flag.
 */
namespace CloudBoxcom.Startup{
    using System.Runtime.CompilerServices;   
    
    internal class ModuleInitializer
    {
        private static bool initialized;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ModuleInitializer()
        {
        }
    }
}
