using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Jalvono.MAX.Crossfire.DesignerControls.FolioExport.Exporters;
using Xunit;
using Word = DocumentFormat.OpenXml.Wordprocessing;

namespace DesignerControls.Tests
{
    public class WordExporterTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder and files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "h030-" + Guid.NewGuid());
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

        public WordExporterTests()
        {
            Directory.CreateDirectory(folder);
            // en-US fixes the "$", "," and "." in the exported text, whatever the machine's
            // culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = culture;
            // The recursive delete removes Book.xlsx and Table.docx with the folder.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ARangeBecomesAWordTableOfItsVisibleCells()
        {
            // Row 3 is hidden, column B is hidden: the table keeps Item/Amount of rows 1, 2 and 4.
            string rows = Export(new[]
            {
                new object[] { "Item", "Code", "Amount" },
                new object[] { "Sales", "S", 100 },
                new object[] { "Hidden", "H", 5 },
                new object[] { "Total", "T", 100 },
            }, new uint[4], null, out var table);

            Assert.Equal("Item|Amount/Sales|100/Total|100", rows);
            var amount = table.Elements<Word.TableRow>().ElementAt(1).Elements<Word.TableCell>().Last();
            // Numbers are right-aligned in the Word cell.
            Assert.Equal(Word.JustificationValues.Right, amount.Descendants<Word.Justification>().Single().Val.Value);
        }

        [Fact]
        public void AccountingValuesKeepTheSymbolApartAndAlignDecimalsFollowPercentages()
        {
            var exporter = new WordExporter();
            string rows = Export(new[]
            {
                new object[] { "Fees", "x", 1234.5 },
                new object[] { "Margin", "x", 0.125 },
                new object[] { "Hidden", "x", 0 },
                new object[] { "Growth", "x", 2.5 },
            }, new uint[] { 1, 2, 0, 3 }, exporter, out _);

            // After hidden column B drops out, index 1 is column C. Hidden row 3 drops out too, so
            // cells[2] is Growth.
            var cells = rows.Split('/').Select(r => r.Split('|')[1]).ToArray();
            // The accounting format keeps "$" at the left, apart from 1,234.50 by non-breaking
            // spaces.
            Assert.Matches(new Regex("^\\$\u00A0+1,234\\.50"), cells[0]);
            // 2.5 ends in three non-breaking spaces, with at most one plain space before them.
            Assert.Matches(new Regex("^2\\.5 ?\u00A0{3}$"), cells[2]);
            Assert.True(exporter.FoundPercentageFormat);
        }

        /// <summary>
        /// Writes the values to Sheet1!A1:C4 (row 3 and column B hidden; column C in the style of each row), names
        /// the area Report, converts it with the exporter as the link manager does and reads the saved table back
        /// as "a|b/c|d".
        /// </summary>
        private string Export(object[][] values, uint[] styles, WordExporter exporter, out Word.Table wordTable)
        {
            string book = Path.Combine(folder, "Book.xlsx");
            WriteWorkbook(book, values, styles);
            // Tests that read the exporter's state afterwards pass their own. The others get a new
            // one.
            exporter = exporter ?? new WordExporter();

            var workbook = new Aspose.Cells.Workbook(book);
            var range = workbook.Worksheets.GetRangeByName("Report");
            var document = new Aspose.Words.Document();
            var builder = new Aspose.Words.DocumentBuilder(document);
            var table = exporter.GetDocumentPart(range.Worksheet, range, document, builder);
            // The returned table is appended to the body so that it is saved with the document.
            builder.CurrentSection.Body.AppendChild(table);
            string docx = Path.Combine(folder, "Table.docx");
            document.Save(docx);

            using (var word = WordprocessingDocument.Open(docx, false))
            {
                // The clone keeps the table readable after the package is disposed.
                wordTable = (Word.Table)word.MainDocumentPart.Document.Body.Elements<Word.Table>().Single().CloneNode(true);
            }
            // Rows are joined by "/" and cells by "|", as in "Item|Amount/Sales|100".
            return string.Join("/", wordTable.Elements<Word.TableRow>().Select(r => string.Join("|", r.Elements<Word.TableCell>().Select(c => c.InnerText))));
        }

        private static void WriteWorkbook(string path, object[][] values, uint[] styles)
        {
            using (var document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                var workbookPart = document.AddWorkbookPart();
                // Style 1: accounting; 2: 0.00% (built-in 10); 3: the align-decimals format.
                var stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
                // Custom number formats take ids from 164 up, because the lower ids belong to
                // built-in formats.
                stylesPart.Stylesheet = new Stylesheet(
                    new NumberingFormats(
                        new NumberingFormat { NumberFormatId = 164, FormatCode = "_($* #,##0.00_);_($* (#,##0.00);_($* \"-\"??_);_(@_)" },
                        new NumberingFormat { NumberFormatId = 165, FormatCode = new WordExporter().AlignDecimalsRegex }),
                    new Fonts(new Font()), new Fills(new Fill()), new Borders(new Border()),
                    new CellFormats(
                        new CellFormat(),
                        new CellFormat { NumberFormatId = 164, ApplyNumberFormat = true },
                        new CellFormat { NumberFormatId = 10, ApplyNumberFormat = true },
                        new CellFormat { NumberFormatId = 165, ApplyNumberFormat = true }));

                var sheetPart = workbookPart.AddNewPart<WorksheetPart>();
                var data = new SheetData();
                for (int r = 0; r < values.Length; r++)
                {
                    // Null leaves the hidden attribute out. r == 2 is row 3.
                    var row = new Row { RowIndex = (uint)(r + 1), Hidden = r == 2 ? true : (bool?)null };
                    for (int c = 0; c < 3; c++)
                    {
                        string reference = (char)('A' + c) + (r + 1).ToString(CultureInfo.InvariantCulture);
                        var value = values[r][c];
                        row.Append(value is string text
                            ? new Cell { CellReference = reference, DataType = CellValues.InlineString, InlineString = new InlineString(new Text(text)) }
                            : new Cell { CellReference = reference, CellValue = new CellValue(Convert.ToString(value, CultureInfo.InvariantCulture)), StyleIndex = styles[r] });
                    }
                    data.Append(row);
                }
                sheetPart.Worksheet = new Worksheet(
                    new Columns(new Column { Min = 2, Max = 2, Width = 5, Hidden = true, CustomWidth = true }),
                    data);
                workbookPart.Workbook = new Workbook(
                    new Sheets(new Sheet { Id = workbookPart.GetIdOfPart(sheetPart), SheetId = 1, Name = "Sheet1" }),
                    new DefinedNames(new DefinedName("Sheet1!$A$1:$C$4") { Name = "Report" }));
            }
        }
    }
}
