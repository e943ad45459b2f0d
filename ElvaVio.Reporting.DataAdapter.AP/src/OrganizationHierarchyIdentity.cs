namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Encapsulate an identity for a planning element
    /// </summary>
    /// <seealso cref="PlanningElementIdentity" />
    /// <seealso cref="IOrganizationHierarchyIdentity" />
    public class OrganizationHierarchyIdentity : PlanningElementIdentity, IOrganizationHierarchyIdentity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OrganizationHierarchyIdentity"/> class
        /// </summary>
        /// <param name="id">Element Id</param>
        /// <param name="planningElementType">Planning Element Type</param>
        public OrganizationHierarchyIdentity(int id, PlanningElementType planningElementType) : base(id, planningElementType)
        {
        }

        /// <summary>
        /// Lets level identities carry the uncategorized flag. The two-argument form leaves the
        /// flag to the base constructor.
        /// </summary>
        public OrganizationHierarchyIdentity(int id, PlanningElementType planningElementType, bool isUncategorized) : base(id, planningElementType, isUncategorized)
        {
        }
    }
}
