using System;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// The constructor arguments required for the <see cref="EnableDisableGroupElementsService"/>.
    /// </summary>
    public class EnableDisableGroupElementsInput
    {
        /// <summary>
        /// Gets the Microsoft Office application.
        /// </summary>
        public ISpreadsheetApplicationClient SpreadsheetApplicationClient { get; }

        /// <summary>
        /// Gets the document associated with the selected element.
        /// </summary>
        public Document Document { get; }

        /// <summary>
        /// Gets the Microsoft Office Workbook.
        /// </summary>
        public IWorkbookClient WorkbookClient { get; }

        /// <summary>
        /// Gets the Data Session with the database.
        /// </summary>
        public DataSession DataSession { get; }

        /// <summary>
        /// Gets the service responsible for updating the locations on the grid when an element has been replaced, removed, etc...
        /// </summary>
        public IUpdateLocationsService UpdateLocationService { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnableDisableGroupElementsInput"/> class.
        /// </summary>
        /// <param name="applicationClient">The client for the Microsoft Office application.</param>
        /// <param name="document">The document associated with the selected element.</param>
        /// <param name="workbookClient">The client for the Microsoft Office workbook.</param>
        /// <param name="dataSession">The connector to the database.</param>
        /// <param name="updateLocationsService">The service responsible for updating the locations on the grid when an element has been replaced, removed, etc...</param>
        public EnableDisableGroupElementsInput(
            ISpreadsheetApplicationClient applicationClient,
            Document document,
            IWorkbookClient workbookClient,
            DataSession dataSession,
            IUpdateLocationsService updateLocationsService)
        {
            // Each dependency is checked eagerly so EnableDisableGroupElementsService can rely on
            // every property being non-null.
            this.SpreadsheetApplicationClient = applicationClient ?? throw new ArgumentNullException("applicationClient");

            // The document is fixed at construction and is not looked up again later, so it must
            // be the one that holds the selected element.
            this.Document = document ?? throw new ArgumentNullException("document");

            this.WorkbookClient = workbookClient ?? throw new ArgumentNullException("workbookClient");

            this.DataSession = dataSession ?? throw new ArgumentNullException("dataSession");

            // This is the only required argument whose parameter name differs from its property
            // name; the exception reports the parameter name.
            this.UpdateLocationService = updateLocationsService ?? throw new ArgumentNullException("updateLocationsService");
        }
    }
}
