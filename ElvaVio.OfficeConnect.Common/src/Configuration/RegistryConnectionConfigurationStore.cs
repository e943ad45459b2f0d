namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System;
    using System.Globalization;
    using ElvaVio.Common;
    using ElvaVio.Connection;
    using Microsoft.Win32;

    /// <summary>
    /// Implementation of the <see cref="IConnectionConfigurationStore"/> which stores connection configuration data in the registry.
    /// </summary>
    public class RegistryConnectionConfigurationStore : IConnectionConfigurationStore
    {
        /// <summary>
        /// Subkey name for storing the common properties.
        /// </summary>
        public const string CommonPropertiesKeyName = "CommonProperties";

        /// <summary>
        /// The key path to read/write the connection configuration.
        /// </summary>
        private readonly string connectionsKeyPath;

        /// <summary>
        /// Name of the value for LastUpdated.
        /// </summary>
        public const string LastUpdatedValueName = "LastUpdated";

        /// <summary>
        /// Name of the value for RemoveUnmanagedConnections.
        /// </summary>
        public const string RemoveUnmanagedValueName = "RemoveUnmanagedConnections";

        /// <summary>
        /// Gets a value indicating whether unmanaged connections configured by the user should be removed.
        /// </summary>
        /// <remarks>
        /// The value is only updated after loading from a seeded connections configuration source. Calling
        /// <see cref="SaveConnections"/> will not persist this information. It's only available for consumers of the
        /// configuration store to read.
        /// </remarks>
        public bool RemoveUnmanagedConnections { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryConnectionConfigurationStore"/> class.
        /// </summary>
        /// <param name="keyPath">The key path to read/write the connection configuration.</param>
        public RegistryConnectionConfigurationStore(string keyPath)
        {
            if (string.IsNullOrEmpty(keyPath))
            {
                throw new ArgumentException("Value can't be null or empty.", "keyPath");
            }

            this.connectionsKeyPath = keyPath;
        }

        #region IConnectionConfigurationStore Members

        /// <summary>
        /// Loads the connection configuration data.
        /// </summary>
        /// <returns>The <see cref="ConnectionInfoCollection"/> instance.</returns>
        public ConnectionInfoCollection LoadConnections()
        {
            // DateTime.MinValue makes any parsable LastUpdated newer, but a key whose LastUpdated
            // is missing or unparsable still yields null because MinValue isn't greater than
            // MinValue.
            return this.LoadConnections(DateTime.MinValue);
        }

        /// <summary>
        /// Loads the connection configuration data.
        /// </summary>
        /// <param name="lastUpdatedDate">The last updated date and time since when to return configuration data.</param>
        /// <returns>The <see cref="ConnectionInfoCollection"/> instance.</returns>
        public ConnectionInfoCollection LoadConnections(DateTime lastUpdatedDate)
        {
            // Checks HKLM first, then HKCU, and reports whether the seeded data is newer than the
            // given timestamp; see CheckSeededConnections for the hive order.
            var connectionsConfig = this.CheckSeededConnections(lastUpdatedDate);
            // Returns null both when no seeded key exists and when the stored LastUpdated isn't
            // newer than lastUpdatedDate, so a null result means "nothing new" rather than "no
            // connections".
            return connectionsConfig.hasSeededConnections ? this.GetConnections(connectionsConfig.hive) : null;
        }

        /// <summary>
        /// Saves the connection configuration data.
        /// </summary>
        /// <param name="connections">The <see cref="ConnectionInfoCollection"/> instance to serialize.</param>
        public void SaveConnections(ConnectionInfoCollection connections)
        {
            // The registry store is read-only; callers that save must use a different store.
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Reads the connection configuration data from the specified registry key.
        /// </summary>
        /// <param name="hive">The root registry hive in which the configuration data is stored.</param>
        /// <returns>The <see cref="ConnectionInfoCollection"/> instance.</returns>
        private ConnectionInfoCollection GetConnections(RegistryHive hive)
        {
            ConnectionInfoCollection connectionConfigurations = null;

            // The view must match the one CheckSeededConnections used, or a 32-bit process on a
            // 64-bit OS would check the 64-bit HKLM view and then read the redirected 32-bit one.
            using (var hiveKey = RegistryKey.OpenBaseKey(hive, GetRegistryView(hive)))
            {
                using (var connectionsKey = hiveKey.OpenSubKey(this.connectionsKeyPath))
                {
                    // The key can disappear between the existence check and this open, so a
                    // missing key still yields null.
                    if (connectionsKey == null)
                    {
                        return null;
                    }

                    // This property is set only here, so it keeps its previous value when the key
                    // is missing or no seeded data is loaded.
                    RemoveUnmanagedConnections = Convert.ToBoolean(connectionsKey.GetValue(RemoveUnmanagedValueName, false), CultureInfo.InvariantCulture);
                    connectionConfigurations = new ConnectionInfoCollection();
                    // Every subkey except CommonProperties becomes one connection named after the
                    // subkey; the order follows the registry's enumeration.
                    foreach (string name in connectionsKey.GetSubKeyNames())
                    {
                        using (var connectionKey = connectionsKey.OpenSubKey(name))
                        {
                            // Registry key names ignore case (Mono's registry gives them back in
                            // lower case), so the match ignores case too.
                            if (name.Equals(CommonPropertiesKeyName, StringComparison.OrdinalIgnoreCase))
                            {
                                foreach (var property in ReadConnectionInfo(connectionKey, true))
                                {
                                    connectionConfigurations.SetCommonProperty(property);
                                }
                            }
                            else
                            {
                                connectionConfigurations.Add(new ConnectionInfo(name, ReadConnectionInfo(connectionKey, false)));
                            }
                        }
                    }
                }
            }

            return connectionConfigurations;
        }

        /// <summary>
        /// Reads the connection configuration data from the specified registry key.
        /// </summary>
        /// <param name="registryKey">The registry key to read from.</param>
        /// <param name="isCommon">A flag specifying whether we are reading common properties.</param>
        /// <returns>A collection of connection properties.</returns>
        private static ConnectionPropertyCollection ReadConnectionInfo(RegistryKey registryKey, bool isCommon)
        {
            var connectionProperties = new ConnectionPropertyCollection();

            foreach (string valueName in registryKey.GetValueNames())
            {
                // Every value kind is reduced to its ToString form, so binary or multi-string
                // values become their type names rather than their contents.
                string value = registryKey.GetValue(valueName).ToString();
                connectionProperties.Add(new ConnectionProperty(valueName, value, isCommon));
            }

            return connectionProperties;
        }

        /// <summary>
        /// Check registry for config under both HKLM and HKCU
        /// </summary>
        /// <param name="lastUpdatedDate">The last update date to check against.</param>
        /// <returns>The hive in which the configuration exists.</returns>
        private (bool hasSeededConnections, RegistryHive hive) CheckSeededConnections(DateTime lastUpdatedDate)
        {
            // A missing or unparsable LastUpdated is treated as DateTime.MinValue, which is never
            // newer than any lastUpdatedDate.
            bool IsTimestampNewer(RegistryHive hive)
            {
                string configTimestampText = RegistryUtility.GetValue(
                    connectionsKeyPath,
                    LastUpdatedValueName,
                    null,
                    hive,
                    GetRegistryView(hive)) as string;
                DateTime configTimestamp;
                // TryParse uses the current culture, so the same stored text can parse differently
                // on machines with different regional settings.
                configTimestamp = DateTime.TryParse(configTimestampText, out configTimestamp) ? configTimestamp : DateTime.MinValue;
                return configTimestamp > lastUpdatedDate;
            };

            RegistryHive activeHive = RegistryHive.LocalMachine;
            // HKLM wins whenever the key exists there, even if its timestamp isn't newer; HKCU is
            // then not consulted at all.
            if (RegistryUtility.DoesKeyExist(activeHive, connectionsKeyPath, GetRegistryView(activeHive)))
            {
                return (IsTimestampNewer(activeHive), activeHive);
            }

            activeHive = RegistryHive.CurrentUser;
            // Per-user configuration is ignored for machine-wide installations, so only HKLM can
            // seed connections in that case.
            if (!ConfigurationInfo.Instance.IsMachineInstallation &&
                RegistryUtility.DoesKeyExist(activeHive, connectionsKeyPath))
            {
                return (IsTimestampNewer(activeHive), activeHive);
            }

            // The hive returned here is not used, because the false flag stops LoadConnections
            // before it reads any hive.
            return (false, RegistryHive.CurrentUser);
        }

        /// <summary>
        /// Gets the registry view to use for accessing the connections configuration registry key.
        /// </summary>
        /// <param name="hive">The registry hive being targeted.</param>
        /// <returns>The registry view to target when accessing the connections configuration information.</returns>
        private static RegistryView GetRegistryView(RegistryHive hive)
        {
            // For machine wide installations, it should always operate on the Registry64 view on a 64 bit OS. 
            return hive == RegistryHive.LocalMachine && Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Default;
        }
    }
}
