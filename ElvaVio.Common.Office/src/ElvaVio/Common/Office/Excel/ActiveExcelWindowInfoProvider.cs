using System;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.Common.Office.Excel
{
    /// <summary>
    /// <see cref="IWindowInfoProvider"/> implementation to obtain a Excel application window.
    /// </summary>
    public class ActiveExcelWindowInfoProvider : OfficeConnect.Windows.IWindowInfoProvider
    {
        /// <summary>
        /// The handle is read on every access, so it follows the active workbook.
        /// </summary>
        private readonly _Application application;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveExcelWindowInfoProvider" /> class.
        /// </summary>
        /// <param name="application">The Excel application.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="application"/></exception>
        public ActiveExcelWindowInfoProvider(_Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
        }

        /// <summary>
        /// Gets the window handle of the current workbook or the Excel application instance.
        /// Current workbook is the window associated with the Excel app's active workbook. If there
        /// the property returns null, or if there are no workbooks, it returns
        /// the window handle of the Excel application instance.
        /// </summary>
        /// <value>
        /// The window handle for the workbook or application.
        /// </value>
        public IntPtr WindowHandle
        {
            get
            {
                // ActiveWorkbook is null when no workbook is open, and the null-conditional then
                // falls back to the application's Hwnd. Either int is converted to IntPtr.
                var currentWindowHandle = this.application.ActiveWorkbook?.GetWindowHandle() ?? this.application.Hwnd;
                return new IntPtr(currentWindowHandle);
            }
        }
    }
}
