namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System;
    using System.IO;
    using ElvaVio.Common;
    using ElvaVio.Connection;

    /// <summary>
    /// Implementation of the <see cref="IConnectionConfigurationStore"/> which stores connection configuration data in an xml file.
    /// </summary>
    public class XmlFileConnectionConfigurationStore : IConnectionConfigurationStore
    {
        /// <summary>
        /// The path to the serialized configuration file.
        /// </summary>
        private readonly string filePath;

        /// <summary>
        /// An object to use as a lock for synchronizing access to the file.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlFileConnectionConfigurationStore"/> class.
        /// </summary>
        /// <param name="filePath">the path to the serialized configuration file.</param>
        public XmlFileConnectionConfigurationStore(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("Value can't be null or empty.", "filePath");
            }

            this.filePath = filePath;
        }

        #region IConnectionConfigurationStore Members

        /// <summary>
        /// Gets a value indicating whether unmanaged connections configured by the user should be removed.
        /// </summary>
        public bool RemoveUnmanagedConnections { get { return false; } }

        /// <summary>
        /// Loads the connection configuration data.
        /// </summary>
        /// <returns>The <see cref="ConnectionInfoCollection"/> instance.</returns>
        public ConnectionInfoCollection LoadConnections()
        {
            return this.LoadConnections(DateTime.MinValue);
        }

        /// <summary>
        /// Loads the connection configuration data.
        /// </summary>
        /// <param name="lastUpdatedDate">The last updated date and time since when to return configuration data.</param>
        /// <returns>The <see cref="ConnectionInfoCollection"/> instance.</returns>
        public ConnectionInfoCollection LoadConnections(DateTime lastUpdatedDate)
        {
            ConnectionInfoCollection connectionConfigurations = null;

            // A missing file, a deserialization failure, or data not newer than lastUpdatedDate
            // all produce an empty collection, never null.
            if (File.Exists(this.filePath))
            {
                try
                {
                    // De-serialize the data.
                    connectionConfigurations = GeneralUtility.DeserializeData<ConnectionInfoCollection>(this.filePath);
                }
                catch (InvalidOperationException ex)
                {
                    // Catch and log the exception and fall back
                    // to returning an empty collection.
                    Logger.LogException(ex, "Error loading connections.config");
                }

                // LastModified must be strictly newer; equal timestamps are treated as unchanged
                // and an empty collection is returned.
                if (connectionConfigurations != null &&
                    connectionConfigurations.LastModified > lastUpdatedDate)
                {
                    return connectionConfigurations;
                }
            }

            // Return an empty collection instance.
            return new ConnectionInfoCollection();
        }

        /// <summary>
        /// Saves the connection configuration data.
        /// </summary>
        /// <param name="connections">The <see cref="ConnectionInfoCollection"/> instance to serialize.</param>
        public void SaveConnections(ConnectionInfoCollection connections)
        {
            // One initial try plus four retries gives at most five attempts; the fifth IOException
            // is wrapped in ProductConfigurationException.
            int numberOfAttempts = 0;
            bool success = false;

            // Retry 5 times if we fail to serialize to the file due to an IO exception.
            do
            {
                try
                {
                    // The lock only serializes writers using this instance; other instances or
                    // processes writing the same file are not coordinated.
                    lock (this.syncRoot)
                    {
                        GeneralUtility.SerializeData(this.filePath, connections, true);
                        success = true;
                    }
                }
                catch (IOException ex)
                {
                    // The retry loop runs immediately with no delay between attempts; only
                    // IOException is retried, and other exceptions propagate at once.
                    numberOfAttempts++;
                    if (numberOfAttempts > 4)
                    {
                        throw new ProductConfigurationException(
                            "An error occurred while trying to save connections configuration data.",
                            ex);
                    }
                }
            }
            while (!success);
        }

        #endregion
    }
}
