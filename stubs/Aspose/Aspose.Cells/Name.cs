// Stand-in for Aspose.Cells.Name and NameCollection: the defined names of a workbook read from .xlsx, with the
// cell area each one refers to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Aspose.Cells
{
    public class Name
    {
        // Sheet!$A$1:$C$5, 'My sheet'!A1, Sheet!$A:$C (whole columns) or Sheet!$1:$3 (whole rows).
        private static readonly Regex AreaPattern = new Regex(
            @"^(?:(?<sheet>'(?:[^']|'')+'|[^'!:]+)!)?(?:(?<c1>\$?[A-Z]{1,3})(?<r1>\$?\d+)(?::(?<c2>\$?[A-Z]{1,3})(?<r2>\$?\d+))?|(?<cc1>\$?[A-Z]{1,3}):(?<cc2>\$?[A-Z]{1,3})|(?<rr1>\$?\d+):(?<rr2>\$?\d+))$",
            RegexOptions.IgnoreCase);

        private readonly WorksheetCollection worksheets;
        private readonly string reference;
        private readonly Worksheet scope;

        internal Name(WorksheetCollection worksheets, string name, string reference, Worksheet scope, bool isVisible)
        {
            this.worksheets = worksheets;
            this.reference = reference ?? string.Empty;
            this.scope = scope;
            Text = scope == null ? name : QuoteSheetName(scope.Name) + "!" + name;
            IsVisible = isVisible;
        }

        /// <summary>The name; a name that belongs to one sheet is given as "Sheet!Name".</summary>
        public string Text { get; }

        /// <summary>The formula of the name, such as "=Sheet1!$A$1:$C$5".</summary>
        public string RefersTo => "=" + reference;

        public bool IsVisible { get; }

        /// <summary>
        /// The area the name refers to, or null when it refers to no single area of one sheet (a constant,
        /// a formula, several areas or a deleted reference).
        /// </summary>
        public Range GetRange()
        {
            var match = AreaPattern.Match(reference.Trim());
            if (!match.Success)
            {
                return null;
            }
            Worksheet sheet = scope;
            if (match.Groups["sheet"].Success)
            {
                var sheetName = match.Groups["sheet"].Value;
                if (sheetName.StartsWith("'"))
                {
                    sheetName = sheetName.Substring(1, sheetName.Length - 2).Replace("''", "'");
                }
                sheet = worksheets[sheetName];
            }
            if (sheet == null)
            {
                return null;
            }

            int firstRow, firstColumn, lastRow, lastColumn;
            if (match.Groups["c1"].Success)
            {
                firstColumn = CellsHelper.ColumnIndex(match.Groups["c1"].Value);
                firstRow = RowIndex(match.Groups["r1"].Value);
                lastColumn = match.Groups["c2"].Success ? CellsHelper.ColumnIndex(match.Groups["c2"].Value) : firstColumn;
                lastRow = match.Groups["r2"].Success ? RowIndex(match.Groups["r2"].Value) : firstRow;
            }
            else if (match.Groups["cc1"].Success)
            {
                firstColumn = CellsHelper.ColumnIndex(match.Groups["cc1"].Value);
                lastColumn = CellsHelper.ColumnIndex(match.Groups["cc2"].Value);
                firstRow = 0;
                lastRow = CellsHelper.MaxRows - 1;
            }
            else
            {
                firstRow = RowIndex(match.Groups["rr1"].Value);
                lastRow = RowIndex(match.Groups["rr2"].Value);
                firstColumn = 0;
                lastColumn = CellsHelper.MaxColumns - 1;
            }
            return new Range(sheet, Math.Min(firstRow, lastRow), Math.Min(firstColumn, lastColumn),
                Math.Abs(lastRow - firstRow) + 1, Math.Abs(lastColumn - firstColumn) + 1, Text);
        }

        private static int RowIndex(string text)
        {
            return int.Parse(text.TrimStart('$')) - 1;
        }

        private static string QuoteSheetName(string sheetName)
        {
            return Regex.IsMatch(sheetName, @"^[A-Za-z_][A-Za-z0-9_.]*$") ? sheetName : "'" + sheetName.Replace("'", "''") + "'";
        }
    }

    public class NameCollection : IEnumerable<Name>
    {
        private readonly List<Name> names = new List<Name>();

        internal NameCollection()
        {
        }

        public int Count => names.Count;

        public Name this[int index] => names[index];

        /// <summary>The name with this text (compared as Excel does, ignoring case), or null.</summary>
        public Name this[string text] => names.FirstOrDefault(n => string.Equals(n.Text, text, StringComparison.OrdinalIgnoreCase));

        internal void Add(Name name)
        {
            names.Add(name);
        }

        public IEnumerator<Name> GetEnumerator() => names.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
