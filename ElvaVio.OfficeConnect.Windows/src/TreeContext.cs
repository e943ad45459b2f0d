namespace ElvaVio.OfficeConnect.Windows
{
	/// <summary>
    /// Specifies the entire area or the area covered by the current selection in the tree.
    /// </summary>
    public enum TreeContext
    {
        /// <summary>
        /// The command is executed on the entire tree.
        /// </summary>
        EntireTree,

        /// <summary>
        /// The command is executed on one or more tree items.
        /// </summary>
        Selected
    }
}
