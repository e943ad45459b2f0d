/*
 * Adds a ReportLabel to a set of cells on a reporting sheet as a ReversibleAction. The constructor
 * captures the active worksheet, and ExecuteInternal gets or creates the reporting document and
 * the sheet for it. It then turns each location info into a location on that sheet, writes the
 * label there, and raises one sheet-changed notification that lists every touched location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class AddOrUpdateLabelAction: ReversibleAction
    {
        private readonly IWorkbookClient workbookClient;
        private readonly DocumentManager documentManager;
        private readonly DateTime reportDate;
        private readonly int adapterId;
        private readonly IWorksheetClient worksheetClient;
        private readonly ReportLabel label;
        private readonly IEnumerable<Locations.ILocationInfo> locations;

        public AddOrUpdateLabelAction(DocumentManager documentManager, IWorkbookClient workbookClient, DateTime reportDate, int adapterId, ReportLabel label, IEnumerable<Locations.ILocationInfo> locations)
        {
            this.workbookClient = workbookClient ?? throw new ArgumentNullException("workbookClient");
            this.documentManager = documentManager ?? throw new ArgumentNullException("documentManager");
            this.reportDate = reportDate;
            // The worksheet is resolved when the action is built, not when it runs, so a later
            // change of the active sheet does not redirect the action.
            this.worksheetClient = workbookClient.GetActiveWorksheetClient();
            this.adapterId = adapterId;
            this.label = label;
            this.locations = locations ?? throw new ArgumentNullException("locations");
        }

        protected override ActionResult ExecuteInternal()
        {
            ActionResult result = new ActionResult(ActionEndState.None);
            string bookName = workbookClient.FullName;
            // The reporting document is keyed by workbook, report date and adapter id, and is
            // created on first use, so executing never fails for lack of an existing document.
            var doc = documentManager.GetOrCreateReportingDocument(workbookClient, reportDate, adapterId);
            var sheet = doc.GetOrCreateReportingSheet(worksheetClient, documentManager);
            ReportSheetDefinition definition = sheet.GetDefinition<ReportSheetDefinition>();
            List<Locations.Location> locations = new List<Locations.Location>();
            // Each incoming location info is rebased onto this workbook and the reporting sheet's
            // id and name. With create: true, the location manager makes the location if it does
            // not exist yet.
            foreach (var location in this.locations.Select(l => workbookClient.LocationManager.GetLocation(
                        LocationHelper.GetLocationInfo(bookName, new SheetInfo(sheet.Id, 0, sheet.Name),  l),
                        create: true)))
            {
                // One call covers both cases: an existing part at the location gets the label,
                // otherwise a new part is created.
                definition.UpdateOrCreatePart(location, label);
                locations.Add(location);
            }
            // Raised once after the loop with ChangeType Added, even when every part already
            // existed; with no input locations it still fires, carrying an empty list.
            documentManager.OnSheetChanged(this, new ReportDefinitionChangedEventArgs(sheet, doc, ReportDefinitionChangeType.Added, locations));

            result = new ActionResult(ActionEndState.Success);
            return result;
        }
    }
}
