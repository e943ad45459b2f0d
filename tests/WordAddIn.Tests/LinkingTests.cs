using System.Linq;
using Xunit;
using W = Microsoft.Office.Interop.Word;

namespace WordAddIn.Tests
{
    /// <summary>
    /// The links to Excel workbooks are managed and refreshed with Aspose, whose licence is never
    /// granted here: each linking job stops at that refusal.
    /// </summary>
    [Collection("Word add-in")]
    public class LinkingTests
    {
        private readonly WordAddInFixture word;

        public LinkingTests(WordAddInFixture word)
        {
            this.word = word;
        }

        [Theory]
        [InlineData("ManageLinksButton")]
        public void LinkingJobsStopAtTheRefusedLicence(string button)
        {
            word.LogIn();
            W._Document document = word.App.Documents.Add();
            int before = Refusals();

            word.Press(button);

            Assert.Equal(before + 1, Refusals());
            document.Close(W.WdSaveOptions.wdDoNotSaveChanges);
        }

        internal static int Refusals() => RecordingTraceListener.Messages.Count(m => m.Contains("accepts no licence"));
    }
}
