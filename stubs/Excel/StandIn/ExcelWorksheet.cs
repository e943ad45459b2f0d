// Plain in-memory stand-in of an Excel worksheet: cells (values, formulas kept as text, number
// formats), hidden rows and columns, column widths, names, custom properties, auto filter, selection.
namespace OfficeStandIn.Excel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Office.Interop.Excel;

    /// <summary>The content of one cell.</summary>
    public class CellData
    {
        public object Value;
        public string Formula;
        public bool IsArray;
        public string NumberFormat;
        public bool Bold;
        public object FontColor;
        public object InteriorColor;
        public object InteriorColorIndex;
        public int Indent;

        internal bool IsEmpty => Value == null && Formula == null && NumberFormat == null && !Bold && FontColor == null
            && InteriorColor == null && InteriorColorIndex == null && Indent == 0;

        internal CellData Clone() => (CellData)MemberwiseClone();
    }

    public class ExcelWorksheet : Worksheet
    {
        public const int MaxRows = 1048576;
        public const int MaxColumns = 16384;
        public const double DefaultColumnWidth = 8.43;

        internal readonly Dictionary<(int Row, int Column), CellData> CellMap = new Dictionary<(int, int), CellData>();
        internal readonly HashSet<int> HiddenRows = new HashSet<int>();
        internal readonly HashSet<int> HiddenColumns = new HashSet<int>();
        internal readonly Dictionary<int, double> ColumnWidths = new Dictionary<int, double>();
        internal readonly List<ExcelCustomProperty> PropertyList = new List<ExcelCustomProperty>();
        private XlSheetVisibility visible = XlSheetVisibility.xlSheetVisible;
        private string name;

        internal ExcelWorksheet(ExcelWorkbook book, string name)
        {
            Book = book;
            this.name = name;
            Range = new IndexedProperty<Range>(a => GetRange(a[0], a[1]));
            SelectionRange = new ExcelRange(this, 1, 1, 1, 1);
        }

        public event DocEvents_SelectionChangeEventHandler SelectionChange;

        internal ExcelWorkbook Book { get; }

        internal ExcelRange SelectionRange { get; set; }

        internal ExcelAutoFilter Filter { get; set; }

        public Application Application => Book.App;

        public dynamic Parent => Book;

        public string Name
        {
            get => name;
            set
            {
                // Only a duplicate name is rejected here. Excel also rejects an empty name, a name
                // longer than 31 characters, and names containing : \ / ? * [ or ].
                if (Book.SheetList.Any(s => s != this && string.Equals(s.Name, value, StringComparison.OrdinalIgnoreCase)))
                {
                    throw ExcelRange.Error("A sheet named '" + value + "' already exists.");
                }

                name = value;
                Book.Saved = false;
            }
        }

        public int Index => Book.SheetList.IndexOf(this) + 1;

        public XlSheetVisibility Visible
        {
            get => visible;
            set
            {
                // There is no check for the last visible sheet, unlike Excel, which raises an
                // error when that sheet is hidden.
                visible = value;
                Book.Saved = false;

                // As in Excel, hiding the active sheet activates the nearest visible sheet.
                if (value != XlSheetVisibility.xlSheetVisible && Book.ActiveSheet == this)
                {
                    int index = Book.SheetList.IndexOf(this);
                    Book.SetActiveSheet(Book.SheetList.Where(s => s.Visible == XlSheetVisibility.xlSheetVisible)
                        .OrderBy(s => Math.Abs(Book.SheetList.IndexOf(s) - index)).FirstOrDefault() ?? this);
                }
            }
        }

        public dynamic Next => Index < Book.SheetList.Count ? Book.SheetList[Index] : null;

        public dynamic Previous => Index > 1 ? Book.SheetList[Index - 2] : null;

        public Range Cells => new ExcelRange(this, 1, 1, MaxRows, MaxColumns);

        public Range Rows => new ExcelRange(this, new[] { new Area(1, 1, MaxRows, MaxColumns) }, RangeMode.Rows);

        public Range Columns => new ExcelRange(this, new[] { new Area(1, 1, MaxRows, MaxColumns) }, RangeMode.Columns);

        /// <summary>From A1 (as Excel reports it for most sheets) to the last used cell; A1 when the sheet is empty.</summary>
        public Range UsedRange
        {
            get
            {
                List<(int Row, int Column)> used = CellMap.Where(c => !c.Value.IsEmpty).Select(c => c.Key).ToList();
                if (used.Count == 0)
                {
                    return new ExcelRange(this, 1, 1, 1, 1);
                }

                return new ExcelRange(this, used.Min(c => c.Row), used.Min(c => c.Column), used.Max(c => c.Row), used.Max(c => c.Column));
            }
        }

        public IndexedProperty<Range> Range { get; }

        public ExcelNames Names => new ExcelNames(Book, this);

        public CustomProperties CustomProperties => new ExcelCustomProperties(this);

        public AutoFilter AutoFilter => Filter;

        public bool AutoFilterMode
        {
            get => Filter != null;
            set
            {
                if (!value)
                {
                    Filter = null;
                }
            }
        }

        /// <summary>
        /// Settable in this stub, unlike Excel, where ProtectContents is read-only and changes only
        /// through Protect and Unprotect.
        /// </summary>
        public bool ProtectContents { get; set; }

        public bool DisplayPageBreaks { get; set; }

        /// <summary>Evaluates a reference, a name, or a formula of the lookup functions (see Evaluator).</summary>
        public dynamic Evaluate(object Name) => new Evaluator(this).Evaluate(Convert.ToString(Name));

        public void Activate() => Book.SetActiveSheet(this);

        /// <summary>
        /// Replace is ignored. In Excel, passing false adds the sheet to the current selection
        /// instead of replacing it.
        /// </summary>
        public void Select(object Replace = null) => Activate();

        public void Delete()
        {
            if (Book.SheetList.Count(s => s.Visible == XlSheetVisibility.xlSheetVisible && s != this) == 0 && Visible == XlSheetVisibility.xlSheetVisible)
            {
                throw ExcelRange.Error("A workbook must keep at least one visible sheet.");
            }

            Book.RemoveSheet(this);
        }

        public void Copy(object Before = null, object After = null) => new ExcelSheets(Book, new List<ExcelWorksheet> { this }).Copy(Before, After);

        public void Move(object Before = null, object After = null) => new ExcelSheets(Book, new List<ExcelWorksheet> { this }).Move(Before, After);

        /// <summary>The range named by an A1 address or a name; with two arguments, the range spanning both.</summary>
        internal ExcelRange GetRange(object cell1, object cell2)
        {
            ExcelRange first = cell1 as ExcelRange ?? ResolveAddress(Convert.ToString(cell1));
            if (cell2 == null || cell2 == System.Type.Missing)
            {
                return first;
            }

            ExcelRange second = cell2 as ExcelRange ?? ResolveAddress(Convert.ToString(cell2));
            Area a = first.AreaList[0], b = second.AreaList[0];
            return new ExcelRange(this, Math.Min(a.Row1, b.Row1), Math.Min(a.Column1, b.Column1), Math.Max(a.Row2, b.Row2), Math.Max(a.Column2, b.Column2));
        }

        internal ExcelRange ResolveAddress(string address)
        {
            ExcelName definedName = Book.NameList.FirstOrDefault(n => (n.Scope == null || n.Scope == this)
                && string.Equals(n.Name, address, StringComparison.OrdinalIgnoreCase));
            if (definedName != null)
            {
                return definedName.RefersToRange;
            }

            ExcelRange range = A1.ParseReference(Book, this, address);
            return range ?? throw ExcelRange.Error("'" + address + "' is not a valid reference.");
        }

        internal CellData GetCell(int row, int column) => CellMap.TryGetValue((row, column), out CellData cell) ? cell : null;

        internal CellData GetOrAddCell(int row, int column)
        {
            if (!CellMap.TryGetValue((row, column), out CellData cell))
            {
                cell = new CellData();
                CellMap[(row, column)] = cell;
            }

            return cell;
        }

        internal void OnSelectionChange(ExcelRange target) => SelectionChange?.Invoke(target);

        internal ExcelWorksheet CopyTo(ExcelWorkbook targetBook, string newName)
        {
            var copy = new ExcelWorksheet(targetBook, newName) { visible = visible, ProtectContents = ProtectContents };
            foreach (KeyValuePair<(int, int), CellData> cell in CellMap)
            {
                copy.CellMap[cell.Key] = cell.Value.Clone();
            }

            copy.HiddenRows.UnionWith(HiddenRows);
            copy.HiddenColumns.UnionWith(HiddenColumns);
            foreach (KeyValuePair<int, double> width in ColumnWidths)
            {
                copy.ColumnWidths[width.Key] = width.Value;
            }

            copy.PropertyList.AddRange(PropertyList.Select(p => new ExcelCustomProperty(copy, p.Name, p.Value)));
            foreach (ExcelName sheetName in Book.NameList.Where(n => n.Scope == this).ToList())
            {
                targetBook.NameList.Add(new ExcelName(targetBook, copy, sheetName.Name, sheetName.RefersTo.Replace(A1.QuoteSheetName(Name) + "!", A1.QuoteSheetName(newName) + "!")));
            }

            return copy;
        }
    }

    public class ExcelCustomProperties : CustomProperties
    {
        private readonly ExcelWorksheet sheet;

        internal ExcelCustomProperties(ExcelWorksheet sheet)
        {
            this.sheet = sheet;
        }

        public int Count => sheet.PropertyList.Count;

        /// <summary>Index is 1-based.</summary>
        public CustomProperty this[object Index] => sheet.PropertyList[Convert.ToInt32(Index) - 1];

        public CustomProperty Add(string Name, object Value)
        {
            var property = new ExcelCustomProperty(sheet, Name, Value);
            sheet.PropertyList.Add(property);
            sheet.Book.Saved = false;
            return property;
        }

        public IEnumerator GetEnumerator() => sheet.PropertyList.ToList().GetEnumerator();
    }

    public class ExcelCustomProperty : CustomProperty
    {
        private readonly ExcelWorksheet sheet;

        internal ExcelCustomProperty(ExcelWorksheet sheet, string name, object value)
        {
            this.sheet = sheet;
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        /// <summary>Kept as text, as in the file.</summary>
        public dynamic Value
        {
            get => ValueText;
            set => ValueText = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal string ValueText { get; set; }

        public void Delete()
        {
            sheet.PropertyList.Remove(this);
            sheet.Book.Saved = false;
        }
    }

    /// <summary>The defined names of a workbook (scope null) or of one sheet.</summary>
    public class ExcelNames : IEnumerable
    {
        private readonly ExcelWorkbook book;
        private readonly ExcelWorksheet scope;

        internal ExcelNames(ExcelWorkbook book, ExcelWorksheet scope)
        {
            this.book = book;
            this.scope = scope;
        }

        private IEnumerable<ExcelName> Items => scope == null ? book.NameList : book.NameList.Where(n => n.Scope == scope);

        public int Count => Items.Count();

        public ExcelName Item(object Index = null, object IndexLocal = null, object RefersTo = null)
        {
            object key = Index ?? IndexLocal;
            if (key is string text)
            {
                return Items.FirstOrDefault(n => string.Equals(n.Name, text, StringComparison.OrdinalIgnoreCase))
                    ?? throw ExcelRange.Error("No name '" + text + "' is defined.");
            }

            if (key != null)
            {
                return Items.ElementAt(Convert.ToInt32(key) - 1);
            }

            string refersTo = Convert.ToString(RefersTo);
            return Items.FirstOrDefault(n => n.RefersTo == refersTo) ?? throw ExcelRange.Error("No name refers to " + refersTo + ".");
        }

        public ExcelName Add(object Name = null, object RefersTo = null, object Visible = null)
        {
            // The name's text is not validated, unlike Excel, which rejects names with spaces or
            // names that read as cell references.
            string nameText = Convert.ToString(Name);
            string refersTo = RefersTo is ExcelRange range ? "=" + range.ExternalAddress(false) : Convert.ToString(RefersTo);
            ExcelName existing = book.NameList.FirstOrDefault(n => n.Scope == scope && string.Equals(n.Name, nameText, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                existing.RefersTo = refersTo;
                return existing;
            }

            var added = new ExcelName(book, scope, nameText, refersTo) { Visible = !(Visible is bool visible) || visible };
            book.NameList.Add(added);
            book.Saved = false;
            return added;
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class ExcelName
    {
        private readonly ExcelWorkbook book;

        internal ExcelName(ExcelWorkbook book, ExcelWorksheet scope, string name, string refersTo)
        {
            this.book = book;
            Scope = scope;
            Name = name;
            RefersTo = refersTo;
        }

        internal ExcelWorksheet Scope { get; }

        public string Name { get; set; }

        /// <summary>A formula, such as =Sheet1!$A$1:$B$2.</summary>
        public string RefersTo { get; set; }

        public ExcelRange RefersToRange
        {
            get
            {
                string reference = RefersTo.StartsWith("=", StringComparison.Ordinal) ? RefersTo.Substring(1) : RefersTo;
                return A1.ParseReference(book, Scope ?? book.ActiveWorksheet, reference)
                    ?? throw ExcelRange.Error("The name " + Name + " refers to no range.");
            }
        }

        public bool Visible { get; set; } = true;

        public void Delete()
        {
            book.NameList.Remove(this);
            book.Saved = false;
        }
    }

    public class ExcelAutoFilter : AutoFilter
    {
        internal ExcelAutoFilter(ExcelRange range)
        {
            FilterRange = range;
        }

        internal ExcelRange FilterRange { get; }

        internal readonly SortedDictionary<int, ExcelFilter> Columns = new SortedDictionary<int, ExcelFilter>();

        public Range Range => FilterRange;

        /// <summary>One filter for each column of the filtered range.</summary>
        public Filters Filters => new ExcelFilters(Enumerable.Range(1, FilterRange.AreaList[0].Columns)
            .Select(c => Columns.TryGetValue(c, out ExcelFilter filter) ? filter : new ExcelFilter()).ToList());

        /// <summary>Hides the rows whose values don't meet the "=value" criteria; other criteria are kept, not applied.</summary>
        public void ApplyFilter()
        {
            Area area = FilterRange.AreaList[0];
            ExcelWorksheet sheet = FilterRange.Sheet;
            for (int row = area.Row1 + 1; row <= area.Row2 && row <= sheet.UsedRange.Row + sheet.UsedRange.Rows.Count; row++)
            {
                bool shown = Columns.All(c => c.Value.Matches(sheet.GetCell(row, area.Column1 + c.Key - 1)?.Value));
                if (shown)
                {
                    sheet.HiddenRows.Remove(row);
                }
                else
                {
                    sheet.HiddenRows.Add(row);
                }
            }
        }

        public void ShowAllData()
        {
            Area area = FilterRange.AreaList[0];
            FilterRange.Sheet.HiddenRows.RemoveWhere(r => r > area.Row1 && r <= area.Row2);
            Columns.Clear();
        }
    }

    public class ExcelFilters : Filters
    {
        private readonly List<ExcelFilter> filters;

        internal ExcelFilters(List<ExcelFilter> filters)
        {
            this.filters = filters;
        }

        public int Count => filters.Count;

        public Filter this[int Index] => filters[Index - 1];

        public IEnumerator GetEnumerator() => filters.GetEnumerator();
    }

    public class ExcelFilter : Filter
    {
        public bool On { get; internal set; }

        public dynamic Criteria1 { get; internal set; }

        public dynamic Criteria2 { get; internal set; }

        public XlAutoFilterOperator Operator { get; internal set; } = XlAutoFilterOperator.xlAnd;

        internal bool Matches(object value)
        {
            return Operator == XlAutoFilterOperator.xlOr
                ? Matches(Criteria1 as string, value) || Matches(Criteria2 as string, value)
                : Matches(Criteria1 as string, value) && Matches(Criteria2 as string, value);
        }

        private static bool Matches(string criteria, object value)
        {
            if (criteria == null || !criteria.StartsWith("=", StringComparison.Ordinal))
            {
                return true;
            }

            return string.Equals(criteria.Substring(1), Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture), StringComparison.OrdinalIgnoreCase);
        }
    }
}
