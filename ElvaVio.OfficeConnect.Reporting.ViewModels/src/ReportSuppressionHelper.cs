using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Services;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// Handles the application of suppressions to the document and the spreadsheet state.
    /// </summary>
    internal class ReportSuppressionHelper
    {
        private readonly Document document;
        private readonly IWorkbookPresentationService workbookPresentationService;
        private readonly IWorkbookClient workbookClient;
        private readonly ISpreadsheetApplicationClient applicationClient;

        /// <summary>
        /// Creates a ReportSuppressionHelper for the given <see cref="document"/>. 
        /// </summary>
        /// <param name="document">The document against which to make changes.</param>
        /// <param name="workbookClient">The client for individual workbook method calls.</param>
        /// <param name="applicationClient">The client for method calls on the Spreadsheet Application.</param>
        public ReportSuppressionHelper(Document document, IWorkbookClient workbookClient, ISpreadsheetApplicationClient applicationClient)
        {
            this.document = document ?? throw new ArgumentNullException("document");
            this.workbookClient = workbookClient ?? throw new ArgumentNullException("workbookClient");
            this.applicationClient = applicationClient ?? throw new ArgumentNullException("applicationClient");

            // The presentation service shares the same workbook client, so showing, hiding and the
            // action all act on the same workbook.
            this.workbookPresentationService = new WorkbookPresentationService(this.workbookClient);
        }
        
        /// <summary>
        /// Applies a new set of suppressions to each sheet of the held document. These changes are not undoable.
        /// </summary>
        /// <param name="updatedSuppressedLocations">A new set of suppressions.</param>
        public void UpdateSuppressions(IEnumerable<(Guid sheetId, IEnumerable<ILocationInfo> suppressedLocations)> updatedSuppressedLocations)
        {
            // A missing report definition counts as suppression off, so locations are neither
            // shown nor hidden around the update. The new sets are still stored.
            var areLocationsHidden =
                document.GetDefinition<ReportDocumentDefinition>()?
                    .AreLocationsHidden ?? false;

            //  Usually, when the suppression action is executed, locations will be hidden or shown as necessary. In
            //  this case we expect the state of the action we are about to execute to be accurate (in that all hidden
            //  locations have been previously shown prior to their respective suppression having been reported) but, 
            //  in the case that suppressions are currently On, we need to ensure that no location is hidden anymore
            //  in the element we're about to change. We also then need to remember to hide those locations again once
            //  we've made the change (though, in only these circumstances, modifications in another sheet may result
            //  in a change in the visibility of location across this sheet).

            foreach ((Guid sheetId, var suppressedLocations) in updatedSuppressedLocations)
            {
                // Throws on the first unknown id. Sheets earlier in the sequence have already been
                // updated, and this method does not roll them back.
                var sheet = document.GetSheet(sheetId) 
                    ?? throw new ArgumentException("No sheet exists with the given id: " + sheetId);

                var worksheetClient = workbookClient.GetWorksheetClient(sheet.Id);
                // A sheet with no worksheet client keeps its old hidden set: the action is not
                // executed for it.
                if (worksheetClient != null)
                {
                    var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>()
                        ?? throw new ArgumentException("No report sheet definition found on sheet with id: " + sheetId);

                    // Shows the locations hidden so far before they are replaced. Otherwise rows
                    // or columns dropped from the new set would stay hidden, because nothing else
                    // would show them again.
                    if (areLocationsHidden
                        && sheetDefinition.HiddenLocations != null)
                    {
                        workbookPresentationService.ShowSheetLocations(worksheetClient, sheetDefinition.HiddenLocations);
                    }

                    var setHiddenLocationsAction = new SetHiddenLocationsAction(workbookClient, sheet, suppressedLocations);
                    setHiddenLocationsAction.Execute();

                    // sheetDefinition.HiddenLocations is read again after the action has run, so
                    // the hide pass uses whatever list the action left on the sheet. Hiding again
                    // restores the suppressed view, but only when suppression is on.
                    if (areLocationsHidden
                        && sheetDefinition.HiddenLocations != null)
                    {
                        workbookPresentationService.HideSheetLocations(worksheetClient, sheetDefinition.HiddenLocations);
                    }
                }
            }
        }

        /// <summary>
        /// Makes any visibility changes required by activating or deactivating suppresssions as necessary. If Suppressions
        /// are unchanged, no action will be taken.
        /// </summary>
        /// <param name="isSuppressActive">Whether suppressions should be visibly active now.</param>
        public void SetSuppressedState(bool isSuppressActive)
        {
            var reportDefinition = document.GetDefinition<ReportDocumentDefinition>()
                ?? throw new InvalidOperationException("No report document definition was defined in the held document.");

            // The flag is stored before any sheet is touched. If a sheet call throws, the
            // definition still reports the requested state even where the workbook only partly
            // matches it.
            reportDefinition.AreLocationsHidden = isSuppressActive;

            try
            {
                TimingEventSource.Log.EventStarted(EventType.OC3090ChangingWorkbookSuppressionState, String.Empty);

                // All sheets are hidden or shown inside one call with screen updates paused, so
                // the user sees a single redraw instead of one per sheet.
                applicationClient.ExecuteWithoutScreenUpdates(() =>
                {
                    foreach (var sheet in document.Sheets)
                    {
                        var worksheetClient = workbookClient.GetWorksheetClient(sheet.Id);
                        // Sheets with no worksheet client are skipped, as are sheets with no
                        // report definition or no hidden list. Nothing is thrown for them, unlike
                        // in UpdateSuppressions.
                        if (worksheetClient != null)
                        {
                            var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
                            if (sheetDefinition != null
                                && sheetDefinition.HiddenLocations != null)
                            {
                                if (isSuppressActive)
                                {
                                    workbookPresentationService.HideSheetLocations(worksheetClient, sheetDefinition.HiddenLocations);
                                }
                                else
                                {
                                    workbookPresentationService.ShowSheetLocations(worksheetClient, sheetDefinition.HiddenLocations);
                                }
                            }
                        }
                    }
                });
            }
            finally 
            {
                TimingEventSource.Log.EventCompleted(EventType.OC3090ChangingWorkbookSuppressionState, String.Empty);
            }
        }
    }
}
