/*
 * Keeps per-sheet location data in a very hidden worksheet, one for each location category, which
 * is found or created by name in a named workbook. Rows 3 and 4 of that sheet form a map: each
 * column holds a sheet GUID above the first column of that sheet's six-column data block, and the
 * data blocks start at row 5. HiddenSheetInfo reads the map into a dictionary.
 * GetRegionStartColumn looks up a key, optionally appending a new map entry and block, then
 * offsets into the block by row, column or cell identity. CleanUpSheetData drops map entries and
 * clears blocks for keys no longer wanted, and the map reader is rebuilt from the sheet on every
 * call, so the worksheet is the only shared state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Common.Office.Excel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Spreadsheet;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class HiddenSheetHelper
    {
        /// <summary>
        /// Excel rejects worksheet names longer than 31 characters; the constructor enforces this
        /// only for the default name.
        /// </summary>
        private const int MaxSheetNameLegnth = 31;
        /// <summary>
        /// Map rows: row 3 holds a sheet key GUID, and row 4 below it holds the first column of
        /// that key's data block.
        /// </summary>
        private const int SheetKeyRow = 3;
        private const int SheetRegionStartColumnRow = 4;

        /// <summary>
        /// Offsets inside a six-column data block give row, column and cell data two columns each,
        /// so a block starting at column 7 puts row data at 7, column data at 9 and cell data at
        /// 11.
        /// </summary>
        private const int RowDataOffset = 0;
        private const int ColumnDataOffset = 2;
        private const int CellDataOffset = 4;

        /// <summary>
        /// Data blocks begin below the two map rows, and each spans SheetDataColumnCount columns
        /// down to the sheet's last row.
        /// </summary>
        private const int SheetDataStartRow = 5;
        private const int SheetDataColumnCount = 6;

        private readonly Excel.Application excelApplication;

        public string DefaultHiddenSheetName { get; }

        public HiddenSheetHelper(Excel.Application excelApplication, string defaultHiddenSheetName)
        {
            // The name must be 1 to 31 characters long; these checks run before the application
            // null check, so a bad name is reported first even when the application is null.
            if (string.IsNullOrEmpty(defaultHiddenSheetName))
            {
                throw new ArgumentException("The default hidden sheet name cannot be null or empty.");
            }

            if (defaultHiddenSheetName.Length > MaxSheetNameLegnth)
            {
                throw new ArgumentException("The default sheet name cannot exceed the max sheet name allowed by Excel: " + MaxSheetNameLegnth.ToString(CultureInfo.InvariantCulture));
            }

            this.excelApplication = excelApplication ?? throw new ArgumentNullException("excelApplication");
            this.DefaultHiddenSheetName = defaultHiddenSheetName;
        }

        public Worksheet GetHiddenSheet(string bookName, LocationCategory cellCategory)
        {
            return this.GetHiddenSheet(bookName, cellCategory, true);
        }

        /// <summary>
        /// Matches the name from GetHiddenSheetName case-insensitively in the current culture and
        /// returns null when the sheet is absent and create is false; throws when bookName is empty
        /// or the workbook cannot be found.
        /// </summary>
        public Worksheet GetHiddenSheet(string bookName, LocationCategory cellCategory, bool create)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            var sheetName = this.GetHiddenSheetName(cellCategory);
            var workbook = this.excelApplication.GetWorkbook(bookName);
            if (workbook == null)
            {
                throw new InvalidOperationException($"Workbook, {bookName} could not be found.");
            }

            var hiddenSheet = workbook.Worksheets.Cast<Worksheet>().FirstOrDefault(s => s.Name.Equals(sheetName, StringComparison.CurrentCultureIgnoreCase));
            if (hiddenSheet == null && create)
            {
                // The new sheet is added before the active sheet, since both position arguments
                // are missing, then renamed and made very hidden so it does not appear in Excel's
                // Unhide list.
                this.excelApplication.ExecuteWithoutScreenUpdates(() =>
                {
                    hiddenSheet = workbook.Worksheets.Add(Type.Missing, Type.Missing, 1);
                    hiddenSheet.Name = sheetName;
                    hiddenSheet.Visible = XlSheetVisibility.xlSheetVeryHidden;
                });
            }

            return hiddenSheet;
        }

        /// <summary>
        /// Nothing happens when the category has no hidden sheet.
        /// </summary>
        internal void DeleteHiddenSheet(Microsoft.Office.Interop.Excel.Workbook workbook, LocationCategory cellCategory)
        {
            if (workbook == null)
            {
                throw new ArgumentNullException(nameof(workbook));
            }

            var sheetName = this.GetHiddenSheetName(cellCategory);
            // Cast is lazy, so the search in the finally block enumerates the workbook's current
            // sheets again and shows whether the delete took effect.
            var sheets = workbook.Worksheets.Cast<Worksheet>();
            var hiddenSheet = sheets.FirstOrDefault(s => s.Name.Equals(sheetName, StringComparison.CurrentCultureIgnoreCase));

            if (hiddenSheet != null)
            {
                try
                {
                    // Alerts are turned off so Excel does not ask for confirmation before deleting
                    // the sheet.
                    this.excelApplication.DisplayAlerts = false;
                    hiddenSheet.Visible = XlSheetVisibility.xlSheetVisible;
                    hiddenSheet.Delete();
                }
                finally
                {
                    // If the sheet still exists, whether or not Delete threw, it is left hidden
                    // rather than very hidden and an error is logged; any exception still
                    // propagates. Alerts are then set to true, not to their earlier value.
                    hiddenSheet = sheets.FirstOrDefault(s => s.Name.Equals(sheetName, StringComparison.CurrentCultureIgnoreCase));
                    if (hiddenSheet != null)
                    {
                        hiddenSheet.Visible = XlSheetVisibility.xlSheetHidden;

                        Logger.WriteError("Error deleting hidden sheet");
                    }

                    this.excelApplication.DisplayAlerts = true;
                }
            }
        }

        /// <summary>
        /// The default category maps to the constructor's name; every other category uses its Id as
        /// the sheet name.
        /// </summary>
        public string GetHiddenSheetName(LocationCategory locationCategory)
        {
            return locationCategory == LocationInfo.DefaultLocationCategory ?
                this.DefaultHiddenSheetName :
                locationCategory.Id;
        }

        /// <summary>
        /// GetHiddenSheet is always called with creation on, so the hidden sheet is created even
        /// when create is false; here create only decides whether a missing data block is added.
        /// </summary>
        public int? GetRegionStartColumn(string bookName, Guid sheetKey, LocationInfoIdentity identity, bool create, LocationCategory category)
        {
            var hiddenWorksheet = this.GetHiddenSheet(bookName, category);
            return GetRegionStartColumn(sheetKey, hiddenWorksheet, identity, create);
        }

        public static int? GetRegionStartColumn(Guid sheetKey, Worksheet hiddenSheet, LocationInfoIdentity identity, bool create)
        {
            // Null is returned for an empty key, a missing sheet or an identity whose Identity
            // conversion is null.
            if (sheetKey == Guid.Empty || hiddenSheet == null || (Identity)identity == null)
            {
                return null;
            }

            var hiddenSheetInfo = HiddenSheetInfo.CreateHiddenSheetInfo(hiddenSheet);
            if (hiddenSheetInfo == null)
            {
                return null;
            }

            var regionStartColumn = hiddenSheetInfo.GetSheetRegionStartColumn(sheetKey);

            // Zero means the key is not in the map; with create, the block is appended and its
            // start column used, otherwise null. The block is added before the identity is checked
            // below.
            if (regionStartColumn == 0)
            {
                if (create)
                {
                    regionStartColumn = AddSheet(hiddenSheetInfo, hiddenSheet, sheetKey);
                }
                else
                {
                    return null;
                }
            }

            int dataOffset;
            // The identity picks the offset within the block, so a block starting at column 1
            // gives 1, 3 or 5; any other identity gives null.
            switch (identity)
            {
                case Identity rowLocationInfoIdentity when rowLocationInfoIdentity == LocationInfo.RowLocationInfoIdentity:
                    dataOffset = RowDataOffset;
                    break;

                case Identity columnLoationInfoIdentity when columnLoationInfoIdentity == LocationInfo.ColumnLocationInfoIdentity:
                    dataOffset = ColumnDataOffset;
                    break;

                case Identity cellLoationInfoIdentity when cellLoationInfoIdentity == LocationInfo.CellLocationInfoIdentity:
                    dataOffset = CellDataOffset;
                    break;

                default:
                    return null;
            }

            return regionStartColumn + dataOffset;
        }

        /// <summary>
        /// Removes map entries and data for every key on the sheet that is not in sheetToKeep; a
        /// null or empty keep list clears all cells instead.
        /// </summary>
        public static void CleanUpSheetData(Worksheet hiddenSheet, IEnumerable<Guid> sheetToKeep)
        {
            if (hiddenSheet == null)
            {
                throw new ArgumentNullException(nameof(hiddenSheet));
            }

            if (sheetToKeep.IsNullOrEmpty())
            {
                hiddenSheet.Cells.Clear();
                return;
            }

            var hiddenSheetInfo = HiddenSheetInfo.CreateHiddenSheetInfo(hiddenSheet);
            Excel.Range columnRegion = null;
            Excel.Range dataRegion = null;
            // Except yields each stale key once, and ToArray fixes the list before any cell
            // changes; the ranges are united so the removals happen in two calls after the loop.
            foreach (var sheetKeyToDelete in hiddenSheetInfo.SheetKeys.Except(sheetToKeep).ToArray())
            {
                var column = hiddenSheetInfo.GetRegionMapColumn(sheetKeyToDelete);
                if (column > 0)
                {
                    var columnRange = hiddenSheet.GetRange(SheetKeyRow, column, SheetRegionStartColumnRow, column);
                    columnRegion = columnRegion == null ? columnRange : hiddenSheet.Union(columnRegion, columnRange);
                }

                var regionStartColumn = hiddenSheetInfo.GetSheetRegionStartColumn(sheetKeyToDelete);
                if (regionStartColumn > 0)
                {
                    // A block at column 7 covers columns 7 to 12, from row 5 to the last worksheet
                    // row.
                    var dataRange = hiddenSheet.GetRange(SheetDataStartRow, regionStartColumn, hiddenSheet.Rows.Count, regionStartColumn + SheetDataColumnCount - 1);
                    dataRegion = dataRegion == null ? dataRange : hiddenSheet.Union(dataRegion, dataRange);
                }
            }

            // Map cells are deleted with a left shift so the remaining entries close up from
            // column 1, which NextAvailableSheetRegionStartColumn relies on; data blocks are only
            // cleared so other blocks keep their columns.
            columnRegion?.Delete(XlDeleteShiftDirection.xlShiftToLeft);
            dataRegion?.Clear();
        }

        /// <summary>
        /// Writes the GUID and the new block's first column into the next free map column, one past
        /// the number of known keys, and returns that block start. On an empty map, map column 1
        /// gets the key and 1, the block starts at column 1, and the next block would start at 7.
        /// </summary>
        private static int AddSheet(HiddenSheetInfo hiddenSheetInfo, Excel.Worksheet hiddenSheet, Guid sheetKey)
        {
            var regionStartColumn = hiddenSheetInfo.NextAvailableSheetRegionStartColumn;
            var regionMapColumn = hiddenSheetInfo.AddSheet(sheetKey);
            hiddenSheet.GetRange(SheetKeyRow, regionStartColumn, SheetRegionStartColumnRow, regionStartColumn).Value = new object[,]
            {
                { sheetKey.ToString() },
                { regionMapColumn },
            };
            return regionMapColumn;
        }

        /// <summary>
        /// In-memory view of the map rows: each key's block start column and the column of its map
        /// entry.
        /// </summary>
        private class HiddenSheetInfo
        {
            private readonly Dictionary<Guid, (int RegionStartColumn, int RegionMapColumn)> sheetRegionLookup = new Dictionary<Guid, (int RegionStartColumn, int RegionMapColumn)>();
            /// <summary>
            /// Start column for the next appended block: begins at 1, then moves six past each
            /// added block or six past the largest block start read from the sheet.
            /// </summary>
            private int nextAvailableSheetRegionStartColumn = 1;

            /// <summary>
            /// Next free map column, assuming the entries run contiguously from column 1.
            /// </summary>
            public int NextAvailableSheetRegionStartColumn => this.sheetRegionLookup.Count + 1;

            public IEnumerable<Guid> SheetKeys => this.sheetRegionLookup.Keys;

            /// <summary>
            /// Returns zero for unknown keys; callers test for zero or a positive value.
            /// </summary>
            public int GetSheetRegionStartColumn(Guid sheetKey)
            {
                return this.sheetRegionLookup.TryGetValue(sheetKey, out var sheet) ? sheet.RegionStartColumn : 0;
            }

            public int GetRegionMapColumn(Guid sheetKey)
            {
                return this.sheetRegionLookup.TryGetValue(sheetKey, out var sheet) ? sheet.RegionMapColumn : 0;
            }

            /// <summary>
            /// Records the key at the current next block start, advances that start by six and
            /// returns the old value; adding an existing key overwrites its entry.
            /// </summary>
            public int AddSheet(Guid sheetKey)
            {
                var regionStartColumn = this.nextAvailableSheetRegionStartColumn;
                this.sheetRegionLookup[sheetKey] = (regionStartColumn, this.sheetRegionLookup.Count);
                this.nextAvailableSheetRegionStartColumn += SheetDataColumnCount;
                return regionStartColumn;
            }

            public static HiddenSheetInfo CreateHiddenSheetInfo(Worksheet sheet)
            {
                // Reads rows 3 and 4 from column 1 to the used range's last column as one array; a
                // value that is not a two-dimensional array yields null.
                var endColumn = sheet.UsedRange.GetEndColumn();
                var sheetKeyAndRegionStartRanges = sheet.GetRange(SheetKeyRow, 1, SheetRegionStartColumnRow, endColumn).Value as object[,];
                if (sheetKeyAndRegionStartRanges == null)
                {
                    return null;
                }

                var hiddenSheetInfo = new HiddenSheetInfo();
                var maxRegionStartColumn = int.MinValue;
                // The interop array is 1-based, so index 1 is row 3 and index 2 is row 4. Columns
                // whose row 3 text is not a GUID are skipped, and a key whose row 4 value is not
                // an integer is kept with block start 0, which callers treat as absent.
                for (var column = 1; column <= sheetKeyAndRegionStartRanges.GetLength(1); column++)
                {
                    var keyString = sheetKeyAndRegionStartRanges[1, column]?.ToString();
                    if (!string.IsNullOrEmpty(keyString) && Guid.TryParse(keyString, out var key))
                    {
                        var regionStartColumnString = sheetKeyAndRegionStartRanges[2, column]?.ToString();
                        var regionStartColumn = 0;
                        if (!string.IsNullOrEmpty(regionStartColumnString) && int.TryParse(sheetKeyAndRegionStartRanges[2, column].ToString(), out regionStartColumn))
                        {
                            if (regionStartColumn > maxRegionStartColumn)
                            {
                                maxRegionStartColumn = regionStartColumn;
                            }
                        }

                        hiddenSheetInfo.sheetRegionLookup[key] = (regionStartColumn, column);
                    }
                }

                // With block starts 1 and 7 read, the next block starts at 13; with none read, it
                // stays at 1.
                if (maxRegionStartColumn != int.MinValue)
                {
                    hiddenSheetInfo.nextAvailableSheetRegionStartColumn = maxRegionStartColumn + SheetDataColumnCount;
                }

                return hiddenSheetInfo;
            }
        }
    }
}
