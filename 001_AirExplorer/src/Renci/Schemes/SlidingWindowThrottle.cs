/*
 * Limits throughput by sleeping the calling thread. Each Throttle call records its byte count
 * under the current Environment.TickCount and drops entries older than one second. If the bytes
 * left in that window, divided by the span from the oldest entry to now, exceed the limit, it
 * sleeps long enough to bring the average down, capped by the burst size. SetLimit takes kilobytes
 * per second, and zero or a negative value disables throttling.
 */
using Renci.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Renci.Schemes
{
    internal class SlidingWindowThrottle
    {
        SortedDictionary<int, int> bytesPerTick;
        long bytesPerSecond; 
        long bytesInWindow;  
        int maxBurst;
        bool limitChanged;

        public SlidingWindowThrottle(long kilobytesPerSecond, int burst)
        {
            bytesPerTick = new SortedDictionary<int, int>();
            
            SetLimit(kilobytesPerSecond);
            maxBurst = burst;
        }

        public void SetLimit(long kilobytesPerSecond)
        {

            // Only a real change resets the window. The flag makes the next Throttle call clear
            // the per-tick history under its lock.
            if (bytesPerSecond != kilobytesPerSecond * 1024)
            {
                bytesPerSecond = kilobytesPerSecond * 1024;
                limitChanged = true;
                bytesInWindow = 0;
            }
        }

        public void Throttle(int bytes)
        {
            if (bytesPerSecond <= 0 || bytes <= 0) return;

            lock (this)
            {
                if (limitChanged)
                {
                    limitChanged = false;
                    bytesPerTick.Clear();
                }

                int curTimeTick = Environment.TickCount;
                bytesInWindow += bytes;
                int limitMinTimeTick = (int)(curTimeTick - 1000);
                List<int> removeList = new List<int>();
                // The dictionary is sorted by tick, so the loop stops at the first entry within
                // the last 1000 ms and subtracts each older entry from the window total.
                foreach (var item in bytesPerTick)
                {
                    int timeTick;
                    if ((timeTick = item.Key) >= limitMinTimeTick) break;
                    removeList.Add(timeTick);
                    this.bytesInWindow -= item.Value;
                }
                foreach (var item in removeList)
                {
                    bytesPerTick.Remove(item);
                }
                if (bytesPerTick.ContainsKey(curTimeTick))
                    bytesPerTick[(int)curTimeTick] = bytesPerTick[(int)curTimeTick] + bytes;
                else
                    bytesPerTick[(int)curTimeTick] = bytes;
                
                int toTimeTick = curTimeTick;
                int fromTimeTick = bytesPerTick.ElementAt(0).Key;

                var timeElapseMs = toTimeTick - fromTimeTick;

                // When all recorded bytes share the current tick the span is zero, and the call
                // returns without sleeping.
                if (timeElapseMs <= 0) return;
                if (bytesInWindow * 1000 / (long)timeElapseMs <= bytesPerSecond) return;
                // For example, at 100 KB/s (102400 B/s) with 204800 bytes over 1000 ms, the rate
                // exceeds the limit, and the needed sleep is 204800*1000/102400 − 1000 = 1000 ms.
                var needSleepTimeMs = (int)(bytesInWindow * 1000 / bytesPerSecond - timeElapseMs);

                // With a 4096-byte burst at 102400 B/s the cap is 4096*1000/102400 = 40 ms, so the
                // 1000 ms from the example is cut to 40; a cap of 0 leaves the sleep uncapped.
                int maxSleepTimeMs = (int)(maxBurst * 1000 / bytesPerSecond);

                if (needSleepTimeMs > maxSleepTimeMs && maxSleepTimeMs > 0)
                    needSleepTimeMs = maxSleepTimeMs;

                if (needSleepTimeMs < 1) return;

                try
                {
                    Thread.Sleep(needSleepTimeMs);
                }
                catch (ThreadAbortException)
                {
                    return;
                }
            }
        }
    }
}
