using ElvaVio.Connection;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Represents the simple result from a call to IAuthenticationProxy.GetCredentials
    /// </summary>
    public sealed class CredentialResult
    {
        /// <summary>
        /// Gets a value indicating whether or not this credentials was from a persistent store or not.
        /// </summary>
        public bool FromPersistentStore { get; }

        /// <summary>
        /// Gets the ICredential value.
        /// </summary>
        public ICredential Credential { get; }

        /// <summary>
        /// Set only by the three-argument constructor; false otherwise.
        /// </summary>
        public bool Canceled { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialResult"/> class.
        /// </summary>
        /// <param name="credential">he credentials that were returned for this call.</param>
        /// <param name="fromPersistentStore">Whether or not these credentials were obtained from a persistent store.</param>
        public CredentialResult(ICredential credential, bool fromPersistentStore)
        {
            Credential = credential;
            FromPersistentStore = fromPersistentStore;
        }

        /// <summary>
        /// Extends the two-argument constructor with the canceled flag.
        /// </summary>
        public CredentialResult(ICredential credential, bool fromPersistentStore, bool canceled) : this(credential, fromPersistentStore)
        {
            Canceled = canceled;
        }
    }
}
