// Stand-in for Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager of the Windows API Code Pack
// (not served by any registry). The Windows taskbar groups a program's windows under an
// application id; where this stand-in runs there is no such taskbar, so the call changes nothing.
using System;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public class TaskbarManager
    {
        public static TaskbarManager Instance { get; } = new TaskbarManager();

        /// <summary>Groups the window under <paramref name="appId"/> on the taskbar.</summary>
        public void SetApplicationIdForSpecificWindow(IntPtr windowHandle, string appId)
        {
        }
    }
}
