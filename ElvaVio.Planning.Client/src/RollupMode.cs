namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Specifies the rollup modes of a field that contains element identifiers.
    /// </summary>
    public enum RollupMode
    {
        /// <summary>
        /// No rollup mode has been specified.
        /// </summary>
        None,

        /// <summary>
        /// Include the information for the previously selected top-level element,
        /// also known as a rollup, or a leaf element within the previously selected element.
        /// </summary>
        RollupOrLeaf,

        /// <summary>
        /// Exclude the information for the previously selected top-level element (the rollup).
        /// Provide results for only the leaf or aggregated element associated with the leaf.
        /// </summary>
        Uncategorized,

        /// <summary>
        /// Exclude the information for the previously selected rollup element or leaf element associated with the rollup
        /// Provide results for only the aggregated element associated with the direct children of the previously selected element. For example, for Region = NA,
        /// you obtain results for the USA.
        /// </summary>
        MyImmediateChildren,

        /// <summary>
        /// The element on its own: the same as <see cref="RollupOrLeaf"/>.
        /// </summary>
        Independent = RollupOrLeaf,

        /// <summary>
        /// The element rolled down to its direct children: the same as <see cref="MyImmediateChildren"/>.
        /// </summary>
        Rolldown = MyImmediateChildren
    }
}
