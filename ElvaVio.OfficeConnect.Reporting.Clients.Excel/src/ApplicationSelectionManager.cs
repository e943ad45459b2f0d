using System;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Defines management of a single application-level selection, which
    /// is shared across multiple workbooks.
    /// </summary>
    public class ApplicationSelectionManager : ISelectionManager
    {
        /// <summary>
        /// The application whose selection is being managed.
        /// </summary>
        private readonly _Application application;

        /// <summary>
        /// A stored selection that was remembered for an alternate workbook.
        /// </summary>
        private Range selection;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ApplicationSelectionManager"/> class.
        /// </summary>
        /// <param name="application">The application in which to manage the
        /// shared selection.</param>
        public ApplicationSelectionManager(_Application application)
        {
            // The application is required because storing a selection reads its active window.
            this.application = application ??
                throw new ArgumentNullException(nameof(application));
        }

        /// <summary>
        /// Clears any stored selection.
        /// </summary>
        public void ClearSelection()
        {
            selection = null;
        }

        /// <summary>
        /// Restores the stored selection for an alternate workbook.
        /// </summary>
        public void RestoreLocationSelection()
        {
            // With nothing stored, restoring is a no-op and leaves the current selection
            // unchanged.
            if (selection != null)
            {
                // Selecting the stored range returns the user to the cells that were selected when
                // the selection was stored, even if another workbook has since been activated.
                selection.Select();
            }
        }

        /// <summary>
        /// Stores the current workbook's selection for use when another
        /// workbook is active.
        /// </summary>
        public void StoreLocationSelection()
        {
            // Only one selection is kept for the whole application, so storing again replaces the
            // earlier one. This reads the active window, so a window must be open when it is
            // called.
            selection = application.ActiveWindow.RangeSelection;
        }
    }
}
