namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System;

    /// <summary>
    /// Describes a single feature flag and whether it is enabled.
    /// </summary>
    internal sealed class FeatureFlagInfo
    {
        /// <summary>
        /// A null name is rejected because the name is used as a dictionary key.
        /// </summary>
        public FeatureFlagInfo(string name, bool isEnabled)
        {
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Gets the name of the feature flag.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets a value indicating whether the feature flag is enabled.
        /// </summary>
        public bool IsEnabled { get; }
    }
}
