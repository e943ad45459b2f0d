namespace ElvaVio.Connection
{
    using System;
    using System.Security;

    /// <summary>
    /// Represents a user credential source.
    /// </summary>
    public class UserCredentialSource : ICredentialSource
    {
        /// <summary>
        /// Gets the <c>UserName</c> for the credential.
        /// </summary>
        public string UserName { get; }

        /// <summary>
        /// Gets the password for the credential.
        /// </summary>
        public SecureString Password { get; }

        /// <summary>
        /// Initializes a new instance of the <c>UserCredentialSource</c> class with the
        /// specified <paramref name="userName"/> and <paramref name="password"/>.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="password">The credential password.</param>
        public UserCredentialSource(string userName, SecureString password)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(userName));
            }
            // The password object is stored as given and not copied. UserCredential makes its own
            // copy.
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }
            this.UserName = userName;
            this.Password = password;
        }
    }
}
