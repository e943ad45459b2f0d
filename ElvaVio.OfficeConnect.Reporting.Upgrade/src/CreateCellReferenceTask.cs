/*
 * Upgrade step that converts each report part's old location into a new cell-reference location in
 * the workbook. Update walks every sheet in the document that has a report sheet definition with
 * parts. For each such sheet it builds one creation request per part through
 * CellReferenceLocationHelper and sends the whole batch to the workbook's location manager. It
 * then writes each created location back onto the part whose Id matches the result's correlation
 * id. InitializeLocationMap is called once, before any location is created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Clients;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    [Export(typeof(IDocumentContainerUpgradeTask))]
    internal class CreateCellReferenceTask : IDocumentContainerUpgradeTask
    {
        #region IDocumentContainerUpgradeTask Members

        /// <inheritdoc />
        public int AppliesToVersion => 1;

        /// <inheritdoc />
        public IEnumerable<UpgradeResult> Update(IWorkbookClient workbookClient, Document document)
        {
            if(workbookClient == null)
                throw new ArgumentNullException(nameof(workbookClient));
            if(document == null)
                throw new ArgumentNullException(nameof(document));

            string bookName = workbookClient.FullName;

            workbookClient.InitializeLocationMap();

            foreach(Sheet sheet in document.Sheets)
            {
                ReportSheetDefinition sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();

                IEnumerable<ReportPart> parts = sheetDefinition?.GetParts();
                if(parts.IsNullOrEmpty())
                    continue; //nothing to update, move on.

                IWorksheetClient worksheet = workbookClient.GetWorksheetClient(sheet.Name);

                // A worksheet not already flagged as a reporting sheet is given the document
                // sheet's Id.
                if(!worksheet.IsReportingSheet)
                    worksheet.SetSheetId(sheet.Id);

                parts = parts.ToArray(); //materialize collection to ensure consistent ordering when creating and updating new cell references.
                // Each request carries the part's Id as its correlation id, so results can be
                // keyed by CorrelationId and matched back to parts. ToDictionary throws if two
                // results share a correlation id.
                Dictionary<Guid, CreateLocationResult> locationMap = workbookClient.LocationManager.CreateLocations(parts.Select(r => new CreateLocationArguments(CellReferenceLocationHelper.GetCellReferenceLocationInfo(r.Location.LocationInfo, sheet.Id, bookName), r.Id))).ToDictionary(r => r.CorrelationId);

                foreach(ReportPart part in parts)
                {
                    CreateLocationResult result;
                    // A part with no matching result keeps its old location.
                    if(locationMap.TryGetValue(part.Id, out result))
                        part.UpdateLocation(result.Location);
                }
            }

            // No upgrade results are reported.
            return Enumerable.Empty<UpgradeResult>();
        }

        #endregion
    }
}
