namespace ElvaVio.Connection
{
    using System;
    using System.Security;
    using System.Xml.Linq;
    using ElvaVio.Common;

    /// <summary>
    /// Represents user credentials for logging on to an ElvaVio host server.
    /// </summary>
    public sealed class UserCredential : ICredential
    {
        /// <summary>
        /// Gets the name of the XML element that represents an instance
        /// of this class.
        /// </summary>
        public const string XmlElementName = "userCredential";

        /// <summary>
        /// The name of the XML attribute that represents the user name.
        /// </summary>
        public const string UserNameAttributeName = "userName";

        /// <summary>
        /// The name of the XML attribute that represents the password.
        /// </summary>
        public const string PasswordAttributeName = "password";

        /// <summary>
        /// Gets an indicator of how long the credential is good for before it times out.
        /// </summary>
        public TimeSpan Timeout { get; }

        /// <summary>
        /// The name of the user.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Gets an unsecure string representation of the password.
        /// </summary>
        public string Password
        {
            // The text is rebuilt from the secure password on every read. Returns null when no
            // secure password is set.
            get
            {
                return this.SecurePassword?.ConvertToUnsecureString();
            }
        }

        /// <summary>
        /// The secure password.
        /// </summary>
        private SecureString SecurePassword { get; set; }

        /// <summary>
        /// Initializes a new instance of the <c>UserCredential</c> class.
        /// </summary>
        public UserCredential()
        { }


        /// <summary>
        /// Initializes a new instance of the <c>UserCredential</c> class using the specified user name and
        /// security password.
        /// </summary>
        /// <param name="userName">The name of the user.</param>
        /// <param name="securePassword">The secure password for the user name.</param>
        /// <exception cref="System.ArgumentException">The user name is <c>null</c> or empty.</exception>
        /// <exception cref="System.ArgumentNullException">The password is <c>null</c>.</exception>
        public UserCredential(string userName, SecureString securePassword)
        {
            // The exception reports the parameter as "userName", the same name as the XML
            // attribute.
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("Value can't be null or empty.", UserNameAttributeName);
            }

            // Only null is rejected here. An empty SecureString is accepted, unlike the string
            // overload.
            if (securePassword == null)
            {
                throw new ArgumentNullException(nameof(securePassword));
            }

            this.UserName = userName;
            // Copy keeps this instance independent of the caller's SecureString. Disposing or
            // changing the original does not affect it.
            this.SecurePassword = securePassword.Copy();
        }

        /// <summary>
        /// Initializes a new instance of the <c>UserCredential</c> class using the specified user name and
        /// password.
        /// </summary>
        /// <param name="userName">The name of the user.</param>
        /// <param name="password">The password for the user name.</param>
        /// <exception cref="System.ArgumentException">The user name or password is <c>null</c> or empty.</exception>
        public UserCredential(string userName, string password)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("Value can't be null or empty.", UserNameAttributeName);
            }

            // An empty string password throws here, while the SecureString overload accepts an
            // empty password.
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("Value can't be null or empty.", PasswordAttributeName);
            }

            this.UserName = userName;
            this.SecurePassword = password.ConvertToSecureString();
        }

        /// <summary>
        /// Persists the <c>UserCredential</c> object to his string representation.
        /// </summary>
        /// <returns>A persisted string representation of this <c>UserCredential</c>.</returns>
        /// <remarks>A value initialized by a call to the <see cref="UserCredential.FromString"/> method
        /// should result in the same <c>UserCredential</c> info as passed in to this method.</remarks>
        public string ToPersistentString()
        {
            var element = new XElement(XmlElementName);
            // An empty user name or password leaves its attribute out, so an unset credential
            // persists as a bare userCredential element.
            if (!string.IsNullOrEmpty(this.UserName))
            {
                element.SetAttributeValue(UserNameAttributeName, this.UserName);
            }
            if (!string.IsNullOrEmpty(this.Password))
            {
                // The password is written as attribute text, so the result must be stored with the
                // same care as the password itself.
                element.SetAttributeValue(PasswordAttributeName, this.Password);
            }

            return element.ToString();
        }

        /// <summary>
        /// Initializes a <c>UserCredential</c> object from his string representation.
        /// </summary>
        /// <param name="credential">A string version of a <c>UserCredential</c> object.</param>
        /// <remarks>Use the <see cref="UserCredential.ToPersistentString"/> method to retrieve a string 
        /// representation of this object.</remarks>
        public void FromString(string credential)
        {
            // Null or empty input leaves UserName and the password unchanged.
            if (string.IsNullOrEmpty(credential))
            {
                return;
            }

            // Malformed XML makes XElement.Parse throw XmlException.
            var element = XElement.Parse(credential);
            this.UserName = element?.GetAttributeValue(UserNameAttributeName);
            var pass = element?.GetAttributeValue(PasswordAttributeName);
            // With no password value read, SecurePassword is null, so Password returns null and
            // IsValid returns false.
            this.SecurePassword = pass?.ConvertToSecureString();
        }

        /// <summary>
        /// Checks that the credential has the required values.
        /// </summary>
        /// <returns>True, if password and username are present</returns>
        public bool IsValid()
        {
            // Reading Password converts the secure password to a string.
            return !string.IsNullOrEmpty(this.UserName) && !string.IsNullOrEmpty(this.Password);
        }

        /// <summary>
        /// Checks that the provided credential has the same user.
        /// </summary>
        /// <param name="credential">The credential to check for user.</param>
        /// <returns>True, if credentials have the same user</returns>
        public bool UserEquals(ICredential credential)
        {
            if (credential == null)
            {
                // Unlike TokenCredential.UserEquals, a null argument throws here.
                throw new ArgumentNullException(nameof(credential));
            }
            var other = credential as UserCredential;
            // Only another UserCredential can match. User names are compared without regard to
            // case.
            return other != null && other.UserName != null && other.UserName.Equals(this.UserName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Updates the provided <see cref="ConnectionInfo"/> object using the current credential.
        /// </summary>
        /// <param name="info">The connection info object.</param>
        /// <remarks>Currently this method performs no operation.</remarks>
        public void UpdateConnectionInfo(ConnectionInfo info)
        {
        }
    }
}
