/*
 * Opens the label definitions editor and passes it everything it works with: the document, the
 * application and data sessions, a criteria provider, the label expression and the spreadsheet
 * application client.
 */
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Editor for labels produced by filter tasks.
    /// </summary>
    public interface ILabelDefinitionsClient
    {
        void ShowDialog(
            Document document,
            ApplicationSession applicationSession,
            DataSession dataSession,
            CriteriaProvider criteriaProvider,
            string labelExpression,
            ISpreadsheetApplicationClient applicationClient);
    }
}
