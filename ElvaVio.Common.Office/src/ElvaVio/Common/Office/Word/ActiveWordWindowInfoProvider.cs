using System;
using Microsoft.Office.Interop.Word;

namespace ElvaVio.Common.Office.Word
{
    /// <summary>
    /// <see cref="IWindowInfoProvider"/> implementation to obtain a Word application window.
    /// </summary>
    public class ActiveWordWindowInfoProvider : OfficeConnect.Windows.IWindowInfoProvider
    {
        /// <summary>
        /// The handle is read from this instance on every access, so it follows whichever document
        /// is active at that moment.
        /// </summary>
        private readonly Application application;

        /// <summary>
        /// Gets the window handle of the current document or the Word application instance.
        /// </summary>
        /// <value>
        /// The window handle for the document or application.
        /// </value>
        public IntPtr WindowHandle
        {
            get
            {
                IntPtr currentWindowHandle;
                // ActiveDocument raises an error when no document is open, so the count is checked
                // first.
                if (this.application.Documents.Count > 0)
                {
                    currentWindowHandle = this.application.ActiveDocument.GetWindowHandle();
                }
                else
                {
                    // In the case of no document Word does not create
                    // any window to host document surface. In this case
                    // we need the Word application' window handle.
                    // The task pane control will be hosted inside the
                    // application's window itself.
                    currentWindowHandle = this.application.GetWindowHandle();
                }

                return currentWindowHandle;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveWordWindowInfoProvider" /> class.
        /// </summary>
        /// <param name="application">The Word application instance.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="application"/></exception>
        public ActiveWordWindowInfoProvider(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
        }
    }
}
