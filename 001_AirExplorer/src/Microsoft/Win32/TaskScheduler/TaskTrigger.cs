/*
 * Public enums for trigger kinds and for a bit set of weeks within a month.
 */
using Microsoft.Win32.TaskScheduler.V1Interop;
using Microsoft.Win32.TaskScheduler.V2Interop;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Microsoft.Win32.TaskScheduler
{
	public enum TaskTriggerType
    {
        Event = 0,
        Time,
        Daily,
        Weekly,
        Monthly,
        MonthlyDOW,
        Idle,
        Registration,
        Boot,
        Logon,
        /// <summary>
        /// 10 is skipped, so SessionStateChange is 11 and Custom is 12 rather than following
        /// Logon's 9.
        /// </summary>
        SessionStateChange = 11,
        Custom = 12
    }

    [Flags]
    public enum WhichWeek : short
    {
        FirstWeek = 0x0001,
        SecondWeek = 0x0002,
        ThirdWeek = 0x0004,
        FourthWeek = 0x0008,
        LastWeek = 0x0010,
        /// <summary>
        /// AllWeeks is 0x1F = 1 + 2 + 4 + 8 + 16, every other member ORed together.
        /// </summary>
        AllWeeks = 0x001F
    }
}
