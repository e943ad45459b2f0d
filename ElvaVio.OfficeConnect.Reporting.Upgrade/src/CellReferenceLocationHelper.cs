using System;

using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Upgrade
{
    /// <summary>
    /// Provides methods to assist in upgrading the old approach of using LocationInfo to the new approach of using CellReferenceLocationInfo.
    /// </summary>
    public static class CellReferenceLocationHelper
    {
        /// <summary>
        /// This method takes an existing cell address and returns a new CellReferenceLocationInfo object.
        /// </summary>
        /// <param name="locationInfo">A ILocationInfo object that contains cell address you want to convert.</param>
        /// <param name="sheetKey">Sheet that the locationInfo sits on.</param>
        /// <param name="bookName">Workbook name that the sheetKey sits on.</param>
        /// <returns>A CellReferenceLocationInfo object that contains the original cell address information.</returns>
        public static CellReferenceLocationInfo GetCellReferenceLocationInfo(ILocationInfo locationInfo, 
            Guid sheetKey,
            string bookName)
        {
            // The book name is part of the target location, so an empty name is rejected before
            // any location is built rather than producing a reference with no workbook.
            if(String.IsNullOrEmpty(bookName))
                throw new ArgumentException("Value can't be null or empty.", "bookName");

            // Only the cell address is taken from the old location; the sheet and book are rebuilt
            // from the given key and name, so the new reference points at that sheet even if the
            // old info named it differently.
            CellLocationInfo location = LocationHelper.GetTargetLocationInfo(
                bookName,
                new SheetInfo(sheetKey),
                LocationHelper.GetCellAddress(locationInfo));

            return new CellReferenceLocationInfo(location);
        }

    }
}
