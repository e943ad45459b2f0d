using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using System;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Service that manages data refreshing for reports.
    /// </summary>
    public interface IReportRefreshService
    {
        /// <summary>
        /// Refreshs the reports in the workbook.
        /// </summary>
        /// <param name="reportScope">The report scope.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="progressReporter">The progress reporter.</param>
        Task<ReportRefreshResult> Refresh(ReportScope reportScope, System.Threading.CancellationToken cancellationToken, IProgress<ProgressStatus> progressReporter);
    }
}
