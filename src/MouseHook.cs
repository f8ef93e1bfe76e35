/*
 * Installs a system-wide low-level mouse hook and turns each message it receives into a
 * ButtonStatus. The native callback hands the event to the context captured by SetHook with a
 * synchronous Send, so the callback waits for the handlers before passing the message on through
 * CallNextHookEx. SetHook has to be called on a thread that runs a message loop, and UnLoadHook
 * does nothing once the handle is cleared.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace CCWin.Win32
{
    public enum ButtonStatus
    {
        Move,
        LeftDown,
        LeftUp,
        RightDown,
        RightUp,
        MiddleDown,
        MiddleUp,
        Wheel,
        Other
    }

    public class MHookEventArgs : EventArgs
    {
        public MHookEventArgs(ButtonStatus button)
        {
            MButton = button;
        }

        public ButtonStatus MButton { get; private set; }
    }

    // A global low-level mouse hook. MHookEvent is raised for every mouse event, on the thread
    // that called SetHook.
    public class MouseHook
    {
        public delegate void MHookEventHandler(object sender, MHookEventArgs e);

        public event MHookEventHandler MHookEvent;

        private readonly NativeMethods.HookProc _proc;
        private IntPtr _hook;
        private SynchronizationContext _context;

        public MouseHook()
        {
            // Held in a field so the delegate outlives the hook.
            _proc = HookProc;
        }

        public void SetHook()
        {
            // Created here so it binds to the thread calling SetHook.
            _context = new WindowsFormsSynchronizationContext();
            // Thread id 0 with this module's instance handle makes the hook global.
            _hook = NativeMethods.SetWindowsHookEx(NativeMethods.WH_MOUSE_LL, _proc,
                Marshal.GetHINSTANCE(typeof(MouseHook).Module), 0);
        }

        public void UnLoadHook()
        {
            if (_hook == IntPtr.Zero) return;
            NativeMethods.UnhookWindowsHookEx(_hook);
            _hook = IntPtr.Zero;
        }

        private IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // Negative codes must go straight to the next hook without processing.
            if (nCode >= 0)
            {
                ButtonStatus button = GetStatus(wParam.ToInt32());
                _context.Send(delegate
                {
                    // The hook may have been removed while this call waited for the thread.
                    if (_hook != IntPtr.Zero && MHookEvent != null)
                        MHookEvent(this, new MHookEventArgs(button));
                }, null);
            }
            // The message is passed on whether or not a handler ran, so the hook never withholds
            // mouse input.
            return NativeMethods.CallNextHookEx(_hook, nCode, wParam, lParam);
        }

        private static ButtonStatus GetStatus(int message)
        {
            // Any code not listed becomes Other.
            switch (message)
            {
                case 0x200: return ButtonStatus.Move;
                case 0x201: return ButtonStatus.LeftDown;
                case 0x202: return ButtonStatus.LeftUp;
                case 0x204: return ButtonStatus.RightDown;
                case 0x205: return ButtonStatus.RightUp;
                case 0x207: return ButtonStatus.MiddleDown;
                case 0x208: return ButtonStatus.MiddleUp;
                case 0x20A: return ButtonStatus.Wheel;
                default: return ButtonStatus.Other;
            }
        }
    }
}
