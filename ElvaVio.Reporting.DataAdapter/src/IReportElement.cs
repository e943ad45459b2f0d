namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Represents a value of a node in an element tree: a report element or a group of elements.
    /// </summary>
    /// <typeparam name="T">The type of the identity.</typeparam>
    public interface IReportElement<out T> where T : EntityIdentity
    {
        /// <summary>
        /// Gets the identity.
        /// </summary>
        T Id { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets a value indicating whether the node and its subtree are left out of the element trees shown to the user.
        /// </summary>
        bool NotForDisplay { get; }
    }
}
