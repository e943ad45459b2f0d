using System.Diagnostics;

namespace Jalvono.MAX.Common.Utilities
{
    /// <summary>
    /// Writes messages to the trace listeners.
    /// </summary>
    public static class TraceUtility
    {
        /// <summary>
        /// Writes a warning; with arguments, <paramref name="message"/> is a format string.
        /// </summary>
        public static void WriteLineWarning(string message, params object[] args)
        {
            if (args == null || args.Length == 0)
                Trace.TraceWarning(message);
            else
                Trace.TraceWarning(message, args);
        }
    }
}
