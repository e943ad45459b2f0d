using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.DataModel;
using Xunit;

namespace Crossfire.Tests
{
    public class ReviewFilterTests
    {
        /// <summary>
        /// Section-based needs both a predefined type and a section id that is neither null nor
        /// Guid.Empty.
        /// </summary>
        [Theory]
        [InlineData(false, "3f2504e0-4f89-11d3-9a0c-0305e82c3301", false)]
        [InlineData(true, null, false)]
        [InlineData(true, "00000000-0000-0000-0000-000000000000", false)]
        [InlineData(true, "3f2504e0-4f89-11d3-9a0c-0305e82c3301", true)]
        public void FilterPackage_IsSectionBased_OnlyWhenPredefinedWithARealSection(bool predefined, string sectionId, bool expected)
        {
            var package = new FilterParameterPackage
            {
                PredefinedFilterType = predefined ? PredefinedFilterType.LinkedAll : (PredefinedFilterType?)null,
                SectionId = sectionId,
            };

            Assert.Equal(expected, package.IsSectionBasedFilter);
        }

        [Fact]
        public void SuppressionMerge_KeepsSettingsTheIncomingStageLeavesUndefined()
        {
            var merged = new SuppressionAttributes { SuppressIfZero = AttributeValueType.Yes, SuppressIfNull = AttributeValueType.No, SuppressRounding = AttributeValueType.Yes };

            // Settings left undefined here keep the merged values; the defined SuppressIfNull
            // replaces them, and ManualOverride carries over.
            merged.Merge(new SuppressionAttributes { SuppressIfNull = AttributeValueType.Yes, ManualOverride = true });
            // A drill-down type on the incoming side switches off UseFolioDrillDownSettings in the
            // result.
            merged.Merge(new SuppressionAttributes(DrillDownSuppressionTypes.SuppressAll) { SuppressRounding = AttributeValueType.No });

            Assert.Equal(AttributeValueType.Yes, merged.SuppressIfZero);
            Assert.Equal(AttributeValueType.Yes, merged.SuppressIfNull);
            Assert.True(merged.ManualOverride);
            Assert.Equal(DrillDownSuppressionTypes.SuppressAll, merged.SuppressedDrillDownQueryType);
            Assert.False(merged.UseFolioDrillDownSettings);
            // With a drill-down type on the incoming side its rounding choice is dropped.
            Assert.Equal(AttributeValueType.Yes, merged.SuppressRounding);
        }
    }
}
