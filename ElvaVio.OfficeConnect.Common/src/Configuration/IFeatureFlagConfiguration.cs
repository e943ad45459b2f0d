/*
 * Supplies the feature flags as a sequence of FeatureFlagInfo entries.
 */
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Common.Configuration
{
    interface IFeatureFlagConfiguration
    {
        IEnumerable<FeatureFlagInfo> GetFeatureFlags();
    }
}
