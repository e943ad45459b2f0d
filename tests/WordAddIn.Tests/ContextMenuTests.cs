using OfficeStandIn;
using Xunit;
using W = Microsoft.Office.Interop.Word;

namespace WordAddIn.Tests
{
    [Collection("Word add-in")]
    public class ContextMenuTests
    {
        private readonly WordAddInFixture word;

        public ContextMenuTests(WordAddInFixture word)
        {
            this.word = word;
        }

        [Fact]
        public void AnUnlinkedParagraphOffersParagraphLinksButNotTheLinkedItemCommands()
        {
            word.LogIn();
            W._Document document = word.App.Documents.Add();
            // A tagged document has its folio (as the document's CreateMarkupLink gives it).
            Jalvono.MAX.Crossfire.Managers.DocumentDataManager.TheMgr.GetOrCreateWordDocumentData(Briterel.Crossfire.WordDesigner.DocumentExtensions.GetDocumentContainerIdentity(document));
            document.Content.Text = "Revenue grew 12.5 percent.";
            // The context-menu callbacks read the current selection, so the new paragraph must be
            // selected first.
            document.Content.Select();
            // The ribbon callbacks are called directly here rather than through Word's menus.
            var handler = (Briterel.Crossfire.WordDesigner.WordMenuHandler)word.Ribbon;

            Assert.True(handler.ShowLinkingMenu(new RibbonControl("ViewLinkingParagraphText", "ViewLinkingParagraph")));
            Assert.True(handler.EnableLinkingMenu(new RibbonControl("ViewLinkingParagraphText", "ViewLinkingParagraph")));
            Assert.Equal("Paragraph Links Location", handler.GetContextMenuLabel(new RibbonControl("ViewLinkingParagraphText", "ViewLinkingParagraph")));
            // The paragraph holds no linked item, so these commands stay disabled and hidden.
            Assert.False(handler.EnableLinkedItemMenu(new RibbonControl("RefreshLinkedItemText", "RefreshLinkedItem")));
            Assert.False(handler.ShowLinkedItemMenu(new RibbonControl("OpenLinkedItemText", "OpenLinkedItem")));
            // Close without saving so the shared Word instance carries no extra document into
            // later tests.
            document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
        }
    }
}
