using System;
using System.Collections.Generic;
using System.Globalization;
using Aspose.Cells;
using Aspose.Words;
using Aspose.Words.Tables;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Data.Interfaces;

namespace Jalvono.MAX.Crossfire.DesignerControls.FolioExport.Exporters
{
    /// <summary>
    /// Converts a range of spreadsheet cells into a Word table: one table row for each visible sheet row and one
    /// cell for each visible column, holding the text the spreadsheet shows. Accounting formats keep the currency
    /// symbol apart from the amount with non-breaking spaces, as the spreadsheet shows them.
    /// </summary>
    public class WordExporter : ExporterBase, IExcelLinkingWordConversion
    {
        /// <summary>
        /// Width of one character of the spreadsheet's default font, in pixels.
        /// </summary>
        private const double CharacterWidthPixels = 7;

        /// <summary>
        /// Left and right margin of a Word table cell together, in pixels (0.08 inch each side at 96 dpi).
        /// </summary>
        private const double WordCellMarginPixels = 15.36;

        /// <summary>
        /// Points per pixel at 96 dpi.
        /// </summary>
        private const double PointsPerPixel = 0.75;

        private const char NonBreakingSpace = '\u00A0';

        /// <summary>
        /// Built-in number format id of percentages with two decimals (0.00%).
        /// </summary>
        private const int PercentageFormatNumber = 10;

        public WordExporter()
            : base(FolioExportFormat.Word, "Word", "Word Documents (*.docx)|*.docx")
        {
            SpacesToDecrement = new Dictionary<double, double>();
        }

        /// <summary>
        /// For each column width (in pixels) met, the number of spaces an accounting value is short of the
        /// column's character count, so that the padded value does not wrap inside the Word cell.
        /// </summary>
        public Dictionary<double, double> SpacesToDecrement { get; set; }

        /// <summary>
        /// Set once a percentage cell has been met; from then on values in the align-decimals format are
        /// padded on the right so that their digits line up with the percentages.
        /// </summary>
        public bool FoundPercentageFormat { get; set; }

        /// <summary>
        /// The custom number format that keeps room for a percent sign after the digits.
        /// </summary>
        public string AlignDecimalsRegex => "#,##0.0_%;(#,##0.0)_%";

        public Table GetDocumentPart(Worksheet excelWorksheet, Range range, Document doc, DocumentBuilder builder)
        {
            if (excelWorksheet == null)
                throw new ArgumentNullException(nameof(excelWorksheet));
            if (range == null)
                throw new ArgumentNullException(nameof(range));
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            Cells cells = excelWorksheet.Cells;
            builder.StartTable();
            for (int rowIndex = range.FirstRow; rowIndex < range.FirstRow + range.RowCount; rowIndex++)
            {
                // Hidden rows and columns are left out, as the spreadsheet does not show them.
                Aspose.Cells.Row row = cells.GetRow(rowIndex);
                if (row != null && row.IsHidden)
                    continue;

                bool rowStarted = false;
                for (int columnIndex = range.FirstColumn; columnIndex < range.FirstColumn + range.ColumnCount; columnIndex++)
                {
                    double columnWidth = cells.GetColumnWidthPixel(columnIndex);
                    if (columnWidth <= 0)
                        continue;

                    Aspose.Cells.Cell excelCell = cells[rowIndex, columnIndex];
                    builder.CellFormat.Width = columnWidth * PointsPerPixel;
                    builder.InsertCell();
                    rowStarted = true;

                    // A merged area shows its value once, in its first cell.
                    Range merged = excelCell.GetMergedRange();
                    bool coveredByMerge = merged != null && (merged.FirstRow != rowIndex || merged.FirstColumn != columnIndex);
                    string text = coveredByMerge ? string.Empty : GetCellText(excelCell, columnWidth);

                    builder.ParagraphFormat.Alignment = excelCell.Value is double ? ParagraphAlignment.Right : ParagraphAlignment.Left;
                    builder.Write(text);
                }

                if (rowStarted)
                    builder.EndRow();
            }

            return builder.EndTable();
        }

        public string ApplyAccountingFormat(Aspose.Cells.Cell excelCell, double colWidth)
        {
            if (excelCell == null)
                throw new ArgumentNullException(nameof(excelCell));

            string shown = (excelCell.StringValue ?? string.Empty).Trim();
            string symbol = CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
            int symbolIndex = shown.IndexOf(symbol, StringComparison.Ordinal);
            if (symbolIndex < 0)
                return shown;

            // "$ 1,234.00" and "($1,234.00)" both become the symbol, the padding and the amount with its sign.
            string amount = (shown.Substring(0, symbolIndex) + shown.Substring(symbolIndex + symbol.Length)).Trim();

            double decrement;
            if (SpacesToDecrement == null)
                SpacesToDecrement = new Dictionary<double, double>();
            if (!SpacesToDecrement.TryGetValue(colWidth, out decrement))
            {
                decrement = Math.Ceiling(WordCellMarginPixels / CharacterWidthPixels);
                SpacesToDecrement[colWidth] = decrement;
            }

            int columnCharacters = (int)Math.Floor(colWidth / CharacterWidthPixels);
            int spaces = Math.Max(1, columnCharacters - (int)decrement - symbol.Length - amount.Length);
            return symbol + new string(NonBreakingSpace, spaces) + amount;
        }

        /// <summary>
        /// The text a Word cell gets for a spreadsheet cell.
        /// </summary>
        private string GetCellText(Aspose.Cells.Cell excelCell, double columnWidth)
        {
            Style style = excelCell.GetStyle();
            if (style.Number == PercentageFormatNumber)
                FoundPercentageFormat = true;

            string text = excelCell.StringValue ?? string.Empty;
            string custom = style.Custom ?? string.Empty;
            if (text.Contains(CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol) && custom.StartsWith("_", StringComparison.Ordinal))
                return ApplyAccountingFormat(excelCell, columnWidth);

            if (custom == AlignDecimalsRegex && FoundPercentageFormat)
                return text.PadRight(text.Length + 3, NonBreakingSpace);

            return text;
        }
    }
}
