/*
 * Stores report cell, row and column references for each reporting worksheet on a hidden location
 * map sheet, in one two-column block per sheet key and reference type, where each row pairs a
 * formula pointing at the referenced range with an integer key. Adding locations appends rows
 * below a block's data and issues keys from a per-worksheet CurrentId counter. Lookups use
 * GetLocationTypeRange to find a block, then either Range.Find or an evaluated INDEX/MATCH over
 * FORMULATEXT, depending on the running Excel version. Reading a sheet's locations parses each
 * stored formula with a regex and deletes rows that no longer parse, point at another sheet or
 * repeat a key or address. Deletions gather row runs into one multi-area address and remove them
 * with shift-up. Hidden-sheet edits and searches run inside a calculation suppression that
 * Sheet_Calculate checks before raising CellReferencesChanged.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using ElvaVio.Common;
    using ElvaVio.Common.Office.Excel;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Spreadsheet;
    using Microsoft.Office.Interop.Excel;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using Action = System.Action;

    public class ExcelCellReferenceDataSource : ICellReferenceInfoDataSource
    {
        /// <summary>
        /// First data row of every block. GetLocationTypeRange skips a block whose last filled row
        /// is above this, and SetLocationRangeValue never writes above it.
        /// </summary>
        private const int BindingDataStartRow = 5;
        /// <summary>
        /// One-based column of the key within the two-column arrays read from Range.Formula or
        /// Range.Value. Column 1 holds the formula.
        /// </summary>
        private const int IdColumnIndex = 2;
        /// <summary>
        /// COM HResult matched by the exception filter in GetLocationInfoCollection. When reading
        /// Range.Formula fails with it, the read stops and the locations collected so far are
        /// returned.
        /// </summary>
        private const int ExcelFormulaErrorHResult = -2146827284;
        /// <summary>
        /// List separator read from Excel once, at construction. It joins the areas of a multi-area
        /// delete address.
        /// </summary>
        private readonly string excelListSeperator;
        private readonly HiddenSheetHelper hiddenSheetHelper;
        /// <summary>
        /// Turned on while this class searches or edits the hidden sheet, so Sheet_Calculate
        /// ignores recalculations caused by those edits.
        /// </summary>
        private readonly Suppression calculateSuppression;
        private readonly ISpreadsheetApplicationClient applicationClient;
        /// <summary>
        /// Anchored at the start, so it finds at most one reference. It accepts a quoted or
        /// unquoted sheet name, then "!", then an absolute row span ($3:$3), column span ($C:$C) or
        /// cell ($C$3). Relative or lowercase references do not match.
        /// </summary>
        private static readonly Regex cellReferenceRegex = new Regex(@"^=(?<Sheet>'?[^']+'?|[^!]+)!([$](?<Row>[\d]+):[$]([\d]+)|[$](?<Column>[A-Z]+):[$]([A-Z]+)|(?<Cell>[$](?<C>[A-Z]+)[$](?<R>[\d]+)))");
        private const string SheetRegexGroup = "Sheet";
        private const string RowRegexGroup = "Row";
        private const string ColumnRegexGroup = "Column";
        private const string CellRegexGroup = "Cell";
        private const string CellColumnRegexGroup = "C";
        private const string CellRowRegexGroup = "R";
        /// <summary>
        /// Worksheet property holding the last key issued for that worksheet. AddLocations reads
        /// it, counts up from it and writes it back.
        /// </summary>
        private const string CurrentIdPropertyName = "CurrentId";
        /// <summary>
        /// Excel Find and MATCH wildcard. A leading one lets the sheet prefix of a stored formula
        /// vary.
        /// </summary>
        private const string WildCard = "*";
        private const string SingleQuote = "'";

        /// <summary>
        /// Keeps the cell references of every workbook of the application on its very hidden location map sheet.
        /// </summary>
        public ExcelCellReferenceDataSource(Application application, ISpreadsheetApplicationClient applicationClient)
        {
            this.applicationClient = applicationClient ?? throw new ArgumentNullException(nameof(applicationClient));
            // The helper is bound to the location map sheet name and resolves one hidden sheet per
            // book and category.
            this.hiddenSheetHelper = new HiddenSheetHelper(application, WorkbookClient.OfficeConnectLocationMapSheetName);
            this.calculateSuppression = new Suppression();
            // Cached here because AppendRangeAddress needs it on every multi-area delete.
            this.excelListSeperator = application.GetListSeparator();
        }

        /// <summary>
        /// Raised only from Sheet_Calculate, with the full name of the workbook whose hidden sheet
        /// recalculated.
        /// </summary>
        public event EventHandler<CellReferencesChangedEventArgs> CellReferencesChanged;

        public CellReferenceLocationInfoCollection GetLocationInfoCollection(string bookName, SheetInfo sheetInfo)
        {
            return GetLocationInfoCollection(bookName, sheetInfo, LocationInfo.DefaultLocationCategory);
        }

        public CellReferenceLocationInfoCollection GetLocationInfoCollection(string bookName, SheetInfo sheetInfo, LocationCategory cellCategory)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            CellReferenceLocationInfoCollection locationInfoCollection = new CellReferenceLocationInfoCollection();
            Worksheet? hiddenSheet = this.hiddenSheetHelper.GetHiddenSheet(bookName, cellCategory);
            // Asks for the row, column and cell blocks of this sheet key, without creating missing
            // ones.
            IEnumerable<LocationTypeRangeInfo>? locationTypeRange = GetLocationTypeRange(sheetInfo.SheetKey, hiddenSheet, false);
            if (locationTypeRange == null)
            {
                return locationInfoCollection;
            }

            // Returns nothing if the reporting worksheet for the key is gone, since stored
            // formulas are compared against its current name.
            IWorksheetClient? worksheetClient = this.applicationClient.GetWorksheetClient(bookName, sheetInfo.SheetKey);
            if (worksheetClient == null)
            {
                return locationInfoCollection;
            }

            string worksheetName = worksheetClient.SheetName;
            foreach (LocationTypeRangeInfo rangeInfo in locationTypeRange)
            {
                // Reads the formula and key columns together from StartRow to EndRow.
                // Range.Formula then returns a one-based array with the formula in column 1 and
                // the key in column 2.
                Range? totalRange = hiddenSheet?.GetRange(rangeInfo.StartRow, rangeInfo.FormulaColumn, rangeInfo.EndRow, rangeInfo.KeyColumn);
                object[,]? formulaArray;
                try
                {
                    formulaArray = totalRange?.Formula as object[,];
                }
                catch (COMException ex)
                when (ex.HResult == ExcelFormulaErrorHResult)
                {
                    Logger.LogException(ex, "Unable to read formula values to get report locations. This workbook maybe be protected.");
                    return locationInfoCollection;
                }

                if (formulaArray != null)
                {
                    var keysToDelete = new List<int>();
                    for (int i = 1; i <= formulaArray.GetLength(0); i++)
                    {
                        // Rows without an integer key are skipped, and they are neither returned
                        // nor deleted.
                        string? key = formulaArray[i, IdColumnIndex]?.ToString();
                        int? id;
                        if (!string.IsNullOrEmpty(key)
                            && int.TryParse(key, out var parsed))
                        {
                            id = parsed;
                            string? formula = formulaArray[i, 1]?.ToString();
                            CellAddress cellAddress = CellAddress.Empty;
                            SheetInfo cellSheetInfo = sheetInfo;
                            // Converts the one-based array index to a sheet row. For example, i =
                            // 1 with StartRow 5 is row 5.
                            var rowNumber = i + rangeInfo.StartRow - 1;
                            // An empty formula leaves cellAddress Empty, so the row is neither
                            // added nor deleted below.
                            if (!string.IsNullOrEmpty(formula))
                            {
                                string? linkedWorksheetName;
                                (cellAddress, linkedWorksheetName) = GetLocationDetails(formula!);
                                // Keeps the reporting sheet's key and index but takes the name
                                // parsed from the formula.
                                cellSheetInfo = new SheetInfo(sheetInfo.SheetKey, sheetInfo.SheetIndex, 
                                  linkedWorksheetName);

                                // Any formula that GetLocationDetails can't parse into a row,
                                // column or cell is removed from the hidden sheet.
                                if (cellAddress == CellAddress.Empty)
                                {
                                    keysToDelete.Add(rowNumber);
                                    continue;
                                }

                                if (!worksheetName.Equals(linkedWorksheetName, StringComparison.Ordinal))
                                {
                                    keysToDelete.Add(rowNumber);
                                    // Reference is to a different sheet so ignore it
                                    continue;
                                }
                            }

                            if (cellAddress != CellAddress.Empty)
                            {
                                // The first row seen for a key or an address wins. Later rows with
                                // the same key or address are deleted and reported through
                                // AddDuplicateLocation instead.
                                if (locationInfoCollection.Contains(id.Value)
                                    || locationInfoCollection.Contains(cellAddress))
                                {
                                    keysToDelete.Add(rowNumber);
                                    locationInfoCollection.AddDuplicateLocation(new CellReferenceLocationInfo(id.Value,
                                        CreateLocationInfo(bookName, cellSheetInfo, cellAddress, rangeInfo.LocationInfoIdentity, cellCategory)));
                                }
                                else
                                {
                                    locationInfoCollection.Add(new CellReferenceLocationInfo(
                                        id.Value,
                                        CreateLocationInfo(bookName, cellSheetInfo, cellAddress, rangeInfo.LocationInfoIdentity, cellCategory)));
                                }
                            }
                        }
                    }

                    // Deletes once per block, after the whole block is read, so the row numbers
                    // collected above still refer to the unchanged sheet.
                    if (keysToDelete.Count > 0)
                    {
                        this.DeleteCellReferences(bookName, rangeInfo, cellCategory, keysToDelete);
                    }
                }
            }

            return locationInfoCollection;
        }

        public bool ContainsLocation(CellReferenceLocationInfo locationInfo)
        {
            if (locationInfo == null)
            {
                throw new ArgumentNullException(nameof(locationInfo));
            }

            string? bookName = locationInfo.CellLocationInfo.BookLocationInfo?.BookName;
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't contain a null or empty book name.", nameof(locationInfo));
            }

            CellAddress cellAddress = locationInfo.CellLocationInfo.CellAddress;
            Guid sheetKey = locationInfo.CellLocationInfo.SheetLocationInfo.SheetInfo.SheetKey;
            // A zero row means a whole column and a zero column means a whole row. Anything else
            // is a single cell.
            LocationInfoIdentity identity;
            if (cellAddress.Row == 0)
            {
                identity = LocationInfo.ColumnLocationInfoIdentity;
            }
            else if (cellAddress.Column == 0)
            {
                identity = LocationInfo.RowLocationInfoIdentity;
            }
            else
            {
                identity = LocationInfo.CellLocationInfoIdentity;
            }

            Worksheet hiddenSheet = this.hiddenSheetHelper.GetHiddenSheet(bookName!, locationInfo.Category);
            LocationTypeRangeInfo? rangeInfo = GetLocationTypeRange(sheetKey, hiddenSheet, false, identity);
            if (rangeInfo != null)
            {
                // Looks for a stored formula ending with the address. See GetFormulaLookupText.
                object formulatext = this.GetKeyFromFormula(hiddenSheet, rangeInfo, GetFormulaLookupText(cellAddress));
                bool found = formulatext != null;
                // A cell lookup is final. A row or column that is not found falls through to a
                // search of the cell block.
                if (identity == LocationInfo.CellLocationInfoIdentity || found)
                {
                    return found;
                }
            }

            // Falls back to the cell block with a wildcard form of the address from
            // ExcelAddressHelper, so a row or column counts as contained when a stored cell
            // reference matches that pattern.
            rangeInfo = GetLocationTypeRange(sheetKey, hiddenSheet, false, LocationInfo.CellLocationInfoIdentity);
            if (rangeInfo != null)
            {
                object? formulatext = this.GetKeyFromFormula(
                    hiddenSheet,
                    rangeInfo,
                    WildCard + ExcelAddressHelper.GetWildcardCellAddress(cellAddress));
                return formulatext != null;
            }

            return false;
        }

        /// <summary>
        /// True only when Find returned a cell with a real position in the expected column.
        /// </summary>
        private static bool RangeContainsLocation(Range range, int expectedColumn)
        {
            return range != null
                && range.Row != -1
                && range.Column != -1
                && range.Column == expectedColumn;
        }

        public CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, CellAddress cellAddress)
        {
            return this.GetLocation(bookName, sheetInfo, cellAddress, LocationInfo.DefaultLocationCategory);
        }

        public CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, CellAddress cellAddress, LocationCategory cellCategory)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            // Same choice as in ContainsLocation. For example, (0, 3) is column C, (4, 0) is row
            // 4, and (4, 3) is cell C4.
            LocationInfoIdentity identity;
            if (cellAddress.Row == 0)
            {
                identity = LocationInfo.ColumnLocationInfoIdentity;
            }
            else if (cellAddress.Column == 0)
            {
                identity = LocationInfo.RowLocationInfoIdentity;
            }
            else
            {
                identity = LocationInfo.CellLocationInfoIdentity;
            }

            Worksheet? hiddenSheet = this.hiddenSheetHelper.GetHiddenSheet(bookName, cellCategory);
            LocationTypeRangeInfo? rangeInfo = GetLocationTypeRange(sheetInfo.SheetKey, hiddenSheet, false, identity);
            if (rangeInfo == null)
            {
                return null;
            }

            object formulatext = this.GetKeyFromFormula(hiddenSheet, rangeInfo, GetFormulaLookupText(cellAddress));
            if (formulatext == null)
            {
                return null;
            }

            // The lookup returns the key cell's value, which can arrive as a double or a string,
            // so it is converted with the invariant culture.
            int key = Convert.ToInt32(formulatext, CultureInfo.InvariantCulture);
            // The returned location uses the caller's sheetInfo and address, not the name inside
            // the stored formula.
            return new CellReferenceLocationInfo(key, CreateLocationInfo(bookName, sheetInfo, cellAddress, rangeInfo.LocationInfoIdentity, cellCategory));
        }

        /// <summary>
        /// Builds "*" + address. For a row or column, another "*" is added, because the stored
        /// formula continues after the address into the second half of the span, as in $3:$3.
        /// </summary>
        private static string GetFormulaLookupText(CellAddress cellAddress)
        {
            string formularef = WildCard + ExcelAddressHelper.GetAddress(cellAddress);
            if (cellAddress.Row == 0 || cellAddress.Column == 0)
            {
                formularef += WildCard;
            }

            return formularef;
        }

        private Range FindKeyInRange(Worksheet sheet, LocationTypeRangeInfo rangeInfo, string findText, XlFindLookIn findDataType)
        {
            return this.FindInRange(sheet, rangeInfo, rangeInfo.KeyColumn, findText, findDataType);
        }

        private Range FindFormulaInRange(Worksheet sheet, LocationTypeRangeInfo rangeInfo, string findText, XlFindLookIn findDataType)
        {
            return this.FindInRange(sheet, rangeInfo, rangeInfo.FormulaColumn, findText, findDataType);
        }

        private Range FindInRange(Worksheet sheet, LocationTypeRangeInfo rangeInfo, int column, string findText, XlFindLookIn findDataType)
        {
            // The searched range starts one row above StartRow and covers a single column, down to
            // EndRow.
            Range? range = sheet.GetRange(rangeInfo.StartRow - 1, column, rangeInfo.EndRow, column);
            Range foundCell = null;
            this.ExecuteNonCalculateAction(() =>
            {
                // Runs inside the suppression, so a search does not raise CellReferencesChanged.
                foundCell = range?.FindData(findText, findDataType, true);
            });

            return foundCell;
        }

        /// <summary>
        /// Finds the formula text stored next to a key. On Excel 2019 this uses Find on the key
        /// column by value and reads the formula in the same row. Otherwise it evaluates
        /// FORMULATEXT of the INDEX/MATCH row with exact match (0). A missing key returns null.
        /// </summary>
        private object GetFormulaFromKey(Worksheet hiddenSheet, LocationTypeRangeInfo rangeInfo, int key)
        {
            if (OfficeHelper.ExecutableVersion == OfficeVersion.Excel2019)
            {
                Range? foundCell = this.FindKeyInRange(hiddenSheet, rangeInfo, key.ToString(CultureInfo.InvariantCulture), XlFindLookIn.xlValues);
                if (foundCell == null)
                {
                    return null;
                }

                Range keyrange = hiddenSheet.GetRange(foundCell.Row, rangeInfo.FormulaColumn);
                if (keyrange == null)
                {
                    return null;
                }

                return keyrange.Formula;
            }

            return EvaluateFormula(hiddenSheet, FormattableString.Invariant($"=FORMULATEXT(INDEX({rangeInfo.FormulaAddress},MATCH({key}, {rangeInfo.KeyAddress}, 0), 1))"));
        }

        // The formulaFindText parameter must be specified with wildcard characters in it.
        private object GetKeyFromFormula(Worksheet hiddenSheet, LocationTypeRangeInfo rangeInfo, string formulaFindText)
        {
            // Inverse of GetFormulaFromKey. It finds a formula by wildcard text, with Find on
            // Excel 2019 or MATCH against FORMULATEXT of the formula column elsewhere, and returns
            // the key in the same row or null.
            if (OfficeHelper.ExecutableVersion == OfficeVersion.Excel2019)
            {
                Range? formulaFoundCell = this.FindFormulaInRange(hiddenSheet, rangeInfo, formulaFindText, XlFindLookIn.xlFormulas);
                if (!RangeContainsLocation(formulaFoundCell, rangeInfo.FormulaColumn))
                {
                    return null;
                }

                Range keyrange = hiddenSheet.GetRange(formulaFoundCell.Row, rangeInfo.KeyColumn);
                if (keyrange == null)
                {
                    return null;
                }

                return keyrange.Value;
            }

            // MATCH type 0 applies the "*" wildcards to the formula texts. For example, "*$B$4"
            // matches a stored "='Report'!$B$4".
            return EvaluateFormula(
                hiddenSheet,
                FormattableString.Invariant(
                    $"=INDEX({rangeInfo.KeyAddress},MATCH(\"{formulaFindText}\", FORMULATEXT({rangeInfo.FormulaAddress}), 0), 1)"));
        }

        /// <summary>
        /// Evaluates a formula on the sheet and normalizes the result. Excel error values, such as
        /// a failed MATCH, come back through interop as an int and yield null. A Range yields its
        /// Value2, an array its first element and a string itself. Any other type throws.
        /// </summary>
        private static object EvaluateFormula(Worksheet sheet, string formula)
        {
            object returnValue = null;
            // Evaluate can mark the workbook as changed. The wrapper restores Saved afterwards, so
            // a lookup alone does not prompt a save.
            ExecuteAndResetWorkbookSavedState(sheet, () =>
            {
                object rvalue = sheet.Evaluate(formula);

                if (!(rvalue is int))
                {
                    if (rvalue is Range range)
                    {
                        returnValue = range.Value2;
                    }
                    else if (rvalue is Array argv)
                    {
                        if (argv.Length > 0)
                        {
                            returnValue = argv.GetValue(argv.GetLowerBound(0));
                        }
                    }
                    else if (rvalue is string text)
                    {
                        returnValue = text;
                    }
                    else
                    {
                        throw new InvalidOperationException("Unknown evaluation for formula: " + formula);
                    }
                }
            });
            return returnValue;
        }


        public CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, int key)
        {
            return this.GetLocation(bookName, sheetInfo, key, LocationInfo.DefaultLocationCategory);
        }

        public CellReferenceLocationInfo GetLocation(string bookName, SheetInfo sheetInfo, int key, LocationCategory cellCategory)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(bookName));
            }

            Worksheet? hiddenSheet = this.hiddenSheetHelper.GetHiddenSheet(bookName, cellCategory);
            if (hiddenSheet == null)
            {
                return null;
            }

            // Tries the row, column and cell blocks in that order. The first block holding the key
            // decides the result.
            foreach (LocationTypeRangeInfo rangeInfo in GetLocationTypeRange(sheetInfo.SheetKey, hiddenSheet, false))
            {
                object keyFormula = this.GetFormulaFromKey(hiddenSheet, rangeInfo, key);
                if (keyFormula != null)
                {
                    string formula = Convert.ToString(keyFormula, CultureInfo.InvariantCulture);
                    (CellAddress cellAddress, string sheetName) = GetLocationDetails(formula);
                    SheetInfo cellSheetInfo = new SheetInfo(sheetInfo.SheetKey, sheetInfo.SheetIndex,
                        sheetName);
                    return new CellReferenceLocationInfo(key, CreateLocationInfo(bookName, cellSheetInfo, cellAddress, rangeInfo.LocationInfoIdentity, cellCategory));
                }
            }

            return null;
        }

        public CellReferenceLocationInfo AddLocation(CellReferenceLocationInfo locationInfo)
        {
            // Wraps one location as a single-item batch. The result is its re-keyed copy, or null
            // when the batch result is empty.
            IEnumerable<CellReferenceLocationInfo> newLocation = this.AddLocations(new[] { locationInfo });
            if (newLocation == null)
            {
                return null;
            }

            return newLocation.SingleOrDefault();
        }

        public IEnumerable<CellReferenceLocationInfo> AddLocations(IEnumerable<CellReferenceLocationInfo> locationInfo)
        {
            // Each location is wrapped for the generic overload. Its LocationInfo is replaced
            // there with a copy carrying the newly issued key.
            return this.AddLocations(locationInfo.Select(l => new CreateCellReferenceArguments<int>(l)))
                      .Select(l => l.LocationInfo);
        }

        public IEnumerable<CreateCellReferenceArguments<T>> AddLocations<T>(IEnumerable<CreateCellReferenceArguments<T>> locationInfo)
        {
            List<CreateCellReferenceArguments<T>> newKeyCollection = new List<CreateCellReferenceArguments<T>>();
            // Groups by SheetInfo equality. Each group takes its book name and category from its
            // first item.
            foreach (var sheetGroup in locationInfo.GroupBy(s => s.LocationInfo.CellLocationInfo.SheetLocationInfo.SheetInfo))
            {
                string bookName = sheetGroup.First().LocationInfo.CellLocationInfo.BookLocationInfo?.BookName;
                if (string.IsNullOrEmpty(bookName))
                {
                    throw new ArgumentException("Value can't contain a null or empty book name.", nameof(locationInfo));
                }

                IWorksheetClient? sheetClient = this.applicationClient.GetWorksheetClient(bookName, sheetGroup.Key.SheetKey);
                if (sheetClient == null)
                {
                    Logger.WriteError("Failed to add location to the hidden sheet, because the sheet with the specified reporting sheet key was not found.");
                    return Enumerable.Empty<CreateCellReferenceArguments<T>>();
                }

                string currentId = sheetClient.GetWorksheetProperty(CurrentIdPropertyName);
                // A missing or non-numeric CurrentId starts numbering at 0, so the first key
                // issued is 1.
                int nextId = int.TryParse(currentId, out var currentIdNumber)
                    ? currentIdNumber : 0;

                // Decides whether CurrentId is written back in the finally block, even if a later
                // step throws.
                bool writtenName = false;
                try
                {
                    Worksheet sheet = null;
                    this.ExecuteNonCalculateAction(() =>
                    {
                        sheet = this.hiddenSheetHelper.GetHiddenSheet(bookName, sheetGroup.First().LocationInfo.Category);
                    });

                    // The sheet's total row count is the bottom cell that SetLocationRangeValue
                    // measures upward from.
                    int rowsCount = sheet.Rows.Count;

                    // Sheet always linked to the current worksheet
                    string linkedSheetName = GetFormula(sheetClient);
                    foreach (var typeGroup in GroupLocationsByType(sheetGroup))
                    {
                        int? columnIndex = null;
                        this.ExecuteNonCalculateAction(() =>
                        {
                            // Passing true lets the helper create the block's region when it does
                            // not exist yet.
                            columnIndex = HiddenSheetHelper.GetRegionStartColumn(sheetGroup.Key.SheetKey, sheet, typeGroup.Key, true);
                        });
                        if (!columnIndex.HasValue)
                        {
                            return Enumerable.Empty<CreateCellReferenceArguments<T>>();
                        }

                        int rows = typeGroup.Value.Count();
                        object[,] formulaValue = new object[rows, 2];
                        int index = 0;
                        foreach (CreateCellReferenceArguments<T> newItem in typeGroup.Value)
                        {
                            // Each row is the sheet prefix plus the address, with the key in the
                            // next column. For example, CurrentId 12 and three items get keys 13,
                            // 14 and 15, and 15 is written back.
                            formulaValue[index, 0] = linkedSheetName + ExcelAddressHelper.GetAddress(newItem.LocationInfo.CellLocationInfo.CellAddress);
                            nextId++;
                            formulaValue[index, 1] = nextId;
                            newItem.LocationInfo = new CellReferenceLocationInfo(nextId, newItem.LocationInfo.CellLocationInfo);
                            newKeyCollection.Add(newItem);
                            index++;
                        }

                        // Each type group is written as one two-column block below that block's
                        // existing data.
                        writtenName = SetLocationRangeValue(sheet, formulaValue, columnIndex.Value, rows, rowsCount);
                    }
                }
                finally
                {
                    // Write the new currentID only if we write something into the hidden sheet.
                    if (writtenName)
                    {
                        sheetClient.SetWorksheetProperty(CurrentIdPropertyName, nextId);
                    }
                }
            }

            return newKeyCollection;
        }

        private static void ExecuteAndResetWorkbookSavedState(Worksheet? worksheet, Action action)
        {
            // Saved is captured before the action and set back to true only when it was true. A
            // workbook that was already unsaved is left alone.
            var workbook = worksheet?.Parent as Workbook;
            bool savedValue = workbook?.Saved ?? default;
            try
            {
                action();
            }
            finally
            {
                if (savedValue && workbook != null)
                {
                    workbook.Saved = true;
                }
            }
        }

        /// <summary>
        /// Appends value below the data in columnIndex and returns true. If GetEndCell reports row
        /// 9 from the sheet's last row, writing starts at row 10. A lower end row never goes above
        /// row 5. An end row equal to maxRow gives max(5, 0), so writing starts at row 5.
        /// </summary>
        private bool SetLocationRangeValue(Worksheet sheet, object[,] value, int columnIndex, int rowsCount, int maxRow)
        {
            Range? usedRange = sheet.GetRange(maxRow, columnIndex);
            Range? endRange = usedRange?.GetEndCell();
            int usedRowEnd = endRange.Row;
            int startRow = Math.Max(BindingDataStartRow, usedRowEnd < maxRow ? usedRowEnd + 1 : 0);
            Range range = sheet.GetRange(startRow, columnIndex, startRow + rowsCount - 1, columnIndex + 1);
            this.ExecuteNonCalculateAction(() =>
            {
                range.Value = value;
            });

            return true;
        }

        /// <summary>
        /// Buckets locations by Identity and keeps the input order within each bucket, which sets
        /// the order in which keys are issued.
        /// </summary>
        private static Dictionary<LocationInfoIdentity, List<CreateCellReferenceArguments<T>>> GroupLocationsByType<T>(
            IEnumerable<CreateCellReferenceArguments<T>> locations)
        {
            var typeGroup = new Dictionary<LocationInfoIdentity, List<CreateCellReferenceArguments<T>>>();
            foreach (var loc in locations)
            {
                if (!typeGroup.TryGetValue(loc.LocationInfo.CellLocationInfo.Identity, out var values))
                {
                    values = new List<CreateCellReferenceArguments<T>>();
                    typeGroup.Add(loc.LocationInfo.CellLocationInfo.Identity, values);
                }

                values.Add(loc);
            }

            return typeGroup;
        }

        public void DeleteLocation(CellReferenceLocationInfo locationInfo)
        {
            this.DeleteLocations(new[] { locationInfo });
        }

        public void DeleteLocations(IEnumerable<CellReferenceLocationInfo> locationInfo)
        {
            if (locationInfo.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locationInfo));
            }

            // All locations share the first named book and the first item's category, so one
            // hidden sheet serves the whole batch.
            CellReferenceLocationInfo sample = locationInfo.FirstOrDefault(l => !string.IsNullOrEmpty(l.CellLocationInfo.BookLocationInfo?.BookName));
            if (sample == null)
            {
                Logger.WriteVerbose("Can't delete locations. At least one location needs to have a book name that is not null or empty.");
                return;
            }

            string bookName = sample.CellLocationInfo.BookLocationInfo.BookName;
            LocationCategory category = locationInfo.First().Category;
            Worksheet hiddenSheet = this.hiddenSheetHelper.GetHiddenSheet(bookName, category);

            foreach (var sheetGroup in locationInfo.GroupBy(s => s.CellLocationInfo.SheetLocationInfo.SheetInfo))
            {
                foreach (var typeGroup in sheetGroup.GroupBy(l => l.CellLocationInfo.Identity))
                {
                    LocationTypeRangeInfo rangeInfo = GetLocationTypeRange(sheetGroup.Key.SheetKey, hiddenSheet, false, typeGroup.Key);
                    if (rangeInfo != null)
                    {
                        Range range = hiddenSheet.GetRange(rangeInfo.StartRow, rangeInfo.FormulaColumn, rangeInfo.EndRow, rangeInfo.KeyColumn);
                        // Row numbers come back in ascending sheet order, which
                        // HandeCellReferenceDelete relies on to merge consecutive rows.
                        IEnumerable<int> referenceRows = GetCellReferenceRowIndices(typeGroup, range);
                        if (referenceRows.Any())
                        {
                            this.DeleteCellReferences(bookName, rangeInfo, category, referenceRows);
                        }
                    }
                }
            }
        }

        public void CleanUp(string bookName)
        {
            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException("Value can't contain a null or empty.", nameof(bookName));
            }

            IWorkbookClient? clientContainer = this.applicationClient.GetContainerClient(bookName);
            if (clientContainer == null)
            {
                throw new ArgumentException("A workbook with the specified name doesn't exist.", nameof(bookName));
            }

            // Data for sheet ids outside this list is removed from every category's hidden sheet.
            IEnumerable<Guid> sheetsToKeep = clientContainer.WorksheetClients.Where(c => c.IsReportingSheet).Select(c => c.GetSheetId());
            foreach (LocationCategory category in clientContainer.LocationCategories)
            {
                // The false argument looks up an existing sheet without creating one. Categories
                // without a sheet are skipped.
                Worksheet hiddenSheet = this.hiddenSheetHelper.GetHiddenSheet(bookName, category, false);
                if (hiddenSheet != null)
                {
                    this.ExecuteNonCalculateAction(() =>
                    {
                        HiddenSheetHelper.CleanUpSheetData(hiddenSheet, sheetsToKeep);
                    });
                }
            }
        }

        private void DeleteCellReferences(string bookName, LocationTypeRangeInfo rangeInfo, LocationCategory category, IEnumerable<int> cellReferenceRowIndices)
        {
            if (rangeInfo == null)
            {
                return;
            }

            // Collects every run's address here, so most deletes happen in one call after all runs
            // are known.
            StringBuilder deleteAddressBuilder = new StringBuilder();
            this.HandeCellReferenceDelete(bookName, rangeInfo, category, cellReferenceRowIndices, deleteAddressBuilder);
            if (deleteAddressBuilder.Length > 0)
            {
                // Delete ranges in batch when all delete locations have been deleted
                this.DeleteFromHiddenSheet(bookName, deleteAddressBuilder.ToString(), category);
            }
        }

        /// <summary>
        /// Walks ascending rows and merges consecutive ones into runs. For rows 5, 6, 7 and 10, the
        /// run 5–7 is appended when 10 breaks the sequence, and 10–10 is appended after the loop.
        /// prevRowDelete counts rows already removed by early flushes, and later indices are
        /// shifted up by that amount.
        /// </summary>
        private void HandeCellReferenceDelete(string bookName, LocationTypeRangeInfo rangeInfo, LocationCategory category, IEnumerable<int> cellReferenceRowIndices, StringBuilder deleteAddressBuilder)
        {
            int deleteCount = 0;
            int lastStartRow = 0;
            int lastEndRow = 0;
            int prevRowDelete = 0;
            foreach (int index in cellReferenceRowIndices)
            {
                deleteCount++;
                // Moves the original row to where it sits after the early deletions so far.
                int shiftEndRow = index - prevRowDelete;
                if (lastStartRow == 0)
                {
                    lastStartRow = shiftEndRow;
                }

                if (lastEndRow == 0)
                {
                    lastEndRow = shiftEndRow;
                }
                else
                {
                    if (shiftEndRow - lastEndRow != 1)
                    {
                        // Disconnected check, delete what we have so far and start over
                        int numReordersDeletes = this.HandleRangeDelete(bookName, deleteAddressBuilder, lastStartRow, rangeInfo.FormulaColumn, lastEndRow, rangeInfo.KeyColumn, deleteCount - 1, category);
                        prevRowDelete += numReordersDeletes;
                        // The early flush just removed rows above this one, so this row and the
                        // new run start move up by the same count.
                        shiftEndRow -= numReordersDeletes;
                        lastStartRow = shiftEndRow;
                    }

                    lastEndRow = shiftEndRow;
                }
            }

            if (lastStartRow == 0)
            {
                //Nothing to delete
                return;
            }

            // Handle anything that we have left over after removing all the disconnected ones
            this.HandleRangeDelete(bookName, deleteAddressBuilder, lastStartRow, rangeInfo.FormulaColumn, lastEndRow, rangeInfo.KeyColumn, deleteCount, category);
        }

        /// <summary>
        /// Appends one run's address. If the builder would reach
        /// RangeHelper.MaximumCellAddressLength, it first deletes what is already collected and
        /// moves this run up by the rows removed, capped at deleteCount − 1. It returns that shift.
        /// </summary>
        private int HandleRangeDelete(string bookName, StringBuilder deleteAddressBuilder, int startRow, int startColum, int endRow, int endColumn, int deleteCount, LocationCategory category)
        {
            int deleted = 0;
            string rangeAddress = ExcelAddressHelper.GetAddress(
            new CellAddress(startRow, startColum), new CellAddress(endRow, endColumn));
            if (deleteAddressBuilder.Length + rangeAddress.Length >= RangeHelper.MaximumCellAddressLength)
            {
                //Excel has a character max for ranges so we need to break it down.
                deleted = Math.Min(this.DeleteFromHiddenSheet(bookName, deleteAddressBuilder.ToString(), category), deleteCount - 1);
                deleteAddressBuilder.Clear();
                rangeAddress = ExcelAddressHelper.GetAddress(
                    new CellAddress(startRow - deleted, startColum), new CellAddress(endRow - deleted, endColumn));
            }

            this.AppendRangeAddress(deleteAddressBuilder, rangeAddress);
            return deleted;
        }

        private static IEnumerable<int> GetCellReferenceRowIndices(IEnumerable<CellReferenceLocationInfo> locations, Range range)
        {
            List<int> results = new List<int>();
            // A range that yields no two-dimensional Value array gives an empty result.
            if ((range?.Value as object[,]) is not object[,] valueArray)
            {
                return results;
            }

            // Keyed by location Key. ToDictionary throws if two locations in the group share a
            // key.
            var keyLocations = locations.ToDictionary(l => l.Key);
            int rangeStartRow = range.GetStartRow();
            for (int i = valueArray.GetLowerBound(0); i <= valueArray.GetUpperBound(0); i++)
            {
                // Stops scanning once there are as many rows as requested keys.
                if (results.Count == keyLocations.Count)
                {
                    //optimization
                    break;
                }

                string keyValue = valueArray[i, IdColumnIndex]?.ToString();
                if (!string.IsNullOrEmpty(keyValue)
                    && int.TryParse(keyValue, out var key)
                    && keyLocations.ContainsKey(key))
                {
                    int row = i + rangeStartRow - 1; // -1 because valueArray starts at 1.
                    results.Add(row);
                }
            }

            return results;
        }

        private void AppendRangeAddress(StringBuilder deleteAddressBuilder, string address)
        {
            if (deleteAddressBuilder.Length > 0)
            {
                // Areas are joined with the list separator, so the builder holds one multi-area
                // address.
                deleteAddressBuilder.Append(this.excelListSeperator);
            }

            deleteAddressBuilder.Append(address);
        }

        private int DeleteFromHiddenSheet(string bookName, string address, LocationCategory category)
        {
            var hiddenSheet = this.hiddenSheetHelper.GetHiddenSheet(bookName, category);
            // Resolves the whole multi-area address, so every collected run is deleted in one
            // shift-up operation. Row numbers in the address therefore refer to the sheet before
            // this deletion.
            Range rangeToDelete = hiddenSheet.Range[address];
            if (rangeToDelete == null)
            {
                Logger.WriteInformation("Couldn't find range to delete in the hidden sheet.");
                return 0;
            }

            // Divide by two because every row is a key and a formula.
            int deletedKeyCount = rangeToDelete.Count / 2;
            this.ExecuteNonCalculateAction(() =>
            {
                rangeToDelete.Delete(XlDeleteShiftDirection.xlShiftUp);
            });

            return deletedKeyCount;
        }

        /// <summary>
        /// Parses a stored formula into an address and an unquoted sheet name. For example, "='My
        /// Sheet'!$B$4" gives (4, 2), "='S'!$3:$3" gives (3, 0) and "='S'!$C:$C" gives (0, 3). Only
        /// the first half of a span is used.
        /// </summary>
        private static (CellAddress celladdress, string sheetName) GetLocationDetails(string formula)
        {
            MatchCollection matches = cellReferenceRegex.Matches(formula);
            if (matches.Count != 1)
            {
                // formula is empty, for some reason there are 2 cells, or a 3d xref (ie A1:B4)
                return (CellAddress.Empty, null);
            }

            Match match = matches[0];
            string linkedSheet = null;
            Group group = match.Groups[SheetRegexGroup];
            if (group.Success)
            {
                linkedSheet = group.Value;
                if (linkedSheet.StartsWith(SingleQuote, StringComparison.Ordinal))
                {
                    // Strips the outer quotes and turns doubled quotes back into one, undoing the
                    // escaping done by GetFormula.
                    linkedSheet = linkedSheet.Substring(1, linkedSheet.Length - 2).Replace("''", "'");
                }
            }

            group = match.Groups[RowRegexGroup];
            if (group.Success)
            {
                // This is a row link
                return (int.TryParse(group.Value, out var row) ? new CellAddress(row, 0) : CellAddress.Empty, linkedSheet);
            }

            group = match.Groups[ColumnRegexGroup];
            if (group.Success)
            {
                return (new CellAddress(0, GetColumnNumber(group.Value)), linkedSheet);
            }

            group = match.Groups[CellRegexGroup];
            if (!group.Success)
            {
                // Matched does not contain a cell
                return (CellAddress.Empty, linkedSheet);
            }

            var column = GetColumnNumber(match.Groups[CellColumnRegexGroup].Value);
            return (int.TryParse(match.Groups[CellRowRegexGroup].Value, out var cellRow) ? new CellAddress(cellRow, column) : CellAddress.Empty, linkedSheet);
        }

        /// <summary>
        /// Reads letters as a base-26 number with A = 1. For example, "AB" gives 2·1 + 1·26 = 28.
        /// Only uppercase A–Z give meaningful results.
        /// </summary>
        private static int GetColumnNumber(string name)
        {
            int number = 0;
            int pow = 1;
            for (int i = name.Length - 1; i >= 0; i--)
            {
                number += (name[i] - 'A' + 1) * pow;
                pow *= 26;
            }

            return number;
        }

        private static string GetFormula(IWorksheetClient sheet)
        {
            // Always quotes the name and doubles any quote inside it. For example, Bob's becomes
            // ='Bob''s'!.
            return new StringBuilder()
                .Append("=")
                .Append(SingleQuote)
                .Append(sheet.SheetName.Replace(SingleQuote, "''"))
                .Append(SingleQuote)
                .Append("!")
                .ToString();
        }

        private static CellLocationInfo CreateLocationInfo(
            string bookName,
            SheetInfo sheetInfo,
            CellAddress newCellAddress,
            LocationInfoIdentity identity,
            LocationCategory locationCategory)
        {
            // A row location keeps only the row and a column location only the column. An unknown
            // identity yields a cell location with an Empty address.
            if (identity == LocationInfo.RowLocationInfoIdentity)
            {
                return new RowLocationInfo(newCellAddress.Row, sheetInfo, bookName, locationCategory);
            }
            else if (identity == LocationInfo.ColumnLocationInfoIdentity)
            {
                return new ColumnLocationInfo(newCellAddress.Column, sheetInfo, bookName, locationCategory);
            }
            else if (identity == LocationInfo.CellLocationInfoIdentity)
            {
                return new CellLocationInfo(newCellAddress, sheetInfo, bookName, locationCategory);
            }

            return new CellLocationInfo(CellAddress.Empty, sheetInfo, bookName, locationCategory);
        }

        private static IEnumerable<LocationTypeRangeInfo> GetLocationTypeRange(Guid sheetKey, Worksheet hiddenSheet, bool create)
        {
            // The order row, column, cell sets the search order for every caller that walks all
            // blocks.
            return GetLocationTypeRange(sheetKey, hiddenSheet, create, LocationInfo.RowLocationInfoIdentity, LocationInfo.ColumnLocationInfoIdentity, LocationInfo.CellLocationInfoIdentity);
        }

        private static LocationTypeRangeInfo GetLocationTypeRange(Guid sheetKey, Worksheet hiddenSheet, bool create, LocationInfoIdentity locationIdentity)
        {
            var results = GetLocationTypeRange(sheetKey, hiddenSheet, create, new[] { locationIdentity });
            // Returns the block for one identity, or null when that identity has no block or no
            // data rows.
            return results?.FirstOrDefault();
        }

        /// <summary>
        /// Lazy iterator, so the hidden sheet is read only when enumerated. For each identity with
        /// a region, the end row is found with End(xlUp) from the sheet's last row in the formula
        /// column, and the key column is the next column.
        /// </summary>
        private static IEnumerable<LocationTypeRangeInfo> GetLocationTypeRange(Guid sheetKey, Worksheet hiddenSheet, bool create, params LocationInfoIdentity[] identities)
        {
            int maxRowsOnSheet = hiddenSheet.Rows.Count;
            foreach (LocationInfoIdentity identity in identities)
            {
                int? regionStartColumn = HiddenSheetHelper.GetRegionStartColumn(sheetKey, hiddenSheet, identity, create);
                if (!regionStartColumn.HasValue)
                {
                    continue;
                }

                Range maxRangeOfColumn = hiddenSheet.GetRange(maxRowsOnSheet, regionStartColumn.Value);
                Range bottom = maxRangeOfColumn.End[XlDirection.xlUp];
                int endRow = bottom.Row;
                if (endRow < BindingDataStartRow)
                {
                    // Row can't be smaller than existing data ignore this set of locations.
                    continue;
                }

                var rangeInfo = new LocationTypeRangeInfo
                {
                    StartRow = BindingDataStartRow,
                    EndRow = endRow,
                    FormulaColumn = regionStartColumn.Value,
                    KeyColumn = regionStartColumn.Value + 1,
                    LocationInfoIdentity = identity
                };
                yield return rangeInfo;
            }
        }

        /// <summary>
        /// Resume runs even if the action throws, so a failed edit does not leave change
        /// notifications switched off.
        /// </summary>
        private void ExecuteNonCalculateAction(Action action)
        {
            try
            {
                this.calculateSuppression.Suppress();
                action();
            }
            finally
            {
                this.calculateSuppression.Resume();
            }
        }

        /// <summary>
        /// Location of one block on the hidden sheet: data rows StartRow to EndRow, formulas in
        /// FormulaColumn and keys in the column after it.
        /// </summary>
        private class LocationTypeRangeInfo
        {
            public int StartRow { get; set; }

            public int EndRow { get; set; }

            public int FormulaColumn { get; set; }

            public int KeyColumn { get; set; }

            public LocationInfoIdentity LocationInfoIdentity { get; set; }

            /// <summary>
            /// Single-column address strings of the formula and key columns, pasted into the
            /// evaluated INDEX/MATCH formulas.
            /// </summary>
            public string FormulaAddress => ExcelAddressHelper.GetAddress(new CellAddress(this.StartRow, this.FormulaColumn), new CellAddress(this.EndRow, this.FormulaColumn));

            public string KeyAddress => ExcelAddressHelper.GetAddress(new CellAddress(this.StartRow, this.KeyColumn), new CellAddress(this.EndRow, this.KeyColumn));
        }

        /// <summary>
        /// Reports a recalculation of the location map sheet, whose formulas point at the tracked
        /// cells, as a cell reference change for its workbook. It does nothing while this class
        /// holds the suppression or while the calculation mode is changing.
        /// </summary>
        private void Sheet_Calculate(object sheet)
        {
            if (this.calculateSuppression.IsSuppressed
                || ExcelCalculationUtility.IsCalculationChanging)
            {
                return;
            }

            if (sheet is Worksheet worksheet
                && worksheet.Name.Equals(this.hiddenSheetHelper.DefaultHiddenSheetName))
            {
                if (worksheet.Parent is Workbook workbook)
                {
                    this.CellReferencesChanged?.Invoke(this, new CellReferencesChangedEventArgs(workbook.FullName));
                }
            }
        }
    }
}
