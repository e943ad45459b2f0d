/*
 * Stores and looks up cell-reference location records for each workbook and sheet, optionally
 * narrowed by location category, and raises CellReferencesChanged for subscribers. A record can be
 * fetched by its cell address or by an integer key. Records can be added or deleted one at a time
 * or in batches, tested for presence, and cleared for a whole workbook through CleanUp.
 */
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using System;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Spreadsheet
{
    public interface ICellReferenceInfoDataSource
    {
        event EventHandler<CellReferencesChangedEventArgs> CellReferencesChanged;

        CellReferenceLocationInfoCollection GetLocationInfoCollection(string bookName, SheetInfo sheetInfo);

        CellReferenceLocationInfoCollection GetLocationInfoCollection(string bookName, SheetInfo sheetInfo, LocationCategory cellCategory);

        CellReferenceLocationInfo AddLocation(CellReferenceLocationInfo locationInfo);

        IEnumerable<CellReferenceLocationInfo> AddLocations(IEnumerable<CellReferenceLocationInfo> locationInfo);

        /// <summary>
        /// Generic batch add: it takes and returns creation-argument records typed by T, rather
        /// than finished location records.
        /// </summary>
        IEnumerable<CreateCellReferenceArguments<T>> AddLocations<T>(IEnumerable<CreateCellReferenceArguments<T>> locationInfo);

        void DeleteLocation(CellReferenceLocationInfo locationInfo);

        void DeleteLocations(IEnumerable<CellReferenceLocationInfo> locationInfo);

        CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, CellAddress cellAddress);

        CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, int key);

        CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, CellAddress cellAddress, LocationCategory cellCategory);

        CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, int key, LocationCategory cellCategory);

        bool ContainsLocation(CellReferenceLocationInfo locationInfo);

        void CleanUp(string bookName);
    }
}
