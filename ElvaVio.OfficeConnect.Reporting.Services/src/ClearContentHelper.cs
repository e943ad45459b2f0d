/*
 * Clears report values from a workbook by building a presentation service, a location update
 * service and a ReportValueClearingService over the given document, and then running the clear.
 * The first overload clears the whole report with screen updates suspended, logs timing events
 * around the work and uses the configured query result replacement text. The other two overloads
 * clear only the given locations on one sheet and use an empty replacement text, and they neither
 * suspend screen updates nor log timing. The five-argument overload resolves the active worksheet
 * and forwards to the six-argument one.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common.Configuration;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public static class ClearContentHelper
    {
        public static void ClearContent(ISpreadsheetApplicationClient applicationClient,
            IWorkbookClient workbookClient,
            Document document,
            DocumentManager documentManager)
        {
            TimingEventSource.Log.EventStarted(EventType.ClearReport, string.Empty);

            if (applicationClient == null)
            {
                throw new ArgumentNullException(nameof(applicationClient));
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (documentManager == null)
            {
                throw new ArgumentNullException(nameof(documentManager));
            }

            // When the document has no report definition, nothing is cleared and the completion
            // event is not logged.
            var reportDefinition = document.GetDefinition<ReportDocumentDefinition>();
            if (reportDefinition == null)
            {
                return;
            }

            var presentationService =
                new ReportPresentationService(workbookClient, false, FeatureFlags.Instance.IsPresentationBatchingEnabled,
                    ConfigurationInfo.PresentationBatchCellCount);
            var updateLocationsService = new UpdateLocationsService(workbookClient.LocationManager, documentManager, document);
            var clearingService = new ReportValueClearingService(workbookClient.FullName, presentationService,
                updateLocationsService, new ReportCellProvider(), document,
                SettingsProxy.QueryResultReplacementText ?? string.Empty);

            // The whole clear runs inside ExecuteWithoutScreenUpdates, so every cell is written
            // while screen updates are off.
            applicationClient.ExecuteWithoutScreenUpdates(() => clearingService.Clear());

            TimingEventSource.Log.EventCompleted(EventType.ClearReport, string.Empty);
        }

        public static void ClearContent(ISpreadsheetApplicationClient applicationClient,
            IWorkbookClient workbookClient,
            Document document,
            IEnumerable<Location> locations,
            DocumentManager documentManager)
        {
            // Only workbookClient is checked here because it is needed to get the active
            // worksheet; the overload called below validates the remaining arguments.
            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            ClearContent(applicationClient, workbookClient, workbookClient.GetActiveWorksheetClient(), document, locations, documentManager);
        }

        public static void ClearContent(ISpreadsheetApplicationClient applicationClient,
            IWorkbookClient workbookClient,
            IWorksheetClient worksheetClient,
            Document document,
            IEnumerable<Location> locations,
            DocumentManager documentManager)
        {
            if (applicationClient == null)
            {
                throw new ArgumentNullException(nameof(applicationClient));
            }

            if (workbookClient == null)
            {
                throw new ArgumentNullException(nameof(workbookClient));
            }

            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            // A null or empty location list throws, whereas the whole-report overload takes no
            // locations at all.
            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locations));
            }

            if (documentManager == null)
            {
                throw new ArgumentNullException(nameof(documentManager));
            }

            var presentationService = new ReportPresentationService(workbookClient,
                false,
                FeatureFlags.Instance.IsPresentationBatchingEnabled,
                ConfigurationInfo.PresentationBatchCellCount);
            var updateLocationsService = new UpdateLocationsService(workbookClient.LocationManager, documentManager, document);
            var clearingService = new ReportValueClearingService(workbookClient.FullName,
                presentationService,
                updateLocationsService,
                new ReportCellProvider(),
                document,
                string.Empty);

            // Clears only the given locations on the document sheet whose id matches the worksheet
            // client's sheet id.
            clearingService.Clear(document.GetSheet(worksheetClient.GetSheetId()), locations);
        }
    }
}
