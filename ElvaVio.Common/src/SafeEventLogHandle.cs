using Microsoft.Win32.SafeHandles;

namespace ElvaVio.Common
{
    /// <summary>
    /// A handle from RegisterEventSource, released with DeregisterEventSource.
    /// </summary>
    internal sealed class SafeEventLogHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// The interop marshaller creates returned handles through this private constructor; true
        /// makes the handle owned, so ReleaseHandle runs.
        /// </summary>
        private SafeEventLogHandle()
            : base(true)
        {
        }

        internal static SafeEventLogHandle RegisterEventSource(string sourceName)
        {
            return NativeMethods.RegisterEventSource(null, sourceName);
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.DeregisterEventSource(this.handle);
        }
    }
}
