using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Threading.Tasks;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>Represents a get elements service that provides methods for performing get elements operation.</summary>
    public interface IGetElementsService
    {
        /// <summary>Occurs when there is an error.</summary>
        event EventHandler<GetElementsErrorEventArgs> OnError;
        /// <summary>Occurs when the get element taks is cancelled.</summary>
        event EventHandler<GetElementsCanceledEventArgs> Canceled;

        /// <summary>Gets the elements for the report data fetched from server.</summary>
        /// <param name="workbookIdentity">The workbook identity.</param>
        Task<ReportElementResult> GetElements(Identity workbookIdentity, DataSession dataSession);

        /// <summary>Gets the elements for the report data fetched from server with option to select whether all dimensions, labels or hierarchies should be computed.</summary>
        /// <param name="workbookIdentity">The workbook identity.</param>
        Task<ReportElementResult> GetElements(Identity workbookIdentity, DataSession dataSession, GetElementsOption getElementsOption);

        /// <summary>Determines whether the specified workbook identity is getting the elements.</summary>
        /// <param name="workbookIdentity">The workbook identity.</param>
        bool IsGettingElements(Identity workbookIdentity);
    }
}
