namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Counts of the other processes in the session found by
    /// <see cref="Utility.CheckRunningProcessInformation(string, bool)"/>.
    /// </summary>
    public class ApplicationProcessInfo
    {
        public ApplicationProcessInfo(int excelWorkbooksCount, int wordDocumentsCount, int powerPointPresentationsCount, int coolLinkProcessesCount)
        {
            ExcelWorkbooksCount = excelWorkbooksCount;
            WordDocumentsCount = wordDocumentsCount;
            PowerPointPresentationsCount = powerPointPresentationsCount;
            CoolLinkProcessesCount = coolLinkProcessesCount;
        }

        public int ExcelWorkbooksCount { get; }

        public int WordDocumentsCount { get; }

        public int PowerPointPresentationsCount { get; }

        /// <summary>
        /// Running processes with the same name as this one.
        /// </summary>
        public int CoolLinkProcessesCount { get; }
    }
}
