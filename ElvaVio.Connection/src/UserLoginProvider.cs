namespace ElvaVio.Connection
{
    /// <summary>
    /// Represents a login provider that logs on with a user name and password.
    /// </summary>
    public class UserLoginProvider : LoginProvider
    {
        private static readonly LoginDisplay loginDisplay = new LoginDisplay(Strings.UserLoginLabel, "#005CB9");

        /// <summary>
        /// Initializes a new instance of the <c>UserLoginProvider</c> class, which makes
        /// <see cref="UserCredential"/> instances and can always log on.
        /// </summary>
        public UserLoginProvider()
        {
            this.CredentialFactory = new UserCredentialFactory();
            this.CanLogIn = true;
        }

        /// <summary>
        /// Gets the Id stored in the connections that log on with a user name and password.
        /// </summary>
        public override string Id => "user";

        /// <summary>
        /// Gets the provider's branding.
        /// </summary>
        public override LoginDisplay LoginDisplay => loginDisplay;
    }
}
