/*
 * Inserts one row at base row 1 before a location is applied, but only when that location lies in
 * row 0 past column 0 and the sheet's report definition has a criteria part at row 2, column 0. In
 * every other case it leaves the worksheet unchanged.
 */
using System;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public static class ApplyActionHelper
    {
        public static void ConditionallyInsertRow(string bookName, Sheet sheet, Locations.ILocationInfo locationInfo, Clients.Interfaces.IWorksheetClient worksheetClient)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }
            if (worksheetClient == null)
            {
                throw new ArgumentNullException(nameof(worksheetClient));
            }
            if (locationInfo == null)
            {
                throw new ArgumentNullException(nameof(locationInfo));
            }

            // IsColumn is checked first, so the definition lookup is skipped for any location
            // outside row 0.
            if (IsColumn(locationInfo) && DoesCriteriaExistsOnStaticTextRow(bookName, sheet))
            {
                worksheetClient.InsertRows(baseRow: 1, count: 1);
            }
        }

        private static bool DoesCriteriaExistsOnStaticTextRow(string bookName, Sheet sheet)
        {
            ReportSheetDefinition definition = sheet.GetDefinition<ReportSheetDefinition>();

            ReportPart part = definition?.GetPart(LocationHelper.GetLocation(
                bookName,
                sheet.Id,
                row: 2,
                column: 0));

            // A sheet with no ReportSheetDefinition, or with no part at that cell, yields false,
            // so no row is inserted.
            return part?.HasCriteria ?? false;
        }

        private static bool IsColumn(Locations.ILocationInfo locationInfo)
        {
            var cellAddress = LocationHelper.GetCellAddress(locationInfo);
            // For example, row 0, column 3 qualifies, while row 0, column 0 and row 1, column 3 do
            // not.
            return cellAddress.Row == 0 && cellAddress.Column > 0;
        }
    }
}
