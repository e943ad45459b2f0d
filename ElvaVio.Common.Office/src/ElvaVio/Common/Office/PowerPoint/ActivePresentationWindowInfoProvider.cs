using System;
using Microsoft.Office.Interop.PowerPoint;

namespace ElvaVio.Common.Office.PowerPoint
{
    /// <summary>
    /// <see cref="IWindowInfoProvider"/> implementation to obtain a PowerPoint application window.
    /// </summary>
    public class ActivePresentationWindowInfoProvider : OfficeConnect.Windows.IWindowInfoProvider
    {
        /// <summary>
        /// The handle is read on every access, so it follows the active window.
        /// </summary>
        private readonly Application application;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivePresentationWindowInfoProvider" /> class.
        /// </summary>
        /// <param name="application">The PowerPoint application.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="application"/></exception>
        public ActivePresentationWindowInfoProvider(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
        }

        /// <summary>
        /// Gets the window handle of the current presentation or the PowerPoint application instance.
        /// Current presentation is the PowerPoint app's active window. If there
        /// are no presentations, it returns the window handle of the PowerPoint application instance.
        /// </summary>
        /// <value>
        /// The window handle for the presentation or application.
        /// </value>
        public IntPtr WindowHandle
        {
            get
            {
                // ActiveWindow fails when no presentation is open, so the count is checked first.
                // Otherwise the application window is used.
                if (this.application.Presentations.Count > 0)
                {
                    // HWND is an int in this interop API and is converted to IntPtr.
                    return new IntPtr(this.application.ActiveWindow.HWND);
                }

                return new IntPtr(this.application.HWND);
            }
        }
    }
}
