namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System;
    using System.Globalization;

    /// <summary>
    /// This class implements all the configuration information from HKCU registry values like DataAdapterId, ProductUpdateUrl etc.
    /// </summary>
    internal class RegistryConfiguration : IApplicationConfiguration
    {
        /// <summary>
        /// Gets the data adapter id.
        /// </summary>
        public int? DataAdapterId
        {
            get
            {
                int value;

                // The DWord written by SetIntValue is turned into text by GetStringValue and then
                // parsed back here; a missing value gives null.
                return int.TryParse(
                    ApplicationRegistry.GetStringValue(
                        ApplicationRegistry.Entry.DataAdapterId,
                        null),
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out value) ? value : (int?)null;
            }
        }

        /// <summary>
        /// Gets the product update URL.
        /// </summary>
        public Uri ProductUpdateUrl
        {
            get
            {
                // Returns null when the value is missing or not an absolute URI, unlike
                // ApplicationConfiguration, which throws.
                Uri.TryCreate(ApplicationRegistry.GetStringValue(ApplicationRegistry.Entry.UpdateUrl), UriKind.Absolute, out Uri content);
                return content;
            }
        }

        /// <summary>
        /// Gets the build variant.
        /// </summary>
        public BuildVariant BuildVariant
        {
            // The registry does not store a build variant, so this is always None.
            get { return BuildVariant.None; }
        }

        /// <summary>
        /// Gets a value indicating whether the installation is machine wide.
        /// </summary>
        public bool IsMachineInstallation
        {
            // Only the settings that are backed by the registry are supported here; reading the
            // unsupported members always throws.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets a value indicating whether this an internal build.
        /// </summary>
        public bool IsInternal
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets the dialog suffix.
        /// </summary>
        public string AppNameSuffix
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets the timeout value, if any, that should be applied to operations that interact with Reporting.
        /// </summary>
        public TimeSpan? Timeout
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets the timeout value, if any, that should be used for the Action Status Indicator to
        /// prompt the user for attention when a REFRESHPRESENTATION action is in progress.
        /// </summary>
        public TimeSpan? RefreshPresentationTimeout
        {
            get
            {
                // A missing value reads as 0, which means no timeout; a non-numeric string throws
                // FormatException.
                int timeout = ApplicationRegistry.GetIntValue(ApplicationRegistry.Entry.RefreshPresentationTimeout);
                return timeout > 0 ? TimeSpan.FromMinutes(timeout) : (TimeSpan?)null;
            }
        }

        /// <summary>
        /// Gets the default timeout value, if any, that shoud be used for the ActionStatus indicator timeout.
        /// </summary>
        public TimeSpan? DefaultPresentationTimeout
        {
            get { return null; }
        }

        /// <summary>
        /// Gets a value indicating whether APIs using representation with the custom automation properties/patterns should be enabled.
        /// </summary>
        public bool AreCustomAutomationPeersEnabled
        {
            // This is read from the shared ElvaVio key, not from the product key.
            get { return ApplicationRegistry.GetSharedBooleanValue(ApplicationRegistry.Entry.EnableCustomAutomationPeers, false); }
        }

        /// <summary>
        /// The number of cells to include in each presentation batch.
        /// </summary>
        public int PresentationBatchCellCount
        {
            get { throw new NotSupportedException(); }
        }
    }
}
