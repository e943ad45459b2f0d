using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Spreadsheet;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>Represents a content service that provides methods for performing content operation.</summary>
    public interface IContentService
    {
        /// <summary>Gets the description owned by the locations.</summary>
        CellValueItemCollection GetDescription(IEnumerable<ApplyResultInfo> entities);

        /// <summary>Gets the description owned by the locations.</summary>
        /// <param name="locations">The locations.</param>
        /// <returns>The cell value items.</returns>
        CellValueItemCollection GetDescription(IEnumerable<Location> locations);
    }
}
