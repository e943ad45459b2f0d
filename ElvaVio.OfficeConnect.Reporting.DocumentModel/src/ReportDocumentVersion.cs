namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// This class defines the current report document version.
    /// </summary>
    public static class ReportDocumentVersion
    {
        /// <summary>
        /// The latest report document major version
        /// </summary>
        public const int LatestVersion = 23;
        /// <summary>
        /// The latest report document major version revision
        /// </summary>
        public const int LatestRevision = 0;
    }
}
