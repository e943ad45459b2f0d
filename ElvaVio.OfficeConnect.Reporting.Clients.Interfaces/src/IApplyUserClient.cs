using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Spreadsheet;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public interface IApplyUserClient
    {
        /// <summary>
        /// Warns user that the current apply operation will apply report to single cell, 
        /// which may not be desirable, and may extend to adjacent cells.
        /// </summary>
        LocationType WarnAboutApplyingToSingleCell();

        /// <summary>
        /// Warns user that the current apply operation will apply reports to multiple cells and give them the current criteria.
        /// </summary>
        /// <returns>true if the user continues</returns>
        bool WarnAboutApplyingToMultipleCells();

        /// <summary>
        /// Queries the user about deleting existing elements at the current location infos
        /// </summary>
        /// <param name="elementType">A string identifying the element type in the prompt. 
        /// Example: "dimension report" -> "There are existing dimension reports that would be deleted .."</param>
        ReplacePromptResponse ShouldReplaceExistingElements(IEnumerable<ILocationInfo> locationInfo, bool canReplace, bool mustReplace, string elementType);

        /// <summary>
        /// If new element is going to be applied to workbook report group, and is not a compatible element, this will be called so user can be prompted about breaking the group
        /// </summary>
        /// <returns>Indicates the user's response.</returns>
        BreakGroupPromptResponse ShouldBreakExistingGroup(IWorkbookClient workbookClient);

        /// <summary>
        /// Shows an informational message during an apply operation.
        /// </summary>
        void ShowMessage(string message);
    }
}
