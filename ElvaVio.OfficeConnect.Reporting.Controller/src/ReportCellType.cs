namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Type of cell based on it's location and content.
    /// </summary>
    public enum ReportCellType
    {
        /// <summary>
        /// Not part of a report.
        /// </summary>
        None,
        Criteria,
        Label
    }
}
