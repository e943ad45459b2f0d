using System;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Opens the dialogs that show and edit the report content of the selected cells: label
    /// definitions, label suppressions and selection properties (suppressions).
    /// </summary>
    public class ReportContentHelper : IReportContentHelper
    {
        private readonly ApplicationSession applicationSession;
        private readonly ISpreadsheetApplicationClient applicationClient;

        public ReportContentHelper(ApplicationSession applicationSession, ISpreadsheetApplicationClient applicationClient)
        {
            this.applicationSession = applicationSession ?? throw new ArgumentNullException(nameof(applicationSession));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
        }

        public void ShowLabelSuppressions()
        {
            var workbookClient = this.applicationClient.GetActiveWorkbookClient();
            // With no active workbook there is nothing to show.
            if (workbookClient == null)
            {
                return;
            }

            var worksheetClient = workbookClient.GetActiveWorksheetClient();
            var documentManager = this.applicationSession.DocumentManager;
            var suppressionLocationsClient = this.applicationClient.GetSuppressionLocationClient(workbookClient.Identity);
            // When CanShow refuses, the dialog is silently not shown.
            if (suppressionLocationsClient.CanShow(workbookClient, worksheetClient, documentManager))
            {
                suppressionLocationsClient.Show(workbookClient, worksheetClient, documentManager, this.applicationSession.GetDataSession(workbookClient.Identity));
            }
        }

        /// <summary>
        /// Shows the suppressions of the selected cells, rows or columns and writes the answer back
        /// to them.
        /// </summary>
        public void ShowSelectionProperties()
        {
            var workbookClient = this.applicationClient.GetActiveWorkbookClient();
            var worksheetClient = workbookClient?.GetActiveWorksheetClient();
            var dataSession = workbookClient != null ? this.applicationSession.GetDataSession(workbookClient.Identity) : null;
            // The provider may return null. ?.ToList keeps the null, and IsNullOrEmpty below
            // handles it.
            var locations = this.applicationClient.LocationProvider.GetSelectedLocations()?.ToList();
            if (worksheetClient == null || dataSession == null || locations.IsNullOrEmpty())
            {
                return;
            }

            var documentManager = this.applicationSession.DocumentManager;
            // The report date comes from the current time as validated by the calendar. The
            // document is created if the workbook has none.
            var document = documentManager.GetOrCreateReportingDocument(workbookClient, dataSession.CalendarManager.GetValidReportDate(DateTime.Now), dataSession.DataInstance.DataAdapterId);
            var documentDefinition = document.GetDefinition<ReportDocumentDefinition>();
            var sheet = document.GetSheet(worksheetClient.GetSheetId());
            // The dialog starts from the first selected location only. A missing sheet, definition
            // or part gives default suppressions.
            var current = sheet?.GetDefinition<ReportSheetDefinition>()?.GetPart(workbookClient.LocationManager.GetLocation(locations.First()))?.Suppressions
                ?? new PartSuppressions();

            var response = this.applicationClient.GetSelectionPropertiesClient().ShowDialog(
                current.SuppressRounding,
                current.SuppressNull,
                current.SuppressZero,
                locations.First().GetCellType());
            // A null response means the dialog was cancelled, and nothing is written.
            if (response == null)
            {
                return;
            }

            // Built fresh from the answer; the suppressions read into current are left unchanged.
            var suppressions = new PartSuppressions
            {
                SuppressRounding = response.SuppressRounding,
                SuppressNull = response.SuppressNull,
                SuppressZero = response.SuppressZero,
            };

            // The answer is applied to every selected location, not only the first one, using the
            // document's report date.
            new EditPartSuppressionsAction(
                workbookClient,
                worksheetClient,
                documentManager,
                dataSession.DataInstance.DataAdapterId,
                suppressions,
                locations,
                documentDefinition.ReportDate,
                workbookClient.LocationManager,
                false).Execute();
        }

        public void ShowLabelDefinitions()
        {
            var workbookClient = this.applicationClient.GetActiveWorkbookClient();
            var dataSession = workbookClient != null ? this.applicationSession.GetDataSession(workbookClient.Identity) : null;
            // Without a valid data session no dialog opens.
            if (dataSession == null || !dataSession.CheckSession())
            {
                return;
            }

            var documentManager = this.applicationSession.DocumentManager;
            var document = documentManager.GetOrCreateReportingDocument(workbookClient, dataSession.CalendarManager.GetValidReportDate(DateTime.Now), dataSession.DataInstance.DataAdapterId);
            var criteriaProvider = new CriteriaProvider(
                workbookClient.FullName,
                document.GetDefinition<ReportDocumentDefinition>(),
                workbookClient.LocationManager,
                dataSession.CalendarManager,
                new ReportContext(dataSession.DataInstance, new ReportElementResultProvider(dataSession), true),
                dataSession.DataInstance.DataAdapterId);

            this.applicationClient.GetLabelDefinitionsClient().ShowDialog(document, this.applicationSession, dataSession, criteriaProvider, string.Empty, this.applicationClient);
        }
    }
}
