using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Controller;
using System;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Represents a service that provides report result.
    /// </summary>
    public interface IReportResultService
    {
        /// <summary>
        /// Gets the report refresh result.
        /// </summary>
        /// <param name="reportScope">The report scope.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="progressReporter">The progress reporter.</param>
        /// <returns>The report result.</returns>
        Task<ReportRefreshResult> GetReportResult(ReportScope reportScope, System.Threading.CancellationToken cancellationToken, IProgress<ProgressStatus> progressReporter);

        /// <summary>
        /// Gets the report refresh result.
        /// </summary>
        /// <param name="reportScope">The report scope.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="progressReporter">The progress reporter.</param>
        /// <param name="locationCaches">The locationCaches.</param>
        /// <returns>The report result.</returns>
        Task<ReportRefreshResult> GetReportResult(
            ReportScope reportScope,
            System.Threading.CancellationToken cancellationToken,
            IProgress<ProgressStatus> progressReporter,
            LocationCacheCollection locationCaches);
    }
}
