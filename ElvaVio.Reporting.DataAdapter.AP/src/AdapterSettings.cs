using System.Configuration;

using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// The AdapterSettings class provides access to settings stored in the registry that are related to the data adapter.
    /// </summary>
    internal static class AdapterSettings
    {
        #region Settings

        /// <summary>
        /// Read once when the class is first touched, so a changed app setting needs a restart; a
        /// missing or empty value turns every property below into its default without touching the
        /// registry.
        /// </summary>
        private static readonly string registryKeyPath =
            ConfigurationManager.AppSettings.Get("APAdapterKeyLocation");

        /// <summary>
        /// Gets a value indicating whether to enable debug features of the data adapter.
        /// </summary>
        /// <value>
        /// <c>true</c> to enable debug features of the data adapter; <c>false</c> otherwise.
        /// </value>
        public static bool AreDebugFeaturesEnabled
        {
            get
            {
                // Short-circuit keeps the registry from being read with an empty key path.
                return !string.IsNullOrEmpty(registryKeyPath) &&
                    RegistryUtility.GetBooleanValue(registryKeyPath, "EnableDebugFeatures");
            }
        }

        /// <summary>
        /// Gets the output path for the request/response when debug features are enabled.
        /// </summary>
        /// <value>
        ///   <c>string</c> output path.
        /// </value>
        public static string RequestResponseOutputPath
        {
            get
            {
                if (string.IsNullOrEmpty(registryKeyPath))
                {
                    // Empty rather than null, so callers get a string even when no registry
                    // location is configured.
                    return string.Empty;
                }

                return RegistryUtility.GetStringValue(registryKeyPath, "RequestResponseOutputPath");
            }
        }

        /// <summary>
        /// Gets the request timeout override in seconds.
        /// </summary>
        /// <value>
        ///   <c>int</c> request timeout override in seconds.
        /// </value>
        public static int RequestTimeoutOverride
        {
            get
            {
                if (string.IsNullOrEmpty(registryKeyPath))
                {
                    // Zero is the value returned when no location is configured.
                    return 0;
                }

                return RegistryUtility.GetIntValue(registryKeyPath, "RequestTimeout");
            }
        }

        /// <summary>
        /// Gets the type of credentials used for authentication.
        /// </summary>
        /// <value>
        ///   <see cref="CredentialType" /> credentials used for authentication.
        /// </value>
        public static CredentialType CredentialType
        {
            get
            {
                if (string.IsNullOrEmpty(registryKeyPath))
                {
                    return CredentialType.ApiKey;
                }

                // ApiKey is passed as the fallback, matching the unconfigured case above, so both
                // paths yield the same default.
                return RegistryUtility.GetEnumValue<CredentialType>(registryKeyPath, "APCredentialType", CredentialType.ApiKey);
            }
        }
        #endregion Settings
    }
}
