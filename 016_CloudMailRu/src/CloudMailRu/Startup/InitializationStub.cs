/*
 * Offers a static Initialize method and a constructor, both with empty bodies, so calling either
 * does nothing.
 */
using System.Runtime.CompilerServices;
using System.Security;

namespace CloudMailRu.Startup
{
	internal class InitializationStub
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public InitializationStub()
		{
		}

		private static bool initialized;
	}
}
