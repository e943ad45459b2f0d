using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Interface for finding and replacing reports in a workbook
    /// The dialog can be docked or undocked
    /// </summary>
    public interface IFindReplaceClient
    {
        /// <summary>
        /// Opens the dialog for the workbook in Find or Replace mode; the second overload presets
        /// the elements to find.
        /// </summary>
        void ShowDialog(Identity workbookIdentity, FindReplaceViewMode viewMode);
        void ShowDialog(Identity workbookIdentity, FindReplaceViewMode viewMode, IEnumerable<ReportElementIdentity> elementIdentitiesToFind);

        /// <summary>
        /// Close this dialog, regardless of it being docked or undocked
        /// </summary>
        void CloseAll();
    }
}
