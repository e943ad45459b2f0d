/*
 * Declares the service side of instance data. It lists the DataInstances, fetches their element
 * results, calendar managers, values and cell-explore results, and reports login state. Events
 * signal when element retrieval starts and completes and when credentials change.
 * GetReportElementResult and GetElementsAsync have the same signatures as on IInstanceDataCache.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// This abstracts away the GetElements Service methods
    /// </summary>
    public interface IInstanceDataProvider
    {
        bool IsLoggedIn { get; }

    	CalendarManager GetCalendarManager(DataInstance dataInstance);

        ReportElementResult GetReportElementResult(DataInstance dataInstance);

    	/// <summary>
    	/// The option picks cache-only, refresh-if-needed or always-refresh retrieval.
    	/// </summary>
    	Task<ReportElementResult> GetElementsAsync(DataInstance dataInstance, GetElementsOption getElementsOption, CancellationToken cancellationToken);

        IEnumerable<DataInstance> GetInstances();

        CellExplorerResult GetCellExploreResult(IEnumerable<ReportElement> elements, DataInstance dataInstance);

        /// <summary>
        /// Unlike GetElementsAsync, this takes a DataAdapterOperationToken as well as the
        /// CancellationToken.
        /// </summary>
        ReportValueResult GetValues(DataInstance dataInstance, ReportValueRequest reportValueRequest, CancellationToken cancellationToken, DataAdapterOperationToken operationToken);

        bool IsGettingElements(DataInstance dataInstance);

        bool HasInstanceData(DataInstance dataInstance);

        bool ValidateCredential();

        event System.EventHandler<DataInstanceEventArgs> GetElementsStarted;

        event System.EventHandler<ElementResultCompletedEventArgs> ElementResultCompleted;

        event System.EventHandler<CredentialUpdatedEventArgs> CredentialsUpdated;
    }
}
