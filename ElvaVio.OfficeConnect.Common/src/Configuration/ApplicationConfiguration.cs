namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System;
    using System.Configuration;
    using System.Globalization;

    /// <summary>
    /// This class implements all the configuration settings presented in the <see cref="IApplicationConfiguration"/> interface.
    /// </summary>
    internal sealed class ApplicationConfiguration : IApplicationConfiguration
    {
        /// <summary>
        /// Gets the App name suffix.
        /// </summary>
        public string AppNameSuffix
        {
            // Returns null when the setting is absent.
            get { return ConfigurationManager.AppSettings["AppNameSuffix"]; }
        }

        /// <summary>
        /// Gets the data adapter id.
        /// </summary>
        public int? DataAdapterId
        {
            get 
            {
                int value;

                // A missing or non-integer setting gives null rather than a default id.
                return int.TryParse(
                    ConfigurationManager.AppSettings["DataAdapterId"],
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out value) ? value : (int?)null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the installation is machine-wide.
        /// </summary>
        public bool IsMachineInstallation
        {
            get
            {
                bool setting;
                // A missing or unparsable value counts as false.
                return bool.TryParse(ConfigurationManager.AppSettings["IsMachineInstallation"], out setting) && setting;
            }
        }

        /// <summary>
        /// Gets the build variant.
        /// </summary>
        public BuildVariant BuildVariant
        {
            get
            {
                BuildVariant buildVariant;
                // When parsing fails, buildVariant is left at its default, which is
                // BuildVariant.None. Matching is case-sensitive, and numeric strings that name no
                // member still parse.
                Enum.TryParse<BuildVariant>(ConfigurationManager.AppSettings["BuildVariant"], out buildVariant);
                return buildVariant;
            }
        }

        /// <summary>
        /// Gets the product update URL.
        /// </summary>
        public Uri ProductUpdateUrl
        {
            get
            {
                string url = ConfigurationManager.AppSettings["ProductUpdateUrl"];
                // Unlike the other settings this one is mandatory, and reading it throws when it
                // is missing or not absolute.
                if (string.IsNullOrEmpty(url))
                {
                    throw new ProductConfigurationException("Application configuration isn't valid. The ProductUpdateUrl setting doesn't exist.");
                }

                Uri updateUrl;
                if (!Uri.TryCreate(url, UriKind.Absolute, out updateUrl))
                {
                    throw new ProductConfigurationException("Application configuration isn't valid. The ProductUpdateUrl setting doesn't contain a valid URL.");
                }

                return updateUrl;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this an internal build.
        /// </summary>
        public bool IsInternal
        {
            get
            {
                bool setting;
                return bool.TryParse(ConfigurationManager.AppSettings["IsInternal"], out setting) && setting;
            }
        }

        /// <summary>
        /// Gets the timeout value, if any, that should be applied to operations that interact with Reporting.
        /// </summary>
        public TimeSpan? Timeout
        {
            get
            {
                int timeout;

                // The value is in seconds, for example "90" gives 1 minute 30 seconds. Zero or
                // negative values are passed through unchanged, unlike the presentation timeouts.
                return int.TryParse(
                    ConfigurationManager.AppSettings["Timeout"],
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out timeout) ? TimeSpan.FromSeconds(timeout) : (TimeSpan?)null;
            }
        }

        /// <summary>
        /// Gets the timeout value, if any, that should be used for the Action Status Indicator to
        /// prompt the user for attention when a REFRESHPRESENTATION action is in progress.
        /// </summary>
        public TimeSpan? RefreshPresentationTimeout
        {
            get
            {
                int timeout;
                // The key read here is "RefreshPresentationTimeoutInMinutesInMinutes", not the
                // registry entry name "RefreshPresentationTimeoutInMinutes".
                if (int.TryParse(
                    ConfigurationManager.AppSettings["RefreshPresentationTimeoutInMinutesInMinutes"],
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out timeout))
                {
                    // Values of zero or below mean no timeout; for example "5" gives 5 minutes.
                    return timeout > 0 ? TimeSpan.FromMinutes(timeout) : (TimeSpan?)null;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the default timeout value, if any, that should be used for the Action Status Indicator timeout.
        /// </summary>
        public TimeSpan? DefaultPresentationTimeout
        {
            get
            {
                int timeout;
                if (int.TryParse(
                    ConfigurationManager.AppSettings["DefaultPresentationTimeoutInMinutesInMinutes"],
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out timeout))
                {
                    // Values of zero or below mean no timeout, the same as
                    // RefreshPresentationTimeout.
                    return timeout > 0 ? TimeSpan.FromMinutes(timeout) : (TimeSpan?)null;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether APIs using representation with the custom automation properties/patterns should be enabled.
        /// </summary>
        public bool AreCustomAutomationPeersEnabled
        {
            get
            {
                // This setting is provided only by RegistryConfiguration; reading it here always
                // throws.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The number of cells to include in each presentation batch.
        /// </summary>
        public int PresentationBatchCellCount
        {
            get 
            {
                const int defaultBatchCellCount = 100000;
                int value;
                if (int.TryParse(
                    ConfigurationManager.AppSettings["PresentationBatchCellCount"],
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out value))
                {
                    // A missing, unparsable, zero or negative value all fall back to 100000 cells
                    // per batch.
                    return value > 0 ? value : defaultBatchCellCount;
                }

                return defaultBatchCellCount;
            }
        }
    }
}
