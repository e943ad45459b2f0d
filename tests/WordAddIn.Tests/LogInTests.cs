using System.Linq;
using Xunit;

namespace WordAddIn.Tests
{
    [Collection("Word add-in")]
    public class LogInTests
    {
        private readonly WordAddInFixture word;

        public LogInTests(WordAddInFixture word)
        {
            this.word = word;
        }

        [Fact]
        public void LogInOpensTheFolioAndTaskPaneAndLogOutRemovesThem()
        {
            // Start logged out, since the shared fixture may still hold a login from an earlier
            // test.
            word.LogOut();
            Assert.False(word.IsEnabled("LinkToWorkbookButton"));

            word.Press("LogInButton");

            Assert.True(word.IsVisible("LogOutButton"));
            Assert.False(word.IsVisible("LogInButton"));
            Assert.True(word.IsEnabled("LinkToWorkbookButton"));
            // Exactly one visible pane after logging in.
            Assert.Single(word.Host.TaskPanes.Where(p => p.Visible));

            word.Press("LogOutButton");

            Assert.True(word.IsVisible("LogInButton"));
            // Logging out disposes the panes rather than just hiding them.
            Assert.Empty(word.Host.TaskPanes);
        }
    }
}
