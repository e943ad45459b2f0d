/*
 * Declares the advapi32 event log calls: RegisterEventSource opens a source and returns a handle,
 * ReportEvent writes one entry through that handle with an EventType value, and
 * DeregisterEventSource takes a raw handle to close the source.
 */
using System;
using System.Runtime.InteropServices;

namespace ElvaVio.Common
{
    /// <summary>
    /// The Win32 event log entry types passed to ReportEvent.
    /// </summary>
    internal enum EventType : ushort
    {
        /// <summary>
        /// The enum is ushort so each value marshals as ReportEvent's 16-bit type argument.
        /// </summary>
        Success = 0x0000,
        Error = 0x0001,
        Warning = 0x0002,
        Information = 0x0004,
        AuditSuccess = 0x0008,
        AuditFailure = 0x0010
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// SetLastError lets a caller read Marshal.GetLastWin32Error when the returned handle is
        /// invalid.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern SafeEventLogHandle RegisterEventSource(string uncServerName, string sourceName);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeregisterEventSource(IntPtr eventLogHandle);

        /// <summary>
        /// numStrings must equal the length of strings and dataSize the byte count of rawData.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ReportEvent(
            SafeEventLogHandle eventLogHandle,
            EventType type,
            ushort category,
            uint eventId,
            byte[] userSid,
            ushort numStrings,
            uint dataSize,
            string[] strings,
            byte[] rawData);
    }
}
