namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// A group holding the elements of one element type; its identity is the identity of the type.
    /// </summary>
    public class ReportElementTypeGroup : ReportElementGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportElementTypeGroup"/> class.
        /// </summary>
        /// <param name="typeIdentity">The identity of the element type.</param>
        /// <param name="name">The name of the group.</param>
        public ReportElementTypeGroup(EntityIdentity typeIdentity, string name)
            : base(typeIdentity, name)
        {
        }
    }
}
