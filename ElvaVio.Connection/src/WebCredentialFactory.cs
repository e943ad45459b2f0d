namespace ElvaVio.Connection
{
    using System;

    /// <summary>
    /// Represents an abstract factory for credentials obtained through a web login page.
    /// </summary>
    public abstract class WebCredentialFactory : CredentialFactory
    {
        /// <summary>
        /// The full path to the <c>LoginURL.</c>
        /// </summary>
        public Uri LoginUrl { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <c>WebCredentialFactory</c> class.
        /// </summary>
        protected WebCredentialFactory()
        {                
        }

        /// <summary>
        /// Initializes a new instance of the <c>WebCredentialFactory</c> class using the specified login URL.
        /// </summary>
        /// <param name="loginUrl">The URL of the login page.</param>
        /// <exception cref="ArgumentNullException"><paramref name="loginUrl"/> is null.</exception>
        protected WebCredentialFactory(Uri loginUrl)
        {
            // A null URL throws here.
            this.LoginUrl = loginUrl ?? throw new ArgumentNullException(nameof(loginUrl));
        }
    }
}
