using System;
using System.Linq;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Combines the parts of a cell's coordinate with the sheet, book and user default criteria.
    /// Precedence for each element type, highest first: cell, row, column, sheet, book, user
    /// defaults. The label and each suppression come from the cell, else the row, else the column;
    /// the document's zero and blank suppressions stand in where no part sets them.
    /// </summary>
    internal class CombinedPropertiesResolver
    {
        private readonly CoordinateParts coordinateParts;
        private readonly ReportCriteria sheetCriteria;
        private readonly ReportCriteria userDefaultCriteria;
        private readonly ReportCriteria bookCriteria;
        private readonly ReportSuppressions reportSuppressions;
        private readonly CriteriaHelper criteriaHelper;

        /// <summary>
        /// Only coordinateParts is checked for null; the other arguments are stored as given.
        /// </summary>
        public CombinedPropertiesResolver(string bookName, CoordinateParts coordinateParts, ReportCriteria sheetCriteria, ReportCriteria userDefaultCriteria, ReportCriteria bookCriteria, ReportSuppressions reportSuppressions, CriteriaHelper criteriaHelper)
        {
            this.coordinateParts = coordinateParts ?? throw new ArgumentNullException(nameof(coordinateParts));
            this.sheetCriteria = sheetCriteria;
            this.userDefaultCriteria = userDefaultCriteria;
            this.bookCriteria = bookCriteria;
            this.reportSuppressions = reportSuppressions;
            this.criteriaHelper = criteriaHelper;
        }

        public CombinedProperties GetCombinedProperties()
        {
            var address = coordinateParts.CellAddress;

            var cell = CoordinateProperties.Create(coordinateParts.Cell, address, criteriaHelper);
            // The row part is addressed at column 0 and the column part at row 0; e.g. cell (5, 3)
            // gives row (5, 0) and column (0, 3).
            var row = CoordinateProperties.Create(coordinateParts.Row, new CellAddress(address.Row, 0), criteriaHelper, coordinateParts.RowGroupElement, coordinateParts.RowIsInHierarchy);
            var column = CoordinateProperties.Create(coordinateParts.Column, new CellAddress(0, address.Column), criteriaHelper, coordinateParts.ColumnGroupElement, coordinateParts.ColumnIsInHierarchy);

            // The order of the arguments is the order of precedence.
            var criteria = ReportCriteria.Combine(cell?.Criteria, row?.Criteria, column?.Criteria, sheetCriteria, bookCriteria, userDefaultCriteria);
            // The first label that is set wins; with none set, the label is null.
            var label = cell?.Label ?? row?.Label ?? column?.Label;

            var combined = CoordinateProperties.Create(address, criteria, label, GetSuppressions(cell, row, column), true, null);

            return new CombinedProperties(address, cell, row, column, combined, sheetCriteria, userDefaultCriteria, bookCriteria);
        }

        private PartSuppressions GetSuppressions(params CoordinateProperties[] coordinates)
        {
            // Keeps the order cell, row, column and skips parts without suppressions.
            var suppressions = coordinates.Where(c => c?.Suppressions != null).Select(c => c.Suppressions).ToArray();

            var result = new PartSuppressions
            {
                SuppressZero = suppressions.FirstOrDefault(s => s.SuppressZero.HasValue)?.SuppressZero
                    ?? (HasReportSuppression(ReportSuppressions.ZeroRows | ReportSuppressions.ZeroColumns) ? true : (bool?)null),
                SuppressNull = suppressions.FirstOrDefault(s => s.SuppressNull.HasValue)?.SuppressNull
                    ?? (HasReportSuppression(ReportSuppressions.BlankRows | ReportSuppressions.BlankColumns) ? true : (bool?)null),
                SuppressRounding = suppressions.FirstOrDefault(s => s.SuppressRounding.HasValue)?.SuppressRounding
            };

            // The locations come from the first part that has any; they are not merged across
            // parts.
            var locations = suppressions.FirstOrDefault(s => s.SuppressionLocations.Count > 0)?.SuppressionLocations;
            if (locations != null)
            {
                result.AddSuppressionLocations(locations);
            }

            return result;
        }

        /// <summary>
        /// Any one of the given flags is enough.
        /// </summary>
        private bool HasReportSuppression(ReportSuppressions flags) => (reportSuppressions & flags) != 0;
    }
}
