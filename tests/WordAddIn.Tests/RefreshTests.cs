using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Jalvono.MAX.Common.Data.Linking;
using Xunit;
using W = Microsoft.Office.Interop.Word;

namespace WordAddIn.Tests
{
    [Collection("Word add-in")]
    public class RefreshTests
    {
        private readonly WordAddInFixture word;

        public RefreshTests(WordAddInFixture word)
        {
            this.word = word;
        }

        /// <summary>
        /// A saved document with a linked table and a paragraph link; the workbook's values then
        /// change on disk. Refresh Data puts the new values into both, Refresh Tables into the
        /// table only and Refresh Paragraphs into the paragraph only.
        /// </summary>
        [Theory]
        [InlineData("RefreshDataButton", true, true)]
        [InlineData("RefreshTablesButton", true, false)]
        [InlineData("RefreshParagraphsButton", false, true)]
        public void ARefreshPutsTheWorkbooksNewValuesIntoWhatItRefreshes(string button, bool table, bool paragraph)
        {
            using (var workbook = new LinkedWorkbook())
            {
                W._Document document = workbook.NewLinkedDocument(word);
                document.SaveAs2(workbook.DocumentPath);
                workbook.Write(1300, 3500.25, 0.15);

                word.WatchWindows(() => word.Press(button));

                Assert.Equal(
                    table ? new[] { "Region|Revenue", "North|1,300.00", "South|3,500.25" } : new[] { "Region|Revenue", "North|1,250.50", "South|3,400.00" },
                    LinkedWorkbook.Rows(document.Content.Tables[1]));
                Assert.Equal(paragraph ? "Growth was 15.0% this year.\r" : "Growth was 12.5% this year.\r", LinkedWorkbook.Growth(document).Range.Text);
                Assert.Equal(document.Content.Tables[1].Range.Start, LinkedWorkbook.Tag(document, "Revenue").Start);
                Assert.Equal(paragraph ? "15.0%" : "12.5%", LinkedWorkbook.Tag(document, "Growth").Range.Text);
                document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }

        /// <summary>
        /// The name Growth is widened on disk to two cells (D1:E1); Refresh Paragraphs leaves the
        /// paragraph as it was and records the link as failed, not as updated.
        /// </summary>
        [Fact]
        public void ARefreshOfAParagraphLinkWhoseNameNowCoversSeveralCellsReportsAFailure()
        {
            using (var workbook = new LinkedWorkbook())
            {
                W._Document document = workbook.NewLinkedDocument(word);
                document.SaveAs2(workbook.DocumentPath);
                workbook.Write(1250.5, 3400, 0.15);
                using (var book = SpreadsheetDocument.Open(workbook.Path, true))
                {
                    book.WorkbookPart.Workbook.Descendants<DefinedName>().Single(n => n.Name == "Growth").Text = "Sheet1!$D$1:$E$1";
                }

                word.WatchWindows(() => word.Press("RefreshParagraphsButton"));

                Assert.Equal("Growth was 12.5% this year.\r", LinkedWorkbook.Growth(document).Range.Text);
                var links = LinkedWorkbook.Links(document);
                var growth = links.SelectMany(l => l.SourceLinks).Cast<SourceExcelLinkDetail>().Single(s => s.MyRangeName == "Growth");
                var destination = links.SelectMany(l => l.DestinationLinks).Cast<DestinationWordLinkDetail>().Single(d => d.MySourceLinkId == growth.MyId);
                Assert.Equal("Cell update Error. The named range is no longer a single cell.", destination.MyStatus);
                document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }
    }
}
