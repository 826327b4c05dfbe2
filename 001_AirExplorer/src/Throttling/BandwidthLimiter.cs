/*
 * Process-wide throttle shared by every caller of GetInstance, created once in the static
 * constructor with the limit from AppSettings; Consume hands byte counts to the wrapped
 * RateLimiter.
 */
using System.Runtime.CompilerServices;
using AppConfiguration;

namespace Throttling
{
	internal class BandwidthLimiter
	{
		private long _limit;

		private static BandwidthLimiter _instance;

		private RateLimiter _rateLimiter;

		[SpecialName]
		public long GetLimit()
		{
			return _limit;
		}

		[SpecialName]
		public static BandwidthLimiter GetInstance()
		{
			return _instance;
		}

		private BandwidthLimiter()
		{
			long limit = AppSettings.GetInstance().GetBandwidthLimit();
			_rateLimiter = new RateLimiter(limit, 4096);
		}

		public void Consume(int bytes)
		{
			_rateLimiter.Consume(bytes);
		}

		/// <summary>
		/// Disabling passes zero to the RateLimiter; GetLimit reports only what this method last
		/// stored.
		/// </summary>
		public void SetLimit(bool enabled, int limit)
		{
			_limit = limit;
			if (!enabled)
			{
				_limit = 0L;
			}
			_rateLimiter.SetLimit(_limit);
		}

		static BandwidthLimiter()
		{
			_instance = new BandwidthLimiter();
		}
	}
}
