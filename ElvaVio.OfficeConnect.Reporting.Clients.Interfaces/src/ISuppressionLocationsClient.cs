/*
 * Declares a check-then-show pair for suppression locations: CanShow takes the workbook, worksheet
 * and document manager, and Show takes the same three plus a data session.
 */
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Reporting.Controller;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface ISuppressionLocationsClient
    {
        bool CanShow(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, DocumentManager documentManager);

        void Show(IWorkbookClient workbookClient, IWorksheetClient worksheetClient, DocumentManager documentManager, DataSession dataSession);
    }
}
