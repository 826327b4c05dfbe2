/*
 * Resolves a host name or a literal address to its IP addresses through System.Net.Dns, blocking
 * until the lookup returns.
 */
using System.Net;
using System.Runtime.CompilerServices;

namespace Dns
{
	internal static class DnsResolver
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IPAddress[] ResolveHostAddresses(string hostNameOrAddress)
		{
			return System.Net.Dns.GetHostAddresses(hostNameOrAddress);
		}
	}
}
