// Plain in-memory stand-in of an Excel range: one or more rectangular areas of a worksheet, read and
// written cell by cell (values, formulas as text, number formats), with Excel's navigation (End,
// Offset, Resize), search (Find, SpecialCells) and row/column insertion and deletion.
namespace OfficeStandIn.Excel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using Microsoft.Office.Interop.Excel;

    /// <summary>A rectangle of cells, 1-based and inclusive.</summary>
    public struct Area
    {
        public Area(int row1, int column1, int row2, int column2)
        {
            Row1 = row1;
            Column1 = column1;
            Row2 = row2;
            Column2 = column2;
        }

        public int Row1 { get; }

        public int Column1 { get; }

        public int Row2 { get; }

        public int Column2 { get; }

        public int Rows => Row2 - Row1 + 1;

        public int Columns => Column2 - Column1 + 1;

        public bool IsEntireRows => Column1 == 1 && Column2 == ExcelWorksheet.MaxColumns;

        public bool IsEntireColumns => Row1 == 1 && Row2 == ExcelWorksheet.MaxRows;

        public bool Contains(int row, int column) => row >= Row1 && row <= Row2 && column >= Column1 && column <= Column2;
    }

    /// <summary>How a range counts, indexes and enumerates: by cell, by row or by column.</summary>
    public enum RangeMode
    {
        Cells,
        Rows,
        Columns
    }

    public class ExcelRange : Range
    {
        internal ExcelRange(ExcelWorksheet sheet, int row1, int column1, int row2, int column2)
            : this(sheet, new[] { new Area(row1, column1, row2, column2) })
        {
        }

        internal ExcelRange(ExcelWorksheet sheet, IEnumerable<Area> areas, RangeMode mode = RangeMode.Cells)
        {
            Sheet = sheet;
            AreaList = areas.Select(a => new Area(Math.Min(a.Row1, a.Row2), Math.Min(a.Column1, a.Column2), Math.Max(a.Row1, a.Row2), Math.Max(a.Column1, a.Column2))).ToList();
            Mode = mode;
            Address = new IndexedProperty<string>(a => GetAddress(a[0], a[1], a[3]));
            End = new IndexedProperty<Range>(a => GetEnd((XlDirection)Convert.ToInt32(a[0])));
            Offset = new IndexedProperty<Range>(a => GetOffset(ToInt(a[0], 0), ToInt(a[1], 0)));
            Resize = new IndexedProperty<Range>(a => GetResize(ToInt(a[0], First.Rows), ToInt(a[1], First.Columns)));
        }

        internal ExcelWorksheet Sheet { get; }

        internal List<Area> AreaList { get; }

        internal RangeMode Mode { get; }

        private Area First => AreaList[0];

        public Application Application => Sheet.Book.App;

        public dynamic Parent => Sheet;

        public Worksheet Worksheet => Sheet;

        /// <summary>
        /// By cell: [row, column] relative to the top left cell (beyond the range too), or [n] the n-th
        /// cell row by row; by row or column: [n] the n-th row or column.
        /// </summary>
        public dynamic this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                int index = Convert.ToInt32(RowIndex);
                if (ColumnIndex != null && ColumnIndex != System.Type.Missing)
                {
                    return CellAt(index, Convert.ToInt32(ColumnIndex));
                }

                switch (Mode)
                {
                    case RangeMode.Rows:
                        return new ExcelRange(Sheet, First.Row1 + index - 1, First.Column1, First.Row1 + index - 1, First.Column2);
                    case RangeMode.Columns:
                        return new ExcelRange(Sheet, First.Row1, First.Column1 + index - 1, First.Row2, First.Column1 + index - 1);
                    default:
                        int width = First.Columns;
                        return CellAt((index - 1) / width + 1, (index - 1) % width + 1);
                }
            }

            set => ((ExcelRange)this[RowIndex, ColumnIndex]).Value = value;
        }

        public int Row => First.Row1;

        public int Column => First.Column1;

        public int Count
        {
            get
            {
                switch (Mode)
                {
                    case RangeMode.Rows: return First.Rows;
                    case RangeMode.Columns: return First.Columns;
                    default: return (int)Math.Min(int.MaxValue, AreaList.Sum(a => (long)a.Rows * a.Columns));
                }
            }
        }

        public Range Cells => new ExcelRange(Sheet, AreaList);

        public Range Rows => new ExcelRange(Sheet, AreaList, RangeMode.Rows);

        public Range Columns => new ExcelRange(Sheet, AreaList, RangeMode.Columns);

        public Range EntireRow => new ExcelRange(Sheet, AreaList.Select(a => new Area(a.Row1, 1, a.Row2, ExcelWorksheet.MaxColumns)), RangeMode.Rows);

        public Range EntireColumn => new ExcelRange(Sheet, AreaList.Select(a => new Area(1, a.Column1, ExcelWorksheet.MaxRows, a.Column2)), RangeMode.Columns);

        public Areas Areas => new ExcelAreas(AreaList.Select(a => new ExcelRange(Sheet, new[] { a })).ToList());

        public IndexedProperty<string> Address { get; }

        public IndexedProperty<Range> End { get; }

        public IndexedProperty<Range> Offset { get; }

        public IndexedProperty<Range> Resize { get; }

        /// <summary>A value for one cell; a 1-based object[,] for several.</summary>
        public dynamic Value
        {
            get => Read(c => c?.Value);
            set => Write((object)value, (cell, v) => SetValue(cell, v));
        }

        public dynamic Value2
        {
            get => Read(c => c?.Value is DateTime date ? date.ToOADate() : c?.Value);
            set => Value = value;
        }

        /// <summary>
        /// NumberFormat is ignored here, so the text is the raw value as the current culture writes
        /// it, unlike Excel, which shows the formatted value.
        /// </summary>
        public dynamic Text => Convert.ToString(CellAt(1, 1).Read(c => c?.Value), CultureInfo.CurrentCulture) ?? string.Empty;

        /// <summary>The formula text of formula cells; the value (as Excel shows it in the formula bar) of others.</summary>
        public dynamic Formula
        {
            get => Read(c => c?.Formula ?? (c?.Value == null ? string.Empty : (object)Convert.ToString(c.Value, CultureInfo.InvariantCulture)));
            set => Write((object)value, (cell, v) => SetValue(cell, v));
        }

        public dynamic FormulaArray
        {
            get => CellAt(1, 1).Read(c => c?.Formula);
            set
            {
                string formula = Convert.ToString(value, CultureInfo.InvariantCulture);
                foreach ((int row, int column) in EnumerateCells())
                {
                    CellData cell = Sheet.GetOrAddCell(row, column);
                    cell.Formula = formula;
                    cell.IsArray = true;
                }

                Changed();
            }
        }

        public dynamic NumberFormat
        {
            get => Uniform(c => c?.NumberFormat ?? "General");
            set => ForEachCell(c => c.NumberFormat = Convert.ToString(value) == "General" ? null : Convert.ToString(value));
        }

        public dynamic HasFormula => Uniform(c => c?.Formula != null);

        public dynamic HasArray => Uniform(c => c?.IsArray == true);

        /// <summary>Whether all rows (or, for whole columns, all columns) of the range are hidden.</summary>
        public dynamic Hidden
        {
            get => ByColumns
                ? AreaList.All(a => Enumerable.Range(a.Column1, a.Columns).All(Sheet.HiddenColumns.Contains))
                : AreaList.All(a => Enumerable.Range(a.Row1, a.Rows).All(Sheet.HiddenRows.Contains));
            set
            {
                bool hide = value;
                foreach (Area a in AreaList)
                {
                    IEnumerable<int> numbers = ByColumns ? Enumerable.Range(a.Column1, a.Columns) : Enumerable.Range(a.Row1, a.Rows);
                    HashSet<int> set = ByColumns ? Sheet.HiddenColumns : Sheet.HiddenRows;
                    foreach (int n in numbers)
                    {
                        if (hide) set.Add(n); else set.Remove(n);
                    }
                }

                Sheet.Book.Saved = false;
                Sheet.Book.App.OnChanged();
            }
        }

        public dynamic ColumnWidth
        {
            get => Sheet.ColumnWidths.TryGetValue(First.Column1, out double width) ? width : ExcelWorksheet.DefaultColumnWidth;
            set
            {
                foreach (Area a in AreaList)
                {
                    for (int column = a.Column1; column <= a.Column2; column++)
                    {
                        Sheet.ColumnWidths[column] = Convert.ToDouble(value);
                    }
                }

                Sheet.Book.Saved = false;
            }
        }

        public dynamic IndentLevel
        {
            get => Uniform(c => c?.Indent ?? 0);
            set => ForEachCell(c => c.Indent = Convert.ToInt32(value));
        }

        public dynamic Name => Sheet.Book.NameList.FirstOrDefault(n => n.RefersTo == "=" + ExternalAddress(false));

        public Font Font => new ExcelFont(this);

        public Interior Interior => new ExcelInterior(this);

        /// <summary>
        /// The first cell, after After (or the top left cell), whose formula (xlFormulas) or value
        /// matches What, wholly or in part; * and ? are wildcards. Null when none matches.
        /// </summary>
        public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null, XlSearchDirection SearchDirection = XlSearchDirection.xlNext, object MatchCase = null)
        {
            if (What == null)
            {
                return null;
            }

            bool whole = LookAt is XlLookAt lookAt ? lookAt == XlLookAt.xlWhole : LookAt is int look && look == (int)XlLookAt.xlWhole;
            bool formulas = !(LookIn is XlFindLookIn lookIn) || lookIn == XlFindLookIn.xlFormulas;
            string pattern = Regex.Escape(Convert.ToString(What, CultureInfo.InvariantCulture)).Replace(@"\*", ".*").Replace(@"\?", ".");
            var regex = new Regex(whole ? "^" + pattern + "$" : pattern, MatchCase is bool caseSensitive && caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);

            List<(int Row, int Column)> candidates = Sheet.CellMap
                .Where(c => AreaList.Any(a => a.Contains(c.Key.Row, c.Key.Column)))
                .Select(c => c.Key).OrderBy(k => k.Row).ThenBy(k => k.Column).ToList();
            // Without After, the top left cell is looked at first, unlike Excel, which starts
            // after it and looks at it last. SearchOrder and SearchDirection are ignored, so the
            // search always runs forward row by row, and ~ does not escape a wildcard as it does
            // in Excel.
            if (After is ExcelRange after)
            {
                (int row, int column) start = (after.Row, after.Column);
                candidates = candidates.SkipWhile(k => k.Row < start.row || k.Row == start.row && k.Column <= start.column)
                    .Concat(candidates.TakeWhile(k => k.Row < start.row || k.Row == start.row && k.Column <= start.column)).ToList();
            }

            foreach ((int row, int column) in candidates)
            {
                CellData cell = Sheet.GetCell(row, column);
                string text = formulas && cell.Formula != null ? cell.Formula : Convert.ToString(cell.Value, CultureInfo.InvariantCulture);
                if (text != null && regex.IsMatch(text))
                {
                    return CellRange(row, column);
                }
            }

            return null;
        }

        /// <summary>The formula, constant (of the given kind) or visible cells of the range; throws when there are none.</summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            var kinds = Value == null || Value == System.Type.Missing ? (XlSpecialCellsValue)23 : (XlSpecialCellsValue)Convert.ToInt32(Value);
            List<Area> found;
            if (Type == XlCellType.xlCellTypeVisible)
            {
                found = EnumerateCells(false).Where(k => !Sheet.HiddenRows.Contains(k.Row) && !Sheet.HiddenColumns.Contains(k.Column))
                    .Select(k => new Area(k.Row, k.Column, k.Row, k.Column)).ToList();
            }
            else
            {
                // Only the formula, constant, blank and visible types are handled here. Any other
                // type, such as xlCellTypeLastCell, finds nothing and so throws, unlike Excel.
                // Blanks are only stored cells that are empty, where Excel takes every empty cell
                // of the used range.
                found = Sheet.CellMap.Where(c => AreaList.Any(a => a.Contains(c.Key.Row, c.Key.Column)))
                    .Where(c => Type == XlCellType.xlCellTypeFormulas ? c.Value.Formula != null
                        : Type == XlCellType.xlCellTypeConstants ? c.Value.Formula == null && c.Value.Value != null && IsKind(c.Value.Value, kinds)
                        : Type == XlCellType.xlCellTypeBlanks ? c.Value.Formula == null && c.Value.Value == null
                        : false)
                    .Select(c => c.Key).OrderBy(k => k.Row).ThenBy(k => k.Column)
                    .Select(k => new Area(k.Row, k.Column, k.Row, k.Column)).ToList();
            }

            if (found.Count == 0)
            {
                throw Error("No cells were found.");
            }

            return new ExcelRange(Sheet, found);
        }

        /// <summary>Inserts cells (whole rows or columns for such ranges), shifting the others down or right.</summary>
        public dynamic Insert(object Shift = null, object CopyOrigin = null)
        {
            bool right = Shift != null && Shift != System.Type.Missing && Convert.ToInt32(Shift) == (int)XlInsertShiftDirection.xlShiftToRight;
            Area a = First;
            // With no Shift, cells move down unless the range is whole columns, unlike Excel,
            // which picks the direction from the shape of the range. CopyOrigin is ignored, and
            // only the first area is inserted.
            if (a.IsEntireColumns && !a.IsEntireRows || right)
            {
                ShiftCells(a.Row1, a.Row2, a.Column1, a.Columns, false);
            }
            else
            {
                ShiftCells(a.Column1, a.Column2, a.Row1, a.Rows, true);
            }

            Changed();
            return true;
        }

        /// <summary>Deletes the cells (whole rows or columns for such ranges), shifting the others up or left.</summary>
        public dynamic Delete(object Shift = null)
        {
            // With no Shift, cells move up unless the range is whole columns, unlike Excel, which
            // picks the direction from the shape of the range.
            bool left = Shift != null && Shift != System.Type.Missing && Convert.ToInt32(Shift) == (int)XlDeleteShiftDirection.xlShiftToLeft;
            // Each area is deleted, the last one first, so that a deletion does not move the
            // areas still to be deleted.
            foreach (Area a in AreaList.OrderByDescending(x => x.IsEntireColumns && !x.IsEntireRows || left ? x.Column1 : x.Row1).ToList())
            {
                if (a.IsEntireColumns && !a.IsEntireRows || left)
                {
                    ShiftCells(a.Row1, a.Row2, a.Column1, -a.Columns, false);
                }
                else
                {
                    ShiftCells(a.Column1, a.Column2, a.Row1, -a.Rows, true);
                }
            }

            Changed();
            return true;
        }

        public dynamic Clear()
        {
            foreach (Area a in AreaList)
            {
                foreach ((int, int) key in Sheet.CellMap.Keys.Where(k => a.Contains(k.Row, k.Column)).ToList())
                {
                    Sheet.CellMap.Remove(key);
                }
            }

            Changed();
            return true;
        }

        public dynamic ClearContents()
        {
            ForEachExistingCell(c =>
            {
                c.Value = null;
                c.Formula = null;
                c.IsArray = false;
            });
            Changed();
            return true;
        }

        /// <summary>Selects the range (activating its sheet), as the user would.</summary>
        public dynamic Select()
        {
            Sheet.Activate();
            Sheet.SelectionRange = this;
            Sheet.Book.App.OnSelectionChange(Sheet, this);
            return true;
        }

        /// <summary>
        /// Activate always selects the whole range here. In Excel, activating a cell inside the
        /// current selection only moves the active cell and keeps the selection.
        /// </summary>
        public dynamic Activate() => Select();

        /// <summary>Widens the columns to their longest text.</summary>
        public dynamic AutoFit()
        {
            // The width is the character count plus one, at least the default width, unlike Excel,
            // which measures the text in its font.
            foreach (int column in AreaList.SelectMany(a => Enumerable.Range(a.Column1, a.Columns)).Distinct())
            {
                int longest = Sheet.CellMap.Where(c => c.Key.Column == column)
                    .Select(c => (Convert.ToString(c.Value.Value, CultureInfo.CurrentCulture) ?? string.Empty).Length).DefaultIfEmpty(0).Max();
                Sheet.ColumnWidths[column] = Math.Max(ExcelWorksheet.DefaultColumnWidth, longest + 1);
            }

            return true;
        }

        public dynamic FillDown() => Fill(true, false);

        public dynamic FillUp() => Fill(true, true);

        public dynamic FillRight() => Fill(false, false);

        public dynamic FillLeft() => Fill(false, true);

        /// <summary>Sets (or, with no field, removes) the auto filter of the range's sheet and applies it.</summary>
        public dynamic AutoFilter(object Field = null, object Criteria1 = null, XlAutoFilterOperator Operator = XlAutoFilterOperator.xlAnd, object Criteria2 = null, object VisibleDropDown = null)
        {
            if (Field == null || Field == System.Type.Missing)
            {
                Sheet.Filter = Sheet.Filter == null ? new ExcelAutoFilter(this) : null;
                return true;
            }

            if (Sheet.Filter == null)
            {
                Sheet.Filter = new ExcelAutoFilter(this);
            }

            int column = Convert.ToInt32(Field);
            Sheet.Filter.Columns[column] = new ExcelFilter
            {
                On = true,
                Criteria1 = Criteria1 == System.Type.Missing ? null : Criteria1,
                Criteria2 = Criteria2 == System.Type.Missing ? null : Criteria2,
                Operator = Operator
            };
            Sheet.Filter.ApplyFilter();
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            switch (Mode)
            {
                case RangeMode.Rows:
                    return Enumerable.Range(1, First.Rows).Select(i => this[i]).GetEnumerator();
                case RangeMode.Columns:
                    return Enumerable.Range(1, First.Columns).Select(i => this[i]).GetEnumerator();
                default:
                    return EnumerateCells().Select(k => (object)CellRange(k.Row, k.Column)).GetEnumerator();
            }
        }

        /// <summary>The address with sheet name, such as Sheet1!$A$1:$B$2 (with the workbook name when external).</summary>
        internal string ExternalAddress(bool withBook)
        {
            return (withBook ? "[" + Sheet.Book.Name + "]" : string.Empty) + A1.QuoteSheetName(Sheet.Name) + "!" + GetAddress(null, null, null);
        }

        internal ExcelRange CellAt(int row, int column) => CellRange(First.Row1 + row - 1, First.Column1 + column - 1);

        internal static COMException Error(string message) => new COMException(message, unchecked((int)0x800A03EC));

        private bool ByColumns => Mode == RangeMode.Columns || First.IsEntireColumns && !First.IsEntireRows;

        private ExcelRange CellRange(int row, int column) => new ExcelRange(Sheet, row, column, row, column);

        private string GetAddress(object rowAbsolute, object columnAbsolute, object external)
        {
            bool absRow = !(rowAbsolute is bool r) || r;
            bool absColumn = !(columnAbsolute is bool c) || c;
            string address = string.Join(",", AreaList.Select(a => A1.Format(a, absRow, absColumn)));
            return external is bool e && e ? "[" + Sheet.Book.Name + "]" + A1.QuoteSheetName(Sheet.Name) + "!" + address : address;
        }

        /// <summary>Where Ctrl+arrow leads from the top left cell.</summary>
        private Range GetEnd(XlDirection direction)
        {
            int dRow = direction == XlDirection.xlUp ? -1 : direction == XlDirection.xlDown ? 1 : 0;
            int dColumn = direction == XlDirection.xlToLeft ? -1 : direction == XlDirection.xlToRight ? 1 : 0;
            int row = First.Row1, column = First.Column1;
            bool Filled(int r, int c) => Sheet.GetCell(r, c) is CellData cell && (cell.Value != null || cell.Formula != null);
            bool Inside(int r, int c) => r >= 1 && r <= ExcelWorksheet.MaxRows && c >= 1 && c <= ExcelWorksheet.MaxColumns;

            if (Filled(row, column) && Inside(row + dRow, column + dColumn) && Filled(row + dRow, column + dColumn))
            {
                while (Inside(row + dRow, column + dColumn) && Filled(row + dRow, column + dColumn))
                {
                    row += dRow;
                    column += dColumn;
                }

                return CellRange(row, column);
            }

            // Jump to the next filled cell, or to the sheet's edge. Only filled cells are looked at.
            IEnumerable<(int Row, int Column)> ahead = Sheet.CellMap.Where(c => c.Value.Value != null || c.Value.Formula != null).Select(c => c.Key)
                .Where(k => dRow != 0 ? k.Column == column && Math.Sign(k.Row - row) == dRow : k.Row == row && Math.Sign(k.Column - column) == dColumn);
            if (ahead.Any())
            {
                (int Row, int Column) next = ahead.OrderBy(k => Math.Abs(k.Row - row) + Math.Abs(k.Column - column)).First();
                return CellRange(next.Row, next.Column);
            }

            return CellRange(dRow < 0 ? 1 : dRow > 0 ? ExcelWorksheet.MaxRows : row, dColumn < 0 ? 1 : dColumn > 0 ? ExcelWorksheet.MaxColumns : column);
        }

        private Range GetOffset(int rows, int columns)
        {
            if (AreaList.Any(a => a.Row1 + rows < 1 || a.Column1 + columns < 1 || a.Row2 + rows > ExcelWorksheet.MaxRows || a.Column2 + columns > ExcelWorksheet.MaxColumns))
            {
                throw Error("The offset leaves the sheet.");
            }

            return new ExcelRange(Sheet, AreaList.Select(a => new Area(a.Row1 + rows, a.Column1 + columns, a.Row2 + rows, a.Column2 + columns)), Mode);
        }

        private Range GetResize(int rows, int columns)
        {
            if (rows < 1 || columns < 1)
            {
                throw Error("A range has at least one row and one column.");
            }

            return new ExcelRange(Sheet, First.Row1, First.Column1, First.Row1 + rows - 1, First.Column1 + columns - 1);
        }

        private static int ToInt(object value, int missing) => value == null || value == System.Type.Missing ? missing : Convert.ToInt32(value);

        /// <summary>The cells of the range, row by row; for huge ranges only the cells that hold something.</summary>
        private IEnumerable<(int Row, int Column)> EnumerateCells(bool onlyStoredWhenHuge = true)
        {
            foreach (Area a in AreaList)
            {
                if ((long)a.Rows * a.Columns > 1000000)
                {
                    foreach ((int, int) key in Sheet.CellMap.Keys.Where(k => a.Contains(k.Row, k.Column)).OrderBy(k => k.Row).ThenBy(k => k.Column).ToList())
                    {
                        yield return key;
                    }

                    continue;
                }

                for (int row = a.Row1; row <= a.Row2; row++)
                {
                    for (int column = a.Column1; column <= a.Column2; column++)
                    {
                        yield return (row, column);
                    }
                }
            }
        }

        /// <summary>One value for one cell; a 1-based array over the first area for several.</summary>
        private object Read(Func<CellData, object> read)
        {
            Area a = First;
            if (a.Rows == 1 && a.Columns == 1)
            {
                return read(Sheet.GetCell(a.Row1, a.Column1));
            }

            int rows = Math.Min(a.Rows, Math.Max(1, Sheet.UsedRange.Row + Sheet.UsedRange.Rows.Count - a.Row1));
            int columns = Math.Min(a.Columns, Math.Max(1, Sheet.UsedRange.Column + Sheet.UsedRange.Columns.Count - a.Column1));
            if ((long)a.Rows * a.Columns <= 1000000)
            {
                rows = a.Rows;
                columns = a.Columns;
            }

            var values = (object[,])Array.CreateInstance(typeof(object), new[] { rows, columns }, new[] { 1, 1 });
            for (int row = 1; row <= rows; row++)
            {
                for (int column = 1; column <= columns; column++)
                {
                    values[row, column] = read(Sheet.GetCell(a.Row1 + row - 1, a.Column1 + column - 1));
                }
            }

            return values;
        }

        /// <summary>An array fills the cells from its first element; any other value goes into every cell.</summary>
        private void Write(object value, Action<CellData, object> write)
        {
            if (value is Array array && array.Rank == 2)
            {
                int rowBase = array.GetLowerBound(0), columnBase = array.GetLowerBound(1);
                Area a = First;
                for (int row = 0; row < Math.Min(a.Rows, array.GetLength(0)); row++)
                {
                    for (int column = 0; column < Math.Min(a.Columns, array.GetLength(1)); column++)
                    {
                        write(Sheet.GetOrAddCell(a.Row1 + row, a.Column1 + column), array.GetValue(rowBase + row, columnBase + column));
                    }
                }
            }
            else if (value is Array line && line.Rank == 1)
            {
                int index = line.GetLowerBound(0);
                Area a = First;
                for (int column = 0; column < Math.Min(a.Columns, line.Length); column++)
                {
                    write(Sheet.GetOrAddCell(a.Row1, a.Column1 + column), line.GetValue(index + column));
                }
            }
            else
            {
                foreach ((int row, int column) in EnumerateCells())
                {
                    write(Sheet.GetOrAddCell(row, column), value);
                }
            }

            Changed();
        }

        /// <summary>Text starting with = is a formula (kept as text); numbers in text become numbers, as Excel takes them.</summary>
        private static void SetValue(CellData cell, object value)
        {
            cell.IsArray = false;
            if (value is string text && text.StartsWith("=", StringComparison.Ordinal) && text.Length > 1)
            {
                // The formula is kept as text and never calculated, so the cell's Value stays
                // null, unlike Excel, which computes the formula and gives its result as the
                // value.
                cell.Formula = text;
                cell.Value = null;
                return;
            }

            cell.Formula = null;
            if (value is string quoted && quoted.StartsWith("'", StringComparison.Ordinal))
            {
                // A leading apostrophe is Excel's text prefix: the rest is kept as text.
                cell.Value = quoted.Length > 1 ? quoted.Substring(1) : null;
            }
            else if (value is string number && double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) && number.Trim().Length > 0)
            {
                cell.Value = parsed;
            }
            else if (value is string empty && empty.Length == 0 || value is DBNull)
            {
                cell.Value = null;
            }
            else if (value is int || value is long || value is float || value is decimal || value is short)
            {
                cell.Value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            else
            {
                cell.Value = value;
            }
        }

        /// <summary>The common value of the cells, or null when they differ.</summary>
        private object Uniform(Func<CellData, object> read)
        {
            object first = null;
            bool isFirst = true;
            foreach ((int row, int column) in EnumerateCells())
            {
                object value = read(Sheet.GetCell(row, column));
                if (isFirst)
                {
                    first = value;
                    isFirst = false;
                }
                else if (!Equals(first, value))
                {
                    return null;
                }
            }

            return first;
        }

        private void ForEachCell(Action<CellData> change)
        {
            foreach ((int row, int column) in EnumerateCells())
            {
                change(Sheet.GetOrAddCell(row, column));
            }

            Sheet.Book.Saved = false;
            Sheet.Book.App.OnChanged();
        }

        internal void ForEachExistingCell(Action<CellData> change)
        {
            foreach (KeyValuePair<(int Row, int Column), CellData> cell in Sheet.CellMap.Where(c => AreaList.Any(a => a.Contains(c.Key.Row, c.Key.Column))).ToList())
            {
                change(cell.Value);
            }

            Sheet.Book.Saved = false;
        }

        private void Changed()
        {
            Sheet.Book.Saved = false;
            Sheet.Book.App.OnSheetChange(Sheet, this);
        }

        /// <summary>
        /// Moves cells by count rows (byRows) or columns, from position start on, within the columns (or
        /// rows) from..to; cells deleted by a negative count are dropped. Hidden rows/columns move along.
        /// </summary>
        private void ShiftCells(int from, int to, int start, int count, bool byRows)
        {
            var moved = new Dictionary<(int, int), CellData>();
            foreach (KeyValuePair<(int Row, int Column), CellData> cell in Sheet.CellMap.ToList())
            {
                int position = byRows ? cell.Key.Row : cell.Key.Column;
                int across = byRows ? cell.Key.Column : cell.Key.Row;
                if (across < from || across > to || position < start)
                {
                    continue;
                }

                Sheet.CellMap.Remove(cell.Key);
                if (count < 0 && position < start - count)
                {
                    continue;
                }

                int target = position + count;
                if (target >= 1 && target <= (byRows ? ExcelWorksheet.MaxRows : ExcelWorksheet.MaxColumns))
                {
                    moved[byRows ? (target, cell.Key.Column) : (cell.Key.Row, target)] = cell.Value;
                }
            }

            foreach (KeyValuePair<(int, int), CellData> cell in moved)
            {
                Sheet.CellMap[cell.Key] = cell.Value;
            }

            bool whole = byRows ? from == 1 && to == ExcelWorksheet.MaxColumns : from == 1 && to == ExcelWorksheet.MaxRows;
            if (whole)
            {
                HashSet<int> hidden = byRows ? Sheet.HiddenRows : Sheet.HiddenColumns;
                List<int> shifted = hidden.Where(h => h >= start && (count > 0 || h >= start - count)).Select(h => h + count).ToList();
                hidden.RemoveWhere(h => h >= start);
                hidden.UnionWith(shifted);
            }
        }

        /// <summary>Copies the edge row (or column) of each area over the others, moving relative references along.</summary>
        private dynamic Fill(bool down, bool reverse)
        {
            foreach (Area a in AreaList)
            {
                int sourceLine = down ? (reverse ? a.Row2 : a.Row1) : (reverse ? a.Column2 : a.Column1);
                int lines = down ? a.Rows : a.Columns;
                for (int i = 0; i < lines; i++)
                {
                    int line = (down ? a.Row1 : a.Column1) + i;
                    if (line == sourceLine)
                    {
                        continue;
                    }

                    int across1 = down ? a.Column1 : a.Row1, across2 = down ? a.Column2 : a.Row2;
                    for (int across = across1; across <= across2; across++)
                    {
                        CellData source = down ? Sheet.GetCell(sourceLine, across) : Sheet.GetCell(across, sourceLine);
                        (int, int) key = down ? (line, across) : (across, line);
                        if (source == null)
                        {
                            Sheet.CellMap.Remove(key);
                            continue;
                        }

                        CellData copy = source.Clone();
                        if (copy.Formula != null)
                        {
                            copy.Formula = A1.MoveRelativeReferences(copy.Formula, down ? line - sourceLine : 0, down ? 0 : line - sourceLine);
                        }

                        Sheet.CellMap[key] = copy;
                    }
                }
            }

            Changed();
            return true;
        }

        private static bool IsKind(object value, XlSpecialCellsValue kinds)
        {
            if (value is double || value is DateTime) return (kinds & XlSpecialCellsValue.xlNumbers) != 0;
            if (value is bool) return (kinds & XlSpecialCellsValue.xlLogical) != 0;
            if (value is int) return (kinds & XlSpecialCellsValue.xlErrors) != 0;
            return (kinds & XlSpecialCellsValue.xlTextValues) != 0;
        }

        private sealed class ExcelFont : Font
        {
            private readonly ExcelRange range;

            internal ExcelFont(ExcelRange range)
            {
                this.range = range;
            }

            public dynamic Bold
            {
                get => range.Uniform(c => c?.Bold ?? false);
                set => range.ForEachCell(c => c.Bold = value);
            }

            public dynamic Color
            {
                get => range.Uniform(c => c?.FontColor ?? 0d);
                set => range.ForEachCell(c => c.FontColor = value);
            }
        }

        private sealed class ExcelInterior : Interior
        {
            private readonly ExcelRange range;

            internal ExcelInterior(ExcelRange range)
            {
                this.range = range;
            }

            public dynamic Color
            {
                get => range.Uniform(c => c?.InteriorColor ?? 16777215d);
                set => range.ForEachCell(c => c.InteriorColor = value);
            }

            public dynamic ColorIndex
            {
                get => range.Uniform(c => c?.InteriorColorIndex ?? (object)(int)XlColorIndex.xlColorIndexNone);
                set => range.ForEachCell(c => c.InteriorColorIndex = (int)value);
            }
        }
    }

    public class ExcelAreas : Areas
    {
        private readonly List<ExcelRange> areas;

        internal ExcelAreas(List<ExcelRange> areas)
        {
            this.areas = areas;
        }

        public int Count => areas.Count;

        public Range this[int Index] => areas[Index - 1];

        public IEnumerator GetEnumerator() => areas.GetEnumerator();
    }
}
