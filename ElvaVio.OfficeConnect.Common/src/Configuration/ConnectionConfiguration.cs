namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System;
    using System.IO;
    using ElvaVio.Common;
    using ElvaVio.Connection;

    /// <summary>
    /// Configuration and management of connections for the AI Connect suite.
    /// </summary>
    /// <remarks>
    /// Connections are persisted in connections.config in the shared data folder. When connections are loaded, that stored file
    /// is synchronized with the connections seeded in the registry.
    ///
    /// Centralizing all connection management in this single class allows for supplementing the Connections stored in the .config file
    /// with other connection stores in the future, and minimizes the number of places where code manipulates or updates the Connections
    /// configuration.
    /// </remarks>
    public class ConnectionConfiguration
    {
        private const string ConnectionsFileName = "connections.config";
        private const string ConnectionsKeyName = "Connections";

        private static readonly string connectionsKeyPath = Path.Combine("SOFTWARE\\ElvaVio", ConnectionsKeyName);

        private IConnectionConfigurationStore persistedConnectionStore;
        private IConnectionConfigurationStore seededConnectionStore;

        /// <summary>
        /// Initializes a new instance of the ConnectionConfiguration class.
        /// </summary>
        /// <param name="persistedConnectionStore">The store for connections that are always persisted.</param>
        /// <param name="seededConnectionStore">The store for connections that are seeded and can be removed.</param>
        internal ConnectionConfiguration(IConnectionConfigurationStore persistedConnectionStore, IConnectionConfigurationStore seededConnectionStore)
        {
            // The seeded store may be null; loading then returns only the persisted connections.
            this.persistedConnectionStore = persistedConnectionStore ?? throw new ArgumentNullException(nameof(persistedConnectionStore));

            // While seeded connections are required in practice, they are marked optional to support unit testing.
            this.seededConnectionStore = seededConnectionStore;
        }

        /// <summary>
        /// Loads the shared connection information from the appropriate configuration files.
        /// </summary>
        /// <returns>The connection information.</returns>
        public static ConnectionInfoCollection LoadSharedConnections()
        {
            // A new instance per call, so nothing is cached between loads.
            var persistedFile = Path.Combine(ProductInfo.SharedDataFolder, ConnectionsFileName);
            var connectionConfiguration = new ConnectionConfiguration(
                new XmlFileConnectionConfigurationStore(persistedFile),
                new RegistryConnectionConfigurationStore(connectionsKeyPath));
            return connectionConfiguration.LoadConnections();
        }

        /// <summary>
        /// Saves the shared connection information to the appropriate configuration files.
        /// </summary>
        /// <param name="connections">The connections to save.</param>
        public static void SaveSharedConnections(ConnectionInfoCollection connections)
        {
            var persistedFile = Path.Combine(ProductInfo.SharedDataFolder, ConnectionsFileName);
            var connectionConfiguration = new ConnectionConfiguration(
                new XmlFileConnectionConfigurationStore(persistedFile),
                new RegistryConnectionConfigurationStore(connectionsKeyPath));
            connectionConfiguration.SaveConnections(connections);
        }

        /// <summary>
        /// Loads the connections, incorporating the stores as applicable.
        /// </summary>
        /// <returns>The loaded connections.</returns>
        public ConnectionInfoCollection LoadConnections()
        {
            // We cannot do a simple "union" of the two connections collections onto each other, as individual connections can be updated within
            // the connections file from external processes, e.g. an update to an existing system's URL. Ideally, the seeded connection store
            // would be updated independently of the persisted connection store, but it's simpler just to sync them.
            //
            // We keep this as a two-phase operation, where we load the persisted connections despite knowing that the seeded connections might
            // be updated. This allows us to not have to compare every tick between the two stores, and also gives us a canonical list of connections
            // after the load - e.g., if one of the "unmanaged connections" was deleted in the persisted store, the load will enforce that the connection
            // is removed from the seeded store entirely.
            var loadedConnections = this.persistedConnectionStore.LoadConnections();

            // This should only be false for situations like unit testing; we still want to support that.
            var lastModifiedTime = loadedConnections?.LastModified ?? DateTime.MinValue;
            // The persisted file's LastModified time is passed so the seeded store can compare it
            // with its own data; with nothing persisted, MinValue is passed.
            var seededConnections = this.seededConnectionStore?.LoadConnections(lastModifiedTime);

            // If there was nothing loaded in the seeded connections (loaded previously, loaded last time
            // and not seeded time, or failed to load), just return the persisted files even if they are
            // null, as they are the single source of truth. If there *is* seeded connections, simply copy them
            // into the existing loaded collection unless the loaded collection is empty.
            if (seededConnections != null)
            {
                // Nothing persisted yet, so the seeded set becomes the whole list as it stands.
                if (loadedConnections.IsNullOrEmpty())
                {
                    loadedConnections = seededConnections;
                }
                else
                {
                    // The seeded store decides through RemoveUnmanagedConnections whether
                    // connections missing from its set are removed.
                    loadedConnections.Synchronize(seededConnections, this.seededConnectionStore.RemoveUnmanagedConnections);
                }

                // Even if we didn't actually update anything, now we persist the updated collection so that (a) we can detect future updates and
                // (b) the persisted collection is "ready to load" in a later run.
                this.SaveConnections(loadedConnections);

                return loadedConnections;
            }
            else
            {
                // Never returns null, even when neither store has anything.
                return loadedConnections ?? new ConnectionInfoCollection();
            }
        }

        /// <summary>
        /// Saves the connections.
        /// </summary>
        /// <param name="connections">The connections to save.</param>
        /// <remarks>
        /// Note that because of the connection multiplicity noted on the class, a subsequent connection load might override unsaved changes
        /// in the provided connections.
        /// </remarks>
        public void SaveConnections(ConnectionInfoCollection connections)
        {
            // Null is rejected here instead of being passed on to the store.
            if (connections == null)
            {
                throw new ArgumentNullException(nameof(connections));
            }

            this.persistedConnectionStore.SaveConnections(connections);
        }
    }
}
