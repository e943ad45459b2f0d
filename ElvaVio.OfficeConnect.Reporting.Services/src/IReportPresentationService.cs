using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System.Threading;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>Represents a report presentation service that provides methods for updating ReportPart control.</summary>
    public interface IReportPresentationService
    {
        /// <summary>Updates the REPORTPART control to reflect the data of the specified REPORTPART model.</summary>
        void Update(SheetResult sheetRefreshResult);

        /// <summary>
        /// Updates the Control for reportPart based on the result of model process.
        /// </summary>
        /// <param name="sheetRefreshResult">The model result.</param>
        /// <param name="worksheetClient">The worksheet client.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        void Update(SheetResult sheetRefreshResult, IWorksheetClient worksheetClient, CancellationToken cancellationToken);
    }
}
