using System;
using Microsoft.Office.Interop.Word;
using Application = Microsoft.Office.Interop.Word.Application;

namespace ElvaVio.Common.Office.Word
{
    public static partial class ApplicationExtensions
    {
        /// <summary>
        /// Gets the handle of the Word application window: the active document's window, or, with
        /// no document open, the top-level Word window that carries the application's caption.
        /// </summary>
        /// <param name="application">The word application.</param>
        /// <returns>The window handle.</returns>
        public static IntPtr GetWindowHandle(this Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            if (application.Documents.Count > 0)
            {
                return new IntPtr(application.ActiveWindow.Hwnd);
            }

            return NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, WordAppClassName, application.Caption);
        }
    }
}
