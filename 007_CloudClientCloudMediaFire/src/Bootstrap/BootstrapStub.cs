/*
 * Holds a static Warmup method and a constructor, both with empty bodies and marked NoInlining, so
 * each call stays a real call.
 */
using Metadata;
using System.Security.Cryptography;
using System.Web;
using System.Runtime.CompilerServices;

namespace Bootstrap
{
	internal class BootstrapStub
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Warmup()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public BootstrapStub()
		{
		}
	}
}
