/*
 * Drives the shared add-in through its ribbon buttons and checks the session state and the
 * button's label. The constructor empties the recorded forms and messages, so each test asserts
 * only on what it caused itself. Dispose presses the login button once more, which closes a
 * session that is still open.
 */
using System;
using CrossfireDesigner;
using Xunit;

namespace ExcelAddIn.Tests
{
    /// <summary>
    /// The Excel jobs from the ribbon, on the Excel stand-in with the Mock adapter. Each test
    /// starts logged off and logs off at its end.
    /// </summary>
    [Collection("Excel")]
    public class ExcelJobsTests : IDisposable
    {
        private readonly ExcelAddIn addIn;

        public ExcelJobsTests(ExcelAddIn addIn)
        {
            this.addIn = addIn;
            addIn.Forms.Clear();
            addIn.Messages.Clear();
        }

        private ElvaVio.OfficeConnect.Reporting.Controller.ApplicationSession Session => ((ThisAddIn)addIn.Host.AddIn).ApplicationViewModel.ApplicationSession;

        public void Dispose()
        {
            if (Session.IsLoggedIn)
            {
                addIn.Press("UserLoginButton");
            }
        }

        [Fact]
        public void LogOnOpensTheSessionThroughTheLogOnFormAndLogOffClosesIt()
        {
            addIn.LogOn();

            // The recorded messages become the failure text, so a failed logon shows what the
            // add-in reported.
            Assert.True(Session.IsLoggedIn, string.Join("; ", addIn.Messages));
            Assert.Equal("User", addIn.Label("UserLoginButton"));

            // While a session is open, the same button logs off rather than on.
            addIn.Press("UserLoginButton");

            Assert.False(Session.IsLoggedIn);
            Assert.Equal("Login", addIn.Label("UserLoginButton"));
        }

        [Fact]
        public void AboutOpensTheAboutForm()
        {
            addIn.Press("AboutButton");

            Assert.Equal(new[] { "AboutForm" }, addIn.Forms);
        }
    }
}
