/*
 * Holds a monthly schedule selection and converts between a one-based week index and the
 * single-bit week flag used by the Task Scheduler library.
 */
using System;

namespace Scheduling
{
    internal struct WeekOfMonthSelection
    {
        public Microsoft.Win32.TaskScheduler.WhichWeek GetWeek()
        {
            // Index 1 gives 1 << 0 = 1, and index 3 gives 1 << 2 = 4.
            return (Microsoft.Win32.TaskScheduler.WhichWeek)(short)(1 << (this.WeekIndex - 1));
        }

        public void SetWeek(Microsoft.Win32.TaskScheduler.WhichWeek value)
        {
            // Only one of the five single-bit flags is found, so a combination such as 3 yields -1
            // and is rejected.
            int num = Array.IndexOf<short>(new short[]
            {
                1,
                2,
                4,
                8,
                16
            }, (short)value);
            if (num < 0)
            {
                throw new Microsoft.Win32.TaskScheduler.NotV1SupportedException("Only a single week can be set with Task Scheduler 1.0.");	
            }
            this.WeekIndex = (ushort)(num + 1);
        }

        public ushort WeekIndex;

        public Microsoft.Win32.TaskScheduler.DaysOfTheWeek DaysOfWeek;

        public Microsoft.Win32.TaskScheduler.MonthsOfTheYear Months;
    }
}
