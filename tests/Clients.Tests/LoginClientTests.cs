namespace Clients.Tests
{
    using System.Collections.Generic;
    using ElvaVio.Connection;
    using ElvaVio.OfficeConnect.Clients;
    using ElvaVio.OfficeConnect.Clients.Interfaces;
    using Xunit;

    public class LoginClientTests
    {
        [Fact]
        public void SuccessfulLogOnSavesTheConnectionWithItsProvider()
        {
            var connections = new FakeConnectionInfoClient();
            var view = new FakeLoginViewClient(new LoginResult(new UserCredential("ann", "secret")));
            var client = new LoginClient(connections, view, new LoginProvider[] { new UserLoginProvider() });

            var credential = client.GetCredential(false, false);

            Assert.Equal("ann", Assert.IsType<UserCredential>(credential).UserName);
            // The saved connection records the id of the provider that logged on, "user" here.
            Assert.Equal("user", connections.Updated.LoginProviderId);
            // The same instance is saved and made current.
            Assert.Same(connections.Updated, connections.Current);
        }

        [Fact]
        public void LogOnSentBackToTheConnectionsIsRetriedWithTheChosenConnection()
        {
            var connections = new FakeConnectionInfoClient();
            var chosen = new ConnectionInfo { Name = "Other" };
            // Answered in order: the first log-on asks for the connections dialog, and the retry
            // logs on. A third log-on would throw on the empty queue.
            var view = new FakeLoginViewClient(
                new LoginResult(ChangeLoginSettingsRequest.Connection),
                new LoginResult(new UserCredential("ann", "secret")))
            {
                ManagedConnection = chosen,
            };
            var client = new LoginClient(connections, view, new LoginProvider[] { new UserLoginProvider() });

            var credential = client.GetCredential(false, false);

            Assert.NotNull(credential);
            Assert.Equal(2, view.LogOnCount);
            Assert.Equal(1, view.ManageConnectionsCount);
            // Holds because the fake's CreateConnectionWithPropertiesApplied returns the instance
            // it is given.
            Assert.Same(chosen, connections.Updated);
            Assert.Same(chosen, client.LoginProvider.ConnectionInfo);
        }

        [Fact]
        public void CancelledLogOnReturnsNoCredentialAndSavesNothing()
        {
            var connections = new FakeConnectionInfoClient();
            // The cast picks the credential constructor; a null credential is how the view reports
            // a cancelled log-on.
            var view = new FakeLoginViewClient(new LoginResult((ICredential)null));
            var client = new LoginClient(connections, view, new LoginProvider[] { new UserLoginProvider() });

            Assert.Null(client.GetCredential(false, false));
            // Updated stays null unless UpdateConnection is called.
            Assert.Null(connections.Updated);
        }

        [Fact]
        public void CancelledConnectionsDialogEndsTheLogOnWhenTheOnlyProviderCannotLogOn()
        {
            var connections = new FakeConnectionInfoClient();
            // No results are queued, so any log-on call would throw. ManagedConnection is null, so
            // the dialog returns as cancelled.
            var view = new FakeLoginViewClient();
            var client = new LoginClient(connections, view, new LoginProvider[] { new NoConnectionLoginProvider() });

            Assert.Null(client.GetCredential(false, false));
            Assert.Equal(1, view.ManageConnectionsCount);
            Assert.Equal(0, view.LogOnCount);
        }

        /// <summary>
        /// Provider with no login display, which the test relies on being unable to log on.
        /// </summary>
        private sealed class NoConnectionLoginProvider : LoginProvider
        {
            public override string Id => "none";

            public override LoginDisplay LoginDisplay => null;
        }

        private sealed class FakeLoginViewClient : ILoginViewClient
        {
            private readonly Queue<LoginResult> results;

            public FakeLoginViewClient(params LoginResult[] results)
            {
                // One result is dequeued per log-on call, whichever overload is used.
                this.results = new Queue<LoginResult>(results);
            }

            public ConnectionInfo ManagedConnection { get; set; }

            public int LogOnCount { get; private set; }

            public int ManageConnectionsCount { get; private set; }

            public LoginResult GetCredential(WebLoginProvider provider, IEnumerable<LoginProvider> loginProviders, IEnumerable<ConnectionInfo> connections, bool preventLoginChange, bool requireNewLogin)
            {
                this.LogOnCount++;
                return this.results.Dequeue();
            }

            public LoginResult GetCredential(UserLoginProvider provider, bool preventLoginChange)
            {
                this.LogOnCount++;
                return this.results.Dequeue();
            }

            public ConnectionInfo ManageConnections(LoginProvider loginProvider, IConnectionInfoClient connectionInfoClient)
            {
                // A dialog that keeps reopening would never end the log on.
                if (++this.ManageConnectionsCount > 5)
                {
                    throw new System.InvalidOperationException("The connections dialog was opened again and again.");
                }

                return this.ManagedConnection;
            }

            public bool ChangeCommonConnectionProperties(LoginProvider loginProvider, IConnectionInfoClient connectionInfoClient)
            {
                // Always declines changes to the common properties.
                return false;
            }
        }

        private sealed class FakeConnectionInfoClient : IConnectionInfoClient
        {
            /// <summary>
            /// The one connection returned by both GetConnection and GetConnections.
            /// </summary>
            private readonly ConnectionInfo connection = new ConnectionInfo { Name = "Default" };

            public ConnectionInfo Updated { get; private set; }

            public ConnectionInfo Current { get; private set; }

            /// <summary>
            /// Returns the same instance, so tests can compare with Assert.Same.
            /// </summary>
            public ConnectionInfo CreateConnectionWithPropertiesApplied(ConnectionInfo connection) => connection;

            public ConnectionInfo CreateNewConnection() => new ConnectionInfo();

            public ConnectionInfo GetConnection() => this.connection;

            public ConnectionInfoCollection GetConnections() => new ConnectionInfoCollection { this.connection };

            public void RemoveConnection(ConnectionInfo connection)
            {
            }

            public void SetCurrentConnection(ConnectionInfo connection) => this.Current = connection;

            public void UpdateConnection(ConnectionInfo connection) => this.Updated = connection;

            public IEnumerable<ConnectionProperty> GetCommonProperties() => new ConnectionProperty[0];

            public void UpdateCommonProperties(IEnumerable<IValueConnectionPropertyMetadata> properties)
            {
            }
        }
    }
}
