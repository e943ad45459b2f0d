using ElvaVio.Connection;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Clients.Interfaces
{
    /// <summary>
    /// Reads and edits the stored server connections and the common properties shared across them.
    /// </summary>
    public interface IConnectionInfoClient
    {
        /// <summary>
        /// Creates a connection using properties from an API endpoint provider and the login provider.
        /// </summary>
        ConnectionInfo CreateConnectionWithPropertiesApplied(ConnectionInfo connection);

        /// <summary>
        /// Creates a default connection without applying any predefined properties.
        /// </summary>
        ConnectionInfo CreateNewConnection();
        /// <summary>
        /// Returns the connection currently chosen for sign-in.
        /// </summary>
        ConnectionInfo GetConnection();
        ConnectionInfoCollection GetConnections();
        void RemoveConnection(ConnectionInfo connection);
        void SetCurrentConnection(ConnectionInfo connection);
        void UpdateConnection(ConnectionInfo connection);

        /// <summary>
        /// Returns all common connection properties to use with this login provider from the API endpoint provider
        /// </summary>
        IEnumerable<ConnectionProperty> GetCommonProperties();
        /// <summary>
        /// Takes property metadata rather than ConnectionProperty values, so callers pass only what
        /// carries a value to store.
        /// </summary>
        void UpdateCommonProperties(IEnumerable<IValueConnectionPropertyMetadata> properties);
    }
}
