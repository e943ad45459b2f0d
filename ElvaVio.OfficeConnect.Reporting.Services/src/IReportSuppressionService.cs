using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Provides methods for using suppression on spreadsheet.
    /// </summary>
    public interface IReportSuppressionService
    {
        /// <summary>
        /// Sets the current suppression state.
        /// </summary>
        /// <param name="isSuppressActive">Whether to suppress or not, when concrete suppresion comes.</param>
        void SetSuppressedState(bool isSuppressActive);

        /// <summary>
        /// Executes the given delegate unsuppressed.
        /// </summary>
        /// <param name="worksheetClient">The worksheet client.</param>
        /// <param name="action">The action to execute.</param>
        void ExecuteWithoutSuppression(IWorksheetClient worksheetClient, Action action);

        /// <summary>
        /// Executes the given delegate unsuppressed.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        void ExecuteWithoutSuppression(Action action);
    }
}
