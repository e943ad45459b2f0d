using System;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Windows;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Provides information about the hidden Excel window handle corresponding to the <see cref="IWorkbookClient.WindowHandle"/>.
    /// </summary>
    public class WorkbookClientWindowInfoProvider : IWindowInfoProvider
    {
        private readonly IWorkbookClient workbookClient;

        /// <summary>
        /// Gets the window handle for a hidden Excel window.
        /// </summary>
        public IntPtr WindowHandle => workbookClient.WindowHandle;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkbookClientWindowInfoProvider"/> class.
        /// </summary>
        /// <param name="workbookClient">The workbook client.</param>
        public WorkbookClientWindowInfoProvider(IWorkbookClient workbookClient)
        {
            // The handle is read from the client on every access rather than captured here, so
            // this provider always reflects the client's current window.
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
        }
    }
}
