/*
 * Turns report suppression on or off for the workbook, and runs callers' work with suppression
 * lifted for a while on chosen worksheets. Both public ExecuteWithoutSuppression overloads check
 * their arguments and pass to one private method. That method reads the current document and
 * toggles suppression only when the report definition says locations are hidden.
 */
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services {
    public class ReportSuppressionServie : IReportSuppressionService {
        private readonly IWorkbookClient workbookClient;
        private readonly ISpreadsheetApplicationClient applicationClient;
        private readonly DocumentManager documentManager;

        public ReportSuppressionServie(DocumentManager documentManager, IWorkbookClient workbookClient, ISpreadsheetApplicationClient applicationClient) {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.workbookClient = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
        }

        public void SetSuppressedState(bool isSuppressActive) {
            TimingEventSource.Log.EventStarted(EventType.SetReportSuppression, string.Empty);
            // The toggle runs inside a block without screen updates, between timing start and
            // completion events of the same event type.
            applicationClient.ExecuteWithoutScreenUpdates(() => {
                new SetReportSuppressionAction(documentManager, workbookClient, isSuppressActive).Execute();
            });

            TimingEventSource.Log.EventCompleted(EventType.SetReportSuppression, string.Empty);
        }

        public void ExecuteWithoutSuppression(IWorksheetClient worksheetClient, Action action) {
            if (worksheetClient == null) {
                throw new ArgumentNullException(nameof(worksheetClient));
            }

            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }

            // Wraps the single sheet in an array so it goes through the multi-sheet path.
            ExecuteWithoutSuppression(new IWorksheetClient[] { worksheetClient }, action);
        }

        public void ExecuteWithoutSuppression(Action action) {
            if (action == null) {
                throw new ArgumentNullException(nameof(action));
            }

            // Uses every worksheet client the workbook exposes at the time of the call.
            ExecuteWithoutSuppression(workbookClient.WorksheetClients, action);
        }

        private void ExecuteWithoutSuppression(IEnumerable<IWorksheetClient> worksheetClients, Action action) {
            var document = documentManager.GetDocument(workbookClient.GetDocumentId());
            // With no document, no report definition, or hidden locations off, the action runs
            // once directly and suppression is left alone.
            if (document == null || document.GetDefinition<ReportDocumentDefinition>()?.AreLocationsHidden != true) {
                action();
                return;
            }

            // Suppresion action re-writes data on a sheet which is an expensive operation. We want to minimize potential
            // impact on performance by keeping suppression disabled for longers.
            SetReportSuppressionAction.Execute(document, worksheetClients, false);
            try {
                action();
            } finally {
                // The finally turns suppression back on even when the action throws. Turning it on
                // is correct here because this point is only reached when locations are hidden.
                SetReportSuppressionAction.Execute(document, worksheetClients, true);
            }
        }
    }
}
