using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Controls;
using Xunit;

namespace Windows.Tests
{
    /// <summary>
    /// The WinForms windows opened under a display (xvfb-run).
    /// </summary>
    public class FormsTests
    {
        [Fact]
        public void TheProgressFormShowsProgressUntilCanceled()
        {
            var cancellation = new CancellationTokenSource();
            using (var form = new ProgressFormWithCancel(cancellation))
            {
                form.Report(new ProgressStatus("Refreshing Sheet1"));
                Assert.True(form.Visible);
                // Controls are found by designer name, so renaming one breaks these tests.
                var label = Find<Label>(form, "progressLabel");
                Assert.Equal("Refreshing Sheet1", label.Text);

                Find<Button>(form, "cancelButton").PerformClick();
                Assert.True(cancellation.IsCancellationRequested);

                // After cancel, later reports are ignored and the cancel button stays disabled.
                form.Report(new ProgressStatus("Refreshing Sheet2"));
                Assert.NotEqual("Refreshing Sheet2", label.Text);
                Assert.False(Find<Button>(form, "cancelButton").Enabled);
            }
        }

        [Fact]
        public void TheAboutFormShowsTheProductAndItsVersion()
        {
            // An empty user name hides the licensed-to label.
            using (var form = new AboutForm { ProductDisplayName = "Test Add-in", UserName = string.Empty })
            {
                form.Show();
                Assert.Contains("Test Add-in", form.Text);
                // ToString(3) gives major.minor.build.
                Assert.Contains(DetailedUpdateInfo.InstalledVersion.ToString(3), Find<Label>(form, "versionLabel").Text);
                Assert.False(Find<Label>(form, "productLicensedToLabel").Visible);
                form.Close();
            }
        }

        private static T Find<T>(Control parent, string name)
            where T : Control
        {
            // Searches nested controls too; Single throws if none or several match.
            return parent.Controls.Find(name, true).OfType<T>().Single();
        }
    }
}
