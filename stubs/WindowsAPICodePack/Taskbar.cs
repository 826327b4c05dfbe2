// Stand-in for the Windows API Code Pack's taskbar part (Microsoft.WindowsAPICodePack.Taskbar),
// which no package registry serves. Only the members the program calls. There is no Windows
// taskbar here, so IsPlatformSupported is false and the progress calls do nothing.
using System;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public enum TaskbarProgressBarState
    {
        NoProgress = 0,
        Indeterminate = 1,
        Normal = 2,
        Error = 4,
        Paused = 8
    }

    public class TaskbarManager
    {
        private static readonly TaskbarManager instance = new TaskbarManager();

        private TaskbarManager()
        {
        }

        public static TaskbarManager Instance
        {
            get { return instance; }
        }

        public static bool IsPlatformSupported
        {
            get { return false; }
        }

        public void SetProgressState(TaskbarProgressBarState state)
        {
        }

        public void SetProgressState(TaskbarProgressBarState state, IntPtr windowHandle)
        {
        }

        public void SetProgressValue(int currentValue, int maximumValue)
        {
        }

        public void SetProgressValue(int currentValue, int maximumValue, IntPtr windowHandle)
        {
        }
    }
}
