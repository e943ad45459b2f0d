using System;
using System.Windows.Forms;
using ElvaVio.OfficeConnect.Windows;
using Microsoft.Office.Interop.Word;
using Application = Microsoft.Office.Interop.Word.Application;

namespace ElvaVio.Common.Office.Word
{
    /// <summary>
    /// Extension methods for the word documents.
    /// </summary>
    public static partial class DocumentExtensions
    {
        /// <summary>
        /// Name of the Word document desktop child window.
        /// </summary>
        private const string WordDocumentDesktop = "_WwF";

        /// <summary>
        /// Name of the Word document window.
        /// </summary>
        private const string WordDocumentWindow = "_WwB";

        /// <summary>
        /// Name of the Word document surface.
        /// </summary>
        private const string WordDocumentSurface = "_WwG";

        /// <summary>
        /// Title of the Word document surface window.
        /// </summary>
        private const string WordDocumentSurfaceTitle = "Microsoft Word Document";

        /// <summary>
        /// Top level window index in the Microsoft Word.
        /// </summary>
        public const int TopLevelWindowIndex = 1;

        /// <summary>
        /// Gets the <see cref="IWin32Window"/> instance from a word document.
        /// </summary>
        /// <param name="document">The word document.</param>
        /// <returns><see cref="IWin32Window"/> instance for the document.</returns>
        public static IWin32Window GetWindow(this _Document document)
        {
            var windowHandle = document.GetWindowHandle();
            return new Win32Window(windowHandle);
        }

        /// <summary>
        /// Gets the upper window of the document.
        /// </summary>
        /// <param name="document">The word document.</param>
        /// <returns><see cref="IWin32Window"/> instance of the upper window.</returns>
        /// <exception cref="ArgumentNullException">If the word document is null.</exception>
        public static IWin32Window GetUpperWindow(this _Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            // The lookup walks the Win32 window tree by class name: first the application window,
            // then its _WwF child, then the _WwB child whose title equals the active window
            // caption.
            var applicationWindow = document.Application.GetWindow();
            var desktopHandle = NativeMethods.FindWindowEx(applicationWindow.Handle, IntPtr.Zero, WordDocumentDesktop, null);
            // The caption comes from the application's active window, not from this document. The
            // match is therefore the active document's window, whichever document was passed.
            var upperWindowHandle = NativeMethods.FindWindowEx(desktopHandle, IntPtr.Zero, WordDocumentWindow, document.Application.GetActiveWindowCaption());

            // When FindWindowEx finds nothing it returns IntPtr.Zero, so callers can receive a
            // window with a zero handle.
            return new Win32Window(upperWindowHandle);
        }
    }
}
