using System;
using System.Runtime.InteropServices;

namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// Windows helpers of the login providers.
    /// </summary>
    internal static class WindowsUtility
    {
        private const int InternetOptionEndBrowserSession = 42;

        [DllImport("wininet.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        /// <summary>
        /// Ends the browser sessions of this process, so that the next login page asks for the
        /// user again instead of using the session cookies of the last login.
        /// </summary>
        public static void EndBrowserSessions()
        {
            try
            {
                InternetSetOption(IntPtr.Zero, InternetOptionEndBrowserSession, IntPtr.Zero, 0);
            }
            catch (DllNotFoundException)
            {
                // No WinINet (not Windows): no browser session is kept by it.
            }
        }
    }
}
