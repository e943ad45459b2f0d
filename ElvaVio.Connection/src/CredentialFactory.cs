namespace ElvaVio.Connection
{
    /// <summary>
    /// Represents an abstract credential factory class.
    /// </summary>
    public abstract class CredentialFactory
    {
        /// <summary>
        /// Initializes a new instance of the <c>CredentialFactory</c> class.
        /// </summary>
        protected CredentialFactory()
        {
        }

        /// <summary>
        /// Creates a credential using the specified <paramref name="credentialSource"/>.
        /// </summary>
        /// <param name="credentialSource">The source of the credential data.</param>
        /// <returns>An instance of a login provider specific credential.</returns>
        public abstract ICredential CreateCredential(ICredentialSource credentialSource);
        
        /// <summary>
        /// Creates a credential using the specified <paramref name="credentialContent"/>.
        /// </summary>
        /// <param name="credentialContent">The login parameters.</param>
        /// <returns>An instance of a login provider specific credential.</returns>
        public abstract ICredential CreateCredential(string credentialContent);

        /// <summary>
        /// Creates a credential using the credential content and the associated connection information.
        /// </summary>
        /// <param name="credentialContent">The credential content.</param>
        /// <param name="info">The associated connection information.</param>
        /// <returns>A crednetial based on the passed in parameters.</returns>
        public abstract ICredential CreateCredential(string credentialContent, ConnectionInfo info);
    }
}
