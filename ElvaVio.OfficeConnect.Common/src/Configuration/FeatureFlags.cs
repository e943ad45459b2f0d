namespace ElvaVio.OfficeConnect.Common.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Contains all of the AI Connect application feature flags.
    /// </summary>
    public sealed class FeatureFlags
    {
        private const string AdHocAnalysisExpandCollapseFeatureName = "AdHocAnalysisExpandCollapse";
        private const string GridBatchingFeatureName = "EnablePresentationBatching";
        /// <summary>
        /// Lazy creates a single instance thread-safely on first access to Instance.
        /// </summary>
        private static readonly System.Lazy<FeatureFlags> instance = new System.Lazy<FeatureFlags>(() =>
        {
            return new FeatureFlags(new ApplicationConfigurationFeatureFlagConfiguration());
        });

        private readonly IFeatureFlagConfiguration featureFlagConfiguration;
        private readonly System.Lazy<Dictionary<string, FeatureFlagInfo>> featureFlags = new System.Lazy<Dictionary<string, FeatureFlagInfo>>();

        private FeatureFlags(IFeatureFlagConfiguration featureFlagConfiguration)
        {
            this.featureFlagConfiguration = featureFlagConfiguration ?? throw new ArgumentNullException(nameof(featureFlagConfiguration));

            // Replaces the field initialiser's Lazy so the dictionary is built from the injected
            // configuration on first lookup.
            featureFlags = new System.Lazy<Dictionary<string, FeatureFlagInfo>>(() =>
            {
                // ToDictionary throws on a duplicate name; lookups are case-sensitive.
                return this.featureFlagConfiguration.GetFeatureFlags().ToDictionary(k => k.Name, v => v);
            });
        }

        /// <summary>
        /// Gets the singleton instance of FeatureFlags.
        /// </summary>
        public static FeatureFlags Instance => instance.Value;

        /// <summary>
        /// Gets a value indicating whether the Ad Hoc Analysis Expand/Collapse feature is enabled.
        /// </summary>
        public bool IsAdHocAnalysisExpandCollapseEnabled => this.IsFeatureFlagEnabled(AdHocAnalysisExpandCollapseFeatureName);

        /// <summary>
        /// Gets a value indicating whether the grid batching feature is enabled.
        /// </summary>
        public bool IsPresentationBatchingEnabled => this.IsFeatureFlagEnabled(GridBatchingFeatureName);

        private bool IsFeatureFlagEnabled(string featureName)
        {
            // A flag that is missing counts as disabled.
            return this.featureFlags.Value.TryGetValue(featureName, out var featureFlag) && featureFlag.IsEnabled;
        }
    }
}
