using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting;
using ElvaVio.OfficeConnect.Spreadsheet;
using System.Threading;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    /// <summary>
    /// Client for one worksheet; rows and columns are addressed by number.
    /// </summary>
    public interface IWorksheetClient
    {
        event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// The name can change, so track a sheet by GetSheetId and not by its name.
        /// </summary>
        string SheetName { get; set; }

        int Index { get; }

        bool IsReportingSheet { get; }

        /// <summary>
        /// These are limits set by the host; LastUsedRow and LastUsedColumn only describe content
        /// already on the sheet.
        /// </summary>
        int MaximumNumberOfRows { get; }

        int MaximumNumberOfColumns { get; }

        int LastUsedRow { get; }

        int LastUsedColumn { get; }

        IFilterClient GetExcelFilterClient();

        IGridPresenter GetExcelGridPresenter();

        IGridValueProvider GetGridValueProvider(RangeInfo rangeInfo);

        ILocationProvider WorksheetLocationProvider { get; }

        /// <summary>
        /// Gets the unique leaf id for the isheet.
        /// </summary>
        /// <returns>A unique identifier for this leaf.</returns>
        Guid GetSheetId();

        /// <summary>
        /// Sets the leaf id to the given value.
        /// </summary>
        /// <param name="value">The unique identifier for this leaf.</param>
        void SetSheetId(Guid value);

        string GetWorksheetProperty(string propertyName);

        void Focus();

        void SelectCell(int row, int column);

        void SelectLocation(ILocationInfo locationInfo);

        void SelectRegion(ILocationInfo first, ILocationInfo second);

        /// <summary>
        /// Inserts count rows at baseRow, moving the rows at and below baseRow down.
        /// </summary>
        void InsertRows(int baseRow, int count);

        void InsertColumns(int baseColumn, int count);

        /// <summary>
        /// Deleting rows or columns moves later ones, so locations held from before the delete may
        /// no longer point at the same cells.
        /// </summary>
        void Delete(IEnumerable<ILocationInfo> locations);

        /// <summary>
		/// Inserts one or more row(s) or columns(s) equal to count parameter based on the baseline.
		/// Insert after baseline if the baseline is greater than or equals to designated row/column.
		/// </summary>
		/// <param name="location">Location to insert.</param>
		/// <param name="count">Number of row(s) or column(s) to insert.</param>
		/// <param name="fillFormulas">true to fill any formulas from adjacent row/column</param>
		/// <returns>true if rows/columns were inserted</returns>
		bool InsertRowsOrColumnsAfter(ILocationInfo location, int count, bool fillFormulas);

        /// <summary>
        /// Inserts one or more row(s) or columns(s) equal to count parameter based on the baseline.
        /// </summary>
        /// <param name="location">Location to insert.</param>
        /// <param name="count">Number of row(s) or column(s) to insert.</param>
        /// <param name="fillFormulas">true to fill any formulas from adjacent row/column</param>
        /// <returns>true if rows/columns were inserted</returns>
        bool InsertRowsOrColumns(ILocationInfo location, int count, bool fillFormulas);

        /// <summary>
		/// Inserts one or more row(s) or columns(s) equal to count parameter based on the baseline.
		/// Insert after baseline if the baseline is greater than or equals to designated row/column.
		/// </summary>
		/// <param name="location">Location to insert.</param>
		/// <param name="count">Number of row(s) or column(s) to insert.</param>
		/// <returns>true if rows/columns were inserted</returns>
		bool InsertRowsOrColumnsAfter(ILocationInfo location, int count);

        /// <summary>
        /// Shows or hides every given address at once.
        /// </summary>
        void SetVisibility(IEnumerable<CellAddress> address, bool visible);

        bool IsProtected { get; }

        SheetType SheetType { get; }

        /// <summary>
        /// Returns all formula cells (anything starting with '=') from the input cell addresses
        /// </summary>
        IEnumerable<CellAddress> GetFormulaCells(IEnumerable<CellAddress> cellAddresses);

        /// <summary>
        /// Returns all formula cells (anything starting with '=') from the input cell addresses
        /// </summary>
        /// <param name="cancellationTokenSource">Source of cancellation to cancel this task (which is possibly long running)</param>
        IEnumerable<CellAddress> GetFormulaCells(IEnumerable<CellAddress> cellAddresses, CancellationTokenSource cancellationTokenSource);

        void SetWorksheetProperty(string propertyName, object value);

        /// <summary>
        /// Returns a sorted collection of ranges; T must support equality for the sort.
        /// </summary>
        RowColumnRangeCollection<T> Sort<T>(RowColumnRangeCollection<T> ranges) where T : IEquatable<T>;

        int GetIndentLevel(CellAddress address);

        /// <summary>
        /// Applies the same indent level to every address given.
        /// </summary>
        void SetIndentLevel(IEnumerable<CellAddress> addresses, int indentLevel);
    }
}
