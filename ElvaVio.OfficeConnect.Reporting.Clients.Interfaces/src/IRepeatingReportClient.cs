/*
 * Asks the user for repeating report choices for a named report while excluding the given element
 * types, and returns the result.
 */
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.Reporting.DataAdapter;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IRepeatingReportClient
    {
        RepeatingReportSelectionResult GetSelection(
            DataSession dataSession, string reportName, IEnumerable<ReportElementType> excludedTypes);
    }
}
