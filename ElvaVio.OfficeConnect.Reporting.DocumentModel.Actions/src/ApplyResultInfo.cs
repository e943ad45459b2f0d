namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    using global::ElvaVio.OfficeConnect.Locations;
    using global::ElvaVio.OfficeConnect.Reporting.DocumentModel;

    /// <summary>
    /// The information class of the apply result.
    /// </summary>
    public class ApplyResultInfo
    {
        /// <summary>
        /// Gets  or Sets the field for group name
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Gets or Sets the field for location
        /// </summary>
        public Location Location { get; set; }

        /// <summary>
        /// Gets or Sets the field for criteria
        /// </summary>
        public ReportCriteria Criteria { get; set; }
    }
}
