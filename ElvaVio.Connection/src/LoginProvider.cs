namespace ElvaVio.Connection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents an abstract way of logging on to a data source: it knows which connection
    /// properties it needs, whether it can log on with the current connection, and the factory
    /// that makes its credentials.
    /// </summary>
    public abstract class LoginProvider
    {
        /// <summary>
        /// Gets the identifier of the login provider, stored in a connection's LoginProviderId.
        /// </summary>
        public abstract string Id { get; }

        /// <summary>
        /// Gets the provider's branding.
        /// </summary>
        public abstract LoginDisplay LoginDisplay { get; }

        /// <summary>
        /// Gets a value indicating whether the provider can log on with the current connection.
        /// </summary>
        public bool CanLogIn { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether common connection properties the provider needs are
        /// missing or invalid, so they must be set before logging on.
        /// </summary>
        public bool IsMissingCommonConfiguration { get; protected set; }

        /// <summary>
        /// Gets the factory that creates the provider's credentials.
        /// </summary>
        public CredentialFactory CredentialFactory { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the provider supplies connection property metadata.
        /// </summary>
        public bool HasConnectionPropertyMetadata { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the user can define more than one connection for the provider.
        /// </summary>
        public bool AreMultipleConnectionsSupported { get; protected set; }

        /// <summary>
        /// Gets the connection info used to log on, as set by <see cref="SetConnectionInfo"/>.
        /// </summary>
        public ConnectionInfo ConnectionInfo { get; private set; }

        /// <summary>
        /// Gets the metadata of the properties that define a new connection.
        /// </summary>
        /// <returns>The connection property metadata; empty when the provider has none.</returns>
        public virtual IEnumerable<ConnectionPropertyMetadata> GetConnectionPropertyMetadata()
        {
            return Enumerable.Empty<ConnectionPropertyMetadata>();
        }

        /// <summary>
        /// Gets the metadata of the properties that define a connection, holding the values of
        /// the specified connection.
        /// </summary>
        /// <param name="connectionInfo">The connection whose values the metadata holds.</param>
        /// <returns>The connection property metadata; empty when the provider has none.</returns>
        public virtual IEnumerable<ConnectionPropertyMetadata> GetConnectionPropertyMetadata(ConnectionInfo connectionInfo)
        {
            return Enumerable.Empty<ConnectionPropertyMetadata>();
        }

        /// <summary>
        /// Gets the metadata of the properties that all connections share, holding the common
        /// values of the specified connections.
        /// </summary>
        /// <param name="connections">The connections whose common values the metadata holds.</param>
        /// <returns>The common connection property metadata; empty when the provider has none.</returns>
        public virtual IEnumerable<ConnectionPropertyMetadata> GetCommonConnectionPropertyMetadata(ConnectionInfoCollection connections)
        {
            return Enumerable.Empty<ConnectionPropertyMetadata>();
        }

        /// <summary>
        /// Sets the connection info to be used for logging on.
        /// </summary>
        /// <param name="connectionInfo">The connection info to set.</param>
        /// <exception cref="ArgumentNullException"><paramref name="connectionInfo"/> is null.</exception>
        public virtual void SetConnectionInfo(ConnectionInfo connectionInfo)
        {
            this.ConnectionInfo = connectionInfo ?? throw new ArgumentNullException(nameof(connectionInfo));
        }

        /// <summary>
        /// Clears what a previous log on left behind, so that the next log on starts anew.
        /// </summary>
        public virtual void ResetLogin()
        {
        }
    }
}
