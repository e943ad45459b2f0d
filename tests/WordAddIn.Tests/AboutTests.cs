using System.Linq;
using ElvaVio.OfficeConnect.Windows;
using Jalvono.MAX.Crossfire.Managers;
using Xunit;

namespace WordAddIn.Tests
{
    [Collection("Word add-in")]
    public class AboutTests
    {
        private readonly WordAddInFixture word;

        public AboutTests(WordAddInFixture word)
        {
            this.word = word;
        }

        [Fact]
        public void AboutShowsTheProductAndUserOverTheActiveDocument()
        {
            word.LogIn();

            // Records each window shown while the button is pressed, keyed by form, with the
            // window it was shown over.
            var shown = word.WatchWindows(() => word.Press("AboutButton"));

            var about = (AboutForm)shown.Keys.Single(f => f is AboutForm);
            // The About form must sit over the active document's window.
            Assert.Same(WordAddInFixture.WindowOf(word.App.ActiveDocument), shown[about]);
            Assert.Equal(LocalCacheMgr.TheMgr.CurrentUserName, about.UserName);
            Assert.False(string.IsNullOrEmpty(about.ProductDisplayName));
        }
    }
}
