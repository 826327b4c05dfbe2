using System.Runtime.CompilerServices;

namespace Probes
{
	internal class Probe
	{
		/// <summary>
		/// NoInlining keeps calls to this empty method from being inlined away.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Ping()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Probe()
		{
		}

		private static bool enabled;
	}
}
