namespace ElvaVio.Connection.Tests
{
    using System;
    using ElvaVio.Common;
    using Xunit;

    public class CredentialTests
    {
        [Fact]
        public void UserLoginProviderMakesCredentialsFromTheLoginForm()
        {
            var provider = new UserLoginProvider();
            Assert.True(provider.CanLogIn);

            // The password goes in as a SecureString and is expected back in plain text from
            // Password.
            var credential = provider.CredentialFactory.CreateCredential(new UserCredentialSource("Ann", "secret".ConvertToSecureString()));

            var user = Assert.IsType<UserCredential>(credential);
            Assert.True(user.IsValid());
            Assert.Equal("secret", user.Password);
        }

        [Fact]
        public void UserCredentialFactoryIgnoresOtherSources()
        {
            var factory = new UserCredentialFactory();

            // A web source carries a URL and page markup, not a user name and password, so this
            // factory returns null for it.
            Assert.Null(factory.CreateCredential(new WebCredentialSource(new Uri("https://login.example.test/"), "<html/>")));
        }

        [Fact]
        public void PersistedUserCredentialIsReadBack()
        {
            var persisted = new UserCredential("Ann", "secret").ToPersistentString();

            var credential = new UserCredentialFactory().CreateCredential(persisted, new ConnectionInfo());

            var user = Assert.IsType<UserCredential>(credential);
            Assert.Equal("Ann", user.UserName);
            Assert.Equal("secret", user.Password);
        }

        [Fact]
        public void PersistedUserCredentialWithoutPasswordGivesNoCredential()
        {
            var factory = new UserCredentialFactory();

            // Persisted XML with a user name but no password attribute gives null rather than a
            // credential with an empty password.
            Assert.Null(factory.CreateCredential("<userCredential userName=\"Ann\" />"));
        }

        [Fact]
        public void UserEqualsComparesUserNamesIgnoringCaseAndOnlyBetweenUserCredentials()
        {
            var ann = new UserCredential("Ann", "one");

            Assert.True(ann.UserEquals(new UserCredential("ANN", "two")));
            Assert.False(ann.UserEquals(new UserCredential("Bob", "one")));
            // A token credential under the same name still counts as a different user.
            Assert.False(ann.UserEquals(new TokenCredential("Ann")));
        }

        [Fact]
        public void TokenCredentialIsValidOnlyWithAToken()
        {
            var credential = new TokenCredential();
            Assert.False(credential.IsValid());

            credential.FromString("abc");

            Assert.True(credential.IsValid());
            Assert.Equal("<tokenCredential token=\"abc\" />", credential.ToPersistentString());
        }

        [Fact]
        public void PersistedTokenCredentialIsReadBack()
        {
            var credential = new TokenCredential();

            // FromString also takes the persisted XML form, not only the bare token used in the
            // test above.
            credential.FromString(new TokenCredential("abc").ToPersistentString());

            Assert.Equal("abc", credential.Token);
        }
    }
}
