namespace ElvaVio.Connection.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using Xunit;

    public class PropertyMetadataTests
    {
        /// <summary>
        /// Reads the messages recorded for the "Value" property; the cast expects every entry to be
        /// a ResultMessage.
        /// </summary>
        private static string[] Messages(ValueConnectionPropertyMetadata metadata)
        {
            return metadata.GetErrors("Value").Cast<ResultMessage>().Select(m => m.Message).ToArray();
        }

        [Fact]
        public void BlankRequiredValueIsAnError()
        {
            var metadata = new TextConnectionPropertyMetadata("ClientId", "Client ID") { IsRequired = true, Value = "abc" };
            // Counts ErrorsChanged so the test can require exactly one raise for the change from
            // valid to invalid.
            var raised = 0;
            metadata.ErrorsChanged += (s, e) => raised++;

            // Whitespace alone counts as blank for the required check.
            metadata.Value = "   ";

            Assert.True(metadata.HasErrors);
            Assert.False(metadata.HasOnlyWarnings);
            Assert.Equal(new[] { "A value is required." }, Messages(metadata));
            Assert.Equal(1, raised);
        }

        [Fact]
        public void RegexMismatchUsesTheGivenMessageOrTheDefault()
        {
            var metadata = new TextConnectionPropertyMetadata("ClientId", "Client ID")
            {
                ValidationRegex = new Regex(@"^\w{4}$"),
                RegexValidationFailureMessage = "Four characters."
            };

            metadata.Value = "abc";
            Assert.Equal(new[] { "Four characters." }, Messages(metadata));

            // With no message set, a regex mismatch falls back to the default text.
            metadata.RegexValidationFailureMessage = null;
            metadata.Value = "abcd-";
            Assert.Equal(new[] { "The value is not in the expected format." }, Messages(metadata));

            metadata.Value = "abcd";
            Assert.False(metadata.HasErrors);
        }

        [Fact]
        public void ListenerWarningsRunOnlyAfterTheBuiltInChecksPass()
        {
            var metadata = new TextConnectionPropertyMetadata("Name", "Name") { IsRequired = true };
            var seen = new List<string>();
            metadata.ValidatePropertyValue += (s, e) => { seen.Add(e.Value); e.AddWarning("Unusual name."); };

            // The blank value fails the required check, so the listener must never see it; only
            // "Prod" reaches the listener.
            metadata.Value = "";
            metadata.Value = "Prod";

            Assert.Equal(new[] { "Prod" }, seen);
            // The listener's warning is the only entry, so HasOnlyWarnings holds.
            Assert.True(metadata.HasOnlyWarnings);
        }

        private static DataSourceConnectionPropertyMetaData DataSources()
        {
            return new DataSourceConnectionPropertyMetaData("DataAdapterId", "Data source",
                new ListItemCollection<int, string>(new[] { new ListItem<int, string>(2, "Planning"), new ListItem<int, string>(3, "Financials") }))
            {
                IsRequired = true
            };
        }

        [Fact]
        public void ListValueIsStoredByItsValueInTheConnection()
        {
            var metadata = DataSources();
            metadata.Value = new ListItem<int, string>(3, "Financials");
            var info = new ConnectionInfo(new Uri("https://data.example.test/"), 2);

            // The list value is written as its int value, so 3 replaces the 2 given to the
            // constructor; the "Instructions" entry with no value must not stop this.
            info.ApplyPropertyValues(new ConnectionPropertyMetadata[] { new ConnectionPropertyMetadata("Instructions"), metadata });

            Assert.False(metadata.HasErrors);
            Assert.Equal(3, info.DataAdapterId);
        }

        [Fact]
        public void ListValueOutsideTheItemsIsAnError()
        {
            var metadata = DataSources();

            // The item must be one of the list's items, so value 7 is rejected even with a label
            // of its own.
            metadata.Value = new ListItem<int, string>(7, "Other");

            Assert.Equal(new[] { "The selected item is not in the list." }, Messages(metadata));
        }

        [Fact]
        public async Task MissingRequiredListValueIsAnError()
        {
            var metadata = DataSources();

            // No value was ever set, so the required error comes from the explicit check; Contains
            // allows other messages beside it.
            await metadata.CheckForErrors();

            Assert.Contains("A value is required.", Messages(metadata));
        }

        /// <summary>
        /// Each row expects at most one message: a bad format hides the domain check, and a bad
        /// domain hides the pattern check.
        /// </summary>
        [Theory]
        [InlineData("https://acme.norlelix.test/acme_1/authorize", true, null)]
        [InlineData("https://acme.norlelix.test/acme_1/login", true, "Bad path.")]
        [InlineData("https://acme.other.test/acme_1/authorize", true, "The URL is not in an accepted domain.")]
        [InlineData("not a url", true, "The value must be an absolute HTTP or HTTPS URL.")]
        [InlineData("https://acme.norlelix.test/", false, null)]
        [InlineData("https://acme.norlelix.test/x", false, "Bad path.")]
        public async Task UrlIsCheckedForFormatDomainAndPattern(string url, bool pathOnly, string expected)
        {
            // With pathOnly the regex is matched against the path only (/acme_1/authorize);
            // without it against the whole URL, which a trailing path fails.
            var regex = pathOnly ? new Regex(@"^\/[a-z0-9-_]+\/authorize$") : new Regex(@"^\w+:\/\/[\w\-@][\w\-.:@]+\/?$");
            var metadata = new UrlConnectionPropertyMetadata("Url", "URL", "The URL.", pathOnly)
            {
                IsRequired = true,
                ValidationRegex = regex,
                RegexValidationFailureMessage = "Bad path.",
                AcceptableDomains = new[] { "norlelix.test" },
                Value = url
            };

            await metadata.CheckForErrors();

            Assert.Equal(expected == null ? new string[0] : new[] { expected }, Messages(metadata));
        }

        /// <summary>
        /// Only a status outside AcceptableVerificationStatusCodes warns; 200 passes as well as the
        /// listed 401.
        /// </summary>
        [Theory]
        [InlineData(HttpStatusCode.Unauthorized, false)]
        [InlineData(HttpStatusCode.OK, false)]
        [InlineData(HttpStatusCode.NotFound, true)]
        public async Task UrlTestWarnsWhenTheUrlGivesNoAcceptableAnswer(HttpStatusCode status, bool warns)
        {
            using (var server = new LocalServer(status))
            {
                var metadata = new UrlConnectionPropertyMetadata("Url", "URL", "The URL.")
                {
                    AcceptableVerificationStatusCodes = new[] { HttpStatusCode.Unauthorized }
                };

                // Set the value before the URL test is on, so that the setter's own check sends no request beside this one.
                metadata.Value = server.Url;
                metadata.PerformStandardUrlTest = true;

                await metadata.CheckForErrors();

                // A failed URL test is a warning, so HasErrors and HasOnlyWarnings move together.
                Assert.Equal(warns, metadata.HasErrors);
                Assert.Equal(warns, metadata.HasOnlyWarnings);
            }
        }

        /// <summary>
        /// Matching ignores case and goes by whole labels: a longer host ending in the same text,
        /// or the domain used as a prefix, is rejected.
        /// </summary>
        [Theory]
        [InlineData("https://host-one.example/", true)]
        [InlineData("https://eu.HOST-ONE.example/app", true)]
        [InlineData("https://evilhost-one.example/", false)]
        [InlineData("https://host-one.example.evil.test/", false)]
        public void ExpectedDomainIsTheDomainOrASubdomain(string url, bool expected)
        {
            Assert.Equal(expected, WebLoginProvider.IsExpectedDomain(new Uri(url), new[] { "host-one.example" }));
        }

        /// <summary>
        /// Answers every request on a localhost port with one status code.
        /// </summary>
        private sealed class LocalServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();

            public string Url { get; }

            public LocalServer(HttpStatusCode status)
            {
                // Random port in 20000 to 39999; if it is taken, Start throws and the test fails.
                var port = new Random().Next(20000, 40000);
                this.Url = "http://localhost:" + port + "/";
                this.listener.Prefixes.Add(this.Url);
                this.listener.Start();
                Task.Run(() =>
                {
                    // GetContext blocks; Close in Dispose makes it throw, and the catch ends the
                    // loop.
                    while (this.listener.IsListening)
                    {
                        try
                        {
                            var context = this.listener.GetContext();
                            context.Response.StatusCode = (int)status;
                            context.Response.Close();
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                });
            }

            public void Dispose()
            {
                this.listener.Close();
            }
        }
    }
}
