using System.Linq;
using Xunit;
using W = Microsoft.Office.Interop.Word;

namespace WordAddIn.Tests
{
    [Collection("Word add-in")]
    public class ParagraphLinkTests
    {
        private readonly WordAddInFixture word;

        public ParagraphLinkTests(WordAddInFixture word)
        {
            this.word = word;
        }

        /// <summary>
        /// A paragraph's number linked to the single cell Growth: the paragraph shows the cell's
        /// text in its place, tagged by the bookmark that the folio's link to Growth names.
        /// </summary>
        [Fact]
        public void AParagraphLinkPutsTheCellsTextIntoTheParagraph()
        {
            using (var workbook = new LinkedWorkbook())
            {
                word.LogIn();
                W._Document document = word.App.Documents.Add();
                document.Range(0, 0).Text = "Growth was 10.0% this year.";
                document.Content.Paragraphs[1].Range.Select();
                workbook.LinkTo(word);

                workbook.LinkParagraph(word, document, "Growth");

                Assert.Equal("Growth was 12.5% this year.\r", document.Content.Text);
                Assert.Equal("12.5%", LinkedWorkbook.Tag(document, "Growth").Range.Text);
                document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }
    }
}
