/*
 * Defines an empty, non-inlined initialization method that does nothing when called.
 */
using System.Runtime.CompilerServices;
using App.Runtime;

namespace App.Runtime
{
	internal class InitializationHelper
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
		}
	}
}
