/*
 * Lets the user choose report elements for the given criteria and returns the outcome.
 */
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IElementSelectionClient
    {
        ElementSelectionResult ShowElementSelection(ReportCriteria reportCriteria);
    }
}
