namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Marks the identity of an element of the organization hierarchy (see <see cref="HierarchyResult"/>).
    /// </summary>
    public interface IOrganizationHierarchyIdentity
    {
    }
}
