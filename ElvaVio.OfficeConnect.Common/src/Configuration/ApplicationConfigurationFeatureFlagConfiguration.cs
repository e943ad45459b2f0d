namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System.Collections.Generic;
    using System.Configuration;

    /// <summary>
    /// Provides FeatureFlag configuration from the respective app.config file.
    /// </summary>
    /// <remarks>
    /// WARNING: DO NOT add an overload constructor that directly takes a file path. Doing so would break testing.
    /// </remarks>
    internal class ApplicationConfigurationFeatureFlagConfiguration : IFeatureFlagConfiguration
    {
        /// <summary>
        /// Read once per instance on first use; values that are not "true" or "false" (ignoring
        /// case) are skipped and not listed as flags.
        /// </summary>
        private readonly System.Lazy<IEnumerable<FeatureFlagInfo>> featureFlags = new System.Lazy<IEnumerable<FeatureFlagInfo>>(
            () =>
            {
                var list = new List<FeatureFlagInfo>();

                // Reads the running executable's own config file, so the flags follow whichever
                // host process loads this library.
                var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var featuresSection = (AppSettingsSection)configuration.GetSection("appSettings");

                if (featuresSection.Settings.Count > 0)
                {
                    foreach (var key in featuresSection.Settings.AllKeys)
                    {
                        var value = featuresSection.Settings[key].Value;

                        if (bool.TryParse(value, out var isEnabled))
                        {
                            list.Add(new FeatureFlagInfo(key, isEnabled));
                        }
                    }
                }

                return list;
            });

        public IEnumerable<FeatureFlagInfo> GetFeatureFlags()
        {
            return this.featureFlags.Value;
        }
    }
}
