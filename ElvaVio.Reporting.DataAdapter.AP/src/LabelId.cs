namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Values are explicit and sparse (0, 1, 10, 20, 21), so a new label takes an unused number
    /// rather than shifting existing ones.
    /// </summary>
    public enum LabelId
    {
        /// <summary>
        /// Name Label
        /// </summary>
        Name = 0,
        /// <summary>
        /// Code Label
        /// </summary>
        Code = 1,
        /// <summary>
        /// Short Name Label
        /// </summary>
        ShortName = 10,
        /// <summary>
        /// Start Date Label
        /// </summary>
        StartDate = 20,
        /// <summary>
        /// End Date Label
        /// </summary>
        EndDate = 21,
    }
}
