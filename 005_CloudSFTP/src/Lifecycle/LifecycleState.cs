/*
 * Four shared instances stand for lifecycle states and compare by integer value. TryStart and
 * TryStop move a caller-owned state field between them with atomic compare-and-swap, so only one
 * concurrent caller wins each transition.
 */
using System;
using System.Threading;

namespace Lifecycle
{
	internal class LifecycleState
	{
		/// <summary>
		/// Used for equality and as the hash code, with a distinct value from 1 to 4 per instance.
		/// </summary>
		private readonly int value;
		private readonly string name;

		public static readonly LifecycleState Pending = new LifecycleState(1, s2T.m2u.E6u(7972));
		public static readonly LifecycleState Running = new LifecycleState(2, s2T.m2u.E6u(7990));
		public static readonly LifecycleState Paused = new LifecycleState(3, s2T.m2u.E6u(8010));
		public static readonly LifecycleState Stopped = new LifecycleState(4, s2T.m2u.E6u(8028));

		/// <summary>
		/// Private, so only the four static instances exist and the reference comparisons inside
		/// CompareExchange line up with value equality.
		/// </summary>
		private LifecycleState(int value, string name)
		{
			this.value = value;
			this.name = name;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, null))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			LifecycleState other = obj as LifecycleState;
			if (other == null)
				return false;
			return other.value == value;
		}

		/// <summary>
		/// Null on the left equals only null; otherwise this defers to Equals.
		/// </summary>
		public static bool operator ==(LifecycleState left, LifecycleState right)
		{
			if (ReferenceEquals(left, null))
				return ReferenceEquals(right, null);
			return left.Equals(right);
		}

		public static bool operator !=(LifecycleState left, LifecycleState right)
		{
			return !(left == right);
		}

		public override int GetHashCode()
		{
			return value;
		}

		public override string ToString()
		{
			return name;
		}

		public static bool TryStart(ref LifecycleState state)
		{
			// Swaps only Paused to Running; a prior Stopped falls through to the second exchange.
			LifecycleState previous = Interlocked.CompareExchange(ref state, Running, Paused);
			if (previous == Running || previous == Pending)
			{
				return false;
			}
			// The exchange returns the prior value. Paused here means this call moved it out
			// of Paused.
			if (previous == Paused)
			{
				return true;
			}
			previous = Interlocked.CompareExchange(ref state, Running, Stopped);
			if (previous == Running || previous == Pending)
			{
				return false;
			}
			if (previous == Stopped)
			{
				return true;
			}
			throw new InvalidOperationException(string.Format(s2T.m2u.E6u(7862), previous, Running));
		}

		public static bool TryStop(ref LifecycleState state)
		{
			// Only Pending is swapped to Stopped. After that the field is re-read and must hold
			// Stopped, or an exception is thrown.
			LifecycleState previous = Interlocked.CompareExchange(ref state, Stopped, Pending);
			if (previous == Stopped || previous == Paused)
			{
				return false;
			}
			if (state == Stopped)
			{
				return true;
			}
			throw new InvalidOperationException(string.Format(s2T.m2u.E6u(7862), previous, Stopped));
		}
	}
}
