using Briterel.Crossfire.WordDesigner;
using Jalvono.MAX.Crossfire.Managers;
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
        /// A refresh shows its progress window over the document's window, then stops at the
        /// refused Aspose licence (see LinkingTests), which it tells in a message box.
        /// </summary>
        [Theory]
        [InlineData("RefreshDataButton")]
        [InlineData("RefreshTablesButton")]
        [InlineData("RefreshParagraphsButton")]
        public void RefreshStopsAtTheRefusedLicenceAndSaysSo(string button)
        {
            word.LogIn();
            W._Document document = word.App.Documents.Add();
            DocumentDataManager.TheMgr.GetOrCreateWordDocumentData(document.GetDocumentContainerIdentity());
            int before = LinkingTests.Refusals();

            var shown = word.WatchWindows(() => word.Press(button));

            Assert.Equal(before + 1, LinkingTests.Refusals());
            Assert.Equal("MessageBoxForm", Assert.Single(shown.Keys).GetType().Name);
            document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
        }
    }
}
