namespace ElvaVio.Connection
{
    using System;

    /// <summary>
    /// Represents a credential used to log on to a data source.
    /// </summary>
    public interface ICredential
    {
        /// <summary>
        /// Gets an indicator of how long the credential is good for before it times out.
        /// </summary>
        TimeSpan Timeout { get; }

        /// <summary>
        /// Checks that the credential has the required values.
        /// </summary>
        /// <returns>A value indicating whether the credential is valid.</returns>
        bool IsValid();

        /// <summary>
        /// Checks that the provided credential has the same user.
        /// </summary>
        /// <param name="credential">The credential to check for user.</param>
        /// <returns>A value indicating whether the provided credential is for the same user.</returns>
        bool UserEquals(ICredential credential);

        /// <summary>
        /// Persists the credential to its string representation.
        /// </summary>
        /// <returns>A persisted string representation of the credential.</returns>
        string ToPersistentString();

        /// <summary>
        /// Initializes the credential from its string representation.
        /// </summary>
        /// <param name="credential">The string representation made by <see cref="ToPersistentString"/>.</param>
        void FromString(string credential);

        /// <summary>
        /// Updates the provided <see cref="ConnectionInfo"/> object using the credential.
        /// </summary>
        /// <param name="info">The connection info object.</param>
        void UpdateConnectionInfo(ConnectionInfo info);
    }
}
