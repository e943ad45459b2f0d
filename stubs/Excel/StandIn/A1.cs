// A1 references of the Excel stand-in: formatting and parsing addresses, and a small evaluator for
// the references, names and lookup functions (INDEX, MATCH, FORMULATEXT) the add-ins evaluate.
namespace OfficeStandIn.Excel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    internal static class A1
    {
        private static readonly Regex CellPattern = new Regex(@"^(\$?)([A-Za-z]{1,3})(\$?)(\d+)$");
        private static readonly Regex RowPattern = new Regex(@"^\$?(\d+)$");
        private static readonly Regex ColumnPattern = new Regex(@"^\$?([A-Za-z]{1,3})$");
        private static readonly Regex RelativeReference = new Regex(@"(?<![A-Za-z0-9_!\]'""])(\$?)([A-Za-z]{1,3})(\$?)(\d+)(?![A-Za-z0-9_(])");

        public static string ColumnName(int column)
        {
            var name = new StringBuilder();
            for (; column > 0; column = (column - 1) / 26)
            {
                name.Insert(0, (char)('A' + (column - 1) % 26));
            }

            return name.ToString();
        }

        public static int ColumnNumber(string name) => name.ToUpperInvariant().Aggregate(0, (n, c) => n * 26 + c - 'A' + 1);

        public static string Format(Area a, bool absRow = true, bool absColumn = true)
        {
            string r = absRow ? "$" : string.Empty, c = absColumn ? "$" : string.Empty;
            if (a.IsEntireRows && !a.IsEntireColumns)
            {
                return r + a.Row1 + ":" + r + a.Row2;
            }

            if (a.IsEntireColumns && !a.IsEntireRows)
            {
                return c + ColumnName(a.Column1) + ":" + c + ColumnName(a.Column2);
            }

            string first = c + ColumnName(a.Column1) + r + a.Row1;
            return a.Rows == 1 && a.Columns == 1 ? first : first + ":" + c + ColumnName(a.Column2) + r + a.Row2;
        }

        public static string QuoteSheetName(string name) => Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_.]*$") ? name : "'" + name.Replace("'", "''") + "'";

        /// <summary>A reference such as A1, $A$1:$B$2, 1:3, A:C, Sheet1!A1 or 'My sheet'!A1:B2,C3 (areas by comma); null when not one.</summary>
        public static ExcelRange ParseReference(ExcelWorkbook book, ExcelWorksheet sheet, string reference)
        {
            if (string.IsNullOrWhiteSpace(reference))
            {
                return null;
            }

            reference = reference.Trim();
            int bang = reference.LastIndexOf('!');
            if (bang > 0)
            {
                string sheetName = reference.Substring(0, bang);
                if (sheetName.StartsWith("'", StringComparison.Ordinal))
                {
                    sheetName = sheetName.Substring(1, sheetName.Length - 2).Replace("''", "'");
                }

                // The [book] prefix is dropped, so an external reference resolves to a sheet of
                // this workbook, while Excel would look in the named book.
                sheetName = Regex.Replace(sheetName, @"^\[[^\]]*\]", string.Empty);
                sheet = book.SheetList.FirstOrDefault(s => string.Equals(s.Name, sheetName, StringComparison.OrdinalIgnoreCase));
                reference = reference.Substring(bang + 1);
            }

            if (sheet == null)
            {
                return null;
            }

            var areas = new List<Area>();
            foreach (string part in reference.Split(','))
            {
                string[] ends = part.Trim().Split(':');
                if (ends.Length == 1 && ParseCell(ends[0], out int row, out int column))
                {
                    areas.Add(new Area(row, column, row, column));
                }
                else if (ends.Length == 2 && ParseCell(ends[0], out int row1, out int column1) && ParseCell(ends[1], out int row2, out int column2))
                {
                    areas.Add(new Area(Math.Min(row1, row2), Math.Min(column1, column2), Math.Max(row1, row2), Math.Max(column1, column2)));
                }
                else if (ends.Length == 2 && RowPattern.IsMatch(ends[0]) && RowPattern.IsMatch(ends[1]))
                {
                    int first = int.Parse(RowPattern.Match(ends[0]).Groups[1].Value, CultureInfo.InvariantCulture);
                    int last = int.Parse(RowPattern.Match(ends[1]).Groups[1].Value, CultureInfo.InvariantCulture);
                    areas.Add(new Area(Math.Min(first, last), 1, Math.Max(first, last), ExcelWorksheet.MaxColumns));
                }
                else if (ends.Length == 2 && ColumnPattern.IsMatch(ends[0]) && ColumnPattern.IsMatch(ends[1]))
                {
                    int first = ColumnNumber(ColumnPattern.Match(ends[0]).Groups[1].Value);
                    int last = ColumnNumber(ColumnPattern.Match(ends[1]).Groups[1].Value);
                    areas.Add(new Area(1, Math.Min(first, last), ExcelWorksheet.MaxRows, Math.Max(first, last)));
                }
                else
                {
                    return null;
                }
            }

            return new ExcelRange(sheet, areas);
        }

        public static bool ParseCell(string text, out int row, out int column)
        {
            Match match = CellPattern.Match(text.Trim());
            row = column = 0;
            if (!match.Success)
            {
                return false;
            }

            column = ColumnNumber(match.Groups[2].Value);
            row = int.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture);
            return row >= 1 && row <= ExcelWorksheet.MaxRows && column >= 1 && column <= ExcelWorksheet.MaxColumns;
        }

        /// <summary>Moves the relative parts of the A1 references in a formula by the given rows and columns (as a fill does).</summary>
        public static string MoveRelativeReferences(string formula, int rows, int columns)
        {
            string[] pieces = formula.Split('"');
            for (int i = 0; i < pieces.Length; i += 2)
            {
                pieces[i] = RelativeReference.Replace(pieces[i], m =>
                {
                    int column = ColumnNumber(m.Groups[2].Value) + (m.Groups[1].Value.Length == 0 ? columns : 0);
                    int row = int.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture) + (m.Groups[3].Value.Length == 0 ? rows : 0);
                    // A reference moved above row 1 or left of column A is clamped to 1 here,
                    // while Excel gives #REF!.
                    return m.Groups[1].Value + ColumnName(Math.Max(1, column)) + m.Groups[3].Value + Math.Max(1, row);
                });
            }

            return string.Join("\"", pieces);
        }
    }

    /// <summary>
    /// Evaluates what the add-ins hand to Worksheet.Evaluate: a reference or name (a range), or a
    /// formula of INDEX, MATCH (exact, with * and ? wildcards for text) and FORMULATEXT over
    /// references, numbers and text. An error (such as no match) is returned as its int error code,
    /// as Excel does; FORMULATEXT gives an array of the formulas of its cells.
    /// </summary>
    internal sealed class Evaluator
    {
        private const int ErrorNotAvailable = -2146826246;
        private const int ErrorValue = -2146826273;
        private const int ErrorReference = -2146826265;

        private readonly ExcelWorksheet sheet;
        private string text;
        private int position;

        public Evaluator(ExcelWorksheet sheet)
        {
            this.sheet = sheet;
        }

        public object Evaluate(string formula)
        {
            text = formula.Trim();
            position = text.StartsWith("=", StringComparison.Ordinal) ? 1 : 0;
            try
            {
                object result = Expression();
                SkipSpaces();
                // Operators are not parsed, so text left after the first expression gives #VALUE!
                // instead of Excel's result.
                return position == text.Length ? result : ErrorValue;
            }
            catch (EvaluationError error)
            {
                return error.Code;
            }
        }

        private object Expression()
        {
            SkipSpaces();
            if (Peek() == '"')
            {
                var value = new StringBuilder();
                position++;
                while (position < text.Length)
                {
                    if (text[position] == '"')
                    {
                        if (position + 1 < text.Length && text[position + 1] == '"')
                        {
                            value.Append('"');
                            position += 2;
                            continue;
                        }

                        position++;
                        return value.ToString();
                    }

                    value.Append(text[position++]);
                }

                throw new EvaluationError(ErrorValue);
            }

            Match number = Regex.Match(text.Substring(position), @"^-?\d+(\.\d+)?(?![A-Za-z:$])");
            if (number.Success)
            {
                position += number.Length;
                return double.Parse(number.Value, CultureInfo.InvariantCulture);
            }

            Match function = Regex.Match(text.Substring(position), @"^([A-Za-z][A-Za-z0-9.]*)\s*\(");
            if (function.Success)
            {
                position += function.Length;
                var arguments = new List<object>();
                SkipSpaces();
                while (Peek() != ')')
                {
                    arguments.Add(Expression());
                    SkipSpaces();
                    if (Peek() == ',')
                    {
                        position++;
                    }
                    else if (Peek() != ')')
                    {
                        throw new EvaluationError(ErrorValue);
                    }
                }

                position++;
                return Call(function.Groups[1].Value.ToUpperInvariant(), arguments);
            }

            Match reference = Regex.Match(text.Substring(position), @"^(('[^']*(''[^']*)*'|[A-Za-z0-9_.\[\]]+)!)?[$A-Za-z0-9_.:]+");
            if (reference.Success)
            {
                position += reference.Length;
                return sheet.ResolveAddress(reference.Value);
            }

            throw new EvaluationError(ErrorValue);
        }

        private object Call(string name, List<object> arguments)
        {
            switch (name)
            {
                case "INDEX":
                {
                    ExcelRange range = arguments[0] as ExcelRange ?? throw new EvaluationError(ErrorReference);
                    int row = Convert.ToInt32(Scalar(arguments[1]), CultureInfo.InvariantCulture);
                    int column = arguments.Count > 2 ? Convert.ToInt32(Scalar(arguments[2]), CultureInfo.InvariantCulture) : 1;
                    Area a = range.AreaList[0];
                    // Only the first area counts, and row or column 0 gives #REF!, where Excel's
                    // INDEX returns the whole column or row.
                    if (row < 1 || row > a.Rows || column < 1 || column > a.Columns)
                    {
                        throw new EvaluationError(ErrorReference);
                    }

                    return range.CellAt(row, column);
                }

                case "MATCH":
                {
                    // Matching is always exact and a third argument is ignored, while Excel's
                    // MATCH with match_type omitted or 1 does an approximate search in ascending
                    // data.
                    object wanted = Scalar(arguments[0]);
                    object[] values = Values(arguments[1]);
                    Regex pattern = wanted is string textValue
                        ? new Regex("^" + Regex.Escape(textValue).Replace(@"\*", ".*").Replace(@"\?", ".").Replace("~.*", @"\*").Replace("~.", @"\?") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline)
                        : null;
                    for (int i = 0; i < values.Length; i++)
                    {
                        bool found = pattern != null
                            ? values[i] is string candidate && pattern.IsMatch(candidate)
                            : values[i] is double number && wanted is double expected && number == expected;
                        if (found)
                        {
                            return (double)(i + 1);
                        }
                    }

                    throw new EvaluationError(ErrorNotAvailable);
                }

                case "FORMULATEXT":
                {
                    ExcelRange range = arguments[0] as ExcelRange ?? throw new EvaluationError(ErrorValue);
                    Area a = range.AreaList[0];
                    var formulas = new List<object>();
                    for (int row = a.Row1; row <= a.Row2; row++)
                    {
                        for (int column = a.Column1; column <= a.Column2; column++)
                        {
                            formulas.Add(range.Sheet.GetCell(row, column)?.Formula ?? (object)ErrorNotAvailable);
                        }
                    }

                    return formulas.ToArray();
                }

                // Excel evaluates its other functions and gives #NAME? for unknown ones, but here
                // both give #VALUE!.
                default:
                    throw new EvaluationError(ErrorValue);
            }
        }

        private static object Scalar(object value)
        {
            switch (value)
            {
                case ExcelRange range: return range.Sheet.GetCell(range.Row, range.Column)?.Value;
                case object[] array: return array.Length > 0 ? array[0] : null;
                default: return value;
            }
        }

        private static object[] Values(object value)
        {
            switch (value)
            {
                case ExcelRange range:
                    Area a = range.AreaList[0];
                    var values = new List<object>();
                    for (int row = a.Row1; row <= a.Row2; row++)
                    {
                        for (int column = a.Column1; column <= a.Column2; column++)
                        {
                            values.Add(range.Sheet.GetCell(row, column)?.Value);
                        }
                    }

                    return values.ToArray();
                case object[] array: return array;
                default: return new[] { value };
            }
        }

        private char Peek() => position < text.Length ? text[position] : '\0';

        private void SkipSpaces()
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
            {
                position++;
            }
        }

        private sealed class EvaluationError : Exception
        {
            public EvaluationError(int code)
            {
                Code = code;
            }

            public int Code { get; }
        }
    }
}
