using System;
using Microsoft.Office.Interop.Word;

namespace ElvaVio.Common.Office.Word
{
    public static partial class DocumentExtensions
    {
        /// <summary>
        /// Gets the handle of the document's top-level window (Word gives each document its own
        /// window).
        /// </summary>
        /// <param name="document">The word document.</param>
        /// <returns>The window handle.</returns>
        /// <exception cref="ArgumentNullException">If the word document is null.</exception>
        public static IntPtr GetWindowHandle(this _Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            return new IntPtr(document.ActiveWindow.Hwnd);
        }
    }
}
