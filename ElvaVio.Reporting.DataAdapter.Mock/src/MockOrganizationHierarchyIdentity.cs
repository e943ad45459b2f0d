namespace ElvaVio.Reporting.DataAdapter.Mock
{
    /// <summary>
    /// Provides a mock implementation of <see cref="IOrganizationHierarchyIdentity"/> for testing purposes.
    /// </summary>
    public class MockOrganizationHierarchyIdentity : MockReportElementIdentity, IOrganizationHierarchyIdentity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MockOrganizationHierarchyIdentity" /> class.
        /// </summary>
        public MockOrganizationHierarchyIdentity(int id, ReportElementType elementType)
            : base(id, elementType)
        {
        }
    }
}
