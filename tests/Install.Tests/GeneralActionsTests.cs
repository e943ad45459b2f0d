namespace Install.Tests
{
    using System;
    using System.Globalization;
    using ElvaVio.Install.Common.CustomActions;
    using Microsoft.Deployment.WindowsInstaller;
    using Xunit;

    public class GeneralActionsTests
    {
        [Fact]
        public void CreateUrlValuesSetsFormattedAbsoluteUrls()
        {
            var database = new Database();
            database.AddTable("UrlValues", "PropertyName", "Value");
            database.AddRow("UrlValues", "SITEURL", "HTTP://[HOST]/a/../b");
            database.AddRow("UrlValues", "BADURL", "not a [HOST] url");
            var session = new Session(database, null);
            session["HOST"] = "localhost:8080";
            // A value that does not form an absolute URL leaves its property unchanged, and the
            // action still succeeds.
            session["BADURL"] = "unchanged";

            Assert.Equal(ActionResult.Success, GeneralActions.CreateUrlValues(session));

            Assert.Equal("http://localhost:8080/b", session["SITEURL"]);
            Assert.Equal("unchanged", session["BADURL"]);
        }

        [Fact]
        public void CreateRegistrationValuesSetsTheKeyEvenWithoutAUrl()
        {
            var database = new Database();
            database.AddTable("RegistrationValues", "UrlPropertyName", "UrlValue", "RegistryKeyPropertyName", "RegistryKeyValue");
            // The key value is set verbatim, so [X] is not substituted.
            database.AddRow("RegistrationValues", "REGURL", "http://localhost/register", "REGKEY", @"SOFTWARE\[X]");
            database.AddRow("RegistrationValues", "BADURL", "no url", "OTHERKEY", "Other");
            var session = new Session(database, null);

            Assert.Equal(ActionResult.Success, GeneralActions.CreateRegistrationValues(session));

            Assert.Equal("http://localhost/register", session["REGURL"]);
            Assert.Equal(@"SOFTWARE\[X]", session["REGKEY"]);
            // An invalid URL empties its property, yet its key property is still set.
            Assert.Equal(string.Empty, session["BADURL"]);
            Assert.Equal("Other", session["OTHERKEY"]);
        }

        [Fact]
        public void SetDateTimePropertiesSetsLocalAndUtcTime()
        {
            var session = new Session(new Database(), null);

            Assert.Equal(ActionResult.Success, GeneralActions.SetDateTimeProperties(session));

            // Both stamps use the "s" sortable format. The zero lower bound means the stamp is not
            // in the future.
            var utc = DateTime.ParseExact(session["CurrentDateTimeUtc"], "s", CultureInfo.InvariantCulture);
            Assert.InRange(DateTime.UtcNow - utc, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            var local = DateTime.ParseExact(session["CurrentDateTime"], "s", CultureInfo.InvariantCulture);
            Assert.InRange(DateTime.Now - local, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void ActionsFailWhenTheirTableIsMissing()
        {
            // An empty database has neither table, so both actions fail.
            var session = new Session(new Database(), null);

            Assert.Equal(ActionResult.Failure, GeneralActions.CreateUrlValues(session));
            Assert.Equal(ActionResult.Failure, GeneralActions.CreateRegistrationValues(session));
        }
    }
}
