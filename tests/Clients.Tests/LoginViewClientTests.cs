namespace Clients.Tests
{
    using System.Linq;
    using System.Windows.Forms;
    using ElvaVio.Connection;
    using ElvaVio.OfficeConnect.Clients;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Common.Configuration;
    using Xunit;

    public class LoginViewClientTests
    {
        [Fact]
        public void UserLogOnFormMakesTheCredentialAndRemembersTheUserName()
        {
            ApplicationRegistry.Initialize(ProductIdentity.Reporting, null);
            // The remembered name is saved and cleared, so the test can only pass if the form
            // stores it. The finally block puts it back.
            var saved = ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.AdaptivePlanningUserName);
            ApplicationRegistry.SetStringValue(ApplicationRegistry.Entry.AdaptivePlanningUserName, string.Empty);
            try
            {
                LoginResultAnswered(out var result);

                var credential = Assert.IsType<UserCredential>(result.Credential);
                Assert.Equal("ann", credential.UserName);
                Assert.Equal("secret", credential.Password);
                Assert.Equal("ann", ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.AdaptivePlanningUserName));
            }
            finally
            {
                // A null saved value is stored back as an empty string.
                ApplicationRegistry.SetStringValue(ApplicationRegistry.Entry.AdaptivePlanningUserName, saved ?? string.Empty);
            }
        }

        /// <summary>
        /// Logs on through the form; a timer types the user name and password, ticks "remember" and presses OK.
        /// </summary>
        private static void LoginResultAnswered(out ElvaVio.OfficeConnect.Clients.Interfaces.LoginResult result)
        {
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    var form = Application.OpenForms.OfType<LoginForm>().FirstOrDefault();
                    if (form != null && form.Visible)
                    {
                        // Relies on the user name box coming before the password box among the
                        // form's direct TextBox children.
                        var boxes = form.Controls.OfType<TextBox>().ToList();
                        boxes[0].Text = "ann";
                        boxes[1].Text = "secret";
                        // Set directly so the form stores the user name in the registry on OK.
                        form.RememberUserName = true;
                        form.AcceptButton.PerformClick();
                    }
                };
                timer.Start();

                // Blocks in the form's modal loop; the UI-thread timer fills in and confirms the
                // form.
                result = new LoginViewClient().GetCredential(new UserLoginProvider(), false);
            }
        }
    }
}
