/*
 * Installs a WH_KEYBOARD hook on the calling thread, wraps the managed callback in a native hook
 * procedure and returns the native handle as a disposable result. The hook procedure passes
 * non-action codes straight on, hands action codes to the callback as CallbackData, and depending
 * on its answer either swallows the keystroke or forwards it to the next hook.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace CrossfireDesigner
{
    internal static class KeyboardHookHelper
    {
        private const int wh_Keyboard = 2;
        private static HookProcedure appHookProc;
        /// <summary>
        /// Each hook delegate is kept in this list so the garbage collector cannot collect it while
        /// native code still calls through it; the static field alone holds only the most recent
        /// one.
        /// </summary>
        private static readonly List<HookProcedure> installedHookProcs = new List<HookProcedure>();

        public static KeyboardHookResult HookKeyboardApi(Callback callback)
        {
            return KeyboardHook(
                KeyboardHookHelper.wh_Keyboard,
                callback);
        }

        private static KeyboardHookResult KeyboardHook(int hookId, Callback callback)
        {
            appHookProc = new HookProcedure((nCode, wParam, lParam) =>
                HookProcedure(
                    nCode,
                    wParam,
                    lParam,
                    callback));

            lock (installedHookProcs)
            {
                installedHookProcs.Add(appHookProc);
            }

            // A null module handle together with the current thread id limits the hook to messages
            // of this thread.
            var hHook = NativeMethods.SetWindowsHookEx(hookId, appHookProc, IntPtr.Zero, NativeMethods.GetCurrentThreadId());

            if (hHook.IsInvalid)
            {
                ThrowLastUnmanagedErrorAsException();
            }

            return new KeyboardHookResult(hHook);
        }

        private static IntPtr HookProcedure(int nCode, IntPtr wParam, IntPtr lParam, Callback callback)
        {
            // Only code 0, the action code, is handled here; every other code is forwarded
            // unchanged.
            var callNextHook = nCode != 0;

            if (callNextHook)
                return CallNextHook(nCode, wParam, lParam);

            var data = new CallbackData(wParam, lParam);

            var continueProcessing = callback(data);

            // A nonzero return stops the keystroke from reaching the rest of the chain and the
            // target window; a true answer from the callback forwards it instead.
            if (!continueProcessing)
                return new IntPtr(-1);
            else return CallNextHook(nCode, wParam, lParam);
        }

        private static IntPtr CallNextHook(int nCode, IntPtr wParam, IntPtr lParam)
        {
            return NativeMethods.CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
        }

        private static void ThrowLastUnmanagedErrorAsException()
        {
            // Read right after the failed install, before another call can overwrite the thread's
            // last error.
            var error = Marshal.GetLastWin32Error();
            throw new Win32Exception(error);
        }
    }
}
