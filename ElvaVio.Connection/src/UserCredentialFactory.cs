namespace ElvaVio.Connection
{
    using System;
    using ElvaVio.Common;

    /// <summary>
    /// Creates a <c>UserCredential</c> object.
    /// </summary>
    public class UserCredentialFactory : CredentialFactory
    {
        /// <summary>
        /// Creates a credential using the specified <paramref name="credentialSource"/>.
        /// </summary>
        /// <param name="credentialSource">The source of the credential data.</param>
        /// <returns>An instance of a login provider specific credential.</returns>
        public override ICredential CreateCredential(ICredentialSource credentialSource)
        {
            // Any other source type, including null, returns null instead of throwing.
            if (!(credentialSource is UserCredentialSource userCredentialSource))
            {
                return null;
            }

            // UserCredential copies the SecureString, so the source keeps ownership of its own
            // instance.
            return new UserCredential(userCredentialSource.UserName, userCredentialSource.Password);
        }

        /// <summary>
        /// Creates a credential using the specified <paramref name="credentialContent"/>.
        /// </summary>
        /// <param name="credentialContent">The login parameters.</param>
        /// <returns>An instance of a login provider specific credential.</returns>
        public override ICredential CreateCredential(string credentialContent)
        {
            // Empty content throws here, whereas UserCredential.FromString would silently ignore
            // it.
            if (string.IsNullOrEmpty(credentialContent))
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(credentialContent));
            }

            try
            {
                var credential = new UserCredential();
                credential.FromString(credentialContent);
                return credential;
            }
            catch (XmlFormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Creates a credential using the credential content and the associated connection information.
        /// </summary>
        /// <param name="credentialContent">The credential content.</param>
        /// <param name="info">The associated connection information.</param>
        /// <returns>A crednetial based on the passed in parameters.</returns>
        public override ICredential CreateCredential(string credentialContent, ConnectionInfo info)
        {
            // The connection info is ignored; user credentials depend only on the content.
            return CreateCredential(credentialContent);
        }
    }
}
