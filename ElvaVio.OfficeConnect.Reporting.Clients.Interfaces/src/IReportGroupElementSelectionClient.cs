using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Interface to handle interaction with elements within a group
    /// </summary>
    public interface IReportGroupElementSelectionClient
    {
        /// <summary>
        /// Brings up a dialog where the user can add/remove elements within a ReportGroup and choose which are selectable
        /// </summary>
        ElementSelectionResult GetElementSelection(DataSession dataSession, ReportGroup reportGroup, string groupName);
    }
}
