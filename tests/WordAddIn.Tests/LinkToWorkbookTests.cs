using System;
using System.IO;
using System.Linq;
using Jalvono.MAX.Common.Data.Linking;
using Xunit;
using W = Microsoft.Office.Interop.Word;

namespace WordAddIn.Tests
{
    [Collection("Word add-in")]
    public class LinkToWorkbookTests : IDisposable
    {
        private readonly WordAddInFixture word;
        private readonly string file = Path.Combine(Path.GetTempPath(), "h041-unlinked-" + Guid.NewGuid().ToString("N") + ".xlsx");

        public LinkToWorkbookTests(WordAddInFixture word)
        {
            this.word = word;
        }

        /// <summary>
        /// Link to Workbook, then the table's name applied from the links pane: the document holds
        /// the range as a table of the cells' shown text, tagged by a bookmark that the folio's
        /// link to the range names; so it is again once the document is saved and opened.
        /// </summary>
        [Fact]
        public void LinkToWorkbookPutsTheNamedRangeIntoTheDocumentAsALinkedTable()
        {
            using (var workbook = new LinkedWorkbook())
            {
                word.LogIn();
                W._Document document = word.App.Documents.Add();
                document.Range(0, 0).Text = "Revenue by region:\r";
                document.Range(19, 19).Select();

                workbook.LinkTo(word);
                Assert.Empty(workbook.Apply(word, document, "Revenue"));

                AssertLinkedTable(document, workbook);
                document.SaveAs2(workbook.DocumentPath);
                document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
                var reopened = (W._Document)word.App.OpenDocument(workbook.DocumentPath);
                AssertLinkedTable(reopened, workbook);
                reopened.Close(W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }

        /// <summary>
        /// The workbook is moved away after it was linked: Refresh Source (links pane) says that
        /// it failed to find the workbook.
        /// </summary>
        [Fact]
        public void RefreshSourceOfAWorkbookMovedAwaySaysItCannotFindIt()
        {
            using (var workbook = new LinkedWorkbook())
            {
                word.LogIn();
                W._Document document = word.App.Documents.Add();
                workbook.LinkTo(word);
                File.Move(workbook.Path, file);

                string message = null;
                var shown = LinkedWorkbook.Choose(word, document, Path.GetFileName(workbook.Path), "&Refresh Source", box => message = LinkedWorkbook.MessageText(box));

                Assert.Single(shown);
                Assert.Equal("Failed to find source document", message);
                document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }

        /// <summary>
        /// Without a test's own start behind the licence check, the link engine is refused at the
        /// Aspose licence, and the workbook's ranges never show.
        /// </summary>
        [Fact]
        public void WithoutALicenceLinkToWorkbookStopsAtTheRefusal()
        {
            word.LogIn();
            W._Document document = word.App.Documents.Add();
            // The engine is refused before it reads the workbook.
            File.WriteAllBytes(file, new byte[0]);
            int before = RecordingTraceListener.Messages.Count(m => m.Contains("accepts no licence"));

            var shown = LinkedWorkbook.LinkTo(word, file);

            Assert.Single(shown);
            Assert.Equal(before + 1, RecordingTraceListener.Messages.Count(m => m.Contains("accepts no licence")));
            document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
        }

        private static void AssertLinkedTable(W._Document document, LinkedWorkbook workbook)
        {
            W.Table table = document.Content.Tables.Cast<W.Table>().Single();
            Assert.Equal(new[] { "Region|Revenue", "North|1,250.50", "South|3,400.00" }, LinkedWorkbook.Rows(table));
            LinkedFolioInfo link = Assert.Single(LinkedWorkbook.Links(document));
            Assert.Equal(Path.GetFileName(workbook.Path), link.MyHeader.ObjectName);
            W.Bookmark tag = LinkedWorkbook.Tag(document, "Revenue");
            Assert.Equal(table.Range.Start, tag.Start);
            Assert.Equal(table.Range.End, tag.End);
        }

        public void Dispose()
        {
            File.Delete(file);
        }
    }
}
