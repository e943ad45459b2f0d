/*
 * Reports whether a workbook client lacks a stored document.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IApplicationDataStorage
    {
        bool IsWorkbookMissingDocument(IWorkbookClient workbookClient);
    }
}
