using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Controller;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Edits document-level settings; the calendar dates bound the dates offered.
    /// </summary>
    public interface IDocumentPropertiesClient
    {
        /// <summary>
        /// Show the document properties dialog and return whether changes were made and saved.
        /// </summary>
        bool ShowDialog(
            DataSession session,
            IDocumentDefinition definition,
            DateTime earliestCalendarDate,
            DateTime latestCalendarDate);
    }
}
