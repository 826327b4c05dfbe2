/*
 * Enum values for running and describing scheduled tasks: public run flags and run levels, an
 * internal choice between two engines, and raw flag, status and trigger codes in the V1Interop and
 * V2Interop namespaces.
 */
using Microsoft.Win32.TaskScheduler.V1Interop;
using Microsoft.Win32.TaskScheduler.V2Interop;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Microsoft.Win32.TaskScheduler
{
	/// <summary>
	/// Bits combine with OR; for example AsSelf | UseSessionId is 1 + 4 = 5, and NoFlags (0) sets
	/// none.
	/// </summary>
	[Flags]
	public enum TaskRunFlags
	{
		NoFlags = 0,
		AsSelf = 1,
		IgnoreConstraints = 2,
		UseSessionId = 4,
		UserSID = 8
	}
}

namespace Microsoft.Win32.TaskScheduler
{
	public enum TaskRunLevel
	{
		/// <summary>
		/// XmlSerializer writes and reads LeastPrivilege and HighestAvailable here instead of the
		/// member names.
		/// </summary>
		[XmlEnum("LeastPrivilege")]
		LUA,
		[XmlEnum("HighestAvailable")]
		Highest
	}

	internal enum TaskServiceEngine
	{
		WinV1,
		WinV2
	}
}

namespace Microsoft.Win32.TaskScheduler.V1Interop
{
	[Flags]
	internal enum TaskFlags
	{
		Interactive = 0x1,
		DeleteWhenDone = 0x2,
		Disabled = 0x4,
		StartOnlyIfIdle = 0x10,
		KillOnIdleEnd = 0x20,
		DontStartIfOnBatteries = 0x40,
		KillIfGoingOnBatteries = 0x80,
		RunOnlyIfDocked = 0x100,
		Hidden = 0x200,
		RunIfConnectedToInternet = 0x400,
		RestartOnIdleResume = 0x800,
		SystemRequired = 0x1000,
		RunOnlyIfLoggedOn = 0x2000
	}

	/// <summary>
	/// Values run from 0x41300 to 0x41308 but are declared out of numeric order; NeverRun is
	/// 0x41303 though it is listed after NotScheduled.
	/// </summary>
	internal enum TaskStatus
	{
		Ready = 0x41300,
		Running = 0x41301,
		NotScheduled = 0x41305,
		NeverRun = 0x41303,
		Disabled = 0x41302,
		NoMoreRuns = 0x41304,
		Terminated = 0x41306,
		NoTriggers = 0x41307,
		NoTriggerTime = 0x41308
	}

	[Flags]
	internal enum TaskTriggerFlags : uint
	{
		HasEndDate = 0x1,
		KillAtDurationEnd = 0x2,
		Disabled = 0x4
	}

	/// <summary>
	/// Numbered 0 to 7 with a different meaning per number than the public TaskTriggerType (here
	/// RunDaily is 1, there Time is 1), so converting between the two needs an explicit mapping,
	/// not a cast.
	/// </summary>
	internal enum TaskTriggerType
	{
		RunOnce,
		RunDaily,
		RunWeekly,
		RunMonthly,
		RunMonthlyDOW,
		OnIdle,
		OnSystemStart,
		OnLogon
	}
}

namespace Microsoft.Win32.TaskScheduler.V2Interop
{
	internal enum TaskEnumFlags
	{
		Hidden = 1
	}
}
