using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The versions of the stored data this release reads and writes.
    /// </summary>
    public static class ProductVersions
    {
        /// <summary>
        /// The report definition version this release writes; a workbook whose definition is newer
        /// was saved by a later release.
        /// </summary>
        public const int LatestReportingWorkbookDefinitionVersion = ReportDocumentVersion.LatestVersion;
    }
}
