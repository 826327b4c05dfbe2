/*
 * Public value sets for session-state change kinds, task security-setting options and task states;
 * they carry no behavior.
 */
using Microsoft.Win32.TaskScheduler.V1Interop;
using Microsoft.Win32.TaskScheduler.V2Interop;
using System;
using System.Security.Principal;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Microsoft.Win32.TaskScheduler
{
    /// <summary>
    /// No member is 5 or 6, so either value cast from an int stays unnamed.
    /// </summary>
    public enum TaskSessionStateChangeType
    {
		ConsoleConnect = 1,
		ConsoleDisconnect = 2,
		RemoteConnect = 3,
		RemoteDisconnect = 4,
		SessionLock = 7,
		SessionUnlock = 8
	}

    [Flags]
    public enum TaskSetSecurityOptions
    {
        None = 0x00,
        DontAddPrincipalAce = 0x10
    }

    public enum TaskState
    {
        Unknown,
        Disabled,
        Queued,
        Ready,
        Running
    }
}
