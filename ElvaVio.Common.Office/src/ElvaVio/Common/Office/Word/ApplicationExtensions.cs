using System.Windows.Forms;
using ElvaVio.OfficeConnect.Windows;
using Microsoft.Office.Interop.Word;
using Application = Microsoft.Office.Interop.Word.Application;

namespace ElvaVio.Common.Office.Word
{
    /// <summary>
    /// Extension methods for the word application.
    /// </summary>
    public static partial class ApplicationExtensions
    {
        /// <summary>
        /// Word application window class name.
        /// </summary>
        private const string WordAppClassName = "OpusApp";

        /// <summary>
        /// Gets the <see cref="IWin32Window"/> instance from a word application.
        /// </summary>
        /// <param name="application">The word application.</param>
        /// <returns><see cref="IWin32Window"/> instance for the application parent window.</returns>
        public static IWin32Window GetWindow(this Application application)
        {
            // The returned wrapper holds the handle as it was at this call and does not follow
            // later window changes.
            var windowHandle = application.GetWindowHandle();
            return new Win32Window(windowHandle);
        }

        /// <summary>
        /// Gets the name of the active window caption.
        /// </summary>
        /// <param name="application">The word application.</param>
        /// <returns>Name of the active window. It could be null if the window doesn't have a caption.</returns>
        internal static string GetActiveWindowCaption(this Application application)
        {
            // With no document open, ActiveWindow is not available, so an empty string is returned
            // instead of a caption.
            string activeWindowCaption = string.Empty;

            if (application.Documents.Count > 0)
            {
                activeWindowCaption = application.ActiveWindow.Caption;
            }

            return activeWindowCaption;
        }
    }
}
