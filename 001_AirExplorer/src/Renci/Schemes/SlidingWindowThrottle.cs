using Renci.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Renci.Schemes
{
    internal class SlidingWindowThrottle
    {
        SortedDictionary<int, int> templateAdvisor;
        long _SystemAdvisor; 
        long requestAdvisor;  
        int _ImporterAdvisor;
        bool m_ThreadAdvisor;

        public SlidingWindowThrottle(long vstart, int version_pred)
        {
            templateAdvisor = new SortedDictionary<int, int>();
            
            SetLimit(vstart);
            _ImporterAdvisor = version_pred;
        }

        public void SetLimit(long insert_INSTANCEAt)
        {

            if (_SystemAdvisor != insert_INSTANCEAt * 1024)
            {
                _SystemAdvisor = insert_INSTANCEAt * 1024;
                m_ThreadAdvisor = true;
                requestAdvisor = 0;
            }
        }

        public void Throttle(int indexOf_asset)
        {
            if (_SystemAdvisor <= 0 || indexOf_asset <= 0) return;

            lock (this)
            {
                if (m_ThreadAdvisor)
                {
                    m_ThreadAdvisor = false;
                    templateAdvisor.Clear();
                }

                int curTimeTick = Environment.TickCount;
                requestAdvisor += indexOf_asset;
                int limitMinTimeTick = (int)(curTimeTick - 1000);
                List<int> removeList = new List<int>();
                foreach (var item in templateAdvisor)
                {
                    int timeTick;
                    if ((timeTick = item.Key) >= limitMinTimeTick) break;
                    removeList.Add(timeTick);
                    this.requestAdvisor -= item.Value;
                }
                foreach (var item in removeList)
                {
                    templateAdvisor.Remove(item);
                }
                if (templateAdvisor.ContainsKey(curTimeTick))
                    templateAdvisor[(int)curTimeTick] = templateAdvisor[(int)curTimeTick] + indexOf_asset;
                else
                    templateAdvisor[(int)curTimeTick] = indexOf_asset;
                
                int toTimeTick = curTimeTick;
                int fromTimeTick = templateAdvisor.ElementAt(0).Key;

                var timeElapseMs = toTimeTick - fromTimeTick;

                if (timeElapseMs <= 0) return;
                if (requestAdvisor * 1000 / (long)timeElapseMs <= _SystemAdvisor) return;
                var needSleepTimeMs = (int)(requestAdvisor * 1000 / _SystemAdvisor - timeElapseMs);

                int maxSleepTimeMs = (int)(_ImporterAdvisor * 1000 / _SystemAdvisor);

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
