/*
 * Builds a trace switch and a trace source once, from looked-up names. IsTraceEnabled asks that
 * switch whether an event level passes. WriteDebugMessage has an empty body and is marked
 * Conditional, so calls to it are dropped outside DEBUG builds.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Diagnostics
{
	internal static class TraceLog
	{
		private static readonly SourceSwitch Switch;

		private static readonly TraceSource Source;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static TraceLog()
		{
			Switch = new SourceSwitch(Dbu.StringLookup.GetString(25542));
			Source = new TraceSource(Dbu.StringLookup.GetString(25570));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsTraceEnabled(TraceEventType eventType)
		{
			return Switch.ShouldTrace(eventType);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("DEBUG")]
		public static void WriteDebugMessage(string message)
		{
		}
	}
}
