/*
 * Upgrade step for version 12 documents that rebuilds each sheet's list of report parts so that
 * every part carries a cell-reference location. Update takes a snapshot of a sheet's non-null
 * parts, empties the sheet, then adds each part back after changing its location.
 * GetCellReferenceLocation makes the new location by reading the old location's cell address and
 * wrapping it with a location id. The ids restart at 1 on every sheet and follow the order of the
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Upgrade;
using ElvaVio.OfficeConnect.Reporting.ReportDefinitionManager;
using ElvaVio.OfficeConnect.Spreadsheet;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    [Export(typeof(ILegacyDocumentUpgradeTask))]
    internal class ConvertToCellReferenceLocationTask : ILegacyDocumentUpgradeTask
    {
        public int AppliesToVersion => 12;

        public int? AppliesToRevision => null;

        public IEnumerable<UpgradeResult> Update(IReportDocument document, DataSession dataSession)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            foreach (var sheet in document.Sheets)
            {
                // ToArray takes the snapshot before ClearParts runs, so clearing the sheet cannot
                // change what the loop below iterates. Null parts are dropped and never re-added.
                var reportParts = sheet.ReportParts.Where(r => r != null).ToArray();

                sheet.ClearParts();

                // The first part on a sheet gets id 1, the second gets 2, and so on.
                var locationId = 1;

                foreach (var reportPart in reportParts)
                {
                    reportPart.UpdateLocation(GetCellReferenceLocation(document.ContainerName, reportPart.Location, sheet,
                        locationId++));
                    sheet.AddPart(reportPart);
                }
            }

            return Enumerable.Empty<UpgradeResult>();
        }

        private static Location GetCellReferenceLocation(string bookName, Location location, IReportSheet sheet, int locationId)
        {
            // The sheet key, the book name and the old location's cell address are combined into
            // cell location info, which the id then wraps.
            var sheetInfo = new SheetInfo(sheet.Key);

            var cellAddress = LocationHelper.GetCellAddress(location);
            var cellInfo = LocationHelper.GetCellLocationInfo(bookName, sheetInfo, cellAddress);
            var cellReferenceInfo = new CellReferenceLocationInfo(locationId, cellInfo);

            return LocationHelper.CreateLocation(cellReferenceInfo, false);
        }
    }
}
