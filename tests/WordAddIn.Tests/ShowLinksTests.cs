using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jalvono.MAX.Crossfire.DesignerControls.ReviewersGuide;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Managers;
using Briterel.Crossfire.WordDesigner;
using Xunit;
using W = Microsoft.Office.Interop.Word;

namespace WordAddIn.Tests
{
    [Collection("Word add-in")]
    public class ShowLinksTests
    {
        private readonly WordAddInFixture word;

        public ShowLinksTests(WordAddInFixture word)
        {
            this.word = word;
        }

        /// <summary>
        /// With results highlighted, Show table links runs the links filter under a progress window
        /// over the document's window. The document links no table, so there is nothing to
        /// highlight: the filter is cleared again and the button stays up.
        /// </summary>
        [Fact]
        public void ShowTableLinksRunsTheFilterUnderAProgressWindowOverTheDocument()
        {
            word.LogIn();
            W._Document document = word.App.Documents.Add();
            DocumentDataManager.TheMgr.GetOrCreateWordDocumentData(document.GetDocumentContainerIdentity());
            Assert.True(word.IsPressed("HighlightResultsCheckBox"));

            var shown = word.WatchWindows(() => word.Toggle("ShowTableLinksButton"));

            var progress = shown.Keys.Single(f => f is WorkInProgressForm);
            Assert.Same(WordAddInFixture.WindowOf(document), shown[progress]);
            Assert.False(word.IsPressed("ShowTableLinksButton"));
            word.Toggle("HighlightResultsCheckBox");
            Assert.False(word.IsPressed("HighlightResultsCheckBox"));
            document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
        }

        /// <summary>
        /// Show paragraph links highlights the paragraph link's value, not the linked table, and
        /// lists it in the pane's review results. A paragraph link added later joins the results
        /// with Refresh results; the button pressed again clears the highlight.
        /// </summary>
        [Fact]
        public void ShowParagraphLinksHighlightsTheParagraphLinkAndRefreshResultsListsANewOne()
        {
            using (var workbook = new LinkedWorkbook())
            {
                W._Document document = workbook.NewLinkedDocument(word);
                W.Range growth = LinkedWorkbook.Tag(document, "Growth").Range;
                W.Range revenue = LinkedWorkbook.Tag(document, "Revenue").Range;

                word.WatchWindows(() => word.Toggle("ShowParagraphLinksButton"));

                Assert.True(word.IsPressed("ShowParagraphLinksButton"));
                Assert.Equal(W.WdColorIndex.wdBrightGreen, growth.HighlightColorIndex);
                Assert.Equal(W.WdColorIndex.wdNoHighlight, revenue.HighlightColorIndex);
                Assert.Single(ReviewResults(document));

                document.Content.InsertAfter("Margin held at 9.0% last year.");
                document.Content.Paragraphs.Last.Range.Select();
                workbook.LinkParagraph(word, document, "Growth");
                Assert.Single(ReviewResults(document));
                word.WatchWindows(() => word.Press("RefreshResultsButton"));
                Assert.Equal(2, ReviewResults(document).Count);

                word.WatchWindows(() => word.Toggle("ShowParagraphLinksButton"));
                Assert.False(word.IsPressed("ShowParagraphLinksButton"));
                Assert.Equal(W.WdColorIndex.wdNoHighlight, growth.HighlightColorIndex);
                document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
            }
        }

        /// <summary>The results listed under "Document" in the review tab of the document's pane.</summary>
        private List<TreeNode> ReviewResults(W._Document document)
        {
            Control pane = word.Host.TaskPanes.Single(p => p.Window == document.ActiveWindow).Control;
            var explorer = Controls(pane).OfType<ExplorerControl>().Single();
            TreeNode root = Controls(explorer).OfType<TreeView>().Single().Nodes.Cast<TreeNode>().SingleOrDefault(n => n.Text == "Document");
            return root?.Nodes.Cast<TreeNode>().ToList() ?? new List<TreeNode>();
        }

        private static IEnumerable<Control> Controls(Control control) =>
            new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(Controls));
    }
}
