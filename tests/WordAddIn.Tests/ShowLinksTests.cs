using System.Linq;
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
    }
}
