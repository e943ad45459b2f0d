using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>Represents a report highlight service for highlighting parent-child relation.</summary>
    public interface IReportHighlightService
    {
        /// <summary>Applies the highlighting on the sheet. Grid is representative for single sheet , while Sheet has other useful information. </summary>
        /// <param name="gridPresenter">The grid presenter.</param>
        /// <param name="sheet">The sheet.</param>
        /// <returns>The previous formatting.</returns>
        ILookup<RangeFormat, FormatLocation> Apply(IGridPresenter gridPresenter, Sheet sheet);

        /// <summary>
        /// Applies the rendered method to specific cells descreibed trough the selection.
        /// </summary>
        /// <param name="gridPresenter">The grid presenter.</param>
        /// <param name="sheet">The sheet.</param>
        /// <param name="cells">The cells.</param>
        /// <param name="rows">The rows.</param>
        /// <param name="columns">The columns.</param>
        ILookup<RangeFormat, FormatLocation> Apply(IGridPresenter gridPresenter, Sheet sheet, IEnumerable<CellAddress> cells, IEnumerable<int> rows, IEnumerable<int> columns);

        /// <summary>Clears the highlighting from grid.</summary>
        /// <param name="gridPresenter">The grid presenter.</param>
        /// <returns>The previous formatting.</returns>
        IEnumerable<Location> Clear(IGridPresenter gridPresenter, ILookup<RangeFormat, FormatLocation> previousFormatting);

        /// <summary>
        /// Applies the rendered method to specific cells descreibed trough the selection.
        /// </summary>
        /// <param name="gridPresenter">The grid presenter.</param>
        /// <param name="cells">The cells.</param>
        /// <param name="rows">The rows.</param>
        /// <param name="columns">The columns.</param>
        IEnumerable<Location> Clear(IGridPresenter gridPresenter, ILookup<RangeFormat, FormatLocation> previousFormatting, IEnumerable<CellAddress> cells, IEnumerable<int> rows, IEnumerable<int> columns);
    }
}
