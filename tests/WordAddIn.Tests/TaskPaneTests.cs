using System.Linq;
using Xunit;

namespace WordAddIn.Tests
{
    [Collection("Word add-in")]
    public class TaskPaneTests
    {
        private readonly WordAddInFixture word;

        public TaskPaneTests(WordAddInFixture word)
        {
            this.word = word;
        }

        [Fact]
        public void ShowLinksPaneTogglesTheActiveDocumentsPane()
        {
            word.LogIn();
            // Exactly one pane must belong to the active window.
            var pane = word.Host.TaskPanes.Single(p => p.Window == word.App.ActiveWindow);
            Assert.True(pane.Visible);
            Assert.True(word.IsPressed("ShowLinksPane"));

            word.Toggle("ShowLinksPane");

            Assert.False(pane.Visible);
            Assert.False(word.IsPressed("ShowLinksPane"));
            // Toggling again shows the same pane object, so the pane is hidden and reshown, not
            // recreated.
            word.Toggle("ShowLinksPane");
            Assert.True(pane.Visible);
        }
    }
}
