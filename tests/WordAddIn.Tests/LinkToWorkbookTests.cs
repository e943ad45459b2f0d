using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;
using W = Microsoft.Office.Interop.Word;

namespace WordAddIn.Tests
{
    [Collection("Word add-in")]
    public class LinkToWorkbookTests : IDisposable
    {
        private readonly WordAddInFixture word;
        private readonly string workbook = Path.Combine(Path.GetTempPath(), "h041-revenue-" + Guid.NewGuid().ToString("N") + ".xlsx");

        public LinkToWorkbookTests(WordAddInFixture word)
        {
            this.word = word;
        }

        /// <summary>
        /// Link to workbook asks for the workbook in a file dialog over the document's window; the
        /// link engine then stops at the refused Aspose licence (see LinkingTests).
        /// </summary>
        [Fact]
        public void LinkToWorkbookAsksForTheWorkbookThenStopsAtTheRefusedLicence()
        {
            WriteWorkbook();
            word.LogIn();
            W._Document document = word.App.Documents.Add();
            int before = LinkingTests.Refusals();

            var shown = word.WatchWindows(() => word.Press("LinkToWorkbookButton"), dialog =>
            {
                dialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = workbook;
                ((Button)dialog.AcceptButton).PerformClick();
            });

            Assert.Same(WordAddInFixture.WindowOf(document), shown.Single().Value);
            Assert.Equal(before + 1, LinkingTests.Refusals());
            document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
        }

        public void Dispose()
        {
            File.Delete(workbook);
        }

        /// <summary>A workbook with a small revenue table under the name Revenue.</summary>
        private void WriteWorkbook()
        {
            using (var book = SpreadsheetDocument.Create(workbook, SpreadsheetDocumentType.Workbook))
            {
                var part = book.AddWorkbookPart();
                var sheetPart = part.AddNewPart<WorksheetPart>();
                sheetPart.Worksheet = new Worksheet(new SheetData(
                    Row(1, Text("A1", "Region"), Text("B1", "Revenue")),
                    Row(2, Text("A2", "North"), Number("B2", "1250.5")),
                    Row(3, Text("A3", "South"), Number("B3", "3400"))));
                part.Workbook = new Workbook(
                    new Sheets(new Sheet { Name = "Sheet1", SheetId = 1, Id = part.GetIdOfPart(sheetPart) }),
                    new DefinedNames(new DefinedName("Sheet1!$A$1:$B$3") { Name = "Revenue" }));
            }
        }

        private static Row Row(uint index, params Cell[] cells) => new Row(cells) { RowIndex = index };

        private static Cell Text(string reference, string text) => new Cell(new InlineString(new Text(text))) { CellReference = reference, DataType = CellValues.InlineString };

        private static Cell Number(string reference, string value) => new Cell(new CellValue(value)) { CellReference = reference };
    }
}
