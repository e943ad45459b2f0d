using System;
using System.Linq;
using System.Windows.Forms;
using Briterel.Crossfire.VSTOCommon;
using Briterel.Crossfire.WordDesigner;
using Jalvono.MAX.Common.Data.DocumentContent;
using Xunit;
using W = Microsoft.Office.Interop.Word;

namespace WordAddIn.Tests
{
    [Collection("Word add-in")]
    public class DetailTaggingTests
    {
        private readonly WordAddInFixture word;

        public DetailTaggingTests(WordAddInFixture word)
        {
            this.word = word;
        }

        /// <summary>
        /// The paragraph tagging window lists the selected paragraph's numbers. (Under Mono the
        /// ribbon's Show(Word window) cannot take a Word window as owner, so the window is shown
        /// here without one, with what ShowDetailTaggingParagraph gives it.)
        /// </summary>
        [Fact]
        public void TheTaggingWindowListsTheNumbersOfTheSelectedParagraph()
        {
            var numbers = ParseNewDocument("Revenue grew 12.5 percent to 3,400 units.", out W._Document document, out WordDesignDocument designDocument);

            using (var form = new FormDetailTaggingParagraphs(designDocument, document.Name, designDocument.GetDocumentContainerIdentity()))
            {
                form.LoadNumberValues(numbers);
                form.Show();
                var pane = form.Controls.OfType<DetailTaggingParagraphs>().Single();

                Assert.Equal(new[] { "12.5", "3,400" }, pane.MyParagraphNumbers.ListNumericItems.Select(i => i.Value));
                Assert.Equal("3,400", pane.GetMappedParagraphNumberItem(2).Value);
                // A row's number is selected in the document.
                pane.GetMappedParagraphNumberItem(1).SelectValue();
                Assert.Equal("12.5", word.App.Selection.Text);
            }

            document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
        }

        /// <summary>
        /// A number after a value that the parser skips (a list too long to tag as one value) is
        /// still found at its place in the paragraph.
        /// </summary>
        [Fact]
        public void ANumberAfterASkippedValueIsStillListed()
        {
            var numbers = ParseNewDocument("See notes 1,2,3,4,5,6,7,8,9,10,11,12 for the 300 units.", out W._Document document, out _);

            Assert.Contains("300", numbers.ListNumericItems.Select(i => i.Value));
            document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
        }

        /// <summary>A content section kept as a bookmark, with no content control, gives the bookmark's range.</summary>
        [Fact]
        public void AContentSectionKeptAsABookmarkGivesTheBookmarksRange()
        {
            ParseNewDocument("Cover page text.", out W._Document document, out WordDesignDocument designDocument);
            var section = new ContentSection(Guid.NewGuid());
            document.Bookmarks.Add(WordDesignDocument.ConvertGuidToBookmarkId(section.RecId), document.Range(0, 5));

            Assert.Equal("Cover", designDocument.GetRangeOfContentSection(section).Text);
            document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
        }

        /// <summary>Logs on, puts the text in a new document, selects it all and parses the selection as ShowDetailTaggingParagraph does.</summary>
        private WordParagraphNumbers ParseNewDocument(string text, out W._Document document, out WordDesignDocument designDocument)
        {
            word.LogIn();
            document = word.App.Documents.Add();
            document.Content.Text = text;
            document.Content.Select();
            designDocument = (WordDesignDocument)VSTOController.TheMgr.DesignApplication.GetActiveDesignDocument();
            var numbers = new WordParagraphNumbers();
            numbers.ParseWordBlock(word.App.Selection.Range, designDocument);
            return numbers;
        }
    }
}
