using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CrossfireDesigner
{
    /// <summary>
    /// The Win32 keyboard state functions: the state of all keys, and the characters a key gives.
    /// </summary>
    internal static class KeyboardNativeMethods
    {
        /// <summary>
        /// The characters the key produces with the current keyboard state and layout, or null
        /// when it produces none (a dead key or a key without a character).
        /// </summary>
        internal static char[] TryGetCharFromKeyboardState(int virtualKeyCode, int scanCode, int fuState)
        {
            var keyboardState = KeyboardState.GetKeyboardStateBuffer();
            IntPtr layout = GetKeyboardLayout(GetWindowThreadProcessId(GetForegroundWindow(), out int processId));

            var buffer = new StringBuilder(64);
            int count = ToUnicodeEx(virtualKeyCode, scanCode, keyboardState, buffer, buffer.Capacity, fuState, layout);
            if (count <= 0)
            {
                return null;
            }

            return buffer.ToString(0, Math.Min(count, buffer.Length)).ToCharArray();
        }

        [DllImport("user32.dll")]
        internal static extern int GetKeyboardState(byte[] pbKeyState);

        [DllImport("user32.dll")]
        internal static extern int ToUnicodeEx(int wVirtKey, int wScanCode, byte[] lpKeyState, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, int wFlags, IntPtr dwhkl);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetKeyboardLayout(int dwLayout);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        internal static extern int GetWindowThreadProcessId(IntPtr handle, out int processId);
    }
}
