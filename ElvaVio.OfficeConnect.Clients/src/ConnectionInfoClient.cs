using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common.Configuration;

namespace ElvaVio.OfficeConnect.Clients
{
	/// <summary>
	/// Contains methods for managing the current connection information.
	/// </summary>
	public abstract class ConnectionInfoClient : IConnectionInfoClient
	{
		/// <summary>
		/// Holds the current connection information.
		/// </summary>
		private ConnectionInfo currentConnectionInfo;

		/// <summary>
		/// Creates a new connection that has the same values as the specified
		/// connection, but with properties applied if needed.
		/// </summary>
		/// <param name="connection">The connection to copy.</param>
		/// <returns>A new <see cref="ConnectionInfo"/> instance that contains
		/// the properties being copied.</returns>
		/// <exception cref="ArgumentNullException">
		/// <para><paramref name="connection"/> is <strong>null</strong>.</para>
		/// </exception>
		public abstract ConnectionInfo CreateConnectionWithPropertiesApplied(ConnectionInfo connection);

		/// <summary>
		/// Creates and returns a new connection with no values.
		/// </summary>
		/// <returns>A connection with no values.</returns>
		public abstract ConnectionInfo CreateNewConnection();

		/// <summary>
		/// Holds the settings instance
		/// </summary>
		private readonly SharedSettingsClient settingsClient = new SharedSettingsClient();

		/// <summary>
		/// Retrieves common connection properties from a properties file.
		/// </summary>
		/// <returns>A list of common connection properties.</returns>
		public IEnumerable<ConnectionProperty> GetCommonProperties()
		{
			return ConnectionConfiguration.LoadSharedConnections().CommonProperties;
		}

		/// <summary>
		/// Gets the current connection. If none has been set yet, the last used
		/// connection from configuration is loaded, or a new one is created.
		/// </summary>
		/// <value>The current connection.</value>
		public ConnectionInfo GetConnection()
		{
			// The value is cached after the first call, so later changes to the configuration file
			// are not seen until SetCurrentConnection, UpdateConnection or RemoveConnection
			// replaces it.
			if (currentConnectionInfo == null) {
				ConnectionInfoCollection connections = ConnectionConfiguration.LoadSharedConnections();
				// if no connections were loaded, create a new one and apply common properties
				// from the load configuration
				if (!connections.Any()) {
					ConnectionInfo newConnection = CreateNewConnection();

					// Common properties can exist in the file even when it holds no connections,
					// so a first connection still picks them up.
					if (!connections.CommonProperties.IsNullOrEmpty()) {
						newConnection.ApplyCommonProperties(connections.CommonProperties);
					}

					currentConnectionInfo = newConnection;
				} else {
					// Falls back to the first stored connection when the remembered id matches
					// none, for example after that connection was removed.
					ConnectionInfo connInfo = connections.FirstOrDefault(c => c.Id == settingsClient.LastConnectionId) ?? connections.First();
					// The stored connection is not returned as is; the copy made by the derived
					// class becomes the current one.
					currentConnectionInfo = CreateConnectionWithPropertiesApplied(connInfo);
				}
			}

			return currentConnectionInfo;
		}

		/// <summary>
		/// Retrieves all of the connections defined in the connections
		/// configuration file.
		/// </summary>
		/// <returns>The collection of connections from configuration.</returns>
		public ConnectionInfoCollection GetConnections()
		{
			return ConnectionConfiguration.LoadSharedConnections();
		}

		/// <summary>
		/// Removes a <see cref="ConnectionInfo"/> from the configuration.
		/// </summary>
		/// <param name="connection">The connection to remove.</param>
		/// <exception cref="ArgumentNullException">
		/// <para><paramref name="connection"/> is <strong>null</strong>.</para>
		/// </exception>
		public void RemoveConnection(ConnectionInfo connection)
		{
			if (connection == null) {
				throw new ArgumentNullException(nameof(connection));
			}

			// Each change reloads the file, edits it and saves it in full, so edits made elsewhere
			// since the last load are kept unless they touch the same entry.
			ConnectionInfoCollection connections = ConnectionConfiguration.LoadSharedConnections();
			connections.Remove(connection.Id);

			// When the removed connection was current, the next stored one takes its place, or
			// null if none are left, in which case GetConnection rebuilds it on the next call.
			if (currentConnectionInfo?.Id == connection.Id) {
				currentConnectionInfo = connections.Any() ? CreateConnectionWithPropertiesApplied(connections.First()) : null;
			}

			ConnectionConfiguration.SaveSharedConnections(connections);
		}

		/// <summary>
		/// Sets the current connection that will be used for planning, instead of
		/// using the settings file defaults.
		/// </summary>
		/// <param name="connection">The new connection</param>
		public void SetCurrentConnection(ConnectionInfo connection)
		{
			currentConnectionInfo = connection;

			// Only a changed id is written, which avoids saving the settings file on every call; a
			// null connection clears the current one but leaves the remembered id alone.
			if (connection != null && settingsClient.LastConnectionId != connection.Id) {
				settingsClient.LastConnectionId = connection.Id;
				settingsClient.Save();
			}
		}

		/// <summary>
		/// Updates the common configuration properties.
		/// </summary>
		/// <param name="properties">The common properties.</param>
		/// <exception cref="ArgumentException"><paramref name="properties"/> is null
		/// or empty.</exception>
		public void UpdateCommonProperties(IEnumerable<IValueConnectionPropertyMetadata> properties)
		{
			if (properties.IsNullOrEmpty()) {
				// Empty collections cannot be serialized.
				throw new ArgumentException("Value can't be null or empty.");
			}

			ConnectionInfoCollection connections = ConnectionConfiguration.LoadSharedConnections();

			// An empty value removes the key from the common set instead of storing a blank entry.
			foreach (IValueConnectionPropertyMetadata property in properties) {
				if (string.IsNullOrEmpty(property.StringValue)) {
					connections.RemoveCommonProperty(property.PropertyKey);
				}
				else {
					// The third argument marks the property as common.
					connections.SetCommonProperty(new ConnectionProperty(property.PropertyKey, property.StringValue, true));
				}
			}

			ConnectionConfiguration.SaveSharedConnections(connections);
		}

		/// <summary>
		/// Updates the connection in the configuration. If a connection with
		/// the same unique identifier already exists, it is overwritten.
		/// </summary>
		/// <param name="connection">The connection to update.</param>
		/// <exception cref="ArgumentNullException">
		/// <para><paramref name="connection"/> is <strong>null</strong>.</para>
		/// </exception>
		public void UpdateConnection(ConnectionInfo connection)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			ConnectionInfoCollection connections = ConnectionConfiguration.LoadSharedConnections();

			// The collection's Add is expected to replace an entry with the same id, as the
			// summary states.
			connections.Add(connection);

			// The new connection becomes current here, but the remembered last id is only updated
			// through SetCurrentConnection.
			currentConnectionInfo = connection;

			ConnectionConfiguration.SaveSharedConnections(connections);
		}
	}
}
