using System.Collections.Generic;

using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public interface ICriteriaProvider
    {
        /// <summary>
        /// True when the row lies inside the criteria context of the current sheet.
        /// </summary>
        bool DoesContextContainRow(int row);

        /// <summary>
        /// Column counterpart of the row check above.
        /// </summary>
        bool DoesContextContainsColumn(int column);

        /// <summary>
        /// Returns the combined default and dogears properties for the given coordinates
        /// </summary>
        CombinedProperties GetCellProperties(Sheet sheet, int row, int column);

        /// <summary>
        /// Returns combined default/dogear properties for all coordinates that contain them.
        /// </summary>
        IEnumerable<CombinedProperties> CombinedProperties(Sheet sheet);


        /// <summary>
        /// Returns combined default/dogear properties for all coordinates in the given row that contain them.
        /// </summary>
        IEnumerable<CombinedProperties> CombinedProperties(Sheet sheet, int row);

        /// <summary>
        /// Returns the properties set on one coordinate alone, without the defaults that the
        /// combined lookups merge in.
        /// </summary>
        CoordinateProperties GetCoordinateProperties(Sheet sheet, int row, int column);

        /// <summary>
        /// Same lookup as the row and column overload, with both taken from a location.
        /// </summary>
        CoordinateProperties GetCoordinateProperties(Sheet sheet, Location location);

        /// <summary>
        /// Enumerates only the rows of the sheet that carry their own properties.
        /// </summary>
        IEnumerable<CoordinateProperties> RowProperties(Sheet sheet);

        /// <summary>
        /// Enumerates only the columns of the sheet that carry their own properties.
        /// </summary>
        IEnumerable<CoordinateProperties> ColumnProperties(Sheet sheet);

        /// <summary>
        /// Enumerates only the single cells of the sheet that carry their own properties.
        /// </summary>
        IEnumerable<CoordinateProperties> CellProperties(Sheet sheet);

        /// <summary>
        /// Properties set on the whole row, separate from those on its cells.
        /// </summary>
        CoordinateProperties GetRowProperties(Sheet sheet, int row);

        /// <summary>
        /// True when the sheet holds criteria of its own.
        /// </summary>
        bool HasCriteria(Sheet sheet);

        /// <summary>
        /// Properties set on the whole column, separate from those on its cells.
        /// </summary>
        CoordinateProperties GetColumnProperties(Sheet sheet, int column);

        /// <summary>
        /// Returns the combined sheet's defaults and user defaults, where the sheet defaults always override
        /// the user defaults.
        /// </summary>
        /// <param name="sheet"></param>
        /// <returns></returns>
        ReportCriteria GetSheetCriteria(Sheet sheet);

        /// <summary>
        /// The Criteria will be cached and used until ClearCache is called.
        /// Executes a GetElements to find the current element for each element type that is included in one on the sheet criteria, but not
        /// included in the workbook criteria.
        /// </summary>
        /// <param name="sheetKey"></param>
        void EnableCaching(System.Guid sheetKey);

        /// <summary>
        /// Clears the cached criteria for the sheet with the given key. This should be called when the workbook criteria
        /// are changed or when the sheet's defaults are changed
        /// </summary>
        /// <param name="sheetKey"></param>
        void ClearCache(System.Guid sheetKey);

        /// <summary>
        /// Gets a new user default criteria that will remove restricted root elements. This method does not have the side-effect of changing the current User's default criteria.
        /// Call ReportControllerFactory.DefaultCriteriaProvider.UpdateUserCriteria to update the user's default criteria after calling this method.
        /// </summary>
        /// <returns>The ReportCriteria after updates.</returns>
        ReportCriteria GetUserDefaultCriteriaWithRestrictedElements(IReportElementResultProvider reportElementResultProvider,
            IEnumerable<ElvaVio.Reporting.DataAdapter.ReportElementType> restrictedTypes);

        /// <summary>
        /// Variant that takes the types to restrict from the result provider itself rather than
        /// from the caller.
        /// </summary>
        ReportCriteria GetUserDefaultCriteriaWithRestrictedTypeElements(IReportElementResultProvider reportElementResultProvider);

        /// <summary>
        /// Criteria the user set as defaults; sheet defaults override these in GetSheetCriteria.
        /// </summary>
        ReportCriteria UserDefaultCriteria { get; }

        /// <summary>
        /// Workbook-wide criteria; changing them calls for ClearCache on cached sheets.
        /// </summary>
        ReportCriteria BookCriteria { get; }
    }
}
