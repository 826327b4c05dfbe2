using System;
using System.Diagnostics;
using System.Threading;

namespace Throttling
{
    /// <summary>
    /// Holds the bytes that pass through it to a limit per second; a limit of 0 lets everything
    /// pass. Bytes are counted in units of the given size.
    /// </summary>
    internal class RateLimiter
    {
        private long _limit;

        private readonly int _unit;

        private readonly Stopwatch _clock = Stopwatch.StartNew();

        private long _consumed;

        public RateLimiter(long limit, int unit)
        {
            _limit = limit;
            _unit = unit;
        }

        public void SetLimit(long limit)
        {
            lock (this)
            {
                _limit = limit;
                _consumed = 0;
                _clock.Restart();
            }
        }

        /// <summary>
        /// Waits until the bytes taken so far, these included, fit in the limit for the time passed.
        /// </summary>
        public void Consume(int bytes)
        {
            int wait;
            lock (this)
            {
                if (_limit <= 0)
                {
                    return;
                }
                // Time idle gives at most one second's worth of bytes ahead.
                _consumed = Math.Max(_consumed, _clock.ElapsedMilliseconds * _limit / 1000 - _limit);
                _consumed += (bytes + _unit - 1) / _unit * _unit;
                wait = (int)(_consumed * 1000 / _limit - _clock.ElapsedMilliseconds);
            }
            if (wait > 0)
            {
                Thread.Sleep(wait);
            }
        }
    }
}
