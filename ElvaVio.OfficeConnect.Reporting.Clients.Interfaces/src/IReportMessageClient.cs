/*
 * Shows report messages for a document within a given workbook and spreadsheet application. It can
 * also close what was shown for one workbook identity and do a general cleanup.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Interface for the ReportMessage for grid-based reporting.
    /// </summary>
    public interface IReportMessageClient
    {
        void DisplayMessages(IEnumerable<ReportMessage> reportMessages, Document document, IWorkbookClient workbookClient, ISpreadsheetApplicationClient applicationClient);

        void Close(Identity workbookIdentity);

        void CleanUp();
    }
}
