/*
 * Wraps one Excel interop worksheet behind IWorksheetClient, letting reporting code read and tag
 * the sheet, select cells, insert or delete rows and columns, and hide or indent them. Sheet
 * identity comes from custom properties on the worksheet, and the parsed reporting id is cached
 * per instance. Structural edits go through one lazily created filter client's
 * ExecuteWithoutFilters, so inserts, deletes and sorts run inside that wrapper. Addresses use a
 * zero row or column to mean a whole column or row. Excel's SelectionChange is hooked only while
 * SelectionChanged has subscribers, and the previous selection is kept between events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using ElvaVio.Common;
using ElvaVio.Common.Office;
using ElvaVio.Common.Office.Excel;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Spreadsheet;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    internal class WorksheetClient : IWorksheetClient
    {
        /// <summary>
        /// Used when the worksheet returns null for Rows; the result is then cached in
        /// maximumNumberOfRows.
        /// </summary>
        private const int FallbackMaximumNumberOfRows = 1048576;
        private const int FallbackMaximumNumberOfColumns = 16384;
        /// <summary>
        /// Set once in the constructor and never null; every member reads and writes through it.
        /// </summary>
        private readonly Worksheet worksheet;
        /// <summary>
        /// Created on first use by GetExcelFilterClient and reused, so every wrapped edit in this
        /// instance shares one filter client.
        /// </summary>
        private IFilterClient filterClient;
        private IGridPresenter gridPresenter;
        /// <summary>
        /// Selection from the last SelectionChange event, materialized as a list; null until the
        /// first event arrives.
        /// </summary>
        private List<LocationInfo> previousSelection;
        /// <summary>
        /// Static, so the first instance to read MaximumNumberOfRows fixes the value for every
        /// instance; zero means not yet read.
        /// </summary>
        private static int maximumNumberOfRows;
        private static int maximumNumberOfColumns;

        private const string SheetIdPropertyName = "AdaptiveReportingSheetKey";
        public const string PlanningSheetProperty = "AdaptivePlanningSheet";

        /// <summary>
        /// Backing delegate for SelectionChanged; its nullness decides whether Excel's
        /// SelectionChange is hooked.
        /// </summary>
        private event EventHandler<SelectionChangedEventArgs> SelectionChangedInternal;

        /// <summary>
        /// Excel's SelectionChange event of the sheet is subscribed while this event has handlers.
        /// </summary>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged
        {
            add
            {
                // Excel's event is hooked only when the first handler arrives, so each change is
                // handled once however many handlers attach.
                if (this.SelectionChangedInternal == null)
                {
                    this.worksheet.SelectionChange += this.WorksheetSelectionChange;
                }

                this.SelectionChangedInternal += value;
            }
            remove
            {
                // Removing first means the check below unhooks Excel only after the last handler
                // is gone.
                this.SelectionChangedInternal -= value;
                if (this.SelectionChangedInternal == null)
                {
                    this.worksheet.SelectionChange -= this.WorksheetSelectionChange;
                }
            }
        }

        public WorksheetClient(Worksheet worksheet)
        {
            this.worksheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));
        }

        public string SheetName
        {
            get => this.worksheet.Name;
            set => this.worksheet.Name = value;
        }

        public int Index => this.worksheet.Index;

        /// <summary>
        /// True only when the sheet-id property exists and parses as a Guid other than Guid.Empty.
        /// </summary>
        public bool IsReportingSheet => GetSheetId() != Guid.Empty;

        public bool IsProtected => this.worksheet.ProtectContents;

        public SheetType SheetType
        {
            get
            {
                // The first property in collection order that matches either name decides the
                // result, so a sheet carrying both reports whichever comes first.
                foreach (CustomProperty property in this.worksheet.CustomProperties.OfType<CustomProperty>())
                {
                    switch (property.Name)
                    {
                        case SheetIdPropertyName:
                            return SheetType.Reporting;
                        case PlanningSheetProperty:
                            return SheetType.Planning;
                    }
                }

                return SheetType.None;
            }
        }

        public int MaximumNumberOfRows
        {
            get
            {
                // Zero marks the shared cache as unset; after the first read the worksheet is no
                // longer queried.
                if (maximumNumberOfRows == 0)
                {
                    int maximumNumberOfRowsLocal = this.worksheet.Rows?.Count ?? FallbackMaximumNumberOfRows;
                    maximumNumberOfRows = maximumNumberOfRowsLocal;
                }
                return maximumNumberOfRows;
            }
        }

        public int MaximumNumberOfColumns
        {
            get
            {
                if (maximumNumberOfColumns == 0)
                {
                    maximumNumberOfColumns = this.worksheet.Columns?.Count ?? FallbackMaximumNumberOfColumns;
                }
                return maximumNumberOfColumns;
            }
        }

        /// <summary>
        /// Builds a new provider on each access; unlike the filter client it is not cached.
        /// </summary>
        public ILocationProvider WorksheetLocationProvider => new WorksheetLocationProvider(this.worksheet);

        public IFilterClient GetExcelFilterClient()
        {
            return this.filterClient ?? (this.filterClient = new ExcelFilterClient(this.worksheet));
        }

        public IGridPresenter GetExcelGridPresenter()
        {
            return this.gridPresenter ?? (this.gridPresenter = new ExcelGridPresenter(this.worksheet));
        }

        public IGridValueProvider GetGridValueProvider(RangeInfo rangeInfo)
        {
            // Empty ranges are rejected before a provider is built.
            if (rangeInfo.IsEmpty)
            {
                throw new ArgumentException("Value can't be empty.", nameof(rangeInfo));
            }

            return new GridValueProvider(worksheet, rangeInfo);
        }

        public int LastUsedRow
        {
            get
            {
                Range usedRange = this.worksheet.UsedRange;
                if (usedRange == null)
                {
                    return 0;
                }

                // Converts the used range's start and size to its last row: starting at row 3 with
                // 10 rows gives 3 + 10 - 1 = 12.
                return usedRange.Row + usedRange.Rows.Count - 1;
            }
        }

        public int LastUsedColumn
        {
            get
            {
                Range usedRange = this.worksheet.UsedRange;
                if (usedRange == null)
                {
                    return 0;
                }

                return usedRange.Column + usedRange.Columns.Count - 1;
            }
        }

        /// <summary>
        /// Guid.Empty means not yet resolved, so a sheet without a valid id re-reads its custom
        /// properties on every GetSheetId call.
        /// </summary>
        private Guid sheetId = Guid.Empty;

        /// <summary>
        /// Gets the unique identifier for the reporting sheet.
        /// </summary>
        /// <returns>The sheet identifier.</returns>
        public Guid GetSheetId()
        {
            // A cached non-empty id skips the custom-property scan.
            if (this.sheetId != Guid.Empty)
            {
                return this.sheetId;
            }

            CustomProperty property = this.GetCustomProperty(SheetIdPropertyName);
            if (property != null)
            {
                Guid parsed;
                // A missing or unparsable value leaves the cache unchanged, so the method then
                // returns Guid.Empty.
                if (Guid.TryParse(property.Value, out parsed))
                {
                    this.sheetId = parsed;
                }
            }

            return this.sheetId;
        }

        /// <summary>
        /// Sets the unique identifier for the reporting sheet.
        /// </summary>
        public void SetSheetId(Guid value)
        {
            Logger.WriteInformation("Setting reporting sheet Id for sheet '{0}' to {1}", this.SheetName, value);

            CustomProperty property = this.GetCustomProperty(SheetIdPropertyName);
            if (property == null)
            {
                // Adds the property if absent and overwrites it otherwise, so the sheet never gets
                // a second property of that name.
                this.worksheet.CustomProperties.Add(SheetIdPropertyName, value.ToString());
            }
            else
            {
                property.Value = value.ToString();
            }

            // Refreshes the cache so the next GetSheetId returns the new value without reading the
            // property back.
            this.sheetId = value;
        }

        private CustomProperty GetCustomProperty(string propertyName)
        {
            // Names are compared ordinally (case-sensitive); the first match wins and null is
            // returned when none matches.
            return this.worksheet.CustomProperties.OfType<CustomProperty>().FirstOrDefault(prop => prop.Name.Equals(propertyName, StringComparison.Ordinal));
        }

        /// <summary>
        /// Gets a worksheet property
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The custom property value.</returns>
        public string GetWorksheetProperty(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("Property name can't be null or empty.");
            }

            CustomProperty property = this.GetCustomProperty(propertyName);
            // Returns null when the sheet has no property of that name.
            return property?.Value;
        }

        /// <summary>
        /// Focuses on the worksheet.
        /// </summary>
        public void Focus()
        {
            this.worksheet.Activate();
        }

        public void SelectCell(int row, int column)
        {
            // Zero means "whole": both zero selects all rows, row 0 selects a column, column 0
            // selects a row, otherwise a single cell.
            if (row == 0 && column == 0)
            {
                dynamic rows = this.worksheet.Rows;
                rows?.Select();
            }
            else if (row == 0)
            {
                dynamic c = this.worksheet.Columns[column];
                c?.Select();
            }
            else if (column == 0)
            {
                dynamic r = this.worksheet.Rows[row];
                r?.Select();
            }
            else
            {
                dynamic c = this.worksheet.Cells[row, column];
                c?.Select();
            }
        }

        public void SelectLocation(ILocationInfo locationInfo)
        {
            if (locationInfo == null)
            {
                throw new ArgumentNullException(nameof(locationInfo));
            }

            // The address is used as is; a null range from GetRange is skipped so nothing is
            // selected.
            CellAddress address = LocationHelper.GetCellAddress(locationInfo);

            Range range = this.worksheet.GetRange(address.Row, address.Column);
            if (range != null)
            {
                range.Select();
            }
        }

        public void SelectRegion(ILocationInfo first, ILocationInfo second)
        {
            if (first == null)
            {
                throw new ArgumentNullException(nameof(first));
            }

            if (second == null)
            {
                throw new ArgumentNullException(nameof(second));
            }

            // The first location is used as the top-left corner and the second as the bottom-right
            // when building the range.
            CellAddress topLeft = LocationHelper.GetCellAddress(first);
            CellAddress bottomRight = LocationHelper.GetCellAddress(second);

            Range range = this.worksheet.GetRange(topLeft.Row, topLeft.Column, bottomRight.Row, bottomRight.Column);
            if (range != null)
            {
                range.Select();
            }
        }

        public void InsertRows(int baseRow, int count)
        {
            if (baseRow < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(baseRow), @"Start row must be greater than or equal to zero.");
            }

            if (count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(count), @"must insert at least one row.");
            }

            // baseRow is the row after which rows go in: baseRow 4 and count 3 give rows 5 to 7;
            // checked turns int overflow into OverflowException.
            int insertRow = checked(baseRow + 1);
            int endRow = checked(insertRow + count - 1);
            // The last inserted row must still fit within the sheet's maximum row count.
            if (endRow > this.MaximumNumberOfRows)
            {
                throw new ArgumentOutOfRangeException(nameof(count), $"{nameof(baseRow)} + {nameof(count)} must be less than {this.MaximumNumberOfRows}.");
            }

            this.GetExcelFilterClient().ExecuteWithoutFilters(() =>
            {
                // Column 0 follows this class's whole-row form, so entire rows insertRow to endRow
                // are inserted and existing rows shift down.
                Range insertRange = this.worksheet.GetRange(insertRow, 0, endRow, 0);
                insertRange.Insert(InsertShiftDirection.Down);
            });
        }

        public void InsertColumns(int baseColumn, int count)
        {
            if (baseColumn < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(baseColumn), @"Start column must be greater than or equal to zero.");
            }

            if (count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(count), @"must insert at least one column.");
            }

            // Same scheme as InsertRows: baseColumn 2 and count 3 insert columns 3 to 5, shifting
            // existing columns right.
            int insertColumn = checked(baseColumn + 1);
            int endColumn = checked(insertColumn + count - 1);
            // baseColumn + count equals endColumn here, so this is the same last-column limit as
            // the row check.
            if (baseColumn + count > this.MaximumNumberOfColumns)
            {
                throw new ArgumentOutOfRangeException(nameof(count), $"{nameof(baseColumn)} + {nameof(count)} must be less than {this.MaximumNumberOfColumns}.");
            }

            this.GetExcelFilterClient().ExecuteWithoutFilters(() =>
            {
                Range insertRange = this.worksheet.GetRange(0, insertColumn, 0, endColumn);
                insertRange.Insert(InsertShiftDirection.ToRight);
            });
        }

        public void Delete(IEnumerable<ILocationInfo> locations)
        {
            this.GetExcelFilterClient().ExecuteWithoutFilters(() =>
            {
                // Locations are grouped by TargetIdentity and each group is merged into one range
                // and deleted in a single call; a group with no range is skipped.
                foreach (IGrouping<LocationInfoIdentity, ILocationInfo> targetGroup in locations.GroupBy(l => l.TargetIdentity))
                {
                    Range deleteRange = new RangeHelper(this.worksheet).GetCombinedRangeFromCellAddresses(targetGroup.Select(LocationHelper.GetCellAddress));
                    deleteRange?.Delete();
                }
            });
        }

        /// <summary>
        /// Each public overload maps onto the private InsertRowsOrColumns, fixing whether the
        /// insert goes after or at the location.
        /// </summary>
        public bool InsertRowsOrColumnsAfter(ILocationInfo location, int count, bool fillFormulas)
        {
            return this.InsertRowsOrColumns(location, count, fillFormulas, true);
        }

        public bool InsertRowsOrColumns(ILocationInfo location, int count, bool fillFormulas)
        {
            return this.InsertRowsOrColumns(location, count, fillFormulas, false);
        }

        public bool InsertRowsOrColumnsAfter(ILocationInfo location, int count)
        {
            return this.InsertRowsOrColumnsAfter(location, count, false);
        }

        public void SetVisibility(IEnumerable<CellAddress> address, bool isVisible)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            // These sets collect rows and columns for both hiding and showing; duplicate addresses
            // collapse to one entry.
            HashSet<int> rowsToHide = new HashSet<int>();
            HashSet<int> columnsToHide = new HashSet<int>();

            // Every address is validated before any row or column changes, so one bad address
            // leaves the sheet untouched.
            foreach (CellAddress cellAddress in address)
            {
                // An address must name a whole row (column 0) or whole column (row 0); the corner,
                // negatives and single cells are rejected.
                if (cellAddress.Row == 0 && cellAddress.Column == 0)
                {
                    throw new ArgumentException("Worksheet client cannot set the visibility of cell (0, 0).");
                }

                if (cellAddress.Row < 0 || cellAddress.Column < 0)
                {
                    throw new ArgumentException("Worksheet client cannot set the visibility of cell with row or column index less than 0.");
                }

                if (cellAddress.Row > 0 && cellAddress.Column > 0)
                {
                    throw new ArgumentException("Worksheet client cannot set the visibility of individual cells.");
                }

                if (cellAddress.Row == 0)
                {
                    columnsToHide.Add(cellAddress.Column);
                }
                else
                {
                    rowsToHide.Add(cellAddress.Row);
                }
            }

            if (rowsToHide.Count > 0)
            {
                IEnumerable<Range> rowRanges = ElvaVio.Common.Office.Excel.Utility.GetWorksheetRowRanges(this.worksheet, rowsToHide);
                foreach (Range rowRange in rowRanges)
                {
                    // Hidden is the inverse of isVisible, so the same loops both hide and show.
                    rowRange.EntireRow.Hidden = !isVisible;
                }
            }

            if (columnsToHide.Count > 0)
            {
                IEnumerable<Range> columnRanges = ElvaVio.Common.Office.Excel.Utility.GetWorksheetColumnRanges(this.worksheet, columnsToHide);
                foreach (Range columnRange in columnRanges)
                {
                    columnRange.EntireColumn.Hidden = !isVisible;
                }
            }
        }

        public IEnumerable<CellAddress> GetFormulaCells(IEnumerable<CellAddress> cellAddresses, CancellationTokenSource cancellationTokenSource)
        {
            if (cellAddresses == null)
            {
                throw new ArgumentNullException(nameof(cellAddresses));
            }

            // Only worry about cell addresses.
            IEnumerable<CellAddress> validCellAddresses = cellAddresses.Where(c => c.Row != 0 && c.Column != 0);
            // The filtered sequence is lazy, so it is evaluated here and again when the combined
            // range is built.
            if (!validCellAddresses.Any())
            {
                return Enumerable.Empty<CellAddress>();
            }

            RangeHelper rangeHelper = new RangeHelper(this.worksheet);
            Range range = rangeHelper.GetCombinedRangeFromCellAddresses(validCellAddresses, cancellationTokenSource);

            // Without this check, we might be attempting to get cells on a range that no longer exists.
            if (cancellationTokenSource?.IsCancellationRequested == true)
            {
                return Enumerable.Empty<CellAddress>();
            }

            // Reached only when the combined range was built without a cancellation request.
            return RangeHelper.GetFormulaCells(range);
        }

        public IEnumerable<CellAddress> GetFormulaCells(IEnumerable<CellAddress> cellAddresses)
        {
            // Passes no cancellation source, so the null-conditional check above never returns
            // early.
            return this.GetFormulaCells(cellAddresses, null);
        }

        /// <summary>
        /// Sets a worksheet property
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The custom property value.</param>
        public void SetWorksheetProperty(string propertyName, object value)
        {
            this.worksheet.SetCustomProperty(propertyName, value);
        }

        private void WorksheetSelectionChange(Range Target)
        {
            // Selected locations are computed even with no subscribers so previousSelection stays
            // current.
            IEnumerable<LocationInfo> selectedLocations = ExcelLocationHelper.GetSelectedLocations(this.worksheet, int.MaxValue);

            if (this.SelectionChangedInternal != null)
            {
                // Ctrl state is read from the WPF keyboard at event time; either Ctrl key counts.
                bool isCtrlPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

                // previousSelection is null on the first event after the client is created.
                this.SelectionChangedInternal(this, new SelectionChangedEventArgs(selectedLocations, this.previousSelection, isCtrlPressed));
            }

            // Stored as a list so the next event gets a fixed snapshot rather than a lazy query
            // over the worksheet.
            this.previousSelection = selectedLocations.ToList();
        }

        public RowColumnRangeCollection<T> Sort<T>(RowColumnRangeCollection<T> ranges) where T : IEquatable<T>
        {
            if (ranges.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(ranges));
            }

            RowColumnRangeCollection<T> result = null;
            // result is assigned inside the wrapped action and read back after
            // ExecuteWithoutFilters returns.
            this.GetExcelFilterClient().ExecuteWithoutFilters(() => { result = new SortHelper<T>(this.worksheet).SortRanges(ranges); });
            return result;
        }

        public int GetIndentLevel(CellAddress address)
        {
            if (address.IsEmpty)
            {
                throw new ArgumentException("Value can't be empty.", nameof(address));
            }

            Range range = this.worksheet.GetRange(address.Row, address.Column);
            // A missing range reports indent level 0.
            return range?.IndentLevel ?? 0;
        }

        public void SetIndentLevel(IEnumerable<CellAddress> addresses, int indentLevel)
        {
            if (addresses.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(addresses));
            }

            // Out-of-range levels are clamped rather than rejected: -2 becomes 0 and 20 becomes
            // 15.
            if (indentLevel < 0)
            {
                indentLevel = 0;
            }
            else if (indentLevel > 15)
            {
                indentLevel = 15;
            }

            RangeHelper helper = new RangeHelper(this.worksheet);
            // The clamped level is applied to each cell range from the helper, one range at a
            // time.
            IEnumerable<Range> ranges = helper.GetCellRanges(addresses);
            foreach (Range range in ranges)
            {
                range.IndentLevel = indentLevel;
            }
        }

        private bool InsertRowsOrColumns(ILocationInfo location, int count, bool fillFormulas, bool insertAfter)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            CellAddress address = LocationHelper.GetCellAddress(location);
            // Exactly one of Row or Column must be zero; a single cell or an empty address is
            // rejected.
            if (address.IsEmpty || (address.Row != 0 && address.Column != 0))
            {
                throw new ArgumentException(@"Value must be a row or a column location.", nameof(location));
            }

            RangeInfo range;

            // For row 5 and count 2, inserting after targets rows 6 to 7 and inserting at targets
            // rows 5 to 6; columns follow the same pattern.
            if (address.Column == 0)
            {
                range = insertAfter
                    ? new RangeInfo(address.Row + 1, 0, address.Row + count, 0)
                    : new RangeInfo(address.Row, 0, address.Row + count - 1, 0);
            }
            else
            {
                range = insertAfter
                    ? new RangeInfo(0, address.Column + 1, 0, address.Column + count)
                    : new RangeInfo(0, address.Column, 0, address.Column + count - 1);
            }

            RangeHelper rangeHelper = new RangeHelper(this.worksheet);
            Range insertRange = rangeHelper.GetRange(range);

            bool inserted = false;
            this.GetExcelFilterClient().ExecuteWithoutFilters(() =>
            {
                // Inserting at the location takes formatting from the row below or column to the
                // right, which is the original row or column being pushed along.
                dynamic status = insertAfter
                    ? insertRange?.Insert()
                    : insertRange?.Insert(CopyOrigin: XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                // status is dynamic, so the comparison is true only when Excel reports success; a
                // null range leaves inserted false.
                inserted = status == true;
                if (inserted && fillFormulas)
                {
                    // Formula filling runs inside the same wrapped action, right after a
                    // successful insert and only then.
                    this.FillFormulas(address, count, insertAfter);
                }
            });
            return inserted;
        }

        private void FillFormulas(CellAddress address, int count, bool fillAfter)
        {
            if (address.Column == 0)
            {
                // The reference row is the original one: inserting after row 5 uses row 5,
                // inserting 2 rows at row 5 uses row 7, where the original row now sits.
                Range referenceRange = this.worksheet.GetRange(fillAfter ? address.Row : address.Row + count, 0);
                dynamic hasFormula = referenceRange.HasFormula;
                // HasFormula yields DBNull when only some cells hold formulas, so mixed rows are
                // filled too; rows with no formulas are left alone.
                if (hasFormula is DBNull || hasFormula == true)
                {
                    // Only formula cells of the reference row are extended, so constant values are
                    // not copied into the new rows.
                    Range row = referenceRange.SpecialCells(XlCellType.xlCellTypeFormulas);
                    Range allRows = this.ResizeNoncontiguousCells(row, count, isRow: true, resizeAfter: fillAfter);
                    // FillDown copies from the top row of each block and FillUp from the bottom,
                    // matching where the reference row sits.
                    FillRows(allRows, fillAfter);
                }
            }
            else
            {
                // Same reference rule for columns: after uses the column itself, at uses the
                // column count places to the right.
                Range referenceRange = this.worksheet.GetRange(0, fillAfter ? address.Column : address.Column + count);
                dynamic hasFormula = referenceRange.HasFormula;
                if (hasFormula is DBNull || hasFormula == true)
                {
                    Range column = referenceRange.SpecialCells(XlCellType.xlCellTypeFormulas);
                    Range allColumns = this.ResizeNoncontiguousCells(column, count, isRow: false, resizeAfter: fillAfter);
                    this.FillColumns(allColumns, fillAfter);
                }
            }
        }

        private static void FillRows(Range range, bool fillAfter)
        {
            if (fillAfter)
            {
                range.FillDown();
            }
            else
            {
                range.FillUp();
            }
        }

        private void FillColumns(Range range, bool fillAfter)
        {
            // When DefaultSheetDirection equals -5003, fill after goes right and fill before goes
            // left; any other direction swaps the two.
            if (this.worksheet.Application.DefaultSheetDirection == -5003)
            {
                if (fillAfter)
                {
                    range.FillRight();
                }
                else
                {
                    range.FillLeft();
                }
            }
            else
            {
                if (fillAfter)
                {
                    range.FillLeft();
                }
                else
                {
                    range.FillRight();
                }
            }
        }

        private Range ResizeNoncontiguousCells(Range cells, int resizeCount, bool isRow, bool resizeAfter)
        {
            Range result = null;

            // When inserting at the location the reference cells sit past the new rows or columns,
            // so they are shifted back by resizeCount to start at the first inserted one.
            if (!resizeAfter)
            {
                // Move this range up or left to resize in the correct direction.
                if (isRow)
                {
                    cells = cells.Offset[-1 * resizeCount, 0];
                }
                else
                {
                    cells = cells.Offset[0, -1 * resizeCount];
                }
            }

            foreach (Range cell in cells)
            {
                // Each cell grows to resizeCount + 1 rows or columns to cover the reference cell
                // plus the inserted ones: row 5, count 2 gives rows 5 to 7 after, and rows 5 to 7
                // before once offset from row 7.
                Range row = isRow ? cell.Resize[resizeCount + 1, Type.Missing] : cell.Resize[Type.Missing, resizeCount + 1];
                // The per-cell blocks are merged into one noncontiguous range so a single fill
                // call covers them all.
                result = this.worksheet.Union(result, row);
            }

            return result;
        }
    }
}
