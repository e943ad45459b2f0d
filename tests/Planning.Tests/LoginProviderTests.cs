using System;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Connection;
using ElvaVio.Planning.Common;
using Xunit;

namespace ElvaVio.Planning.Tests
{
    public class LoginProviderTests
    {
        [Fact]
        public void PlanningProviderOffersApiAndLoginUrlsAndLogsInOnlyWithinExpectedDomains()
        {
            var provider = new PlanningLoginProvider();

            var metadata = provider.GetCommonConnectionPropertyMetadata(null).OfType<UrlConnectionPropertyMetadata>().ToArray();
            // The API URL is shown first and the login URL second.
            Assert.Equal(new[] { ("DataSourceUri", 1), ("LoginUrl", 2) }, metadata.Select(m => (m.PropertyKey, m.DisplayOrder)));

            // The configured URLs (app.config) are trusted as they are.
            provider.SetConnectionInfo(new PlanningConnectionInfo());
            Assert.True(provider.CanLogIn);
            // The login URL keeps its query string as configured.
            Assert.Equal(new Uri("http://localhost:8181/app?ra=true&ra_no_logo=true"), provider.LoginUrl);

            // A login page the user typed in must lie in an expected domain.
            provider.SetConnectionInfo(new PlanningConnectionInfo(new Uri("https://host-one.example/"), new Uri("https://login.elsewhere.test/")));
            // The typed login host is in another domain than the data source host, so logging in
            // is refused.
            Assert.False(provider.CanLogIn);
        }

        [Fact]
        public void PlanningLoginPageGivesATokenCredential()
        {
            var factory = new PlanningWebCredentialFactory(new Uri("http://localhost:8181/"));
            // The factory reads divs whose id is followed by more of the tag, as the login page writes them.
            var page = "<html><body><div id=\"ticket\" hidden> TICKET-5 </div><div id=\"user_email\" hidden>ann@acme.test</div>" +
                       "<div id=\"session_timeout_secs\" hidden>1800</div></body></html>";

            var credential = (PlanningTokenCredential)factory.CreateCredential(new WebCredentialSource(factory.LoginUrl, page));

            // Spaces around the ticket are trimmed, and 1800 seconds gives 30 minutes.
            Assert.Equal(("TICKET-5", "ann@acme.test", TimeSpan.FromMinutes(30)), (credential.Token, credential.UserName, credential.Timeout));
            // A page without the ticket div gives null rather than an exception.
            Assert.Null(factory.CreateCredential(new WebCredentialSource(factory.LoginUrl, "<div id=\"user_email\" hidden>ann@acme.test</div>")));
        }

        [Fact]
        public async Task NorlelixProviderOffersDataSourceAndAccountFieldsAndChecksTheClientId()
        {
            var planning = new DataSourceItem(2, "Planning", new PlanningCredentialExchanger());
            var financials = new DataSourceItem(3, "Financials", new FinancialsCredentialExchanger());
            var provider = new NorlelixLoginProvider(planning, new[] { planning, financials });
            Assert.NotNull(provider.LoginDisplay.Logo);

            var connection = new ConnectionInfo(new Uri("https://host-one.example/"), 3);
            var metadata = provider.GetConnectionPropertyMetadata(connection).OfType<ValueConnectionPropertyMetadata>().ToArray();

            Assert.Equal(new[] { "DataAdapterId", "NorlelixClientId", "NorlelixRestApiUrl", "NorlelixAuthorizationUrl" }, metadata.Select(m => m.PropertyKey));
            Assert.All(metadata, m => Assert.True(m.IsRequired));
            // The adapter id comes from the connection, 3 here, even though the provider was built
            // with the Planning item (2).
            Assert.Equal("3", metadata[0].StringValue);

            var clientId = (TextConnectionPropertyMetadata)metadata[1];
            // A client id of 47 characters is rejected and one of 48 is accepted.
            clientId.Value = new string('a', 47);
            await clientId.CheckForErrors();
            Assert.True(clientId.HasErrors);
            clientId.Value = new string('a', 48);
            await clientId.CheckForErrors();
            Assert.False(clientId.HasErrors);
        }

        [Fact]
        public void SingleSignOnRedirectIsExchangedForAPlanningCredential()
        {
            string path = null, authorization = null;
            using (var server = new LocalServer((request, body) =>
            {
                path = request.Url.AbsolutePath;
                authorization = request.Headers["Authorization"];
                return ("application/json", "{\"total\":1,\"data\":[{\"success\":true,\"statusCode\":0,\"aocToken\":\"TICKET-9\",\"uid\":\"ann@acme.test\",\"sessionTimeoutMinutes\":30}]}");
            }))
            {
                var exchanger = new PlanningCredentialExchanger();
                exchanger.SetRequest(server.Uri);
                var factory = new NorlelixWebCredentialFactory(exchanger, new Uri("https://sso.norlelix.com/acme/authorize"), new string('c', 48));
                // The redirect URI uses the officeconnect scheme, which the redirect below arrives
                // on.
                Assert.Contains("redirect_uri=officeconnect", factory.LoginUrl.Query);

                // The access token arrives in the URI fragment, not in the query.
                var redirect = new Uri("officeconnect://authorize#access_token=ACCESS-1&token_type=Bearer&expires_in=3600");
                var credential = (PlanningTokenCredential)factory.CreateCredential(new WebCredentialSource(redirect, null));

                // The exchange call goes to elvaVioAocToken under the server's /api/v1/ path.
                Assert.Equal("/api/v1/elvaVioAocToken", path);
                // The header is built from token_type and access_token.
                Assert.Equal("Bearer ACCESS-1", authorization);
                Assert.Equal(("TICKET-9", "ann@acme.test", TimeSpan.FromMinutes(30)), (credential.Token, credential.UserName, credential.Timeout));
            }
        }

        [Fact]
        public void RefusedTokenExchangeIsALoginError()
        {
            using (var server = new LocalServer((request, body) => ("application/json", "{\"error\":\"permission denied\"}")))
            {
                var exchanger = new PlanningCredentialExchanger();
                exchanger.SetRequest(server.Uri);

                var e = Assert.Throws<LoginException>(() => exchanger.GetCredential("Bearer", "ACCESS-1"));
                // A reply without a data array becomes a LoginException with the resource message.
                Assert.Equal(Resources.NorlelixLoginAuthenticationError, e.Message);
            }
        }
    }
}
