namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// The organization hierarchy of a data instance: which elements belong to it and the currency of each.
    /// </summary>
    public abstract class HierarchyResult
    {
        /// <summary>
        /// Gets the currency used where an element of the hierarchy has none, the corporate currency.
        /// </summary>
        public ReportElement DefaultCurrency { get; protected set; }

        /// <summary>
        /// Gets the element type of the hierarchy's elements; null unless the derived class gives it.
        /// </summary>
        public virtual ReportElementType OrganizationHierarchyElementType => null;

        /// <summary>
        /// Gets the currency of the specified hierarchy element, or null if it has none.
        /// </summary>
        public abstract ReportElement GetCurrency(IOrganizationHierarchyIdentity organizationHierarchyIdentity);

        /// <summary>
        /// Determines whether the specified element belongs to the hierarchy.
        /// </summary>
        public abstract bool IsKnownHierarchyElement(IOrganizationHierarchyIdentity identity);
    }
}
