/*
 * Declares the Win32 calls that install a keyboard hook procedure, remove it, pass each hook call
 * on to the next hook, and get the current thread's id.
 */
using System;
using System.Runtime.InteropServices;

namespace CrossfireDesigner
{
    /// <summary>
    /// The Win32 hook functions of the keyboard hook.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// SetLastError lets a failed install's error be read with Marshal.GetLastWin32Error; the
        /// delegate passed as lpfn must stay referenced while the hook is installed.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        internal static extern HookProcedureHandle SetWindowsHookEx(int idHook, HookProcedure lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        internal static extern int UnhookWindowsHookEx(IntPtr idHook);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr CallNextHookEx(IntPtr idHook, int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The native thread id that SetWindowsHookEx takes as dwThreadId to hook only this thread.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern int GetCurrentThreadId();
    }
}
