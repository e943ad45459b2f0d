using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Controller;
using System.Collections.Generic;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Represents a service that resolves the label definitions on a sheet.
    /// </summary>
    public interface ILabelRefreshService
    {
        /// <summary>
        /// Resolves the label definitions.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="criteriaProvider">The criteria provider.</param>
        /// <returns>The cell results.</returns>
        IEnumerable<CellResult> ResolveLabelDefinitions(Sheet sheet, ICriteriaProvider criteriaProvider);

        /// <summary>
        /// Resolves the label definitions in the specified rows and columns.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="criteriaProvider">The criteria provider.</param>
        /// <returns>The cell results.</returns>
        IEnumerable<CellResult> ResolveLabelDefinitions(Sheet sheet, ICriteriaProvider criteriaProvider, IEnumerable<int> rows, IEnumerable<int> columns);
    }
}
