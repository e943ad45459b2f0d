using System.Collections.Generic;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Provides a mock implementation of <see cref="DataAdapter.HierarchyResult"/> to be used for generating data for a mock <see cref="DataInstance"/>.
    /// </summary>
    public class HierarchyResult : ElvaVio.Reporting.DataAdapter.HierarchyResult
    {
        /// <summary>
        /// Maps each known hierarchy element to its currency; membership in this map is what makes
        /// an element known.
        /// </summary>
        private readonly Dictionary<IOrganizationHierarchyIdentity, ReportElement> mapping;

        /// <summary>
        /// Initializes a new instance of the <see cref="HierarchyResult"/> class.
        /// </summary>
        /// <param name="corporateCurrency">The corporate currency, used as the default currency.</param>
        /// <param name="mapping">A dictionary mapping a hierarchy element identity to a currency object.</param>
        public HierarchyResult(ReportElement corporateCurrency, Dictionary<IOrganizationHierarchyIdentity, ReportElement> mapping)
        {
            DefaultCurrency = corporateCurrency;
            this.mapping = mapping;
        }

        /// <summary>
        /// A new type object is built on each call; it uses the same Level identity (id 2) as
        /// LevelsProvider.
        /// </summary>
        public override ReportElementType OrganizationHierarchyElementType => new MockReportElementType(new MockReportElementTypeIdentity(EntityType.Level, 2), "Level");

        public override ReportElement GetCurrency(IOrganizationHierarchyIdentity organizationHierarchyIdentity)
        {
            // Returns null for an unknown identity rather than falling back to DefaultCurrency.
            mapping.TryGetValue(organizationHierarchyIdentity, out var currency);
            return currency;
        }

        public override bool IsKnownHierarchyElement(IOrganizationHierarchyIdentity identity)
        {
            return mapping.ContainsKey(identity);
        }
    }
}
