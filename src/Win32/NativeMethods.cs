/*
 * P/Invoke declarations for user32: the low-level mouse hook used by MouseHook, plus window and
 * cursor queries. Sequential layout keeps the struct fields in declared order, as the native POINT
 * and CURSORINFO expect.
 */
using System;
using System.Runtime.InteropServices;

using CCWin.Win32.Struct;

namespace CCWin.Win32
{
    public static class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct Point
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PCURSORINFO
        {
            /// <summary>
            /// GetCursorInfo needs this set to the structure's size in bytes before the call.
            /// </summary>
            public int cbSize;
            public int flags;
            public IntPtr hCursor;
            public Point ptScreenPos;
        }

        /// <summary>
        /// A delegate passed to SetWindowsHookEx must stay referenced while the hook is installed.
        /// </summary>
        public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Hook type for low-level mouse input.
        /// </summary>
        public const int WH_MOUSE_LL = 14;

        [DllImport("user32.dll")]
        public static extern IntPtr ChildWindowFromPointEx(IntPtr hWndParent, Point pt, uint uFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        public static extern bool ScreenToClient(IntPtr hWnd, ref Point lpPoint);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool GetCursorInfo(out PCURSORINFO pci);

        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
    }
}
