using System;
using System.Linq;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.ViewModels;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Label suppression of one workbook: the suppression locations of the report part at the
    /// selected location, edited through a <see cref="LabelSuppressionViewModel"/> that follows the
    /// sheet selection until the client is disposed. No window shows this view model: Show only
    /// creates it.
    /// </summary>
    internal sealed class SuppressionLocationsClient : ISuppressionLocationsClient, IDisposable
    {
        private LabelSuppressionViewModel viewModel;

        /// <summary>
        /// True when exactly one location is selected on a reporting sheet of a reporting
        /// document.
        /// </summary>
        public bool CanShow(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, DocumentManager documentManager)
        {
            if (workbookClient == null) throw new ArgumentNullException(nameof(workbookClient));
            if (worksheetClient == null) throw new ArgumentNullException(nameof(worksheetClient));
            if (documentManager == null) throw new ArgumentNullException(nameof(documentManager));

            return worksheetClient.IsReportingSheet
                && documentManager.GetDocument(workbookClient)?.GetDefinition<ReportDocumentDefinition>() != null
                && worksheetClient.WorksheetLocationProvider.GetSelectedLocations(2).Count() == 1;
        }

        public void Show(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, DocumentManager documentManager, DataSession dataSession)
        {
            if (dataSession == null) throw new ArgumentNullException(nameof(dataSession));
            if (!this.CanShow(workbookClient, worksheetClient, documentManager))
            {
                return;
            }

            var definition = documentManager.GetDocument(workbookClient).GetDefinition<ReportDocumentDefinition>();
            this.viewModel?.Cleanup();
            this.viewModel = new LabelSuppressionViewModel(workbookClient, worksheetClient, documentManager, definition.ReportDate,
                dataSession.DataInstance.DataAdapterId, worksheetClient.WorksheetLocationProvider.GetSelectedLocations(1).Single());
        }

        public void Dispose()
        {
            this.viewModel?.Cleanup();
            this.viewModel = null;
        }
    }
}
