namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System;
    using System.Windows;
    using System.Windows.Interop;

    /// <summary>
    /// Shows WPF windows modally over a native (Office or WinForms) owner window.
    /// </summary>
    public static class WindowExtensions
    {
        public static bool? ShowDialog(this Window window, IntPtr ownerHandle)
        {
            return window.ShowDialog(ownerHandle, false);
        }

        /// <summary>
        /// Sets the native owner and shows the window modally; with centerOnOwner the window opens
        /// in the middle of its owner.
        /// </summary>
        public static bool? ShowDialog(this Window window, IntPtr ownerHandle, bool centerOnOwner)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }

            new WindowInteropHelper(window).Owner = ownerHandle;
            if (centerOnOwner)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            return window.ShowDialog();
        }

        public static bool? ShowDialog(this Window window, System.Windows.Forms.IWin32Window owner, bool centerOnOwner)
        {
            return window.ShowDialog(owner?.Handle ?? IntPtr.Zero, centerOnOwner);
        }
    }
}
