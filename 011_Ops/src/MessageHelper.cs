using System;
using System.Runtime.InteropServices;

namespace Ops
{
    /// <summary>The window messages the programs send each other, and bringing a window to the front (user32).</summary>
    public static class MessageHelper
    {
        public const uint HWND_BROADCAST = 0xFFFF;
        public static readonly IntPtr HWND_TOP = IntPtr.Zero;
        public const uint NOSIZE = 0x0001;
        public const uint NOMOVE = 0x0002;
        public const uint SHOWWINDOW = 0x0040;
        public const uint TOPMOST_FLAGS = NOMOVE | NOSIZE;

        public enum ShowWindowCommands
        {
            Restore = 9
        }

        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessageW", CharSet = CharSet.Unicode)]
        private static extern uint NativeRegisterWindowMessage(string name);

        [DllImport("user32.dll", EntryPoint = "SendNotifyMessageW")]
        private static extern bool NativeSendNotifyMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, ShowWindowCommands command);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// The system-wide message id for name. Where user32 is missing or lacks it (Mono on Linux) the id is
        /// worked out from the name in the same range (0xC000-0xFFFF), the same in every process.
        /// </summary>
        public static uint RegisterWindowMessage(string name)
        {
            try
            {
                return NativeRegisterWindowMessage(name);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                uint hash = 2166136261;
                foreach (char c in name)
                    hash = (hash ^ c) * 16777619;
                return 0xC000 + hash % 0x4000;
            }
        }

        public static bool SendNotifyMessage(uint hWnd, uint msg, int wParam, int lParam)
        {
            return NativeSendNotifyMessage(new IntPtr(hWnd), msg, new IntPtr(wParam), new IntPtr(lParam));
        }
    }
}
