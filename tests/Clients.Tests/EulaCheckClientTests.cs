namespace Clients.Tests
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Forms;
    using ElvaVio.OfficeConnect.Clients;
    using ElvaVio.OfficeConnect.Common;
    using ElvaVio.OfficeConnect.Common.Configuration;
    using Xunit;

    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so the accepted-licence
    /// value is put back after every test.
    /// </summary>
    public class EulaCheckClientTests : IDisposable
    {
        private readonly int savedValue;

        public EulaCheckClientTests()
        {
            // The registry must be initialized before the saved value can be read.
            ApplicationRegistry.Initialize(ProductIdentity.Reporting, null);
            this.savedValue = ApplicationRegistry.GetIntValue(ApplicationRegistry.Entry.AcceptedLicenseAgreement);
        }

        public void Dispose()
        {
            ApplicationRegistry.SetIntValue(ApplicationRegistry.Entry.AcceptedLicenseAgreement, this.savedValue);
        }

        [Fact]
        public void AcceptedValueNeedsNoAgreementForm()
        {
            // A value the check takes as accepted, while the value one lower used below is not.
            ApplicationRegistry.SetIntValue(ApplicationRegistry.Entry.AcceptedLicenseAgreement, 20141002);

            Assert.True(CheckAnsweringTheForm(accept: false, out var formShown));
            Assert.False(formShown);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OlderValueShowsTheAgreementAndStoresOnlyItsAcceptance(bool accept)
        {
            ApplicationRegistry.SetIntValue(ApplicationRegistry.Entry.AcceptedLicenseAgreement, 20141001);

            Assert.Equal(accept, CheckAnsweringTheForm(accept, out var formShown));

            Assert.True(formShown);
            // On accept the stored value becomes today's date as a yyyyMMdd integer. On decline
            // the older value must stay.
            var expected = accept ? int.Parse(DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) : 20141001;
            Assert.Equal(expected, ApplicationRegistry.GetIntValue(ApplicationRegistry.Entry.AcceptedLicenseAgreement));
        }

        /// <summary>
        /// Runs the check; a timer presses the agreement form's accept or decline button once it shows.
        /// </summary>
        private static bool CheckAnsweringTheForm(bool accept, out bool formShown)
        {
            var shown = false;
            // A Windows Forms timer ticks on the UI thread through the message loop, so it also
            // fires inside the agreement form's modal loop while IsEulaAccepted blocks.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    var form = Application.OpenForms.OfType<LicenseAgreementForm>().FirstOrDefault();
                    // Ticks before the form is visible do nothing. If the form never shows,
                    // nothing is clicked.
                    if (form != null && form.Visible)
                    {
                        shown = true;
                        (accept ? form.AcceptButton : form.CancelButton).PerformClick();
                    }
                };
                timer.Start();

                var result = new EulaCheckClient().IsEulaAccepted;
                // Read after the call returns, because the click happens during the call.
                formShown = shown;

                return result;
            }
        }
    }
}
